/*
 * Wind variant of the tier-two touch spell with dark essence, working only through the SpellBase
 * casting hooks. During the cast, each OnCastStep traces an aim point within Range and, when one
 * is found, draws a small particle effect there. On release, OnCastStop traces again, damages
 * targets around that point, plays sounds, bursts particles and deducts mana. An EntityPlayer
 * caster is required for any of this.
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
	public class WindTouch2 : SpellBase
	{
		/// <summary>
		/// Values come from configSpell when the object is constructed. School gives "general", so
		/// the completion sound is castcomplete-general.ogg.
		/// </summary>
		public WindTouch2() : base(ESpellNames.windtouch2.ToString())
		{
			Tier = 2;
			EssenceType = ESpellEssenceType.dark.ToString();
			School = ESpellSchool.general.ToString();
			Element = EnumMagicElement.wind.ToString();
			ManaCost = DravoLor.configSpell.WINDTOUCH2_BASE_MANACOST;
			CastTime = DravoLor.configSpell.WINDTOUCH2_BASE_CASTTIME;
			Damage = DravoLor.configSpell.WINDTOUCH2_BASE_DAMAGE;
			Range = DravoLor.configSpell.WINDTOUCH2_BASE_RANGE;
			MoveWhileCasting = true;
			ResearchableBySpellforge = false;
			RunParticlesCasting = EParticleSpellEffects.castingdarkattackwind.ToString();
			SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
		}

		public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
		{

		}

		/// <summary>
		/// False is returned on every path, particles or not.
		/// </summary>
		public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
		{
			//Spawn Particles
			if (byEntity is EntityPlayer player)
			{
				// Tested for null, then traced again for the value, so steps without a destination
				// draw nothing.
				if (RayTraceDestination(player, Range) != null)
				{
					Vec3d DesVec = RayTraceDestination(player, Range);

                    // The three colour values here are equal, unlike the other elements. They, and
                    // the integers after them in each call, recur in OnCastStop.
                    int spherecolorR = 185;
                    int spherecolorG = 185;
                    int spherecolorB = 185;
                    int spherecolorX = 220;

                    TrySpawnParticlesEntitySelectionSphere(player, 1, true, 25, DesVec, spherecolorR, spherecolorG, spherecolorB, spherecolorX, 55, 55, 55, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
                    TrySpawnParticlesEntitySelectionSphere(player, 3, false, 0, DesVec, spherecolorR, spherecolorG, spherecolorB, spherecolorX, 55, 55, 55, 35, 0.25f, 0.14f, 0.12f, 0.25f, 0.05f, -0.2f);
                }
            }

            return false;
		}

		public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
		{
			if (byEntity is EntityPlayer player)
			{
                IPlayer iplayer = player.World.PlayerByUid(player.PlayerUID);

                // The caster is the dual-call player; pitch randomisation off, range 8, volume 1.
                player.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), player, iplayer, false, 8f, 1f);

                float DmgToSet = GetModifiedDamage(player, Id);

                Vec3d DesVec = RayTraceDestination(player, Range);

                // Given the point traced at release, 2.5 as the area, the wind max-targets setting
                // as the cap, and the modified damage.
                DamageEntitiesWithArea(player, DesVec, 2.5f, DravoLor.configSpell.WINDTOUCH2_BASE_MAXTARGETS, DmgToSet, Element, 0);

                

                // The completion sound is played only from the server side, at the caster.
                if (player.World.Side == EnumAppSide.Server)
                {
                    player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f, 1f);
                }

                //Spawn Particles
                if (DesVec != null)
                {
                    // Only runs with a destination; the damage call above received the traced
                    // value regardless.
                    int spherecolorR = 185;
                    int spherecolorG = 185;
                    int spherecolorB = 185;
                    int spherecolorX = 220;

                    TrySpawnParticlesEntitySelectionSphere(player, 100, true, 10, DesVec, spherecolorR, spherecolorG, spherecolorB, spherecolorX, 55, 55, 55, 35, 0.15f, 0.35f, 0.05f, 0.2f, 0f, -1f);
                    TrySpawnParticlesEntitySelectionSphere(player, 100, true, -1, DesVec, spherecolorR, spherecolorG, spherecolorB, spherecolorX, 55, 55, 55, 35, 1.5f, 0.35f, 0.05f, 0.15f, 0.05f, -1f);
                }


                // Mana is deducted last, on every player release, including one that found no
                // destination.
                ConsumeManaForSpell(player, Id, isspellscrollIn);
			}
		}

		public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
		{
			// Returns true unconditionally.
			return true;
		}

	}
}
