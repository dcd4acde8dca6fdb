/*
 * Repairs a damaged clutter object that the caster is looking at. OnCastStep only previews the
 * target with particles. OnCastStop checks the caster's BuildOrBreak claim access and asks GetRule
 * how the world's clutterObtainable setting treats clutter. Only under the Reparable rule does it
 * raise the block's repairState through its BEBehaviorShapeFromAttributes, then send an effect
 * packet and take mana.
 */
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using dravolor.src.system;

using Vintagestory.API.Common.Entities;
using Vintagestory.API.Common;
using Vintagestory.API.Client;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.API.MathTools;
using dravolor.src.system.enums;

namespace dravolor.src.system.spells.researched.tier2.general
{
    public class MendObject1 : SpellBase
    {


        public MendObject1() : base(ESpellNames.mendobject1.ToString())
        {

            Tier = 2; //Tier 

            #region GENERAL
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.general.ToString();

            #endregion

            #region STATS

            ManaCost = DravoLor.configSpell.MENDOBJECT1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.MENDOBJECT1_BASE_CASTTIME;
            Range = DravoLor.configSpell.MENDOBJECT1_BASE_RANGE;

            #endregion

            #region PARTICLES AND SFX VFX

            RunParticlesCasting = EParticleSpellEffects.castingneutral.ToString();

            #endregion

            #region SOUNDS 

            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");


            #endregion




        }



        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;



                // The preview uses the ray trace limited to Range, while OnCastStop uses the
                // player's own BlockSelection, so the two targets are found in different ways.
                if (RayTraceDestinationSelectedBlockPosition(player, Range) != null)
                {

                    Vec3d pos = RayTraceDestinationSelectedBlockPosition(player, Range).ToVec3d();

                    int color_r_start = 150;
                    int color_g_start = 50;
                    int color_b_start = 50;
                    int color_a_start = 220;

                    // The colour starts at RGBA 150, 50, 50, 220; the remaining numbers go to the
                    // base helper unchanged.
                    TrySpawnParticlesBlockPosSelectionSphere(player, 10, false, pos.AsBlockPos, color_r_start, color_g_start, color_b_start, color_a_start, 100, 200, 100, 35, 0.75f);
                }
            }


            // Returning false here means the step makes no changes to the world.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer)
            {

                //declaration
                EntityPlayer player = (EntityPlayer)byEntity;
                // Cleared only after a repair succeeds; otherwise the wrong-block message is sent.
                bool errormessage = true;





                if (player.BlockSelection == null)
                {
                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-noblockselected");

                }
                else
                {

                    IPlayer byPlayer = (byEntity as EntityPlayer)?.Player;
                    if (player.World.Claims.TryAccess(byPlayer, player.BlockSelection.Position, EnumBlockAccessFlags.BuildOrBreak))
                    {
                        // Fixed at 1, so the check below always passes and every cast adds one
                        // full repair step.
                        float RepairState = 1f;


                        if (RepairState > 0)
                        {
                            EnumClutterDropRule ruleused = GetRule(player.World);

                            // Under the AlwaysObtain or NeverObtain rule nothing is repaired, and
                            // the wrong-block message follows.
                            if (ruleused == EnumClutterDropRule.Reparable)
                            {

                                BEBehaviorShapeFromAttributes beh = player.BlockSelection.Block.GetBEBehavior<BEBehaviorShapeFromAttributes>(player.BlockSelection.Position);

                                // A block without the behaviour, or with reparability of 1 or
                                // less, is skipped, which also keeps the divisor below from being
                                // zero.
                                if (beh != null && beh.reparability > 1)
                                {
                                    // Each cast adds 5 / (reparability - 1): with reparability 6
                                    // that is 1.0 per cast, with 11 it is 0.5.
                                    beh.repairState += RepairState * 5.0f / (beh.reparability - 1);
                                    // MarkDirty(true) asks for the new repairState to be saved and
                                    // sent to clients.
                                    beh.Blockentity.MarkDirty(true);

                                    RMHelpers.SendPacketSpellEffectBlockPos(player.World, player.BlockSelection.Position.Add(0, 0, 0), 4f, Id);
                                    ConsumeManaForSpell(player, Id, isspellscrollIn);
                                    errormessage = false;

                                }

                            }

                        }

                    }

                    if (errormessage)
                    {
                        PlayerMessageSpellFailed(byEntity as EntityPlayer, "-wrongblockselected");

                    }


                    //play sound
                    if (byEntity.World.Side.IsServer())
                    {
                        // The sound plays on the server whenever a block is selected, whether or
                        // not the repair happened.
                        byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.BlockSelection.Position.X, player.BlockSelection.Position.Y, player.BlockSelection.Position.Z, null, 1f, 16f, 1f);
                    }

                }
            }



        }


        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }

        /// <summary>
        /// Reads clutterObtainable in lower case, with ifrepaired as the default. A value of yes
        /// maps to AlwaysObtain and no maps to NeverObtain; any other text, the default included,
        /// counts as Reparable.
        /// </summary>
        protected EnumClutterDropRule GetRule(IWorldAccessor world)
        {
            string ruleStr = world.Config.GetString("clutterObtainable", "ifrepaired").ToLowerInvariant();
            if (ruleStr == "yes")
            {
                return EnumClutterDropRule.AlwaysObtain;
            }
            else if (ruleStr == "no")
            {
                return EnumClutterDropRule.NeverObtain;
            }
            return EnumClutterDropRule.Reparable;
        }

    }//Class
}//NameSpace
