/*
 * Lights and heats the block a player points at when a cast finishes, and draws flame-coloured
 * particles on it while the cast is held. On stop, the target is found again by ray trace within
 * Range, and that one block is visited through a caching accessor. Generic ignite hooks run first,
 * then one branch per supported block type (fire pit, forge, bloomery, clay oven) edits the block
 * entity, sends the effect packet and spends mana. Any matched branch clears the failure flag;
 * otherwise the player gets a wrong-block message. The cast sound plays on the server at the
 * traced position.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.Server;

namespace dravolor.src.system.spells.researched.tier3.general
{
    public class Ignite3 : SpellBase
    {
        /// <summary>
        /// Cost, cast time, heat value (Stats) and range come from the spell config; the success
        /// sound path is built from the lowercased school name.
        /// </summary>
        public Ignite3() : base(ESpellNames.ignite3.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.general.ToString();
            ManaCost = DravoLor.configSpell.IGNITE3_BASE_MANACOST;
            CastTime = DravoLor.configSpell.IGNITE3_BASE_CASTTIME;
            Stats = DravoLor.configSpell.IGNITE3_BASE_STATS;
            Range = DravoLor.configSpell.IGNITE3_BASE_RANGE;
            RunParticlesCasting = EParticleSpellEffects.castinglight.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        /// <summary>
        /// Nothing happens at cast start; all work is in the step and stop handlers.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)  {  }

        /// <summary>
        /// Runs every tick while casting and only draws particles on the traced block; it has no
        /// other effect and always returns false.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                BlockPos blockposrt = RayTraceDestinationSelectedBlockPosition(player, Range);
                if (blockposrt != null)
                {
                    Vec3d targetvec = blockposrt.ToVec3d();

                    // Lower colour bounds for the particle sphere, named here; the rest of the
                    // colour and size arguments are passed as literals.
                    int minr = 120;
                    int ming = 40;
                    int minb = 0;

                    int maxr = 220;

                    TrySpawnParticlesBlockPosSelectionSphere(player, 10, false, targetvec.AsBlockPos, minr, ming, minb, maxr, 125, 95, 15, 35, 0.75f);
                }
            }

            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                // Starts true and is cleared only by one of the four block-type branches, so a
                // block that matches only the generic IIgnitable hooks still reports a wrong-block
                // failure.
                bool errormessage = true;

                // The target is traced again here rather than reused from OnCastStep, so it
                // reflects where the player looks when the cast ends.
                BlockPos blockposrt = RayTraceDestinationSelectedBlockPosition(player, Range);
                if (blockposrt == null)
                {
                    this.PlayerMessageSpellFailed(byEntity as EntityPlayer, "-noblockselected");
                }
                else
                {
                    ICachingBlockAccessor blockAccessor = player.World.GetCachingBlockAccessor(false, false);

                    // Copies keep the traced position unchanged; because both corners are the same
                    // position, WalkBlocks visits exactly one block.
                    BlockPos pos1 = blockposrt.AddCopy(0, 0, 0);
                    BlockPos pos2 = blockposrt.AddCopy(0, 0, 0);

                    // Begin is called before the walk so the caching accessor is ready for this
                    // pass.
                    blockAccessor.Begin();
                    blockAccessor.WalkBlocks(pos1, pos2, delegate (Block block, int x, int y, int z)
                    {
                        BlockPos cpos = new BlockPos(x, y, z, 0);

                        IIgnitable ignitableblock = blockAccessor.GetBlock(cpos).GetInterface<IIgnitable>(player.World, cpos);
                        if (ignitableblock != null)
                        {
                            // Every ignite hook is called with zero seconds held, and the result
                            // of the hooks is ignored; only the type branches below decide
                            // success.
                            EnumHandling handling = EnumHandling.PreventDefault;
                            ignitableblock.OnTryIgniteBlockOver(player as EntityAgent, cpos, 0f, ref handling);
                            ignitableblock.OnTryIgniteBlock(player as EntityAgent, cpos, 0f);
                            ignitableblock.OnTryIgniteStack(player as EntityAgent, cpos, player.RightHandItemSlot, 0f);

                            BlockEntityForge beforge = blockAccessor.GetBlockEntity(cpos) as BlockEntityForge;
                            // A forge is also lit directly here, in addition to the forge branch
                            // further down.
                            if (beforge != null) beforge.TryIgnite();
                        }

                        if (block is BlockFirepit)
                        {
                            // The fire pit state is changed by round-tripping it through a
                            // TreeAttribute: it is written out, edited, then loaded back with
                            // FromTreeAttributes.
                            BlockEntityFirepit bef = player.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, 0)) as BlockEntityFirepit;
                            if (bef != null)
                            {
                                TreeAttribute data = new TreeAttribute();
                                bef.ToTreeAttributes(data);

                                // Only a fire pit whose saved state contains furnaceTemperature is
                                // changed; the default of 1 is therefore never used.
                                if (data.HasAttribute("furnaceTemperature"))
                                {
                                    // Heat is only ever raised, never lowered: with Stats 500, a
                                    // pit at 300 goes to 500 and a pit at 700 stays at 700.
                                    if (data.GetFloat("furnaceTemperature", 1f) <= this.Stats)
                                    {
                                        data.SetFloat("furnaceTemperature", this.Stats);
                                    }
                                    // Fuel is allowed to catch, given one unit of burn time, and
                                    // the extinguish time is set to the current hour before the
                                    // state is loaded back.
                                    data.SetBool("canIgniteFuel", true);
                                    data.SetFloat("fuelBurnTime", 1);
                                    data.SetDouble("extinguishedTotalHours", player.World.Calendar.TotalHours);
                                    bef.FromTreeAttributes(data, player.World);
                                }

                                // Marks the pit dirty even when no state was changed.
                                bef.MarkDirty(true, null);
                            }

                            RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z, 0).Add(0, 0, 0), 4, this.Id);

                            // Mana is spent once per matched branch; with a single visited block,
                            // at most one type branch can apply.
                            this.ConsumeManaForSpell(player, this.Id, isspellscrollIn);

                            errormessage = false;
                        }

                        if (block is BlockForge)
                        {
                            BlockEntityForge bef = player.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, 0)) as BlockEntityForge;
                            if (bef != null)
                            {
                                TreeAttribute data = new TreeAttribute();
                                bef.ToTreeAttributes(data);
                                // The forge is set to burning through its serialized state, then
                                // every stack inside is heated to Stats.
                                data.SetInt("burning", 1);
                                bef.FromTreeAttributes(data, player.World);

                                foreach (ItemSlot slot in bef.Inventory)
                                {
                                    // Skips empty or incomplete slots so SetTemperature is only
                                    // called on a stack with a collectible.
                                    if (slot == null || slot.Empty || slot.Itemstack == null || slot.Itemstack.Collectible == null) continue;
                                    ItemStack stack = slot.Itemstack;
                                    stack.Collectible.SetTemperature(player.World, stack, this.Stats, true);
                                    slot.MarkDirty();
                                }

                                bef.MarkDirty(true, null);
                            }

                            RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z, 0).Add(0, 0, 0), 4, this.Id);

                            this.ConsumeManaForSpell(player, this.Id, isspellscrollIn);

                            errormessage = false;
                        }

                        if (block is BlockBloomery)
                        {
                            BlockEntityBloomery beb = player.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, 0)) as BlockEntityBloomery;
                            if (beb != null)
                            {
                                // The bloomery needs no state edits; its own TryIgnite starts it.
                                beb.TryIgnite();
                                beb.MarkDirty(true, null);
                            }

                            RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z, 0).Add(0, 0, 0), 4, this.Id);

                            this.ConsumeManaForSpell(player, this.Id, isspellscrollIn);

                            errormessage = false;
                        }

                        if (block is BlockClayOven)
                        {
                            BlockEntityOven beo = player.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z, 0)) as BlockEntityOven;
                            if (beo != null)
                            {
                                TreeAttribute data = new TreeAttribute();
                                beo.ToTreeAttributes(data);
                                // Oven fuel and temperature are both set to 500 and the burn flag
                                // to 1 before TryIgnite runs on the reloaded state.
                                data.SetFloat("tfuel", 500);
                                data.SetFloat("temp", 500);
                                data.SetInt("burn", 1);
                                beo.FromTreeAttributes(data, player.World);
                                
                                beo.TryIgnite();
                                beo.MarkDirty(true, null);
                            }

                            RMHelpers.SendPacketSpellEffectBlockPos(player.World, new BlockPos(x, y, z, 0).Add(0, 0, 0), 4, this.Id);

                            this.ConsumeManaForSpell(player, this.Id, isspellscrollIn);

                            errormessage = false;
                        }
                    }, false);
                    blockAccessor.Dispose();

                    if (errormessage)
                    {
                        this.PlayerMessageSpellFailed(byEntity as EntityPlayer, "-wrongblockselected");
                        return;
                    }

                    // The sound plays on the server at the traced position once a branch matched.
                    if ((byEntity.World.Side).IsServer())
                    {
                        byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, blockposrt.X, blockposrt.Y, blockposrt.Z, null, 1f, 16f, 1f);
                    }
                }
            }
        }

        /// <summary>
        /// Cancelling is always allowed and has no side effects.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
