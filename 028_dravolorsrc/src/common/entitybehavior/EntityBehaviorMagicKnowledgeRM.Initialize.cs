/*
 * Holds an entity's magic state and reacts to combat and death. The constructor registers every
 * mana and spell-modifier stat on a stats container owned by this behavior and creates its helper
 * systems. Initialize clears the meditation message flags and stamps the sit and tier-upgrade
 * timers with the current world time. When the entity takes damage, meditation ends unless the hit
 * is a heal; on the server the hit is then passed to the companion manager, and the owner's own
 * attacks are passed there too. Death zeroes mana, damages a player's grimoire and, on the server,
 * dismisses the active companion.
 */
using System.Collections.Generic;
using dravolor.src.common.particle;
using dravolor.src.system.effects;
using dravolor.src.system.modsystems;
using dravolor.src.system.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.common.entitybehavior
{
    public partial class EntityBehaviorMagicKnowledgeRM : EntityBehavior
    {
        //string localization information
        protected string IsMagicUnlockedTextOnly { get; } = $"entitybehavior-player-ismagicunlocked_rm";

        /// <summary>
        /// The casting-tool group and the six sanctum-slot groups below all list the same eight
        /// properties in the same order (name, mana cost, cast time, duration, damage, stats,
        /// effect, range). The casting-tool group adds a ninth key for the sanctum slot. Slot
        /// groups differ only by the slot digit inside the key string, so adding a property to one
        /// slot means adding it to all six in the same form.
        /// </summary>
        protected string CastingToolCurrentlySelectedSpellNameTextOnly { get; } = $"entitybehavior-castingtool-currentlyselectedspell-name_rm";
        protected string CastingToolCurrentlySelectedSpellManaCostTextOnly { get; } = $"entitybehavior-castingtool-currentlyselectedspell-manacost_rm";
        protected string CastingToolCurrentlySelectedSpellCastTimeTextOnly { get; } = $"entitybehavior-castingtool-currentlyselectedspell-casttime_rm";
        protected string CastingToolCurrentlySelectedSpellDurationTextOnly { get; } = $"entitybehavior-castingtool-currentlyselectedspell-duration_rm";
        protected string CastingToolCurrentlySelectedSpellDamageTextOnly { get; } = $"entitybehavior-castingtool-currentlyselectedspell-damage_rm";
        protected string CastingToolCurrentlySelectedSpellStatsTextOnly { get; } = $"entitybehavior-castingtool-currentlyselectedspell-stats_rm";
        protected string CastingToolCurrentlySelectedSpellEffectTextOnly { get; } = $"entitybehavior-castingtool-currentlyselectedspell-effect_rm";
        protected string CastingToolCurrentlySelectedSpellRangeTextOnly { get; } = $"entitybehavior-castingtool-currentlyselectedspell-range_rm";
        protected string CastingToolCurrentlySelectedSpellSanctumSlotTextOnly { get; } = $"entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm";

        /// <summary>
        /// Each getter has an initializer and no setter, so it returns the same fixed string for
        /// the life of the instance; the $ prefix has no holes, so the text is exactly as written.
        /// </summary>
        protected string MemorizedSpellFromSanctumSlot1NameTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot1-name_rm";
        protected string MemorizedSpellFromSanctumSlot1ManaCostTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot1-manacost_rm";
        protected string MemorizedSpellFromSanctumSlot1CastTimeTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot1-casttime_rm";
        protected string MemorizedSpellFromSanctumSlot1DurationTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot1-duration_rm";
        protected string MemorizedSpellFromSanctumSlot1DamageTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot1-damage_rm";
        protected string MemorizedSpellFromSanctumSlot1StatsTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot1-stats_rm";
        protected string MemorizedSpellFromSanctumSlot1EffectTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot1-effect_rm";
        protected string MemorizedSpellFromSanctumSlot1RangeTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot1-range_rm";

        protected string MemorizedSpellFromSanctumSlot2NameTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot2-name_rm";
        protected string MemorizedSpellFromSanctumSlot2ManaCostTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot2-manacost_rm";
        protected string MemorizedSpellFromSanctumSlot2CastTimeTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot2-casttime_rm";
        protected string MemorizedSpellFromSanctumSlot2DurationTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot2-duration_rm";
        protected string MemorizedSpellFromSanctumSlot2DamageTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot2-damage_rm";
        protected string MemorizedSpellFromSanctumSlot2StatsTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot2-stats_rm";
        protected string MemorizedSpellFromSanctumSlot2EffectTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot2-effect_rm";
        protected string MemorizedSpellFromSanctumSlot2RangeTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot2-range_rm";

        protected string MemorizedSpellFromSanctumSlot3NameTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot3-name_rm";
        protected string MemorizedSpellFromSanctumSlot3ManaCostTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot3-manacost_rm";
        protected string MemorizedSpellFromSanctumSlot3CastTimeTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot3-casttime_rm";
        protected string MemorizedSpellFromSanctumSlot3DurationTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot3-duration_rm";
        protected string MemorizedSpellFromSanctumSlot3DamageTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot3-damage_rm";
        protected string MemorizedSpellFromSanctumSlot3StatsTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot3-stats_rm";
        protected string MemorizedSpellFromSanctumSlot3EffectTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot3-effect_rm";
        protected string MemorizedSpellFromSanctumSlot3RangeTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot3-range_rm";

        protected string MemorizedSpellFromSanctumSlot4NameTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot4-name_rm";
        protected string MemorizedSpellFromSanctumSlot4ManaCostTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot4-manacost_rm";
        protected string MemorizedSpellFromSanctumSlot4CastTimeTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot4-casttime_rm";
        protected string MemorizedSpellFromSanctumSlot4DurationTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot4-duration_rm";
        protected string MemorizedSpellFromSanctumSlot4DamageTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot4-damage_rm";
        protected string MemorizedSpellFromSanctumSlot4StatsTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot4-stats_rm";
        protected string MemorizedSpellFromSanctumSlot4EffectTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot4-effect_rm";
        protected string MemorizedSpellFromSanctumSlot4RangeTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot4-range_rm";

        protected string MemorizedSpellFromSanctumSlot5NameTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot5-name_rm";
        protected string MemorizedSpellFromSanctumSlot5ManaCostTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot5-manacost_rm";
        protected string MemorizedSpellFromSanctumSlot5CastTimeTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot5-casttime_rm";
        protected string MemorizedSpellFromSanctumSlot5DurationTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot5-duration_rm";
        protected string MemorizedSpellFromSanctumSlot5DamageTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot5-damage_rm";
        protected string MemorizedSpellFromSanctumSlot5StatsTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot5-stats_rm";
        protected string MemorizedSpellFromSanctumSlot5EffectTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot5-effect_rm";
        protected string MemorizedSpellFromSanctumSlot5RangeTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot5-range_rm";

        protected string MemorizedSpellFromSanctumSlot6NameTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot6-name_rm";
        protected string MemorizedSpellFromSanctumSlot6ManaCostTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot6-manacost_rm";
        protected string MemorizedSpellFromSanctumSlot6CastTimeTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot6-casttime_rm";
        protected string MemorizedSpellFromSanctumSlot6DurationTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot6-duration_rm";
        protected string MemorizedSpellFromSanctumSlot6DamageTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot6-damage_rm";
        protected string MemorizedSpellFromSanctumSlot6StatsTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot6-stats_rm";
        protected string MemorizedSpellFromSanctumSlot6EffectTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot6-effect_rm";
        protected string MemorizedSpellFromSanctumSlot6RangeTextOnly { get; } = $"entitybehavior-memorizedspellfromsanctum-slot6-range_rm";

        /// <summary>
        /// Mana keys split the maximum into player, armor and researched parts next to a total,
        /// plus the current and target experience toward the next max-mana level.
        /// </summary>
        protected string CurrentManaTextOnly { get; } = $"entitybehavior-resource-currentmana_rm";
        protected string PlayerMaxManaTextOnly { get; } = $"entitybehavior-resource-playermaxmana_rm";
        protected string ArmorMaxManaTextOnly { get; } = $"entitybehavior-resource-armormaxmana_rm";
        protected string ResearchedMaxManaTextOnly { get; } = $"entitybehavior-resource-researchedmaxmana_rm";
        protected string TotalMaxManaTextOnly { get; } = $"entitybehavior-resource-totalmaxmana_rm";
        protected string CurrentExpToNextMaxManaLevelTextOnly { get; } = $"entitybehavior-resource-currentexptonextmaxmanalevel_rm";
        protected string MaxExpToNextMaxManaLevelTextOnly { get; } = $"entitybehavior-resource-maxexptonextmaxmanalevel_rm";

        protected string MeditationActiveTextOnly { get; } = $"entitybehavior-meditation-active_rm";
        protected string MeditationStabilityLossTextOnly { get; } = $"entitybehavior-meditation-stabilityloss_rm";

        protected string GenericBuffDurationModifierTextOnly { get; } = $"entitybehavior-genericmodifier-duration_rm";
        protected string GenericAttackDamageModifierTextOnly { get; } = $"entitybehavior-genericmodifier-damage_rm";
        protected string LightBuffDurationModifierTextOnly { get; } = $"entitybehavior-light-buffdurationmodifier_rm";
        protected string LightAttackDamageModifierTextOnly { get; } = $"entitybehavior-light-attackdamagemodifier_rm";
        protected string NeutralBuffDurationModifierTextOnly { get; } = $"entitybehavior-neutral-buffdurationmodifier_rm";
        protected string NeutralAttackDamageModifierTextOnly { get; } = $"entitybehavior-neutral-attackdamagemodifier_rm";
        protected string DarkBuffDurationModifierTextOnly { get; } = $"entitybehavior-dark-buffdurationmodifier_rm";
        protected string DarkAttackDamageModifierTextOnly { get; } = $"entitybehavior-dark-attackdamagemodifier_rm";
        protected string SpellHealthBarrierTextOnly { get; } = $"entitybehavior-spell-healthbarrier_rm";
        protected string IsCastingSpellTextOnly { get; } = $"entitybehavior-iscastingspell_rm";
        protected string CurrentSpellCastTimerTextOnly { get; } = $"entitybehavior-currentspellcasttimer_rm";

        /// <summary>
        /// These two keys, unlike the entitybehavior-* keys, are in the player-watchedattributes
        /// namespace and hold a name list and a duration list for buffs; the two lists pair up by
        /// position.
        /// </summary>
        protected string SavedBuffsFromLastLoginNameTextOnly { get; } = $"player-watchedattributes-bufflistname-fromlastlogout_rm";
        protected string SavedBuffsFromLastLoginDurationTextOnly { get; } = $"player-watchedattributes-bufflistduration-fromlastlogout_rm";

        protected string MagicalAchievementsTextOnly { get; } = $"entitybehavior-player-magicalachievements_rm";

        /// <summary>
        /// This is the only key here without the _rm suffix or a dashed prefix, so a search by the
        /// shared naming pattern will not find it.
        /// </summary>
        protected string MeditationInsightResearchTextOnly { get; } = $"extraResearchedMaxManaTraits";

        /// <summary>
        /// Companion keys share the player-watchedattributes prefix, except the stored-name key,
        /// which uses the singular watchedattribute.
        /// </summary>
        protected string PetIsActiveTextOnly { get; } = $"player-watchedattributes-pet-isactive_rm";
        protected string PetEntityIdTextOnly { get; } = $"player-watchedattributes-pet-entityid_rm";
        protected string PetStoredNameTextOnly { get; } = $"player-watchedattribute-pet-storedname_rm";
        protected string PetActiveTypeTextOnly { get; } = $"player-watchedattributes-pet-activetype_rm";
        protected string PetUnlockedPetsTextOnly { get; } = $"player-watchedattributes-pet-unlockedpets_rm";

        //particle system
        private readonly ParticleSystemRM ParticleSystem = new ParticleSystemRM();

        //status effects
        private readonly StatusEffectsRM StatusEffects = new StatusEffectsRM();

        //used to check where the magic unlocked trait should be stored
        public List<CharacterClass> characterClasses = new List<CharacterClass>();
        /// <summary>
        /// Maps a trait code to its Trait. It starts empty, like characterClasses, and is only
        /// filled by code that runs after construction.
        /// </summary>
        public Dictionary<string, Trait> TraitsByCode = new Dictionary<string, Trait>();

        //magic meditation system variables
        public bool SendMeditateMessage = false;
        /// <summary>
        /// Both meditation message flags are set false here and again in Initialize, so they are
        /// also false when the behavior is initialized again.
        /// </summary>
        public bool SendMeditationCreationMessage = false;

        //race variables
        private bool RunOnFirstLogin = true;
        /// <summary>
        /// The three first-login flags start true on every new instance, and Initialize never
        /// resets them. Once they are cleared they stay cleared until the behavior is created anew.
        /// </summary>
        private bool RunOnFirstLoginForFamiliar = true;
        private bool RunOnFirstLoginForBuffs = true;

        //class and trait string names used
        private string ManaChargedTraitName = "manacharged";
        /// <summary>
        /// Trait and class codes are matched as exact lowercase strings.
        /// </summary>
        private string EnlightenmentTraitName = "enlightenment";
        private string RustMageClassName = "rustmage";
        /// <summary>
        /// Key under which the character class code is read. It is kept apart from the localization
        /// keys because it has no _rm suffix.
        /// </summary>
        private string WACharacterClassStringName = "characterClass";

        /// <summary>
        /// The constructor fills in all stat keys before Initialize runs. Any code that reads or
        /// sets one of these stats by name depends on that key being registered here first.
        /// </summary>
        public EntityBehaviorMagicKnowledgeRM(Entity entity) : base(entity)
        {
            // This stats container belongs to the behavior and is built for this entity. The magic
            // stats below are registered on this container, not on the entity's own stats.
            Stats = new EntityStats(entity);

            // Every stat uses WeightedSum, so modifiers from different sources under the same stat
            // combine by adding, not multiplying. For example, +0.1 and +0.2 give +0.3 on top of
            // the base, not a product.
            Stats.Register("manaregen", EnumStatBlendType.WeightedSum);
            Stats.Register("maxmana", EnumStatBlendType.WeightedSum);

            // Only the generic group has a cast-time stat. The four school groups below register
            // only mana cost, duration, damage and stats.
            Stats.Register("genericmodifiermanacost", EnumStatBlendType.WeightedSum);
            Stats.Register("genericmodifiercasttime", EnumStatBlendType.WeightedSum);
            Stats.Register("genericmodifierduration", EnumStatBlendType.WeightedSum);
            Stats.Register("genericmodifierdamage", EnumStatBlendType.WeightedSum);
            Stats.Register("genericmodifierstats", EnumStatBlendType.WeightedSum);

            Stats.Register("evocationmodifiermanacost", EnumStatBlendType.WeightedSum);
            Stats.Register("evocationmodifierduration", EnumStatBlendType.WeightedSum);
            Stats.Register("evocationmodifierdamage", EnumStatBlendType.WeightedSum);
            Stats.Register("evocationmodifierstats", EnumStatBlendType.WeightedSum);

            Stats.Register("alterationmodifiermanacost", EnumStatBlendType.WeightedSum);
            Stats.Register("alterationmodifierduration", EnumStatBlendType.WeightedSum);
            Stats.Register("alterationmodifierdamage", EnumStatBlendType.WeightedSum);
            Stats.Register("alterationmodifierstats", EnumStatBlendType.WeightedSum);

            Stats.Register("incantationmodifiermanacost", EnumStatBlendType.WeightedSum);
            Stats.Register("incantationmodifierduration", EnumStatBlendType.WeightedSum);
            Stats.Register("incantationmodifierdamage", EnumStatBlendType.WeightedSum);
            Stats.Register("incantationmodifierstats", EnumStatBlendType.WeightedSum);

            // Conjuration is the only school with an extra stat beyond the four shared ones, a
            // bonus time-to-live.
            Stats.Register("conjurationbonustimetolive", EnumStatBlendType.WeightedSum);
            Stats.Register("conjurationmodifiermanacost", EnumStatBlendType.WeightedSum);
            Stats.Register("conjurationmodifierduration", EnumStatBlendType.WeightedSum);
            Stats.Register("conjurationmodifierdamage", EnumStatBlendType.WeightedSum);
            Stats.Register("conjurationmodifierstats", EnumStatBlendType.WeightedSum);
            // These two stats sit after the conjuration group but are not per-school: one covers
            // spells at no mana cost in general, the other scales meditation stability loss.
            Stats.Register("genericbonusnospellmanacost", EnumStatBlendType.WeightedSum);
            Stats.Register("meditationstabilitylossmodifier", EnumStatBlendType.WeightedSum);

            // Both are registered as weighted sums even though the names read like on/off flags,
            // so any holder must treat their blended value as a number.
            Stats.Register("immunitytorustsickness", EnumStatBlendType.WeightedSum);

            Stats.Register("grantspassiveskillclairvoyance", EnumStatBlendType.WeightedSum);

            // Light, neutral and dark each get a buff-duration and an attack-damage modifier.
            // Their names pair with the matching *TextOnly keys above.
            Stats.Register("lightbuffdurationmodifier", EnumStatBlendType.WeightedSum);
            Stats.Register("lightattackdamagemodifier", EnumStatBlendType.WeightedSum);
            Stats.Register("neutralbuffdurationmodifier", EnumStatBlendType.WeightedSum);
            Stats.Register("neutralattackdamagemodifier", EnumStatBlendType.WeightedSum);
            Stats.Register("darkbuffdurationmodifier", EnumStatBlendType.WeightedSum);
            Stats.Register("darkattackdamagemodifier", EnumStatBlendType.WeightedSum);

            // Created with new, so each behavior instance has its own copy rather than one shared
            // copy.
            ModSystemWearableMagicStats = new ModSystemWearableMagicStatsRM();

            // Looked up through entity.Api at construction time, so the entity's Api must already
            // be set when the behavior is built.
            tempStabilitySystem = entity.Api.ModLoader.GetModSystem<SystemTemporalStability>();

            SpellcastingModifiersRM = new SpellcastingModifierSystemRM();
        }

        /// <summary>
        /// Calls base first, so type attributes are applied before the meditation state is reset.
        /// </summary>
        public override void Initialize(EntityProperties properties, JsonObject typeAttributes)
        {
            base.Initialize(properties, typeAttributes);

            SendMeditateMessage = false;
            SendMeditationCreationMessage = false;
            // Resetting the counter together with both flags keeps an initialized behavior from
            // carrying a half-sent meditation message from earlier state.
            MeditationCreationCounter = 0;

            // Both timers are set to the world's current elapsed milliseconds. Any interval later
            // measured from them starts now, not from zero; left at 0 in a world at 500000 ms,
            // such an interval would already read 500 seconds.
            lastSitTimerTotalMs = entity.World.ElapsedMilliseconds;
            lastMagicTierUpgradeTotalMs = entity.World.ElapsedMilliseconds;
        }

        public override string PropertyName()
        {
            // Returns the behavior's registered property name, used to look this behavior up on
            // the entity.
            return NAME;
        }

        public override void OnEntityReceiveDamage(DamageSource damageSource, ref float damage)
        {
            // Base runs first; damage is passed by ref, so the value used below is whatever it
            // holds after that call.
            base.OnEntityReceiveDamage(damageSource, ref damage);

            // Meditation breaks on any non-heal hit, whatever the damage amount, so a hit of 0
            // damage still stops it.
            if (MeditationActive)
            {

                // This return also skips the companion forwarding below. A heal taken while
                // meditating is never forwarded, but a heal taken while not meditating reaches
                // that code.
                if (damageSource != null && damageSource.Type == EnumDamageType.Heal) { return; }

                MeditationActive = false;
                // Resetting the sit timer here makes any wait measured from it start again from
                // the moment meditation was broken.
                lastSitTimerTotalMs = entity.World.ElapsedMilliseconds;
                RMUtilities.ServerToPlayerSendMessage(entity as EntityPlayer, "msg-world-meditationstop");

            }

            // Server-only: forward incoming damage to the owner's companion
            if (entity.Api.Side != EnumAppSide.Server || damageSource == null) { return; }
            // Non-player entities, and players whose Player is not a server player, stop here, so
            // only a player's server-side hits reach the companion manager.
            var ownerPlayer = entity as EntityPlayer;
            if (ownerPlayer?.Player is not IServerPlayer ownerIServerPlayer) { return; }
            // Passes the damage as it stands at this point in the call, after base and any earlier
            // changes to the ref value.
            src.common.entity.companion.CompanionManagerRM.HandleOwnerDamaged(ownerIServerPlayer, damageSource, damage);
        }

        public override void DidAttack(DamageSource source, EntityAgent targetEntity, ref EnumHandling handled)
        {
            // Base is called first on both sides; only the forwarding below is limited to the
            // server.
            base.DidAttack(source, targetEntity, ref handled);

            // Server-only: forward owner's melee attack to their companion as a PCT trigger
            if (entity.Api.Side != EnumAppSide.Server) { return; }
            // Same owner check as in OnEntityReceiveDamage: the entity must be a player whose
            // Player is a server player.
            var ownerPlayer = entity as EntityPlayer;
            if (ownerPlayer?.Player is not IServerPlayer ownerIServerPlayer) { return; }
            // An attack with no target entity is not forwarded.
            if (targetEntity == null) { return; }
            // The attack is always forwarded with a fixed value of 1, no matter how much damage
            // the attack did.
            src.common.entity.companion.CompanionManagerRM.HandleOwnerAttackedEntity(ownerIServerPlayer, targetEntity, 1f);
        }

        public override void OnEntityDeath(DamageSource damageSourceForDeath)
        {
            // Base death handling runs before the mana reset and grimoire damage.
            base.OnEntityDeath(damageSourceForDeath);

            //reset mana when entity dies
            CurrentMana = 0;

            if (entity is not EntityPlayer plr) { return; }

            // The grimoire is damaged on both sides, because this call comes before the client
            // check below; only the companion dismissal is server-only.
            DamageGrimoireFromDeath(plr);

            // Companion cleanup: dismiss the active companion on the server side.
            if (entity.Api.Side.IsClient()) { return; }

            // The server player is found by UID through the world rather than through plr.Player,
            // and dismissal is skipped if no server player comes back.
            var serverPlayer = entity.World.PlayerByUid(plr.PlayerUID) as IServerPlayer;
            if (serverPlayer == null) { return; }

            // With no active companion there is nothing to dismiss.
            var companion = src.common.entity.companion.CompanionManagerRM.GetActiveCompanion(serverPlayer);
            if (companion == null) { return; }

            // The dismissal call is given both the player and the companion it found, so it acts
            // on the companion that was active at death.
            src.common.entity.companion.CompanionManagerRM.TryDismissCompanion(serverPlayer, companion);
        }
    }
}
