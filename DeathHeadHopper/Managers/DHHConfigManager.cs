/*
 * Binds the add-on's BepInEx settings, both general and host-applied, then cleans the config file
 * of keys that are no longer bound. Cleanup scans the file's key = value lines. A true value under
 * the old AnchorOnAllStages key is migrated into anchorMode as Always. Every unbound key line is
 * removed, then the file is written back and reloaded. BindConfig must run before cleanup, because
 * cleanup compares against the keys bound so far and writes to anchorMode.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using DeathHeadHopper.DeathHead.Handlers;
using Logger = DeathHeadHopper.Logger;

namespace DeathHeadHopper.Managers;

public static class DHHConfigManager
{
    public static ConfigEntry<bool> flashLightFlicker;
    public static ConfigEntry<AnchorMode> anchorMode;
    public static ConfigEntry<bool> itemsAppearInShop;

    public static void BindConfig(ConfigFile Config)
    {
        Logger.LogInfo("Binding Config...");
        
        string generalSection = "General";
        string hostSection = "Host Client Config";
        
        // general
        {
            flashLightFlicker = Config.Bind(generalSection, "FlashlightFlicker", true,
                new ConfigDescription("The head flickers its flashlight to indicate when something is wrong."));
        }
        
        // host client
        {
            anchorMode = Config.Bind(hostSection, nameof(AnchorMode), AnchorMode.ExtractionPointsCompleted,
                new ConfigDescription("Always anchor head with a tether | anchor once the last extraction point is completed | never anchor."));
            
            itemsAppearInShop = Config.Bind(hostSection, "ItemsAppearInShop", true,
                new ConfigDescription("Enable DeathHeadHopper items in the shop"));
        }

        RemoveOrphanedEntries(Config);
    }

    public static void RemoveOrphanedEntries(ConfigFile Config) {
        // Only key names are compared, not sections, so a bound key name found under any section
        // is kept.
        HashSet<string> existingKeys = new HashSet<string>(Config.Keys.Select(x => x.Key));
        Dictionary<int, string> orphanedEntries = new Dictionary<int, string>();

        string[] configFile = File.ReadAllLines(Config.ConfigFilePath);
        for (int i = 0; i < configFile.Length; i++) {
            string line = configFile[i];
            // Splits at the first '=' only, so values may contain '='. Lines with no '=' at all
            // are never removed.
            string[] parts = line.Split(new[] { '=' }, 2);
        
            if (parts.Length == 2) {
                string key = parts[0].Trim();
                string value = parts[1].Trim();
        
                if (!existingKeys.Contains(key)) {
                    // A false or unparsable old value is simply dropped. A true value becomes the
                    // Always mode and is saved at once.
                    if (key == "AnchorOnAllStages" && bool.TryParse(value, out bool result) && result) {
                        Logger.LogWarning($"Config entry {key} is deprecated, loading value into new config entry {anchorMode.Definition.Key}");
                        anchorMode.Value = AnchorMode.Always;
                        Config.Save();
                    }

                    // The deprecated key is removed too, once its value has been carried over.
                    orphanedEntries.Add(i, key);
                }
            }
        }

        if (orphanedEntries.Count > 0) {
            Logger.LogWarning($"Removing orphaned {string.Join(", ", orphanedEntries.Values)} from config file");
            // The file is read a second time, and lines are dropped by the indices recorded in the
            // scan above.
            string[] linesToKeep = File.ReadAllLines(Config.ConfigFilePath)
                                .Where((_, i) => !orphanedEntries.Keys.Contains(i))
                                .ToArray();
            
            File.WriteAllLines(Config.ConfigFilePath, linesToKeep);

            // Reloading makes the in-memory config match the trimmed file.
            Config.Reload();
        }
    }
}
