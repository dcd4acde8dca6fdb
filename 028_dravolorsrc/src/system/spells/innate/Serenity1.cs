/*
 * Defines the first serenity spell. While the cast is held, it sprays warm-tinted particles at the
 * block the caster's view ray hits within Range. On release, it spawns a tier 1 cleansing-light
 * projectile entity at that block, plays sounds and charges mana. Only EntityPlayer casters do
 * anything; other agents pass through every hook with no effect. Range, mana cost and cast time
 * are read from DravoLor.configSpell, while school, element and particle effect are fixed enum
 * strings.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.common.entity.projectile;

namespace dravolor.src.system.spells.innate {
    public class Serenity1 : SpellBase
    {
        /// <summary>
        /// Every stat is assigned here except Damage, so the projectile later receives whatever
        /// Damage SpellBase holds.
        /// </summary>
        public Serenity1() : base( ESpellNames.serenity1.ToString() ) {

            Tier = 0;
            EssenceType = ESpellEssenceType.world.ToString();
            School = ESpellSchool.serenity.ToString();
            Element = EnumMagicElement.none.ToString();
            ManaCost = DravoLor.configSpell.SERENITY1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.SERENITY1_BASE_CASTTIME;
            Range = DravoLor.configSpell.SERENITY1_BASE_RANGE; 
            MoveWhileCasting = true;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castinglight.ToString();
            // School must already be set above: with School "serenity" the path becomes
            // dravolor:sounds/effects/castcomplete-serenity.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }
        
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) {}

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel,bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) {

            if (byEntity is EntityPlayer) {

                EntityPlayer byentityplayer = (EntityPlayer)byEntity;
                
                // The ray trace runs once for the null check and again for the position, so
                // particles appear only while a block lies within Range.
                if( RayTraceDestinationSelectedBlockPosition(byentityplayer, Range) != null ) {

                    Vec3d spawnposition = RayTraceDestinationSelectedBlockPosition(byentityplayer, Range).ToVec3d();

                    // Next(n) yields 0 to n-1, so red spans 220–244, green 200–224, blue 130–134
                    // and alpha 220–254, with a fresh tint on each step.
                    int color_r = 220 + byentityplayer.World.Rand.Next(25);
                    int color_g = 200 + byentityplayer.World.Rand.Next(25);
                    int color_b = 130 + byentityplayer.World.Rand.Next(5);
                    int color_a = 220 + byentityplayer.World.Rand.Next(35);

                    TrySpawnParticlesBlockPosSelectionSphere(byentityplayer, 50, false, spawnposition.AsBlockPos, color_r, color_g, color_b, color_a, 1, 1, 1, 35, 1.75f);

                }
            }

            // Always returns false, whether or not particles were drawn.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false) {

            if (byEntity is EntityPlayer) {

                EntityPlayer byentityplayer = (EntityPlayer)byEntity;
                // Traced again at release time, so the projectile goes where the caster is looking
                // now, not where the particles were drawn.
                BlockPos hitposition = RayTraceDestinationSelectedBlockPosition(byentityplayer, Range);
                IPlayer byplayer = byentityplayer.World.PlayerByUid(byentityplayer.PlayerUID);

                byentityplayer.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), byentityplayer, byplayer, false, 8, 1);

                // The completion sound is played only on the server, at the caster's position.
                if (byentityplayer.World.Side.IsServer()) {
                    byentityplayer.World.PlaySoundAt( SoundAssetLocationSpellCastingSuccessful, (byentityplayer.Pos.X), (byentityplayer.Pos.Y), (byentityplayer.Pos.Z), null, 1f, 16f, 0.5f);
                }

                // Element is none from the constructor, so this resolves to the entity code
                // dravolor:spellprojectilecleansinglight-tier1-none.
                EntityProperties projectiletype = byentityplayer.World.GetEntityType(new AssetLocation("dravolor:spellprojectilecleansinglight-tier1-" + Element.ToLower()));
                EntityProjectileSpellCleansingLightRM spawningentity = byentityplayer.World.ClassRegistry.CreateEntity(projectiletype) as EntityProjectileSpellCleansingLightRM;

                spawningentity.FiredBy = byentityplayer;
                spawningentity.Damage = Damage;
                spawningentity.ProjectileStack = slot.Itemstack;
                spawningentity.Element = Element;

                Vec3d spawnposition = hitposition.ToVec3d();

                // A block position is the block's minimum corner; adding 0.5 on each axis centres
                // the projectile in the block, and ServerPos is copied from Pos so both start at
                // the same spot.
                spawningentity.Pos.SetPos(spawnposition.AddCopy(0.5f,0.5f,0.5f));
                spawningentity.ServerPos.SetFrom(spawningentity.Pos);

                // The world is attached before SpawnEntity hands the entity to it.
                spawningentity.World = byentityplayer.World;

                byentityplayer.World.SpawnEntity(spawningentity);
                byentityplayer.StartAnimation("throw");

                // Mana is charged last, after the projectile has been spawned; the scroll flag is
                // passed through unchanged.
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
