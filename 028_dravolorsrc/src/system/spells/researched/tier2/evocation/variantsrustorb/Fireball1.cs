/*
 * Launches a fire orb for a player when the cast completes. The constructor reads the tier,
 * school, element and base cost, time, damage and range from the spell config once. OnCastStop
 * does all the work: it plays the launch sound and, on the server, the school's completion sound.
 * It then builds a fire orb carrying the modified damage, places and aims it, spawns it, starts
 * the throw animation and spends mana last. OnCastStart and OnCastStep do nothing, and
 * OnCastCancel always returns true.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using dravolor;
using dravolor.src.common.entity.projectile;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;

namespace dravolor.src.system.spells.researched.tier2.evocation.variantsrustorb;

public class Fireball1 : SpellBase
{
	public Fireball1()
		: base(ESpellNames.fireball1.ToString())
	{
		Tier = 2;
		EssenceType = ESpellEssenceType.light.ToString();
		School = ESpellSchool.evocation.ToString();
		Element = EnumMagicElement.fire.ToString();
		ManaCost = DravoLor.configSpell.FIREBALL1_BASE_MANACOST;
		CastTime = DravoLor.configSpell.FIREBALL1_BASE_CASTTIME;
		Damage = DravoLor.configSpell.FIREBALL1_BASE_DAMAGE;
		Range = DravoLor.configSpell.FIREBALL1_BASE_RANGE;
		MoveWhileCasting = true;
		ResearchableBySpellforge = false;
		RunParticlesCasting = EParticleSpellEffects.castinglightattackfire.ToString();
		// School must already be set, because it forms the sound path; evocation gives
		// "dravolor:sounds/effects/castcomplete-evocation.ogg".
		SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
	}

	public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
	{
	}

	public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
	{
		return false;
	}

	public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
	{
		// Only players launch the orb; any other caster returns here, so no sound, projectile or
		// mana cost follows.
		if (!(byEntity is EntityPlayer entityPlayer))
		{
			return;
		}
		float modifiedDamage = GetModifiedDamage(entityPlayer, base.Id);
		IPlayer player = ((Entity)entityPlayer).World.PlayerByUid(entityPlayer.PlayerUID);
		((Entity)entityPlayer).World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), (Entity)entityPlayer, player, false, 8f, 1f);
		// This plays only on the server with no player excluded, so the completion sound is sent
		// once to everyone in range.
		if (EnumAppSideExtensions.IsServer(((Entity)entityPlayer).World.Side))
		{
			((Entity)entityPlayer).World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, ((Entity)entityPlayer).Pos.X, ((Entity)entityPlayer).Pos.Y, ((Entity)entityPlayer).Pos.Z, (IPlayer)null, 1f, 16f, 0.5f);
		}
		// The entity code is built from the element, here
		// "dravolor:spellprojectilerustorb-tier1-fire".
		EntityProperties entityType = ((Entity)entityPlayer).World.GetEntityType(new AssetLocation("dravolor:spellprojectilerustorb-tier1-" + Element.ToLower()));
		EntityProjectileSpellRustOrbRM entityProjectileSpellRustOrbRM = ((Entity)entityPlayer).World.ClassRegistry.CreateEntity(entityType) as EntityProjectileSpellRustOrbRM;
		entityProjectileSpellRustOrbRM.FiredBy = entityPlayer;
		entityProjectileSpellRustOrbRM.Damage = modifiedDamage;
		entityProjectileSpellRustOrbRM.ProjectileStack = slot.Itemstack;
		entityProjectileSpellRustOrbRM.Element = Element;
		float spread = 0f;
		// A missing aimingAccuracy reads as 0, which gives 1; the 0.001 floor keeps the result
		// above zero, so accuracy 0.8 gives 0.2 and accuracy 1 gives 0.001.
		float inaccuracy = Math.Max(0.001f, 1f - byEntity.Attributes.GetFloat("aimingAccuracy", 0f));
		// With spread at 0 this offset and randYaw are both 0 whatever the attributes hold, so the
		// orb follows the view direction exactly.
		double randPitch = ((TreeAttribute)((Entity)entityPlayer).WatchedAttributes).GetDouble("aimingRandPitch", 1.0) * (double)inaccuracy * (0.75 * (double)spread);
		double randYaw = ((TreeAttribute)((Entity)entityPlayer).WatchedAttributes).GetDouble("aimingRandYaw", 1.0) * (double)inaccuracy * (0.75 * (double)spread);
		Vec3d eyePos = ((Entity)entityPlayer).Pos.XYZ.Add(0.0, (double)((Entity)entityPlayer).LocalEyePos.Y - 0.05, 0.0);
		// The point one block ahead along pitch and yaw, minus the eye point, is a unit vector;
		// halving it gives a motion of length 0.5.
		Vec3d velocity = (eyePos.AheadCopy(1.0, ((Entity)entityPlayer).Pos.Pitch + randPitch, ((Entity)entityPlayer).Pos.Yaw + randYaw) - eyePos) * 0.5f;
		// The orb starts 0.21 behind the caster's position, at the same lowered eye height, not at
		// eyePos.
		Vec3d spawnPos = byEntity.Pos.BehindCopy(0.21).XYZ.Add(0.0, byEntity.LocalEyePos.Y - 0.05, 0.0);
		entityProjectileSpellRustOrbRM.Pos.SetPos(spawnPos);
		entityProjectileSpellRustOrbRM.Pos.Motion.Set(velocity);
		entityProjectileSpellRustOrbRM.Pos.SetFrom(entityProjectileSpellRustOrbRM.Pos);
		entityProjectileSpellRustOrbRM.World = ((Entity)entityPlayer).World;
		((Entity)entityPlayer).World.SpawnEntity((Entity)entityProjectileSpellRustOrbRM);
		((Entity)entityPlayer).StartAnimation("throw");
		// Mana is charged only after the orb has spawned; the scroll flag goes to the cost routine
		// unchanged.
		ConsumeManaForSpell(entityPlayer, base.Id, isspellscrollIn);
	}

	public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
	{
		return true;
	}
}
