/*
 * Block entity for a ritual sigil that, on the client, checks the blocks around it against a
 * ritual pattern and shows the player what is missing or which reagents to add. A right click from
 * a player whose magic-unlocked attribute is true, and who is not holding one of the listed
 * spellcasting tools, toggles the display. Interact asks GetMissingRitualBlocks, which loads the
 * pattern for this block's type and variant and tests each offset with
 * DoesBlockMatchRitualPattern; it then either highlights the misses coloured by block type or
 * shows the reagent message. A once-per-second client tick counts up after each Interact and
 * clears the highlight once the count passes ten. Every highlight and clear call uses one shared
 * highlight slot, so each call replaces the one before, and the completeness flag is saved and
 * loaded through the tree attributes.
 */
using Cairo;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using dravolor.src.common.block;
using dravolor.src.common.block.crystal;
using dravolor.src.common.block.lightsource;
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.modsystems;
using dravolor.src.system.rituals;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using dravolor.src.common.item;
using dravolor.src.common.item.tool;
using dravolor.src.common.item.tool.spellcasting;
using Vintagestory.Client.NoObf;

#nullable disable
namespace dravolor.src.common.blockentity.sigil;

public class BlockEntityRitualSigilRM : BlockEntityOpenableContainer, ITexPositionSource
{
    /// <summary>
    /// Set up in Initialize on both sides, before the client-only branch.
    /// </summary>
    private readonly ParticleSystemRM ParticleSystem = new();
    /// <summary>
    /// Assigned only in Initialize on the client, so it stays null on the server, which is why
    /// calls through it use ?.
    /// </summary>
    protected ICoreClientAPI capi;
    /// <summary>
    /// Single-slot inventory built in the constructor and exposed through the Inventory override.
    /// </summary>
    public InventoryGeneric inventory;
    // The item being tesselated
    protected Item nowTesselatingItem;
    // The shape being tesselated
    protected Shape nowTesselatingShape;
    // Texture position
    public TextureAtlasPosition firstTexPos;
    /// <summary>
    ///  Whether the multiblock structure is complete
    /// </summary>
    public bool MultiblockStructureComplete { get; set; }
    /// <summary>
    ///  Whether we can see the missing blocks in the ritual
    /// </summary>
    public bool CanSeeMissingBlocks { get; set; }

    /// <summary>
    /// Highlight slot id passed to every HighlightBlocks call in this class; because highlighting
    /// and clearing use the same id, the empty list sent on clear replaces the coloured highlight
    /// instead of adding a second set.
    /// </summary>
    private const int RITUAL_HIGHLIGHT_SLOT = 9411;
    // Max slots
    public int MaxSlots { get; set; }
    // Inventory
    public override InventoryBase Inventory => inventory;
    // Inventory class name
    public override string InventoryClassName => "GenericStationContents";
    // Atlas size
    public Size2i AtlasSize => capi.BlockTextureAtlas.Size;
    // Name of the BlockEntity
    public static string NAME { get; } = "BlockEntityRitualSigilRM";


    // Attribute transform code
    public virtual string AttributeTransformCode => "onDisplayTransform";

    // Texture position
    public TextureAtlasPosition this[string textureCode]
    {
        // Resolves a texture code to an atlas position for nowTesselatingItem, which must be set
        // first because it is dereferenced without a null check. The lookup order is the item's
        // texture for that code, then its "all" texture, then the shape's texture map, and finally
        // the code itself used as an asset location.
        get
        {
            AssetLocation assetLocation = null;
            if (nowTesselatingItem.Textures.TryGetValue(textureCode, out var ctex))
            {
                assetLocation = ctex.Baked.BakedName;
            }
            else if (nowTesselatingItem.Textures.TryGetValue("all", out ctex))
            {
                assetLocation = ctex.Baked.BakedName;
            }
            else
            {
                // The ?. skips the shape lookup when no shape is set, which leaves assetLocation
                // null for the fallback below.
                nowTesselatingShape?.Textures.TryGetValue(textureCode, out assetLocation);
            }

            if (assetLocation == null)
            {
                // For example, a code "metal" found nowhere becomes AssetLocation("metal"), and
                // the atlas check below then looks that location up.
                assetLocation = new AssetLocation(textureCode);
            }

            TextureAtlasPosition texPos = capi.BlockTextureAtlas[assetLocation];
            if (texPos == null)
            {
                // Adds the textures/ prefix and the .png suffix once each, so "metal" becomes
                // textures/metal.png, while a location that already carries them is not doubled.
                IAsset textureAsset = capi.Assets.TryGet(assetLocation.Clone().WithPathPrefixOnce("textures/").WithPathAppendixOnce(".png"));
                if (textureAsset != null)
                {
                    BitmapRef bitmap = textureAsset.ToBitmap(capi);
                    // Inserts the texture under its location and returns its new atlas position in
                    // texPos.
                    capi.BlockTextureAtlas.GetOrInsertTexture(assetLocation, out var _, out texPos);
                }
                else
                {
                    // When no asset exists, the unknown-texture placeholder is returned so
                    // rendering can go on, and a warning names the block, item and location.
                    texPos = capi.BlockTextureAtlas.UnknownTexturePosition;
                    capi.World.Logger.Warning("For render in block " + Block.Code + ", item {0} defined texture {1}, not no such texture found.", nowTesselatingItem.Code, assetLocation);
                }
            }

            return texPos;
        }
    }

    /// <summary>
    ///  Whether the timer for resetting the highlight is running
    /// </summary>
    public bool IsTimerForHighlightResetRunning { get; set; }
    /// <summary>
    ///  The timer for resetting the highlight
    /// </summary>
    public int TimerForHighlightReset { get; set; }

    /// <summary>
    /// Builds one slot and subscribes the inventory events; the handlers use Api, which is only set
    /// in Initialize.
    /// </summary>
    public BlockEntityRitualSigilRM()
    {
        MaxSlots = 1;
        // The slot factory returns the same plain ItemSlot for slot 0 and for any other id.
        inventory = new InventoryGeneric(MaxSlots, null, null, (int id, InventoryGeneric self) => (id != 0) ? new ItemSlot(self) : new ItemSlot(self));
        inventory.SlotModified += OnSlotModified;
        inventory.OnInventoryClosed += OnInventoryClosed;
        inventory.OnInventoryOpened += OnInvOpened;
    }
    public override void Initialize(ICoreAPI api)
    {
        base.Initialize(api);
        // The highlight timer starts stopped and at zero on every load.
        IsTimerForHighlightResetRunning = false;
        TimerForHighlightReset = 0;
        ParticleSystem.InitEntityParticles();
        if (api.World.Side.IsClient())
        {
            // Assign capi
            capi = api as ICoreClientAPI;
            // Ticks every 1000 ms and only on the client, so the highlight timer counts roughly in
            // seconds and never runs on the server.
            this.RegisterGameTickListener(OnGameTickMultiblockStructure, 1000);
        }
    }

    public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
    {
        // Both checks are needed: the attribute must exist and be true, with false as the default
        // when it is absent; failing either gives only the incomprehension line.
        if (!forPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm")
            || !forPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
        {
            dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
            return;
        }
        dsc.AppendLine("================================");
        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-ritualsigil-message1"));
        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-ritualsigil-message2"));
        // Lang.Get returns an unknown key unchanged, so this adds a spacer line.
        dsc.AppendLine(Lang.Get(" "));
        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-ritualsigil-placementgridlastsfor"));
        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-ritualsigil-reagentsmustbesingleitems"));
    }

    public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
    {
        base.FromTreeAttributes(tree, worldForResolving);
        // Reads the completeness flag under the same key that ToTreeAttributes writes; it is false
        // when the key is absent, such as for a newly placed sigil.
        MultiblockStructureComplete = tree.GetBool("blockentity-oculusanchor-multiblockstructurecomplete_rm", false);
    }
        
    public override void ToTreeAttributes(ITreeAttribute tree)
    {
        base.ToTreeAttributes(tree);
        // This key must match the one in FromTreeAttributes exactly, or the flag resets to false
        // on reload.
        tree.SetBool("blockentity-oculusanchor-multiblockstructurecomplete_rm", MultiblockStructureComplete);
    }

    private void OnInvOpened(IPlayer player)
    {
        
    }

    private void OnInventoryClosed(IPlayer player)
    {
        // Drops the dialog reference so a later open builds a fresh one, then marks the chunk
        // modified so inventory changes are saved.
        invDialog?.Dispose();
        invDialog = null;
        Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
    }

    private void OnSlotModified(int slot)
    {
        // Re-reads the block at Pos so Block matches the world before the chunk is marked for
        // saving.
        Block = Api.World.BlockAccessor.GetBlock(Pos);
        Api.World.BlockAccessor.GetChunkAtBlockPos(Pos)?.MarkModified();
    }

    /// <summary>
    ///  Gets the inventory stack limit
    /// </summary>
    public int getInventoryStackLimit()
    {
        return 64;
    }

    public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
    {
        
        // The same two-step magic-unlocked check as GetBlockInfo; a locked player gets a message
        // and no highlight.
        if (!byPlayer.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm")
            || !byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
        {
            SendPlayerMessage(byPlayer.Entity, "msg-world-thisisbeyondyourcomprehension");
            return false;
        }
        // Spellcasting tools don't interact with the sigil
        if (!byPlayer.Entity.RightHandItemSlot.Empty
            && byPlayer.Entity.RightHandItemSlot.Itemstack.Class == EnumItemClass.Item
            && byPlayer.Entity.RightHandItemSlot.Itemstack.Item != null
            && (
                byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolResonatorRM
                || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolProtoWandRM
                || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolBasicWandRM
                || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM))
        {
            return false;
        }
        
        // Only the client toggles, since highlights and capi exist only there. A second click
        // clears the highlight, and the flag flips even when Interact found the structure
        // complete.
        if (Api.World.Side.IsClient())
        {
            if (CanSeeMissingBlocks)
            {
                ClearRitualHighlights(byPlayer);
                CanSeeMissingBlocks = false;
            }
            else
            {
                Interact(byPlayer, true);
                CanSeeMissingBlocks = true;
            }
            return false;
        }
        // The server side does nothing on a right click.
        return false;
    }

    public override void OnBlockRemoved()
    {
        base.OnBlockRemoved();
    }

    public override void OnBlockBroken(IPlayer byPlayer = null)
    {
        if (Api.Side == EnumAppSide.Client)
        {
            // Clears the highlight on the client before the block is gone; ClearRitualHighlights
            // ignores a null player.
            ClearRitualHighlights(byPlayer);
        }
        base.OnBlockBroken(null);
    }

    /// <summary>
    ///  Highlights the missing ritual blocks. If the ritual is complete, shows the required reagents.
    /// </summary>
    public bool Interact(IPlayer byPlayer, bool preferThis)
    {
        // Restarts the timer at zero, so each call gives a fresh window of eleven ticks before
        // OnGameTickMultiblockStructure clears the highlight.
        IsTimerForHighlightResetRunning = true;
        TimerForHighlightReset = 0;
        Dictionary<string, List<BlockPos>> missingBlocks = GetMissingRitualBlocks();

        if (missingBlocks.Count > 0)
        {
            // Sums the misses across all block types; for example, 3 missing candles and 2 missing
            // runes put 5 into the message.
            int totalMissingBlocks = 0;
            foreach (var blockList in missingBlocks.Values)
            {
                totalMissingBlocks += blockList.Count;
            }
            capi?.TriggerIngameError(
                this,
                "incomplete",
                Lang.Get("dravolor:tooltip-block-ritualsigil-incompleteritual", totalMissingBlocks)
            );

            // Highlighting happens only when something is missing, and the method then returns
            // false before any reagent message.
            HighlightMissingRitualBlocks(byPlayer, missingBlocks);

            return false;
        }
        // TEMP REAGENTS
        if (Block.FirstCodePart(2).Equals("ritualofworldessence"))
        {
            // Each ritual type, taken from the third dash part of the block code, selects one
            // reagent message. The checks are separate ifs, but one code part can equal only one
            // string, so at most one fires. Amounts come from the mod config.
            capi?.TriggerIngameError(this, "incomplete", Lang.Get("dravolor:tooltip-block-ritualsigil-throwinrequiredreagents", "Primordial fragment", DravoLor.config.WORLDMAGIC_RITUALOFWORLDESSENCE_REAGENT_AMOUNT));
        }
        if (Block.FirstCodePart(2).Equals("ritualofpurification"))
        {
            capi?.TriggerIngameError(this, "incomplete", Lang.Get("dravolor:tooltip-block-ritualsigil-throwinrequiredreagents", "Arcanus", DravoLor.config.WORLDMAGIC_RITUALOFPURIFICATION_REAGENT_AMOUNT));
        }
        if (Block.FirstCodePart(2).Equals("ritualofcorruption"))
        {
            capi?.TriggerIngameError(this, "incomplete", Lang.Get("dravolor:tooltip-block-ritualsigil-throwinrequiredreagents", "Arcanus", DravoLor.config.WORLDMAGIC_RITUALOFCORRUPTION_REAGENT_AMOUNT));
        }
        if (Block.FirstCodePart(2).Equals("ritualofdecay"))
        {
            capi?.TriggerIngameError(this, "incomplete", Lang.Get("dravolor:tooltip-block-ritualsigil-throwinrequiredreagents", "Primordial fragment", DravoLor.config.WORLDMAGIC_RITUALOFDECAY_REAGENT_AMOUNT));
        }
        if (Block.FirstCodePart(2).Equals("minorritualofcreation"))
        {
            // The three minor rituals share one message that carries no item name or amount.
            capi?.TriggerIngameError(this, "incomplete", Lang.Get("dravolor:tooltip-block-ritualsigil-throwinreagentsminorritual"));
        }
        if (Block.FirstCodePart(2).Equals("minorritualofdestruction"))
        {
            capi?.TriggerIngameError(this, "incomplete", Lang.Get("dravolor:tooltip-block-ritualsigil-throwinreagentsminorritual"));
        }
        if (Block.FirstCodePart(2).Equals("minorritualofbalance"))
        {
            capi?.TriggerIngameError(this, "incomplete", Lang.Get("dravolor:tooltip-block-ritualsigil-throwinreagentsminorritual"));
        }
        if (Block.FirstCodePart(2).Equals("ritualofrunicpower1"))
        {
            capi?.TriggerIngameError(this, "incomplete", Lang.Get("dravolor:tooltip-block-ritualsigil-throwinrequiredreagents", "Arcanus", DravoLor.config.WORLDMAGIC_RITUALOFRUNICPOWER1_REAGENT_AMOUNT));
        }
        if (Block.FirstCodePart(2).Equals("ritualofrunicpower2"))
        {
            capi?.TriggerIngameError(this, "incomplete", Lang.Get("dravolor:tooltip-block-ritualsigil-throwinrequiredreagents", "Etherium", DravoLor.config.WORLDMAGIC_RITUALOFRUNICPOWER2_REAGENT_AMOUNT));
        }
        if (Block.FirstCodePart(2).Equals("ritualofrunicpower3"))
        {
            capi?.TriggerIngameError(this, "incomplete", Lang.Get("dravolor:tooltip-block-ritualsigil-throwinrequiredreagents", "Chimerite", DravoLor.config.WORLDMAGIC_RITUALOFRUNICPOWER3_REAGENT_AMOUNT));
        }
        if (Block.FirstCodePart(2).Equals("ritualofelementalinfusion"))
        {
            // Elemental infusion uses the message variant without an amount.
            capi?.TriggerIngameError(this, "incomplete", Lang.Get("dravolor:tooltip-block-ritualsigil-throwinrequiredreagentsnoamount", "Any spell cipher with elemental variants.", ""));
        }
        if (Block.FirstCodePart(2).Equals("ritualoftherust"))
        {
            capi?.TriggerIngameError(this, "incomplete", Lang.Get("dravolor:tooltip-block-ritualsigil-throwinrequiredreagents", "Primordial fragment", DravoLor.config.WORLDMAGIC_RITUALOFTHERUST1_REAGENT_AMOUNT));
        }
        if (Block.FirstCodePart(2).Equals("ritualofpyrolysis"))
        {
            capi?.TriggerIngameError(this, "incomplete", Lang.Get("dravolor:tooltip-block-ritualsigil-throwinrequiredreagents", "Primordial fragment", DravoLor.config.WORLDMAGIC_RITUALOFPYROLYSIS1_REAGENT_AMOUNT));
        }
        if (Block.FirstCodePart(2).Equals("ritualoforebringer"))
        {
            capi?.TriggerIngameError(this, "incomplete", Lang.Get("dravolor:tooltip-block-ritualsigil-throwinrequiredreagents", "Primordial fragment", DravoLor.config.WORLDMAGIC_RITUALOFOREBRINGER1_REAGENT_AMOUNT));
        }
        if (Block.FirstCodePart(2).Equals("ritualofbinding"))
        {
            // Binding is the only reagent with a fixed amount of one instead of a config value.
            capi?.TriggerIngameError(this, "incomplete", Lang.Get("dravolor:tooltip-block-ritualsigil-throwinrequiredreagents", "Charged animus soul", 1));
        }
        if (Block.FirstCodePart(2).Equals("spellritualofwarding"))
        {
            capi?.TriggerIngameError(this, "incomplete", Lang.Get("dravolor:tooltip-block-ritualsigil-throwinrequiredreagents", "Primordial fragment", DravoLor.config.WORLDMAGIC_RITUALOFWARDING1_REAGENT_AMOUNT));
        }
        if (Block.FirstCodePart(2).Equals("spellritualofgrace"))
        {
            capi?.TriggerIngameError(this, "incomplete", Lang.Get("dravolor:tooltip-block-ritualsigil-throwinrequiredreagents", "Primordial fragment", DravoLor.config.WORLDMAGIC_RITUALOFGRACE1_REAGENT_AMOUNT));
        }
        if (Block.FirstCodePart(2).Equals("spellritualofresonance"))
        {
            capi?.TriggerIngameError(this, "incomplete", Lang.Get("dravolor:tooltip-block-ritualsigil-throwinrequiredreagents", "Primordial fragment", DravoLor.config.WORLDMAGIC_RITUALOFRESONANCE1_REAGENT_AMOUNT));
        }
        // Get the hand slot
        ItemSlot handslot = byPlayer.InventoryManager.ActiveHotbarSlot;
        // If the hand slot is empty, do nothing
        if (handslot.Empty)
        {
            // True only for a complete structure and an empty active hotbar slot;
            // OnPlayerRightClick ignores this value.
            return true;
        }
        return false;
    }

    /// <summary>
    ///  Gets the missing ritual blocks required for the ritual pattern
    /// </summary>
    private Dictionary<string, List<BlockPos>> GetMissingRitualBlocks()
    {
        // Groups missing positions by the pattern's block type string so each group can get its
        // own colour; an empty result means either a complete structure or no pattern.
        var missingByType = new Dictionary<string, List<BlockPos>>();
        // FirstCodePart(2) is the third dash-separated part of the block code and LastCodePart(0)
        // is the last; for a code a-b-ritualofdecay-x they give ritualofdecay and x.
        string type = Block.FirstCodePart(2);
        string variant = Block.LastCodePart(0);

        var rituals = Api.ModLoader.GetModSystem<ModSystemRitualsRM>(true);
        var ritualPattern = rituals.GetRitualPattern(type, variant);
        if (ritualPattern == null)
        {
            // An unknown type and variant pair returns an empty dictionary, which Interact treats
            // as a complete structure before moving on to reagent messages.
            return missingByType;
        }

        foreach (var ritualTypeKvPair in ritualPattern)
        {
            foreach (var vec in ritualTypeKvPair.Value.Positions)
            {
                // Pattern positions are offsets from the sigil; for example, a sigil at
                // (100,50,200) with offset (2,0,-1) checks (102,50,199).
                BlockPos ritualBlockPos = Pos.AddCopy(vec.X, vec.Y, vec.Z);
                var ritualBlockCheck = Api.World.BlockAccessor.GetBlock(ritualBlockPos);

                if (!DoesBlockMatchRitualPattern(ritualTypeKvPair.Value.BlockType, ritualBlockCheck, ritualBlockPos))
                {
                    // A type's list is created on its first miss, so types with no misses never
                    // appear as keys.
                    if (!missingByType.ContainsKey(ritualTypeKvPair.Value.BlockType))
                    {
                        missingByType[ritualTypeKvPair.Value.BlockType] = new List<BlockPos>();
                    }
                    missingByType[ritualTypeKvPair.Value.BlockType].Add(ritualBlockPos);
                }
            }
        }

        return missingByType;
    }

    /// <summary>
    ///  Checks if a block is a valid type for a ritual pattern
    /// </summary>
    private bool DoesBlockMatchRitualPattern(string blockTypeIn, Block blockIn, BlockPos blockPosIn)
    {
        // A position with no block or a block without a code never matches.
        if (blockIn == null || blockIn.Code == null)
        {
            return false;
        }
        // Firewood counts only as a ground storage pile whose block entity holds at least 32
        // game:firewood in one slot; each slot is checked separately, so two slots of 31 and 5
        // still fail.
        if (blockTypeIn.Contains("firewood"))
        {
            if (blockIn is not BlockGroundStorage)
            {
                return false;
            }
            if (Api.World.BlockAccessor.GetBlockEntity(blockPosIn) is not BlockEntityGroundStorage)
            {
                return false;
            }
            var groundStorageEntity = Api.World.BlockAccessor.GetBlockEntity(blockPosIn) as BlockEntityGroundStorage;
            
            #nullable disable
            foreach (var ritualReagent in groundStorageEntity.Inventory)
            {
                if (!ritualReagent.Empty
                    && ritualReagent.Itemstack?.Collectible?.Code?.ToString().Equals("game:firewood") == true
                    && ritualReagent.StackSize >= 32)
                {
                    return true;
                }
            }
            #nullable restore
            return false;
        }
        if (blockTypeIn.Contains("enchantedstone-chiseled"))
        {
            // Chiseled enchanted stone, obelisk, cobblestone, hay and large rust crystals are
            // matched by a path fragment ending in a dash, which accepts any variant after it.
            return blockIn.Code.Path.Contains("enchantedstone-chiseled-");
        }
        if (blockTypeIn.Contains("magicstationobelisk"))
        {
            return blockIn.Code.Path.Contains("magicstationobelisk-normal-");
        }
        if (blockTypeIn.Contains("cobblestone"))
        {
            return blockIn.Code.Path.Contains("cobblestone-");
        }
        if (blockTypeIn.Contains("magicruneblock"))
        {
            return blockIn is BlockMagicRuneRM;
        }
        if (blockTypeIn.Contains("magecandle"))
        {
            return blockIn is BlockMageCandleRM;
        }
        if (blockTypeIn.Contains("hay-normal"))
        {
            return blockIn.Code.Path.Contains("hay-normal-");
        }
        // Rules are tested in order and the first substring hit on the pattern type decides. This
        // rule must come before the generic elementalcrystals rule, or any elemental crystal would
        // satisfy a large rust crystal slot. Types that no rule recognises return false and always
        // count as missing.
        if (blockTypeIn.Contains("elementalcrystals-rust-large"))
        {
            return blockIn.Code.Path.Contains("elementalcrystals-rust-large-");
        }
        if (blockTypeIn.Contains("magicstationancient") && blockTypeIn.Contains("-inert-"))
        {
            // For this station rule both the pattern type and the block path must contain -inert-.
            return blockIn.Code.Path.Contains("magicstationancient") && blockIn.Code.Path.Contains("-inert-");    
        }
        if (blockTypeIn.Contains("manatorch-neutral"))
        {
            // Mana torches work the other way round: a block whose path contains -inert- is
            // rejected.
            return blockIn.Code.Path.Contains("manatorch-neutral-") && !blockIn.Code.Path.Contains("-inert-");
        }
        if (blockTypeIn.Contains("manatorch-light"))
        {
            return blockIn.Code.Path.Contains("manatorch-light-") && !blockIn.Code.Path.Contains("-inert-");
        }
        if (blockTypeIn.Contains("manatorch-dark"))
        {
            return blockIn.Code.Path.Contains("manatorch-dark-") && !blockIn.Code.Path.Contains("-inert-");
        }
        if (blockTypeIn.Contains("torch-basic-lit"))
        {
            // A large upward lantern is accepted in place of a lit basic torch.
            return blockIn.Code.Path.Contains("torch-basic-lit-") || blockIn.Code.Path.Contains("lantern-large-up");
        }
        if (blockTypeIn.Contains("elementalcrystals"))
        {
            return blockIn is BlockElementalCrystalRM;
        }
        return false;
    }
    /// <summary>
    ///  Clears ritual highlights for a player
    /// </summary>
    private void ClearRitualHighlights(IPlayer byPlayer)
    {
        // Guard against a null player, which OnBlockBroken may pass.
        if (byPlayer == null) return;
        
        // Sending an empty list to the shared slot in Absolute mode replaces the earlier highlight
        // and so removes it.
        Api.World.HighlightBlocks(
            byPlayer,
            RITUAL_HIGHLIGHT_SLOT,
            new List<BlockPos>(),
            EnumHighlightBlocksMode.Absolute,
            EnumHighlightShape.Arbitrary);
    }

    /// <summary>
    ///  Highlights missing ritual blocks for a player
    /// </summary>
    private void HighlightMissingRitualBlocks(IPlayer byPlayer, Dictionary<string, List<BlockPos>> missingBlocksIn)
    {
        // Blocks to highlight with color
        var blocksToHighlight = new List<BlockPos>();
        // Colours are kept in a list parallel to the positions: entry i of each list belongs
        // together, so both are filled in the same loop.
        var highlightColors = new List<int>();

        foreach (var typeEntry in missingBlocksIn)
        {
            // Looks up one colour per block type and reuses it for all of that type's positions.
            int highlightColor = RMUtilities.GetHighlightColor(typeEntry.Key);
            foreach (var missingBlockPos in typeEntry.Value)
            {
                blocksToHighlight.Add(missingBlockPos);
                highlightColors.Add(highlightColor);
            }
        }

        // Highlight blocks with their type colors
        Api.World.HighlightBlocks(
            byPlayer,
            RITUAL_HIGHLIGHT_SLOT,
            blocksToHighlight,
            highlightColors,
            EnumHighlightBlocksMode.Absolute,
            EnumHighlightShape.Arbitrary,
            1f);
    }

    public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
    {
        // Returning true skips the default block mesh, so variants whose path contains -on draw
        // nothing here, while other variants render normally.
        if (Block.Code.Path.Contains("-on"))
        {
            return true;
        }
        return false;
    }
    /// <summary>
    ///  Handles the game tick listener for the oculusanchor multiblock structure
    /// </summary>
    private void OnGameTickMultiblockStructure(float dt)
    {
        // Increment TimerForHighlightReset every second if IsTimerForHighlightResetRunning is true
        if (IsTimerForHighlightResetRunning)
        {
            // Increments once per 1000 ms tick while the timer is running.
            TimerForHighlightReset++;
        }
        // Because the test is greater than ten, counts 1 to 10 pass and the eleventh tick after
        // Interact clears, about eleven seconds.
        if (TimerForHighlightReset > 10)
        {
            if (Api.World.Side.IsClient())
            {
                // Uses the local client player, since the tick has no clicking player to pass.
                ClearRitualHighlights(capi.World.Player);
                CanSeeMissingBlocks = false;
            }
            // Stops and resets the timer so the next Interact starts from zero.
            IsTimerForHighlightResetRunning = false;
            TimerForHighlightReset = 0;
        }
    }
    /// <summary>
    ///  Sends a message to all clients of the player
    /// </summary>
    private void SendPlayerMessage(Entity entityIn, string messageIn)
    {
        // Sends only when called on the client; on the server the call does nothing.
        if (entityIn.World.Side.IsClient())
        {
            RMHelpers.SendPacketPlayerMessage(entityIn.World, messageIn);
        }
    }
}
