/*
 * Opens every accessible container within four blocks of the caster in a single cast. OnCastStop
 * walks a cube centred on the caster's block and acts on each generic typed container that is not
 * both locked and empty and where the caster has use rights. On the server, for each such
 * container, it sends the dialog data to the caster, registers the inventory as open and announces
 * the lid opening to others. Mana is charged once per cast, however many containers were found,
 * including none. ApplyItemTeleport and AOEGetAllEntityItems form a separate path that pulls loose
 * item entities near a selected block to the caster.
 */
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;

namespace dravolor.src.system.spells.researched.tier2.general;

public class Prise1: SpellBase
{
    public Prise1() : base(nameof(ESpellNames.prise1))
    {
        Tier = 2;
        EssenceType = nameof(ESpellEssenceType.light);
        School = nameof(ESpellSchool.general);
        ManaCost = DravoLor.configSpell.PRISE1_BASE_MANACOST;
        CastTime = DravoLor.configSpell.PRISE1_BASE_CASTTIME;
        Range = DravoLor.configSpell.PRISE1_BASE_RANGE;
        RunParticlesCasting = nameof(EParticleSpellEffects.castinglight);
        SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
    }
    
    public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        
    }
    
    public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        return false;
    }
    
    public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
    {
        if (byEntity is EntityPlayer player)
        {
            IPlayer byPlayer = player.Player;
            ICachingBlockAccessor blockAccessor = player.World.GetCachingBlockAccessor(false, false);
            // Both offsets are inclusive, so each axis spans 9 blocks. That gives 9 × 9 × 9 = 729
            // positions per cast, each with its own block-entity lookup.
            var min = player.Pos.AsBlockPos.AddCopy(-4, -4, -4);
            var max = player.Pos.AsBlockPos.AddCopy(4, 4, 4);
            blockAccessor.Begin();

            blockAccessor.WalkBlocks(min, max,
                (block, x, y, z) =>
                {
                    BlockEntityGenericTypedContainer blockentity = player.Api.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z)) as BlockEntityGenericTypedContainer;
                    if (blockentity != null)
                    {
                        // An empty put-locked inventory is skipped. A locked inventory that still
                        // has contents is opened.
                        if (blockentity.Inventory.PutLocked && blockentity.Inventory.Empty)
                        {
                            return;
                        }

                        // Containers where use access is not granted are skipped without any
                        // message from this code.
                        if (player.World.Claims.TestAccess(byPlayer, new BlockPos(x, y, z, 0), EnumBlockAccessFlags.Use) != EnumWorldAccessResponse.Granted)
                        {
                            return;
                        }

                        // Opening happens only on the server. The first packet carries the
                        // inventory class name, translated dialog title, column count and
                        // contents, so the client can build the dialog. OpenInventory then records
                        // the inventory as open for the caster.
                        if (player.Api.World is IServerWorldAccessor)
                        {
                            byte[] data;
                            data = BlockEntityContainerOpen.ToBytes("BlockEntityInventory", Lang.Get(blockentity.dialogTitleLangCode), (byte)blockentity.quantityColumns, blockentity.Inventory);
                            ((ICoreServerAPI)player.Api).Network.SendBlockEntityPacket((IServerPlayer)byPlayer, new BlockPos(x, y, z, 0), 5000, data);
                            byPlayer.InventoryManager.OpenInventory((IInventory)blockentity.Inventory);
                            // The lid packet is flagged with whether any entity already holds the
                            // lid open. It is broadcast to players near the block, skipping the
                            // caster.
                            data = SerializerUtil.Serialize<OpenContainerLidPacket>(new OpenContainerLidPacket(byPlayer.Entity.EntityId, blockentity.LidOpenEntityId.Count > 0));
                            ((ICoreServerAPI)player.Api).Network.BroadcastBlockEntityPacket(new BlockPos(x, y, z, 0), 5001, data, new IServerPlayer[] { (IServerPlayer)byPlayer });
                        }
                    }

                });

            if (byEntity.World.Side.IsServer()) byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f, 1f);
            
            // The charge sits outside the walk, so it is taken even when no container qualified.
            ConsumeManaForSpell(player, Id, isspellscrollIn);
        }
    }
    
    public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        return true;
    }

    /// <summary>
    /// Moves at most 8 item entities returned by AOEGetAllEntityItems to the caster's position
    /// raised by eye height. With a null selection nothing moves. Items past the eighth, in
    /// whatever order the search returned them, stay where they are.
    /// </summary>
    protected void ApplyItemTeleport(EntityPlayer playerIn, BlockSelection blockSel)
    {
        var i = 0;
        var max = 8;

        if (blockSel != null)
        {
            foreach (var item in AOEGetAllEntityItems(playerIn, blockSel.Position.ToVec3d()))
            {
                if (i < max)
                {
                    item.Pos.SetPos(playerIn.Pos.Copy().Add(0, playerIn.LocalEyePos.Y, 0));
                    i += 1;
                }
                else
                {
                    break;
                }
            }
        }
    }

    protected Entity[] AOEGetAllEntityItems(EntityAgent entityIn, Vec3d posIn)
    {
        // The search is centred half a block into the given block on each axis, with a range of 2
        // both horizontally and vertically, and keeps only item entities.
        var range = 2f;
        var aoeRaidedItems = entityIn.World.GetEntitiesAround(posIn.AddCopy(0.5f, 0.5f, 0.5f), range, range, e => e is EntityItem);
        return aoeRaidedItems;
    }
}
