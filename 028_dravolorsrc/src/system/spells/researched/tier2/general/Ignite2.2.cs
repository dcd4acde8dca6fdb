/*
 * Lights a heating block that the caster targets. While the cast is held, OnCastStep draws orange
 * particles each tick at the block found by a ray trace limited to Range. When the cast is
 * released, OnCastStop traces again and checks the caster's claim access to that block. It then
 * lights a firepit, forge, bloomery, pit kiln or clay oven found there. Firepit, forge and oven
 * are lit by copying the block entity's saved state into a TreeAttribute, editing it and loading
 * it back, while bloomery and pit kiln use their own TryIgnite; each lit block sends an effect
 * packet and consumes mana.
 */
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using dravolor.src.system;

using Vintagestory.API.Common.Entities;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.GameContent;
using Vintagestory.API.MathTools;
using dravolor.src.system.enums;

namespace dravolor.src.system.spells.researched.tier2.general
{
    public class Ignite2 : SpellBase
    {


        /// <summary>
        /// Reads mana cost, cast time, Stats and Range from the spell config; Stats is used in
        /// OnCastStop as the heat value for firepits and forge work items.
        /// </summary>
        public Ignite2() : base(ESpellNames.ignite2.ToString())
        {

            Tier = 2; //Tier 

            #region GENERAL
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.general.ToString();

            #endregion

            #region STATS

            ManaCost = DravoLor.configSpell.IGNITE2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.IGNITE2_BASE_CASTTIME;
            Stats = DravoLor.configSpell.IGNITE2_BASE_STATS;
            Range = DravoLor.configSpell.IGNITE2_BASE_RANGE;

            #endregion

            #region PARTICLES AND SFX VFX

            RunParticlesCasting = EParticleSpellEffects.castinglight.ToString();

            #endregion

            #region SOUNDS 

            // The path is built from the school name, so the general school gives
            // castcomplete-general.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");


            #endregion




        }



        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }

        /// <summary>
        /// Runs each tick of the cast only to show where the spell will land; it changes no world
        /// state and always returns false.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;



                // The ray trace runs twice, once to test for null and once to use, so nothing is
                // drawn when no block lies within Range.
                if (RayTraceDestinationSelectedBlockPosition(player, Range) != null)
                {

                    Vec3d pos = RayTraceDestinationSelectedBlockPosition(player, Range).ToVec3d();

                    int color_r_start = 120;
                    int color_g_start = 40;
                    int color_b_start = 0;
                    int color_a_start = 220;

                    // The particle colour starts at RGBA 120, 40, 0, 220; the other numeric
                    // arguments go to the base helper unchanged.
                    TrySpawnParticlesBlockPosSelectionSphere(player, 10, false, pos.AsBlockPos, color_r_start, color_g_start, color_b_start, color_a_start, 125, 95, 15, 35, 0.75f);
                }
            }


            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {

            if (byEntity is EntityPlayer)
            {

                //declaration
                EntityPlayer player = (EntityPlayer)byEntity;
                // Stays true unless one of the block branches below handles the target, and
                // decides whether the wrong-block message is sent after the walk.
                bool errormessage = true;

                //get pos
                BlockPos pos = RayTraceDestinationSelectedBlockPosition(player, Range);

                //no block selected
                if (pos == null)
                {
                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-noblockselected");
                }
                else
                {

                    // WalkBlocks needs the caching accessor, and Begin must be called on it before
                    // the walk.
                    ICachingBlockAccessor ba = player.World.GetCachingBlockAccessor(false, false);

                    //get block positions
                    BlockPos corner1 = pos.AddCopy(0, 0, 0);
                    // Both corners equal the traced position, so WalkBlocks visits exactly that
                    // one block.
                    BlockPos corner2 = pos.AddCopy(0, 0, 0);

                    //process selected blocks


                    ba.Begin();
                    ba.WalkBlocks(corner1, corner2, delegate (Block block, int x, int y, int z)
                    {

                        // Without Use access at the position the block is skipped silently;
                        // errormessage then stays true and the wrong-block message follows.
                        if (!player.World.Claims.TryAccess(player.Player, new BlockPos(x, y, z), EnumBlockAccessFlags.Use))
                        {
                            return;
                        }

                        #region FIREPITS

                        // The effect packet, mana cost and success flag below run for a matching
                        // block even when its block entity is missing or of another type.
                        if (block is BlockFirepit)
                        {
                            BlockEntityFirepit blockEntity = player.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z)) as BlockEntityFirepit;

                            if (blockEntity != null)
                            {
                                TreeAttribute tree = new TreeAttribute();
                                blockEntity.ToTreeAttributes(tree);
                                // The tree is edited only if it has a furnaceTemperature key. The
                                // temperature is raised to Stats but never lowered: a stored 20
                                // becomes Stats, while a value above Stats is kept.
                                if (tree.HasAttribute("furnaceTemperature"))
                                {
                                    if (tree.GetFloat("furnaceTemperature", 1f) <= Stats)
                                    {
                                        tree.SetFloat("furnaceTemperature", Stats);
                                    }
                                    tree.SetBool("canIgniteFuel", true);
                                    tree.SetFloat("fuelBurnTime", 1f);

                                    // The current calendar hour is written into
                                    // extinguishedTotalHours before the edited tree is loaded back
                                    // into the block entity.
                                    tree.SetDouble("extinguishedTotalHours", player.World.Calendar.TotalHours);
                                    blockEntity.FromTreeAttributes(tree, player.World);
                                }

                                // MarkDirty(true) asks for the changed block entity to be saved
                                // and resent to clients.
                                blockEntity.MarkDirty(true);

                            }

                            RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z).Add(0, 0, 0), 4f, Id);
                            ConsumeManaForSpell(player, Id, isspellscrollIn);

                            errormessage = false;

                        }

                        #endregion

                        #region FORGE

                        // Sets burning to 1 in the saved tree, and also heats the work item
                        // directly rather than waiting for the fire to warm it.
                        if (block is BlockForge)
                        {
                            BlockEntityForge blockEntity = player.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z)) as BlockEntityForge;

                            if (blockEntity != null)
                            {
                                TreeAttribute tree = new TreeAttribute();
                                blockEntity.ToTreeAttributes(tree);

                                tree.SetInt("burning", 1);

                                //directly start heating
                                ItemStack stack = blockEntity.WorkItemStack;
                                // Heats only upward: an empty work slot is skipped, and a stack
                                // already at or above Stats keeps its temperature.
                                if (stack != null && stack.Collectible.GetTemperature(player.World, stack) < Stats)
                                {
                                    stack.Collectible.SetTemperature(player.World, stack, Stats, true);
                                }


                                blockEntity.FromTreeAttributes(tree, player.World);

                                blockEntity.MarkDirty(true);
                            }

                            RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z).Add(0, 0, 0), 4f, Id);
                            ConsumeManaForSpell(player, Id, isspellscrollIn);

                            errormessage = false;



                        }

                        #endregion

                        #region BLOOMERY

                        // The bloomery runs its own TryIgnite instead of having its saved fields
                        // edited.
                        if (block is BlockBloomery)
                        {
                            BlockEntityBloomery blockEntity = player.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z)) as BlockEntityBloomery;

                            if (blockEntity != null)
                            {
                                blockEntity.TryIgnite();
                                blockEntity.MarkDirty(true);
                            }


                            RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z).Add(0, 0, 0), 4f, Id);
                            ConsumeManaForSpell(player, Id, isspellscrollIn);

                            errormessage = false;

                        }

                        #endregion

                        #region PITKILN

                        if (block is BlockPitkiln)
                        {
                            if (player.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z)) is BlockEntityPitKiln blockEntity)
                            {
                                // TryIgnite receives null, so no player is passed to the pit
                                // kiln's ignition.
                                blockEntity.TryIgnite(null);
                                blockEntity.MarkDirty(true);
                            }

                            RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z).Add(0, 0, 0), 4f, Id);
                            ConsumeManaForSpell(player, Id, isspellscrollIn);

                            errormessage = false;


                        }

                        #endregion

                        #region CLAYOVEN

                        if (block is BlockClayOven)
                        {
                            BlockEntityOven blockEntity = player.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z)) as BlockEntityOven;

                            if (blockEntity != null)
                            {

                                TreeAttribute tree = new TreeAttribute();
                                blockEntity.ToTreeAttributes(tree);
                                // Writes fuel 0, temperature 500 and burn 0 into the oven's saved
                                // state; unlike the firepit and forge, this branch does not use
                                // Stats.
                                tree.SetFloat("tfuel", 0);
                                tree.SetFloat("temp", 500);
                                tree.SetInt("burn", 0);
                                blockEntity.FromTreeAttributes(tree, player.World);
                                blockEntity.MarkDirty(true);

                            }

                            RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z).Add(0, 0, 0), 4f, Id);
                            ConsumeManaForSpell(player, Id, isspellscrollIn);

                            errormessage = false;


                        }

                        #endregion

                    }
                    );//walk block



                    // Reached when the target is not one of the five block types, or when claim
                    // access was denied.
                    if (errormessage == true)
                    {
                        PlayerMessageSpellFailed(byEntity as EntityPlayer, "-wrongblockselected");

                    }


                    //play sound
                    if (byEntity.World.Side.IsServer())
                    {
                        // On the server the success sound plays at the traced block whenever a
                        // block was found, even if the wrong-block message was sent.
                        byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, pos.X, pos.Y, pos.Z, null, 1f, 16f, 1f);
                    }

                }//block selected




            }


        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }





    }//Class
}//NameSpace
