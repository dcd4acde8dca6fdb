/*
 * Implements the larger innate transmutation-school spell, reading its base cost, cast time, range
 * and damage from the TRANSMUTATION3 configuration values. OnCastStep previews the target on every
 * step by ray-tracing for an entity first and a block second and drawing particles there; it never
 * costs mana. OnCastStop plays a bounce sound and charges mana. It then injures a living entity in
 * range or, when no entity is found, sends a transmutation pulse over the 5x5x5 cube centred on
 * the targeted block. Apart from the cube size, the pulse argument 32 and the bigger block-preview
 * particles, the flow matches Transmutation2.
 */
using dravolor.src.config.profile.language;
using dravolor.src.particles;
using dravolor.src.system.configuration;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.helpers;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells
{
    public class Transmutation3 : SpellBase
    {
        /// <summary>
        /// The name passed to the base is the string form of ESpellNames.transmutation3.
        /// </summary>
        public Transmutation3() : base(ESpellNames.transmutation3.ToString())
        {
            this.Tier = 0;
            this.EssenceType = ESpellEssenceType.world.ToString();
            this.Acquired = ESpellAcquired.innate.ToString();
            this.School = ESpellSchool.transmutation.ToString();
            this.ManaCost = DravoLor.configSpell.TRANSMUTATION3_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.TRANSMUTATION3_BASE_CASTTIME;
            this.Range = DravoLor.configSpell.TRANSMUTATION3_BASE_RANGE;
            this.Damage = DravoLor.configSpell.TRANSMUTATION3_BASE_DAMAGE;
            this.MoveWhileCasting = true;
            this.CanUseAttributeModifiers = false;//Because it's a very weak spell.
            this.ResearchableBySpellforge = false;
            this.RunParticlesCasting = EParticleSpellEffects.castingtransmutation3.ToString();
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + this.Id.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {

        }//OnCastStart

        /// <summary>
        /// Called repeatedly during the cast purely for visual feedback. Nothing is charged or
        /// damaged here, and every path ends by returning false.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {

            if(byEntity is EntityPlayer)
            {
                EntityPlayer playerEntity = (EntityPlayer)byEntity;

                // The block trace is only tried when this entity trace comes back empty, so a
                // creature in range always takes the preview. A second call reads the entity's
                // position.
                if (RayTraceDestinationSelectedEntityAgent(playerEntity, this.Range) != null)
                {
                    Vec3d posEntity = RayTraceDestinationSelectedEntityAgent(playerEntity, this.Range).Pos.XYZ;

                    int r = 80;
                    int g = 0;
                    int b = 0;
                    int a = 220;

                    // The entity preview is identical to Transmutation2's: fixed dark red (80, 0,
                    // 0), alpha 220.
                    TrySpawnParticlesEntitySelectionSphere(playerEntity, 10, false, 250f, posEntity, r, g, b, a, 120, 1, 20, 35, 0.75f);

                }
                else
                {
                    if (RayTraceDestinationSelectedBlockPosition(playerEntity, this.Range) != null)
                    {
                        // Each step draws fresh random values. Random.Next(n) returns 0 to n-1,
                        // giving red 20–144, green 180–259, blue 210–249 and alpha 220–254.
                        Vec3d posBlock = RayTraceDestinationSelectedBlockPosition(playerEntity, this.Range).ToVec3d();

                        //Generate a soft light range approved by the Clerics
                        int r = 20 + playerEntity.World.Rand.Next(125);
                        int g = 180 + playerEntity.World.Rand.Next(80);
                        int b = 210 + playerEntity.World.Rand.Next(40);
                        int a = 220 + playerEntity.World.Rand.Next(35);

                        // The block preview passes 125 and 2.75, against 50 and 1.75 in
                        // Transmutation2.
                        TrySpawnParticlesBlockPosSelectionSphere(playerEntity, 125, false, posBlock.AsBlockPos, r, g, b, a, 1, 1, 1, 35, 2.75f);

                    }
                }

            }//byEntity is EntityPlayer

            return false;
        }//OnCastStep

        /// <summary>
        /// Order matters here: the block target and bounce sound come first, mana is taken next,
        /// and the entity trace then picks either the damage branch or the pulse branch.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false, float durationleftafterlogoutIn = 0f)
        {

            if (byEntity is EntityPlayer)
            {
                EntityPlayer playerEntity = (EntityPlayer)byEntity;

                BlockPos targeted_bp = RayTraceDestinationSelectedBlockPosition(playerEntity, this.Range);
                IPlayer player = playerEntity.World.PlayerByUid(playerEntity.PlayerUID);
                // The bounce sound plays for the caster with range 8 regardless of what the cast
                // hits.
                playerEntity.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), playerEntity, player, false, 8f);

                // Offsets of -2 to +2 on each axis span a 5x5x5 cube, 125 block positions, centred
                // on the targeted block.
                Vec3i pmin = new Vec3i(-2, -2, -2);
                Vec3i pmax = new Vec3i(2, 2, 2);

                Block tb = playerEntity.Api.World.BlockAccessor.GetBlock(targeted_bp);

                // Mana is spent before any target check, so both the entity branch and the pulse
                // branch are paid for. The scroll flag is forwarded unchanged.
                ConsumeManaForSpell(playerEntity, Id, isspellscrollIn);

                Entity targeted_entity = RayTraceDestinationSelectedEntityAgent(playerEntity, this.Range);

                // When an entity is in range the targeted block is ignored, and no pulse runs.
                if(targeted_entity != null)
                {
                    if (targeted_entity.Alive)
                    {
                        // The configured base damage is dealt as injury only to a living target.
                        // Sound and particles follow even if the target is already dead.
                        targeted_entity.ReceiveDamage(new DamageSource() { Source = EnumDamageSource.Entity, Type = EnumDamageType.Injury }, Damage);
                    }//entity is alive

                    // The success sound is limited to the server side and plays at the caster's
                    // position, audible within 16.
                    if (playerEntity.World.Side == EnumAppSide.Server)
                    {
                        playerEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, playerEntity.Pos.X, playerEntity.Pos.Y, playerEntity.Pos.Z, null, 1f, 16f, 1f);
                    }

                    // A fresh entity trace supplies the position for the completion burst, drawn
                    // in dark grey (20, 20, 20) at alpha 220.
                    if (RayTraceDestinationSelectedEntityAgent(playerEntity, this.Range) != null)
                    {
                        Vec3d posEntity = RayTraceDestinationSelectedEntityAgent(playerEntity, this.Range).Pos.XYZ;

                        int r = 20;
                        int g = 20;
                        int b = 20;
                        int a = 220;

                        TrySpawnParticlesEntityCompletionSphere(playerEntity, 50, true, posEntity, r, g, b, a, 200, 5, 5, 35, 0.3f);

                    }//entity exists

                }
                else
                {
                    
                    // Reached only when no entity is found. The pulse gets the ±2 cube offsets and
                    // 32, where Transmutation2 passes the ±1 offsets and 8.
                    TriggerTransmutationPulse(playerEntity.World, targeted_bp, playerEntity, pmin, pmax, Id, 32);

                }//else, block targeted is not entity, assume block to scale down in transmutationpulse.
                
            }//byEntity is EntityPlayer

        }//OnCastStop

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn = false, bool inprismofmagnificationIn = false, bool inprismofduplicationIn = false)
        {
            return true;
        }//OnCastCancel


    }//Transmutation3

}//namespace
