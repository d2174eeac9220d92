/*
 * Reads five boolean feature switches from BetterBots.cfg in the BepInEx config folder into public
 * static fields that other code reads. Initialized does its work only once: for each switch it
 * binds a section and key, using the field's current value as the default, then reads the bound
 * entry back into that field. Until Initialized runs, the fields hold their initial values;
 * afterwards they hold whatever the file contains, with missing keys added at their defaults.
 */
using System.IO;
using BepInEx;
using BepInEx.Configuration;

namespace BetterBots.Managers
{
    public static class ConfigurationPluginManager
    {
        public static bool BetterBotsAimBot = false;
        public static bool BetterBotsHumanFF = true;
        public static bool BetterBotsOpenContainers = true;
        public static bool BetterBotsTeleport = true;
        public static bool SkipStealthAlarm = false;

        private static bool Inited = false;
        private static ConfigFile ConfigurationFile;

        public static void Initialized()
        {
            // The flag is set before any binding, so later calls return at once and never rebind
            // or reload the file.
            if (Inited) return;

            Inited = true;

            // The true argument makes BepInEx save the file when it is created, so the file exists
            // even before the final Save.
            ConfigurationFile = new(Path.Combine(Paths.ConfigPath, "BetterBots.cfg"), true);

            var entryAimBot
                = new ConfigDefinition("Improved Aim", "Enabled");
            var entryAimBotDesc
                = new ConfigDescription("Improves the bots' accuracy by 100%");

            // Bind keeps a value already stored in the file and only falls back to the field's
            // default when the key is absent; TryGetEntry then fetches that same entry so its
            // value can replace the field.
            ConfigurationFile.Bind(entryAimBot, BetterBotsAimBot, entryAimBotDesc);
            if (ConfigurationFile.TryGetEntry(entryAimBot, out ConfigEntry<bool>? aimBotEntry))
            {
                BetterBotsAimBot = aimBotEntry.Value;
            }

            var entryHumanFF
                = new ConfigDefinition("Human Friendly Fire", "Enabled");
            var entryHumanFFDesc
                = new ConfigDescription("Humans inflict friendly fire on each other");

            ConfigurationFile.Bind(entryHumanFF, BetterBotsHumanFF, entryHumanFFDesc);
            if (ConfigurationFile.TryGetEntry(entryHumanFF, out ConfigEntry<bool>? humanFFEntry))
            {
                BetterBotsHumanFF = humanFFEntry.Value;
            }

            var entryOpenContainer
                = new ConfigDefinition("Bots Open Containers", "Enabled");
            var entryOpenContainerDesc
                = new ConfigDescription("Bots automatically open containers they highlight");

            ConfigurationFile.Bind(entryOpenContainer, BetterBotsOpenContainers, entryOpenContainerDesc);
            if (ConfigurationFile.TryGetEntry(entryOpenContainer, out ConfigEntry<bool>? openContainerEntry))
            {
                BetterBotsOpenContainers = openContainerEntry.Value;
            }

            var entryTeleport
                = new ConfigDefinition("Bots Teleport", "Enabled");
            var entryTeleportDesc
                = new ConfigDescription("Bots teleport closer to players");

            ConfigurationFile.Bind(entryTeleport, BetterBotsTeleport, entryTeleportDesc);
            if (ConfigurationFile.TryGetEntry(entryTeleport, out ConfigEntry<bool>? teleportEntry))
            {
                BetterBotsTeleport = teleportEntry.Value;
            }

            var entryStealthScanFix
                = new ConfigDefinition("Skip stealth scan touch-ups", "Enabled");
            var entryStealthScanFixDesc
                = new ConfigDescription("Stealth scans will not be set m_hasAlarm true (will not be colored red, might cause bots to ignore some of them)");

            ConfigurationFile.Bind(entryStealthScanFix, SkipStealthAlarm, entryStealthScanFixDesc);
            if (ConfigurationFile.TryGetEntry(entryStealthScanFix, out ConfigEntry<bool>? stealthScanFixEntry))
            {
                SkipStealthAlarm = stealthScanFixEntry.Value;
            }

            // Saving writes every bound entry, so keys new to an older file appear in it with
            // their defaults.
            ConfigurationFile.Save();
        }
    }
}
