/*
 * Fires an earth orb for a player at the end of a cast. Its neutral essence, evocation school,
 * earth element and stonefist1 config values are set once in the constructor. On cast stop it gets
 * the caster's modified damage and plays the launch sound. On the server it also plays the
 * completion sound. It then creates the earth orb, loads it with owner, damage, stack and element,
 * and aims it along the view. Finally it spawns the orb, starts the throw animation and spends
 * mana. The other cast hooks only return fixed values.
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

public class Stonefist1 : SpellBase
{
	public Stonefist1()
		: base(ESpellNames.stonefist1.ToString())
	{
		Tier = 2;
		EssenceType = ESpellEssenceType.neutral.ToString();
		School = ESpellSchool.evocation.ToString();
		Element = EnumMagicElement.earth.ToString();
		ManaCost = DravoLor.configSpell.STONEFIST1_BASE_MANACOST;
		CastTime = DravoLor.configSpell.STONEFIST1_BASE_CASTTIME;
		Damage = DravoLor.configSpell.STONEFIST1_BASE_DAMAGE;
		Range = DravoLor.configSpell.STONEFIST1_BASE_RANGE;
		MoveWhileCasting = true;
		ResearchableBySpellforge = false;
		// The particle key and the sound path below both come from enum names turned into strings.
		RunParticlesCasting = EParticleSpellEffects.castingneutralattackearth.ToString();
		// Built after School is assigned; evocation lowercased yields
		// "castcomplete-evocation.ogg".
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
		// Only a player caster can fire; for anything else the method returns before damage,
		// sounds or mana.
		if (!(byEntity is EntityPlayer entityPlayer))
		{
			return;
		}
		// Damage is fetched by spell id for this player and then stored on the orb, so the
		// projectile carries the modified value, not the base Damage field.
		float modifiedDamage = GetModifiedDamage(entityPlayer, base.Id);
		IPlayer player = ((Entity)entityPlayer).World.PlayerByUid(entityPlayer.PlayerUID);
		((Entity)entityPlayer).World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), (Entity)entityPlayer, player, false, 8f, 1f);
		if (EnumAppSideExtensions.IsServer(((Entity)entityPlayer).World.Side))
		{
			((Entity)entityPlayer).World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, ((Entity)entityPlayer).Pos.X, ((Entity)entityPlayer).Pos.Y, ((Entity)entityPlayer).Pos.Z, (IPlayer)null, 1f, 16f, 0.5f);
		}
		// Earth gives the entity code "dravolor:spellprojectilerustorb-tier1-earth".
		EntityProperties entityType = ((Entity)entityPlayer).World.GetEntityType(new AssetLocation("dravolor:spellprojectilerustorb-tier1-" + Element.ToLower()));
		EntityProjectileSpellRustOrbRM entityProjectileSpellRustOrbRM = ((Entity)entityPlayer).World.ClassRegistry.CreateEntity(entityType) as EntityProjectileSpellRustOrbRM;
		entityProjectileSpellRustOrbRM.FiredBy = entityPlayer;
		entityProjectileSpellRustOrbRM.Damage = modifiedDamage;
		entityProjectileSpellRustOrbRM.ProjectileStack = slot.Itemstack;
		entityProjectileSpellRustOrbRM.Element = Element;
		float spread = 0f;
		// If aimingAccuracy is absent it counts as 0 and inaccuracy is 1; at 0.9 it is 0.1, and
		// the minimum is 0.001.
		float inaccuracy = Math.Max(0.001f, 1f - byEntity.Attributes.GetFloat("aimingAccuracy", 0f));
		// Multiplying by a spread of 0 makes both random offsets 0 for any attribute values.
		double randPitch = ((TreeAttribute)((Entity)entityPlayer).WatchedAttributes).GetDouble("aimingRandPitch", 1.0) * (double)inaccuracy * (0.75 * (double)spread);
		double randYaw = ((TreeAttribute)((Entity)entityPlayer).WatchedAttributes).GetDouble("aimingRandYaw", 1.0) * (double)inaccuracy * (0.75 * (double)spread);
		Vec3d eyePos = ((Entity)entityPlayer).Pos.XYZ.Add(0.0, (double)((Entity)entityPlayer).LocalEyePos.Y - 0.05, 0.0);
		// Subtracting the eye point from the point one block ahead leaves a unit aim vector, and
		// 0.5 scales it to the launch speed.
		Vec3d velocity = (eyePos.AheadCopy(1.0, ((Entity)entityPlayer).Pos.Pitch + randPitch, ((Entity)entityPlayer).Pos.Yaw + randYaw) - eyePos) * 0.5f;
		// The spawn point lies 0.21 behind the caster, at eye height less 0.05, while the aim
		// vector starts from the eye point.
		Vec3d spawnPos = byEntity.Pos.BehindCopy(0.21).XYZ.Add(0.0, byEntity.LocalEyePos.Y - 0.05, 0.0);
		entityProjectileSpellRustOrbRM.Pos.SetPos(spawnPos);
		entityProjectileSpellRustOrbRM.Pos.Motion.Set(velocity);
		entityProjectileSpellRustOrbRM.Pos.SetFrom(entityProjectileSpellRustOrbRM.Pos);
		entityProjectileSpellRustOrbRM.World = ((Entity)entityPlayer).World;
		((Entity)entityPlayer).World.SpawnEntity((Entity)entityProjectileSpellRustOrbRM);
		((Entity)entityPlayer).StartAnimation("throw");
		// Mana is deducted after the spawn and the animation.
		ConsumeManaForSpell(entityPlayer, base.Id, isspellscrollIn);
	}

	public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
	{
		return true;
	}
}
