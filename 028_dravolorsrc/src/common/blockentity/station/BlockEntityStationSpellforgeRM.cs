/*
 * Runs a spellforge station block: a 32-slot display inventory whose slot 0 holds an empty spell
 * cipher and whose slot 11 holds a catalyst fragment, both drawn on the block through per-slot
 * transformation matrices. A one-second tick checks whether cipher and fragment are both present,
 * counts a charge timer up to a tier-dependent maximum, and then raises a ready flag that the
 * hover text reports. RunAttemptToDiscoverSpell, called with an essence type, tier and school,
 * rolls against configured success rates: success swaps the cipher for a random matching
 * researchable spell, failure applies debuffs, damage, rifts and creature spawns. Player clicks
 * place and take items by selection-box index, and part of the state is saved and restored through
 * tree attributes.
 */
using dravolor.src.client.renderer.block;
using dravolor.src.common.block;
using dravolor.src.common.block.station;
using dravolor.src.common.item;
using dravolor.src.common.item.spell;
using dravolor.src.common.slot.spellforge;
using dravolor.src.system;
using dravolor.src.system.abstracts.wipdisabled;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using SpellBase = dravolor.src.system.abstracts.SpellBase;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace dravolor.src.common.blockentity.station
{
    
    /// <summary>
    /// Display block entity for the spellforge that also accepts world-edit rotation through
    /// IRotatable; the inventory, charge flags and timers below are the state shared between the
    /// tick, the interaction handlers and the hover text.
    /// </summary>
    public class BlockEntityStationSpellforgeRM : BlockEntityDisplay, IRotatable
    {
        /// <summary>
        /// Looks up the animatable behavior on every access and yields null when the block has
        /// none, which is why Initialize calls InitializeAnimator through a null-conditional.
        /// </summary>
        private BlockEntityAnimationUtil animUtil {
            get {
                return GetBehavior<BEBehaviorAnimatable>()?.animUtil;
            }
        }

        public static string NAME { get; } = "BlockEntityStationSpellforgeRM";

        /// <summary>
        /// Client-only renderer, created in Initialize and torn down by DisposeRenderer; it stays
        /// null on the server.
        /// </summary>
        private MagicStationSpellforgeRendererRM renderer;

        /// <summary>
        /// Shape type read from the placing itemstack or the saved tree; initShelf does nothing
        /// while it is null, so no mesh is built for a block that never received one.
        /// </summary>
        private string type;

        /// <summary>
        /// Material passed with the type to the block's mesh cache; it is saved and loaded
        /// alongside the type.
        /// </summary>
        private string material;

        /// <summary>
        /// Cached client mesh from BlockStationSpellforgeRM.GetOrCreateMesh; Initialize only asks
        /// initShelf to build it while it is still null.
        /// </summary>
        private MeshData mesh;

        /// <summary>
        /// Model matrix that turns the mesh by MeshAngleRad about the block centre, rebuilt on
        /// every initShelf call on the client.
        /// </summary>
        private float[] mat;

        private MeshData planeInput;

        private MeshData planeOutput;

        /// <summary>
        /// Yaw of the model in radians; it is saved, subtracted from by OnTransformed and used both
        /// for the mesh matrix and for placing displayed items.
        /// </summary>
        public float MeshAngleRad { get; set; }

        /// <summary>
        /// Saved and loaded under the powered-on key and copied into the dialog tree; the tick
        /// logic in this class does not read it.
        /// </summary>
        public bool BlockPoweredOn { get; set; }

        /// <summary>
        /// Mod system that owns rifts; resolved in Initialize and used by SpawnRiftAtLocation to
        /// register a new rift and broadcast the rift list.
        /// </summary>
        protected ModSystemRifts RiftSys;

        /// <summary>
        /// Reset to 0 on every slot change and saved with the block, together with the maximum
        /// below.
        /// </summary>
        public float InputItemProcessingTimeCurrent { get; set; }

        public float InputItemProcessingTimeMax { get; set; }

        /// <summary>
        /// Builds a new array on each access holding every index 0 to 31 of the 32-slot inventory,
        /// so the Contains checks in initShelf, TryPutTablet and TryPutUpgrade1 pass for any slot
        /// index in that range and initShelf never zeroes a slot's stack size.
        /// </summary>
        public int[] UsableSlots
        {
            get
            {
                int[] slotIds = new int[32];
                for (int i = 0; i < 32; i++)
                {
                    slotIds[i] = i;
                }
                return slotIds;
            }
        }

        public override InventoryBase Inventory => inventory;

        public override string InventoryClassName => "StationSpellforgeContents";
        
        /// <summary>
        /// Created in the constructor with 32 slots whose kinds are picked by CreateSlot; it gets
        /// its ID and position later in Initialize.
        /// </summary>
        public InventoryGeneric inventory;

        public virtual string DialogTitle => Lang.Get("Spellforge");
        
        /// <summary>
        /// Cleared in Initialize, saved as an itemstack under its own key and passed to the dialog
        /// as "itemstackname".
        /// </summary>
        public ItemStack OutputItemResult { get; set; }
        
        /// <summary>
        /// Saved under the same key name that SetDialogValues uses, so the dialog and the save data
        /// carry one spelling.
        /// </summary>
        public string OutputItemName { get; set; }

        public long lastOwnPlayerCollideMs { get; private set; }
        
        public long lastEntityCollideMs { get; private set; }
        
        /// <summary>
        /// Saved and loaded as a string; a tree without the key leaves it null.
        /// </summary>
        public string SelectedSpellNameFromGui { get; set; }

        /// <summary>
        /// Attribute keys shared by save, load and dialog code; the inventory ID one becomes the
        /// prefix of a position-based inventory ID. Renaming a key changes save and load together,
        /// but trees saved under the old key then load the default value instead.
        /// </summary>
        protected string SpellForgeInventoryIDTextOnly { get; } = "blockentity-spellforge-inventoryid_rm";
        
        protected string SpellForgeProcessingCurrentTimeTextOnly { get; } = "blockentity-spellforge-processingtimecurrent_rm";
        
        protected string SpellForgeProcessingMaxTimeTextOnly { get; } = "blockentity-spellforge-processingtimemax_rm";
        
        protected string SpellForgeSelectedSpellNameFromGuiTextOnly { get; } = "blockentity-spellforge-selectedspellnamefromgui_rm";
        
        protected string SpellForgePoweredOnTextOnly { get; } = "blockentity-spellforge-poweredon_rm";

        /// <summary>
        /// Saved and loaded as an int with a default of 0; the logic shown here does not change it.
        /// </summary>
        public int CurrentUpgradeCap { get; set; }

        /// <summary>
        /// Recomputed on every tick by RunNexusUpgradeCheckRunes: true only while slot 11 is filled
        /// and the input holds a "spellcipherempty-tier" item. It is not saved, so after a reload
        /// it stays false until the first tick.
        /// </summary>
        public bool CurrentUpgradeRunes { get; set; }

        /// <summary>
        /// Final ready flag of the charge cycle, set one tick after IsReadyRunesDetected; cleared
        /// whenever the fragment or cipher goes missing or the output slot fills. Not saved, so
        /// Initialize resets it.
        /// </summary>
        public bool IsReadyToCreateSpellCipher { get; set; }

        /// <summary>
        /// Intermediate flag raised when the charge timer reaches its maximum; while it is set the
        /// tick stops counting and promotes the state to IsReadyToCreateSpellCipher on the next
        /// pass.
        /// </summary>
        public bool IsReadyRunesDetected { get; set; }
        
        /// <summary>
        /// Charge counter that the tick raises by 1 per call, not by elapsed time; with the 1000 ms
        /// listener that is roughly one unit per second. Not saved, so a reload restarts charging.
        /// </summary>
        public float PoweringUpTotalTimer;
        
        /// <summary>
        /// Charge target; the constructor sets 30, and the tick replaces it with 60, 150 or 300
        /// according to the cipher tier found in the input slot.
        /// </summary>
        public float PoweringUpTotalMax { get; set; }

        public IDictionary<string, SpellForgeRecipes> SpellForgeRecipes = new Dictionary<string, SpellForgeRecipes>();

        public int getInventoryStackLimit()
        {
            return 64;
        }

        public float GetModelOffsetX = 0.06f;

        public float GetModelOffsetZ = 0.02f;

        public float GetModelOffsetY = 0.46f;

        /// <summary>
        /// Slot and part indices. SlotInput and SlotTablet are both 0, so the cipher placed through
        /// TryPutTablet is the same item the tick and the discovery code read as input.
        /// </summary>
        public int SlotInput = 0;

        /// <summary>
        /// Slot 1 is created as an ItemSlotOutput; the charge cycle only runs while this slot is
        /// empty.
        /// </summary>
        public int SlotOutput = 1;

        public int SlotTablet = 0;
        
        /// <summary>
        /// Fragment slots; placing and taking accept both 11 and 12, but only 11 is checked by
        /// RunNexusUpgradeCheckRunes and given a display matrix.
        /// </summary>
        public int SlotUpgradeMaxEnergy1 = 11;

        public int SlotUpgradeMaxEnergy2 = 12;
        
        /// <summary>
        /// Part index 13 (selection box 16) is only used by GetBlockInfo to show the list of
        /// researchable spells; no item is placed through it here.
        /// </summary>
        public int SlotDisplaySpellsToResearch = 13;

        /// <summary>
        /// Sets the default charge target, builds the 32-slot inventory through CreateSlot and
        /// hooks the slot-change and open/close events; the inventory ID and world are supplied
        /// later in Initialize.
        /// </summary>
        public BlockEntityStationSpellforgeRM()
        {
            PoweringUpTotalMax = 30;
            inventory = new InventoryGeneric(32, null, null, CreateSlot);
            inventory.SlotModified += OnSlotModified;
            inventory.OnInventoryClosed += OnInventoryClosed;
            inventory.OnInventoryOpened += OnInvOpened;
        }

        /// <summary>
        /// Field initializers run before the constructor body, so SlotInput and SlotOutput already
        /// hold 0 and 1 whenever the inventory calls this; slot 0 becomes the spellforge input
        /// slot, slot 1 an output slot and every other index a plain slot.
        /// </summary>
        private ItemSlot CreateSlot(int id, InventoryGeneric self)
        {
            if (id == SlotInput)
            {
                return new ItemSlotSpellforgeInput(self);
            }
            else if (id == SlotOutput)
            {
                return new ItemSlotOutput(self);
            }
            else
            {
                return new ItemSlot(self);
            }
        }

        /// <summary>
        /// Set in Initialize to a stack of one "spellicon-nospell" item.
        /// </summary>
        public ItemStack prevItemStack { get; set; }

        /// <summary>
        /// Caching block accessor created in Initialize, used by ConsumeMagicRunes to walk and edit
        /// neighbour blocks, and disposed when the block unloads.
        /// </summary>
        protected ICachingBlockAccessor BlockAccess;

        /// <summary>
        /// Runs on both sides once the block entity is in the world; the base call comes first so
        /// Api, Pos and Block are usable by the steps after it.
        /// </summary>
        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            // Clears both result stacks on every start, including one that FromTreeAttributes may
            // already have loaded if it ran first.
            InputItemResult = null;
            OutputItemResult = null;
            prevItemStack = new ItemStack(api.World.GetItem(new AssetLocation("dravolor:spellicon-nospell")), 1);

            inventory.Pos = Pos;
            // The inventory ID combines the key prefix with the block position, so each station
            // gets its own ID: a block at 10, 64, -5 yields
            // "blockentity-spellforge-inventoryid_rm-10/64/-5".
            inventory.LateInitialize(SpellForgeInventoryIDTextOnly + "-" + Pos.X + "/" + Pos.Y + "/" + Pos.Z, api);

            counterrotate = 0;
            // The charge cycle runs from this 1000 ms listener on both sides; each call advances
            // the timer by one regardless of dt.
            RegisterGameTickListener(OnInfusionTick, 1000);
            
            if (api.World.Side == EnumAppSide.Client)
            {
                // The shape's Y rotation is handed to the animator so the animated model faces the
                // same way as the block variant.
                var rota = Block.Shape.rotateY;

                animUtil?.InitializeAnimator("spellforge", null, null, new Vec3f(0, rota, 0));
            }
            IsReadyToCreateSpellCipher = false;
            IsReadyRunesDetected = false;

            // Both flags false; this accessor is only usable between Begin calls, which
            // ConsumeMagicRunes issues before walking.
            BlockAccess = api.World.GetCachingBlockAccessor(false, false);
            PoweringUpTotalTimer = 0;

            RiftSys = api.ModLoader.GetModSystem<ModSystemRifts>();
            if (api is ICoreClientAPI)
            {
                // Registered for the AfterBlit stage, the same stage DisposeRenderer unregisters
                // from.
                renderer = new MagicStationSpellforgeRendererRM(api as ICoreClientAPI, Pos);
                (api as ICoreClientAPI).Event.RegisterRenderer(renderer, EnumRenderStage.AfterBlit, "magicstationspellforgerenderer");
            }

            // FromTreeAttributes may have loaded the type before Api existed, when initShelf
            // returned early; this builds the mesh once Api is available.
            if (mesh == null && type != null) initShelf();
        }

        /// <summary>
        /// Returns early until Api is set, a type is known and the block is a
        /// BlockStationSpellforgeRM, so it can be called from load, placement and initialization in
        /// any order.
        /// </summary>
        public void initShelf()
        {
            if (Api == null || type == null || !(Block is BlockStationSpellforgeRM)) return;

            if (Api.Side == EnumAppSide.Client)
            {
                mesh = (Block as BlockStationSpellforgeRM).GetOrCreateMesh(type, material);
                // Translating to the block centre, rotating and translating back turns the mesh
                // about its middle rather than about the block's corner.
                mat = Matrixf.Create().Translate(0.5f, 0.5f, 0.5f).RotateY(MeshAngleRad).Translate(-0.5f, -0.5f, -0.5f).Values;
            }

            // Zeroes the stack size of any slot not listed in UsableSlots; with the present list
            // covering all 32 slots, every slot keeps its size.
            int[] usableSlots = UsableSlots;
            for (int i = 0; i < Inventory.Count; i++)
            {
                if (!usableSlots.Contains(i))
                {
                    Inventory[i].MaxSlotStackSize = 0;
                }
            }
        }
        
        /// <summary>
        /// Builds the hover text. Players without the magic-unlocked watched attribute set to true
        /// get only a single line; everyone else gets messages chosen by the hovered part, the slot
        /// contents and the charge flags.
        /// </summary>
        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            if (!forPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") || !forPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                return;
            }

            dsc.AppendLine("================================");
            // Selection boxes 0 to 2 belong to the block itself, so subtracting 3 maps boxes to
            // slots: box 3 is slot 0 (cipher), box 14 is slot 11 (fragment) and box 16 is part 13
            // (research list).
            var partIndex = forPlayer.CurrentBlockSelection.SelectionBoxIndex - 3;
            // Hovering the research part shows only the list and returns before any of the status
            // messages below.
            if (partIndex == SlotDisplaySpellsToResearch)
            {
                if (!inventory[SlotInput].Empty)
                {
                    var DisplaySlot = inventory[SlotInput];
                    var DisplayStack = DisplaySlot.Itemstack;
                    var DisplayCollectible = DisplayStack.Collectible;
                    // Only an empty cipher produces the list; any other item in the input slot
                    // just gets the closing separator.
                    if (DisplayCollectible?.Code?.Path?.Contains("spellcipherempty-") == true)
                    {
                        dsc.AppendLine("Potential spells to discover:");

                     
                        // Concatenating an enum value with "-" uses its name, so these test for
                        // substrings such as "-neutral", "-light" and "-dark" in the item code
                        // path.
                        bool bNeutralEssenceType = DisplayCollectible?.Code?.Path?.Contains("-" + ESpellEssenceType.neutral) == true;
                        bool bLightEssenceType = DisplayCollectible?.Code?.Path?.Contains("-" + ESpellEssenceType.light) == true;
                        bool bDarkEssenceType = DisplayCollectible?.Code?.Path?.Contains("-" + ESpellEssenceType.dark) == true;
                        


                        // A "-none" school shows spells of the general school. Every tier filters
                        // by school.
                        bool bNoneSchool = DisplayCollectible?.Code?.Path?.Contains("-none") == true;
                        bool bEvocationSchool = DisplayCollectible?.Code?.Path?.Contains("-" + ESpellSchool.evocation) == true;
                        bool bAlterationSchool = DisplayCollectible?.Code?.Path?.Contains("-" + ESpellSchool.alteration) == true;
                        bool bIncantationSchool = DisplayCollectible?.Code?.Path?.Contains("-" + ESpellSchool.incantation) == true;
                        bool bConjurationSchool = DisplayCollectible?.Code?.Path?.Contains("-" + ESpellSchool.conjuration) == true;
                        

                        // Tier, essence and school are each read independently from the code path,
                        // and every combination that matches appends its own list below.
                        bool tier1 = DisplayCollectible?.Code?.Path?.Contains("-tier1") == true;
                        bool tier2 = DisplayCollectible?.Code?.Path?.Contains("-tier2") == true;
                        bool tier3 = DisplayCollectible?.Code?.Path?.Contains("-tier3") == true;


                        // For a path containing "-tier2", "-light" and "-evocation", only the
                        // tier-2 light dictionary is queried, filtered to the evocation school; a
                        // path matching two schools would print two lists.
                        if (tier1)
                        {
                            if (bNeutralEssenceType)
                            {
                                if (bNoneSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier1Neutral, ESpellSchool.general.ToString());
                                }
                                if (bEvocationSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier1Neutral, ESpellSchool.evocation.ToString());
                                }
                                if (bAlterationSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier1Neutral, ESpellSchool.alteration.ToString());
                                }
                                if (bIncantationSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier1Neutral, ESpellSchool.incantation.ToString());
                                }
                                if (bConjurationSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier1Neutral, ESpellSchool.conjuration.ToString());
                                }
                            }
                            if (bLightEssenceType)
                            {
                                if (bNoneSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier1Light, ESpellSchool.general.ToString());
                                }
                                if (bEvocationSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier1Light, ESpellSchool.evocation.ToString());
                                }
                                if (bAlterationSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier1Light, ESpellSchool.alteration.ToString());
                                }
                                if (bIncantationSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier1Light, ESpellSchool.incantation.ToString());
                                }
                                if (bConjurationSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier1Light, ESpellSchool.conjuration.ToString());
                                }
                            }
                            if (bDarkEssenceType)
                            {
                                if (bNoneSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier1Dark, ESpellSchool.general.ToString());
                                }
                                if (bEvocationSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier1Dark, ESpellSchool.evocation.ToString());
                                }
                                if (bAlterationSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier1Dark, ESpellSchool.alteration.ToString());
                                }
                                if (bIncantationSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier1Dark, ESpellSchool.incantation.ToString());
                                }
                                if (bConjurationSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier1Dark, ESpellSchool.conjuration.ToString());
                                }
                            }
                        }

                        if (tier2)
                        {
                            if (bNeutralEssenceType)
                            {
                                if (bNoneSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier2Neutral, ESpellSchool.general.ToString());
                                }
                                if (bEvocationSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier2Neutral, ESpellSchool.evocation.ToString());
                                }
                                if (bAlterationSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier2Neutral, ESpellSchool.alteration.ToString());
                                }
                                if (bIncantationSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier2Neutral, ESpellSchool.incantation.ToString());
                                }
                                if (bConjurationSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier2Neutral, ESpellSchool.conjuration.ToString());
                                }
                            }
                            if (bLightEssenceType)
                            {
                                if (bNoneSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier2Light, ESpellSchool.general.ToString());
                                }
                                if (bEvocationSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier2Light, ESpellSchool.evocation.ToString());
                                }
                                if (bAlterationSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier2Light, ESpellSchool.alteration.ToString());
                                }
                                if (bIncantationSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier2Light, ESpellSchool.incantation.ToString());
                                }
                                if (bConjurationSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier2Light, ESpellSchool.conjuration.ToString());
                                }
                            }
                            if (bDarkEssenceType)
                            {
                                if (bNoneSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier2Dark, ESpellSchool.general.ToString());
                                }
                                if (bEvocationSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier2Dark, ESpellSchool.evocation.ToString());
                                }
                                if (bAlterationSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier2Dark, ESpellSchool.alteration.ToString());
                                }
                                if (bIncantationSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier2Dark, ESpellSchool.incantation.ToString());
                                }
                                if (bConjurationSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier2Dark, ESpellSchool.conjuration.ToString());
                                }
                            }
                        }

                        if (tier3)
                        {
                            if (bNeutralEssenceType)
                            {
                                if (bNoneSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier3Neutral, ESpellSchool.general.ToString());
                                }
                                if (bEvocationSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier3Neutral, ESpellSchool.evocation.ToString());
                                }
                                if (bAlterationSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier3Neutral, ESpellSchool.alteration.ToString());
                                }
                                if (bIncantationSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier3Neutral, ESpellSchool.incantation.ToString());
                                }
                                if (bConjurationSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier3Neutral, ESpellSchool.conjuration.ToString());
                                }
                            }
                            if (bLightEssenceType)
                            {
                                if (bNoneSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier3Light, ESpellSchool.general.ToString());
                                }
                                if (bEvocationSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier3Light, ESpellSchool.evocation.ToString());
                                }
                                if (bAlterationSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier3Light, ESpellSchool.alteration.ToString());
                                }
                                if (bIncantationSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier3Light, ESpellSchool.incantation.ToString());
                                }
                                if (bConjurationSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier3Light, ESpellSchool.conjuration.ToString());
                                }
                            }
                            if (bDarkEssenceType)
                            {
                                if (bNoneSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier3Dark, ESpellSchool.general.ToString());
                                }
                                if (bEvocationSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier3Dark, ESpellSchool.evocation.ToString());
                                }
                                if (bAlterationSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier3Dark, ESpellSchool.alteration.ToString());
                                }
                                if (bIncantationSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier3Dark, ESpellSchool.incantation.ToString());
                                }
                                if (bConjurationSchool)
                                {
                                    GetSpellNameAvailableForResearch(dsc, DravoLor.SubSpellDictionaryTier3Dark, ESpellSchool.conjuration.ToString());
                                }
                            }
                        }
                    }

                    dsc.AppendLine("================================");
                }
                else
                {
                    dsc.AppendLine("Insert a spell cipher to see a");
                    dsc.AppendLine("list of researchable spells.");

                    dsc.AppendLine("================================");
                }
                return;
            }

            // Cycles through three idle lines once per second: 7500 ms elapsed gives 7 % 3 = 1,
            // the second line.
            if (inventory[SlotInput].Empty || !CurrentUpgradeRunes)
            {
                string[] roundRobin = new string[]
                {
                    Lang.Get("dravolor:blockinfo-spellforge-infoidle-1"),
                    Lang.Get("dravolor:blockinfo-spellforge-infoidle-2"),
                    Lang.Get("dravolor:blockinfo-spellforge-infoidle-3"),
                };

                dsc.AppendLine(roundRobin[(int)(Api.World.ElapsedMilliseconds / 1000) % 3]);
                dsc.AppendLine("================================");
            }

            // Shown when the input slot is empty or holds something that is not an empty cipher.
            if (inventory[SlotInput].Empty || !inventory[SlotInput].Empty && !inventory[SlotInput].Itemstack.Collectible.Code.Path.Contains("spellcipherempty-"))
            {
                dsc.AppendLine(Lang.Get("dravolor:blockinfo-spellforge-infoidle-1-2"));
                dsc.AppendLine("================================");
            }

            // Shown when slot 11 has no fragment or the config turns fragment upgrades off; the
            // tick itself does not read that config value.
            if (inventory[SlotUpgradeMaxEnergy1].Empty || DravoLor.config.BLOCK_STATIONSPELLFORGE_ENABLEUPGRADEFRAGMENTS == false)
            {
                dsc.AppendLine(Lang.Get("dravolor:blockinfo-spellforge-infoidle-1-3"));
                dsc.AppendLine("================================");
            }

            // Input holds something other than a tier 1, 2 or 3 empty cipher while the output slot
            // is empty.
            if (!inventory[SlotInput].Empty && inventory[SlotOutput].Empty && !inventory[SlotInput].Itemstack.Collectible.Code.Path.Contains("spellcipherempty-tier1") && !inventory[SlotInput].Itemstack.Collectible.Code.Path.Contains("spellcipherempty-tier2") && !inventory[SlotInput].Itemstack.Collectible.Code.Path.Contains("spellcipherempty-tier3"))
            {
                dsc.AppendLine(Lang.Get("dravolor:blockinfo-spellforge-infoidle-1-1"));
                dsc.AppendLine("================================");
            }
            // Charging messages appear only after the timer has counted at least once and before
            // the ready flag is set.
            if (!inventory[SlotInput].Empty && inventory[SlotOutput].Empty && CurrentUpgradeRunes && PoweringUpTotalTimer > 0 && IsReadyToCreateSpellCipher == false)
            {
                string[] roundRobin = new string[]
                {
                    Lang.Get("dravolor:blockinfo-spellforge-infocharging-1"),
                    Lang.Get("dravolor:blockinfo-spellforge-infocharging-2"),
                    Lang.Get("dravolor:blockinfo-spellforge-infocharging-3"),
                };

                dsc.AppendLine(roundRobin[(int)(Api.World.ElapsedMilliseconds / 1000) % 3]);
                dsc.AppendLine("================================");
            }

            // Ready state takes three rotating lines plus two fixed instruction lines.
            if (IsReadyToCreateSpellCipher)
            {
                string[] roundRobin = new string[]
                {
                    Lang.Get("dravolor:blockinfo-spellforge-infoready-1"),
                    Lang.Get("dravolor:blockinfo-spellforge-infoready-2"),
                    Lang.Get("dravolor:blockinfo-spellforge-infoready-3"),
                };

                dsc.AppendLine(roundRobin[(int)(Api.World.ElapsedMilliseconds / 1000) % 3]);
                dsc.AppendLine("================================");
                dsc.AppendLine(" ");
                dsc.AppendLine(Lang.Get("dravolor:blockinfo-spellforge-infoready-1-1"));
                dsc.AppendLine(Lang.Get("dravolor:blockinfo-spellforge-infoready-1-2"));
                dsc.AppendLine("================================");
            }

            // Labels the hovered slot part at the end of the text.
            if (partIndex == SlotTablet)
            {
                dsc.AppendLine(" ");
                dsc.AppendLine("<font color=\"#DEB887\">'Spell cipher' Slot</font>");
            }

            if (partIndex == SlotUpgradeMaxEnergy1)
            {
                dsc.AppendLine(" ");
                dsc.AppendLine("<font color=\"#DEB887\">'Primordial fragment' Slot</font>");
            }
        }

        /// <summary>
        /// Restores the state written by ToTreeAttributes; the base call comes first, as in
        /// Initialize.
        /// </summary>
        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);

            type = tree.GetString("type");
            material = tree.GetString("material");
            MeshAngleRad = tree.GetFloat("meshAngleRad", 0);

            inventory.FromTreeAttributes(tree.GetTreeAttribute("inventory"));
            // Before Initialize, Api is null and resolving the loaded stacks is skipped here.
            if (Api != null) inventory.AfterBlocksLoaded(Api.World);

            BlockPoweredOn = tree.GetBool(SpellForgePoweredOnTextOnly, false);
            InputItemProcessingTimeCurrent = tree.GetFloat(SpellForgeProcessingCurrentTimeTextOnly, 0);
            InputItemProcessingTimeMax = tree.GetFloat(SpellForgeProcessingMaxTimeTextOnly, 0);
            // GetString returns null when the key is absent, so older saves leave no selected
            // spell.
            SelectedSpellNameFromGui = tree.GetString(SpellForgeSelectedSpellNameFromGuiTextOnly);
            CurrentUpgradeCap = tree.GetInt("blockentity-spellforge-currentupgrade-cap_rm", 0);
            OutputItemResult = tree.GetItemstack("outputitemstack-rm", null);
            OutputItemName = tree.GetString("rm-outputitemname");

            // Rebuilds the mesh and rotation matrix from the just-loaded type and angle; before
            // Initialize it returns early and Initialize builds them instead.
            initShelf();
        }
        
        /// <summary>
        /// Saves mesh data, the inventory as a nested tree and the processing values; the charge
        /// timer and the readiness flags are not written, so a reload restarts the charge cycle.
        /// </summary>
        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetString("type", type);
            tree.SetString("material", material);
            tree.SetFloat("meshAngleRad", MeshAngleRad);

            ITreeAttribute invtree = new TreeAttribute();
            inventory.ToTreeAttributes(invtree);
            tree["inventory"] = invtree;
            tree.SetBool(SpellForgePoweredOnTextOnly, BlockPoweredOn);
            tree.SetFloat(SpellForgeProcessingCurrentTimeTextOnly, InputItemProcessingTimeCurrent);
            tree.SetFloat(SpellForgeProcessingMaxTimeTextOnly, InputItemProcessingTimeMax);
            tree.SetString(SpellForgeSelectedSpellNameFromGuiTextOnly, SelectedSpellNameFromGui);
            tree.SetInt("blockentity-spellforge-currentupgrade-cap_rm", CurrentUpgradeCap);
            tree.SetItemstack("outputitemstack-rm", OutputItemResult);
            tree.SetString("rm-outputitemname", OutputItemName);
        }

        private void OnInvOpened(IPlayer player)
        {
        }

        /// <summary>
        /// Flags the containing chunk as changed so the closed inventory's contents are included
        /// when the chunk is saved.
        /// </summary>
        private void OnInventoryClosed(IPlayer player)
        {
            Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
        }

        /// <summary>
        /// Cleared in Initialize and passed to the dialog as "itemstackname2".
        /// </summary>
        public ItemStack InputItemResult { get; set; }
        
        private int counterrotate { get; set; }
        
        /// <summary>
        /// This value, rather than InputItemProcessingTimeMax, is what SetDialogValues sends as the
        /// maximum time.
        /// </summary>
        public float InputItemProcessingTimeMaxModified { get; set; }

        /// <summary>
        /// Any change to any slot resets the processing time and the rotation counter, refetches
        /// the block at this position, and marks the entity dirty with a redraw flag that is true
        /// only on the server.
        /// </summary>
        private void OnSlotModified(int slot)
        {
            InputItemProcessingTimeCurrent = 0;
            counterrotate = 0;
            Block = Api.World.BlockAccessor.GetBlock(Pos);
            MarkDirty(Api.Side == EnumAppSide.Server);
            Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
        }

        /// <summary>
        /// Copies the state a dialog needs into the given tree, using the same power and time keys
        /// as the save data.
        /// </summary>
        private void SetDialogValues(ITreeAttribute dialogTree)
        {
            dialogTree.SetBool(SpellForgePoweredOnTextOnly, BlockPoweredOn);
            dialogTree.SetFloat(SpellForgeProcessingCurrentTimeTextOnly, InputItemProcessingTimeCurrent);
            dialogTree.SetFloat(SpellForgeProcessingMaxTimeTextOnly, InputItemProcessingTimeMaxModified);
            dialogTree.SetItemstack("itemstackname", OutputItemResult);
            dialogTree.SetItemstack("itemstackname2", InputItemResult);
            dialogTree.SetString("rm-outputitemname", OutputItemName);
        }

        /// <summary>
        /// Handles a right-click. Players without the magic-unlocked attribute get a message and
        /// nothing happens. An empty hand takes an item back; otherwise the held item's attributes
        /// pick the target: an item marked shelveable tries the cipher slot, and one marked as a
        /// catalyst tries the fragment slots.
        /// </summary>
        internal bool OnInteract(IPlayer byPlayer, BlockSelection blockSel)
        {
            if (!byPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") || !byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
            {
                SendPlayerMessage(byPlayer.Entity, "msg-world-thisisbeyondyourcomprehension");
                return false;
            }

            ItemSlot slot = byPlayer.InventoryManager.ActiveHotbarSlot;
            var itemstack = slot.Itemstack;
            var collectible = itemstack?.Collectible;
            // Attribute lookups read a missing key as false, so ordinary items are neither
            // shelveable nor catalysts.
            bool Shelveable = collectible?.Attributes != null && collectible.Attributes["spellcipheremptyshelveable"].AsBool(false);
            bool Catalystable = collectible?.Attributes != null && collectible.Attributes["spellcipheremptyshelveablecatalyst"].AsBool(false);

            // The empty-hand check runs after the attribute flags are read; with no itemstack both
            // flags are already false through the null-conditionals.
            if (slot.Empty) return TryTake(byPlayer, blockSel);

            if (Shelveable)
            {
                if (!Shelveable) return false;

                // Items that are not blocks have no place sound, so the player build sound is used
                // instead.
                var sound = slot.Itemstack?.Block?.Sounds?.Place.Location;

                if (TryPutTablet(slot, blockSel, byPlayer))
                {
                    Api.World.PlaySoundAt(sound ?? new AssetLocation("sounds/player/build"), byPlayer.Entity, byPlayer);
                    return true;
                }
            }

            // Reached also when a shelveable item failed to go into the cipher slot, so an item
            // with both attributes can still land in a fragment slot.
            if (Catalystable)
            {
                if (!Catalystable) return false;

                var sound = slot.Itemstack?.Block?.Sounds?.Place.Location;
                if (TryPutUpgrade1(slot, blockSel, byPlayer))
                {
                    Api.World.PlaySoundAt(sound ?? new AssetLocation("sounds/player/build"), byPlayer.Entity, byPlayer);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Accepts only selection box 3, the cipher slot, and moves a single item from the player's
        /// slot into it.
        /// </summary>
        private bool TryPutTablet(ItemSlot slot, BlockSelection blockSel, IPlayer player)
        {
            int selectedIndex = blockSel.SelectionBoxIndex - 3;
            if (selectedIndex != SlotTablet) return false;
            if (!UsableSlots.Contains(selectedIndex)) return false;
            // Each pass inspects the same slot, so the outcome is decided on the first pass: an
            // empty slot takes the item, and an occupied one runs through the loop and returns
            // false.
            for (int i = 0; i < inventory.Count; i++)
            {
                int slotIndex = selectedIndex;

                if (inventory[slotIndex].Empty)
                {
                    if (player.Entity.RightHandItemSlot.Empty != true && player.Entity.RightHandItemSlot.Itemstack.Item is ItemSpellCipherEmptyRM && player.Entity.RightHandItemSlot.Itemstack.Item is ItemSpellCipherRM)
                    {
                        updateMeshes();
                        MarkDirty(true);
                    }

                    // TryPutInto reports how many items moved; with a limit of 1 the result is 0
                    // or 1, and only a move counts as success.
                    var result = slot.TryPutInto(Api.World, inventory[slotIndex], 1);
                    updateMeshes();
                    MarkDirty(true);
                    return result > 0;
                }
            }

            return false;
        }

        /// <summary>
        /// Accepts selection boxes 14 and 15, slots 11 and 12, and puts one item into the chosen
        /// slot only when that slot is empty.
        /// </summary>
        private bool TryPutUpgrade1(ItemSlot slot, BlockSelection blockSel, IPlayer player)
        {
            int selectedIndex = blockSel.SelectionBoxIndex - 3;
            if (selectedIndex != SlotUpgradeMaxEnergy1 && selectedIndex != SlotUpgradeMaxEnergy2) return false;
            if (!UsableSlots.Contains(selectedIndex)) return false;
            int slotIndex = selectedIndex;
            if (inventory[slotIndex].Empty)
            {
                updateMeshes();
                MarkDirty(true);
                var result = slot.TryPutInto(Api.World, inventory[slotIndex], 1);
                updateMeshes();
                MarkDirty(true);
                return result > 0;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Takes one item from the cipher slot or a fragment slot and gives it to the player; part
        /// indices outside those three return false without touching the inventory.
        /// </summary>
        private bool TryTake(IPlayer byPlayer, BlockSelection blockSel)
        {
            int selectedIndex = blockSel.SelectionBoxIndex - 3;
            if (selectedIndex != SlotTablet && selectedIndex != SlotUpgradeMaxEnergy1 && selectedIndex != SlotUpgradeMaxEnergy2) return false;
            if (!inventory[selectedIndex].Empty)
            {
                ItemStack stack = inventory[selectedIndex].TakeOut(1);

                if (byPlayer.InventoryManager.TryGiveItemstack(stack))
                {
                    var sound = stack.Block?.Sounds?.Place.Location;
                    Api.World.PlaySoundAt(sound ?? new AssetLocation("sounds/player/build"), byPlayer.Entity, byPlayer);
                }

                // Whatever is left in the stack after the give attempt is dropped as an item
                // entity at the player's position, offset by half a block on each axis.
                if (stack.StackSize > 0)
                {
                    Api.World.SpawnItemEntity(stack, byPlayer.Entity.Pos.XYZ.AddCopy(0.5, 0.5, 0.5), null);
                }

                updateMeshes();
                MarkDirty(true);
                // Removing the cipher also drops the contents of slots 0 to 10, which includes any
                // result sitting in the output slot.
                if (selectedIndex == SlotTablet) DropAllSynthesisInventoryContents(true);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Spawns the stacks of slots 0 to 10 (or 1 to 10 when droptabletIn is false) one block
        /// above the station's centre with zero velocity, then clears each slot; the fragment slots
        /// 11 and 12 are left in place.
        /// </summary>
        public void DropAllSynthesisInventoryContents(bool droptabletIn)
        {
            Vec3d pos = Pos.ToVec3d();

            int startIndex = 0;

            if (droptabletIn == false)
            {
                startIndex = 1;
            }

            Vec3d spawnPos = pos.AddCopy(0.5, 1.5, 0.5);

            for (int i = startIndex; i <= 10; i++)
            {
                Api.World.SpawnItemEntity(inventory[i].Itemstack, spawnPos, new Vec3d(0, 0, 0));

                inventory[i].Itemstack = null;
                inventory[i].MarkDirty();
            }
        }

        /// <summary>
        /// Takes shape type and material from the placing stack's attributes; with no stack both
        /// become null and initShelf returns without building a mesh.
        /// </summary>
        public override void OnBlockPlaced(ItemStack byItemStack = null)
        {
            base.OnBlockPlaced(byItemStack);
            type = byItemStack?.Attributes.GetString("type");
            material = byItemStack?.Attributes.GetString("material");
            initShelf();
        }
        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();
            DisposeRenderer();
        }
        /// <summary>
        /// Drops every slot at the block's corner position before the base break handling runs.
        /// </summary>
        public override void OnBlockBroken(IPlayer byPlayer = null)
        {
            inventory.DropAll(new Vec3d(Pos.X, Pos.Y, Pos.Z));
            base.OnBlockBroken();
        }
        /// <summary>
        /// Unloading releases both the client renderer and the caching accessor created in
        /// Initialize.
        /// </summary>
        public override void OnBlockUnloaded()
        {
            base.OnBlockUnloaded();
            DisposeRenderer();
            BlockAccess?.Dispose();
        }

        /// <summary>
        /// Safe to call twice: the first call unregisters, disposes and nulls the renderer, and
        /// later calls return at the null check.
        /// </summary>
        private void DisposeRenderer()
        {
            if (renderer == null) return;
            (Api as ICoreClientAPI)?.Event.UnregisterRenderer(renderer, EnumRenderStage.AfterBlit);
            renderer.Dispose();
            renderer = null;
        }

        /// <summary>
        /// Overrides without calling the base method, so packets sent from the server to this block
        /// entity are dropped here.
        /// </summary>
        public override void OnReceivedServerPacket(int packetid, byte[] data)
        {
        }

        /// <summary>
        /// Applies a world-edit rotation by subtracting it from the saved angle and writing the
        /// result back into the tree: an angle of 0 turned by 90 degrees becomes about -1.5708
        /// radians. The flip axis is not used.
        /// </summary>
        public void OnTransformed(ITreeAttribute tree, int degreeRotation, EnumAxis? flipAxis)
        {
            MeshAngleRad = tree.GetFloat("meshAngleRad");
            MeshAngleRad -= degreeRotation * GameMath.DEG2RAD;
            tree.SetFloat("meshAngleRad", MeshAngleRad);
        }

        /// <summary>
        /// Same angle update as the shorter overload; the block and item ID mappings are not used.
        /// </summary>
        public void OnTransformed(IWorldAccessor worldAccessor, ITreeAttribute tree, int degreeRotation, Dictionary<int, AssetLocation> oldBlockIdMapping, Dictionary<int, AssetLocation> oldItemIdMapping, EnumAxis? flipAxis)
        {
            MeshAngleRad = tree.GetFloat("meshAngleRad");
            MeshAngleRad -= degreeRotation * GameMath.DEG2RAD;
            tree.SetFloat("meshAngleRad", MeshAngleRad);
        }

        /// <summary>
        /// Builds one matrix per slot for the display renderer, but only slots 0 and 11 receive
        /// one; every other entry stays null.
        /// </summary>
        protected override float[][] genTransformationMatrices()
        {
            tfMatrices = new float[Inventory.Count][];

            for (int index = 0; index < Inventory.Count; index++)
            {
                if (index == SlotTablet)
                {
                    float xoffset = -0.25f;
                    float yoffset = 0.205f;
                    float zoffset = 0.285f;

                    // These checks run in sequence, so a code path containing more than one facing
                    // word ends with the offsets of the last match, west taking precedence.
                    if (Block.Code.Path.Contains("-north"))
                    {
                        xoffset = -0.1675f;
                        yoffset = 0.068f;
                        zoffset = -0.18f;
                    }

                    if (Block.Code.Path.Contains("-south"))
                    {
                        xoffset = 0.1675f;
                        yoffset = 0.068f;
                        zoffset = 0.15f;
                    }

                    if (Block.Code.Path.Contains("-east"))
                    {
                        xoffset = -0.1675f;
                        yoffset = 0.068f;
                        zoffset = 0.15f;
                    }

                    if (Block.Code.Path.Contains("-west"))
                    {
                        xoffset = 0.1675f;
                        yoffset = 0.068f;
                        zoffset = -0.18f;
                    }

                    Vec3f offset = new Vec3f(xoffset, yoffset, zoffset);

                    // Turns the offset by the model angle so the cipher keeps the same place
                    // relative to the station however the mesh is rotated.
                    offset = new Matrixf().RotateY(MeshAngleRad).TransformVector(offset.ToVec4f(0.0f)).XYZ;

                    // Scale comes first in the chain, so the item and every translation after it
                    // are enlarged by 1.5; the item is then turned about the block's vertical
                    // centre line by the model angle plus about half a turn.
                    tfMatrices[index] = new Matrixf().Scale(1.5f, 1.5f, 1.5f).Translate(offset.X, offset.Y, offset.Z).Translate(0.5f, 0.0f, 0.5f).RotateY(MeshAngleRad + 3.14f).Translate(-0.5f, 0.0f, -0.5f).Values;
                }

                // The fragment sits 0.415 blocks up with no horizontal offset; rotating a purely
                // vertical offset about Y leaves it unchanged.
                if (index == SlotUpgradeMaxEnergy1)
                {
                    float xoffset = 0f;
                    float yoffset = 0.415f;
                    float zoffset = 0f;

                    Vec3f offset = new Vec3f(xoffset, yoffset, zoffset);

                    offset = new Matrixf().RotateY(MeshAngleRad).TransformVector(offset.ToVec4f(0.0f)).XYZ;

                    tfMatrices[index] = new Matrixf().Translate(offset.X, offset.Y, offset.Z).Translate(0.5f, 0.0f, 0.5f).RotateY(MeshAngleRad).Translate(-0.5f, 0.0f, -0.5f).Values;
                }
            }

            return tfMatrices;
        }

        /// <summary>
        /// Advances the charge cycle once per call. While the fragment or a tier cipher is missing,
        /// or the output is filled, the timer and both flags are cleared, each only marking dirty
        /// when it actually changes. Otherwise the timer climbs to the tier maximum,
        /// IsReadyRunesDetected is raised, and the next call sets IsReadyToCreateSpellCipher.
        /// </summary>
        private void OnInfusionTick(float dt)
        {
            RunNexusUpgradeCheckRunes(Api.World, Pos);
            if (CurrentUpgradeRunes == false)
            {
                if (IsReadyToCreateSpellCipher == true)
                {
                    IsReadyToCreateSpellCipher = false;
                    MarkDirty(true);
                }
                if (PoweringUpTotalTimer > 0)
                {
                    PoweringUpTotalTimer = 0;
                    MarkDirty(true);
                }
                if (IsReadyRunesDetected == true)
                {
                    IsReadyRunesDetected = false;
                    MarkDirty(true);
                }
            }
            else
            {
                // Flags the chunk as changed on every active tick so the running state is part of
                // the next chunk save.
                Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();

                if (inventory[SlotInput].Empty == false && inventory[SlotOutput].Empty == true && inventory[SlotInput].Itemstack.Collectible.Code.Path.Contains("spellcipherempty-tier") == true)
                {
                    // Tier targets are 60, 150 and 300 counts for tiers 1, 2 and 3.
                    if (inventory[SlotInput].Itemstack.Collectible.Code.Path.Contains("spellcipherempty-tier1"))
                    {
                        if (PoweringUpTotalMax != 60f)
                        {
                            PoweringUpTotalMax = 60f;
                        }
                    }
                    if (inventory[SlotInput].Itemstack.Collectible.Code.Path.Contains("spellcipherempty-tier2"))
                    {
                        if (PoweringUpTotalMax != 150f)
                        {
                            PoweringUpTotalMax = 150f;
                        }
                    }
                    if (inventory[SlotInput].Itemstack.Collectible.Code.Path.Contains("spellcipherempty-tier3"))
                    {
                        if (PoweringUpTotalMax != 300f)
                        {
                            PoweringUpTotalMax = 300f;
                        }
                    }

                    // Tier 1 trace from 0: the first active call checks 0 against 60 and raises
                    // the timer to 1; the 61st call sees 60, sets IsReadyRunesDetected and raises
                    // the timer to 61; the 62nd call takes the else branch and sets the ready
                    // flag.
                    if (CurrentUpgradeRunes == true && IsReadyRunesDetected == false)
                    {
                        if (PoweringUpTotalTimer >= PoweringUpTotalMax)
                        {
                            if (IsReadyRunesDetected == false)
                            {
                                IsReadyRunesDetected = true;
                                MarkDirty(true);
                            }
                        }
                        PoweringUpTotalTimer = PoweringUpTotalTimer + 1;
                    }
                    else
                    {
                        if (IsReadyToCreateSpellCipher == false && IsReadyRunesDetected == true)
                        {
                            IsReadyToCreateSpellCipher = true;
                            MarkDirty(true);
                        }
                    }
                }
                else
                {
                    if (IsReadyToCreateSpellCipher == true)
                    {
                        IsReadyToCreateSpellCipher = false;
                        MarkDirty(true);
                    }

                    if (PoweringUpTotalTimer > 0)
                    {
                        PoweringUpTotalTimer = 0;
                        MarkDirty(true);
                    }
                    if (IsReadyRunesDetected == true)
                    {
                        IsReadyRunesDetected = false;
                        MarkDirty(true);
                    }
                }
            }
        }

        /// <summary>
        /// Removes rune blocks in the 3 by 3 ring around the station on its own layer and then
        /// recomputes the fragment state. Normal runes are always replaced with air; temporal runes
        /// only when a 1 to 100 roll is at most the configured chance, so a chance of 25 removes
        /// them on rolls 1 to 25.
        /// </summary>
        public void ConsumeMagicRunes(IWorldAccessor worldIn, BlockPos posIn)
        {
            BlockPos blockPosStart = posIn.AddCopy(-1, 0, -1);

            BlockPos blockPosEnd = posIn.AddCopy(1, 0, 1);

            // The caching accessor has to be begun before it is walked and edited.
            BlockAccess.Begin();

            BlockAccess.WalkBlocks(blockPosStart, blockPosEnd, (block, x, y, z) =>
            {
                // A fresh roll is drawn for every block in the area, runes or not.
                int blockrunedtemporalrandomchance = worldIn.Rand.Next(1, 101);
                if (block is BlockMagicRuneRM && block.Code.Path.Contains("-temporal"))
                {
                    if (blockrunedtemporalrandomchance <= DravoLor.config.BLOCK_TEMPORALMAGICRUNE_CONSUMPTIONCHANCE)
                    {
                        // Block ID 0 replaces the rune; the block is then marked dirty and its
                        // light removed so lighting updates at that spot.
                        BlockAccess.SetBlock(0, new BlockPos(x, y, z));

                        BlockAccess.MarkBlockDirty(new BlockPos(x, y, z));
                        BlockAccess.RemoveBlockLight(block.LightHsv, new BlockPos(x, y, z));
                    }
                }
                if (block is BlockMagicRuneRM && block.Code.Path.Contains("-normal"))
                {
                    BlockAccess.SetBlock(0, new BlockPos(x, y, z));

                    BlockAccess.MarkBlockDirty(new BlockPos(x, y, z));
                    BlockAccess.RemoveBlockLight(block.LightHsv, new BlockPos(x, y, z));
                }

                return;
            }, false);

            RunNexusUpgradeCheckRunes(worldIn, posIn);
        }

        /// <summary>
        /// Sets CurrentUpgradeRunes from the slots only: true when slot 11 holds something and the
        /// input holds a "spellcipherempty-tier" item. It marks the entity dirty on every call, so
        /// each tick sends an update even when nothing changed.
        /// </summary>
        protected bool RunNexusUpgradeCheckRunes(IWorldAccessor world, BlockPos pos)
        {
            if (!inventory[SlotUpgradeMaxEnergy1].Empty && !inventory[SlotInput].Empty && inventory[SlotInput].Itemstack.Collectible.Code.Path.Contains("spellcipherempty-tier"))
            {
                CurrentUpgradeRunes = true;
                MarkDirty(true);
                return true;
            }
            else
            {
                CurrentUpgradeRunes = false;
                MarkDirty(true);
                return false;
            }
        }

        /// <summary>
        /// Acts only on the client, passing the message key to RMHelpers.SendPacketPlayerMessage;
        /// on the server it does nothing.
        /// </summary>
        private void SendPlayerMessage(Entity entityIn, string messageIn)
        {
            if (entityIn.World.Side.IsClient())
            {
                RMHelpers.SendPacketPlayerMessage(entityIn.World, messageIn);
            }
            return;
        }

        /// <summary>
        /// Server-only: finds the server player by UID and sends the localized "dravolor:"-prefixed
        /// message to the general chat group as a notification.
        /// </summary>
        private void SendServerToPlayerMessage(EntityPlayer byEntityIn, string messageIn)
        {
            if (byEntityIn.World.Side != EnumAppSide.Server) return;
            IServerPlayer plr = byEntityIn.World.PlayerByUid(byEntityIn.PlayerUID) as IServerPlayer;
            plr.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:" + messageIn), EnumChatType.Notification);
        }

        /// <summary>
        /// Same as the other overload, with one value such as a spell name passed into the
        /// localized text.
        /// </summary>
        private void SendServerToPlayerMessage(EntityPlayer byEntityIn, string messageIn, string varIn)
        {
            if (byEntityIn.World.Side != EnumAppSide.Server) return;
            IServerPlayer plr = byEntityIn.World.PlayerByUid(byEntityIn.PlayerUID) as IServerPlayer;
            plr.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:" + messageIn, varIn), EnumChatType.Notification);
        }

        /// <summary>
        /// Rolls 1 to 100 against the tier's configured success rate (100 for any other tier). A
        /// rate of 70 succeeds on rolls 1 to 70 and goes on to choose a spell; otherwise a second
        /// roll picks one of three mishaps.
        /// </summary>
        public void RunAttemptToDiscoverSpell(EntityPlayer playerIn, string essencetypeIn, int tierIn, string schoolIn)
        {
            int SUCCESS = 100;
            int MINOR = 0;
            int MAJOR = 0;
            int CRITICAL = 0;
            if (tierIn == 1)
            {
                SUCCESS = DravoLor.config.SPELLFORGE_CIPHERSUCCESSRATE_TIER1;

                // With these thresholds the failure roll maps 66 to 100 to the first branch (35 of
                // 100), 33 to 65 to the second (33 of 100), and 1 to 32 to the last, because a
                // roll of at least 1 always passes a threshold of 0.
                MINOR = 66;
                MAJOR = 33;
                CRITICAL = 0;
            }
            else if (tierIn == 2)
            {
                SUCCESS = DravoLor.config.SPELLFORGE_CIPHERSUCCESSRATE_TIER2;

                MINOR = 66;
                MAJOR = 33;
                CRITICAL = 0;

            }
            else if (tierIn == 3)
            {
                SUCCESS = DravoLor.config.SPELLFORGE_CIPHERSUCCESSRATE_TIER3;

                MINOR = 66;
                MAJOR = 33;
                CRITICAL = 0;
            }
            int successrandomchance = playerIn.World.Rand.Next(1, 101);
            if (successrandomchance <= SUCCESS)
            {
                CalculateNewSpellToDiscover(playerIn, essencetypeIn, tierIn, schoolIn);
            }
            else
            {
                int mishaprandomchance = playerIn.World.Rand.Next(1, 101);
                if (mishaprandomchance >= MINOR)
                {
                    // First mishap: blindness and fatigue, then a 51 in 100 chance (rolls 50 to
                    // 100) of an agony debuff chosen by light level at the player's position,
                    // followed by 1 suffocation damage and a saturation loss of 100.
                    RMHelpers.SendPacketApplyDebuffBlind(10, playerIn);
                    RMHelpers.SendPacketApplyDebuffFatigue(30, playerIn);

                    int damagerandomchance = playerIn.World.Rand.Next(1, 101);
                    if (damagerandomchance >= 50)
                    {
                        var lightLevel = playerIn.World.BlockAccessor.GetLightLevel(playerIn.Pos.XYZInt.AsBlockPos, EnumLightLevelType.MaxLight);

                        // Light 14 and above gives the lucent agony, 12 and below the umbral one;
                        // at exactly 13 neither applies.
                        if (lightLevel >= 14)
                        {
                            RMHelpers.SendPacketApplyDebuffLucentAgony(60, playerIn);
                        }
                        if (lightLevel <= 12)
                        {
                            RMHelpers.SendPacketApplyDebuffUmbralAgony(60, playerIn);
                        }
                    }
                    playerIn.ReceiveDamage(new DamageSource
                    {
                        Source = EnumDamageSource.Unknown,
                        Type = EnumDamageType.Suffocation
                    }, 1f);
                    playerIn.ReceiveSaturation(-100, EnumFoodCategory.Unknown, 0);
                    SendServerToPlayerMessage(playerIn, "msg-world-yourbodywithers");
                }
                else if (mishaprandomchance >= MAJOR)
                {
                    SendServerToPlayerMessage(playerIn, "msg-world-yourmindshatters");
                    RMHelpers.SendPacketApplyDebuffConfusion(15, playerIn);
                    RMHelpers.SendPacketApplyDebuffManaburn(15, playerIn);

                    int dxyzOffsetmax = 2;
                    // Next(4) - 2 gives an offset from -2 to 1 on each axis, one step more on the
                    // negative side.
                    int dxrandom = playerIn.World.Rand.Next(2 * dxyzOffsetmax) - dxyzOffsetmax;
                    int dyrandom = playerIn.World.Rand.Next(2 * dxyzOffsetmax) - dxyzOffsetmax;
                    int dzrandom = playerIn.World.Rand.Next(2 * dxyzOffsetmax) - dxyzOffsetmax;

                    Vec3d currentPos = playerIn.Pos.XYZ;

                    Vec3d spawnPosition = new Vec3d();
                    // The int casts truncate toward zero: X of -3.7 with offset 1 becomes -3 + 1 +
                    // 0.5 = -1.5. The Y value is raised by just over 2 blocks.
                    spawnPosition.Set((int)currentPos.X + dxrandom + 0.5, (int)currentPos.Y + dyrandom + 0.001 + 2, (int)currentPos.Z + dzrandom + 0.5);

                    // Second mishap: the player's temporal stability is zeroed, a size-3 rift
                    // lasting about 60 hours is opened near them, and a creature spawns on a 50 in
                    // 100 roll.
                    RunDealStabilityDMG(playerIn);

                    SpawnRiftAtLocation(spawnPosition.AsBlockPos, 3f, 60);

                    int stabilitydrifterrandomchance = playerIn.World.Rand.Next(100);
                    if (stabilitydrifterrandomchance >= 50)
                    {
                        RunDrifterSpawning(playerIn, spawnPosition);
                    }
                }
                else if (mishaprandomchance >= CRITICAL)
                {
                    SendServerToPlayerMessage(playerIn, "msg-world-yourrealitywarps");
                    RMHelpers.SendPacketApplyDebuffRustSickness(30, playerIn);
                    RMHelpers.SendPacketApplyDebuffManaburn(15, playerIn);

                    // Third mishap uses a wider offset, Next(6) - 3, giving -3 to 2 on each axis.
                    int dxyzOffsetmax = 3;
                    int dxrandom = playerIn.World.Rand.Next(2 * dxyzOffsetmax) - dxyzOffsetmax;
                    int dyrandom = playerIn.World.Rand.Next(2 * dxyzOffsetmax) - dxyzOffsetmax;
                    int dzrandom = playerIn.World.Rand.Next(2 * dxyzOffsetmax) - dxyzOffsetmax;

                    Vec3d currentPos = playerIn.Pos.XYZ;

                    Vec3d spawnPosition = new Vec3d();
                    spawnPosition.Set((int)currentPos.X + dxrandom + 0.5, (int)currentPos.Y + dyrandom + 0.001 + 2, (int)currentPos.Z + dzrandom + 0.5);

                    SpawnRiftAtLocation(spawnPosition.AsBlockPos, 3f, 60);

                    int stabilitydrifterrandomchance = playerIn.World.Rand.Next(100);
                    if (stabilitydrifterrandomchance >= 50)
                    {
                        RunDrifterSpawning(playerIn, spawnPosition);
                    }

                    // This spawn is unconditional, so the third mishap produces one or two
                    // creatures.
                    RunDrifterSpawning(playerIn, spawnPosition);
                }
            }
        }

        /// <summary>
        /// Rolls 1 to 100: 50 and above (51 of 100) spawns a "drifter-normal", the rest a
        /// "shiver-surface". Both codes have no domain, so they resolve in the default game domain.
        /// </summary>
        private void RunDrifterSpawning(EntityPlayer playerIn, Vec3d spawnPos)
        {
            EntityProperties entityTypeDrifter = playerIn.World.GetEntityType(new AssetLocation("drifter-normal"));
            EntityProperties entityTypeShiver = playerIn.World.GetEntityType(new AssetLocation("shiver-surface"));
            int enttyrandomchance = Api.World.Rand.Next(1, 101);
            if (enttyrandomchance >= 50)
            {
                DoSpawn(entityTypeDrifter, spawnPos, 0);
            }
            else
            {
                DoSpawn(entityTypeShiver, spawnPos, 0);
            }
        }

        /// <summary>
        /// Gathers every spell in the full dictionary whose tier, essence type and researchable
        /// flag match, then filters by school, where "none" selects only general-school spells. One
        /// is picked uniformly at random and its cipher replaces the input.
        /// </summary>
        private void CalculateNewSpellToDiscover(EntityPlayer player, string essencetypeIn, int tierIn, string schoolIn)
        {
            IDictionary<string, SpellBase> possiblesubspellPartsList = new Dictionary<string, SpellBase>();

            foreach (string section in DravoLor.FullSpellDictionary.Keys)
            {
                if (DravoLor.FullSpellDictionary.Keys == null)
                {
                    continue;
                }

                if (possiblesubspellPartsList.ContainsKey(section))
                {
                    continue;
                }

                // Essence type and school are compared with Equals against the strings passed in.
                bool tierMatches = DravoLor.FullSpellDictionary[section].Tier == tierIn;
                bool essenceMatches = DravoLor.FullSpellDictionary[section].EssenceType.Equals(essencetypeIn);
                if (!tierMatches || !essenceMatches || !DravoLor.FullSpellDictionary[section].ResearchableBySpellforge)
                {
                    continue;
                }

                if (schoolIn.Equals(ESpellSchool.none.ToString()))
                {
                    if (DravoLor.FullSpellDictionary[section].School.Equals(ESpellSchool.general.ToString()))
                    {
                        possiblesubspellPartsList.Add(section, DravoLor.FullSpellDictionary[section]);
                    }
                }
                else if (DravoLor.FullSpellDictionary[section].School.Equals(schoolIn))
                {
                    possiblesubspellPartsList.Add(section, DravoLor.FullSpellDictionary[section]);
                }
            }

            if (possiblesubspellPartsList.Count > 0)
            {
                // The random index is applied to the dictionary's enumeration order through
                // ElementAt.
                int index = player.World.Rand.Next(0, possiblesubspellPartsList.Count);

                string spellname3md = Lang.Get("dravolor:item-grimoire-" + DravoLor.FullSpellDictionary[possiblesubspellPartsList.ElementAt(index).Key].Id);
                SendServerToPlayerMessage(player, "msg-world-newspelldiscovered", spellname3md);
                // Defaults to the input item itself; it is replaced only when a
                // "dravolor:spellcipher-" item exists for the chosen key.
                var spellContentsResult = Inventory[SlotInput].Itemstack.Item;

                if (Api.World.GetItem(new AssetLocation("dravolor:spellcipher-" + possiblesubspellPartsList.ElementAt(index).Key)) != null)
                {
                    spellContentsResult = Api.World.GetItem(new AssetLocation("dravolor:spellcipher-" + possiblesubspellPartsList.ElementAt(index).Key));
                }

                // The input is emptied, the new cipher is written to the output slot and then
                // moved back into the input slot, where it is displayed; the output slot ends up
                // empty again.
                Inventory[SlotInput].TakeOutWhole();

                Inventory[SlotOutput].Itemstack = new ItemStack(spellContentsResult, 1);

                Inventory[SlotOutput].TryPutInto(Api.World, inventory[SlotInput], 1);
                Inventory[SlotInput].MarkDirty();
                Inventory[SlotOutput].MarkDirty();
                MarkDirty(true);
                updateMeshes();
            }
            else
            {
                // No matching researchable spell exists, and the input cipher stays in place.
                SendServerToPlayerMessage(player, "msg-world-unabletouseallspellsknown");
            }
        }

        /// <summary>
        /// Returns the block at the given X and Z, at the entity's whole-block Y plus the offset: a
        /// player at Y 70 with offset 2 reads the block at Y 72, in dimension 0.
        /// </summary>
        public Block SearchBlocksAbovePlayer(Entity parEntity, int pointX, int pointonhitboxY, int pointZ)
        {
            Block block = parEntity.World.BlockAccessor.GetBlock(new BlockPos(pointX, parEntity.Pos.XYZInt.Y + pointonhitboxY, pointZ, 0));
            return block;
        }

        /// <summary>
        /// Registers a new rift centred half a block into the block above posIn. It ends after
        /// dieIn hours plus a random extra under one hour; storing it under its ID replaces any
        /// rift already held under that ID, and the rift list is then broadcast.
        /// </summary>
        public void SpawnRiftAtLocation(BlockPos posIn, float sizeIn, double dieIn)
        {
            Vec3d position = posIn.ToVec3d().Add(0.5, 1.5, 0.5);
            float size = sizeIn;

            Rift rift = new Rift()
            {
                RiftId = RiftSys.NextRiftId,
                Position = position,
                Size = size,
                SpawnedTotalHours = Api.World.Calendar.TotalHours,
                DieAtTotalHours = Api.World.Calendar.TotalHours + Api.World.Rand.NextDouble() + dieIn,
            };

            RiftSys.riftsById[rift.RiftId] = rift;
            RiftSys.BroadCastRifts(null);
        }

        /// <summary>
        /// Zeroes the player's temporal stability, but only when the world config has temporal
        /// stability turned on and the player carries that watched attribute.
        /// </summary>
        public void RunDealStabilityDMG(EntityPlayer playerIn)
        {
            if (playerIn.Api.World.Config.HasAttribute("temporalStability") && playerIn.Api.World.Config.GetBool("temporalStability", false))
            {
                if (playerIn.WatchedAttributes.HasAttribute("temporalStability"))
                {
                    playerIn.WatchedAttributes.SetDouble("temporalStability", 0);
                }
            }
        }

        /// <summary>
        /// Creates the entity, sets its herd ID if it is an agent, places it at the spawn point
        /// with a random yaw from 0 to 2π, records that point as its position before falling, and
        /// tags its origin before spawning.
        /// </summary>
        private void DoSpawn(EntityProperties entityType, Vec3d spawnPosition, long herdid)
        {
            var entity = Api.ClassRegistry.CreateEntity(entityType);
            if (entity is EntityAgent)
            {
                (entity as EntityAgent).HerdId = herdid;
            }

            entity.Pos.SetPos(spawnPosition);
            entity.Pos.SetYaw((float)Api.World.Rand.NextDouble() * GameMath.TWOPI);
            entity.Pos.SetFrom(entity.Pos);
            entity.PositionBeforeFalling.Set(entity.Pos.X, entity.Pos.Y, entity.Pos.Z);
            entity.Attributes.SetString("origin", "timedistortion");

            Api.World.SpawnEntity(entity);

            // This flag is set after the entity has been added to the world.
            entity.Attributes.SetBool("ignoreDaylightFlee", true);
        }

        /// <summary>
        /// Appends one bullet line per entry that is researchable and whose school string equals
        /// schoolIn, showing the localized grimoire name of the spell's Id in a coloured font tag.
        /// </summary>
        protected void GetSpellNameAvailableForResearch(StringBuilder dsc, IDictionary<string, SpellBase> dictionaryIn, string schoolIn)
        {
            foreach (KeyValuePair<string, SpellBase> entry in dictionaryIn)
            {
                if (!entry.Value.ResearchableBySpellforge) continue;
                if (!entry.Value.School.Equals(schoolIn)) continue;
                dsc.AppendLine(" <font color=\"#99c9f9\">• " + Lang.Get("dravolor:item-grimoire-" + entry.Value.Id) + "</font>");
            };
        }
    }
}
