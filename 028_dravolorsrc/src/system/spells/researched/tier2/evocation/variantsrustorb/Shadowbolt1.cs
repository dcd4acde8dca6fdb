/*
 * Casts an arcane orb for a player once the cast finishes. The constructor copies dark essence,
 * the evocation school and the shadowbolt1 config values into the spell once. OnCastStop looks up
 * the modified damage, plays the launch and completion sounds, and creates the orb entity named
 * after the element. It fills in owner, damage, item stack and element, sets position and motion
 * from the caster's eyes and view, spawns the orb and starts the throw animation. Mana is spent as
 * the last step, and the start, step and cancel hooks carry no logic.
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

public class Shadowbolt1 : SpellBase
{
	public Shadowbolt1()
		: base(ESpellNames.shadowbolt1.ToString())
	{
		Tier = 2;
		EssenceType = ESpellEssenceType.dark.ToString();
		School = ESpellSchool.evocation.ToString();
		Element = EnumMagicElement.arcane.ToString();
		ManaCost = DravoLor.configSpell.SHADOWBOLT1_BASE_MANACOST;
		CastTime = DravoLor.configSpell.SHADOWBOLT1_BASE_CASTTIME;
		Damage = DravoLor.configSpell.SHADOWBOLT1_BASE_DAMAGE;
		Range = DravoLor.configSpell.SHADOWBOLT1_BASE_RANGE;
		MoveWhileCasting = true;
		ResearchableBySpellforge = false;
		RunParticlesCasting = EParticleSpellEffects.castingdarkattackarcane.ToString();
		// The path takes the lowercased school set three lines up, giving
		// "castcomplete-evocation.ogg" in the dravolor effects folder.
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
		// A caster that is not a player ends the cast here without any effect or mana cost.
		if (!(byEntity is EntityPlayer entityPlayer))
		{
			return;
		}
		float modifiedDamage = GetModifiedDamage(entityPlayer, base.Id);
		IPlayer player = ((Entity)entityPlayer).World.PlayerByUid(entityPlayer.PlayerUID);
		((Entity)entityPlayer).World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), (Entity)entityPlayer, player, false, 8f, 1f);
		if (EnumAppSideExtensions.IsServer(((Entity)entityPlayer).World.Side))
		{
			((Entity)entityPlayer).World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, ((Entity)entityPlayer).Pos.X, ((Entity)entityPlayer).Pos.Y, ((Entity)entityPlayer).Pos.Z, (IPlayer)null, 1f, 16f, 0.5f);
		}
		// The element is arcane, so the entity looked up is
		// "dravolor:spellprojectilerustorb-tier1-arcane".
		EntityProperties entityType = ((Entity)entityPlayer).World.GetEntityType(new AssetLocation("dravolor:spellprojectilerustorb-tier1-" + Element.ToLower()));
		EntityProjectileSpellRustOrbRM entityProjectileSpellRustOrbRM = ((Entity)entityPlayer).World.ClassRegistry.CreateEntity(entityType) as EntityProjectileSpellRustOrbRM;
		entityProjectileSpellRustOrbRM.FiredBy = entityPlayer;
		entityProjectileSpellRustOrbRM.Damage = modifiedDamage;
		entityProjectileSpellRustOrbRM.ProjectileStack = slot.Itemstack;
		entityProjectileSpellRustOrbRM.Element = Element;
		float spread = 0f;
		// The accuracy loss is 1 minus aimingAccuracy, clamped to at least 0.001; with no
		// attribute it is 1, and at 0.6 it is 0.4.
		float inaccuracy = Math.Max(0.001f, 1f - byEntity.Attributes.GetFloat("aimingAccuracy", 0f));
		// spread is 0, so this product and randYaw are 0, and the aim stays on the caster's pitch
		// and yaw.
		double randPitch = ((TreeAttribute)((Entity)entityPlayer).WatchedAttributes).GetDouble("aimingRandPitch", 1.0) * (double)inaccuracy * (0.75 * (double)spread);
		double randYaw = ((TreeAttribute)((Entity)entityPlayer).WatchedAttributes).GetDouble("aimingRandYaw", 1.0) * (double)inaccuracy * (0.75 * (double)spread);
		Vec3d eyePos = ((Entity)entityPlayer).Pos.XYZ.Add(0.0, (double)((Entity)entityPlayer).LocalEyePos.Y - 0.05, 0.0);
		// The step one block ahead of the eye point is a unit direction, and scaling it by 0.5
		// sets the launch motion to length 0.5.
		Vec3d velocity = (eyePos.AheadCopy(1.0, ((Entity)entityPlayer).Pos.Pitch + randPitch, ((Entity)entityPlayer).Pos.Yaw + randYaw) - eyePos) * 0.5f;
		// The spawn point is 0.21 behind the caster, raised to eye height less 0.05.
		Vec3d spawnPos = byEntity.Pos.BehindCopy(0.21).XYZ.Add(0.0, byEntity.LocalEyePos.Y - 0.05, 0.0);
		entityProjectileSpellRustOrbRM.Pos.SetPos(spawnPos);
		entityProjectileSpellRustOrbRM.Pos.Motion.Set(velocity);
		entityProjectileSpellRustOrbRM.Pos.SetFrom(entityProjectileSpellRustOrbRM.Pos);
		entityProjectileSpellRustOrbRM.World = ((Entity)entityPlayer).World;
		((Entity)entityPlayer).World.SpawnEntity((Entity)entityProjectileSpellRustOrbRM);
		((Entity)entityPlayer).StartAnimation("throw");
		// Mana is spent last, only after the orb is in the world; the scroll flag is passed
		// through.
		ConsumeManaForSpell(entityPlayer, base.Id, isspellscrollIn);
	}

	public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
	{
		return true;
	}
}
