/*
 * Defines four tier-two evocation spells whose code is the same apart from their element, essence,
 * casting particles and the config values their constructors read from DravoLor.configSpell. Each
 * constructor sets the spell's stats once. Nothing happens at cast start or on each step. When a
 * player's cast stops, OnCastStop reads the damage and plays sounds. It then builds a rust-nova
 * projectile whose entity code comes from the element, places it just behind the caster and spawns
 * it. Last, it plays the throw animation and charges mana. Casts by entities that are not players
 * do nothing.
 */
using dravolor.src.common.entity.projectile;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
namespace dravolor.src.system.spells.researched.tier2.evocation.variantsrustnova
{
    /// <summary>
    /// Arcane variant with dark essence; it spawns the rust-nova projectile type whose code ends in
    /// "-arcane".
    /// </summary>
    public class ArcaneExplosion1 : SpellBase
    {
        /// <summary>
        /// The spell name is the enum member's text, here "arcaneexplosion1". Cost, cast time,
        /// damage and range are read from the config once, when the instance is built.
        /// </summary>
        public ArcaneExplosion1() : base(ESpellNames.arcaneexplosion1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.evocation.ToString();
            Element = EnumMagicElement.arcane.ToString();
            ManaCost = DravoLor.configSpell.ARCANEEXPLOSION1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.ARCANEEXPLOSION1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.ARCANEEXPLOSION1_BASE_DAMAGE;
            Range = DravoLor.configSpell.ARCANEEXPLOSION1_BASE_RANGE;
            MoveWhileCasting = true;
            ResearchableBySpellforge = false;
            RunParticlesCasting = EParticleSpellEffects.castingdarkattackarcane.ToString();
            // Built from School, which this constructor has just set to evocation, so it resolves
            // to "dravolor:sounds/effects/castcomplete-evocation.ogg".
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }
        /// <summary>
        /// Empty, so nothing is prepared when the cast begins; OnCastStop gathers everything it
        /// needs itself.
        /// </summary>
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }
        /// <summary>
        /// Returns false on every call without reading its arguments; the spell's effect comes only
        /// from OnCastStop.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }
        /// <summary>
        /// Runs the whole spell. Damage is computed before the projectile is built so it carries
        /// the modified value. The entity's World is assigned before SpawnEntity. Mana is taken
        /// last, after the projectile is in the world. The prism flags and
        /// durationleftafterlogoutIn are not read.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            // A caster that is not a player falls through, with no sound, no projectile and no
            // mana cost.
            if (byEntity is EntityPlayer)
            {
                EntityPlayer? entityplayer = byEntity as EntityPlayer;
                // The projectile's damage comes from GetModifiedDamage for this spell's Id, not
                // straight from the Damage field.
                float damage = GetModifiedDamage(entityplayer, Id);
                // The player looked up here is passed as the dual-call player for the sound that
                // follows.
                IPlayer? player = byEntity.World.PlayerByUid(entityplayer.PlayerUID);
                // Sound attached to the caster entity with pitch not randomized, range 8 and
                // volume 1; it plays on whichever side runs this method.
                byEntity.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), entityplayer, player, false, 8, 1);
                // The completion sound plays only on the server, at the caster's coordinates, with
                // pitch 1, range 16, volume 0.5 and no dual-call player.
                if (byEntity.World.Side.IsServer())
                {
                    byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null, 1.0f, 16, 0.5f);
                }
                // The entity code is built from the element: "arcane" gives
                // "dravolor:spellprojectilerustnova-tier1-arcane". That type has to produce an
                // EntityProjectileSpellRustNovaRM for the assignments below.
                EntityProperties entityType = byEntity.World.GetEntityType(new AssetLocation("dravolor:spellprojectilerustnova-tier1-" + Element.ToLower()));
                EntityProjectileSpellRustNovaRM? entity = byEntity.World.ClassRegistry.CreateEntity(entityType) as EntityProjectileSpellRustNovaRM;
                entity.FiredBy = entityplayer;
                entity.Damage = damage;
                // The casting item's stack goes to the projectile as its ProjectileStack; the slot
                // itself is not changed here.
                entity.ProjectileStack = slot.Itemstack;
                entity.Element = Element;
                // Start point: a copy of the caster's position moved 0.21 back along their facing
                // and raised 0.25 on Y, so the caster's own position stays unchanged. Only the
                // position is set; no motion vector is assigned before spawning.
                entity.Pos.SetPos(entityplayer.Pos.BehindCopy(0.21).XYZ.Add(0.0, 0.25, 0.0));
                // ServerPos is copied from Pos so both positions match when the entity is spawned.
                entity.ServerPos.SetFrom(entity.Pos);
                entity.World = entityplayer.World;
                entityplayer.World.SpawnEntity(entity);
                entityplayer.StartAnimation("throw");
                // Mana is charged only once the projectile has spawned; isspellscrollIn is passed
                // through to the cost calculation.
                ConsumeManaForSpell(entityplayer, Id, isspellscrollIn);
            }
        }
        /// <summary>
        /// Returns true for every cancelReason and does nothing else.
        /// </summary>
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
    /// <summary>
    /// Lightning variant with light essence; its cast handlers match ArcaneExplosion1 line for
    /// line.
    /// </summary>
    public class Electrocute1 : SpellBase
    {
        public Electrocute1() : base(ESpellNames.electrocute1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.evocation.ToString();
            Element = EnumMagicElement.lightning.ToString();
            ManaCost = DravoLor.configSpell.ELECTROCUTE1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.ELECTROCUTE1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.ELECTROCUTE1_BASE_DAMAGE;
            Range = DravoLor.configSpell.ELECTROCUTE1_BASE_RANGE;
            MoveWhileCasting = true;
            ResearchableBySpellforge = false;
            // The particle set name pairs light essence with the lightning element.
            RunParticlesCasting = EParticleSpellEffects.castinglightattacklightning.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }
        /// <summary>
        /// Same order as ArcaneExplosion1: player check, modified damage, sounds, spawn 0.21 behind
        /// and 0.25 up, throw animation, mana.
        /// </summary>
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer? entityplayer = byEntity as EntityPlayer;
                float damage = GetModifiedDamage(entityplayer, Id);
                IPlayer? player = byEntity.World.PlayerByUid(entityplayer.PlayerUID);
                byEntity.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), entityplayer, player, false, 8, 1);
                if (byEntity.World.Side.IsServer())
                {
                    byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null, 1.0f, 16, 0.5f);
                }
                // Element lowercases to "lightning", giving
                // "dravolor:spellprojectilerustnova-tier1-lightning".
                EntityProperties entityType = byEntity.World.GetEntityType(new AssetLocation("dravolor:spellprojectilerustnova-tier1-" + Element.ToLower()));
                EntityProjectileSpellRustNovaRM? entity = byEntity.World.ClassRegistry.CreateEntity(entityType) as EntityProjectileSpellRustNovaRM;
                entity.FiredBy = entityplayer;
                entity.Damage = damage;
                entity.ProjectileStack = slot.Itemstack;
                entity.Element = Element;
                entity.Pos.SetPos(entityplayer.Pos.BehindCopy(0.21).XYZ.Add(0.0, 0.25, 0.0));
                entity.ServerPos.SetFrom(entity.Pos);
                entity.World = entityplayer.World;
                entityplayer.World.SpawnEntity(entity);
                entityplayer.StartAnimation("throw");
                ConsumeManaForSpell(entityplayer, Id, isspellscrollIn);
            }
        }
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Accepts every cancellation without checking the reason.
            return true;
        }
    }
    /// <summary>
    /// Frost variant with dark essence; cast code identical to the other rust-nova spells here.
    /// </summary>
    public class IceStrike1 : SpellBase
    {
        public IceStrike1() : base(ESpellNames.icestrike1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.dark.ToString();
            School = ESpellSchool.evocation.ToString();
            Element = EnumMagicElement.frost.ToString();
            ManaCost = DravoLor.configSpell.ICESTRIKE1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.ICESTRIKE1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.ICESTRIKE1_BASE_DAMAGE;
            Range = DravoLor.configSpell.ICESTRIKE1_BASE_RANGE;
            MoveWhileCasting = true;
            ResearchableBySpellforge = false;
            // The particle set name pairs dark essence with the frost element.
            RunParticlesCasting = EParticleSpellEffects.castingdarkattackfrost.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer? entityplayer = byEntity as EntityPlayer;
                float damage = GetModifiedDamage(entityplayer, Id);
                IPlayer? player = byEntity.World.PlayerByUid(entityplayer.PlayerUID);
                byEntity.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), entityplayer, player, false, 8, 1);
                if (byEntity.World.Side.IsServer())
                {
                    byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null, 1.0f, 16, 0.5f);
                }
                // Resolves to "dravolor:spellprojectilerustnova-tier1-frost".
                EntityProperties entityType = byEntity.World.GetEntityType(new AssetLocation("dravolor:spellprojectilerustnova-tier1-" + Element.ToLower()));
                EntityProjectileSpellRustNovaRM? entity = byEntity.World.ClassRegistry.CreateEntity(entityType) as EntityProjectileSpellRustNovaRM;
                entity.FiredBy = entityplayer;
                entity.Damage = damage;
                entity.ProjectileStack = slot.Itemstack;
                entity.Element = Element;
                // Spawned 0.21 behind the caster and 0.25 up, with no motion set here.
                entity.Pos.SetPos(entityplayer.Pos.BehindCopy(0.21).XYZ.Add(0.0, 0.25, 0.0));
                entity.ServerPos.SetFrom(entity.Pos);
                entity.World = entityplayer.World;
                entityplayer.World.SpawnEntity(entity);
                entityplayer.StartAnimation("throw");
                ConsumeManaForSpell(entityplayer, Id, isspellscrollIn);
            }
        }
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
    /// <summary>
    /// Fire variant with light essence; cast code identical to the other rust-nova spells here.
    /// </summary>
    public class Incinerate1 : SpellBase
    {
        public Incinerate1() : base(ESpellNames.incinerate1.ToString())
        {
            Tier = 2;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.evocation.ToString();
            Element = EnumMagicElement.fire.ToString();
            ManaCost = DravoLor.configSpell.INCINERATE1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.INCINERATE1_BASE_CASTTIME;
            Damage = DravoLor.configSpell.INCINERATE1_BASE_DAMAGE;
            Range = DravoLor.configSpell.INCINERATE1_BASE_RANGE;
            MoveWhileCasting = true;
            ResearchableBySpellforge = false;
            // The particle set name pairs light essence with the fire element.
            RunParticlesCasting = EParticleSpellEffects.castinglightattackfire.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer? entityplayer = byEntity as EntityPlayer;
                float damage = GetModifiedDamage(entityplayer, Id);
                IPlayer? player = byEntity.World.PlayerByUid(entityplayer.PlayerUID);
                byEntity.World.PlaySoundAt(new AssetLocation("dravolor:sounds/energyball-bounce"), entityplayer, player, false, 8, 1);
                if (byEntity.World.Side.IsServer())
                {
                    byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null, 1.0f, 16, 0.5f);
                }
                // Resolves to "dravolor:spellprojectilerustnova-tier1-fire".
                EntityProperties entityType = byEntity.World.GetEntityType(new AssetLocation("dravolor:spellprojectilerustnova-tier1-" + Element.ToLower()));
                EntityProjectileSpellRustNovaRM? entity = byEntity.World.ClassRegistry.CreateEntity(entityType) as EntityProjectileSpellRustNovaRM;
                entity.FiredBy = entityplayer;
                entity.Damage = damage;
                entity.ProjectileStack = slot.Itemstack;
                entity.Element = Element;
                entity.Pos.SetPos(entityplayer.Pos.BehindCopy(0.21).XYZ.Add(0.0, 0.25, 0.0));
                entity.ServerPos.SetFrom(entity.Pos);
                entity.World = entityplayer.World;
                entityplayer.World.SpawnEntity(entity);
                entityplayer.StartAnimation("throw");
                // Mana is charged after the spawn and the throw animation, as in the other
                // variants.
                ConsumeManaForSpell(entityplayer, Id, isspellscrollIn);
            }
        }
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Accepts every cancellation without checking the reason.
            return true;
        }
    }
}
