/*
 * Saves named trait loadouts to a single JSON mod-config file. Load and Save swallow every
 * exception: a failed read yields an empty file, and a failed write is silently dropped. Upsert
 * and Delete each reload the whole file, change the list, and write it back, matching loadout
 * names case-insensitively.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;

namespace DynamicClassesModSystem
{
    public class TraitLoadout
    {
        public string Name { get; set; } = "";
        public List<string> TraitCodes { get; set; } = new();
        public string ClassCode { get; set; } = "";
        public string GearCode  { get; set; } = "";

    }

    public class LoadoutFile
    {
        public List<TraitLoadout> Loadouts { get; set; } = new();
    }

    internal static class LoadoutStore
    {
        // saved under ModConfig: /ModConfig/sonitodynamictraitsrebirth/loadouts.json
        private const string Path = "sonitodynamictraitsrebirth/loadouts.json";

        internal static LoadoutFile Load(ICoreAPI api)
        {
            try
            {
                // A null result is replaced with an empty file, so callers never receive null.
                return api.LoadModConfig<LoadoutFile>(Path) ?? new LoadoutFile();
            }
            catch
            {
                return new LoadoutFile();
            }
        }

        internal static void Save(ICoreAPI api, LoadoutFile file)
        {
            try
            {
                api.StoreModConfig(file ?? new LoadoutFile(), Path);
            }
            catch { }
        }

        internal static void Upsert(ICoreAPI api, TraitLoadout entry)
        {
            // Entries with a blank name are ignored because names are the lookup key.
            if (entry == null || string.IsNullOrWhiteSpace(entry.Name)) return;

            var file = Load(api);
            var existing = file.Loadouts.FirstOrDefault(l => string.Equals(l.Name, entry.Name, StringComparison.OrdinalIgnoreCase));
            // Replaces any same-named entry; e.g. saving "Miner" removes "miner", and the new
            // entry is appended at the end.
            if (existing != null) file.Loadouts.Remove(existing);
            file.Loadouts.Add(entry);
            Save(api, file);
        }

        internal static void Delete(ICoreAPI api, string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return;
            var file = Load(api);
            var existing = file.Loadouts.FirstOrDefault(l => string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase));
            // The file is rewritten only when a matching entry was actually removed.
            if (existing != null)
            {
                file.Loadouts.Remove(existing);
                Save(api, file);
            }
        }
    }
}
