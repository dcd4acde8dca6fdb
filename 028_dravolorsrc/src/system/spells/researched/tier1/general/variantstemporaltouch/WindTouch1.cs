/*
 * Defines a tier-one wind spell that strikes a point a few blocks ahead of the caster. While the
 * cast is held, each step traces a ray to that point and sprays a few grey particles there. On
 * release it traces again, damages up to a configured number of creatures within 2.5 blocks of the
 * hit point, plays a bounce sound and a completion sound, bursts particles at the point and then
 * takes the mana. Only player casters get any effect; other entities pass through every handler
 * with nothing done.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.attributes.spells;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;


namespace dravolor.src.system.spells.researched.tier1.general.variantstemporaltouch
{
    /// <summary>
    /// The attribute holds fixed values: zero mana cost, zero cast time, damage 4 and range 4. The
    /// constructor below sets the live values from the spell config, so the two are set apart and
    /// changing one does not change the other.
    /// </summary>
    [SpellInfo(
        name: nameof(ESpellNames.windtouch1),
        tier: 1,
        school: nameof(ESpellSchool.general),
        element: nameof(EnumMagicElement.wind),
        essencetype: nameof(ESpellEssenceType.dark),
        manacost: 0,
        castTime: 0,
        damage: 4f,
        range: 4
        )]
	public class WindTouch1 : SpellBase
    {
        /// <summary>
        /// Passes the enum name to the base class as the spell id, which GetModifiedDamage and
        /// ConsumeManaForSpell later receive through this.Id.
        /// </summary>
        public WindTouch1() : base(ESpellNames.windtouch1.ToString())
        {
            this.Tier = 1;
            this.EssenceType = ESpellEssenceType.dark.ToString();
            this.School = ESpellSchool.general.ToString();
            this.Element = EnumMagicElement.wind.ToString();
            // Read from the spell config. Range is also the ray-trace distance used in both
            // OnCastStep and OnCastStop.
            this.ManaCost = DravoLor.configSpell.WINDTOUCH1_BASE_MANACOST;
            this.CastTime = DravoLor.configSpell.WINDTOUCH1_BASE_CASTTIME;
            this.Damage = DravoLor.configSpell.WINDTOUCH1_BASE_DAMAGE;
            this.Range = DravoLor.configSpell.WINDTOUCH1_BASE_RANGE;
            this.MoveWhileCasting = true;
            this.ResearchableBySpellforge = false;
            this.RunParticlesCasting = EParticleSpellEffects.castingdarkattackwind.ToString();
            // The completion sound path is built from the lower-cased school name, so School must
            // be set before this line; for the general school it resolves to
            // castcomplete-general.ogg.
            this.SoundAssetLocationSpellCastingSuccessful = new AssetLocation($"dravolor:sounds/effects/castcomplete-{this.School.ToLower()}.ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        /// <summary>
        /// Runs repeatedly while the cast is held and only draws aiming effects; it changes no
        /// spell state.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer appliedByPlayerGlideSpell = (EntityPlayer)byEntity;

                // Skips the particles when the trace finds nothing within Range; the next line
                // runs the trace again to get the point itself.
                if(this.RayTraceDestination(appliedByPlayerGlideSpell, this.Range) != null)
                {
                    Vintagestory.API.MathTools.Vec3d blockHit = this.RayTraceDestination(appliedByPlayerGlideSpell, this.Range);
                    
                    // Shared settings for both sprays below, so they match in colour, size and
                    // speed; only the count and the bool and float arguments differ between the
                    // two calls.
                    var color_r = 185;
                    var color_g = 185;
                    var color_b = 185;
                    var color_a = 220;
                    var color_minred = 55;
                    var color_mingreen = 55;
                    var color_minblue = 55;
                    var color_alpha = 35;
                    var size_start = 0.25f;
                    var size_end = 0.14f;
                    var size_varia = 0.12f;
                    var vel_main = 0.25f;
                    var vel_vary = 0.05f;
                    var vel_diff = -0.2f;
                    
                    TrySpawnParticlesEntitySelectionSphere(appliedByPlayerGlideSpell, 1,
                                                                true, 25,
                                                                blockHit,
                                                                color_r, color_g, color_b, color_a, color_minred, color_mingreen, color_minblue, color_alpha,
                                                                size_start, size_end, size_varia,
                                                                vel_main, vel_vary, vel_diff);

                    TrySpawnParticlesEntitySelectionSphere(appliedByPlayerGlideSpell, 3,
                                                                false, 0.0f,
                                                                blockHit,
                                                                color_r, color_g, color_b, color_a, color_minred, color_mingreen, color_minblue, color_alpha,
                                                                size_start, size_end, size_varia,
                                                                vel_main, vel_vary, vel_diff);
                    }
            }
            // Returns false after every step, whether or not a target point was found.
            return false;
        }


        /// <summary>
        /// Applies the effect once on release, in this order: sound, damage, completion sound,
        /// particles, then mana. The mana is therefore charged after the damage has been dealt.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer appliedByPlayerGlideSpell = (EntityPlayer)byEntity;

                // Looks up the caster's IPlayer by UID for the bounce sound, which plays with
                // range 8, volume 1 and no pitch randomising.
                IPlayer byPlayer = byEntity.World.PlayerByUid(appliedByPlayerGlideSpell.PlayerUID);
                byEntity.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), byEntity, byPlayer, false, 8f, 1f);
                

                // Damage comes from GetModifiedDamage with the caster and spell id rather than
                // from Damage directly, so any caster-based changes apply here.
                var damageSpell = this.GetModifiedDamage(appliedByPlayerGlideSpell, this.Id);
                Vintagestory.API.MathTools.Vec3d blockHit = this.RayTraceDestination(appliedByPlayerGlideSpell, this.Range);
                
                // Hits at most WINDTOUCH1_BASE_MAXTARGETS creatures within a 2.5-block radius of
                // the traced point, tagging the damage with the wind element and zero stagger.
                this.DamageEntitiesWithArea(appliedByPlayerGlideSpell, blockHit, 2.5f, DravoLor.configSpell.WINDTOUCH1_BASE_MAXTARGETS,
                                                 damageSpell, this.Element, 0.0f);

                // Only the server plays the completion sound, at the caster's position with pitch
                // 1, range 16 and volume 1.
                if (byEntity.World.Side is EnumAppSide.Server)
                {
                    byEntity.World.PlaySoundAt(this.SoundAssetLocationSpellCastingSuccessful, byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null, 1f, 16f, 1f);
                }


                // The release bursts need a point to centre on, so they are skipped when the trace
                // hit nothing.
                if (blockHit != null)
                {
                    var color_r = 185;
                    var color_g = 185;
                    var color_b = 185;
                    var color_a = 220;
                    var color_minred = 55;
                    var color_mingreen = 55;
                    var color_minblue = 55;
                    var color_alpha = 35;
                    
                    // Two 100-particle bursts in the same colours. The first starts small at 0.15
                    // and grows to 0.35. The second starts large at 1.5, shrinks to 0.35 and has a
                    // little speed variation.
                    TrySpawnParticlesEntitySelectionSphere(appliedByPlayerGlideSpell, 100,
                                                                true, 10.0f,
                                                                blockHit,
                                                                color_r, color_g, color_b, color_a, color_minred, color_mingreen, color_minblue, color_alpha,
                                                                0.15f, 0.35f, 0.05f,
                                                                0.2f, 0.0f, -1.0f);

                    TrySpawnParticlesEntitySelectionSphere(appliedByPlayerGlideSpell, 100,
                                                                true, -1.0f,
                                                                blockHit,
                                                                color_r, color_g, color_b, color_a, color_minred, color_mingreen, color_minblue, color_alpha,
                                                                1.5f, 0.35f, 0.05f,
                                                                0.15f, 0.05f, -1.0f);
                }

                // Mana is taken last; the spell id and the isspellscrollIn flag are passed on to
                // ConsumeManaForSpell.
                this.ConsumeManaForSpell(appliedByPlayerGlideSpell, this.Id, isspellscrollIn);
            }
        }


        /// <summary>
        /// Allows cancelling at any point; the steps changed no spell state, so there is nothing to
        /// roll back.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
