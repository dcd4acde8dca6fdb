/*
 * Toggles a worn helmet's visor between its closed and opened item variants on a hotkey, and
 * darkens the screen edges to match the helmet. The client sends an empty VisorRequest over the
 * visorhelmets:visor channel. The server swaps the head-slot item for the variant with the other
 * visor value, keeps its attributes and plays a sound, or it replies with a VisorResponse whose
 * error code is a language key. On the client, HUDCheck recomputes the overlay strength whenever
 * the gear inventory changes. StartPre loads the config first, and Start registers the channel on
 * both sides before the side-specific start methods fetch it.
 */
using ConfigLib;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using VisoredHelmets.shaders;

namespace VisoredHelmets
{
    public class VisorActionsNetwork : ModSystem
    {
        const string cfgFileName = "visorHelmetsConfig.json";
        private ICoreAPI coreApi;
        /// <summary>
        /// Expression-bodied, so every use creates a fresh Harmony object; PatchAll and UnpatchAll
        /// are tied together only through the shared mod id.
        /// </summary>
        private Harmony harmony => new Harmony(Mod.Info.ModID);
        private VisorOverlayRenderer renderer; 
        private ModConfig modConfig;
        private IClientNetworkChannel clientChannel;
        private ICoreClientAPI clientApi;
        /// <summary>
        /// The local player's inventory behavior, captured at level finalize; HUDCheck returns
        /// early while it is unset.
        /// </summary>
        private EntityBehaviorPlayerInventory bh;
        private IServerNetworkChannel serverChannel;
        private ICoreServerAPI serverApi;
       
        /// <summary>
        /// Loads or creates the config before other systems start; a read failure is logged and falls
        /// back to the defaults without touching the file.
        /// </summary>
        public override void StartPre(ICoreAPI api)
        {
            try
            {
                modConfig = api.LoadModConfig<ModConfig>(cfgFileName);

                // A null result leads to the current or default settings being written to disk, so
                // the file exists on the next start.
                if (modConfig == null)
                {
                    // ModConfig.Loaded starts as a default instance, so the ?? fallback matters
                    // only if something has set it to null.
                    modConfig = ModConfig.Loaded ?? new ModConfig();
                    ModConfig.Loaded = modConfig;
                    api.StoreModConfig(modConfig, cfgFileName);
                }
                else
                {
                    ModConfig.Loaded = modConfig;
                }
            }
            catch (Exception e)
            {
                modConfig = ModConfig.Loaded ?? new ModConfig();
                ModConfig.Loaded = modConfig;
                api.Logger.Error("Failed to load {0}, using defaults: {1}", cfgFileName, e);
            }

            // PatchAll applies every Harmony patch class in this assembly, including the Combat
            // Overhaul prefix on OnClientRequest, and it does so only when that mod is enabled.
            if (api.ModLoader.IsModEnabled("combatoverhaulfork"))
            {
                harmony.PatchAll(); 
            }
        }

        public override void Start(ICoreAPI api)
        {
            coreApi = api; 

            // Start runs on both client and server, so both sides register the same message types
            // in the same order before StartClientSide and StartServerSide fetch the channel with
            // GetChannel.
            api.Network.RegisterChannel("visorhelmets:visor")
                .RegisterMessageType(typeof(VisorRequest))
                .RegisterMessageType(typeof(VisorResponse));

            if (api.ModLoader.IsModEnabled("configlib"))
            {
                SubscribeToConfigChange(api);
            }
        }

        private void SubscribeToConfigChange(ICoreAPI api)
        {
            var system = api.ModLoader.GetModSystem<ConfigLibModSystem>();

            // Edits made through ConfigLib for the visorhelmets domain are written straight into
            // this modConfig instance, and HUDCheck and PlaySound read them on their next call.
            system.SettingChanged += (domain, config, setting) =>
            {
                if (domain == "visorhelmets")
                {
                    setting.AssignSettingValue(modConfig);
                }
            };

            system.ConfigsLoaded += () =>
            {
                // After ConfigLib loads its configs, all values from this file's config are copied
                // in; a null config is skipped.
                IConfig cfg = system.GetConfig(cfgFileName);
                cfg?.AssignSettingsValues(modConfig);
            };
        }

        #region Client

        public override void StartClientSide(ICoreClientAPI api)
        {
            clientApi = api;
            clientApi.Logger.Event("started 'VisoredHelmets' mod");

            // An unreadable file was logged in StartPre, whose defaults are kept.
            try { modConfig = api.LoadModConfig<ModConfig>(cfgFileName); } catch { }
            // The file is read again on the client and replaces the StartPre instance. If the read
            // throws, the earlier instance is kept; a null read writes defaults to disk. This
            // instance is not copied into ModConfig.Loaded.
            if (modConfig == null)
            {
                modConfig = new ModConfig();
                api.StoreModConfig(modConfig, cfgFileName);
            }

            clientChannel = api.Network.GetChannel("visorhelmets:visor")
                .SetMessageHandler<VisorResponse>(OnServerResponse);

            // Defaults to V. The handler only sends a request, and the server decides what
            // happens.
            api.Input.RegisterHotKey("visorhelmets:visor", Lang.Get("visorhelmets:hotkey-visor"), GlKeys.V, HotkeyType.GUIOrOtherControls);
            api.Input.SetHotKeyHandler("visorhelmets:visor", HandleVisorRequest);

            renderer = new VisorOverlayRenderer(api);
            api.Event.LevelFinalize += Event_LevelFinalize;
        }

        void OnServerResponse(VisorResponse networkResponse)
        {
            // An empty errorCode means there is nothing to report; otherwise the code is also the
            // language key for the message shown.
            if (!string.IsNullOrEmpty(networkResponse.errorCode))
            {
                clientApi.TriggerIngameError(this, networkResponse.errorCode, Lang.Get(networkResponse.errorCode));
            }
        }

        bool HandleVisorRequest(KeyCombination keyCombination)
        {
            if (modConfig == null)
            {
                modConfig = new ModConfig();
                clientApi.StoreModConfig(modConfig, cfgFileName);

            }

            // The request carries no data; the server reads the sender's own head slot.
            clientChannel.SendPacket(new VisorRequest());
            return true;
        }

        /// <summary>
        /// Acts only where serverApi is set, which is only in StartServerSide, so a call on a
        /// client-only instance returns at once. It plays plate3 for opening and plate4 for closing
        /// at the player, with randomized pitch, a range of 8 and the configured volume.
        /// </summary>
        public void PlaySound(bool opening, IPlayer fromPlayer)
        {
            if (serverApi == null || serverApi.World == null || fromPlayer == null)
                return;

            if (modConfig == null)
                modConfig = ModConfig.Loaded ?? new ModConfig();

            float volume = modConfig.visorSoundVolume;

            if (opening)
                serverApi.World.PlaySoundAt(new AssetLocation("game:sounds/wearable/plate3.ogg"), fromPlayer, null, true, 8, volume);
            else
                serverApi.World.PlaySoundAt(new AssetLocation("game:sounds/wearable/plate4.ogg"), fromPlayer, null, true, 8, volume);
        }

        private void Event_LevelFinalize()
        {
            IClientPlayer curPlayer = clientApi.World.Player;
            bh = curPlayer.Entity.GetBehavior<EntityBehaviorPlayerInventory>();
            // SlotModified passes the changed slot index; HUDCheck ignores it and always rereads
            // the head slot.
            bh.Inventory.SlotModified += HUDCheck;
            // Runs once at level start, so a helmet already worn on login sets the overlay before
            // any slot change.
            HUDCheck(0);
        }

        /// <summary>
        /// Maps the head slot to renderer.PercentZoomed: 0 means no vignette and 1 means full
        /// strength. The item's vignetteIntensity attribute overrides the defaults for closed
        /// visors and for unvisored helmets.
        /// </summary>
        public void HUDCheck(int actionInt)
        {
            if (null == bh?.Inventory)
                return;
            ItemSlot slot = bh.Inventory[(int)EnumCharacterDressType.ArmorHead];

            if (modConfig.vignetteShaderEnabled == false)
            {
                renderer.PercentZoomed = 0;
                return;
            }

            if (slot.Empty)
            {
                renderer.PercentZoomed = 0;
                return;
            }

            Vintagestory.API.Datastructures.OrderedDictionary<string, string> variantStrict = slot?.Itemstack.Collectible.VariantStrict;
            // A closed visor uses vignetteIntensity when present and otherwise 1; an opened visor
            // always gives 0.
            if (variantStrict.Get("visor") == "closed")
            {
                if (slot.Itemstack.Collectible.Attributes.KeyExists("vignetteIntensity"))
                {
                    renderer.PercentZoomed = slot.Itemstack.Collectible.Attributes["vignetteIntensity"].AsFloat(0.0f);
                }
                else
                {
                    renderer.PercentZoomed = 1;
                }
                return;
            }
            else if (variantStrict.Get("visor") == "opened")
            {
                renderer.PercentZoomed = 0;
                return;
            }
            else
            {
                // Helmets with no visor variant get a vignette only when vanillaVignetteShader is
                // on.
                if (modConfig.vanillaVignetteShader == true)
                {
                    if (slot.Itemstack.Collectible.Attributes.KeyExists("vignetteIntensity"))
                    {
                        renderer.PercentZoomed = slot.Itemstack.Collectible.Attributes["vignetteIntensity"].AsFloat(0.0f);
                    }
                    else
                    {
                        renderer.PercentZoomed = 0;
                        // Plate gives 1 and antique gives 1. An antique helmet whose material
                        // contains "damaged" gives 0.6, and one containing "broken" gives 0;
                        // "damaged" is checked first. Any other construction stays at 0.
                        if (variantStrict.Get("construction") == "plate")
                        {
                            renderer.PercentZoomed = 1;
                        }
                        else if (variantStrict.Get("construction") == "antique")
                        {
                            renderer.PercentZoomed = 1;
                            if (variantStrict.Get("material").Contains("damaged"))
                            {
                                renderer.PercentZoomed = 0.6f;
                            }
                            else if (variantStrict.Get("material").Contains("broken"))
                            {
                                renderer.PercentZoomed = 0f;
                            }
                        }
                    }
                }
                else
                {
                    renderer.PercentZoomed = 0;
                }
            }
        }

        #endregion

        #region Server

        public override void StartServerSide(ICoreServerAPI api)
        {
            serverApi = api;

            serverChannel = api.Network.GetChannel("visorhelmets:visor")
                .SetMessageHandler<VisorRequest>(OnClientRequest);
        }

        void OnClientRequest(IPlayer fromPlayer, VisorRequest networkRequest)
        {
            // Reads the head dress slot of the sender's character inventory. When Combat Overhaul
            // is enabled, the Harmony prefix may handle the request instead and skip this body.
            ItemSlot slot = fromPlayer.InventoryManager.GetOwnInventory(GlobalConstants.characterInvClassName)[(int)EnumCharacterDressType.ArmorHead];

            if (slot.Empty)
            {
                VisorResponse res = new VisorResponse(){ errorCode = "visorhelmets:ingameerror-nohelmetinslot" };
                serverChannel.SendPacket(res, fromPlayer as IServerPlayer);
                return;
            }

            // fetch Itemstack variant dictionary
            Vintagestory.API.Datastructures.OrderedDictionary<string, string> variants = slot.Itemstack.Collectible.VariantStrict;
            // if slot state is closed, change it to open and save state
            if (variants.Get("visor") == "closed")
            {
                // Copies the first three variant entries into a new dictionary, so the item needs
                // at least three variants. Only the visor value changes: closed becomes opened,
                // and the other two entries are kept.
                Dictionary<string, string> sliceVariants = new Dictionary<string, string> { { variants.GetKeyAtIndex(0), variants.GetValueAtIndex(0) }, { variants.GetKeyAtIndex(1), variants.GetValueAtIndex(1) }, { variants.GetKeyAtIndex(2), variants.GetValueAtIndex(2) } };
                sliceVariants.Remove("visor");
                sliceVariants.Add("visor", "opened");
                // CodeWithVariants builds the swapped item code and GetItem looks it up. SetFrom
                // then loads the new item into the existing stack, and the saved attribute tree is
                // assigned back so per-stack data survives the swap.
                ItemStack itemStack = new ItemStack(serverApi.World.GetItem(slot.Itemstack.Collectible.CodeWithVariants(sliceVariants)), 1);
                ITreeAttribute attribs = slot.Itemstack.Attributes;
                slot.Itemstack.SetFrom(itemStack);
                slot.Itemstack.Attributes = attribs;
                // MarkDirty flags the changed slot so it is synced.
                slot.MarkDirty();
                PlaySound(true, fromPlayer);
            }

            // if slot state is opened, change it to closed and save state
            else if (variants.Get("visor") == "opened")
            {
                Dictionary<string, string> sliceVariants = new Dictionary<string, string> { { variants.GetKeyAtIndex(0), variants.GetValueAtIndex(0) }, { variants.GetKeyAtIndex(1), variants.GetValueAtIndex(1) }, { variants.GetKeyAtIndex(2), variants.GetValueAtIndex(2) } };
                sliceVariants.Remove("visor");
                sliceVariants.Add("visor", "closed");
                ItemStack itemStack = new ItemStack(serverApi.World.GetItem(slot.Itemstack.Collectible.CodeWithVariants(sliceVariants)), 1);
                ITreeAttribute attribs = slot.Itemstack.Attributes;
                slot.Itemstack.SetFrom(itemStack);
                slot.Itemstack.Attributes = attribs;
                slot.MarkDirty();
                PlaySound(false, fromPlayer);
            }

            // if slot state is neither - tell client the item has no visor
            else
            {
                VisorResponse res = new VisorResponse() { errorCode = "visorhelmets:ingameerror-novisorinslot" };
                serverChannel.SendPacket(res, fromPlayer as IServerPlayer);
            }
        }

        public override void Dispose()
        {
            // Unpatches by the mod id, which is the same id PatchAll used in StartPre.
            harmony?.UnpatchAll(Mod.Info.ModID);
        }

        #endregion
    }

    /// <summary>
    /// Empty contract: receiving the packet is itself the signal to toggle.
    /// </summary>
    [ProtoBuf.ProtoContract]
    public class VisorRequest
    {
    }

    [ProtoBuf.ProtoContract]
    public class VisorResponse
    {
        /// <summary>
        /// A language key, set only for errors; the empty default is treated by the client as no
        /// error.
        /// </summary>
        [ProtoBuf.ProtoMember(1)]
        public string errorCode = string.Empty;
    }
}
