/*
 * Turns a held spell cast into an ignition effect on one looked-at block. While the cast is held,
 * OnCastStep ray traces to the target and shows orange particles through the base helper. When the
 * cast ends, OnCastStop traces again and walks just that block. It lights firepits, forges,
 * bloomeries, pit kilns and clay ovens, by editing their tree attributes or calling their own
 * ignite methods. Unlike a failed target, a matched block sends an effect packet and charges mana
 * inside the walk, so a wrong block costs nothing but still plays the server-side sound.
 */
using dravolor.src.system.enums;
using dravolor.src.system.enums.ability;
using dravolor.src.system.enums.attribute;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier1.general
{
    public class Ignite1 : SpellBase
    {
        /// <summary>
        /// Cost, cast time, strength and range come from the spell config. Stats is the temperature
        /// applied to firepits and forge work items, and Range limits both ray traces.
        /// </summary>
        public Ignite1() : base(ESpellNames.ignite1.ToString())
        {
            Tier = 1;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.general.ToString();
            ManaCost = DravoLor.configSpell.IGNITE1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.IGNITE1_BASE_CASTTIME;
            Stats = DravoLor.configSpell.IGNITE1_BASE_STATS;
            Range = DravoLor.configSpell.IGNITE1_BASE_RANGE;

            RunParticlesCasting = EParticleSpellEffects.castinglight.ToString();

            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Only players get visuals; any other caster falls through to the false return.
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (byEntity as EntityPlayer);

                // The target is traced twice, once for the null check and once to use. With
                // nothing in range, no particles spawn that step.
                if (RayTraceDestinationSelectedBlockPosition(player, Range) != null)
                {
                    Vec3d pos = RayTraceDestinationSelectedBlockPosition(player, Range).ToVec3d();

                    int r = 120;
                    int g = 40;
                    int b = 0;
                    int a = 220;
                    // A fixed orange colour and alpha go to the base-class sphere particle helper
                    // along with its other tuning values, and finished is false.
                    TrySpawnParticlesBlockPosSelectionSphere(player, 10, false, pos.AsBlockPos, r, g, b, a, 125, 95, 15, 35, 0.75f);
                }
            }

            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (byEntity as EntityPlayer);

                // The delegate captures this local, and any matched block type clears it.
                bool errormessage = true;

                BlockPos blockpos = RayTraceDestinationSelectedBlockPosition(player, Range);

                // No target means a failure message and no walk, sound or mana use.
                if (blockpos == null)
                {
                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-noblockselected");
                }
                else
                {
                    ICachingBlockAccessor blockaccessor = player.World.GetCachingBlockAccessor(false, false);

                    // Both corners are copies of the same position, so WalkBlocks visits exactly
                    // one block, the target.
                    BlockPos npos = blockpos.AddCopy(0, 0, 0);
                    BlockPos npos2 = blockpos.AddCopy(0, 0, 0);

                    // Begin is called before WalkBlocks so the caching accessor starts from a
                    // fresh chunk cache.
                    blockaccessor.Begin();
                    blockaccessor.WalkBlocks(npos, npos2, delegate (Block block, int x, int y, int z)
                    {

                        // The firepit state is serialized into a tree, edited, and loaded back
                        // with FromTreeAttributes. Edits to the tree alone would not reach the
                        // entity.
                        if (block is BlockFirepit)
                        {
                            BlockEntityFirepit blockEntity = player.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, 0)) as BlockEntityFirepit;
                            if (blockEntity != null)
                            {
                                TreeAttribute treeAttribute = new TreeAttribute();
                                blockEntity.ToTreeAttributes(treeAttribute);

                                if (treeAttribute.HasAttribute("furnaceTemperature"))
                                {
                                    // The temperature is only raised, never lowered. With Stats
                                    // 200, a pit at 20 becomes 200, while one at 500 keeps 500.
                                    if (treeAttribute.GetFloat("furnaceTemperature", 1) <= Stats)
                                    {
                                        treeAttribute.SetFloat("furnaceTemperature", Stats);
                                    }

                                    // Allowing fuel ignition and setting a burn time of 1 is what
                                    // makes the loaded firepit start burning.
                                    treeAttribute.SetBool("canIgniteFuel", true);
                                    treeAttribute.SetFloat("fuelBurnTime", 1);
                                    // The extinguished time is stamped with the current calendar
                                    // hour.
                                    treeAttribute.SetDouble("extinguishedTotalHours", player.World.Calendar.TotalHours);

                                    blockEntity.FromTreeAttributes(treeAttribute, player.World);
                                }

                                blockEntity.MarkDirty(true);
                            }


                            // Each matched type ends the same way: an effect packet of strength 4,
                            // a mana charge and a cleared error. Mana is therefore only spent when
                            // a supported block is hit.
                            RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z, 0).Add(0, 0, 0), 4f, this.Id);

                            //Consume Spells Mana Cost
                            ConsumeManaForSpell(player, Id, isspellscrollIn);

                            errormessage = false;
                        }


                        // The forge is marked burning through its tree, and its work item is
                        // heated directly.
                        if (block is BlockForge)
                        {
                            BlockEntityForge blockEntity = player.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, 0)) as BlockEntityForge;
                            if (blockEntity != null)
                            {
                                TreeAttribute treeAttribute = new TreeAttribute();
                                blockEntity.ToTreeAttributes(treeAttribute);

                                treeAttribute.SetInt("burning", 1);

                                ItemStack workitemstack = blockEntity.WorkItemStack;

                                if (workitemstack != null)
                                {
                                    // The item is only heated upward. With Stats 200, an ingot at
                                    // 50 goes to 200, and one at 900 is left alone.
                                    if (workitemstack.Collectible.GetTemperature(player.World, workitemstack) < Stats)
                                    {
                                        // The last argument is the delay-cooldown flag, so the set
                                        // temperature is not immediately lost to cooling.
                                        workitemstack.Collectible.SetTemperature(player.World, workitemstack, Stats, true);
                                    }
                                }


                                blockEntity.FromTreeAttributes(treeAttribute, player.World);
                                blockEntity.MarkDirty(true);
                            }


                            RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z, 0).Add(0, 0, 0), 4f, this.Id);

                            //Consume Spells Mana Cost
                            ConsumeManaForSpell(player, Id, isspellscrollIn);

                            errormessage = false;
                        }


                        // Bloomeries and pit kilns use their own TryIgnite. Whether they actually
                        // light is decided by that method, but mana is charged either way.
                        if (block is BlockBloomery)
                        {
                            BlockEntityBloomery blockEntity = player.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, 0)) as BlockEntityBloomery;
                            if (blockEntity != null)
                            {
                                blockEntity.TryIgnite();

                                blockEntity.MarkDirty(true);
                            }


                            RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z, 0).Add(0, 0, 0), 4f, this.Id);

                            //Consume Spells Mana Cost
                            ConsumeManaForSpell(player, Id, isspellscrollIn);

                            errormessage = false;
                        }


                        // The pit kiln's ignite method is passed null, so no igniting player is
                        // recorded.
                        if (block is BlockPitkiln)
                        {
                            BlockEntityPitKiln blockEntity = player.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, 0)) as BlockEntityPitKiln;
                            if (blockEntity != null)
                            {
                                blockEntity.TryIgnite(null);

                                blockEntity.MarkDirty(true);
                            }


                            RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z, 0).Add(0, 0, 0), 4f, this.Id);

                            //Consume Spells Mana Cost
                            ConsumeManaForSpell(player, Id, isspellscrollIn);

                            errormessage = false;
                        }


                        // The clay oven gets its fuel and burn values set to 0 and its temperature
                        // set to 350 through the tree, rather than being lit as a fire.
                        if (block is BlockClayOven)
                        {
                            BlockEntityOven blockEntity = player.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, 0)) as BlockEntityOven;
                            if (blockEntity != null)
                            {
                                TreeAttribute treeAttribute = new TreeAttribute();
                                blockEntity.ToTreeAttributes(treeAttribute);

                                treeAttribute.SetFloat("tfuel", 0);
                                treeAttribute.SetFloat("temp", 350);
                                treeAttribute.SetInt("burn", 0);

                                blockEntity.FromTreeAttributes(treeAttribute, player.World);
                                blockEntity.MarkDirty(true);
                            }


                            RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z, 0).Add(0, 0, 0), 4f, this.Id);

                            //Consume Spells Mana Cost
                            ConsumeManaForSpell(player, Id, isspellscrollIn);

                            errormessage = false;
                        }
                    }, false);

                    // Reached when the target exists but is none of the five supported types. No
                    // mana was charged in that case.
                    if (errormessage)
                    {
                        PlayerMessageSpellFailed(byEntity as EntityPlayer, "-wrongblockselected");
                    }

                    // The sound plays on the server whenever a target block exists, even for an
                    // unsupported block.
                    if (byEntity.World.Side.IsServer())
                    {
                        byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, (double)blockpos.X, (double)blockpos.Y, (double)blockpos.Z, null, 1f, 16f, 1f);
                    }
                }
            }
        }

        /// <summary>
        /// Accepts every cancel reason and does no cleanup, since no cast state is kept between
        /// calls.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
