/*
 * Carries out the server-side effects of the transmutation spells in SpellBase. Each public entry
 * method repeats one gate: at least one of the three RMHelpers deion checks must pass and the
 * entity must run on a server API. Most entry methods then store an aim vector in RMWorldMagic's
 * dictionary under the caster's entity id plus a fixed suffix, and hand off to a private helper.
 * TryBlockTransmuteAbilityToBlock rewrites, refuels or breaks blocks by matching substrings of a
 * block code path. Other helpers respawn serialized entity copies, swap slot stacks for converted
 * forms, or raise stored mana, and successes end with completion particles.
 */
using dravolor.src.common.block.crystal;
using dravolor.src.common.blockentity;
using dravolor.src.common.blockentity.plant;
using dravolor.src.common.blockentity.station;
using dravolor.src.common.blockentity.utility;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system.interfaces
{
     public abstract partial class SpellBase : ISpell
    {
        /// <summary>
        /// Plant-target path of the block cast. Starting from the clicked block, it works out the
        /// position one block above it. When the clicked block is one of the listed plant types, it
        /// asks TryBlockTransmuteAbilityToBlock to act there with the id-0 block, and spawns
        /// completion particles on the clicked block when that helper returns true. A non-plant
        /// block, a client-side call or a caster failing the deion gate leaves the world untouched.
        /// </summary>
        public void useSpellBlockTransmutationAbilityOnTops(string spellidIn, IWorldAccessor worldIn, IPlayer playerIn, BlockPos initialpos, BlockFacing targetInitialFace, Vec3d hitPosition, float customchargeamountIn)
        {
            // Adds 0.5 on X and Z and 1 on Y, giving the centre of the block's upper face. A block
            // at (10, 64, 20) yields (10.5, 65, 20.5), which is later truncated back into a block
            // position one above the clicked one.
            Vec3d blocktopCenter = initialpos.ToVec3d().Add(0.5,1,0.5);
            Vec3d blocksurfaceCenter = RMHelpers.BlockFaceCenterVec3D(initialpos, targetInitialFace);
            if(blocktopCenter == null || blocksurfaceCenter == null)
            {
                return;
            }
            // The clicked block, read from the live world, decides the branch below; a null lookup
            // ends the cast.
            Block initialblock = worldIn.BlockAccessor.GetBlock(initialpos);
            if(initialblock == null)
            {
                return;
            }
            // The cast goes on only when at least one of HasAgedDeion, HasDistilledDeion or
            // HasEchoingDeion is true for the caster and its entity has an Api. playerIn.Entity is
            // cast directly to EntityPlayer, so the method expects a player-backed entity; any
            // other entity type makes the cast throw.
            if ((RMHelpers.HasAgedDeion((EntityPlayer)playerIn.Entity) == false && RMHelpers.HasDistilledDeion((EntityPlayer)playerIn.Entity) == false && RMHelpers.HasEchoingDeion((EntityPlayer)playerIn.Entity) == false) || playerIn.Entity.Api == null)
            {
                return;
            }
            // World changes are made on the server only. The Api has to be an ICoreServerAPI
            // reporting Side Server, so on a client the method returns after the checks without
            // effect.
            if ((playerIn.Entity.Api as ICoreServerAPI) != null && (playerIn.Entity.Api as ICoreServerAPI).Side == EnumAppSide.Server)
            {
                // Only these plant and ground-cover block classes continue. Every other block is
                // left to useSpellBlockTransmutationAbilityOnBlockAndInventory, which rejects
                // exactly this same list, so the two entry points split targets between them.
                if (initialblock is BlockFarmland || initialblock is BlockTallGrass || initialblock is BlockFlowers || initialblock is BlockGrockClaw || initialblock is BlockTFGrass || initialblock is BlockBush || initialblock is BlockSpilihanoSweetBush || initialblock is BlockYuccafilamentum || initialblock is BlockFern)
                {
                    // Looks up the block registered under id 0 and passes it on as blockIn; a null
                    // result ends the cast.
                    Block nullblock = worldIn.BlockAccessor.GetBlock(0);
                    if (nullblock == null)
                    {
                        return;
                    }
                    // The three tier branches make the same call, so the tier matters only through
                    // spellidIn, which the helper reads to pick drop counts and chances. The names
                    // differ, so at most one branch matches, and any other spell id does nothing.
                    if (spellidIn.Equals(ESpellNames.transmutation1.ToString()))
                    {
                        // X and Z are truncated with an int cast and Y goes through
                        // RMMathHelper.ConvertToInt. The top centre (10.5, 65, 20.5) therefore
                        // becomes block (10, 65, 20) when ConvertToInt yields 65; the final 0 is
                        // the dimension.
                        bool activated = TryBlockTransmuteAbilityToBlock(spellidIn, worldIn, playerIn, new BlockPos((int)blocktopCenter.X, RMMathHelper.ConvertToInt(blocktopCenter.Y), (int)blocktopCenter.Z, 0), nullblock);
                        if(activated)
                        {
                            // Particles are spawned on the clicked block, not on the position
                            // above that the helper worked on.
                            TrySpawnTransmutationCompletedParticles(worldIn, initialpos, playerIn);
                        }
                    }
                    if (spellidIn.Equals(ESpellNames.transmutation2.ToString()))
                    {

                        bool activated = TryBlockTransmuteAbilityToBlock(spellidIn, worldIn, playerIn, new BlockPos((int)blocktopCenter.X, RMMathHelper.ConvertToInt(blocktopCenter.Y), (int)blocktopCenter.Z, 0), nullblock);
                        if (activated)
                        {
                            TrySpawnTransmutationCompletedParticles(worldIn, initialpos, playerIn);
                        }
                    }
                    if (spellidIn.Equals(ESpellNames.transmutation3.ToString()))
                    {
                        bool activated = TryBlockTransmuteAbilityToBlock(spellidIn, worldIn, playerIn, new BlockPos((int)blocktopCenter.X, RMMathHelper.ConvertToInt(blocktopCenter.Y), (int)blocktopCenter.Z, 0), nullblock);
                        if (activated)
                        {
                            TrySpawnTransmutationCompletedParticles(worldIn, initialpos, playerIn);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Inventory-fed block cast. Instead of taking a position, it reads the player's current
        /// block selection. It requires the selected face, and the face of the block behind that
        /// touches it, to both be solid, and it rejects the plant types handled by the OnTops
        /// overloads. For the three transmutation tiers it hands the clicked position and face to
        /// ActivateTransmuteSpell, which supplies the block to place from the player's backpack
        /// attributes.
        /// </summary>
        public void useSpellBlockTransmutationAbilityOnBlockAndInventory(string spellidIn, IWorldAccessor worldIn, IPlayer playerIn, ItemSlot slot, float customchargeamountIn)
        {
            if ((RMHelpers.HasAgedDeion((EntityPlayer)playerIn.Entity) == false && RMHelpers.HasDistilledDeion((EntityPlayer)playerIn.Entity) == false && RMHelpers.HasEchoingDeion((EntityPlayer)playerIn.Entity) == false) || playerIn.Entity.Api == null)
            {
                return;
            }
            if ((playerIn.Entity.Api as ICoreServerAPI) != null && (playerIn.Entity.Api as ICoreServerAPI).Side == EnumAppSide.Server)
            {
                // CurrentBlockSelection must be non-null here. The selected block's side at the
                // selected face index has to be solid, otherwise nothing happens.
                if (!(playerIn.Entity.Api as ICoreServerAPI).World.BlockAccessor.GetBlock(playerIn.CurrentBlockSelection.Position).SideSolid[playerIn.CurrentBlockSelection.Face.Index])
                {
                    return;
                }
                // non is the face pointing away from the one clicked: clicking the Up face gives
                // Down.
                var non = playerIn.CurrentBlockSelection.Face.Opposite;
                if(non == null)
                {
                    return;
                }
                // Checks the neighbour on the far side of the selected block. Clicking the Up face
                // of (10, 64, 20) makes non Down, so the neighbour is (10, 63, 20). Its Up side
                // (non.Opposite), the side touching the selected block, must be solid too.
                if (!(playerIn.Entity.Api as ICoreServerAPI).World.BlockAccessor.GetBlock(playerIn.CurrentBlockSelection.Position.AddCopy(non.Normali)).SideSolid[non.Opposite.Index])
                {
                    return;
                }
                var hitPosition = playerIn.CurrentBlockSelection.HitPosition;
                // Position and face come from the selection at the time of the call, not from
                // arguments.
                var initialpos = playerIn.CurrentBlockSelection.Position;
                var targetInitialFace = playerIn.CurrentBlockSelection.Face;
                Vec3d blocktopCenter = initialpos.ToVec3d().Add(0.5, 1, 0.5);
                Vec3d blocksurfaceCenter = RMHelpers.BlockFaceCenterVec3D(initialpos, targetInitialFace);
                if (blocktopCenter == null || blocksurfaceCenter == null)
                {
                    return;
                }
                Block initialblock = worldIn.BlockAccessor.GetBlock(initialpos);
                if (initialblock == null)
                {
                    return;
                }
                if ((RMHelpers.HasAgedDeion((EntityPlayer)playerIn.Entity) == false && RMHelpers.HasDistilledDeion((EntityPlayer)playerIn.Entity) == false && RMHelpers.HasEchoingDeion((EntityPlayer)playerIn.Entity) == false) || playerIn.Entity.Api == null)
                {
                    return;
                }
                if ((playerIn.Entity.Api as ICoreServerAPI) != null && (playerIn.Entity.Api as ICoreServerAPI).Side == EnumAppSide.Server)
                {
                    // Plant targets belong to the OnTops overloads, so here they end the call with
                    // no effect.
                    if (initialblock is BlockFarmland || initialblock is BlockTallGrass || initialblock is BlockFlowers || initialblock is BlockGrockClaw || initialblock is BlockTFGrass || initialblock is BlockBush || initialblock is BlockSpilihanoSweetBush || initialblock is BlockYuccafilamentum || initialblock is BlockFern)
                    {
                        return;
                    }

                    // Each tier branch forwards the same arguments. ActivateTransmuteSpell passes
                    // spellidIn through, so tier differences show up only inside
                    // TryBlockTransmuteAbilityToBlock.
                    if (spellidIn.Equals(ESpellNames.transmutation1.ToString()))
                    {
                        ActivateTransmuteSpell(spellidIn, playerIn, worldIn, targetInitialFace, initialpos, customchargeamountIn);
                    }
                    if (spellidIn.Equals(ESpellNames.transmutation2.ToString()))
                    {
                        ActivateTransmuteSpell(spellidIn, playerIn, worldIn, targetInitialFace, initialpos, customchargeamountIn);
                    }
                    if (spellidIn.Equals(ESpellNames.transmutation3.ToString()))
                    {
                        ActivateTransmuteSpell(spellidIn, playerIn, worldIn, targetInitialFace, initialpos, customchargeamountIn);
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the block to transmute into and applies it above the clicked position. If the
        /// clicked position equals a cached thaumic foundry structure location, it first drops a
        /// foundry item above it and deletes that location from the map component. It then reads
        /// the first stored stack of the caster's backpack from watched attributes. Unless that
        /// stack's code is game: plus the firebolt name, it calls TryBlockTransmuteAbilityToBlock
        /// with the stack's block, and the hotbar stack size decides whether one item is consumed
        /// on success.
        /// </summary>
        private void ActivateTransmuteSpell(string spellidIn, IPlayer playerIn, IWorldAccessor worldIn, BlockFacing initialface, BlockPos initialpos, float customchargeamount)
        {
            // Both mod systems must be present. The server API cast is valid here because the only
            // calls to this method come from the server branch of
            // useSpellBlockTransmutationAbilityOnBlockAndInventory.
            var Utilities = (playerIn.Entity.Api as ICoreServerAPI).ModLoader.GetModSystem<RMUtilities>();
            var WorldMagic = worldIn.Api.ModLoader.GetModSystem<RMWorldMagic>();
            if (Utilities is null)
                return;
            if (WorldMagic is null)
                return;
            // Each returned structure entry's Item1 is converted with AsBlockPos and compared with
            // the clicked position.
            var cs_station_foundry = playerIn.Entity.Api.World.GetCachedStructureLocationsInChunkCentre((long)Utilities.Poisiton_StationThaumicFoundry);
            if(cs_station_foundry.Any(x=>x.Item1.AsBlockPos == initialpos))
            {
                // A match means the clicked block is a recorded foundry: a single foundry block
                // item is dropped and the location record removed, and the transmutation below
                // still runs afterwards.
                Block gottenblock = worldIn.GetBlock(new AssetLocation("dravolor:magicstationthaumicfoundry-thaumicfoundry-north"));
                // The drop point floors the position and then adds 0.5, 1 and 0.5, so a foundry at
                // (10, 64, 20) drops its item at (10.5, 65, 20.5), on top of the block.
                worldIn.SpawnItemEntity(new ItemStack(gottenblock, 1), new Vec3d((int)initialpos.ToVec3d().X + 0.5, (int)initialpos.ToVec3d().Y + 1, (int)initialpos.ToVec3d().Z + 0.5), null);
                worldIn.Api.Logger.Notification("deleted entity");
                // The map component is looked up for the foundry's stored position, and
                // DeleteLocation removes stationLocation_StationThaumicFoundry from it. The two
                // log notices mark the drop and the removal.
                var rm_map = Common.blockentity.RMMapComponent.ForPositionCore(playerIn.Entity.Api as ICoreServerAPI, Utilities.Poisiton_StationThaumicFoundry.AsBlockPos);
                rm_map.DeleteLocation(Utilities.stationLocation_StationThaumicFoundry);
                worldIn.Api.Logger.Notification("deleted structure");
            }

            var hitPosition = playerIn.CurrentBlockSelection.HitPosition;
            // targetpos is the neighbour on the clicked face and is used only as the particle
            // position at the end.
            var targetpos = initialpos.AddCopy(initialface);
            var blockad = worldIn.BlockAccessor.GetBlock(initialpos.AddCopy(initialface));
            if(blockad == null)
            {
                return;
            }
            var targetface = playerIn.CurrentBlockSelection.Face;
            // The transmutation target is built from this top centre of initialpos, so it lands
            // one above the clicked block even when a side face was clicked.
            Vec3d blocktopCenter = initialpos.ToVec3d().Add(0.5, 1, 0.5);
            // The source stack is read from watched attributes along backpack, then 0, then slots,
            // then 0, which is the first slot of the first backpack entry. A missing backpack
            // entry ends the call quietly, and a missing slots tree skips the transmutation.
            var blockInv = playerIn.Entity.WatchedAttributes.GetTreeAttribute("backpack")?.GetTreeAttribute("0") as TreeAttribute;
            if(blockInv == null)
            {
                return;
            }
            var rawSlot = blockInv["slots"] as TreeAttribute;
            if (rawSlot != null)
            {
                // The slot holds an ItemstackAttribute whose value is the stored ItemStack; an
                // empty slot ends the call.
                var sslot = rawSlot.GetAttribute("0") as ItemstackAttribute;

                var val = sslot?.value;
                if (val == null)
                {
                    return;
                }
                // Code.ToString gives the full domain:path form, which is why the comparison below
                // prefixes game: to the spell name.
                var code = val.Collectible.Code.ToString();
                // The active hotbar slot only supplies the count rule below; its stack is not
                // compared with the backpack stack.
                var hotbarslot = playerIn.InventoryManager.ActiveHotbarSlot;

                // The branches split on the active hotbar stack size. Exactly 1 transmutes without
                // consuming anything, more than 1 transmutes and takes one item on success, and 0
                // matches neither. A backpack stack whose code is game: plus the firebolt name is
                // never used as a source.
                if (code != "game:" + ESpellNames.firebolt.ToString() && hotbarslot.StackSize == 1)
                {
                    bool activated = TryBlockTransmuteAbilityToBlock(spellidIn, worldIn, playerIn, new BlockPos((int)blocktopCenter.X, RMMathHelper.ConvertToInt(blocktopCenter.Y), (int)blocktopCenter.Z, 0), val.Block);
                    if (activated)
                    {
                        TrySpawnTransmutationCompletedParticles(worldIn, targetpos, playerIn);
                    }
                }
                if (code != "game:" + ESpellNames.firebolt.ToString() && hotbarslot.StackSize > 1)
                {

                    // A copy of the backpack stack is set to size 1 and wrapped in a new
                    // ItemStack. Only its Block reaches the helper, the same block the first
                    // branch passes.
                    var copyslot = val.GetEmptyClone();
                    copyslot.StackSize = 1;
                    var itemstack = new ItemStack(copyslot.Block, 1);
                    bool activated = TryBlockTransmuteAbilityToBlock(spellidIn, worldIn, playerIn, new BlockPos((int)blocktopCenter.X, RMMathHelper.ConvertToInt(blocktopCenter.Y), (int)blocktopCenter.Z, 0), itemstack.Block);
                    if (activated)
                    {
                        TrySpawnTransmutationCompletedParticles(worldIn, targetpos, playerIn);
                        // One item leaves the hotbar slot only after the helper reports success,
                        // so a cast that changes nothing costs nothing.
                        hotbarslot.TryTake(1);
                    }
                }
            }
        }

        /// <summary>
        /// Entity-targeted cast. It computes a jittered aim point near the caster's head height,
        /// records it for the caster in RMWorldMagic's dictionary, and dispatches to
        /// SpellTransmutation1, 2 or 3 by spell id. entityIn is expected to be an EntityPlayer,
        /// since its PlayerUID is read through an as-cast.
        /// </summary>
        public void useSpellEntityTransmutationAbilityOnTops(string spellidIn, IWorldAccessor worldIn, Entity entityIn, EnumHand handIn, ItemSlot slotIn, float customchargeamountIn)
        {
            var player = worldIn.PlayerByUid((entityIn as EntityPlayer).PlayerUID);
            // WorldMagic is used below without its own null check, so the RMWorldMagic mod system
            // has to be loaded.
            var WorldMagic = worldIn.Api.ModLoader.GetModSystem<RMWorldMagic>();
            if (player == null)
                return;
            if ((RMHelpers.HasAgedDeion(entityIn as EntityPlayer) == false && RMHelpers.HasDistilledDeion(entityIn as EntityPlayer) == false && RMHelpers.HasEchoingDeion(entityIn as EntityPlayer) == false) || entityIn.Api == null)
            {
                return;
            }
            if ((entityIn.Api as ICoreServerAPI) != null && (entityIn.Api as ICoreServerAPI).Side == EnumAppSide.Server)
            {
                // Rand.Next(-100, 100) returns -100 to 99, so X and Z move by -1.00 to 0.99 blocks
                // and Y rises by 1.2. A caster at (100, 70, 200) with draws -50 and 25 aims from
                // (99.5, 71.2, 200.25).
                Vec3d targetentityPos = entityIn.ServerPos.XYZ.Add(worldIn.Rand.Next(-100, 100)*0.01, 1.2, worldIn.Rand.Next(-100, 100) * 0.01);
                // The dictionary key is the entity id followed by a fixed suffix, so entity 42
                // writes under "42spelladjustspellattackdirectiontoclientview" and each cast
                // replaces the earlier entry. This entry point stores the absolute point; the
                // block entry points store a direction from that point to the block instead.
                WorldMagic.server_isspellentityclientmovementblockedbyspellpos_dict[entityIn.EntityId + "spelladjustspellattackdirectiontoclientview"] = targetentityPos;
                // Each tier forwards the aim point to its own SpellTransmutation method. An
                // unmatched spell id still leaves the dictionary entry written.
                if (spellidIn.Equals(ESpellNames.transmutation1.ToString()))
                {
                    SpellTransmutation1(spellidIn, worldIn, entityIn, handIn, slotIn, customchargeamountIn, targetentityPos);
                }
                if (spellidIn.Equals(ESpellNames.transmutation2.ToString()))
                {
                    SpellTransmutation2(spellidIn, worldIn, entityIn, handIn, slotIn, customchargeamountIn, targetentityPos);
                }
                if (spellidIn.Equals(ESpellNames.transmutation3.ToString()))
                {
                    SpellTransmutation3(spellidIn, worldIn, entityIn, handIn, slotIn, customchargeamountIn, targetentityPos);
                }
            }
        }

        /// <summary>
        /// Teleport cast anchored on a transmutation circle. After the gate, it asks RMUtilities
        /// for an entity found over or under a dirt_transmutationcircle block relative to the
        /// caster. For the teleport spell id only, it picks a landing point near that entity's
        /// position and passes it to TryBlockTransmuteAbilityTeleportExternal.
        /// </summary>
        public void useSpellBlockTransmutationAbilityOnTeleportExternal(string spellidIn, IWorldAccessor worldIn, Entity entityinIn, EnumHand handIn, ItemSlot slotIn, float customchargeamountIn)
        {
            // hasDeion is true when all three deion checks fail. That, a missing Api, or a Level
            // other than 0 ends the call.
            var hasDeion = RMHelpers.HasAgedDeion(entityinIn as EntityPlayer) == false && RMHelpers.HasDistilledDeion(entityinIn as EntityPlayer) == false && RMHelpers.HasEchoingDeion(entityinIn as EntityPlayer) == false;
            if (hasDeion || entityinIn.Api == null || entityinIn.Level != 0)
            {
                return;
            }
            // The null-conditional turns a non-server Api into a null Utilities and ends the call;
            // unlike the other entry points, no Side test follows.
            var Utilities = (entityinIn.Api as ICoreServerAPI)?.ModLoader.GetModSystem<RMUtilities>();
            if(Utilities == null) return;
            var tp_stone = Utilities.FindEntityOverOrUnderBlockByType(entityinIn, Utilities.dirt_transmutationcircle);
            if(tp_stone == null) return;
            var tp_stone_Pos = tp_stone.Pos;
            if ((entityinIn.Api as ICoreServerAPI) != null)
            {
                if (spellidIn.Equals(ESpellNames.teleport.ToString()))
                {
                    // Landing choice, with the circle entity at (50, 60, 70): the probe first goes
                    // 20 up to (50, 80, 70). If that block is solid, the target is (50.5, 79,
                    // 70.5), just under it. If it is air, a second probe goes 2 down to (50, 58,
                    // 70). Air there too sends the caster to (50, 58, 70) unchanged, while a solid
                    // block there sends it to (50.5, 61, 70.5), one above the entity's position.
                    var targetpos = tp_stone_Pos.Copy().AddCopy(0, 20, 0);
                    var blockattargetpos = worldIn.BlockAccessor.GetBlock(targetpos.AsBlockPos);
                    // A null block counts the same as a block whose material is air.
                    if (blockattargetpos == null || blockattargetpos.BlockMaterial == EnumBlockMaterial.Air)
                    {
                        targetpos = tp_stone_Pos.Copy().AddCopy(0, -2, 0);
                        blockattargetpos = worldIn.BlockAccessor.GetBlock(targetpos.AsBlockPos);
                        if (blockattargetpos == null || blockattargetpos.BlockMaterial == EnumBlockMaterial.Air)
                        {
                            TryBlockTransmuteAbilityTeleportExternal(spellidIn, worldIn, entityinIn, handIn, slotIn, customchargeamountIn, targetpos);
                        }
                        else
                        {
                            TryBlockTransmuteAbilityTeleportExternal(spellidIn, worldIn, entityinIn, handIn, slotIn, customchargeamountIn, tp_stone_Pos.Copy().AddCopy(0.5, 1, 0.5));
                        }
                    }
                    else
                    {
                        TryBlockTransmuteAbilityTeleportExternal(spellidIn, worldIn, entityinIn, handIn, slotIn, customchargeamountIn, targetpos.Copy().AddCopy(0.5, -1, 0.5));
                    }
                }
            }
        }

        /// <summary>
        /// Foundry-feeding block cast. It stores the direction from the jittered caster point to
        /// the top of the selected block and requires a non-empty active hotbar slot. When any
        /// cached thaumic foundry location is adjacent to the selected block, it calls
        /// ApplyThaumsToThaumicFoundry with the top-centre point.
        /// </summary>
        public void useSpellBlockTransmutationAbilityOnTops(string spellidIn, IWorldAccessor worldIn, Entity entityIn, EnumHand handIn, BlockSelection targetblockposIn, ItemSlot slotIn, float customchargeamountIn)
        {
            var player = worldIn.PlayerByUid((entityIn as EntityPlayer).PlayerUID);
            if (player == null)
                return;
            if ((RMHelpers.HasAgedDeion(entityIn as EntityPlayer) == false && RMHelpers.HasDistilledDeion(entityIn as EntityPlayer) == false && RMHelpers.HasEchoingDeion(entityIn as EntityPlayer) == false) || entityIn.Api == null)
            {
                return;
            }
            if ((entityIn.Api as ICoreServerAPI) != null && (entityIn.Api as ICoreServerAPI).Side == EnumAppSide.Server)
            {
                Vec3d targetentityPos = entityIn.ServerPos.XYZ.Add(worldIn.Rand.Next(-100, 100) * 0.01, 1.2, worldIn.Rand.Next(-100, 100) * 0.01);
                // Top centre of the selected block: (10, 64, 20) gives (10.5, 65, 20.5). The
                // dictionary entry written next is that point minus the caster aim point, so aim
                // (99.5, 71.2, 200.25) and block top (101.5, 65, 200.5) give (2, -6.2, 0.25).
                // Clone keeps targetblockPos intact for the call below.
                Vec3d targetblockPos = targetblockposIn.Position.ToVec3d().Add(0.5,1,0.5);
                (entityIn.Api as ICoreServerAPI).ModLoader.GetModSystem<RMWorldMagic>().server_isspellentityclientmovementblockedbyspellpos_dict[entityIn.EntityId + "spelladjustspellattackdirectiontoclientview"] = targetblockPos.Clone().Sub(targetentityPos);
                var Utilities = (entityIn.Api as ICoreServerAPI)?.ModLoader.GetModSystem<RMUtilities>();
                if (Utilities == null) return;
                // The hotbar stack is not read further; an empty slot just blocks the cast.
                var activeslot = player.InventoryManager.ActiveHotbarSlot;
                if (activeslot.Empty)
                    return;
                var cs_station_foundry = worldIn.Api.World.GetCachedStructureLocationsInChunkCentre((long)Utilities.Poisiton_StationThaumicFoundry);
                // Adjacency is decided by RMUtilities.AreBlocksAdjacentToEachOther between each
                // recorded foundry position and the selected block; one adjacent entry is enough.
                if (cs_station_foundry.Any(x => Utilities.AreBlocksAdjacentToEachOther(x.Item1.AsBlockPos, targetblockposIn.Position)))
                {
                    ApplyThaumsToThaumicFoundry(spellidIn, worldIn, entityIn, handIn, slotIn, customchargeamountIn, targetblockPos);
                }
            }
        }


        /// <summary>
        /// Slot-swap cast. With two distinct non-empty slots, it first swaps their stacks through
        /// TryFlipWith. Only when that succeeds does it record an aim point 25 units along the
        /// caster's view and run TryItemStackSlotTransmutationSlotAbility, which converts stacks
        /// across the whole player inventory.
        /// </summary>
        public void useSpellItemStackSlotTransmutationAbilityOnSlot(ItemSlot from, ItemSlot to, string spellidIn, IWorldAccessor worldIn, Entity entityIn, EnumHand handIn, ItemSlot slotIn, float customchargeamountIn)
        {
            var player = worldIn.PlayerByUid((entityIn as EntityPlayer).PlayerUID);
            if (player == null)
                return;
            if ((RMHelpers.HasAgedDeion(entityIn as EntityPlayer) == false && RMHelpers.HasDistilledDeion(entityIn as EntityPlayer) == false && RMHelpers.HasEchoingDeion(entityIn as EntityPlayer) == false) || entityIn.Api == null)
            {
                return;
            }
            if ((entityIn.Api as ICoreServerAPI) != null && (entityIn.Api as ICoreServerAPI).Side == EnumAppSide.Server)
            {
                // A null or empty slot on either side ends the call, as does passing the same slot
                // twice.
                if (from == null || from.Empty)
                    return;
                if (to == null || to.Empty)
                    return;
                if(from == to)
                    return;
                // The swap runs before the conversion, so from and to already hold each other's
                // former stacks when the helper runs. A refused swap stops everything.
                if (!from.TryFlipWith(to))
                {
                    return;
                }
                (entityIn.Api as ICoreServerAPI).ModLoader.GetModSystem<RMWorldMagic>().server_isspellentityclientmovementblockedbyspellpos_dict[entityIn.EntityId + "spelladjustspellattackdirectiontoclientview"] = player.Entity.ServerPos.XYZ.AddCopy(player.Entity.ServerPos.GetViewVector().Mul(25));
                {

                    // The aim point written just above is the caster position plus its view vector
                    // scaled by 25. For example, (0, 70, 0) looking along +X with a unit view
                    // vector gives (25, 70, 0).
                    TryItemStackSlotTransmutationSlotAbility(spellidIn, worldIn, entityIn, handIn, from, to, customchargeamountIn);
                }
            }
        }

        /// <summary>
        /// Item-entity flip cast. It uses the same gate, direction entry and non-empty hotbar
        /// requirement as the foundry cast, then TryBlockTransmuteAbilityFlipEntity works on
        /// dropped items around the top of the selected block.
        /// </summary>
        public void useSpellBlockTransmutationAbilityOnFlipEntity(string spellidIn, IWorldAccessor worldIn, Entity entityIn, EnumHand handIn, BlockSelection targetblockposIn, ItemSlot slotIn, float customchargeamountIn)
        {
            var player = worldIn.PlayerByUid((entityIn as EntityPlayer).PlayerUID);
            if (player == null)
                return;
            if ((RMHelpers.HasAgedDeion(entityIn as EntityPlayer) == false && RMHelpers.HasDistilledDeion(entityIn as EntityPlayer) == false && RMHelpers.HasEchoingDeion(entityIn as EntityPlayer) == false) || entityIn.Api == null)
            {
                return;
            }
            if ((entityIn.Api as ICoreServerAPI) != null && (entityIn.Api as ICoreServerAPI).Side == EnumAppSide.Server)
            {
                Vec3d targetentityPos = entityIn.ServerPos.XYZ.Add(worldIn.Rand.Next(-100, 100) * 0.01, 1.2, worldIn.Rand.Next(-100, 100) * 0.01);
                Vec3d targetblockPos = targetblockposIn.Position.ToVec3d().Add(0.5, 1, 0.5);
                (entityIn.Api as ICoreServerAPI).ModLoader.GetModSystem<RMWorldMagic>().server_isspellentityclientmovementblockedbyspellpos_dict[entityIn.EntityId + "spelladjustspellattackdirectiontoclientview"] = targetblockPos.Clone().Sub(targetentityPos);
                var Utilities = (entityIn.Api as ICoreServerAPI)?.ModLoader.GetModSystem<RMUtilities>();
                if (Utilities == null) return;
                var activeslot = player.InventoryManager.ActiveHotbarSlot;
                if (activeslot.Empty)
                    return;
                {
                    TryBlockTransmuteAbilityFlipEntity(spellidIn, worldIn, entityIn, handIn, slotIn, customchargeamountIn, targetblockPos);
                }
            }
        }

        /// <summary>
        /// Inventory-wide conversion cast. It records the 25-unit view aim point and runs the
        /// single-slot overload of TryItemStackTransmutationFlipSlotAbility for slotIn.
        /// </summary>
        public void useSpellItemStackTransmutationAbilityOnFlipSlot(string spellidIn, IWorldAccessor worldIn, Entity entityIn, EnumHand handIn, ItemSlot slotIn, float customchargeamountIn)
        {
            var player = worldIn.PlayerByUid((entityIn as EntityPlayer).PlayerUID);
            if (player == null)
                return;
            if ((RMHelpers.HasAgedDeion(entityIn as EntityPlayer) == false && RMHelpers.HasDistilledDeion(entityIn as EntityPlayer) == false && RMHelpers.HasEchoingDeion(entityIn as EntityPlayer) == false) || entityIn.Api == null)
            {
                return;
            }
            if ((entityIn.Api as ICoreServerAPI) != null && (entityIn.Api as ICoreServerAPI).Side == EnumAppSide.Server)
            {
                (entityIn.Api as ICoreServerAPI).ModLoader.GetModSystem<RMWorldMagic>().server_isspellentityclientmovementblockedbyspellpos_dict[entityIn.EntityId + "spelladjustspellattackdirectiontoclientview"] = player.Entity.ServerPos.XYZ.AddCopy(player.Entity.ServerPos.GetViewVector().Mul(25));
                {

                    TryItemStackTransmutationFlipSlotAbility(spellidIn, worldIn, entityIn, handIn, slotIn, customchargeamountIn);
                }
            }
        }

        /// <summary>
        /// Charges the stack in slotIn through TryItemStackTransmitterManaCharge after the usual
        /// gate and the view aim point.
        /// </summary>
        public void useSpellItemStackTransmutationAbilityOnCharge(string spellidIn, IWorldAccessor worldIn, Entity entityIn, EnumHand handIn, ItemSlot slotIn, float customchargeamountIn)
        {
            var player = worldIn.PlayerByUid((entityIn as EntityPlayer).PlayerUID);
            if (player == null)
                return;
            if ((RMHelpers.HasAgedDeion(entityIn as EntityPlayer) == false && RMHelpers.HasDistilledDeion(entityIn as EntityPlayer) == false && RMHelpers.HasEchoingDeion(entityIn as EntityPlayer) == false) || entityIn.Api == null)
            {
                return;
            }
            if ((entityIn.Api as ICoreServerAPI) != null && (entityIn.Api as ICoreServerAPI).Side == EnumAppSide.Server)
            {
                (entityIn.Api as ICoreServerAPI).ModLoader.GetModSystem<RMWorldMagic>().server_isspellentityclientmovementblockedbyspellpos_dict[entityIn.EntityId + "spelladjustspellattackdirectiontoclientview"] = player.Entity.ServerPos.XYZ.AddCopy(player.Entity.ServerPos.GetViewVector().Mul(25));
                {

                    TryItemStackTransmitterManaCharge(spellidIn, worldIn, entityIn, handIn, slotIn, customchargeamountIn);
                }
            }
        }

        /// <summary>
        /// Charges a stack held by a block entity. After the gate, the direction entry and the
        /// non-empty hotbar check, TryBlockTransmitterMana reads the block entity at the top-centre
        /// point of the selection.
        /// </summary>
        public void useSpellBlockTransmutationAbilityOnCharge(string spellidIn, IWorldAccessor worldIn, Entity entityIn, EnumHand handIn, BlockSelection targetblockposIn, ItemSlot slotIn, float customchargeamountIn)
        {
            var player = worldIn.PlayerByUid((entityIn as EntityPlayer).PlayerUID);
            if (player == null)
                return;
            if ((RMHelpers.HasAgedDeion(entityIn as EntityPlayer) == false && RMHelpers.HasDistilledDeion(entityIn as EntityPlayer) == false && RMHelpers.HasEchoingDeion(entityIn as EntityPlayer) == false) || entityIn.Api == null)
            {
                return;
            }
            if ((entityIn.Api as ICoreServerAPI) != null && (entityIn.Api as ICoreServerAPI).Side == EnumAppSide.Server)
            {
                Vec3d targetentityPos = entityIn.ServerPos.XYZ.Add(worldIn.Rand.Next(-100, 100) * 0.01, 1.2, worldIn.Rand.Next(-100, 100) * 0.01);
                Vec3d targetblockPos = targetblockposIn.Position.ToVec3d().Add(0.5, 1, 0.5);
                (entityIn.Api as ICoreServerAPI).ModLoader.GetModSystem<RMWorldMagic>().server_isspellentityclientmovementblockedbyspellpos_dict[entityIn.EntityId + "spelladjustspellattackdirectiontoclientview"] = targetblockPos.Clone().Sub(targetentityPos);
                var Utilities = (entityIn.Api as ICoreServerAPI)?.ModLoader.GetModSystem<RMUtilities>();
                if (Utilities == null) return;
                var activeslot = player.InventoryManager.ActiveHotbarSlot;
                if (activeslot.Empty)
                    return;
                {
                    TryBlockTransmitterMana(spellidIn, worldIn, entityIn, handIn, slotIn, customchargeamountIn, targetblockPos);
                }
            }
        }

        /// <summary>
        /// Same flow as the IPlayer OnTops overload for plant targets, but the helper is
        /// TryBlockTransmuteAbilityForAnyNearbyEntity. That helper respawns cow entities standing
        /// at the position above instead of changing a block.
        /// </summary>
        public void useSpellBlockTransmutationAbilityOnTopsForAnyNearbyEntity(string spellidIn, IWorldAccessor worldIn, IPlayer playerIn, BlockPos initialpos, BlockFacing targetInitialFace, Vec3d hitPosition, float customchargeamountIn)
        {
            Vec3d blocktopCenter = initialpos.ToVec3d().Add(0.5, 1, 0.5);
            Vec3d blocksurfaceCenter = RMHelpers.BlockFaceCenterVec3D(initialpos, targetInitialFace);
            if (blocktopCenter == null || blocksurfaceCenter == null)
            {
                return;
            }
            Block initialblock = worldIn.BlockAccessor.GetBlock(initialpos);
            if (initialblock == null)
            {
                return;
            }
            if ((RMHelpers.HasAgedDeion((EntityPlayer)playerIn.Entity) == false && RMHelpers.HasDistilledDeion((EntityPlayer)playerIn.Entity) == false && RMHelpers.HasEchoingDeion((EntityPlayer)playerIn.Entity) == false) || playerIn.Entity.Api == null)
            {
                return;
            }
            if ((playerIn.Entity.Api as ICoreServerAPI) != null && (playerIn.Entity.Api as ICoreServerAPI).Side == EnumAppSide.Server)
            {
                if (initialblock is BlockFarmland || initialblock is BlockTallGrass || initialblock is BlockFlowers || initialblock is BlockGrockClaw || initialblock is BlockTFGrass || initialblock is BlockBush || initialblock is BlockSpilihanoSweetBush || initialblock is BlockYuccafilamentum || initialblock is BlockFern)
                {
                    Block nullblock = worldIn.BlockAccessor.GetBlock(0);
                    if (nullblock == null)
                    {
                        return;
                    }
                    if (spellidIn.Equals(ESpellNames.transmutation1.ToString()))
                    {
                        // The helper reports true only if at least one entity was replaced, which
                        // is what triggers the particles.
                        bool isActivated = TryBlockTransmuteAbilityForAnyNearbyEntity(spellidIn, worldIn, playerIn, new BlockPos((int)blocktopCenter.X, RMMathHelper.ConvertToInt(blocktopCenter.Y), (int)blocktopCenter.Z, 0), nullblock);
                        if (isActivated)
                        {
                            TrySpawnTransmutationCompletedParticles(worldIn, initialpos, playerIn);
                        }
                    }
                    if (spellidIn.Equals(ESpellNames.transmutation2.ToString()))
                    {
                        bool isActivated = TryBlockTransmuteAbilityForAnyNearbyEntity(spellidIn, worldIn, playerIn, new BlockPos((int)blocktopCenter.X, RMMathHelper.ConvertToInt(blocktopCenter.Y), (int)blocktopCenter.Z, 0), nullblock);
                        if (isActivated)
                        {
                            TrySpawnTransmutationCompletedParticles(worldIn, initialpos, playerIn);
                        }
                    }
                    if (spellidIn.Equals(ESpellNames.transmutation3.ToString()))
                    {
                        bool isActivated = TryBlockTransmuteAbilityForAnyNearbyEntity(spellidIn, worldIn, playerIn, new BlockPos((int)blocktopCenter.X, RMMathHelper.ConvertToInt(blocktopCenter.Y), (int)blocktopCenter.Z, 0), nullblock);
                        if (isActivated)
                        {
                            TrySpawnTransmutationCompletedParticles(worldIn, initialpos, playerIn);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts every convertible stack in the caster's "player" inventory. For each non-empty
        /// slot it plays transmutation audio and particles, and asks the collectible's
        /// ConvertedItemStackForAChosenDomain for a replacement keyed by spellidIn. When one comes
        /// back, it swaps the replacement in and calls RMInventoryHelper.FlipOutFromIntIfNeeded. It
        /// returns false if that inventory is missing or a slot's collectible type passes the
        /// ISpell test, and true otherwise, even when nothing converted.
        /// </summary>
        private bool TryItemStackTransmutationFlipSlotAbility(string spellidIn, IWorldAccessor worldIn, Entity entityIn, EnumHand handIn, ItemSlot slotIn, float customchargeamountIn)
        {
             // Work happens only for a server API on a server world; anything else falls through
             // to true.
             if (entityIn.Api as ICoreServerAPI != null)
             {
                if (worldIn.Side == EnumAppSide.Server)
                {

                    var list = (entityIn as EntityPlayer).Player.InventoryManager;
                    var listinv = list.Inventories;
                    // FirstOrDefault over the inventory dictionary yields a default pair with a
                    // null Value when no inventory has the id "player". The next line turns that
                    // into false.
                    var invslotb = listinv.FirstOrDefault(x=>x.Value.InventoryID == "player");
                    if (invslotb.Value == null)
                        return false;
                    // Enumerate walks the inventory's slots; null slots, null stacks and empty
                    // slots are skipped.
                    foreach (var deets in invslotb.Value.Enumerate())
                    {
                            if (deets is null)
                                continue;
                            if (deets.Itemstack is null)
                                continue;
                            if(deets.Empty)
                                continue;
                            // A slot whose collectible type passes this ISpell test ends the whole
                            // walk with false. Slots converted earlier in the walk stay converted.
                            var customspell = deets.Itemstack.Collectible.GetType();
                            if (customspell.IsAssignableFrom(typeof(ISpell)))
                            {
                                return false;
                            }
                            // Audio and particles play for each non-empty slot visited, before it
                            // is known whether the slot converts.
                            RMHelpers.PlayTransmutationAudioAndParticles(worldIn, entityIn, entityIn.SidedPos.XYZ);

                        // A null result means the collectible has no form for this spell id, and
                        // the slot is left as is.
                        var oldstackconverted = deets.Itemstack.Collectible.ConvertedItemStackForAChosenDomain(worldIn.Api, spellidIn);

                        if (oldstackconverted != null)
                        {
                            TrySpawnTransmutationCompletedParticles(worldIn, entityIn.ServerPos.AsBlockPos, entityIn as IPlayer);
                            // The inventory is notified and the slot marked dirty before the new
                            // stack is assigned. The slot is marked dirty again afterwards, with
                            // its background icon cleared.
                            invslotb.Value.OnItemSlotModified(deets);
                            deets.MarkDirty();
                            deets.Itemstack = oldstackconverted;
                            deets.BackgroundIcon = null;
                            deets.MarkDirty();
                            // slotIn is then notified with its own stack. Both hand stacks are
                            // gathered, so FlipOutFromIntIfNeeded sees the converted stack, the
                            // casting slot's stack and the hands together.
                            slotIn.OnItemSlotModified(slotIn.Itemstack);
                            ItemStack[] hands = RMHelpers.GetEntityCurrentItemStacksForBothHands(entityIn);
                            RMInventoryHelper.FlipOutFromIntIfNeeded(entityIn.Api as ICoreServerAPI, entityIn, deets.Itemstack, slotIn.Itemstack, hands);
                        }
                    }

                }
             }
            // This return is also reached when the Api is not a server API or the world is not
            // server side, so true does not by itself mean anything changed.
            return true;
        }

        /// <summary>
        /// Two-slot variant that converts slot1In alone. slot1In must hold a stack, since its
        /// collectible is read directly. After conversion it marks and notifies the slot's own
        /// inventory, refreshes the active hotbar slot, and passes slot2In's stack to
        /// FlipOutFromIntIfNeeded with the hands.
        /// </summary>
        private bool TryItemStackTransmutationFlipSlotAbility(string spellidIn, IWorldAccessor worldIn, Entity entityIn, EnumHand handIn, ItemSlot slot1In, ItemSlot slot2In, float customchargeamountIn)
        {
            if (entityIn.Api as ICoreServerAPI != null)
            {
                if (worldIn.Side == EnumAppSide.Server)
                {

                    var list = (entityIn as EntityPlayer).Player.InventoryManager;
                    var listinv = list.Inventories;
                    var invslotb = listinv.FirstOrDefault(x => x.Value.InventoryID == "player");
                    if (invslotb.Value == null)
                        return false;
                    var customspell = slot1In.Itemstack.Collectible.GetType();
                    if (customspell.IsAssignableFrom(typeof(ISpell)))
                    {
                        return false;
                    }
                    RMHelpers.PlayTransmutationAudioAndParticles(worldIn, entityIn, entityIn.SidedPos.XYZ);

                    var oldstackconverted = slot1In.Itemstack.Collectible.ConvertedItemStackForAChosenDomain(worldIn.Api, spellidIn);

                    if (oldstackconverted != null)
                    {
                        TrySpawnTransmutationCompletedParticles(worldIn, entityIn.ServerPos.AsBlockPos, entityIn as IPlayer);
                        slot1In.Itemstack = oldstackconverted;
                        slot1In.MarkDirty();
                        // The change is reported to slot1In's own inventory after the assignment,
                        // and the active hotbar slot is refreshed through RMHelpers.
                        slot1In.Inventory.OnItemSlotModified(slot1In);
                        RMHelpers.RefreshEntityHotbarSlot((entityIn as IPlayer).InventoryManager.ActiveHotbarSlot);
                        ItemStack[] hands = RMHelpers.GetEntityCurrentItemStacksForBothHands(entityIn);
                        RMInventoryHelper.FlipOutFromIntIfNeeded(entityIn.Api as ICoreServerAPI, entityIn, slot1In.Itemstack, slot2In.Itemstack, hands);
                    }


                }
            }
            return true;
        }
        /// <summary>
        /// Replaces cow entities standing at position with freshly created copies. Candidates come
        /// from a 1-block search around a point just above the block's bottom centre, and the
        /// caster is skipped. A replacement happens only when blockIn's code path is in
        /// RMUtilities.AllTransmutationBlocks. Each replacement serializes the old entity, builds a
        /// new one of the same class from those bytes 0.1 higher, clears a non-air block at its
        /// feet, spawns the new one and despawns the old. Returns true if at least one entity was
        /// replaced.
        /// </summary>
        private bool TryBlockTransmuteAbilityForAnyNearbyEntity(string spellidIn, IWorldAccessor worldIn, IPlayer playerIn, BlockPos position, Block blockIn)
        {
            bool triggeredbasicinteraction = false;
            if (playerIn.Entity.Api as ICoreServerAPI != null)
            {
                var Utilities = (playerIn.Entity.Api as ICoreServerAPI)?.ModLoader.GetModSystem<RMUtilities>();
                if (Utilities == null) return false;
                // The search centre for position (10, 65, 20) is (10.5, 65.1, 20.5), with
                // horizontal and vertical range 1.
                foreach (var item3 in worldIn.GetEntitiesAround(position.ToVec3d().Add(0.5, 0.1, 0.5), 1, 1, delegate (Entity entity)
            {
                // The filter keeps only EntityCow instances and drops any whose code's first path
                // part is drifter.
                if (entity is not EntityCow)
                    return false;
                if (entity.Code.FirstPathPart() == "drifter")
                    return false;
                return true;
            })) { 
                if (item3 == null)
                    continue;
                // Skips the caster by PlayerUID.
                var item4 = item3 as EntityPlayer;
                if (item4 != null && item4.PlayerUID == playerIn.PlayerUID)
                {
                    continue;
                    }
                    if (worldIn.Side == EnumAppSide.Server)
                    {
                        // AllTransmutationBlocks is copied to a list for each candidate and
                        // searched for blockIn's code path. A block outside it leaves every entity
                        // untouched.
                        if (Utilities.AllTransmutationBlocks.ToList().Contains(blockIn.Code.Path))
                        {
                            TreeAttribute attributes = new TreeAttribute();
                            // The whole entity state goes into the data attribute with ToBytes.
                            // classCode, a random entityId, position and motion are stored beside
                            // it, and classCode, position and motion are read back below.
                            item3.ToBytes(writer: new BinaryAttributeWriter("data", attributes, worldIn, true, false), forClient: false);
                            attributes.SetString("classCode", item3.Code.Path);
                            attributes.SetLong("entityId", worldIn.Rand.NextInt64());
                            // Raising the old entity's ServerPos.Y by 0.1 before the position is
                            // recorded makes the copy spawn 0.1 higher: Y 65.0 becomes 65.1.
                            item3.ServerPos.Y += 0.1;
                            attributes.SetDouble("posX", item3.ServerPos.X);
                            attributes.SetDouble("posY", item3.ServerPos.Y);
                            attributes.SetDouble("posZ", item3.ServerPos.Z);
                            attributes.SetDouble("motionX", item3.ServerPos.Motion.X);
                            attributes.SetDouble("motionY", item3.ServerPos.Motion.Y);
                            attributes.SetDouble("motionZ", item3.ServerPos.Motion.Z);
                            var blockaccess = worldIn.BlockAccessor;
                            // Marks the block and block entity at the entity's truncated position
                            // dirty, before and again after the block at the feet is cleared.
                            blockaccess.MarkBlockEntityDirty(new BlockPos((int)item3.ServerPos.X, (int)item3.ServerPos.Y, (int)item3.ServerPos.Z));
                            blockaccess.MarkBlockDirty(new BlockPos((int)item3.ServerPos.X, (int)item3.ServerPos.Y, (int)item3.ServerPos.Z));
                            // The new entity's class comes from the old entity's code path stored
                            // as classCode, and FromBytes restores the serialized state from data.
                            Entity entity = worldIn.ClassRegistry.CreateEntity(attributes["classCode"].ToString());
                            entity.FromBytes(new BinaryAttributeReader("data", attributes, worldIn, 1), isSync: false);
                            // DidImportOrExport is given the block position the entity came from.
                            entity.DidImportOrExport(item3.ServerPos.AsBlockPos);
                            // The spawn position uses the recorded coordinates. Yaw, pitch and
                            // roll are not written above, so GetFloat returns its default for
                            // them. Motion is then copied across from the recorded values.
                            entity.SetSpawnPosition(new EntityPos(attributes.GetDouble("posX"), attributes.GetDouble("posY"), attributes.GetDouble("posZ"), attributes.GetFloat("yaw"), attributes.GetFloat("pitch"), attributes.GetFloat("roll")));
                            entity.ServerPos.Motion.X = attributes.GetDouble("motionX");
                            entity.ServerPos.Motion.Y = attributes.GetDouble("motionY");
                            entity.ServerPos.Motion.Z = attributes.GetDouble("motionZ");
                            var blockacc = entity.World.BlockAccessor;
                            BlockPos pos = new BlockPos((int)item3.SidedPos.X, (int)item3.SidedPos.Y, (int)item3.SidedPos.Z);
                            // A revertable bulk accessor stages the clearing of the block at the
                            // old entity's SidedPos; staged changes take effect at Commit.
                            IBlockAccessorRevertable iBlockAccessorRevertable_isspawnpos = (item3.Api as ICoreServerAPI).World.GetBlockAccessorRevertable(isbulk: true, synchronize: true);
                            try
                            {
                                var blocka = blockacc.GetBlock(pos);

                                // Any block whose path is not exactly air has its block entity
                                // removed and is replaced with id 0.
                                if (string.Compare(blocka.Code.Path, "air") != 0)
                                {
                                    iBlockAccessorRevertable_isspawnpos.RemoveBlockEntity(pos);
                                    iBlockAccessorRevertable_isspawnpos.SetBlock(0, pos);
                                }
                                iBlockAccessorRevertable_isspawnpos.Commit();
                            }
                            catch (Exception)
                            {
                                // Commit is also called after an exception, so whatever was staged
                                // before the failure is still applied.
                                iBlockAccessorRevertable_isspawnpos.Commit();
                            }
                            // resetflagged_rm is set to 1 on the new entity's attributes before it
                            // spawns.
                            entity.Attributes.SetInt("resetflagged_rm", (int)1);
                            blockacc.MarkBlockEntityDirty(new BlockPos((int)item3.ServerPos.X, (int)item3.ServerPos.Y, (int)item3.ServerPos.Z));
                            blockacc.MarkBlockDirty(new BlockPos((int)item3.ServerPos.X, (int)item3.ServerPos.Y, (int)item3.ServerPos.Z));
                            // The copy is spawned before the old entity is despawned with reason
                            // Death, and the result flag is then set for this entity.
                            worldIn.SpawnEntity(entity);
                            worldIn.DespawnEntity(item3, new EntityDespawnData(EnumDespawnReason.Death));
                            triggeredbasicinteraction = true;
                        }
                    }
                }
            }
            return triggeredbasicinteraction;
        }

        /// <summary>
        /// Applies a transmutation to blockIn as if it sat at position, with targetblockpos one
        /// block above it; a block with Id 0 does nothing. For spells passing
        /// RMUtilities.TransmutationIsTier1OrHigher, a chain of independent checks on
        /// blockIn.Code.Path follows. Several can match and each sets the result, while some return
        /// at once. Utility blocks are refuelled after that chain for any spell id. The block is
        /// never read from the world here: the branch depends only on blockIn, and each branch
        /// chooses position or targetblockpos for its effect.
        /// </summary>
        private bool TryBlockTransmuteAbilityToBlock(string spellidIn, IWorldAccessor worldIn, IPlayer playerIn, BlockPos position, Block blockIn)
        {
            // WorldMagic is used without a null check, so RMWorldMagic has to be loaded.
            var WorldMagic = worldIn.Api.ModLoader.GetModSystem<RMWorldMagic>();
            var x = position.X;
            var y = position.Y;
            var z = position.Z;
            var blockaccess = worldIn.BlockAccessor;
            bool triggeredbasicinteraction = false;
            if (blockIn.Id != 0)
            {

                // Some branches act here, one above position, and others act at position itself;
                // the choice differs per branch.
                BlockPos targetblockpos = position.AddCopy(0, 1, 0);

                if (playerIn.Entity.Api as ICoreServerAPI != null)
                {
                    var Utilities = (playerIn.Entity.Api as ICoreServerAPI)?.ModLoader.GetModSystem<RMUtilities>();
                    if (Utilities == null) return false;

                    // Everything down to the utility blocks depends on this tier check. The
                    // utility refuelling below runs for any spell once RMUtilities is present.
                    if (Utilities.TransmutationIsTier1OrHigher(spellidIn))
                    {
                        // Fern: drops dry grass at the block centre, 1, 2 or 3 items for tiers 1,
                        // 2 and 3, then sets position to the id-0 block on the server. This branch
                        // does not set triggeredbasicinteraction.
                        if (blockIn is BlockFern)
                        {
                            if (Utilities.IsSpellTransmutation1(spellidIn))
                            {
                                Item item2 = worldIn.GetItem(new AssetLocation("game:drygrass"));
                                worldIn.SpawnItemEntity(new ItemStack(item2, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                                if (worldIn.Side.IsServer())
                                {
                                    Block block = worldIn.BlockAccessor.GetBlock(0);
                                    WorldMagic.RunSpellTransmuteAbilitySetBlockAndSendPacket(worldIn, new BlockPos(x, y, z, 0), block);
                                }
                            }
                            if (Utilities.IsSpellTransmutation2(spellidIn))
                            {
                                Item item2 = worldIn.GetItem(new AssetLocation("game:drygrass"));
                                worldIn.SpawnItemEntity(new ItemStack(item2, 2), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                                if (worldIn.Side.IsServer())
                                {
                                    Block block = worldIn.BlockAccessor.GetBlock(0);
                                    WorldMagic.RunSpellTransmuteAbilitySetBlockAndSendPacket(worldIn, new BlockPos(x, y, z, 0), block);
                                }
                            }
                            if (Utilities.IsSpellTransmutation3(spellidIn))
                            {
                                Item item2 = worldIn.GetItem(new AssetLocation("game:drygrass"));
                                worldIn.SpawnItemEntity(new ItemStack(item2, 3), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                                if (worldIn.Side.IsServer())
                                {
                                    Block block = worldIn.BlockAccessor.GetBlock(0);
                                    WorldMagic.RunSpellTransmuteAbilitySetBlockAndSendPacket(worldIn, new BlockPos(x, y, z, 0), block);
                                }
                            }
                        }

                        // Permanent riftbloom stages 1 and 2: if position has no
                        // BlockEntityRiftbloomRM, one is spawned on the server and the block and
                        // its entity are marked dirty. The block itself stays as it is.
                        if (blockIn.Code.Path.Contains("riftbloom-permanent-1-") || blockIn.Code.Path.Contains("riftbloom-permanent-2-"))
                        {
                            // The block entity is looked up at position, the same place it is
                            // spawned.
                            var teem = blockaccess.GetBlockEntity(new BlockPos(x, y, z, 0)) as BlockEntityRiftbloomRM;
                            if (teem == null)
                            {

                                if (worldIn.Side.IsServer())
                                {
                                    blockaccess.SpawnBlockEntity("BlockEntityRiftbloomRM", new BlockPos(x, y, z, 0), null);
                                    blockaccess.MarkBlockDirty(new BlockPos(x, y, z, 0));
                                    blockaccess.MarkBlockEntityDirty(new BlockPos(x, y, z, 0));
                                }
                            }
                            // Particles and the result flag are set whether or not a block entity
                            // had to be created.
                            TrySpawnTransmutationCompletedParticles(worldIn, targetblockpos, playerIn);

                            triggeredbasicinteraction = true;
                        }

                        // Permanent stage 3 is harvested: position is cleared, dust and fibres
                        // drop, and a seed may drop.
                        if (blockIn.Code.Path.Contains("riftbloom-permanent-3-"))
                        {

                            // Clearing uses the id-0 block through
                            // RunSpellTransmuteAbilitySetBlockAndSendPacket, on the server only.
                            Block block = worldIn.BlockAccessor.GetBlock(0);
                            if (worldIn.Side.IsServer())
                            {
                                WorldMagic.RunSpellTransmuteAbilitySetBlockAndSendPacket(worldIn, new BlockPos(x, y, z, 0), block);
                            }
                            // i is 1 by default and 2, 3 or 4 for the tier 1, 2 and 3 spell names.
                            // It sets both drop counts and the seed count.
                            var i = 1;
                            if (spellidIn.Equals(ESpellNames.transmutation1.ToString()))
                            {
                                i = 2;
                            }
                            if (spellidIn.Equals(ESpellNames.transmutation2.ToString()))
                            {
                                i = 3;
                            }
                            if (spellidIn.Equals(ESpellNames.transmutation3.ToString()))
                            {
                                i = 4;
                            }
                            // Rand.Next(i, 1 + 2 * i) returns i through 2i, drawn separately for
                            // each item. For tier 2, i is 3 and each draw gives 3 to 6.
                            int randitem = worldIn.Rand.Next(i, 1 + 2 * i);
                            var randitem2 = worldIn.Rand.Next(i, 1 + 2 * i);
                            Item item2 = worldIn.GetItem(new AssetLocation("dravolor:rustydust"));
                            Item item2b = worldIn.GetItem(new AssetLocation("dravolor:shiftingfibers"));
                            worldIn.SpawnItemEntity(new ItemStack(item2, randitem), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                            worldIn.SpawnItemEntity(new ItemStack(item2b, randitem2), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                            // A roll of 1 to 100 against the configured percentage decides whether
                            // i seed blocks drop. With the setting at 30, rolls 1 to 30 drop them.
                            var perb = worldIn.Rand.Next(1, 101);
                            if (perb <= DravoLor.config.ITEM_RIFTBLOOMSEED_TRANSMUTATION)
                            {

                                // Seeds drop at y + 0.25, a quarter block lower than the dust and
                                // fibres.
                                Block block2 = worldIn.GetBlock(new AssetLocation("dravolor:riftbloom-permanent-1-slow-rust-free"));
                                worldIn.SpawnItemEntity(new ItemStack(block2, i), new Vec3d(x + 0.5, y + 0.25, z + 0.5));

                            }

                            TrySpawnTransmutationCompletedParticles(worldIn, targetblockpos, playerIn);

                            triggeredbasicinteraction = true;
                        }
                        // Unstable stage 3: one roll of 1 to 100 is made up front, and the block
                        // entity is looked up at targetblockpos, one above position. If its saved
                        // tree names a riftanchor riftbloom as the old block, the rift-anchor drop
                        // rules below apply. Otherwise, or without that entity, the single roll is
                        // compared with ITEM_RIFTBLOOMSEED_DROPRATE for one seed. Position is
                        // cleared in every case.
                        if (blockIn.Code.Path.Contains("riftbloom-unstable-3-"))
                        {
                            var per = worldIn.Rand.Next(1, 101);
                            var teem = blockaccess.GetBlockEntity(targetblockpos) as BlockEntityRiftbloomRM;
                            if (teem != null)
                            {
                                TreeAttribute tree = new TreeAttribute();

                                teem.ToTreeAttributes(tree);
                                // HasAttribute guards the key and GetString falls back to air, so
                                // only a stored path containing riftanchor-riftbloom- selects the
                                // anchor rules.
                                if (tree.HasAttribute("blockentity-riftbloom-oldblockpath_rm") && tree.GetString("blockentity-riftbloom-oldblockpath_rm", "air").Contains("riftanchor-riftbloom-"))
                                {
                                    var isspawn = true;
                                    // Under the anchor rules, the first roll, an extra roll for a
                                    // tier-2-or-higher spell and another for tier-3-or-higher are
                                    // each compared with ITEM_RIFTBLOOMSEED_RIFTANCHOR_DROPRATE,
                                    // and every success drops one seed. With the rate at 25 and a
                                    // tier 3 spell rolling 40, 12 and 90, one seed drops. isspawn
                                    // stays true only if every roll missed.
                                    if (per <= DravoLor.config.ITEM_RIFTBLOOMSEED_RIFTANCHOR_DROPRATE)
                                    {
                                        Block block2 = worldIn.GetBlock(new AssetLocation("dravolor:riftbloom-permanent-1-slow-rust-free"));
                                        worldIn.SpawnItemEntity(new ItemStack(block2, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                        isspawn = false;
                                    }
                                    if (Utilities.TransmutationIsTier2OrHigher(spellidIn))
                                    {
                                        var per2 = worldIn.Rand.Next(1, 101);
                                        if (per2 <= DravoLor.config.ITEM_RIFTBLOOMSEED_RIFTANCHOR_DROPRATE)
                                        {
                                            Block block2 = worldIn.GetBlock(new AssetLocation("dravolor:riftbloom-permanent-1-slow-rust-free"));
                                            worldIn.SpawnItemEntity(new ItemStack(block2, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                            isspawn = false;
                                        }

                                    }
                                    if (Utilities.TransmutationIsTier3OrHigher(spellidIn))
                                    {
                                        var per3 = worldIn.Rand.Next(1, 101);
                                        if (per3 <= DravoLor.config.ITEM_RIFTBLOOMSEED_RIFTANCHOR_DROPRATE)
                                        {
                                            Block block2 = worldIn.GetBlock(new AssetLocation("dravolor:riftbloom-permanent-1-slow-rust-free"));
                                            worldIn.SpawnItemEntity(new ItemStack(block2, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                            isspawn = false;
                                        }

                                    }
                                    // When no roll succeeded, the rift anchor itself is returned
                                    // as an item instead of a seed.
                                    if (isspawn)
                                    {
                                        Block block3 = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-riftbloom-rust-free"));
                                        worldIn.SpawnItemEntity(new ItemStack(block3, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                                    }
                                }
                                else
                                {
                                    if (per <= DravoLor.config.ITEM_RIFTBLOOMSEED_DROPRATE)
                                    {
                                        Block block2 = worldIn.GetBlock(new AssetLocation("dravolor:riftbloom-permanent-1-slow-rust-free"));
                                        worldIn.SpawnItemEntity(new ItemStack(block2, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                    }
                                }
                            }
                            else
                            {
                                if (per <= DravoLor.config.ITEM_RIFTBLOOMSEED_DROPRATE)
                                {
                                    Block block2 = worldIn.GetBlock(new AssetLocation("dravolor:riftbloom-permanent-1-slow-rust-free"));
                                    worldIn.SpawnItemEntity(new ItemStack(block2, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                }
                            }
                            Block block = worldIn.BlockAccessor.GetBlock(0);

                            if (worldIn.Side.IsServer())
                            {
                                WorldMagic.RunSpellTransmuteAbilitySetBlockAndSendPacket(worldIn, new BlockPos(x, y, z, 0), block);
                            }

                            TrySpawnTransmutationCompletedParticles(worldIn, targetblockpos, playerIn);

                            triggeredbasicinteraction = true;
                        }
                        // Normal foundry core: the BlockEntityStationThaumicFoundryCoreRM at
                        // position gains STATISTIC_STORAGECALCULATION_BASE charge when below its
                        // maximum, then any excess is clamped in the same call. With a maximum of
                        // 1000, charge 950 and a base of 100, the charge goes to 1050 and is then
                        // set to 1000. A core already at its maximum changes nothing and does not
                        // set the result.
                        if (blockIn.Code.Path.Contains("magicstationthaumicfoundry-normal-core-"))
                        {

                            // The core's block entity is read at position; a missing or
                            // differently typed entity skips the branch.
                            var item = worldIn.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, 0)) as BlockEntityStationThaumicFoundryCoreRM;
                            if (item != null)
                            {
                                if (item.CurrentStoredCharge < item.TotalMaxStoredCharge)
                                {
                                    if (worldIn.Side.IsServer())
                                    {
                                        item.CurrentStoredCharge += DravoLor.config.STATISTIC_STORAGECALCULATION_BASE;
                                        item.MarkDirty(true);
                                    }

                                    TrySpawnTransmutationCompletedParticles(worldIn, targetblockpos, playerIn);

                                    triggeredbasicinteraction = true;
                                }
                                if (item.CurrentStoredCharge > item.TotalMaxStoredCharge)
                                {
                                    if (worldIn.Side.IsServer())
                                    {
                                        item.CurrentStoredCharge = item.TotalMaxStoredCharge;
                                        item.MarkDirty(true);
                                    }
                                }
                            }
                        }
                        // A burned foundry core becomes the north-facing normal core at
                        // targetblockpos through the item-stack setter, whatever the burned
                        // block's own code, and the foundry achievement is unlocked for the
                        // player.
                        if (blockIn.Code.Path.Contains("magicstationthaumicfoundry-burned-core-"))
                        {
                            var item = worldIn.GetBlock(new AssetLocation("dravolor:magicstationthaumicfoundry-normal-core-north"));
                            if (worldIn.Side.IsServer())
                            {
                                WorldMagic.RunSpellTransmuteAbilitySetBlockToItemStackAndSendPacket(worldIn, targetblockpos, new ItemStack(item, 1));
                            }
                            // The achievement call sits outside the server check.
                            playerIn.Entity.World.SendFromServerPlayerMagicalAchievementUnlock(playerIn, EAchievementTriggers.achievementcraftthaumicfoundry.ToString(), true);

                            TrySpawnTransmutationCompletedParticles(worldIn, targetblockpos, playerIn);

                            triggeredbasicinteraction = true;
                        }
                        // Burned arclight furnace core: the last code part is carried over to the
                        // normal core placed at targetblockpos, and the furnace achievement is
                        // unlocked.
                        if (blockIn.Code.Path.Contains("magicstationarclightfurnace-burned-core-"))
                        {
                            string variant = blockIn.LastCodePart();
                            var item = worldIn.GetBlock(new AssetLocation("dravolor:magicstationarclightfurnace-normal-core-" + variant));
                            if (worldIn.Side.IsServer())
                            {
                                WorldMagic.RunSpellTransmuteAbilitySetBlockToItemStackAndSendPacket(worldIn, targetblockpos, new ItemStack(item, 1));
                            }
                            playerIn.Entity.World.SendFromServerPlayerMagicalAchievementUnlock( playerIn, EAchievementTriggers.achievementcraftarclightfurnace.ToString(), true);

                            TrySpawnTransmutationCompletedParticles(worldIn, targetblockpos, playerIn);

                            triggeredbasicinteraction = true;
                        }
                        // A burned mana vault core follows the same pattern as the furnace,
                        // without an achievement.
                        if (blockIn.Code.Path.Contains("magicstationmanavault-burned-core-"))
                        {
                            string variant = blockIn.LastCodePart();
                            var item = worldIn.GetBlock(new AssetLocation("dravolor:magicstationmanavault-normal-core-" + variant));
                            if (worldIn.Side.IsServer())
                            {
                                WorldMagic.RunSpellTransmuteAbilitySetBlockToItemStackAndSendPacket(worldIn, targetblockpos, new ItemStack(item, 1));
                            }

                            TrySpawnTransmutationCompletedParticles(worldIn, targetblockpos, playerIn);

                            triggeredbasicinteraction = true;
                        }

                        // Unstable ancient markers, monoliths, pylons and spires: the state
                        // variant is swapped to inert with CodeWithVariant and set at position.
                        // The method returns at once, so no later branch runs for these blocks.
                        if (blockIn.Code.Path.Contains("magicstationancientmarker-unstable-")
                            || blockIn.Code.Path.Contains("magicstationancientmonolith-unstable-") 
                            || blockIn.Code.Path.Contains("magicstationancientpylon-unstable-")
                            || blockIn.Code.Path.Contains("magicstationancientspire-unstable-"))
                        {
                            var variantstate = "inert";
                            var item = worldIn.GetBlock(blockIn.CodeWithVariant("state", variantstate));
                            if (worldIn.Side.IsServer())
                            {
                                WorldMagic.RunSpellTransmuteAbilitySetBlockAndSendPacket(worldIn, new BlockPos(x, y, z, 0), item);
                            }
                            TrySpawnTransmutationCompletedParticles(worldIn, targetblockpos, playerIn);

                            triggeredbasicinteraction = true;
                            return triggeredbasicinteraction;
                        }

                        // Burned-out or extinct basic torches become game:torch-basic-lit with the
                        // same last code part, placed at targetblockpos, and checks continue
                        // afterwards.
                        if (blockIn.Code.Path.Contains("torch-basic-burnedout-") 
                            || blockIn.Code.Path.Contains("torch-basic-extinct-"))
                        {
                            string variant = blockIn.LastCodePart();
                            var item = worldIn.GetBlock(new AssetLocation("game:torch-basic-lit-" + variant));
                            if (worldIn.Side.IsServer())
                            {
                                WorldMagic.RunSpellTransmuteAbilitySetBlockAndSendPacket(worldIn, targetblockpos, item);
                            }
                            TrySpawnTransmutationCompletedParticles(worldIn, targetblockpos, playerIn);

                            triggeredbasicinteraction = true;
                        }

                        // Inert mana torches that are not lanterns are relit. LastCodePart(2) is
                        // the third part from the end, so a code manatorch-a-inert-north gives a
                        // and north, and the block placed at targetblockpos is
                        // dravolor:manatorch-a-lit-north. Returns at once.
                        if (blockIn.Code.Path.Contains("manatorch-") && blockIn.Code.Path.Contains("-inert-") && !blockIn.Code.Path.Contains("-lantern-"))
                        {
                            string variant = blockIn.LastCodePart();
                            string picturePath = blockIn.LastCodePart(2);
                            var item = worldIn.GetBlock(new AssetLocation("dravolor:manatorch-" + picturePath + "-lit-" + variant));
                            if (worldIn.Side.IsServer())
                            {
                                WorldMagic.RunSpellTransmuteAbilitySetBlockAndSendPacket(worldIn, targetblockpos, item);
                            }
                            TrySpawnTransmutationCompletedParticles(worldIn, targetblockpos, playerIn);

                            triggeredbasicinteraction = true;
                            return triggeredbasicinteraction;
                        }
                        // A firepit at construction stage 1 becomes game:firepit-cold at
                        // targetblockpos, and the method returns at once.
                        if (blockIn.Code.Path.Contains("firepit-construct1"))
                        {
                            string variant = blockIn.LastCodePart();
                            var item = worldIn.GetBlock(new AssetLocation("game:firepit-cold"));
                            if (worldIn.Side.IsServer())
                            {
                                WorldMagic.RunSpellTransmuteAbilitySetBlockAndSendPacket(worldIn, targetblockpos, item);
                            }
                            TrySpawnTransmutationCompletedParticles(worldIn, targetblockpos, playerIn);
                            triggeredbasicinteraction = true;
                            return triggeredbasicinteraction;
                        }
                        // Leaves: position is broken as if by the player, and a stick drops on
                        // rolls 1 to 80 out of 100. A tree seed named after the last code part
                        // drops if that item exists and a roll of 1 to 100 is at most chance.
                        // Returns at once.
                        if (blockIn.Code.Path.Contains("leaves-") || blockIn.Code.Path.Contains("leavesbranchy-"))
                        {
                            // chance is a percentage: branchy leaves give 1, 2 or 4 for tiers 1 to
                            // 3, and plain leaves give 0, 1 or 2. With 0 the seed never drops,
                            // since the roll starts at 1; with 4, rolls 1 to 4 drop it.
                            var chance = 1;
                            if (blockIn.Code.Path.Contains("leavesbranchy-"))
                            {
                                if (Utilities.IsSpellTransmutation1(spellidIn))
                                {
                                    chance = 1;
                                }
                                else if (Utilities.IsSpellTransmutation2(spellidIn))
                                {
                                    chance = 2;
                                }
                                else if (Utilities.IsSpellTransmutation3(spellidIn))
                                {
                                    chance = 4;
                                }
                            }
                            else if (blockIn.Code.Path.Contains("leaves-"))
                            {
                                if (Utilities.IsSpellTransmutation1(spellidIn))
                                {
                                    chance = 0;
                                }
                                else if (Utilities.IsSpellTransmutation2(spellidIn))
                                {
                                    chance = 1;
                                }
                                else if (Utilities.IsSpellTransmutation3(spellidIn))
                                {
                                    chance = 2;
                                }
                            }
                            string variant = blockIn.LastCodePart();
                            // BreakBlock is given the player and a drop multiplier of 1 before the
                            // extra stick and seed are considered.
                            blockaccess.BreakBlock(new BlockPos(x, y, z, 0), playerIn, 1f);
                            var stickitemstack = new ItemStack(worldIn.GetItem(new AssetLocation("game:stick")), 1);
                            if (worldIn.Rand.Next(1, 101) <= 80)
                            {
                                worldIn.SpawnItemEntity(stickitemstack, new BlockPos(x, y, z, 0), new Vec3d());
                            }
                            // The seed item is looked up as game:treeseed- plus the last code
                            // part. Leaves with no matching seed item skip the roll.
                            if (worldIn.GetItem(new AssetLocation("game:treeseed-" + blockIn.LastCodePart())) != null)
                            {
                                var seeditemstack = new ItemStack(worldIn.GetItem(new AssetLocation("game:treeseed-" + blockIn.LastCodePart())));
                                if (worldIn.Rand.Next(1, 101) <= chance)
                                {
                                    worldIn.SpawnItemEntity(seeditemstack, new BlockPos(x, y, z, 0), new Vec3d());
                                }
                            }
                            TrySpawnTransmutationCompletedParticles(worldIn, targetblockpos, playerIn);
                            triggeredbasicinteraction = true;
                            return triggeredbasicinteraction;
                        }

                        // Blocks of class BlockElementalCrystalRM: the crystal entity at
                        // targetblockpos, one above position, gets TickerForTransmutation set to
                        // 1. A blockIn of that class returns here, before the tier-specific
                        // crystal branches are checked.
                        if (blockIn is BlockElementalCrystalRM)
                        {
                            var element = blockaccess.GetBlockEntity(targetblockpos) as BlockEntityElementalCrystalRM;
                            if (element != null)
                            {
                                element.TickerForTransmutation = 1;
                                element.MarkDirty(true);
                            }
                            TrySpawnTransmutationCompletedParticles(worldIn, targetblockpos, playerIn);
                            triggeredbasicinteraction = true;
                            return triggeredbasicinteraction;
                        }

                        // Tier 1 rust crystals. For the small unstable crystal, one roll of 1 to
                        // 100 is compared with ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION1_DROPRATE: a
                        // hit drops dravolor:elementalcrystals-rust-small-up, a miss drops the
                        // rust-crystal rift anchor. The saved-tree test picks between branches
                        // that apply the same rule, so the outcome does not depend on it. Position
                        // is then cleared.
                        if (Utilities.IsSpellTransmutation1(spellidIn))
                        {
                            if (blockIn.Code.Path.Contains("elementalcrystals-rust-small-unstable-"))
                            {
                                // With the rate at 40, rolls 1 to 40 give the crystal and rolls 41
                                // to 100 give the anchor.
                                int per = worldIn.Rand.Next(1, 101);
                                var element = blockaccess.GetBlockEntity(targetblockpos) as BlockEntityElementalCrystalRM;
                                var isspawn = true;
                                if (element != null)
                                {
                                    TreeAttribute tree = new TreeAttribute();

                                    element.ToTreeAttributes(tree);
                                    if (tree.HasAttribute("blockentity-riftbloom-oldblockpath_rm") && tree.GetString("blockentity-riftbloom-oldblockpath_rm", "air").Contains("riftanchor-rustcrystal-"))
                                    {
                                        if (per <= DravoLor.config.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION1_DROPRATE)
                                        {
                                            Block block2 = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-small-up"));
                                            worldIn.SpawnItemEntity(new ItemStack(block2, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                            isspawn = false;
                                        }
                                        if (isspawn)
                                        {
                                            Block block3 = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                            worldIn.SpawnItemEntity(new ItemStack(block3, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                                        }
                                    }
                                    else
                                    {
                                        if (per <= DravoLor.config.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION1_DROPRATE)
                                        {
                                            Block block2 = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-small-up"));
                                            worldIn.SpawnItemEntity(new ItemStack(block2, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                            isspawn = false;
                                        }
                                        if (isspawn)
                                        {
                                            Block block3 = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                            worldIn.SpawnItemEntity(new ItemStack(block3, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                                        }
                                    }
                                    
                                }
                                else
                                {
                                    if (per <= DravoLor.config.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION1_DROPRATE)
                                    {
                                        Block block2 = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-small-up"));
                                        worldIn.SpawnItemEntity(new ItemStack(block2, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                        isspawn = false;
                                    }
                                    if (isspawn)
                                    {
                                        Block block3 = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                        worldIn.SpawnItemEntity(new ItemStack(block3, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                                    }
                                }

                                // Once the drop is decided, the crystal at position is cleared on
                                // the server and the result is set.
                                Block block = worldIn.BlockAccessor.GetBlock(0);
                                if (worldIn.Side.IsServer())
                                {
                                    WorldMagic.RunSpellTransmuteAbilitySetBlockAndSendPacket(worldIn, new BlockPos(x, y, z, 0), block);
                                }
                                TrySpawnTransmutationCompletedParticles(worldIn, targetblockpos, playerIn);

                                triggeredbasicinteraction = true;
                            }
                            // The large crystal follows the same rule with
                            // ITEM_LARGERUSTCRYSTAL_TRANSMUTATION1_DROPRATE and drops the large
                            // crystal on a hit.
                            if (blockIn.Code.Path.Contains("elementalcrystals-rust-large-unstable-"))
                            {
                                int per = worldIn.Rand.Next(1, 101);
                                var element = blockaccess.GetBlockEntity(targetblockpos) as BlockEntityElementalCrystalRM;
                                var isspawn = true;
                                if (element != null)
                                {
                                    TreeAttribute tree = new TreeAttribute();

                                    element.ToTreeAttributes(tree);
                                    if (tree.HasAttribute("blockentity-riftbloom-oldblockpath_rm") && tree.GetString("blockentity-riftbloom-oldblockpath_rm", "air").Contains("riftanchor-rustcrystal-"))
                                    {
                                        if (per <= DravoLor.config.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION1_DROPRATE)
                                        {
                                            Block block2 = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-large-up"));
                                            worldIn.SpawnItemEntity(new ItemStack(block2, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                            isspawn = false;
                                        }
                                        if (isspawn)
                                        {
                                            Block block3 = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                            worldIn.SpawnItemEntity(new ItemStack(block3, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                                        }
                                    }
                                    else
                                    {
                                        if (per <= DravoLor.config.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION1_DROPRATE)
                                        {
                                            Block block2 = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-large-up"));
                                            worldIn.SpawnItemEntity(new ItemStack(block2, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                            isspawn = false;
                                        }
                                        if (isspawn)
                                        {
                                            Block block3 = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                            worldIn.SpawnItemEntity(new ItemStack(block3, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                                        }
                                    }

                                }
                                else
                                {
                                    if (per <= DravoLor.config.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION1_DROPRATE)
                                    {
                                        Block block2 = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-large-up"));
                                        worldIn.SpawnItemEntity(new ItemStack(block2, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                        isspawn = false;
                                    }
                                    if (isspawn)
                                    {
                                        Block block3 = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                        worldIn.SpawnItemEntity(new ItemStack(block3, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                                    }
                                }

                                Block block = worldIn.BlockAccessor.GetBlock(0);
                                if (worldIn.Side.IsServer())
                                {
                                    WorldMagic.RunSpellTransmuteAbilitySetBlockAndSendPacket(worldIn, new BlockPos(x, y, z, 0), block);
                                }
                                TrySpawnTransmutationCompletedParticles(worldIn, targetblockpos, playerIn);

                                triggeredbasicinteraction = true;
                            }
                        }
                        // Tier 2 repeats the rust crystal rules with the TRANSMUTATION2 rates and
                        // adds the charged rift weaver.
                        if (Utilities.IsSpellTransmutation2(spellidIn))
                        {
                            if (blockIn.Code.Path.Contains("elementalcrystals-rust-small-unstable-"))
                            {
                                int per = worldIn.Rand.Next(1, 101);
                                var element = blockaccess.GetBlockEntity(targetblockpos) as BlockEntityElementalCrystalRM;
                                var isspawn = true;
                                if (element != null)
                                {
                                    TreeAttribute tree = new TreeAttribute();

                                    element.ToTreeAttributes(tree);
                                    if (tree.HasAttribute("blockentity-riftbloom-oldblockpath_rm") && tree.GetString("blockentity-riftbloom-oldblockpath_rm", "air").Contains("riftanchor-rustcrystal-"))
                                    {
                                        if (per <= DravoLor.config.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION2_DROPRATE)
                                        {
                                            Block block2 = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-small-up"));
                                            worldIn.SpawnItemEntity(new ItemStack(block2, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                            isspawn = false;
                                        }
                                        if (isspawn)
                                        {
                                            Block block3 = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                            worldIn.SpawnItemEntity(new ItemStack(block3, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                                        }
                                    }
                                    else
                                    {
                                        if (per <= DravoLor.config.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION2_DROPRATE)
                                        {
                                            Block block2 = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-small-up"));
                                            worldIn.SpawnItemEntity(new ItemStack(block2, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                            isspawn = false;
                                        }
                                        if (isspawn)
                                        {
                                            Block block3 = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                            worldIn.SpawnItemEntity(new ItemStack(block3, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                                        }
                                    }

                                }
                                else
                                {
                                    if (per <= DravoLor.config.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION2_DROPRATE)
                                    {
                                        Block block2 = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-small-up"));
                                        worldIn.SpawnItemEntity(new ItemStack(block2, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                        isspawn = false;
                                    }
                                    if (isspawn)
                                    {
                                        Block block3 = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                        worldIn.SpawnItemEntity(new ItemStack(block3, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                                    }
                                }

                                Block block = worldIn.BlockAccessor.GetBlock(0);
                                if (worldIn.Side.IsServer())
                                {
                                    WorldMagic.RunSpellTransmuteAbilitySetBlockAndSendPacket(worldIn, new BlockPos(x, y, z, 0), block);
                                }
                                TrySpawnTransmutationCompletedParticles(worldIn, targetblockpos, playerIn);

                                triggeredbasicinteraction = true;
                            }
                            if (blockIn.Code.Path.Contains("elementalcrystals-rust-large-unstable-"))
                            {
                                int per = worldIn.Rand.Next(1, 101);
                                var element = blockaccess.GetBlockEntity(targetblockpos) as BlockEntityElementalCrystalRM;
                                var isspawn = true;
                                if (element != null)
                                {
                                    TreeAttribute tree = new TreeAttribute();

                                    element.ToTreeAttributes(tree);
                                    if (tree.HasAttribute("blockentity-riftbloom-oldblockpath_rm") && tree.GetString("blockentity-riftbloom-oldblockpath_rm", "air").Contains("riftanchor-rustcrystal-"))
                                    {
                                        if (per <= DravoLor.config.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION2_DROPRATE)
                                        {
                                            Block block2 = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-large-up"));
                                            worldIn.SpawnItemEntity(new ItemStack(block2, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                            isspawn = false;
                                        }
                                        if (isspawn)
                                        {
                                            Block block3 = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                            worldIn.SpawnItemEntity(new ItemStack(block3, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                                        }
                                    }
                                    else
                                    {
                                        if (per <= DravoLor.config.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION2_DROPRATE)
                                        {
                                            Block block2 = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-large-up"));
                                            worldIn.SpawnItemEntity(new ItemStack(block2, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                            isspawn = false;
                                        }
                                        if (isspawn)
                                        {
                                            Block block3 = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                            worldIn.SpawnItemEntity(new ItemStack(block3, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                                        }
                                    }

                                }
                                else
                                {
                                    if (per <= DravoLor.config.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION2_DROPRATE)
                                    {
                                        Block block2 = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-large-up"));
                                        worldIn.SpawnItemEntity(new ItemStack(block2, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                        isspawn = false;
                                    }
                                    if (isspawn)
                                    {
                                        Block block3 = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                        worldIn.SpawnItemEntity(new ItemStack(block3, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                                    }
                                }

                                Block block = worldIn.BlockAccessor.GetBlock(0);
                                if (worldIn.Side.IsServer())
                                {
                                    WorldMagic.RunSpellTransmuteAbilitySetBlockAndSendPacket(worldIn, new BlockPos(x, y, z, 0), block);
                                }
                                TrySpawnTransmutationCompletedParticles(worldIn, targetblockpos, playerIn);

                                triggeredbasicinteraction = true;
                            }

                            // A charged rift weaver is set back to its inert variant with the same
                            // last code part; the set call is outside the server check. On the
                            // server it triggers RMHelpers.ServerSideTriggerRiftWeatherChange and
                            // sets the result. A rift then spawns at position with first argument
                            // 3, 6 or 9 for -charged1, -charged2 or -charged3, and 60 as the
                            // second.
                            if (blockIn.Code.Path.Contains("magicstationriftweaver-charged"))
                            {
                                string variant = blockIn.LastCodePart();
                                Block block2 = worldIn.GetBlock(new AssetLocation("dravolor:magicstationriftweaver-inert-" + variant));
                                WorldMagic.RunSpellTransmuteAbilitySetBlockAndSendPacket(worldIn, new BlockPos(x, y, z, 0), block2);

                                if (worldIn.Side.IsServer())
                                {
                                    RMHelpers.ServerSideTriggerRiftWeatherChange(playerIn.Entity.Api as ICoreServerAPI);

                                    triggeredbasicinteraction = true;
                                }
                                if(blockIn.Code.Path.Contains("-charged1"))
                                {
                                    WorldMagic.SpawnRiftAtLocation(new BlockPos(x, y, z, 0), 3.0f, 60.0f);
                                }
                                if(blockIn.Code.Path.Contains("-charged2"))
                                {
                                    WorldMagic.SpawnRiftAtLocation(new BlockPos(x, y, z, 0), 6.0f, 60.0f);
                                }
                                if (blockIn.Code.Path.Contains("-charged3"))
                                {
                                    WorldMagic.SpawnRiftAtLocation(new BlockPos(x, y, z, 0), 9.0f, 60.0f);
                                }

                                TrySpawnTransmutationCompletedParticles(worldIn, targetblockpos, playerIn);
                            }
                        }
                        // Tier 3 repeats the crystal and rift weaver rules with the TRANSMUTATION3
                        // rates and adds the essence nexus.
                        if (Utilities.IsSpellTransmutation3(spellidIn))
                        {
                            if (blockIn.Code.Path.Contains("elementalcrystals-rust-small-unstable-"))
                            {
                                int per = worldIn.Rand.Next(1, 101);
                                var element = blockaccess.GetBlockEntity(targetblockpos) as BlockEntityElementalCrystalRM;
                                var isspawn = true;
                                if (element != null)
                                {
                                    TreeAttribute tree = new TreeAttribute();

                                    element.ToTreeAttributes(tree);
                                    if (tree.HasAttribute("blockentity-riftbloom-oldblockpath_rm") && tree.GetString("blockentity-riftbloom-oldblockpath_rm", "air").Contains("riftanchor-rustcrystal-"))
                                    {
                                        if (per <= DravoLor.config.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION3_DROPRATE)
                                        {
                                            Block block2 = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-small-up"));
                                            worldIn.SpawnItemEntity(new ItemStack(block2, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                            isspawn = false;
                                        }
                                        if (isspawn)
                                        {
                                            Block block3 = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                            worldIn.SpawnItemEntity(new ItemStack(block3, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                                        }
                                    }
                                    else
                                    {
                                        if (per <= DravoLor.config.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION3_DROPRATE)
                                        {
                                            Block block2 = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-small-up"));
                                            worldIn.SpawnItemEntity(new ItemStack(block2, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                            isspawn = false;
                                        }
                                        if (isspawn)
                                        {
                                            Block block3 = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                            worldIn.SpawnItemEntity(new ItemStack(block3, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                                        }
                                    }

                                }
                                else
                                {
                                    if (per <= DravoLor.config.ITEM_SMALLRUSTCRYSTAL_TRANSMUTATION3_DROPRATE)
                                    {
                                        Block block2 = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-small-up"));
                                        worldIn.SpawnItemEntity(new ItemStack(block2, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                        isspawn = false;
                                    }
                                    if (isspawn)
                                    {
                                        Block block3 = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                        worldIn.SpawnItemEntity(new ItemStack(block3, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                                    }
                                }

                                Block block = worldIn.BlockAccessor.GetBlock(0);
                                if (worldIn.Side.IsServer())
                                {
                                    WorldMagic.RunSpellTransmuteAbilitySetBlockAndSendPacket(worldIn, new BlockPos(x, y, z, 0), block);
                                }
                                TrySpawnTransmutationCompletedParticles(worldIn, targetblockpos, playerIn);

                                triggeredbasicinteraction = true;
                            }
                            if (blockIn.Code.Path.Contains("elementalcrystals-rust-large-unstable-"))
                            {
                                int per = worldIn.Rand.Next(1, 101);
                                var element = blockaccess.GetBlockEntity(targetblockpos) as BlockEntityElementalCrystalRM;
                                var isspawn = true;
                                if (element != null)
                                {
                                    TreeAttribute tree = new TreeAttribute();

                                    element.ToTreeAttributes(tree);
                                    if (tree.HasAttribute("blockentity-riftbloom-oldblockpath_rm") && tree.GetString("blockentity-riftbloom-oldblockpath_rm", "air").Contains("riftanchor-rustcrystal-"))
                                    {
                                        if (per <= DravoLor.config.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION3_DROPRATE)
                                        {
                                            Block block2 = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-large-up"));
                                            worldIn.SpawnItemEntity(new ItemStack(block2, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                            isspawn = false;
                                        }
                                        if (isspawn)
                                        {
                                            Block block3 = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                            worldIn.SpawnItemEntity(new ItemStack(block3, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                                        }
                                    }
                                    else
                                    {
                                        if (per <= DravoLor.config.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION3_DROPRATE)
                                        {
                                            Block block2 = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-large-up"));
                                            worldIn.SpawnItemEntity(new ItemStack(block2, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                            isspawn = false;
                                        }
                                        if (isspawn)
                                        {
                                            Block block3 = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                            worldIn.SpawnItemEntity(new ItemStack(block3, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                                        }
                                    }

                                }
                                else
                                {
                                    if (per <= DravoLor.config.ITEM_LARGERUSTCRYSTAL_TRANSMUTATION3_DROPRATE)
                                    {
                                        Block block2 = worldIn.GetBlock(new AssetLocation("dravolor:elementalcrystals-rust-large-up"));
                                        worldIn.SpawnItemEntity(new ItemStack(block2, 1), new Vec3d(x + 0.5, y + 0.25, z + 0.5));
                                        isspawn = false;
                                    }
                                    if (isspawn)
                                    {
                                        Block block3 = worldIn.GetBlock(new AssetLocation("dravolor:riftanchor-rustcrystal-rust-free"));
                                        worldIn.SpawnItemEntity(new ItemStack(block3, 1), new Vec3d(x + 0.5, y + 0.5, z + 0.5));
                                    }
                                }

                                Block block = worldIn.BlockAccessor.GetBlock(0);
                                if (worldIn.Side.IsServer())
                                {
                                    WorldMagic.RunSpellTransmuteAbilitySetBlockAndSendPacket(worldIn, new BlockPos(x, y, z, 0), block);
                                }
                                TrySpawnTransmutationCompletedParticles(worldIn, targetblockpos, playerIn);

                                triggeredbasicinteraction = true;
                            }

                            if (blockIn.Code.Path.Contains("magicstationriftweaver-charged"))
                            {
                                string variant = blockIn.LastCodePart();
                                Block block2 = worldIn.GetBlock(new AssetLocation("dravolor:magicstationriftweaver-inert-" + variant));
                                WorldMagic.RunSpellTransmuteAbilitySetBlockAndSendPacket(worldIn, new BlockPos(x, y, z, 0), block2);

                                if (worldIn.Side.IsServer())
                                {
                                    RMHelpers.ServerSideTriggerRiftWeatherChange(playerIn.Entity.Api as ICoreServerAPI);

                                    triggeredbasicinteraction = true;
                                }

                                if (blockIn.Code.Path.Contains("-charged1"))
                                {
                                    WorldMagic.SpawnRiftAtLocation(new BlockPos(x, y, z, 0), 3.0f, 60.0f);
                                }
                                if (blockIn.Code.Path.Contains("-charged2"))
                                {
                                    WorldMagic.SpawnRiftAtLocation(new BlockPos(x, y, z, 0), 6.0f, 60.0f);
                                }
                                if (blockIn.Code.Path.Contains("-charged3"))
                                {
                                    WorldMagic.SpawnRiftAtLocation(new BlockPos(x, y, z, 0), 9.0f, 60.0f);
                                }

                                TrySpawnTransmutationCompletedParticles(worldIn, targetblockpos, playerIn);
                            }

                            // A burned essence nexus core becomes the normal core with the same
                            // last code part at targetblockpos. This is reachable only with a
                            // spell that passes IsSpellTransmutation3.
                            if (blockIn.Code.Path.Contains("magicstationessencenexus-burned-core-"))
                            {
                                var variant = blockIn.LastCodePart();
                                var item = worldIn.GetBlock(new AssetLocation("dravolor:magicstationessencenexus-normal-core-" + variant));
                                if (worldIn.Side.IsServer())
                                {
                                    WorldMagic.RunSpellTransmuteAbilitySetBlockToItemStackAndSendPacket(worldIn, targetblockpos, new ItemStack(item, 1));
                                }

                                TrySpawnTransmutationCompletedParticles(worldIn, targetblockpos, playerIn);

                                triggeredbasicinteraction = true;
                            }
                        }
                    }

                    // Utility blocks: each of the nine types looks for its own block entity class
                    // at position. When found, it adds BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION
                    // times 60 to FuelBurnTime, capped at MaxFuelBurnTime, marks the entity dirty
                    // and sets the result. A code path containing -off is first switched to the
                    // active state. These checks sit outside the tier test, so any spell id
                    // reaching here can refuel.
                    if (blockIn.Code.Path.Contains("utilityblockmagicward-"))
                    {
                        var block = worldIn.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, 0)) as BlockEntityUtilityMagicWardRM;
                        if (block != null)
                        {
                            if (blockIn.Code.Path.Contains("-off"))
                            {
                                block.setBlockState("active");

                                // With the setting at 5 the step is 300, so a ward at 900 of 1000
                                // goes to 1200 and is capped to 1000.
                                block.FuelBurnTime += DravoLor.config.BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION * 60;
                                if (block.FuelBurnTime > block.MaxFuelBurnTime)
                                {
                                    block.FuelBurnTime = block.MaxFuelBurnTime;
                                }
                            }
                            else
                            {
                                block.FuelBurnTime += DravoLor.config.BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION * 60;
                                if (block.FuelBurnTime > block.MaxFuelBurnTime)
                                {
                                    block.FuelBurnTime = block.MaxFuelBurnTime;
                                }
                            }
                            block.MarkDirty(true);
                            triggeredbasicinteraction = true;
                        }

                    }
                    // Manastream generator: same refuel rule with
                    // BlockEntityUtilityManastreamGeneratorRM. A missing or differently typed
                    // block entity skips it without setting the result.
                    if (blockIn.Code.Path.Contains("utilityblockmanastreamgenerator-"))
                    {
                        var block = worldIn.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, 0)) as BlockEntityUtilityManastreamGeneratorRM;
                        if (block != null)
                        {
                            if (blockIn.Code.Path.Contains("-off"))
                            {
                                block.setBlockState("active");

                                block.FuelBurnTime += DravoLor.config.BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION * 60;
                                if (block.FuelBurnTime > block.MaxFuelBurnTime)
                                {
                                    block.FuelBurnTime = block.MaxFuelBurnTime;
                                }
                            }
                            else
                            {
                                block.FuelBurnTime += DravoLor.config.BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION * 60;
                                if (block.FuelBurnTime > block.MaxFuelBurnTime)
                                {
                                    block.FuelBurnTime = block.MaxFuelBurnTime;
                                }
                            }
                            block.MarkDirty(true);
                            triggeredbasicinteraction = true;
                        }

                    }
                    // Stability stabilizer: same refuel rule through
                    // BlockEntityUtilityStabilityStabilizerRM.
                    if (blockIn.Code.Path.Contains("utilityblockstabilitystabilizer-"))
                    {
                        var block = worldIn.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, 0)) as BlockEntityUtilityStabilityStabilizerRM;
                        if (block != null)
                        {
                            if (blockIn.Code.Path.Contains("-off"))
                            {
                                block.setBlockState("active");

                                block.FuelBurnTime += DravoLor.config.BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION * 60;
                                if (block.FuelBurnTime > block.MaxFuelBurnTime)
                                {
                                    block.FuelBurnTime = block.MaxFuelBurnTime;
                                }
                            }
                            else
                            {
                                block.FuelBurnTime += DravoLor.config.BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION * 60;
                                if (block.FuelBurnTime > block.MaxFuelBurnTime)
                                {
                                    block.FuelBurnTime = block.MaxFuelBurnTime;
                                }
                            }
                            block.MarkDirty(true);
                            triggeredbasicinteraction = true;
                        }

                    }
                    // Botanical matrix: same refuel rule through
                    // BlockEntityUtilityBotanicalMatrixRM.
                    if (blockIn.Code.Path.Contains("utilityblockbotanicalmatrix-"))
                    {
                        var block = worldIn.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, 0)) as BlockEntityUtilityBotanicalMatrixRM;
                        if (block != null)
                        {
                            if (blockIn.Code.Path.Contains("-off"))
                            {
                                block.setBlockState("active");

                                block.FuelBurnTime += DravoLor.config.BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION * 60;
                                if (block.FuelBurnTime > block.MaxFuelBurnTime)
                                {
                                    block.FuelBurnTime = block.MaxFuelBurnTime;
                                }
                            }
                            else
                            {
                                block.FuelBurnTime += DravoLor.config.BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION * 60;
                                if (block.FuelBurnTime > block.MaxFuelBurnTime)
                                {
                                    block.FuelBurnTime = block.MaxFuelBurnTime;
                                }
                            }
                            block.MarkDirty(true);
                            triggeredbasicinteraction = true;
                        }

                    }
                    // Eternal forge: same refuel rule through BlockEntityUtilityEternalForgeRM.
                    if (blockIn.Code.Path.Contains("utilityblocketernalforge-"))
                    {
                        var block = worldIn.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, 0)) as BlockEntityUtilityEternalForgeRM;
                        if (block != null)
                        {
                            if (blockIn.Code.Path.Contains("-off"))
                            {
                                block.setBlockState("active");

                                block.FuelBurnTime += DravoLor.config.BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION * 60;
                                if (block.FuelBurnTime > block.MaxFuelBurnTime)
                                {
                                    block.FuelBurnTime = block.MaxFuelBurnTime;
                                }
                            }
                            else
                            {
                                block.FuelBurnTime += DravoLor.config.BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION * 60;
                                if (block.FuelBurnTime > block.MaxFuelBurnTime)
                                {
                                    block.FuelBurnTime = block.MaxFuelBurnTime;
                                }
                            }
                            block.MarkDirty(true);
                            triggeredbasicinteraction = true;
                        }

                    }
                    // Arcane rotor: same refuel rule through BlockEntityUtilityArcaneRotorRM.
                    if (blockIn.Code.Path.Contains("utilityblockarcanerotor-"))
                    {
                        var block = worldIn.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, 0)) as BlockEntityUtilityArcaneRotorRM;
                        if (block != null)
                        {
                            if (blockIn.Code.Path.Contains("-off"))
                            {
                                block.setBlockState("active");

                                block.FuelBurnTime += DravoLor.config.BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION * 60;
                                if (block.FuelBurnTime > block.MaxFuelBurnTime)
                                {
                                    block.FuelBurnTime = block.MaxFuelBurnTime;
                                }
                            }
                            else
                            {
                                block.FuelBurnTime += DravoLor.config.BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION * 60;
                                if (block.FuelBurnTime > block.MaxFuelBurnTime)
                                {
                                    block.FuelBurnTime = block.MaxFuelBurnTime;
                                }
                            }
                            block.MarkDirty(true);
                            triggeredbasicinteraction = true;
                        }
                    }

                    // Portcullis: same refuel rule through BlockEntityUtilityPortcullisRM.
                    if (blockIn.Code.Path.Contains("utilityblockportcullis-"))
                    {
                        var block = worldIn.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, 0)) as BlockEntityUtilityPortcullisRM;
                        if (block != null)
                        {
                            if (blockIn.Code.Path.Contains("-off"))
                            {
                                block.setBlockState("active");

                                block.FuelBurnTime += DravoLor.config.BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION * 60;
                                if (block.FuelBurnTime > block.MaxFuelBurnTime)
                                {
                                    block.FuelBurnTime = block.MaxFuelBurnTime;
                                }
                            }
                            else
                            {
                                block.FuelBurnTime += DravoLor.config.BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION * 60;
                                if (block.FuelBurnTime > block.MaxFuelBurnTime)
                                {
                                    block.FuelBurnTime = block.MaxFuelBurnTime;
                                }
                            }
                            block.MarkDirty(true);
                            triggeredbasicinteraction = true;
                        }

                    }
                    // Magic bridge: same refuel rule through BlockEntityUtilityMagicBridgeRM.
                    if (blockIn.Code.Path.Contains("utilityblockmagicbridge-"))
                    {
                        var block = worldIn.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, 0)) as BlockEntityUtilityMagicBridgeRM;
                        if (block != null)
                        {
                            if (blockIn.Code.Path.Contains("-off"))
                            {
                                block.setBlockState("active");

                                block.FuelBurnTime += DravoLor.config.BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION * 60;
                                if (block.FuelBurnTime > block.MaxFuelBurnTime)
                                {
                                    block.FuelBurnTime = block.MaxFuelBurnTime;
                                }
                            }
                            else
                            {
                                block.FuelBurnTime += DravoLor.config.BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION * 60;
                                if (block.FuelBurnTime > block.MaxFuelBurnTime)
                                {
                                    block.FuelBurnTime = block.MaxFuelBurnTime;
                                }
                            }
                            block.MarkDirty(true);
                            triggeredbasicinteraction = true;
                        }

                    }
                    // Antimagic generator: same refuel rule through
                    // BlockEntityUtilityAntimagicGeneratorRM.
                    if (blockIn.Code.Path.Contains("utilityblockantimagicgenerator-"))
                    {
                        var block = worldIn.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, 0)) as BlockEntityUtilityAntimagicGeneratorRM;
                        if (block != null)
                        {
                            if (blockIn.Code.Path.Contains("-off"))
                            {
                                block.setBlockState("active");

                                block.FuelBurnTime += DravoLor.config.BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION * 60;
                                if (block.FuelBurnTime > block.MaxFuelBurnTime)
                                {
                                    block.FuelBurnTime = block.MaxFuelBurnTime;
                                }
                            }
                            else
                            {
                                block.FuelBurnTime += DravoLor.config.BLOCK_UTILITY_BURNTIMEAMOUNT_TRANSMUTATION * 60;
                                if (block.FuelBurnTime > block.MaxFuelBurnTime)
                                {
                                    block.FuelBurnTime = block.MaxFuelBurnTime;
                                }
                            }
                            block.MarkDirty(true);
                            triggeredbasicinteraction = true;
                        }

                    }
                }
               
            }
            // True when any branch set the flag; the early-return branches hand back true directly
            // instead.
            return triggeredbasicinteraction;
        }

        /// <summary>
        /// Inventory-wide conversion run after a slot swap. It walks the "player" inventory like
        /// the single-slot flip helper, but notifies the to slot and passes to's stack to
        /// FlipOutFromIntIfNeeded with the hands. It returns false on a missing inventory or on a
        /// slot passing the ISpell test, and true otherwise.
        /// </summary>
        private bool TryItemStackSlotTransmutationSlotAbility(string spellidIn, IWorldAccessor worldIn, Entity entityIn, EnumHand handIn, ItemSlot from, ItemSlot to, float customchargeamountIn)
        {
            if (entityIn.Api as ICoreServerAPI != null)
            {
                if (worldIn.Side == EnumAppSide.Server)
                {
                    var list = (entityIn as EntityPlayer).Player.InventoryManager;
                    var listinv = list.Inventories;
                    var invslotb = listinv.FirstOrDefault(x => x.Value.InventoryID == "player");
                    if (invslotb.Value == null)
                        return false;
                    foreach (var deets in invslotb.Value.Enumerate())
                    {
                        if (deets is null)
                            continue;
                        if (deets.Itemstack is null)
                            continue;
                        if (deets.Empty)
                            continue;
                        var customspell = deets.Itemstack.Collectible.GetType();
                        if (customspell.IsAssignableFrom(typeof(ISpell)))
                        {
                            return false;
                        }
                        RMHelpers.PlayTransmutationAudioAndParticles(worldIn, entityIn, entityIn.SidedPos.XYZ);

                        var oldstackconverted = deets.Itemstack.Collectible.ConvertedItemStackForAChosenDomain(worldIn.Api, spellidIn);

                        if (oldstackconverted != null)
                        {
                            TrySpawnTransmutationCompletedParticles(worldIn, entityIn.ServerPos.AsBlockPos, entityIn as IPlayer);
                            invslotb.Value.OnItemSlotModified(deets);
                            deets.MarkDirty();
                            deets.Itemstack = oldstackconverted;
                            deets.BackgroundIcon = null;
                            deets.MarkDirty();
                            to.OnItemSlotModified(to.Itemstack);
                            ItemStack[] hands = RMHelpers.GetEntityCurrentItemStacksForBothHands(entityIn);
                            RMInventoryHelper.FlipOutFromIntIfNeeded(entityIn.Api as ICoreServerAPI, entityIn, deets.Itemstack, to.Itemstack, hands);
                        }
                    }

                }
            }
            return true;
        }
        /// <summary>
        /// Re-creates dropped item entities around a block and launches them. Candidates lie within
        /// 3 blocks of the block position of targetblockPos and have an EntityClass listed in
        /// RMUtilities.AllItemEntityClasses. Each EntityItem other than the caster is serialized, a
        /// new entity of its class is built from a second serialized copy carrying a reset flag and
        /// declared motion from the caster, and the old one is despawned. New entities spawn only
        /// after the whole list is handled. Returns false only when RMUtilities is missing.
        /// </summary>
        private bool TryBlockTransmuteAbilityFlipEntity(string spellidIn, IWorldAccessor worldIn, Entity entityIn, EnumHand handIn, ItemSlot slotIn, float customchargeamountIn, Vec3d targetblockPos)
        {
            if (entityIn.Api as ICoreServerAPI != null)
            {
                if (worldIn.Side == EnumAppSide.Server)
                {
                    var WorldMagic = worldIn.Api.ModLoader.GetModSystem<RMWorldMagic>();
                    WorldMagic.playAudioTransmutationThaum((entityIn as IPlayer), entityIn.SidedPos.XYZ.AddCopy(0.5, 1.0, 0.5));
                    // targetblockPos is the top centre of the selected block, so (10.5, 65, 20.5)
                    // becomes block (10, 65, 20), one above the selected block. Both the search
                    // and the particles use this position.
                    var block = targetblockPos.AsBlockPos;
                    List<EntityItem> outputentity = new List<EntityItem>();
                    var Utilities = (entityIn.Api as ICoreServerAPI)?.ModLoader.GetModSystem<RMUtilities>();
                    if (Utilities == null) return false;
                    var newentityfilter = Utilities.AllItemEntityClasses;
                    var newentity = worldIn.GetEntitiesAround(block.ToVec3d(), 3f, 3f, (entity1) =>
                    {
                        if (newentityfilter.Any(x => x.Equals(entity1.EntityClass)))
                        {
                            return true;
                        }
                        return false;
                    });
                    if (newentity != null)
                    {
                        // The found entities are copied into a list and walked with ForEach; null
                        // entries are skipped.
                        var entitylist = newentity.ToList();
                        if (entitylist != null)
                        {
                            entitylist.ForEach((entity1) =>
                            {
                                if (entity1 == null)
                                    return;
                                // The caster's id is excluded, and only actual EntityItem
                                // instances are re-created.
                                if (entity1 is EntityItem && entity1.EntityId != entityIn.EntityId)
                                {
                                    // The first tree records class, a random id, the item's
                                    // position and the caster's motion. Only classCode is read
                                    // from it, to choose the class to create.
                                    TreeAttribute attributes = new TreeAttribute();
                                    (entity1 as EntityItem).ToBytes(writer: new BinaryAttributeWriter("data", attributes, worldIn, true, false), forClient: false);
                                    attributes.SetString("classCode", (entity1 as EntityItem).Code.Path);
                                    attributes.SetLong("entityId", worldIn.Rand.NextInt64());
                                    attributes.SetDouble("posX", (entity1 as EntityItem).ServerPos.X);
                                    attributes.SetDouble("posY", (entity1 as EntityItem).ServerPos.Y);
                                    attributes.SetDouble("posZ", (entity1 as EntityItem).ServerPos.Z);

                                    attributes.SetDouble("motionX", entityIn.ServerPos.Motion.X);
                                    attributes.SetDouble("motionY", entityIn.ServerPos.Motion.Y);
                                    attributes.SetDouble("motionZ", entityIn.ServerPos.Motion.Z);
                                    var blockacc = entity1.World.BlockAccessor;
                                    blockacc.MarkBlockEntityDirty(new BlockPos((int)(entity1 as EntityItem).ServerPos.X, (int)(entity1 as EntityItem).ServerPos.Y, (int)(entity1 as EntityItem).ServerPos.Z));
                                    blockacc.MarkBlockDirty(new BlockPos((int)(entity1 as EntityItem).ServerPos.X, (int)(entity1 as EntityItem).ServerPos.Y, (int)(entity1 as EntityItem).ServerPos.Z));
                                    Entity entity = worldIn.ClassRegistry.CreateEntity(attributes["classCode"].ToString());
                                    // The state actually restored comes from this second
                                    // serialization, which gets resetflagged_rm and the declared
                                    // motions before FromBytes reads it.
                                    TreeAttribute tree = new TreeAttribute();
                                    (entity1 as EntityItem).ToBytes(writer: new BinaryAttributeWriter("data", tree, worldIn, true, false), forClient: false);
                                    tree.SetInt("resetflagged_rm", (int)1);
                                    // Declared motions derive from the caster: X and Z add 2 to
                                    // its motion, and Y scales its Y motion by the given factor
                                    // and adds 1.5. A caster moving at (0.1, 0, -0.2) gives 2.1,
                                    // 1.5 and 1.8 for X, Y and Z.
                                    tree.SetDouble("declaredHorizontalMotionX", entityIn.ServerPos.Motion.X + 2);
                                    tree.SetDouble("declaredHorizontalMotionZ", entityIn.ServerPos.Motion.Z + 2);
                                    tree.SetDouble("declaredVerticalMotionY", 0.20000000298023224 * entityIn.ServerPos.Motion.Y + 1.5);
                                    (entity as EntityItem).FromBytes(new BinaryAttributeReader("data", tree, worldIn, 1), isSync: false);
                                    entity.Attributes.SetInt("resetflagged_rm", (int)1);
                                    blockacc.MarkBlockEntityDirty(new BlockPos((int)(entity1 as EntityItem).ServerPos.X, (int)(entity1 as EntityItem).ServerPos.Y, (int)(entity1 as EntityItem).ServerPos.Z));
                                    blockacc.MarkBlockDirty(new BlockPos((int)(entity1 as EntityItem).ServerPos.X, (int)(entity1 as EntityItem).ServerPos.Y, (int)(entity1 as EntityItem).ServerPos.Z));
                                    // New entities are held back in outputentity while the old
                                    // ones are despawned, then spawned together after the loop.
                                    outputentity.Add(entity as EntityItem);

                                    blockacc.MarkBlockEntityDirty(new BlockPos((int)(entity1 as EntityItem).ServerPos.X, (int)(entity1 as EntityItem).ServerPos.Y, (int)(entity1 as EntityItem).ServerPos.Z));
                                    blockacc.MarkBlockDirty(new BlockPos((int)(entity1 as EntityItem).ServerPos.X, (int)(entity1 as EntityItem).ServerPos.Y, (int)(entity1 as EntityItem).ServerPos.Z));

                                    TrySpawnTransmutationCompletedParticles(worldIn, block, entityIn as IPlayer);
                                    // The old item despawns with reason Death once its replacement
                                    // is queued.
                                    worldIn.DespawnEntity((entity1 as EntityItem), new EntityDespawnData(EnumDespawnReason.Death));

                                }
                            });
                        }

                    }
                    if (outputentity != null && outputentity.Count > 0)
                    {
                        outputentity.ForEach((entity) =>
                        {
                            if (entity == null)
                                return;
                            worldIn.SpawnEntity(entity);
                        });
                    }

                }
            }
            return true;
        }

        /// <summary>
        /// Charges the stack in slotIn according to its collectible type. Four independent type
        /// checks follow: IManaBattery, IManaBlockEntity, ManaMonocle and ManaClock. A full target
        /// returns false at once; otherwise mana is raised, the slot is marked dirty and particles
        /// are spawned. Returns true if any branch charged, false if none matched or the slot is
        /// empty, and true when not running on a server API.
        /// </summary>
        private bool TryItemStackTransmitterManaCharge(string spellidIn, IWorldAccessor worldIn, Entity entityIn, EnumHand handIn, ItemSlot slotIn, float customchargeamountIn)
        {
            if (entityIn.Api as ICoreServerAPI != null)
            {
                if (worldIn.Side == EnumAppSide.Server)
                {
                    // The cast animation and thaum audio start before the stack is examined, so
                    // they play even when nothing charges.
                    entityIn.AnimManager.StartAnimation(EnumCastSpellAnimationState.castspell_eastward.ToString());
                    var WorldMagic = (entityIn.Api as ICoreServerAPI)?.ModLoader.GetModSystem<RMWorldMagic>();
                    if (WorldMagic == null) return false;
                    WorldMagic.playAudioTransmutationThaum((entityIn as IPlayer), entityIn.SidedPos.XYZ);

                    var executed = false;

                    var invslots = (entityIn as EntityPlayer).Player.InventoryManager.GetOwnInventory(GlobalConstants.hotBarInvClassName);
                    {

                        // A slot without a stack returns false before any type test.
                        if (slotIn.Itemstack == null)
                        {
                            return false;
                        }
                        var customspell = slotIn.Itemstack.Collectible.GetType();
                        if (customspell.IsAssignableFrom(typeof(ISpell)))
                        {
                            return false;
                        }
                        // Batteries get customchargeamountIn cast to int and multiplied by 5,
                        // added to the remaining mana cast to int. The cast binds before the
                        // multiplication, so 40 remaining with a charge of 3.7 becomes 40 + 3 * 5
                        // = 55. A battery at or above its maximum returns false.
                        if (typeof(IManaBattery).IsAssignableFrom(customspell))
                        {
                            var thresh = (slotIn.Itemstack.Collectible as IManaBattery).GetRemainingMana(slotIn.Itemstack);
                            var thresh2 = (slotIn.Itemstack.Collectible as IManaBattery).GetMaxMana(slotIn.Itemstack);
                            if (thresh >= thresh2)
                            {
                                return false;
                            }
                            RMHelpers.PlayTransmutationAudioAndParticles(worldIn, entityIn, entityIn.SidedPos.XYZ);

                            {
                                (slotIn.Itemstack.Collectible as IManaBattery).SetMana(slotIn.Itemstack, millimanain: (int)thresh + (int)customchargeamountIn * 5);
                                slotIn.MarkDirty();
                                TrySpawnTransmutationCompletedParticles(worldIn, entityIn.ServerPos.AsBlockPos, entityIn as IPlayer);
                            }

                            TrySpawnTransmutationCompletedParticles(worldIn, entityIn.ServerPos.AsBlockPos, entityIn as IPlayer);
                            executed = true;
                        }
                        // IManaBlockEntity stacks follow the same formula through GetManaStored,
                        // GetMaxManaCapacity and SetCurrentStoredMana.
                        if (typeof(IManaBlockEntity).IsAssignableFrom(customspell))
                        {
                            var thresh = (slotIn.Itemstack.Collectible as IManaBlockEntity).GetManaStored(slotIn.Itemstack);
                            var thresh2 = (slotIn.Itemstack.Collectible as IManaBlockEntity).GetMaxManaCapacity(slotIn.Itemstack);
                            if (thresh >= thresh2)
                            {
                                return false;
                            }
                            RMHelpers.PlayTransmutationAudioAndParticles(worldIn, entityIn, entityIn.SidedPos.XYZ);

                            {
                                (slotIn.Itemstack.Collectible as IManaBlockEntity).SetCurrentStoredMana(slotIn.Itemstack, manain: (int)thresh + (int)customchargeamountIn * 5);
                                slotIn.MarkDirty();
                                TrySpawnTransmutationCompletedParticles(worldIn, entityIn.ServerPos.AsBlockPos, entityIn as IPlayer);
                            }

                            TrySpawnTransmutationCompletedParticles(worldIn, entityIn.ServerPos.AsBlockPos, entityIn as IPlayer);
                            executed = true;
                        }
                        // A mana monocle charges the caster rather than the stack. RMManaume's
                        // total stored mana in the caster's watched attributes is set straight to
                        // the maximum usable amount, unless it is already there.
                        if (typeof(ManaMonocle).IsAssignableFrom(customspell))
                        {
                            var light = RMManaume.GetTotalStoredMana(entityIn.WatchedAttributes);
                            var strong = RMManaume.GetMaxUsableMana(entityIn.WatchedAttributes);
                            if (light >= strong)
                            {
                                return false;
                            }
                            RMHelpers.PlayTransmutationAudioAndParticles(worldIn, entityIn, entityIn.SidedPos.XYZ);

                            {
                                RMManaume.SetTotalStoredMana(entityIn.WatchedAttributes, strong);
                                TrySpawnTransmutationCompletedParticles(worldIn, entityIn.ServerPos.AsBlockPos, entityIn as IPlayer);
                            }

                            TrySpawnTransmutationCompletedParticles(worldIn, entityIn.ServerPos.AsBlockPos, entityIn as IPlayer);
                            executed = true;
                        }
                        // A mana clock counts as full when its remaining mana equals 1; otherwise
                        // it is set to 1.
                        if (typeof(ManaClock).IsAssignableFrom(customspell))
                        {
                            var thresh = ((slotIn.Itemstack.Collectible as ManaClock).GetRemainingMana(slotIn.Itemstack) == 1);
                            if (thresh)
                            {
                                return false;
                            }
                            RMHelpers.PlayTransmutationAudioAndParticles(worldIn, entityIn, entityIn.SidedPos.XYZ);

                            {
                                (slotIn.Itemstack.Collectible as ManaClock).SetMana(slotIn.Itemstack, 1);
                                slotIn.MarkDirty();
                                TrySpawnTransmutationCompletedParticles(worldIn, entityIn.ServerPos.AsBlockPos, entityIn as IPlayer);
                            }

                            TrySpawnTransmutationCompletedParticles(worldIn, entityIn.ServerPos.AsBlockPos, entityIn as IPlayer);
                            executed = true;
                        }

                    }
                    // executed is true if any branch charged. Several branches can run for one
                    // stack if its type matches more than one check.
                    return executed;
                }

            }
            return true;
        }

        /// <summary>
        /// Charges a stack held by the block entity at the top-centre point of the selection. The
        /// entity's state is dumped with ToTreeAttributes and the stack is read from
        /// pickedstack/itemstack. The same four type rules as TryItemStackTransmitterManaCharge
        /// then apply, marking the block entity dirty and spawning particles at its position. Any
        /// exception is logged and returns false; no block entity at the point returns true.
        /// </summary>
        private bool TryBlockTransmitterMana(string spellidIn, IWorldAccessor worldIn, Entity entityIn, EnumHand handIn, ItemSlot slotIn, float customchargeamountIn, Vec3d targetblockPos)
        {
            if (entityIn.Api as ICoreServerAPI != null)
            {
                if (worldIn.Side == EnumAppSide.Server)
                {
                    var blockaccess = worldIn.BlockAccessor;
                    entityIn.AnimManager.StartAnimation(EnumCastSpellAnimationState.castspell_eastward.ToString());
                    var WorldMagic = (entityIn.Api as ICoreServerAPI)?.ModLoader.GetModSystem<RMWorldMagic>();
                    if (WorldMagic == null) return false;
                    WorldMagic.playAudioTransmutationThaum((entityIn as IPlayer), entityIn.SidedPos.XYZ.AddCopy(0.5, 1.0, 0.5));

                    // Coordinates are truncated, so (10.5, 65, 20.5) looks at block (10, 65, 20),
                    // one above the selected block.
                    var blockentity = blockaccess.GetBlockEntity(new BlockPos((int)targetblockPos.X, (int)targetblockPos.Y, (int)targetblockPos.Z, 0));
                    if (blockentity != null)
                    {
                        TreeAttribute tree = new TreeAttribute();
                        blockentity.ToTreeAttributes(tree);

                        try
                        {
                            // A missing pickedstack tree or itemstack yields null and ends with
                            // false.
                            var item = (tree.GetTreeAttribute("pickedstack") as TreeAttribute)?.GetItemstack("itemstack");
                            if (item is null)
                            {
                                return false;
                            }
                            var customspell = item.Collectible.GetType();
                            if (customspell.IsAssignableFrom(typeof(ISpell)))
                            {
                                return false;
                            }
                            var executed = false;

                            // Same battery formula as the inventory charge, applied to the stack
                            // read from the tree: 40 with a charge of 2.9 becomes 40 + 2 * 5 = 50.
                            if (typeof(IManaBattery).IsAssignableFrom(customspell))
                            {
                                var thresh = (item.Collectible as IManaBattery).GetRemainingMana(item);
                                var thresh2 = (item.Collectible as IManaBattery).GetMaxMana(item);
                                if (thresh >= thresh2)
                                {
                                    return false;
                                }
                                RMHelpers.PlayTransmutationAudioAndParticles(worldIn, entityIn, targetblockPos);

                                {
                                    (item.Collectible as IManaBattery).SetMana(item, millimanain: (int)thresh + (int)customchargeamountIn * 5);
                                    blockentity.MarkDirty();
                                    TrySpawnTransmutationCompletedParticles(worldIn, blockentity.Pos, entityIn as IPlayer);
                                }

                                TrySpawnTransmutationCompletedParticles(worldIn, blockentity.Pos, entityIn as IPlayer);
                                executed = true;
                            }
                            if (typeof(IManaBlockEntity).IsAssignableFrom(customspell))
                            {
                                var thresh = (item.Collectible as IManaBlockEntity).GetManaStored(item);
                                var thresh2 = (item.Collectible as IManaBlockEntity).GetMaxManaCapacity(item);
                                if (thresh >= thresh2)
                                {
                                    return false;
                                }
                                RMHelpers.PlayTransmutationAudioAndParticles(worldIn, entityIn, targetblockPos);

                                {
                                    (item.Collectible as IManaBlockEntity).SetCurrentStoredMana(item, manain: (int)thresh + (int)customchargeamountIn * 5);
                                    blockentity.MarkDirty();
                                    TrySpawnTransmutationCompletedParticles(worldIn, blockentity.Pos, entityIn as IPlayer);
                                }

                                TrySpawnTransmutationCompletedParticles(worldIn, blockentity.Pos, entityIn as IPlayer);
                                executed = true;
                            }
                            // The monocle again fills the caster's own mana, not the stack.
                            if (typeof(ManaMonocle).IsAssignableFrom(customspell))
                            {
                                var light = RMManaume.GetTotalStoredMana(entityIn.WatchedAttributes);
                                var strong = RMManaume.GetMaxUsableMana(entityIn.WatchedAttributes);
                                if (light >= strong)
                                {
                                    return false;
                                }
                                RMHelpers.PlayTransmutationAudioAndParticles(worldIn, entityIn, targetblockPos);

                                {
                                    RMManaume.SetTotalStoredMana(entityIn.WatchedAttributes, strong);
                                    TrySpawnTransmutationCompletedParticles(worldIn, blockentity.Pos, entityIn as IPlayer);
                                }

                                TrySpawnTransmutationCompletedParticles(worldIn, blockentity.Pos, entityIn as IPlayer);
                                executed = true;
                            }
                            if (typeof(ManaClock).IsAssignableFrom(customspell))
                            {
                                var thresh = ((item.Collectible as ManaClock).GetRemainingMana(item)==1);
                                if (thresh)
                                {
                                    return false;
                                }
                                RMHelpers.PlayTransmutationAudioAndParticles(worldIn, entityIn, targetblockPos);

                                {
                                    (item.Collectible as ManaClock).SetMana(item, 1);
                                    blockentity.MarkDirty();
                                    TrySpawnTransmutationCompletedParticles(worldIn, blockentity.Pos, entityIn as IPlayer);
                                }

                                TrySpawnTransmutationCompletedParticles(worldIn, blockentity.Pos, entityIn as IPlayer);
                                executed = true;
                            }
                            return executed;
                        }
                        catch (Exception e)
                        {
                            // Any failure while reading or charging the stack lands here and is
                            // reported as false after logging.
                            worldIn.Api.Logger.Error("Charging the held stack failed: {0}", e);
                            return false;
                        }
                    }
                }

            }

            return true;
        }

        /// <summary>
        /// Places a thaumic foundry block at the block position of targetblockPos. Callers pass the
        /// top-centre point of the selected block, so selecting (10, 64, 20) places the foundry at
        /// (10, 65, 20), replacing whatever is there. The only failure is a caster with no player
        /// record.
        /// </summary>
        private bool ApplyThaumsToThaumicFoundry(string spellidIn, IWorldAccessor worldIn, Entity entityIn, EnumHand handIn, ItemSlot slotIn, float customchargeamountIn, Vec3d targetblockPos)
        {
            var player = worldIn.PlayerByUid((entityIn as EntityPlayer).PlayerUID) as IPlayer;
            if (player == null)
                return false;

            // The foundry block is placed on the target position, and neighbours are then updated.
            Block gottenblock = worldIn.GetBlock(new AssetLocation("dravolor:magicstationthaumicfoundry-thaumicfoundry-north"));
            worldIn.BlockAccessor.SetBlock(gottenblock.Id, targetblockPos.AsBlockPos);
            worldIn.BlockAccessor.TriggerNeighbourBlockUpdate(targetblockPos.AsBlockPos);
            return true;
        }


        /// <summary>
        /// Tier 1 entity cast. On the server it starts the cast animation and audio one block above
        /// the caster, looks up the recalibrated bismuth bronze ingot item, and scans the hotbar
        /// for a stack of it before the later gates. Returns false off the server.
        /// </summary>
        private bool SpellTransmutation1(string spellidIn, IWorldAccessor worldIn, Entity entityIn, EnumHand handIn, ItemSlot slotIn, float customchargeamountIn, Vec3d targetentityPos)
        {
            if (entityIn.Api as ICoreServerAPI != null)
            {
                var player = worldIn.PlayerByUid((entityIn as EntityPlayer).PlayerUID);
                var world = worldIn;
                // The entity type for code cphammer is looked up before the side check and later
                // used to create and spawn an entity.
                EntityProperties entityType = entityIn.World.GetEntityType(new AssetLocation("cphammer"));
                if (world.Side == EnumAppSide.Server)
                {
                    entityIn.AnimManager.StartAnimation(EnumCastSpellAnimationState.castspell_eastward.ToString());
                    var WorldMagic = world.Api.ModLoader.GetModSystem<RMWorldMagic>();
                    WorldMagic.playAudioTransmutationThaum((entityIn as IPlayer), entityIn.Pos.XYZ.AddCopy(0, 1, 0));
                    var passedtp_hasthaumicfoundry = false;
                    var passedtp_hasmanametalitem = false;
                    // A missing ingot item in the registry ends the cast with false before the
                    // hotbar is scanned.
                    var manametalitem = worldIn.GetItem(new AssetLocation("dravolor:recalibratedbismuthbronzeingot"));
                    if (manametalitem == null)
                    {
                        return false;
                    }
                    var Utilities = (entityIn.Api as ICoreServerAPI)?.ModLoader.GetModSystem<RMUtilities>();
                    if (Utilities == null) return false;
                    var slots = player.InventoryManager.GetOwnInventory(GlobalConstants.hotBarInvClassName);
                    if (slots != null)
                    {
                        // Stops at the first hotbar slot whose stack is the ingot item; the stack
                        // size is not checked.
                        foreach (var slot in slots)
                        {
                            if (slot != null && slot.Itemstack != null)
                            {
                                if (slot.Itemstack.Item == manametalitem)
                                {
                                    passedtp_hasmanametalitem = true;
                                    break;
                                }
                            }
                        }
                    }
                    if (passedtp_hasthaumicfoundry == false)
                        return false;
                    // The ingot is mandatory only when the world config value
                    // requireloresourceperspells reads true.
                    if (passedtp_hasmanametalitem == false && worldIn.Api.World.Config.GetAsBool("requireloresourceperspells"))
                    {
                        return false;
                    }
                    (entityIn.Api as ICoreServerAPI).World.SpawnEntity(
                        (entityIn.Api as ICoreServerAPI).World.ClassRegistry.CreateEntity(entityType)
                    );
                    var thetype = entityIn.World.GetEntityType(new AssetLocation("olthothamgravitonhammer"));
                    if (thetype == null)
                        return false;
                    var theplayEntity = player as EntityPlayer;
                    if (theplayEntity == null)
                        return false;
                    var stackHammer = theplayEntity.ActiveHandItemSlot.Itemstack;
                    if (stackHammer == null)
                        return false;
                    if (stackHammer.Class != EnumItemClass.Tool)
                        return false;
                    return true;
                }
            }

            return false;
        }



        /// <summary>
        /// Tier 2 entity cast with the same sequence as tier 1. Here RMWorldMagic is fetched before
        /// the side check and used without a null check.
        /// </summary>
        private bool SpellTransmutation2(string spellidIn, IWorldAccessor worldIn, Entity entityIn, EnumHand handIn, ItemSlot slotIn, float customchargeamountIn, Vec3d targetentityPos)
        {
            if (entityIn.Api as ICoreServerAPI != null)
            {
                var player = worldIn.PlayerByUid((entityIn as EntityPlayer).PlayerUID);
                var WorldMagic = worldIn.Api.ModLoader.GetModSystem<RMWorldMagic>();
                var world = worldIn;
                EntityProperties entityType = entityIn.World.GetEntityType(new AssetLocation("cphammer"));
                if (world.Side == EnumAppSide.Server)
                {
                    entityIn.AnimManager.StartAnimation(EnumCastSpellAnimationState.castspell_eastward.ToString());
                    WorldMagic.playAudioTransmutationThaum((entityIn as IPlayer), entityIn.Pos.XYZ.AddCopy(0, 1, 0));

                    var passedtp_hasthaumicfoundry = false;
                    var passedtp_hasmanametalitem = false;
                    var manametalitem = worldIn.GetItem(new AssetLocation("dravolor:recalibratedbismuthbronzeingot"));
                    if (manametalitem == null)
                    {
                        return false;
                    }
                    var Utilities = (entityIn.Api as ICoreServerAPI)?.ModLoader.GetModSystem<RMUtilities>();
                    if (Utilities == null) return false;
                    var slots = player.InventoryManager.GetOwnInventory(GlobalConstants.hotBarInvClassName);
                    if (slots != null)
                    {
                        foreach (var slot in slots)
                        {
                            if (slot != null && slot.Itemstack != null)
                            {
                                if (slot.Itemstack.Item == manametalitem)
                                {
                                    passedtp_hasmanametalitem = true;
                                    break;
                                }
                            }
                        }
                    }
                    if (passedtp_hasthaumicfoundry == false)
                        return false;
                    if (passedtp_hasmanametalitem == false && worldIn.Api.World.Config.GetAsBool("requireloresourceperspells"))
                    {
                        return false;
                    }
                    (entityIn.Api as ICoreServerAPI).World.SpawnEntity(
                        (entityIn.Api as ICoreServerAPI).World.ClassRegistry.CreateEntity(entityType)
                    );
                    var thetype = entityIn.World.GetEntityType(new AssetLocation("olthothamgravitonhammer"));
                    if (thetype == null)
                        return false;
                    var theplayEntity = player as EntityPlayer;
                    if (theplayEntity == null)
                        return false;
                    var stackHammer = theplayEntity.ActiveHandItemSlot.Itemstack;
                    if (stackHammer == null)
                        return false;
                    if (stackHammer.Class != EnumItemClass.Tool)
                        return false;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Tier 3 entity cast, with the same steps as tier 2.
        /// </summary>
        private bool SpellTransmutation3(string spellidIn, IWorldAccessor worldIn, Entity entityIn, EnumHand handIn, ItemSlot slotIn, float customchargeamountIn, Vec3d targetentityPos)
        {
            if (entityIn.Api as ICoreServerAPI != null)
            {
                var player = worldIn.PlayerByUid((entityIn as EntityPlayer).PlayerUID);
                var WorldMagic = worldIn.Api.ModLoader.GetModSystem<RMWorldMagic>();
                var world = worldIn;
                EntityProperties entityType = entityIn.World.GetEntityType(new AssetLocation("cphammer"));
                if (world.Side == EnumAppSide.Server)
                {
                    entityIn.AnimManager.StartAnimation(EnumCastSpellAnimationState.castspell_eastward.ToString());
                    WorldMagic.playAudioTransmutationThaum((entityIn as IPlayer), entityIn.Pos.XYZ.AddCopy(0, 1, 0));

                    var passedtp_hasthaumicfoundry = false;
                    var passedtp_hasmanametalitem = false;
                    var manametalitem = worldIn.GetItem(new AssetLocation("dravolor:recalibratedbismuthbronzeingot"));
                    if (manametalitem == null)
                    {
                        return false;
                    }
                    var Utilities = (entityIn.Api as ICoreServerAPI)?.ModLoader.GetModSystem<RMUtilities>();
                    if (Utilities == null) return false;
                    var slots = player.InventoryManager.GetOwnInventory(GlobalConstants.hotBarInvClassName);
                    if (slots != null)
                    {
                        foreach (var slot in slots)
                        {
                            if (slot != null && slot.Itemstack != null)
                            {
                                if (slot.Itemstack.Item == manametalitem)
                                {
                                    passedtp_hasmanametalitem = true;
                                    break;
                                }
                            }
                        }
                    }
                    if (passedtp_hasthaumicfoundry == false)
                        return false;
                    if (passedtp_hasmanametalitem == false && worldIn.Api.World.Config.GetAsBool("requireloresourceperspells"))
                    {
                        return false;
                    }
                    (entityIn.Api as ICoreServerAPI).World.SpawnEntity(
                        (entityIn.Api as ICoreServerAPI).World.ClassRegistry.CreateEntity(entityType)
                    );
                    var thetype = entityIn.World.GetEntityType(new AssetLocation("olthothamgravitonhammer"));
                    if (thetype == null)
                        return false;
                    var theplayEntity = player as EntityPlayer;
                    if (theplayEntity == null)
                        return false;
                    var stackHammer = theplayEntity.ActiveHandItemSlot.Itemstack;
                    if (stackHammer == null)
                        return false;
                    if (stackHammer.Class != EnumItemClass.Tool)
                        return false;
                    return true;
                }
            }

            return false;
        }
    }
}
