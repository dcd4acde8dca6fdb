/*
 * Adds two pages to the ConfigLib settings screen: one for the server config and one for the
 * client config, both held on Core. ConfigLib calls each page's callback with a page id and the
 * button state. The callback first applies Save, Restore or Defaults through ModConfig, then draws
 * every ImGui widget from the current config object. The widget helpers take the current value and
 * return the edited one, so each setting is reassigned on every draw. The selection index and
 * pending text for the materials whitelist are fields shared by both pages.
 */
using ConfigLib;
using Footprints.src.behaviors.server;
using Footprints.src.configs;
using ImGuiNET;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using static Footprints.src.behaviors.server.PlayerFootprintsSync;
using static Footprints.src.configs.ServerConfigsSync;

namespace Footprints.src.Config
{
    public class ConfigLibCompatibility
    {
        
        /// <summary>
        /// Localization key prefixes. A setting's label key is this prefix plus the property name,
        /// and its tooltip key uses the hint prefix the same way, e.g.
        /// footprints:Config.Setting.AffectPlayer.
        /// </summary>
        private const string settingPrefix = "footprints:Config.Setting.";
        private const string hintPrefix = "footprints:Config.Hint.";
        /// <summary>
        /// Whitelist UI state kept across draws: the selected row and the text typed for the next
        /// entry. Both the server and client pages pass the material pair by reference, so a
        /// selection or typed text carries over between them.
        /// </summary>
        private int selectedMaterial = 0;
        private int selectedAnimal = 0;
        private string materialToAdd = "";
        private string animalToAdd = "";

        public ConfigLibCompatibility(ICoreAPI api)
        {
            ConfigLibModSystem configLib = api.ModLoader.GetModSystem<ConfigLibModSystem>();
            // The callback receives the page id and the button state from ConfigLib, and captures
            // the api passed to this constructor.
            configLib.RegisterCustomConfig(Lang.Get("footprints:footprints-server"), new Action<string, ControlButtons>((id, buttons) =>
            {
                EditConfigServer(id, buttons, api);
            }));
            configLib.RegisterCustomConfig(Lang.Get("footprints:footprints-client"), new Action<string, ControlButtons>((id, buttons) =>
            {
                EditConfigClient(id, buttons, api);
            }));
        }
        
        private void EditConfigServer(string id, ControlButtons buttons, ICoreAPI api)
        {
            // Save runs before Restore and Defaults, so it writes the config as it was before this
            // call. ModConfig.WriteConfig stores a copy built through the config's copy
            // constructor.
            if (buttons.Save)
            {
                ModConfig.WriteConfig(api, "Footprints-Server.json", Core.ConfigServer);
            }

            if (buttons.Restore)
            {
                // Restore replaces the object with one rebuilt from the file. ReadConfig rewrites
                // the file with defaults if it is missing or cannot be read.
                Core.ConfigServer = ModConfig.ReadConfig<ConfigServer>(api, "Footprints-Server.json");
            }

            if (buttons.Defaults)
            {
                // Defaults builds a fresh object in memory; it only reaches disk on a later Save.
                Core.ConfigServer = new ConfigServer(api);
            }

            // Nothing is drawn while no config is held.
            if (Core.ConfigServer == null) return;
            BuildSettingsServer(Core.ConfigServer, id, api);
        }

        /// <summary>
        /// Same flow as the server page, using the client file and Core.ConfigClient.
        /// </summary>
        private void EditConfigClient(string id, ControlButtons buttons, ICoreAPI api)
        {
            if (buttons.Save)
            {
                ModConfig.WriteConfig(api, "Footprints-Client.json", Core.ConfigClient);
            }

            if (buttons.Restore)
            {
                Core.ConfigClient = ModConfig.ReadConfig<ConfigClient>(api, "Footprints-Client.json");
            }

            if (buttons.Defaults)
            {
                Core.ConfigClient = new ConfigClient(api);
            }

            if (Core.ConfigClient == null) return;
            BuildSettingsClient(Core.ConfigClient, id);
        }
        
        private void BuildSettingsServer(ConfigServer config, string id, ICoreAPI api) 
        {
            ImGui.Indent();
            config.AffectPlayer = OnCheckBox(id, config.AffectPlayer, nameof(config.AffectPlayer));
            config.AffectAnimals = OnCheckBox(id, config.AffectAnimals, nameof(config.AffectAnimals));
            ImGui.Unindent();
            
            if (ImGui.CollapsingHeader(Lang.Get("footprints:Config.Setting.Tab.PartialControlled")))
            {
                ImGui.Indent();
                config.BroadcastServerConfigs = OnCheckBox(id, config.BroadcastServerConfigs, nameof(config.BroadcastServerConfigs));
                config.PlayerFootprintLifespan = OnInputInt(id, config.PlayerFootprintLifespan, nameof(config.PlayerFootprintLifespan));
                config.AnimalFootprintLifespan = OnInputInt(id, config.AnimalFootprintLifespan, nameof(config.AnimalFootprintLifespan));
                // The server page and the client Extras tab edit separate SurfaceMaterials lists,
                // but they share one selection index and one input buffer.
                DrawWhitelist(id, "Materials", nameof(config.SurfaceMaterials), hintPrefix, settingPrefix, "Block Code", ref selectedMaterial, ref materialToAdd, config.SurfaceMaterials);
                
                // This runs only on the server side and only while this header is expanded, and
                // then it broadcasts on every draw. AffectPlayer goes out on the player toggle
                // channel, and the other partially controlled settings go out on the server sync
                // channel.
                if(api.Side == EnumAppSide.Server)
                {
                    PlayerFootprintsSync.serverChannel.BroadcastPacket(new NetworkApiConfigAffectPlayerMsg()
                    {
                        value = config.AffectPlayer
                    });

                    ServerConfigsSync.serverChannel.BroadcastPacket(new NetworkApiConfigServerSync()
                    {
                        BroadcastServerConfigs = config.BroadcastServerConfigs,
                        PlayerFootprintLifespan = config.PlayerFootprintLifespan,
                        AnimalFootprintLifespan = config.AnimalFootprintLifespan,
                        SurfaceMaterials = config.SurfaceMaterials
                    });
                }

                ImGui.Unindent();
            }
        }
        
        private void BuildSettingsClient(ConfigClient config, string id) 
        {
            ImGui.Indent();
            config.FootprintEffect = OnCheckBox(id, config.FootprintEffect, nameof(config.FootprintEffect));
            config.DebugLogging = OnCheckBox(id, config.DebugLogging, nameof(config.DebugLogging));
            config.AcceptServerConfig = OnCheckBox(id, config.AcceptServerConfig, nameof(config.AcceptServerConfig));
            ImGui.Unindent();

            if (ImGui.CollapsingHeader(Lang.Get("footprints:Config.Setting.Tab.Rendering")))
            {
                ImGui.Indent();
                config.LowResolution = OnCheckBox(id, config.LowResolution, nameof(config.LowResolution));
                config.RenderDistance = OnInputInt(id, config.RenderDistance, nameof(config.RenderDistance));
                config.MaxFootprints = OnInputInt(id, config.MaxFootprints, nameof(config.MaxFootprints));
                config.MaxVisibleFootprints = OnInputInt(id, config.MaxVisibleFootprints, nameof(config.MaxVisibleFootprints));
                ImGui.Unindent();
            }

            if (ImGui.CollapsingHeader(Lang.Get("footprints:Config.Setting.Tab.Players")))
            {
                ImGui.Indent();
                config.TogglePlayers = OnCheckBox(id, config.TogglePlayers, nameof(config.TogglePlayers));
                config.ToggleWhenSneaking = OnCheckBox(id, config.ToggleWhenSneaking, nameof(config.ToggleWhenSneaking));
                config.PlayerFootprintLifespan = OnInputInt(id, config.PlayerFootprintLifespan, nameof(config.PlayerFootprintLifespan));
                config.CustomPlayerPrints = OnCheckBox(id, config.CustomPlayerPrints, nameof(config.CustomPlayerPrints));
                config.CustomPlayerTextureWidth = OnInputInt(id, config.CustomPlayerTextureWidth, nameof(config.CustomPlayerTextureWidth));
                config.CustomPlayerTextureHeight = OnInputInt(id, config.CustomPlayerTextureHeight, nameof(config.CustomPlayerTextureHeight));
                ImGui.Unindent();
            }

            if (ImGui.CollapsingHeader(Lang.Get("footprints:Config.Setting.Tab.Animals")))
            {
                ImGui.Indent();
                config.ToggleAnimals = OnCheckBox(id, config.ToggleAnimals, nameof(config.ToggleAnimals));
                config.ToggleDomesticated = OnCheckBox(id, config.ToggleDomesticated, nameof(config.ToggleDomesticated));
                config.AnimalFootprintLifespan = OnInputInt(id, config.AnimalFootprintLifespan, nameof(config.AnimalFootprintLifespan));
                config.MinimalStepDistance = OnInputFloat(id, config.MinimalStepDistance, nameof(config.MinimalStepDistance));
                ImGui.Unindent();
            }

            if (ImGui.CollapsingHeader(Lang.Get("footprints:Config.Setting.Tab.Extras")))
            {
                ImGui.Indent();
                DrawWhitelist(id, "Materials", nameof(config.SurfaceMaterials), hintPrefix, settingPrefix, "Block Code", ref selectedMaterial, ref materialToAdd, config.SurfaceMaterials);
                ImGui.Unindent();

                ImGui.Separator();

                // Drawn without indent, above the indented animal list that it switches on.
                config.ToggleAnimalsWhitelist = OnCheckBox(id, config.ToggleAnimalsWhitelist, nameof(config.ToggleAnimalsWhitelist));
                ImGui.Indent();
                DrawWhitelist(id, "Animals", nameof(config.AnimalsWhitelist), hintPrefix, settingPrefix, "Entity Code", ref selectedAnimal, ref animalToAdd, config.AnimalsWhitelist);
                ImGui.Unindent();
            }
            
        }
        
        /// <summary>
        /// Draws a checkbox bound to a local copy and returns that copy; the caller stores the
        /// result back into the property. The text after ## is not shown, but it makes the ImGui id
        /// unique per setting and per page, so two settings with the same translated label do not
        /// clash.
        /// </summary>
        private bool OnCheckBox(string id, bool value, string name)
        {
            bool stateCopy = value;
            ImGui.Checkbox(Lang.Get(settingPrefix + name) + "##" + name + "-" + id, ref stateCopy);
            ImGui.SetItemTooltip(Lang.Get(hintPrefix + name));
            return stateCopy;
        }

        /// <summary>
        /// The step buttons move by 1, or by 10 with the fast step. Values below minValue come back
        /// as minValue: typing -5 with the default minimum returns 0, so lifespans and counts
        /// cannot go negative through this widget.
        /// </summary>
        private int OnInputInt(string id, int value, string name, int minValue = 0)
        {
            int stateCopy = value;
            ImGui.InputInt(Lang.Get(settingPrefix + name) + "##" + name + "-" + id, ref stateCopy, 1, 10);
            ImGui.SetItemTooltip(Lang.Get(hintPrefix + name));

            if (stateCopy < minValue)
            {
                return minValue;
            }

            return stateCopy;
        }

        /// <summary>
        /// Float version with steps of 0.01 and 1. A MinimalStepDistance of -0.2 comes back as 0.
        /// </summary>
        private float OnInputFloat(string id, float value, string name, float minValue = 0)
        {
            float stateCopy = value;
            ImGui.InputFloat(Lang.Get(settingPrefix + name) + "##" + name + "-" + id, ref stateCopy, 0.01f, 1f);
            ImGui.SetItemTooltip(Lang.Get(hintPrefix + name));

            if (stateCopy < minValue)
            {
                return minValue;
            }

            return stateCopy;
        }

        /// <summary>
        /// Shows the values one per line in a text box limited to 256 bytes and returns the edited
        /// lines. Blank lines are dropped, and empty input returns an empty sequence. Aggregate is
        /// only called when there is at least one value, because it throws on an empty sequence.
        /// </summary>
        private IEnumerable<string> OnInputTextMultiline(string id, IEnumerable<string> values, string name)
        {
            string joinedValues = (values.Any() ? values.Aggregate((first, second) => first + "\n" + second) : "");

            ImGui.InputTextMultiline(Lang.Get(settingPrefix + name) + "##" + name + "-" + id, ref joinedValues, 256, new Vector2(0, 0));

            return joinedValues.Split('\n', StringSplitOptions.RemoveEmptyEntries).AsEnumerable();
        }
        
        /// <summary>
        /// Draws Add and Remove buttons, an entry text box and a list box for a string list. It
        /// edits the list in place and updates the caller's selection index and pending text by
        /// reference.
        /// </summary>
        private void DrawWhitelist(string id, string suffix, string label, string hintPrefix, string settingPrefix,
            string inputHint, ref int selectedIndex, ref string itemToAdd, List<string> list)
        {
            ImGui.Indent();

            // Adding is allowed only for non-empty text that is not already in the list, so
            // entries stay unique. That uniqueness is what lets Remove delete by value.
            bool canAddItem = itemToAdd != "" && !list.Contains(itemToAdd);

            // The flag is computed before the button and reused for EndDisabled, so the Begin/End
            // pair stays balanced even when a click changes the list during this draw.
            if (!canAddItem) ImGui.BeginDisabled();
            if (ImGui.Button(Lang.Get("footprints:Add" + suffix)))
            {
                list.Add(itemToAdd);
                selectedIndex = list.IndexOf(itemToAdd);
            }

            if (!canAddItem) ImGui.EndDisabled();

            ImGui.SameLine();

            // Remove is disabled when one or zero items are left, so the list cannot be emptied
            // from here.
            bool canRemoveItem = list.Count > 1;

            if (!canRemoveItem) ImGui.BeginDisabled();
            if (ImGui.Button(Lang.Get("footprints:Remove" + suffix)))
            {
                if (selectedIndex >= 0 && selectedIndex < list.Count)
                {
                    string itemToRemove = list.ElementAt(selectedIndex);
                    list.Remove(itemToRemove);

                    // Keeps the selection in range after the last row is removed. With three items
                    // and the third selected, removal leaves two items and selects index 1.
                    if (selectedIndex >= list.Count)
                    {
                        selectedIndex = list.Count - 1;
                    }
                }
            }

            if (!canRemoveItem) ImGui.EndDisabled();

            ImGui.SameLine();

            // The label is only a hidden id, built from the page id and the suffix. The hint text
            // shows while the box is empty, and input is capped at 512 bytes.
            ImGui.InputTextWithHint("##" + id + suffix, Lang.Get(inputHint), ref itemToAdd, 512);
            ImGui.SameLine();
            ImGui.Text("(?)");
            ImGui.SetItemTooltip(Lang.Get(hintPrefix + label));

            string[] list_array = list.ToArray();
            // The height equals the item count, so every entry is listed. ImGui writes the clicked
            // row into selectedIndex.
            ImGui.ListBox(Lang.Get(settingPrefix + label), ref selectedIndex, list_array, list_array.Length);

            ImGui.Unindent();
        }
        
    }
}
