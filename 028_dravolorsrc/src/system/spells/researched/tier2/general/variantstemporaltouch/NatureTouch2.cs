/*
 * Nature variant of the tier-two touch spell with light essence, driven only by the SpellBase
 * casting hooks. While the cast is held, each OnCastStep looks for an aim point within Range and,
 * if one exists, spawns a small particle effect there. On release, OnCastStop traces again,
 * damages targets near that point, plays sounds, spawns a larger burst and takes mana. Callers
 * that are not an EntityPlayer get no effect.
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
	public class NatureTouch2 : SpellBase
	{
		/// <summary>
		/// Config values are read once, when the object is built. Lower-casing School ("general")
		/// gives the sound path castcomplete-general.ogg.
		/// </summary>
		public NatureTouch2() : base(ESpellNames.naturetouch2.ToString())
		{
			Tier = 2;
			EssenceType = ESpellEssenceType.light.ToString();
			School = ESpellSchool.general.ToString();
			Element = EnumMagicElement.nature.ToString();
			ManaCost = DravoLor.configSpell.NATURETOUCH2_BASE_MANACOST;
			CastTime = DravoLor.configSpell.NATURETOUCH2_BASE_CASTTIME;
			Damage = DravoLor.configSpell.NATURETOUCH2_BASE_DAMAGE;
			Range = DravoLor.configSpell.NATURETOUCH2_BASE_RANGE;
			MoveWhileCasting = true;
			ResearchableBySpellforge = false;
			RunParticlesCasting = EParticleSpellEffects.castinglightattacknature.ToString();
			SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
		}

		public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
		{

		}

		/// <summary>
		/// Always returns false, including for non-player callers.
		/// </summary>
		public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
		{
			//Spawn Particles
			if (byEntity is EntityPlayer player)
			{
				// RayTraceDestination is called twice, once to test for null and once for the
				// value, so a step without a destination spawns nothing.
				if (RayTraceDestination(player, Range) != null)
				{
					Vec3d DesVec = RayTraceDestination(player, Range);

                    // These colour values, and the integers that follow them in each call, are
                    // this spell's own look and reappear unchanged in OnCastStop.
                    int spherecolorR = 20;
                    int spherecolorG = 170;
                    int spherecolorB = 20;
                    int spherecolorX = 220;

                    TrySpawnParticlesEntitySelectionSphere(player, 1, true, 25, DesVec, spherecolorR, spherecolorG, spherecolorB, spherecolorX, 20, 60, 20, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
                    TrySpawnParticlesEntitySelectionSphere(player, 3, false, 0, DesVec, spherecolorR, spherecolorG, spherecolorB, spherecolorX, 20, 60, 20, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
                }
            }

            return false;
		}

		public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
		{
			if (byEntity is EntityPlayer player)
			{
                IPlayer iplayer = player.World.PlayerByUid(player.PlayerUID);

                // Plays at the caster with the caster as the dual-call player: no pitch
                // randomisation, range 8, volume 1.
                player.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), player, iplayer, false, 8f, 1f);

                float DmgToSet = GetModifiedDamage(player, Id);

                // A fresh trace at release, so the hit follows where the caster aims at that
                // moment, not where an earlier step aimed.
                Vec3d DesVec = RayTraceDestination(player, Range);

                // Passes an area of 2.5 around the traced point, the nature max-targets setting as
                // the cap, the modified damage and this spell's Element.
                DamageEntitiesWithArea(player, DesVec, 2.5f, DravoLor.configSpell.NATURETOUCH2_BASE_MAXTARGETS, DmgToSet, Element, 0);

                

                // The side check keeps the completion sound to the server side only.
                if (player.World.Side == EnumAppSide.Server)
                {
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f, 1f);
                }

                //Spawn Particles
                if (DesVec != null)
                {
                    // Particles are guarded by the null check, but the damage call above is not.
                    int spherecolorR = 20;
                    int spherecolorG = 170;
                    int spherecolorB = 20;
                    int spherecolorX = 220;

                    TrySpawnParticlesEntitySelectionSphere(player, 100, true, 10, DesVec, spherecolorR, spherecolorG, spherecolorB, spherecolorX, 20, 60, 20, 35, 0.15f, 0.35f, 0.05f, 0.2f, 0f, -1f);
                    TrySpawnParticlesEntitySelectionSphere(player, 100, true, -1, DesVec, spherecolorR, spherecolorG, spherecolorB, spherecolorX, 20, 60, 20, 35, 1.5f, 0.35f, 0.05f, 0.15f, 0.05f, -1f);
                }


                // Charged after every effect and on every player release, whether or not a
                // destination was found.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
			}
		}

		public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
		{
			// Returns true on every path.
			return true;
		}

	}
}
