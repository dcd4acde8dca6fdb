/*
 * Lets the caster aim at a living animal and clear its breeding cooldown. While casting,
 * OnCastStep draws particle spheres at the ray-traced point within Range as a preview. On
 * completion, OnCastStop ray-traces again for an entity. If that entity is alive, it calls
 * ResetBreedingCooldown and charges mana; otherwise it shows a failure message.
 * ResetBreedingCooldown backdates the animal's last-birth day in its watched "multiply" attribute
 * tree so the cooldown counts as already over.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier2.alteration
{
    public class Breed1 : SpellBase
    {
        /// <summary>
        /// This spell sets no Duration, Stats or buff type, because it does not apply a buff. Range
        /// limits both the particle preview and the target search.
        /// </summary>
        public Breed1() : base(ESpellNames.breed1.ToString())
        {
            Tier = 2;
			EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.alteration.ToString();
			ManaCost = DravoLor.configSpell.BREED1_BASE_MANACOST;
			CastTime = DravoLor.configSpell.BREED1_BASE_CASTTIME;
			Damage = DravoLor.configSpell.BREED1_BASE_DAMAGE;
            Range = DravoLor.configSpell.BREED1_BASE_RANGE;
            RunParticlesCasting =  EParticleSpellEffects.castingdarkattackarcane.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:" + "sounds/" + "effects/" + "castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Particles are drawn on every step, so the preview follows where the player is aiming
            // until the cast ends.
            if(byEntity is EntityPlayer)
            {
                EntityPlayer entityplayer = (EntityPlayer)byEntity;

                if (RayTraceDestination(entityplayer, Range) != null)
                {
                    // The trace runs a second time here for the position. The null check above
                    // relies on both calls giving the same result within one step.
                    Vec3d targetedpos = RayTraceDestination(entityplayer, Range);

                    int colorpurple = 85;
                    int colorblue = 50;
                    int colorgreen = 22;
                    int coloroponacity = 220;

                    // The two calls differ only in spawn pattern and in their third and fourth
                    // arguments. Both use the same target point, colors and sizes.
                    TrySpawnParticlesEntitySelectionSphere(entityplayer, 
                        (int)ESphereSpawnPattern.allparticlesspawnclose,
                        true,
                        25,
                        targetedpos,
                        colorpurple, colorblue, colorgreen, coloroponacity,
                        20, 20, 10, 35,
                        0.25f, 0.14f, 0.12f, 0.25f,
                        0.05f, -0.2f);
                    TrySpawnParticlesEntitySelectionSphere(entityplayer, 
                        (int)ESphereSpawnPattern.allparticlesspawnequally,
                        false,
                        0,
                        targetedpos,
                        colorpurple, colorblue, colorgreen, coloroponacity,
                        20, 20, 10, 35,
                        0.25f, 0.14f, 0.12f, 0.25f,
                        0.05f, -0.2f);
                }
            }

            // The step always returns false. The effect itself happens only in OnCastStop.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer entityplayer = (EntityPlayer)byEntity;
                // The target comes from a fresh ray trace within Range, not from entitySel, so it
                // matches what the player is aiming at when the cast stops.
                Entity entity = RayTraceDestinationSelectedEntityAgent(entityplayer, Range);

                if (entity != null)
                {
                    if (entity.Alive)
                    {
                        // Mana is charged whenever the target is alive, whatever
                        // ResetBreedingCooldown returns.
                        ResetBreedingCooldown(entity);
                        ConsumeManaForSpell(entityplayer, Id, isspellscrollIn);
                    }
				    else
				    {
                        // The suffix is a message key passed to PlayerMessageSpellFailed; no mana
                        // is charged on this path or on the no-target path.
                        PlayerMessageSpellFailed((EntityPlayer)byEntity, "-targetisdead");
                    }
                }
                else
                {
                    PlayerMessageSpellFailed((EntityPlayer)byEntity, "-notargetselected");
                }
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }

        /// <summary>
		/// Ensures a breeding animal is immediately ready to breed again by resetting its cooldown.
		/// </summary>
		protected bool ResetBreedingCooldown(Entity target)
		{
			// Every early false return leaves the entity unchanged.
			if (target == null || !target.Alive) return false;

			// Only entities that have the multiply behavior can breed, so any other living target
			// is rejected here.
			EntityBehaviorMultiply? multiply = target.GetBehavior<EntityBehaviorMultiply>();
			if (multiply == null) return false;

			// This is the synced watched-attribute tree that holds the breeding state.
			ITreeAttribute? multiplyTree =
				target.WatchedAttributes.GetTreeAttribute("multiply");

			if (multiplyTree == null) return false;

			double currentDays = target.World.Calendar.TotalDays;
			// The last birth is moved one day past the maximum cooldown. At TotalDays 100 with
			// MultiplyCooldownDaysMax 5, it becomes 94, so 6 days count as elapsed, which is more
			// than 5.
			double newTotalDaysLastBirth = currentDays - multiply.MultiplyCooldownDaysMax - 1;

			multiplyTree.SetDouble("totalDaysLastBirth", newTotalDaysLastBirth);
			// The attribute was changed in place, so the path is marked dirty to get the new value
			// synced to clients.
			target.WatchedAttributes.MarkPathDirty("multiply");

			return true;
		}
    }
}
