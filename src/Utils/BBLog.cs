/*
 * A static log wrapper whose BepInEx source is created and registered in the static constructor,
 * on first use. Verbose always logs at Info level. The other methods log only while m_enableDebugs
 * is true.
 */
using BepInEx.Logging;

namespace BetterBots.Utils
{
    public static class BBLog
    {
        /// <summary>
        /// Registering with Logger.Sources routes these messages to the BepInEx listeners.
        /// </summary>
        static readonly ManualLogSource logger;
        static bool m_enableDebugs = true;


        static BBLog()
        {
            logger = new ManualLogSource("BETTER-BETTER-IMPROVED");

            BepInEx.Logging.Logger.Sources.Add(logger);
        }

        /// <summary>
        /// Unlike the other methods, this one ignores m_enableDebugs.
        /// </summary>
        public static void Verbose(object msg)
        {
            logger.LogInfo(msg);
        }

        public static void Debug(object msg)
        {
            if (!m_enableDebugs)
            {
                return;
            }

            logger.LogDebug(msg);
        }

        public static void Message(object msg)
        {
            if (!m_enableDebugs)
            {
                return;
            }

            logger.LogMessage(msg);
        }

        public static void Error(object msg)
        {
            if (!m_enableDebugs)
            {
                return;
            }

            logger.LogError(msg);
        }

        public static void Warn(object msg)
        {
            if (!m_enableDebugs)
            {
                return;
            }

            logger.LogWarning(msg);
        }
    }
}
