/*
 * Class-only attribute with two boolean flags; PlayerBotManagerUpdater is tagged with both set to
 * true.
 */
namespace BetterBots.Attributes
{
    [System.AttributeUsage(System.AttributeTargets.Class)]
    public class IL2CPP_ComponentDescriptorAttribute : System.Attribute
    {
        public bool m_launchOnStartLoad;
        public bool m_dontDestroyOnLoad;
    }
}
