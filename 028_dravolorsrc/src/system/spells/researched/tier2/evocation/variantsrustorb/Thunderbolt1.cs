/*
 * Sends a lightning orb from a player when the cast ends. The constructor fixes light essence, the
 * evocation school, the lightning element and the thunderbolt1 config cost, time, damage and
 * range. OnCastStop needs a player caster. It plays a launch sound for that player and a
 * server-side completion sound, then creates the lightning orb entity and gives it the modified
 * damage, the held stack and the element. It places the orb just behind the caster at eye height,
 * moving along the view, then spawns it, starts the throw animation and only then takes mana.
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

public class Thunderbolt1 : SpellBase
{
	public Thunderbolt1()
		: base(ESpellNames.thunderbolt1.ToString())
	{
		Tier = 2;
		EssenceType = ESpellEssenceType.light.ToString();
		School = ESpellSchool.evocation.ToString();
		Element = EnumMagicElement.lightning.ToString();
		ManaCost = DravoLor.configSpell.THUNDERBOLT1_BASE_MANACOST;
		CastTime = DravoLor.configSpell.THUNDERBOLT1_BASE_CASTTIME;
		Damage = DravoLor.configSpell.THUNDERBOLT1_BASE_DAMAGE;
		Range = DravoLor.configSpell.THUNDERBOLT1_BASE_RANGE;
		MoveWhileCasting = true;
		ResearchableBySpellforge = false;
		RunParticlesCasting = EParticleSpellEffects.castinglightattacklightning.ToString();
		// School is read here, so it must be assigned first; the result is the evocation
		// completion sound in the effects folder.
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
		// Non-player casters return at once: no orb, no sound, no mana cost.
		if (!(byEntity is EntityPlayer entityPlayer))
		{
			return;
		}
		float modifiedDamage = GetModifiedDamage(entityPlayer, base.Id);
		IPlayer player = ((Entity)entityPlayer).World.PlayerByUid(entityPlayer.PlayerUID);
		((Entity)entityPlayer).World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), (Entity)entityPlayer, player, false, 8f, 1f);
		// The completion sound is played only on the server, at the caster's coordinates, with no
		// player excluded.
		if (EnumAppSideExtensions.IsServer(((Entity)entityPlayer).World.Side))
		{
			((Entity)entityPlayer).World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, ((Entity)entityPlayer).Pos.X, ((Entity)entityPlayer).Pos.Y, ((Entity)entityPlayer).Pos.Z, (IPlayer)null, 1f, 16f, 0.5f);
		}
		// Lightning gives the entity code "dravolor:spellprojectilerustorb-tier1-lightning".
		EntityProperties entityType = ((Entity)entityPlayer).World.GetEntityType(new AssetLocation("dravolor:spellprojectilerustorb-tier1-" + Element.ToLower()));
		EntityProjectileSpellRustOrbRM entityProjectileSpellRustOrbRM = ((Entity)entityPlayer).World.ClassRegistry.CreateEntity(entityType) as EntityProjectileSpellRustOrbRM;
		entityProjectileSpellRustOrbRM.FiredBy = entityPlayer;
		entityProjectileSpellRustOrbRM.Damage = modifiedDamage;
		// The orb keeps a reference to the stack in the casting slot.
		entityProjectileSpellRustOrbRM.ProjectileStack = slot.Itemstack;
		entityProjectileSpellRustOrbRM.Element = Element;
		float spread = 0f;
		// Missing aimingAccuracy gives 1; accuracy 0.5 gives 0.5; full accuracy is clamped to
		// 0.001.
		float inaccuracy = Math.Max(0.001f, 1f - byEntity.Attributes.GetFloat("aimingAccuracy", 0f));
		// Since spread is 0, the pitch and yaw offsets are 0 and the aim is the caster's exact
		// view.
		double randPitch = ((TreeAttribute)((Entity)entityPlayer).WatchedAttributes).GetDouble("aimingRandPitch", 1.0) * (double)inaccuracy * (0.75 * (double)spread);
		double randYaw = ((TreeAttribute)((Entity)entityPlayer).WatchedAttributes).GetDouble("aimingRandYaw", 1.0) * (double)inaccuracy * (0.75 * (double)spread);
		Vec3d eyePos = ((Entity)entityPlayer).Pos.XYZ.Add(0.0, (double)((Entity)entityPlayer).LocalEyePos.Y - 0.05, 0.0);
		// The unit step from the eye point toward one block ahead, times 0.5, is the starting
		// motion.
		Vec3d velocity = (eyePos.AheadCopy(1.0, ((Entity)entityPlayer).Pos.Pitch + randPitch, ((Entity)entityPlayer).Pos.Yaw + randYaw) - eyePos) * 0.5f;
		// The start point is 0.21 behind the caster and 0.05 under eye height.
		Vec3d spawnPos = byEntity.Pos.BehindCopy(0.21).XYZ.Add(0.0, byEntity.LocalEyePos.Y - 0.05, 0.0);
		entityProjectileSpellRustOrbRM.Pos.SetPos(spawnPos);
		entityProjectileSpellRustOrbRM.Pos.Motion.Set(velocity);
		entityProjectileSpellRustOrbRM.Pos.SetFrom(entityProjectileSpellRustOrbRM.Pos);
		entityProjectileSpellRustOrbRM.World = ((Entity)entityPlayer).World;
		((Entity)entityPlayer).World.SpawnEntity((Entity)entityProjectileSpellRustOrbRM);
		((Entity)entityPlayer).StartAnimation("throw");
		// Mana is spent only after the orb has spawned, with the scroll flag passed on.
		ConsumeManaForSpell(entityPlayer, base.Id, isspellscrollIn);
	}

	public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
	{
		return true;
	}
}
