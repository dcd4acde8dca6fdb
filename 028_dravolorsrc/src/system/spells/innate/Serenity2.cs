/*
 * Defines the second serenity spell, built the same way as Serenity1 but with its own config
 * values. While casting held by a player, it draws particles at the block under the view ray
 * within Range. On release, it spawns a tier 2 cleansing-light projectile at that block, plays
 * sounds and charges mana. Compared with Serenity1, the particle call uses 75 and 2.75 instead of
 * 50 and 1.75, and the projectile sits higher in the block. Non-player casters are ignored by
 * every hook.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.common.entity.projectile;

namespace dravolor.src.system.spells.innate {

    public class Serenity2 : SpellBase
    {
        /// <summary>
        /// Tier stays 0 as in Serenity1; only the config keys differ. Damage is not set here and
        /// comes from SpellBase.
        /// </summary>
        public Serenity2() : base( ESpellNames.serenity2.ToString() ) {

            Tier = 0;
            EssenceType = ESpellEssenceType.world.ToString();
            School = ESpellSchool.serenity.ToString();
            Element = EnumMagicElement.none.ToString();
            ManaCost = DravoLor.configSpell.SERENITY2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SERENITY2_BASE_CASTTIME;
            Range = DravoLor.configSpell.SERENITY2_BASE_RANGE; 
            MoveWhileCasting = true;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castinglight.ToString();
            // Depends on School being assigned first, giving
            // dravolor:sounds/effects/castcomplete-serenity.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }
        
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) {}

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel,bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) {

            if (byEntity is EntityPlayer) {

                EntityPlayer byentityplayer = (EntityPlayer)byEntity;
                
                // Particles are drawn only when a block is hit within Range; the trace is repeated
                // for the position itself.
                if( RayTraceDestinationSelectedBlockPosition(byentityplayer, Range) != null ) {

                    Vec3d spawnposition = RayTraceDestinationSelectedBlockPosition(byentityplayer, Range).ToVec3d();

                    // Same random ranges as Serenity1: red 220–244, green 200–224, blue 130–134,
                    // alpha 220–254.
                    int color_r = 220 + byentityplayer.World.Rand.Next(25);
                    int color_g = 200 + byentityplayer.World.Rand.Next(25);
                    int color_b = 130 + byentityplayer.World.Rand.Next(5);
                    int color_a = 220 + byentityplayer.World.Rand.Next(35);

                    // The 75 and 2.75 replace Serenity1's 50 and 1.75; the other arguments match.
                    TrySpawnParticlesBlockPosSelectionSphere(byentityplayer, 75, false, spawnposition.AsBlockPos, color_r, color_g, color_b, color_a, 1, 1, 1, 35, 2.75f);

                }
            }

            // Always returns false.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false) {

            if (byEntity is EntityPlayer) {

                EntityPlayer byentityplayer = (EntityPlayer)byEntity;
                // The target block is traced afresh on release rather than reused from the last
                // step.
                BlockPos hitposition = RayTraceDestinationSelectedBlockPosition(byentityplayer, Range);
                IPlayer byplayer = byentityplayer.World.PlayerByUid(byentityplayer.PlayerUID);

                byentityplayer.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), byentityplayer, byplayer, false, 8, 1);

                // The completion sound is played on the server side only, at the caster's
                // coordinates.
                if (byentityplayer.World.Side.IsServer()) {
                    byentityplayer.World.PlaySoundAt( SoundAssetLocationSpellCastingSuccessful, (byentityplayer.Pos.X), (byentityplayer.Pos.Y), (byentityplayer.Pos.Z), null, 1f, 16f, 0.5f);
                }

                // With Element none, this looks up
                // dravolor:spellprojectilecleansinglight-tier2-none.
                EntityProperties projectiletype = byentityplayer.World.GetEntityType(new AssetLocation("dravolor:spellprojectilecleansinglight-tier2-" + Element.ToLower()));
                EntityProjectileSpellCleansingLightRM spawningentity = byentityplayer.World.ClassRegistry.CreateEntity(projectiletype) as EntityProjectileSpellCleansingLightRM;

                spawningentity.FiredBy = byentityplayer;
                spawningentity.Damage = Damage;
                spawningentity.ProjectileStack = slot.Itemstack;
                spawningentity.Element = Element;

                Vec3d spawnposition = hitposition.ToVec3d();

                // X and Z are offset by 0.5 to centre the projectile horizontally, and Y by 0.75
                // to put it three quarters of the way up the block. ServerPos then copies Pos.
                spawningentity.Pos.SetPos(spawnposition.AddCopy(0.5f,0.75f,0.5f));
                spawningentity.ServerPos.SetFrom(spawningentity.Pos);

                spawningentity.World = byentityplayer.World;

                // The entity is spawned only after its world, owner, stack and position are all
                // filled in.
                byentityplayer.World.SpawnEntity(spawningentity);
                byentityplayer.StartAnimation("throw");

                // Mana is charged after the projectile exists.
                ConsumeManaForSpell(byentityplayer, Id, isspellscrollIn);
            }
        }

        /// <summary>
        /// Cancelling is always allowed.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) {
            return true;
        }
    }
}
