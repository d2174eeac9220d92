/*
 * Holds one resource container chosen for the bot and opens it on request.
 */
using LevelGeneration;

namespace BetterBots.Data
{
    public class PB_UnlockResourceContainer : PB_Base
    {
        private LG_ResourceContainer_Storage m_targetContainer;

        public PB_UnlockResourceContainer(PlayerBotBrain brain) : base(brain)
        {
            
        }

        public void SetTargetResourceContainer(LG_ResourceContainer_Storage targetContainer)
        {
            m_targetContainer = targetContainer;
        }

        public bool HasTargetContainer => m_targetContainer != null;

        public void OpenTargetContainer()
        {
            if (m_targetContainer == null)
                return;

            // Opening goes through the weak-lock component on the same GameObject, and only when
            // the container is neither open nor still locked.
            var weakContainer = m_targetContainer.gameObject.GetComponent<LG_WeakResourceContainer>();
            if(!weakContainer.ISOpen && !weakContainer.IsLocked())
            {
                weakContainer.OnWeakLockUnlocked(true);
            }

            // The target is cleared whether or not it was opened, so each call consumes it.
            m_targetContainer = null;
        }
    }
}
