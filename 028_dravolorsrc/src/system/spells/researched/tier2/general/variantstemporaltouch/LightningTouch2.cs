/*
 * Lightning variant of the tier-two touch spell, run entirely through the casting hooks of
 * SpellBase. Each OnCastStep traces the aim point within Range again and, when it finds one,
 * spawns a small particle effect there. OnCastStop traces once more, damages targets around that
 * point, plays two sounds, bursts particles and charges mana. Only an EntityPlayer caster gets any
 * effect from either hook.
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
	public class LightningTouch2 : SpellBase
	{
		/// <summary>
		/// Cost, cast time, damage and range are read from configSpell when the object is built.
		/// School is "general", so the completion sound path ends in castcomplete-general.ogg.
		/// </summary>
		public LightningTouch2() : base(ESpellNames.lightningtouch2.ToString())
		{
			Tier = 2;
			EssenceType = ESpellEssenceType.light.ToString();
			School = ESpellSchool.general.ToString();
			Element = EnumMagicElement.lightning.ToString();
			ManaCost = DravoLor.configSpell.LIGHTNINGTOUCH2_BASE_MANACOST;
			CastTime = DravoLor.configSpell.LIGHTNINGTOUCH2_BASE_CASTTIME;
			Damage = DravoLor.configSpell.LIGHTNINGTOUCH2_BASE_DAMAGE;
			Range = DravoLor.configSpell.LIGHTNINGTOUCH2_BASE_RANGE;
			MoveWhileCasting = true;
			ResearchableBySpellforge = false;
			RunParticlesCasting = EParticleSpellEffects.castinglightattacklightning.ToString();
			SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
		}

		public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
		{

		}

		/// <summary>
		/// Returns false on every path, whether or not particles were spawned.
		/// </summary>
		public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
		{
			//Spawn Particles
			if (byEntity is EntityPlayer player)
			{
				// The trace runs once as a test and again for the value, so particles appear only
				// on steps that find a destination.
				if (RayTraceDestination(player, Range) != null)
				{
					Vec3d DesVec = RayTraceDestination(player, Range);

                    // These colour values, and the four integers after them in each call, are
                    // repeated in OnCastStop so the aiming and release effects match.
                    int spherecolorR = 230;
                    int spherecolorG = 185;
                    int spherecolorB = 0;
                    int spherecolorX = 220;

                    TrySpawnParticlesEntitySelectionSphere(player, 1, true, 25, DesVec, spherecolorR, spherecolorG, spherecolorB, spherecolorX, 26, 45, 20, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
                    TrySpawnParticlesEntitySelectionSphere(player, 3, false, 0, DesVec, spherecolorR, spherecolorG, spherecolorB, spherecolorX, 26, 45, 20, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
                }
            }

            return false;
		}

		public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
		{
			if (byEntity is EntityPlayer player)
			{
                IPlayer iplayer = player.World.PlayerByUid(player.PlayerUID);

                // The caster is passed as the dual-call player, with pitch randomisation off,
                // range 8 and volume 1.
                player.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), player, iplayer, false, 8f, 1f);

                float DmgToSet = GetModifiedDamage(player, Id);

                Vec3d DesVec = RayTraceDestination(player, Range);

                // Uses the point traced at release, an area of 2.5 around it, the lightning
                // max-targets setting as the cap, and the caster-modified damage from
                // GetModifiedDamage.
                DamageEntitiesWithArea(player, DesVec, 2.5f, DravoLor.configSpell.LIGHTNINGTOUCH2_BASE_MAXTARGETS, DmgToSet, Element, 0);

                

                // The completion sound is issued only from the server side, at the caster's
                // position.
                if (player.World.Side == EnumAppSide.Server)
                {
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f, 1f);
                }

                //Spawn Particles
                if (DesVec != null)
                {
                    // Skipped when no destination was found, although the damage call above still
                    // received the traced value.
                    int spherecolorR = 230;
                    int spherecolorG = 185;
                    int spherecolorB = 0;
                    int spherecolorX = 220;

                    TrySpawnParticlesEntitySelectionSphere(player, 100, true, 10, DesVec, spherecolorR, spherecolorG, spherecolorB, spherecolorX, 26, 45, 20, 35, 0.15f, 0.35f, 0.05f, 0.2f, 0f, -1f);
                    TrySpawnParticlesEntitySelectionSphere(player, 100, true, -1, DesVec, spherecolorR, spherecolorG, spherecolorB, spherecolorX, 26, 45, 20, 35, 1.5f, 0.35f, 0.05f, 0.15f, 0.05f, -1f);
                }


                // Mana is charged last, on every player release, even when no destination was
                // found.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
			}
		}

		public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
		{
			// Always true, since OnCastStart set nothing up to undo.
			return true;
		}

	}
}
