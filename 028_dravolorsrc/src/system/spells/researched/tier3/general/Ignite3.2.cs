/*
 * Ignite3 is a tier-3 light spell that lights heating blocks at the block the player is aiming at,
 * within the spell's range. While the cast is held, OnCastStep draws particles at the aimed block.
 * On release, OnCastStop ray traces the same way and walks that one position with a caching block
 * accessor. If the block is a firepit, forge, bloomery, pit kiln or clay oven, it changes the
 * block's stored state or calls its ignite method, sends an effect packet and charges mana. The
 * shared errormessage flag then decides between a failure message and the success sound.
 */
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.helpers;
using dravolor.src.system.interfaces;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using Vintagestory.Server;

namespace dravolor.src.system.spells.researched.tier3.general
{
    /// <summary>
    /// Ignite3 is built entirely from config values in its constructor, and each cast hook has the
    /// same parameter set as its SpellBase override.
    /// </summary>
    public class Ignite3 : SpellBase
    {
        /// <summary>
        /// Calls the base constructor with the enum name, then fills the spell's fixed identity and
        /// its config-driven numbers.
        /// </summary>
        public Ignite3() : base(ESpellNames.ignite3.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.general.ToString();

            // Stats is also used later as a temperature floor, for the firepit's
            // furnaceTemperature and for the forge's work item.
            ManaCost = DravoLor.configSpell.IGNITE3_BASE_MANACOST;
            CastTime = DravoLor.configSpell.IGNITE3_BASE_CASTTIME;
            Stats = DravoLor.configSpell.IGNITE3_BASE_STATS;
            Range = DravoLor.configSpell.IGNITE3_BASE_RANGE;

            // Config Setting Preperations
            RunParticlesCasting = EParticleSpellEffects.castinglight.ToString();

            // Config Setting To Send To Client
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");

        }
        /// <summary>
        /// Does nothing; all work happens in OnCastStep and OnCastStop.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }
        /// <summary>
        /// Runs for each tick of the cast, and only draws a visual preview; it changes no world
        /// state.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            /// * Additional Effects *
            /// This method does activate with each tick so often/much as you want based on the arguments/parameter if you are looking for detecting any / certain tick amounts or seconds used. This method is also useful if you want to spawn particles or sounds. Use it just like the OnHeldActionStart method. If you set below a spell based on how many seconds / ticks the spell has been casted. Therefore you could for example only let something activate up until 3 secondsused. After that it would not activate and is now just checking for secondsused. Meaning that the secondsused in this example variable will contine to go up as you casted beyond 3 secondsused.
            ///
            if(byEntity is EntityPlayer)
            {
                // Only players can aim, so other casters get no particles.
                EntityPlayer player = (EntityPlayer)byEntity;

                // The ray trace runs twice per tick, once as the null check and once for the
                // position used below.
                if (RayTraceDestinationSelectedBlockPosition(player, Range) != null)
                {
                    Vec3d destinationblockpos = RayTraceDestinationSelectedBlockPosition(player, Range).ToVec3d();

                    // custom color
                    int color1_R = 120;
                    // Red 120, green 40 and blue 0, with alpha 220, tint the particle sphere drawn
                    // below.
                    int color1_G = 40;
                    int color1_B = 0;
                    int color1_A = 220;

                    // Spawns the preview sphere at the aimed block; the other numeric arguments
                    // are passed straight through to the SpellBase helper.
                    TrySpawnParticlesBlockPosSelectionSphere(player, 10, false, destinationblockpos.AsBlockPos, color1_R, color1_G, color1_B, color1_A, 125, 95, 15, 35, 0.75f);
                }
            }

            // Returns false on every tick, whatever secondsUsed is.
            return false;
        }
        /// <summary>
        /// Applies the spell once on release; non-player casters are ignored entirely.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;
                // Stays true unless at least one of the handled block types is found at the aimed
                // position.
                bool errormessage = true;

                // Uses the range-limited ray trace, not the player's current BlockSelection, so
                // the target matches the particles drawn in OnCastStep.
                BlockPos pos = RayTraceDestinationSelectedBlockPosition(player, Range); // Aiming Based
                if (pos == null)
                {
                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-noblockselected");
                    return;
                }

                // The accessor must get Begin before WalkBlocks and Dispose after it, in that
                // order.
                ICachingBlockAccessor caverfar = player.World.GetCachingBlockAccessor(false, false);
                // start and end are copies of the same position, so the walk covers only the aimed
                // block.
                var start = pos.AddCopy(0, 0, 0);
                var end = pos.AddCopy(0, 0, 0);
                caverfar.Begin();
                caverfar.WalkBlocks(start, end, (block, x, y, z) =>
                {
                    if (block is BlockFirepit)
                    {
                        // The block entity is read through the world's normal BlockAccessor, not
                        // through the caching accessor.
                        var firepit = player.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z)) as BlockEntityFirepit;
                        if (firepit != null)
                        {

                            // Edits follow one pattern: serialize the entity to a tree, change
                            // keys, load the tree back, then MarkDirty so the change is saved and
                            // synced.
                            TreeAttribute blockDataTree = new TreeAttribute();
                            firepit.ToTreeAttributes(blockDataTree);


                            if (blockDataTree.HasAttribute("furnaceTemperature"))
                            {
                                // Example with Stats = 300: a firepit at 20 is raised to 300,
                                // while one at 450 keeps 450 because only lower or equal values
                                // are replaced.
                                var temperature = blockDataTree.GetFloat("furnaceTemperature", 1);
                                if (temperature <= Stats) { blockDataTree.SetFloat("furnaceTemperature", Stats); }
                                // Lets fuel catch, gives one unit of burn time and stamps the
                                // current calendar hours as extinguishedTotalHours.
                                blockDataTree.SetBool("canIgniteFuel", true);
                                blockDataTree.SetFloat("fuelBurnTime", 1);
                                blockDataTree.SetDouble("extinguishedTotalHours", player.World.Calendar.TotalHours);
                            }




                            firepit.FromTreeAttributes(blockDataTree, player.World);
                            firepit.MarkDirty();
                        }

                        // The effect packet, mana charge and errormessage reset run whenever the
                        // block type matches, even if the block entity lookup returned null.
                        RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z).Add(0, 0, 0), 4, Id); //(default 2 for preservation)


                        ConsumeManaForSpell(player, Id, isspellscrollIn);
                        errormessage = false;
                    }

                    // These checks are separate ifs, not else-ifs, so each block type is tested in
                    // turn against the same block.
                    if (block is BlockForge)
                    {
                        var Forge = player.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z)) as BlockEntityForge;
                        if (Forge != null)
                        {
                            TreeAttribute blockDataTree = new TreeAttribute();
                            Forge.ToTreeAttributes(blockDataTree);

                            // The forge is marked as burning through its serialized state rather
                            // than through a method call.
                            blockDataTree.SetInt("burning", 1);

                            ItemStack workitemstack = Forge.WorkItemStack;
                            if (workitemstack != null)
                            {
                                // Heats the item on the forge only if it is strictly below Stats;
                                // an item already at or above Stats is left as is.
                                float temperature1 = workitemstack.Collectible.GetTemperature(player.World, workitemstack);
                                if (temperature1 < Stats) { workitemstack.Collectible.SetTemperature(player.World, workitemstack, Stats, true); }
                            }

                            Forge.FromTreeAttributes(blockDataTree, player.World);
                            Forge.MarkDirty();
                        }

                        RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z).Add(0, 0, 0), 4, Id); //(default 2 for preservation)

                        ConsumeManaForSpell(player, Id, isspellscrollIn);
                        errormessage = false;
                    }

                    if (block is BlockBloomery)
                    {
                        var bloomery = player.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z)) as BlockEntityBloomery;
                        if (bloomery != null)
                        {
                            // The bloomery and the pit kiln use their own TryIgnite methods
                            // instead of tree edits.
                            bloomery.TryIgnite();
                            bloomery.MarkDirty();
                        }

                        RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z).Add(0, 0, 0), 4, Id); //(default 2 for preservation)


                        ConsumeManaForSpell(player, Id, isspellscrollIn);
                        errormessage = false;
                    }

                    if (block is BlockPitkiln)
                    {
                        var pitkiln = player.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z)) as BlockEntityPitKiln;
                        if (pitkiln != null)
                        {
                            pitkiln.TryIgnite(null);
                            pitkiln.MarkDirty();
                        }

                        RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z).Add(0, 0, 0), 4, Id); //(default 2 for preservation)


                        ConsumeManaForSpell(player, Id, isspellscrollIn);
                        errormessage = false;
                    }

                    if (block is BlockClayOven)
                    {
                        var oven = player.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z)) as BlockEntityOven;
                        if (oven != null)
                        {
                            TreeAttribute blockDataTree = new TreeAttribute();
                            oven.ToTreeAttributes(blockDataTree);


                            // The oven is set to no fuel timer, a temperature of 500 and burn 0
                            // before it is loaded back.
                            blockDataTree.SetFloat("tfuel", 0f);
                            blockDataTree.SetFloat("temp", 500f); // Start ignition process
                            blockDataTree.SetInt("burn", 0); // Always 0 for this setting afaik

                            oven.FromTreeAttributes(blockDataTree, player.World);
                            oven.MarkDirty();
                        }

                        RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z).Add(0, 0, 0), 4, Id); //(default 2 for preservation)


                        ConsumeManaForSpell(player, Id, isspellscrollIn);
                        errormessage = false;
                    }

                     // Ends the callback for this block only; the walk itself continues to its
                     // end.
                     return;
                }, false);
                // Releases the caching accessor before any message or sound is sent.
                caverfar.Dispose();


                // player Destination Error
                if (errormessage)
                {
                    // Returns right after the message, so no sound plays when nothing was lit.
                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-wrongblockselected");
                    return;
                }

                // Play Sound
                if (byEntity.World.Side.IsServer())
                {
                    // Plays only on the server side, at the ray-traced position, not at the
                    // player.
                    byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, pos.X, pos.Y, pos.Z, // Raytracing Destination Block Selection
                        null, 1f, 16f, 1f);
                }
                return;
            }
        }


        /// <summary>
        /// Always returns true, whatever the cancel reason.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }

    }
}
