/*
 * Unity component that passes each lifecycle callback (Awake, Start, Update, FixedUpdate and
 * LateUpdate) to the static method of the same name on PlayerBotManagerExtended. The manager's
 * static state then runs on Unity's own call order.
 */
using BetterBots.Attributes;
using BetterBots.Managers;
using Il2CppInterop.Runtime.Injection;

namespace BetterBots.Components
{
    [IL2CPP_ComponentDescriptor(m_dontDestroyOnLoad = true, m_launchOnStartLoad = true)]
    public class PlayerBotManagerUpdater : MonoBehaviorFixed
    {
        public PlayerBotManagerUpdater() { }

        /// <summary>
        /// The interop layer uses this constructor to wrap an existing native object of this
        /// injected type.
        /// </summary>
        public PlayerBotManagerUpdater(System.IntPtr pointer) : base(pointer) { }

        private void Update() => PlayerBotManagerExtended.Update();
        private void FixedUpdate() => PlayerBotManagerExtended.FixedUpdate();
        private void LateUpdate() => PlayerBotManagerExtended.LateUpdate();
        private void Start() => PlayerBotManagerExtended.Start();
        private void Awake() => PlayerBotManagerExtended.Awake();
    }
}
