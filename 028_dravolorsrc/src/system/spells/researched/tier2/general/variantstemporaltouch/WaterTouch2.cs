/*
 * Water variant of the tier-two touch spell with neutral essence, using only the SpellBase casting
 * hooks. Every OnCastStep re-traces the aim point within Range and, when found, spawns a small
 * particle effect at it. OnCastStop traces one last time, damages nearby targets there, plays a
 * local sound and a server-side completion sound, bursts particles, then charges mana. Nothing
 * happens for callers other than EntityPlayer.
 */
using System;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.researched.tier2.general.variantstemporaltouch
{
	public class WaterTouch2 : SpellBase
	{
		/// <summary>
		/// The base cost, cast time, damage and range come from configSpell at construction. The
		/// sound path takes School lower-cased, giving castcomplete-general.ogg.
		/// </summary>
		public WaterTouch2() : base(ESpellNames.watertouch2.ToString())
		{
			Tier = 2;
			EssenceType = ESpellEssenceType.neutral.ToString();
			School = ESpellSchool.general.ToString();
			Element = EnumMagicElement.water.ToString();
			ManaCost = DravoLor.configSpell.WATERTOUCH2_BASE_MANACOST;
			CastTime = DravoLor.configSpell.WATERTOUCH2_BASE_CASTTIME;
			Damage = DravoLor.configSpell.WATERTOUCH2_BASE_DAMAGE;
			Range = DravoLor.configSpell.WATERTOUCH2_BASE_RANGE;
			MoveWhileCasting = true;
			ResearchableBySpellforge = false;
			RunParticlesCasting = EParticleSpellEffects.castingneutralattackwater.ToString();
			SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
		}

		public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
		{

		}

		/// <summary>
		/// The result is false on every path.
		/// </summary>
		public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
		{
			//Spawn Particles
			if (byEntity is EntityPlayer player)
			{
				// Particles spawn only on steps where the trace finds a destination; the second
				// call supplies the value used.
				if (RayTraceDestination(player, Range) != null)
				{
					Vec3d DesVec = RayTraceDestination(player, Range);

                    // These colour values, and the integers after them in each call, give this
                    // spell its look and are reused unchanged at release.
                    int spherecolorR = 0;
                    int spherecolorG = 80;
                    int spherecolorB = 210;
                    int spherecolorX = 220;

                    TrySpawnParticlesEntitySelectionSphere(player, 1, true, 25, DesVec, spherecolorR, spherecolorG, spherecolorB, spherecolorX, 15, 40, 45, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
                    TrySpawnParticlesEntitySelectionSphere(player, 3, false, 0, DesVec, spherecolorR, spherecolorG, spherecolorB, spherecolorX, 15, 40, 45, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
                }
            }

            return false;
		}

		public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
		{
			if (byEntity is EntityPlayer player)
			{
                IPlayer iplayer = player.World.PlayerByUid(player.PlayerUID);

                // Range 8, volume 1, no pitch randomisation; the caster is the dual-call player.
                player.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), player, iplayer, false, 8f, 1f);

                float DmgToSet = GetModifiedDamage(player, Id);

                Vec3d DesVec = RayTraceDestination(player, Range);

                // Gets the point traced at release, an area of 2.5, the water max-targets setting
                // as the cap, and the damage GetModifiedDamage returned for this caster and Id.
                DamageEntitiesWithArea(player, DesVec, 2.5f, DravoLor.configSpell.WATERTOUCH2_BASE_MAXTARGETS, DmgToSet, Element, 0);


                // Only the server side plays the completion sound, at the caster's position.
                if (player.World.Side == EnumAppSide.Server)
                {
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f, 1f);
                }

                //Spawn Particles
                if (DesVec != null)
                {
                    // Reached only with a destination; the damage call above got the traced value
                    // either way.
                    int spherecolorR = 0;
                    int spherecolorG = 80;
                    int spherecolorB = 210;
                    int spherecolorX = 220;

                    TrySpawnParticlesEntitySelectionSphere(player, 100, true, 10, DesVec, spherecolorR, spherecolorG, spherecolorB, spherecolorX, 15, 40, 45, 35, 0.15f, 0.35f, 0.05f, 0.2f, 0f, -1f);
                    TrySpawnParticlesEntitySelectionSphere(player, 100, true, -1, DesVec, spherecolorR, spherecolorG, spherecolorB, spherecolorX, 15, 40, 45, 35, 1.5f, 0.35f, 0.05f, 0.15f, 0.05f, -1f);
                }


                // Mana goes last, charged on every player release, even one without a destination.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
			}
		}

		public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
		{
			// Always true; OnCastStart left nothing to clean up.
			return true;
		}

	}
}
