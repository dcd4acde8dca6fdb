/*
 * Implements the shared behaviour of a companion entity bound to one player. Most of its lasting
 * state (owner, identity, name, stance, movement order, state, target, stability, tier and mana)
 * lives in WatchedAttributes, so it is saved and synced to clients. On the server, OnGameTick
 * checks ownership once a second, steps a small state machine every 250 ms and runs passive
 * healing, while the client side only toggles a lantern-holding animation. The owner side of the
 * link lives in the player's attributes as the active entity ID and companion UID, and
 * ValidateOwner removes any companion that no longer matches them. Every way out (death,
 * dismissal, unbinding, owner logout, owner mismatch) ends in Die, whose flags decide whether gear
 * drops, stability is damaged and the link is removed.
 */
using dravolor.src.common.entity.companion;
using dravolor.src.common.entitybehavior.companion;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.enums.companions;
using System;
using System.Text;
using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.common.entity
{
    public abstract partial class EntityCompanionRM : EntityAgent
    {
        private const double OWNER_CHECK_INTERVAL = 1000.0;
        private const double STATE_UPDATE_INTERVAL = 250.0;
        /// <summary>
        /// Following uses two thresholds. Beyond 4 blocks a path to the owner is requested and
        /// within 2.5 movement stops. Between them neither happens, so at 3 blocks the companion
        /// keeps doing what it was doing instead of flickering between starting and stopping.
        /// </summary>
        private const double FOLLOW_START_DISTANCE = 4.0;
        private const double FOLLOW_STOP_DISTANCE = 2.5;
        private const double TELEPORT_DISTANCE = 40.0;
        /// <summary>
        /// Checked by IsTargetWithinCombatLeash: the target must be within 30 blocks of the owner,
        /// and the companion itself within 40 blocks of the owner.
        /// </summary>
        private const double COMBAT_LEASH_DISTANCE = 30.0;
        private const double COMBAT_HARD_RETURN_DISTANCE = 40.0;

        /// <summary>
        /// Set on the first call to Die, so the teardown (drops, stability loss, despawn) runs at
        /// most once per entity even when several paths reach Die.
        /// </summary>
        private bool DeathAlreadyHandled = false;


        /// <summary>
        /// Unscaled maxMana from the entity type, captured in Initialize. Tier scaling always
        /// multiplies this value, never the current MaxMana, so scaling again does not compound.
        /// </summary>
        private float OriginalBaseMaxMana = 0f;
        private double NextOwnerCheckTime;
        private double NextStateUpdateTime;
        /// <summary>
        /// Set just before Die by the logout and the dismissal/unbinding paths. Die reads them to
        /// skip dropping gear, the death effect and stability damage; the logout flag also keeps
        /// the soul division.
        /// </summary>
        private bool DespawningForOwnerLogout;
        private bool DespawningForDismissal;
        /// <summary>
        /// Point the companion holds in Stay order. It is kept only in this field, not in
        /// WatchedAttributes, and is always copied in and out so callers never share the instance.
        /// </summary>
        private Vec3d? StayPosition;
        /// <summary>
        /// -1 marks "not captured yet"; the first ApplyCompanionTierResources stores the health
        /// behaviour's unscaled base max health here.
        /// </summary>
        private float OriginalBaseMaxHealth = -1f;

        /// <summary>
        /// Accessory inventory slot used as the left hand; slot 0 is read as the right hand.
        /// </summary>
        private const int LEFT_HAND_SLOT_ID = 1;
        private const string LANTERN_HOLD_ANIMATION = "balanced-lantern-hold";
        /// <summary>
        /// Client-only throttle for the lantern check, reusing the 250 ms state interval.
        /// </summary>
        private double NextLanternAnimationCheckMs;
        /// <summary>
        /// Shared by two methods. OnHurt pushes it 5 s ahead on real damage, and
        /// UpdatePassiveHealing uses it to schedule the next heal.
        /// </summary>
        private double NextPassiveHealTime;
        private const double PASSIVE_HEAL_INTERVAL = 1000.0;
        private const double PASSIVE_HEAL_DAMAGE_PAUSE = 5000.0;

        /// <summary>
        /// Fixed by each concrete subclass. RestoreCompanion refuses saved data whose form or
        /// calling differ from these values, and the vessel and calling item codes are built from
        /// their lowercase names.
        /// </summary>
        public abstract ECompanionFormRM CompanionForm { get; }

        public abstract ECompanionCallingRM CompanionCalling { get; }

        /// <summary>
        /// An owner exists when the stored UID is not blank; ValidateOwner removes an ownerless
        /// companion on its next check.
        /// </summary>
        public bool HasOwner => !string.IsNullOrWhiteSpace(OwnerPlayerUID);

        /// <summary>
        /// The setter ignores blank values and stores lowercase, so "ABC" is kept as "abc" and an
        /// empty value leaves the old variant in place.
        /// </summary>
        public string CompanionVariant
        {
            get => WatchedAttributes.GetString("companionvariant_rm", string.Empty);
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    return;
                }

                WatchedAttributes.SetString("companionvariant_rm", value.ToLowerInvariant());
                WatchedAttributes.MarkPathDirty("companionvariant_rm");
            }
        }

        /// <summary>
        /// Each property reads and writes one WatchedAttributes key and marks it dirty so the
        /// change is sent to clients. The getters' defaults apply only to a companion that was
        /// never initialized or restored.
        /// </summary>
        public string OwnerPlayerUID
        {
            get => WatchedAttributes.GetString("companionownerplayeruid_rm", string.Empty);
            private set
            {
                WatchedAttributes.SetString("companionownerplayeruid_rm", value);
                WatchedAttributes.MarkPathDirty("companionownerplayeruid_rm");
            }
        }

        public string CompanionUID
        {
            get => WatchedAttributes.GetString("companionuid_rm", string.Empty);
            private set
            {
                WatchedAttributes.SetString("companionuid_rm", value);
                WatchedAttributes.MarkPathDirty("companionuid_rm");
            }
        }

        public ECompanionCombatStance CombatStance
        {
            get => (ECompanionCombatStance)WatchedAttributes.GetInt("companioncombatstance_rm",
                (int)ECompanionCombatStance.Defensive);
            private set
            {
                WatchedAttributes.SetInt("companioncombatstance_rm", (int)value);
                WatchedAttributes.MarkPathDirty("companioncombatstance_rm");
            }
        }

        public ECompanionMovementOrder MovementOrder
        {
            get => (ECompanionMovementOrder)WatchedAttributes.GetInt("companionmovementorder_rm",
                (int)ECompanionMovementOrder.Follow);
            private set
            {
                WatchedAttributes.SetInt("companionmovementorder_rm", (int)value);
                WatchedAttributes.MarkPathDirty("companionmovementorder_rm");
            }
        }

        /// <summary>
        /// Defaults to Idle, which UpdateIdleState turns into Following or Staying on the first
        /// state update, according to the movement order.
        /// </summary>
        public ECompanionState CurrentState
        {
            get => (ECompanionState)WatchedAttributes.GetInt("companioncurrentstate_rm",
                (int)ECompanionState.Idle);
            private set
            {
                WatchedAttributes.SetInt("companioncurrentstate_rm", (int)value);
                WatchedAttributes.MarkPathDirty("companioncurrentstate_rm");
            }
        }

        /// <summary>
        /// 0 means no target. GetCurrentTarget also resets it to 0 on the server once the entity is
        /// gone or dead.
        /// </summary>
        public long CurrentTargetEntityID
        {
            get => WatchedAttributes.GetLong("companioncurrenttargetentityid_rm", 0L);
            private set
            {
                WatchedAttributes.SetLong("companioncurrenttargetentityid_rm", value);
                WatchedAttributes.MarkPathDirty("companioncurrenttargetentityid_rm");
            }
        }

        public string CompanionName
        {
            get => WatchedAttributes.GetString("companionname_rm", string.Empty);
            private set
            {
                WatchedAttributes.SetString("companionname_rm", value ?? string.Empty);
                WatchedAttributes.MarkPathDirty("companionname_rm");
            }
        }

        public int SoulStabilityCurrent
        {
            get => WatchedAttributes.GetInt("companionsoulstabilitycurrent_rm", 0);
            private set
            {
                WatchedAttributes.SetInt("companionsoulstabilitycurrent_rm", value);
                WatchedAttributes.MarkPathDirty("companionsoulstabilitycurrent_rm");
            }
        }

        /// <summary>
        /// The default of 3, like the tier default of 1, only matters before
        /// LoadCompanionProgressionFromPlayer or SyncSoulStability has written real values.
        /// </summary>
        public int SoulStabilityMaximum
        {
            get => WatchedAttributes.GetInt("companionsoulstabilitymaximum_rm", 3);
            private set
            {
                WatchedAttributes.SetInt("companionsoulstabilitymaximum_rm", value);
                WatchedAttributes.MarkPathDirty("companionsoulstabilitymaximum_rm");
            }
        }

        public int CompanionTier
        {
            get => WatchedAttributes.GetInt("companiontier_rm", 1);
            private set
            {
                WatchedAttributes.SetInt("companiontier_rm", value);
                WatchedAttributes.MarkPathDirty("companiontier_rm");
            }
        }

        /// <summary>
        /// Mana is kept in the entity's own attributes. MaxMana is the tier-scaled value, and
        /// CurrentMana is clamped to it by the restore and tier methods.
        /// </summary>
        public float CurrentMana
        {
            get => WatchedAttributes.GetFloat("companioncurrentmana_rm", 0.0f);
            private set
            {
                WatchedAttributes.SetFloat("companioncurrentmana_rm", value);
                WatchedAttributes.MarkPathDirty("companioncurrentmana_rm");
            }
        }

        public float MaxMana
        {
            get => WatchedAttributes.GetFloat("companionmaximummana_rm", 0.0f);
            private set
            {
                WatchedAttributes.SetFloat("companionmaximummana_rm", value);
                WatchedAttributes.MarkPathDirty("companionmaximummana_rm");
            }
        }

        public override void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d)
        {
            base.Initialize(properties, api, InChunkIndex3d);

            // Reads maxMana from the entity type's attributes, or 0 when absent. The tier
            // multiplier is applied later by ApplyCompanionTierResources, so until then mana is
            // unscaled and full.
            OriginalBaseMaxMana = properties.Attributes?["maxMana"].AsFloat(0f) ?? 0f;
            MaxMana = Math.Max(0f, OriginalBaseMaxMana);
            CurrentMana = MaxMana;
        }

        /// <summary>
        /// Binds a freshly spawned companion to its player on the server. It does nothing when the
        /// companion already has an owner, so it runs at most once per entity.
        /// </summary>
        public void InitializeCompanion(IServerPlayer player)
        {
            if (Api.Side != EnumAppSide.Server || player?.Entity == null || HasOwner)
            {
                return;
            }

            OwnerPlayerUID = player.PlayerUID;

            // Identity and name are reused from the player's saved attributes, so a companion
            // summoned again keeps its UID and name.
            string savedCompanionUID = player.Entity.WatchedAttributes.GetString("savedcompanionuid_rm", string.Empty);
            string savedCompanionName =
                player.Entity.WatchedAttributes.GetString("savedcompanionname_rm", string.Empty);

            // A new UID is a GUID in "N" format: 32 hex digits with no dashes.
            CompanionUID = string.IsNullOrWhiteSpace(savedCompanionUID)
                ? Guid.NewGuid().ToString("N")
                : savedCompanionUID;

            CompanionName = string.IsNullOrWhiteSpace(savedCompanionName)
                ? GetDefaultCompanionName()
                : savedCompanionName;

            // No saved UID means this player has never had a companion. Progression is therefore
            // seeded on the player (stability 3 of 3, tier 1) before
            // LoadCompanionProgressionFromPlayer reads it back.
            bool isFirstCompanion = string.IsNullOrWhiteSpace(savedCompanionUID);
            if (isFirstCompanion)
            {
                player.Entity.WatchedAttributes.SetInt("savedcompanionsoulstabilitycurrent_rm", 3);
                player.Entity.WatchedAttributes.SetInt("savedcompanionsoulstabilitymaximum_rm", 3);
                player.Entity.WatchedAttributes.SetInt("savedcompaniontier_rm", 1);
                player.Entity.WatchedAttributes.MarkPathDirty("savedcompanionsoulstabilitycurrent_rm");
                player.Entity.WatchedAttributes.MarkPathDirty("savedcompanionsoulstabilitymaximum_rm");
                player.Entity.WatchedAttributes.MarkPathDirty("savedcompaniontier_rm");
            }

            // Progression must be loaded before tier resources are applied, because the tier picks
            // the health and mana multipliers; passing true fills both to the new maximum.
            LoadCompanionProgressionFromPlayer(player);
            ApplyCompanionTierResources(true);
            UpdateCompanionNameTag();

            // A new companion always starts defensive and following, whatever stance an earlier
            // one had.
            CombatStance = ECompanionCombatStance.Defensive;
            MovementOrder = ECompanionMovementOrder.Follow;
            CurrentState = ECompanionState.Following;

            // Form, calling and variant are written to watched attributes and marked dirty so they
            // reach clients.
            WatchedAttributes.SetInt("companionform_rm", (int)CompanionForm);
            WatchedAttributes.SetInt("companioncalling_rm", (int)CompanionCalling);
            WatchedAttributes.SetString("companionvariant_rm", CompanionVariant);
            WatchedAttributes.MarkPathDirty("companionform_rm");
            WatchedAttributes.MarkPathDirty("companioncalling_rm");
            WatchedAttributes.MarkPathDirty("companionvariant_rm");

            // Points the player's active-companion attributes at this entity, so ValidateOwner
            // accepts it and any older companion still in the world fails its own check.
            LinkToPlayer(player);

            CompanionManagerRM.SaveCompanion(player, this, false);
            LinkToPlayer(player);
        }

        /// <summary>
        /// Copies tier and stability from the owner's saved attributes. Tier is clamped to 1–3, and
        /// the maximum comes from CompanionManagerRM for that clamped tier, not from the player.
        /// Current stability defaults to that maximum and is clamped to 0..maximum, so a saved tier
        /// of 5 is read as 3 and an oversized current value is cut down.
        /// </summary>
        private void LoadCompanionProgressionFromPlayer(IServerPlayer player)
        {
            if (Api.Side != EnumAppSide.Server || player?.Entity == null)
            {
                return;
            }

            int savedTier = player.Entity.WatchedAttributes.GetInt("savedcompaniontier_rm", 1);
            savedTier = GameMath.Clamp(savedTier, 1, 3);

            int savedMaximum = CompanionManagerRM.GetMaximumSoulStability(savedTier);
            int savedCurrent =
                player.Entity.WatchedAttributes.GetInt("savedcompanionsoulstabilitycurrent_rm", savedMaximum);

            CompanionTier = savedTier;
            SoulStabilityMaximum = savedMaximum;
            SoulStabilityCurrent = GameMath.Clamp(savedCurrent, 0, savedMaximum);
        }

        /// <summary>
        /// Ends the companion for every cause: real death, dismissal, unbinding, owner logout or a
        /// failed owner check.
        /// </summary>
        public override void Die(EnumDespawnReason reason = EnumDespawnReason.Death, DamageSource damageSourceForDeath = null)
        {
            // Any later call, including one reached again during the despawn below, returns at
            // once.
            if (DeathAlreadyHandled)
            {
                return;
            }

            DeathAlreadyHandled = true;

            // Clients only remove their own copy; all game effects run on the server.
            if (Api.Side.IsClient())
            {
                base.Die(EnumDespawnReason.Removed, damageSourceForDeath);
                return;
            }

            ClearCurrentTarget();
            StopCompanionMovement();

            // Only a real death records Dead; every removal path records Dismissed.
            if (reason == EnumDespawnReason.Death)
            {
                CurrentState = ECompanionState.Dead;
            }
            else
            {
                CurrentState = ECompanionState.Dismissed;
            }

            // Logout and dismissal skip the drops and the death effect. UnbindVessel drops
            // everything itself before setting the dismissal flag, so nothing is dropped twice; an
            // ownerless removal from ValidateOwner sets neither flag and does drop.
            if (!DespawningForOwnerLogout && !DespawningForDismissal)
            {
                DropCompanionInventory();
                DropRideableAccessories();

                Vec3d effectPosition = Pos.XYZ.Clone();
                // The effect is placed a quarter of the collision box height above the companion's
                // feet.
                effectPosition.Y += CollisionBox.YSize / 4.0;

                RMHelpers.SendPacketShaderWorldEffect(World,
                    effectPosition,
                    Pos.Dimension,
                    EShaderWorldEffectType.AnimusDeath,
                    new Vec4f(0.23f, 0.13f, 0.04f, 1),
                    new Vec4f(0.72f, 0.20f, 0.90f, 1),
                    1000f, 0.25f, 64);
            }

            IServerPlayer owner = GetOwner();
            if (owner != null)
            {
                ReadOwnerLink(owner.Entity?.WatchedAttributes, out bool namesThis, out bool noLink);
                bool linkedToOther = !noLink && !namesThis;

                // Stability damage of 1 and clearing the saved body only happen when neither flag
                // is set and the owner's link does not name another companion.
                if (!DespawningForOwnerLogout && !DespawningForDismissal && !linkedToOther)
                {
                    CompanionManagerRM.DamageSoulStability(owner, this, 1);
                    CompanionManagerRM.ClearSavedCompanionBody(owner);
                }

                // Dismissal and unbinding also remove the soul division; only logout, or a link
                // that names another companion, keeps it.
                if (!DespawningForOwnerLogout && !linkedToOther)
                {
                    CompanionManagerRM.RemoveSoulDivision(owner);
                }

                // UnlinkFromPlayer clears the player's link only while it still names this entity
                // and UID.
                UnlinkFromPlayer(owner);
            }

            // The despawn always uses the Removed reason, whatever reason Die received; the
            // original damage source is passed along.
            EntityDespawnData despawn = new EntityDespawnData()
            {
                Reason = EnumDespawnReason.Removed,
                DamageSourceForDeath = damageSourceForDeath
            };

            IServerWorldAccessor serverWorld = World as IServerWorldAccessor;
            if (serverWorld != null)
            {
                serverWorld.DespawnEntity(this, despawn);
            }
            else
            {
                base.Die(EnumDespawnReason.Removed, damageSourceForDeath);
            }
        }

        /// <summary>
        /// Runs after the base handling. On the server, real damage postpones passive healing and
        /// lets a defensive companion take its attacker as target.
        /// </summary>
        public override void OnHurt(DamageSource damageSource, float damage)
        {
            base.OnHurt(damageSource, damage);

            if (Api.Side != EnumAppSide.Server)
            {
                return;
            }

            // Zero or negative damage, or a missing source, changes nothing further.
            if (damage <= 0.0f || damageSource == null)
            {
                return;
            }

            // Heals do not move the timer. Example: a hit at 10000 ms means no passive heal before
            // 15000 ms.
            if (damageSource.Type != EnumDamageType.Heal)
            {
                NextPassiveHealTime = Api.World.ElapsedMilliseconds + PASSIVE_HEAL_DAMAGE_PAUSE;
            }

            // Players are never targeted because of damage they dealt, and this includes the
            // owner.
            Entity attacker = damageSource.GetCauseEntity();
            if (attacker is EntityPlayer)
            {
                return;
            }

            // Acts only in Defensive stance and only for a valid target.
            TrySetDefensiveTarget(attacker);
        }

        /// <summary>
        /// On the server, incoming damage is first reduced by an equipped shield and then passed to
        /// the base handling.
        /// </summary>
        public override bool ReceiveDamage(DamageSource damageSource, float damage)
        {
            if (Api.Side == EnumAppSide.Server && damageSource != null && damage > 0.0f &&
                damageSource.Type != EnumDamageType.Heal)
            {
                damage = ApplyShieldDamageReduction(damageSource, damage);
            }

            bool damaged = base.ReceiveDamage(damageSource, damage);

            // When a shield is held and a real, non-periodic hit landed (TicksPerDuration under 2,
            // more than 0.05 after reduction), the plain hurt animation is replaced by the one
            // GetHurtAnimation picks.
            if (damaged &&
                damageSource != null &&
                damageSource.Type != EnumDamageType.Heal &&
                damage > 0.05f && damageSource.TicksPerDuration < 2 &&
                HasShieldEquipped())
            {
                AnimManager.StopAnimation("hurt");


                this.AnimManager.StartAnimation(GetHurtAnimation());
            }

            return damaged;
        }

        /// <summary>
        /// Builds the info text. Every companion shows base text, then mana, stability and tier;
        /// calling-specific stats follow.
        /// </summary>
        public override string GetInfoText()
        {
            StringBuilder info = new StringBuilder();

            info.Append(base.GetInfoText());

            info.AppendLine(Lang.Get("Mana: {0:0}/{1:0}", CurrentMana, MaxMana));
            info.AppendLine("");
            info.AppendLine(Lang.Get("Soul Stability: {0}/{1}",
                SoulStabilityCurrent,
                SoulStabilityMaximum));

            info.AppendLine(Lang.Get("Soul Tier: {0}",
                CompanionTier));

            // Tier 2 gives (1.5 − 1) × 100 = 50 % and tier 3 gives 100 %. Tier 1 gives 0, and the
            // line is left out.
            float tierBonusPercent = (GetCompanionTierMultiplier() - 1.0f) * 100f;
            if (tierBonusPercent > 0f)
            {
                info.AppendLine(Lang.Get("  • Tier Bonus: +{0:0}% Health | Mana | Damage", tierBonusPercent));
            }

            //   ──  Servitor Stats  ───────────────────────────────────────────
            if (CompanionCalling == ECompanionCallingRM.Servitor)
            {
                // Training info appears only while a training weapon is held in either hand.
                ItemStack trainingWeapon = GetEquippedCompanionTrainingWeapon();
                if (trainingWeapon != null)
                {
                    int experience = CompanionTrainingManagerRM.GetTrainingExperience(this);
                    int experienceMaximum = CompanionTrainingManagerRM.GetTrainingExperienceMaximum(this);
                    // The training calling comes from the weapon's companiontrainingcalling
                    // attribute and has its first letter capitalised; a blank value shows as
                    // "Unknown".
                    string trainingCalling = trainingWeapon.Collectible.Attributes?[
                        "companiontrainingcalling"].AsString(string.Empty) ?? string.Empty;

                    info.AppendLine("");
                    info.AppendLine(Lang.Get("Training: {0}",
                        string.IsNullOrWhiteSpace(trainingCalling) ? "Unknown" :
                        trainingCalling.Substring(0, 1).ToUpperInvariant() + trainingCalling.Substring(1)));
                    info.AppendLine(Lang.Get("  • Experience: {0}/{1}",
                        experience, experienceMaximum));
                }
            }

            //   ──  Warrior / Warden Stats  ───────────────────────────────────
            if (CompanionCalling == ECompanionCallingRM.Warrior || CompanionCalling == ECompanionCallingRM.Warden)
            {
                float rightHandDamage = GetRightHandWeaponDamage();
                float leftHandDamage = GetLeftHandWeaponDamage();

                // Same formula as GetEffectiveMeleeDamage: two weapons count at 75 % and 50 %, a
                // single weapon at 100 %, then the tier multiplier applies. Example: right 6 and
                // left 4 give 4.5 + 2 = 6.5, which tier 2 turns into 9.75. With no weapon no melee
                // line is shown.
                if (rightHandDamage > 0f && leftHandDamage > 0f)
                {
                    float rightContribution = rightHandDamage * 0.75f;
                    float leftContribution = leftHandDamage * 0.5f;
                    float totalWeaponDamage = rightContribution + leftContribution;
                    float finalMeleeDamage = totalWeaponDamage * GetCompanionTierMultiplier();

                    info.AppendLine("");
                    info.AppendLine(Lang.Get("Melee Damage: {0:0.#}", finalMeleeDamage));
                    info.AppendLine(Lang.Get("  • Right Hand: {0:0.#} (75%) | Left Hand: {1:0.#} (50%)",
                        rightContribution, leftContribution));
                }
                else if (rightHandDamage > 0f)
                {
                    float finalMeleeDamage = rightHandDamage * GetCompanionTierMultiplier();
                    info.AppendLine("");
                    info.AppendLine(Lang.Get("Melee Damage: {0:0.#}", finalMeleeDamage));
                    info.AppendLine(Lang.Get("  • Right Hand: {0:0.#} (100%)", rightHandDamage));
                }
                else if (leftHandDamage > 0f)
                {
                    float finalMeleeDamage = leftHandDamage * GetCompanionTierMultiplier();
                    info.AppendLine("");
                    info.AppendLine(Lang.Get("Melee Damage: {0:0.#}", finalMeleeDamage));
                    info.AppendLine(Lang.Get("  • Left Hand: {0:0.#} (100%)", leftHandDamage));
                }

                // Shown as a percentage, so 0.40 reads "40%".
                float shieldReduction = GetShieldDamageReductionPercent();
                if (shieldReduction > 0f)
                {
                    info.AppendLine("");
                    info.AppendLine(Lang.Get("Shield Damage Reduction: {0:0.#}%", shieldReduction * 100f));
                }
            }

            //   ──  Mage Stats  ────────────────────────────────────────────────
            if (CompanionCalling == ECompanionCallingRM.Mage)
            {
                // Mage lines always appear; with no staff they show 5 × tier damage and the "rust"
                // element.
                float spellDamage = GetMageSpellDamage();
                string spellElement = GetMageSpellElement();
                if (!string.IsNullOrWhiteSpace(spellElement))
                {
                    spellElement = char.ToUpperInvariant(spellElement[0]) + spellElement.Substring(1);
                }

                info.AppendLine("");
                info.AppendLine(Lang.Get("Spell Damage: {0:0.#}", spellDamage));
                info.AppendLine(Lang.Get("  • Element: {0}", spellElement));
            }

            return info.ToString();
        }


        public override void OnGameTick(float dt)
        {
            base.OnGameTick(dt);

            // Dead companions skip all per-tick work after the base tick.
            if (!Alive)
            {
                return;
            }

            double elapsedMilliseconds = Api.World.ElapsedMilliseconds;

            // Runs every tick on both sides, before the side split.
            UpdateCombatStanceIdleAnimation();

            // The client branch only manages the lantern-hold animation, at most every 250 ms, and
            // always returns before any server logic.
            if (Api.Side.IsClient())
            {
                if (elapsedMilliseconds < NextLanternAnimationCheckMs)
                {
                    return;
                }

                NextLanternAnimationCheckMs =
                    elapsedMilliseconds + STATE_UPDATE_INTERVAL;

                EntityBehaviorCompanionRideableAccessoriesRM behavior =
                    GetBehavior<EntityBehaviorCompanionRideableAccessoriesRM>();

                // An inventory of one slot or fewer has no left hand, so the lantern animation is
                // stopped.
                if (behavior?.Inventory == null || behavior.Inventory.Count <= 1)
                {
                    AnimManager.StopAnimation(LANTERN_HOLD_ANIMATION);
                    return;
                }

                ItemSlot leftHandSlot = behavior.Inventory[LEFT_HAND_SLOT_ID];

                // The item counts as a lantern when the left-hand item's attachableToEntity
                // category is "lantern" or "manalantern".
                bool holdingLantern =
                    leftHandSlot != null &&
                    !leftHandSlot.Empty &&
                    (leftHandSlot.Itemstack?.Collectible?.Attributes?[
                        "attachableToEntity"]?[
                        "categoryCode"].AsString(string.Empty) == "lantern" ||
                     leftHandSlot.Itemstack?.Collectible?.Attributes?[
                        "attachableToEntity"]?[
                        "categoryCode"].AsString(string.Empty) == "manalantern");

                bool animationIsActive = AnimManager.IsAnimationActive(LANTERN_HOLD_ANIMATION);

                // Starting or stopping only on a change avoids restarting a running animation at
                // every check.
                if (holdingLantern)
                {
                    if (!animationIsActive)
                    {
                        AnimManager.StartAnimation(LANTERN_HOLD_ANIMATION);
                    }
                }
                else if (animationIsActive)
                {
                    AnimManager.StopAnimation(LANTERN_HOLD_ANIMATION);
                }

                return;
            }

            if (Api.Side != EnumAppSide.Server)
            {
                return;
            }

            // Ownership is checked once a second. A failed check has already called Die, so the
            // rest of the tick is skipped.
            if (elapsedMilliseconds >= NextOwnerCheckTime)
            {
                NextOwnerCheckTime = elapsedMilliseconds + OWNER_CHECK_INTERVAL;

                if (!ValidateOwner())
                {
                    return;
                }
            }

            // The state machine steps every 250 ms rather than every tick.
            if (elapsedMilliseconds >= NextStateUpdateTime)
            {
                NextStateUpdateTime = elapsedMilliseconds + STATE_UPDATE_INTERVAL;


                UpdateCompanionState();
            }

            // Called every tick; the method throttles itself.
            UpdatePassiveHealing(elapsedMilliseconds);
        }

        /// <summary>
        /// Returns null on the client or when no owner UID is stored. Callers treat a returned
        /// player without an entity as an owner who is not in the world.
        /// </summary>
        public IServerPlayer GetOwner()
        {
            if (Api.Side != EnumAppSide.Server || string.IsNullOrWhiteSpace(OwnerPlayerUID))
            {
                return null;
            }

            return Api.World.PlayerByUid(OwnerPlayerUID) as IServerPlayer;
        }

        /// <summary>
        /// Compares by player UID only; a null player never owns the companion.
        /// </summary>
        public bool IsOwnedBy(IServerPlayer player)
        {
            return player != null && OwnerPlayerUID == player.PlayerUID;
        }

        /// <summary>
        /// Decides whether this companion may stay in the world. With no owner it is removed
        /// through Die's drop path, since neither flag is set. With the owner absent it is removed
        /// as a logout, keeping gear and soul division. Otherwise the player's active-companion
        /// link is compared.
        /// </summary>
        private bool ValidateOwner()
        {
            if (!HasOwner)
            {
                CurrentState = ECompanionState.Dead;
                Die(EnumDespawnReason.Removed);

                return false;
            }

            IServerPlayer owner = GetOwner();

            if (owner == null || owner.Entity == null)
            {
                DespawningForOwnerLogout = true;
                CurrentState = ECompanionState.Dismissed;
                Die(EnumDespawnReason.Removed);

                return false;
            }

            ReadOwnerLink(owner.Entity.WatchedAttributes, out bool namesThis, out bool noLink);

            // The companion is accepted when the link names this exact entity and UID, or when the
            // player has no link at all. A link to any other companion means this one has been
            // replaced, so it is dismissed.
            if (namesThis || noLink)
            {
                return true;
            }

            CurrentState = ECompanionState.Dismissed;
            Die(EnumDespawnReason.Removed);

            return false;
        }

        /// <summary>
        /// Dismissed and Dead are terminal here and do nothing.
        /// </summary>
        private void UpdateCompanionState()
        {
            switch (CurrentState)
            {
                case ECompanionState.Idle:
                    UpdateIdleState();
                    break;

                case ECompanionState.Following:
                    UpdateFollowingState();
                    break;

                case ECompanionState.Staying:
                    UpdateStayingState();
                    break;

                case ECompanionState.MovingToTarget:
                    UpdateMovingToTargetState();
                    break;

                case ECompanionState.Attacking:
                    UpdateAttackingState();
                    break;

                case ECompanionState.Returning:
                    UpdateReturningState();
                    break;

                case ECompanionState.Dismissed:
                    break;

                case ECompanionState.Dead:
                    break;
            }
        }

        /// <summary>
        /// Idle is only a passing state: the next update moves to Following or Staying, according
        /// to the movement order.
        /// </summary>
        /// <summary>
        /// Keeps the idle animation of the current combat stance ("combatstance-passive",
        /// "-defensive" or "-aggressive") running and stops those of the other stances.
        /// </summary>
        private void UpdateCombatStanceIdleAnimation()
        {
            if (AnimManager == null) return;
            foreach (ECompanionCombatStance stance in Enum.GetValues(typeof(ECompanionCombatStance)))
            {
                string code = "combatstance-" + stance.ToString().ToLowerInvariant();
                bool wanted = stance == CombatStance;
                if (wanted && !AnimManager.IsAnimationActive(code)) StartAnimation(code);
                else if (!wanted && AnimManager.IsAnimationActive(code)) StopAnimation(code);
            }
        }

        private void UpdateIdleState()
        {
            if (MovementOrder == ECompanionMovementOrder.Follow)
            {
                CurrentState = ECompanionState.Following;
                return;
            }

            CurrentState = ECompanionState.Staying;
        }

        /// <summary>
        /// Switches to Staying if the order has changed; otherwise it follows the owner while the
        /// owner is in the world.
        /// </summary>
        private void UpdateFollowingState()
        {
            if (MovementOrder == ECompanionMovementOrder.Stay)
            {
                CurrentState = ECompanionState.Staying;
                return;
            }

            IServerPlayer owner = GetOwner();

            if (owner == null || owner.Entity == null)
            {
                return;
            }

            FollowOwner(owner);
        }

        /// <summary>
        /// In Stay order, movement is stopped at each update; a Follow order switches back to
        /// Following.
        /// </summary>
        private void UpdateStayingState()
        {
            if (MovementOrder == ECompanionMovementOrder.Follow)
            {
                CurrentState = ECompanionState.Following;
                return;
            }

            StopCompanionMovement();
        }

        /// <summary>
        /// In Follow order the companion is led back until within 2.5 blocks and then resumes plain
        /// following. In Stay order this state is left through FinishReturningToStay or
        /// FailReturningToStay, not here.
        /// </summary>
        private void UpdateReturningState()
        {
            if (MovementOrder == ECompanionMovementOrder.Stay)
            {
                return;
            }

            IServerPlayer owner = GetOwner();

            if (owner == null || owner.Entity == null)
            {
                return;
            }

            if (IsNearOwner(owner))
            {
                CurrentState = ECompanionState.Following;
                return;
            }

            FollowOwner(owner);
        }

        private void UpdateMovingToTargetState()
        {
        }

        private void UpdateAttackingState()
        {
        }

        /// <summary>
        /// Server only: drops any target and puts the companion back under its movement order.
        /// </summary>
        public void ReturnToMovementOrder()
        {
            if (Api.Side.IsClient())
            {
                return;
            }

            ClearCurrentTarget();

            // Follow order and a stored stay point both lead through Returning; Stay order with no
            // point simply stays where it is.
            if (MovementOrder == ECompanionMovementOrder.Follow)
            {
                CurrentState = ECompanionState.Returning;
            }
            else if (HasStayPosition())
            {
                CurrentState = ECompanionState.Returning;
            }
            else
            {
                CurrentState = ECompanionState.Staying;
            }
        }

        private double GetDistanceToOwner(IServerPlayer owner)
        {
            return Pos.XYZ.DistanceTo(owner.Entity.Pos.XYZ);
        }

        private bool IsNearOwner(IServerPlayer owner)
        {
            return GetDistanceToOwner(owner) <= FOLLOW_STOP_DISTANCE;
        }

        /// <summary>
        /// Example: at 2.0 blocks movement stops, at 6.0 a path is requested, and at 3.0 nothing
        /// changes.
        /// </summary>
        private void FollowOwner(IServerPlayer owner)
        {
            double distance = GetDistanceToOwner(owner);

            if (distance <= FOLLOW_STOP_DISTANCE)
            {
                StopCompanionMovement();
                return;
            }

            if (distance >= FOLLOW_START_DISTANCE)
            {
                PathToOwner(owner);
            }
        }

        private void PathToOwner(IServerPlayer owner)
        {
        }


        private void StopCompanionMovement()
        {
        }

        /// <summary>
        /// Returns a copy, or null when no point is set.
        /// </summary>
        public Vec3d GetStayPosition()
        {
            return StayPosition?.Clone();
        }

        public bool HasStayPosition()
        {
            return StayPosition != null;
        }

        /// <summary>
        /// Stores a copy, so later changes to the caller's vector (such as Pos.XYZ) do not move the
        /// stay point; null clears it.
        /// </summary>
        public void SetStayPosition(Vec3d position)
        {
            StayPosition = position?.Clone();
        }

        public void ClearStayPosition()
        {
            StayPosition = null;
        }

        /// <summary>
        /// True only on the server while in Stay order and the Returning state, with a stored point
        /// and no live target: the condition for walking back to the stay point.
        /// </summary>
        public bool ShouldReturnToStay()
        {
            return Api.Side == EnumAppSide.Server &&
                   MovementOrder == ECompanionMovementOrder.Stay &&
                   CurrentState == ECompanionState.Returning &&
                   HasStayPosition() &&
                   GetCurrentTarget() == null;
        }

        /// <summary>
        /// Ends a successful return to the stay point; it is ignored unless the order is still
        /// Stay.
        /// </summary>
        public void FinishReturningToStay()
        {
            if (Api.Side != EnumAppSide.Server)
            {
                return;
            }

            if (MovementOrder != ECompanionMovementOrder.Stay)
            {
                return;
            }

            ClearCurrentTarget();
            CurrentState = ECompanionState.Staying;
        }

        /// <summary>
        /// When the stay point cannot be reached, the current position becomes the new stay point
        /// and the companion stays there.
        /// </summary>
        public void FailReturningToStay()
        {
            if (Api.Side != EnumAppSide.Server)
            {
                return;
            }

            if (MovementOrder != ECompanionMovementOrder.Stay)
            {
                return;
            }

            SetStayPosition(Pos.XYZ);
            ClearCurrentTarget();
            CurrentState = ECompanionState.Staying;
        }

        /// <summary>
        /// Writes this entity's ID and UID into the owner's attributes; ValidateOwner and
        /// UnlinkFromPlayer compare against both values.
        /// </summary>
        private void LinkToPlayer(IServerPlayer player)
        {
            player.Entity.WatchedAttributes.SetLong(
                "activecompanionentityid_rm",
                EntityId);

            player.Entity.WatchedAttributes.SetString(
                "activecompanionuid_rm",
                CompanionUID);

            player.Entity.WatchedAttributes.MarkPathDirty(
                "activecompanionentityid_rm");

            player.Entity.WatchedAttributes.MarkPathDirty(
                "activecompanionuid_rm");
        }

        /// <summary>
        /// Reads the owner's active-companion link: namesThis when it holds this entity id and UID,
        /// empty when it holds id 0 and a blank UID. A null tree (owner without an entity) reads as
        /// id 0 and a null UID, so it counts as empty.
        /// </summary>
        private void ReadOwnerLink(ITreeAttribute ownerAttributes, out bool namesThis, out bool empty)
        {
            long linkedEntityId = ownerAttributes?.GetLong("activecompanionentityid_rm", 0L) ?? 0L;
            string linkedUID = ownerAttributes?.GetString("activecompanionuid_rm", string.Empty);

            namesThis = linkedEntityId == EntityId && linkedUID == CompanionUID;
            empty = linkedEntityId == 0L && string.IsNullOrWhiteSpace(linkedUID);
        }

        /// <summary>
        /// Removes the link only when both values still name this companion, so a replaced
        /// companion dying does not erase its successor's link.
        /// </summary>
        private void UnlinkFromPlayer(IServerPlayer player)
        {
            ReadOwnerLink(player.Entity.WatchedAttributes, out bool namesThis, out _);

            if (!namesThis)
            {
                return;
            }

            player.Entity.WatchedAttributes.RemoveAttribute(
                "activecompanionentityid_rm");

            player.Entity.WatchedAttributes.RemoveAttribute(
                "activecompanionuid_rm");

            player.Entity.WatchedAttributes.MarkPathDirty(
                "activecompanionentityid_rm");

            player.Entity.WatchedAttributes.MarkPathDirty(
                "activecompanionuid_rm");
        }

        /// <summary>
        /// Rewrites the link only for the rightful owner; a different or missing player is ignored.
        /// </summary>
        public void EnsureLinkedToOwner(IServerPlayer player)
        {
            if (Api.Side != EnumAppSide.Server ||
                player?.Entity == null)
            {
                return;
            }

            if (!IsOwnedBy(player))
            {
                return;
            }

            LinkToPlayer(player);
        }

        /// <summary>
        /// Runs an owner's command on the server and reports whether it was carried out. Commands
        /// from anyone else, commands not listed and client calls return false.
        /// </summary>
        public bool ExecuteCommand(IServerPlayer player, ECompanionCommand command)
        {
            if (Api.Side != EnumAppSide.Server)
            {
                return false;
            }

            if (!IsOwnedBy(player))
            {
                return false;
            }

            switch (command)
            {
                case ECompanionCommand.Follow:
                    SetFollow();
                    return true;

                case ECompanionCommand.Stay:
                    SetStay();
                    return true;

                case ECompanionCommand.Passive:
                    SetPassive();
                    return true;

                case ECompanionCommand.Defensive:
                    SetDefensive();
                    return true;

                case ECompanionCommand.Aggressive:
                    SetAggressive();
                    return true;

                case ECompanionCommand.Attack:
                    return CommandAttack();

                case ECompanionCommand.BackOff:
                    return CommandBackOff();

                case ECompanionCommand.Dismiss:
                    return Dismiss(player);
            }

            return false;
        }

        private bool CommandAttack()
        {
            return false;
        }

        /// <summary>
        /// Backing off drops the target and returns to the movement order.
        /// </summary>
        private bool CommandBackOff()
        {
            ReturnToMovementOrder();
            return true;
        }

        /// <summary>
        /// Dismisses the companion back into its companion vessel.
        /// The companion despawns immediately and its data is saved
        /// so it can be called again later.
        /// </summary>
        public bool Dismiss(IServerPlayer player)
        {
            if (Api.Side != EnumAppSide.Server)
            {
                return false;
            }

            if (player?.Entity == null)
            {
                return false;
            }

            if (!IsOwnedBy(player))
            {
                return false;
            }

            IServerPlayer owner = GetOwner();

            if (owner == null)
            {
                return false;
            }

            Vec3d dismissPosition = Pos.XYZ.Clone();

            RMHelpers.SendPacketShaderWorldEffect(World,
                dismissPosition,
                Pos.Dimension,
                EShaderWorldEffectType.DismissCompanion,
                new Vec4f(0.23f, 0.13f, 0.04f, 1),
                new Vec4f(0.72f, 0.20f, 0.90f, 1),
                2000f, 1.5f, 64);


            // Saved while still alive, before Die clears the target and unlinks it from the owner.
            CompanionManagerRM.SaveCompanion(owner, this, true);


            // The dismissal flag makes Die skip drops, the death effect and stability loss.
            DespawningForDismissal = true;
            CurrentState = ECompanionState.Dismissed;

            Die(EnumDespawnReason.Removed);

            return true;
        }

        /// <summary>
        /// Permanently unbinds this specific companion from its player.
        /// The companion dies, drops its vessel item, and the companion data
        /// is fully erased rather than stored for later recall.
        /// </summary>
        public bool UnbindVessel(IServerPlayer player)
        {
            if (Api.Side != EnumAppSide.Server)
            {
                return false;
            }

            if (player?.Entity == null)
            {
                return false;
            }

            if (!IsOwnedBy(player))
            {
                return false;
            }

            IServerPlayer owner = GetOwner();

            if (owner == null)
            {
                return false;
            }

            // Drops the gear plus the vessel, calling and variant items, and clears the saved body
            // and calling. The dismissal flag then stops Die from dropping gear again or taking
            // stability.
            DropCompanionInventory();
            DropRideableAccessories();
            DropCompanionVessel();
            DropCompanionCalling();
            DropCompanionVariantItem();
            CompanionManagerRM.ClearSavedCompanionBody(owner);
            CompanionManagerRM.ClearSavedCompanionCalling(owner);
            DespawningForDismissal = true;
            CurrentState = ECompanionState.Dismissed;

            Die(EnumDespawnReason.Removed);

            return true;
        }

        /// <summary>
        /// Drops one vessel item whose code is built from the lowercase form name. Form None is
        /// skipped, and a missing item is logged and skipped.
        /// </summary>
        private void DropCompanionVessel()
        {
            if (Api.Side != EnumAppSide.Server)
            {
                return;
            }

            if (CompanionForm == ECompanionFormRM.None)
            {
                return;
            }

            string itemCode = $"dravolor:companionvessel-{CompanionForm.ToString().ToLowerInvariant()}";

            Item vesselItem = World.GetItem(new AssetLocation(itemCode));

            if (vesselItem == null)
            {
                RMReferences.Logger("Could not find companion vessel item: " + itemCode);
                return;
            }

            ItemStack vesselStack = new ItemStack(vesselItem, 1);

            
            World.SpawnItemEntity(vesselStack, Pos.XYZ);
        }

        /// <summary>
        /// Drops the calling item the same way. Servitor is skipped.
        /// </summary>
        private void DropCompanionCalling()
        {
            if (Api.Side != EnumAppSide.Server)
            {
                return;
            }

            if (CompanionCalling == ECompanionCallingRM.Servitor)
            {
                return;
            }

            string itemCode = $"dravolor:companioncalling-{CompanionCalling.ToString().ToLowerInvariant()}";

            Item callingItem = World.GetItem(new AssetLocation(itemCode));

            if (callingItem == null)
            {
                RMReferences.Logger("Could not find companion calling item: " + itemCode);
                return;
            }

            ItemStack callingStack = new ItemStack(callingItem, 1);


            World.SpawnItemEntity(callingStack, Pos.XYZ);
        }

        /// <summary>
        /// On the server, teleports the companion to its owner, preferring the requested position,
        /// and sets it to follow.
        /// </summary>
        public bool RecallToOwner(IServerPlayer player,
            Vec3d requestedPosition,
            int requestedDimension)
        {
            if (Api.Side != EnumAppSide.Server)
            {
                return false;
            }

            if (player?.Entity == null)
            {
                return false;
            }

            if (!IsOwnedBy(player))
            {
                return false;
            }

            ClearCurrentTarget();
            StopCompanionMovement();

            Vec3d safePosition = requestedPosition;

            // A blocked requested spot is retried one block lower. Example: a blocked (10.3, 65.0,
            // -4.7) is retried as (10.3, 64.0, -4.7). If that is also blocked, or no position was
            // given, the fallback is beside the player in the player's own dimension.
            if (safePosition != null)
            {
                if (!CanFitAtPosition(safePosition, requestedDimension))
                {
                    Vec3d lowerSafePosition = new Vec3d(
                        safePosition.X,
                        safePosition.Y - 1.0,
                        safePosition.Z);

                    if (CanFitAtPosition(lowerSafePosition, requestedDimension))
                    {
                        safePosition = lowerSafePosition;
                    }
                    else
                    {
                        safePosition = null;
                    }
                }
            }

            if (safePosition == null)
            {
                safePosition = GetPlayerCenteredRecallPosition(player);
                requestedDimension = player.Entity.Pos.Dimension;
            }

            // Copying Pos keeps the rest of the entity position, such as rotation, and replaces
            // only the coordinates and dimension.
            EntityPos recallPosition = Pos.Copy();

            recallPosition.X = safePosition.X;
            recallPosition.Y = safePosition.Y;
            recallPosition.Z = safePosition.Z;
            recallPosition.Dimension = requestedDimension;

            TeleportTo(recallPosition, null);

            // A recall always ends in Follow order with no stay point.
            MovementOrder = ECompanionMovementOrder.Follow;

            ClearStayPosition();
            CurrentState = ECompanionState.Following;

            return true;
        }

        /// <summary>
        /// A spot fits when the block containing the position and the block above it both have no
        /// collision boxes; a block that cannot be read counts as not fitting.
        /// </summary>
        private bool CanFitAtPosition(Vec3d position, int dimension)
        {
            // Flooring maps negative coordinates downward, so -0.5 lands in block -1, not 0.
            BlockPos bodyPosition = new BlockPos(
                (int)Math.Floor(position.X),
                (int)Math.Floor(position.Y),
                (int)Math.Floor(position.Z),
                dimension);

            BlockPos headPosition = bodyPosition.UpCopy(1);

            Block bodyBlock = World.BlockAccessor.GetBlock(bodyPosition);
            Block headBlock = World.BlockAccessor.GetBlock(headPosition);

            if (bodyBlock == null || headBlock == null)
            {
                return false;
            }

            Cuboidf[] bodyCollisionBoxes = bodyBlock.GetCollisionBoxes(World.BlockAccessor, bodyPosition);
            Cuboidf[] headCollisionBoxes = headBlock.GetCollisionBoxes(World.BlockAccessor, headPosition);

            bool bodyFree = bodyCollisionBoxes == null || bodyCollisionBoxes.Length == 0;
            bool headFree = headCollisionBoxes == null || headCollisionBoxes.Length == 0;

            return bodyFree && headFree;
        }

        /// <summary>
        /// Centres on the player's block at the player's own height. Example: a player at (12.8,
        /// 70.2, -3.1) gives (12.5, 70.2, -3.5), since the block position floors -3.1 to -4.
        /// </summary>
        private Vec3d GetPlayerCenteredRecallPosition(IServerPlayer player)
        {
            BlockPos playerBlockPosition = player.Entity.Pos.AsBlockPos;

            return new Vec3d(
                playerBlockPosition.X + 0.5,
                player.Entity.Pos.Y,
                playerBlockPosition.Z + 0.5);
        }

        /// <summary>
        /// Switching to aggressive or defensive drops the current target and goes back to the
        /// movement order.
        /// </summary>
        private void SetAggressive()
        {
            CombatStance = ECompanionCombatStance.Aggressive;
            ReturnToMovementOrder();
        }

        private void SetDefensive()
        {
            CombatStance = ECompanionCombatStance.Defensive;
            ReturnToMovementOrder();
        }

        /// <summary>
        /// Passive drops the target. In Follow order it returns to the owner; in Stay order it
        /// stays put without walking back to a stored stay point.
        /// </summary>
        private void SetPassive()
        {
            CombatStance = ECompanionCombatStance.Passive;
            ClearCurrentTarget();

            if (MovementOrder == ECompanionMovementOrder.Follow)
            {
                CurrentState = ECompanionState.Returning;
            }
            else
            {
                CurrentState = ECompanionState.Staying;
            }
        }

        /// <summary>
        /// Follow forgets the stay point and walks back to the owner through Returning.
        /// </summary>
        private void SetFollow()
        {
            MovementOrder = ECompanionMovementOrder.Follow;
            ClearStayPosition();
            ClearCurrentTarget();

            CurrentState = ECompanionState.Returning;
        }

        /// <summary>
        /// Stay fixes the stay point at the current position.
        /// </summary>
        private void SetStay()
        {
            MovementOrder = ECompanionMovementOrder.Stay;
            SetStayPosition(Pos.XYZ);
            ClearCurrentTarget();

            CurrentState = ECompanionState.Staying;
        }

        /// <summary>
        /// Resolves the stored ID to a live entity. A missing, dead or despawning entity yields
        /// null, and on the server the stale ID is also reset to 0.
        /// </summary>
        public Entity GetCurrentTarget()
        {
            if (CurrentTargetEntityID <= 0L)
            {
                return null;
            }

            Entity target = World.GetEntityById(CurrentTargetEntityID);

            if (target == null || !target.Alive || target.ShouldDespawn)
            {
                if (Api.Side == EnumAppSide.Server)
                {
                    CurrentTargetEntityID = 0L;
                }

                return null;
            }

            return target;
        }

        /// <summary>
        /// Server only; null clears the target.
        /// </summary>
        public void SetCurrentTarget(Entity target)
        {
            if (Api.Side != EnumAppSide.Server)
            {
                return;
            }

            if (target == null)
            {
                CurrentTargetEntityID = 0L;
                return;
            }

            CurrentTargetEntityID = target.EntityId;
        }

        public void ClearCurrentTarget()
        {
            if (Api.Side != EnumAppSide.Server)
            {
                return;
            }

            CurrentTargetEntityID = 0L;
        }

        /// <summary>
        /// Only a Defensive companion reacts, and only to a valid target, which it then moves
        /// toward.
        /// </summary>
        public void TrySetDefensiveTarget(Entity target)
        {
            if (Api.Side != EnumAppSide.Server)
            {
                return;
            }

            if (CombatStance != ECompanionCombatStance.Defensive)
            {
                return;
            }

            if (!IsValidCombatTarget(target))
            {
                return;
            }

            SetCurrentTarget(target);
            SetMovingToTargetState();
        }

        /// <summary>
        /// Rejects a target that is missing, dead, this companion itself, in another dimension, the
        /// owner, another companion, any player, or an entity without health. Every target is also
        /// rejected while the owner is not in the world.
        /// </summary>
        public bool IsValidCombatTarget(Entity target)
        {
            if (Api.Side != EnumAppSide.Server)
            {
                return false;
            }

            if (target == null || !target.Alive || target.ShouldDespawn)
            {
                return false;
            }

            if (target.EntityId == EntityId)
            {
                return false;
            }

            if (target.Pos.Dimension != Pos.Dimension)
            {
                return false;
            }

            IServerPlayer owner = GetOwner();

            if (owner == null || owner.Entity == null)
            {
                return false;
            }

            if (target.EntityId == owner.Entity.EntityId)
            {
                return false;
            }

            if (target is EntityCompanionRM)
            {
                return false;
            }

            if (target is EntityPlayer)
            {
                return false;
            }

            if (!target.HasBehavior<EntityBehaviorHealth>())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Example: a target 25 blocks from the owner with the companion 35 away passes; a target
        /// 31 away, or a companion 41 away, fails.
        /// </summary>
        public bool IsTargetWithinCombatLeash(Entity target)
        {
            if (!IsValidCombatTarget(target))
            {
                return false;
            }

            IServerPlayer owner = GetOwner();

            if (owner == null || owner.Entity == null)
            {
                return false;
            }

            double targetDistanceToOwner =
                target.Pos.XYZ.DistanceTo(owner.Entity.Pos.XYZ);

            if (targetDistanceToOwner > COMBAT_LEASH_DISTANCE)
            {
                return false;
            }

            double companionDistanceToOwner =
                Pos.XYZ.DistanceTo(owner.Entity.Pos.XYZ);

            if (companionDistanceToOwner > COMBAT_HARD_RETURN_DISTANCE)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Continuing a fight uses the same leash check as starting one.
        /// </summary>
        public bool CanContinueCombatWith(Entity target)
        {
            return IsTargetWithinCombatLeash(target);
        }

        public void SetMovingToTargetState()
        {
            if (Api.Side != EnumAppSide.Server)
            {
                return;
            }

            CurrentState = ECompanionState.MovingToTarget;
        }

        public void SetAttackingState()
        {
            if (Api.Side != EnumAppSide.Server)
            {
                return;
            }

            CurrentState = ECompanionState.Attacking;
        }

        /// <summary>
        /// On the server, rebuilds a saved companion into a fresh, ownerless entity. It returns
        /// false when the entity is already owned, when the saved form or calling differ from this
        /// entity type's, or when the variant is blank.
        /// </summary>
        public bool RestoreCompanion(IServerPlayer player,
            string companionUID,
            string companionName,
            ECompanionFormRM companionForm,
            ECompanionCallingRM companionCalling,
            string companionVariant,
            ECompanionCombatStance combatStance,
            ECompanionMovementOrder movementOrder,
            float currentHealth,
            float currentMana)
        {
            if (Api.Side != EnumAppSide.Server ||
                player?.Entity == null ||
                HasOwner)
            {
                return false;
            }

            if (companionForm == ECompanionFormRM.None ||
                companionForm != CompanionForm ||
                companionCalling != CompanionCalling ||
                string.IsNullOrWhiteSpace(companionVariant))
            {
                return false;
            }

            CompanionVariant = companionVariant;
            OwnerPlayerUID = player.PlayerUID;

            CompanionUID = companionUID;

            // Progression and tier scaling come first, so the health and mana caps below are the
            // tier-scaled ones. Passing false keeps current values within the new caps instead of
            // filling them.
            LoadCompanionProgressionFromPlayer(player);
            ApplyCompanionTierResources(false);

            CompanionName = string.IsNullOrWhiteSpace(companionName)
                ? GetDefaultCompanionName()
                : companionName;

            UpdateCompanionNameTag();

            CombatStance = combatStance;
            MovementOrder = movementOrder;

            WatchedAttributes.SetInt("companionform_rm", (int)CompanionForm);
            WatchedAttributes.SetInt("companioncalling_rm", (int)CompanionCalling);
            WatchedAttributes.SetString("companionvariant_rm", CompanionVariant);
            WatchedAttributes.MarkPathDirty("companionform_rm");
            WatchedAttributes.MarkPathDirty("companioncalling_rm");
            WatchedAttributes.MarkPathDirty("companionvariant_rm");

            // Follow restores with no stay point; Stay uses the spawn position as the stay point.
            if (MovementOrder == ECompanionMovementOrder.Follow)
            {
                ClearStayPosition();
                CurrentState = ECompanionState.Following;
            }
            else
            {
                SetStayPosition(Pos.XYZ);
                CurrentState = ECompanionState.Staying;
            }

            EntityBehaviorHealth health = GetBehavior<EntityBehaviorHealth>();

            if (health != null)
            {
                // A negative saved health means full health; otherwise it is capped at the scaled
                // maximum, so 50 becomes 40 when the maximum is 40.
                if (currentHealth >= 0.0f)
                {
                    health.Health = Math.Min(currentHealth, health.MaxHealth);
                }
                else
                {
                    health.Health = health.MaxHealth;
                }

                health.MarkDirty();
            }

            // Mana follows the same rule: a negative value fills it, otherwise it is clamped to
            // 0..MaxMana.
            if (currentMana >= 0.0f)
            {
                CurrentMana = GameMath.Clamp(currentMana, 0.0f, MaxMana);
            }
            else
            {
                CurrentMana = MaxMana;
            }

            // Linking comes last, so the owner's attributes name this entity only after it is
            // fully set up.
            LinkToPlayer(player);

            return true;
        }

        /// <summary>
        /// Unlike RestoreCompanion, a negative value here leaves health or mana unchanged instead
        /// of filling it.
        /// </summary>
        public void RestoreCurrentResources(float currentHealth, float currentMana)
        {
            if (Api.Side.IsClient())
            {
                return;
            }

            EntityBehaviorHealth health = GetBehavior<EntityBehaviorHealth>();

            if (health != null && currentHealth >= 0.0f)
            {
                health.Health = Math.Min(currentHealth, health.MaxHealth);
                health.MarkDirty();
            }

            if (currentMana >= 0.0f)
            {
                CurrentMana = GameMath.Clamp(currentMana, 0.0f, MaxMana);
            }
        }

        /// <summary>
        /// Sets the logout flag, so Die keeps gear and soul division and deals no stability damage.
        /// </summary>
        public void DespawnForOwnerLogout()
        {
            if (Api.Side != EnumAppSide.Server)
            {
                return;
            }

            DespawningForOwnerLogout = true;
            Die(EnumDespawnReason.Removed);
        }

        /// <summary>
        /// Keeps the maximum at least 1 and the current value within 0..maximum. Example: (5, 0)
        /// becomes 1 of 1, and (-2, 4) becomes 0 of 4.
        /// </summary>
        public void SyncSoulStability(int currentStability, int maximumStability)
        {
            if (Api.Side != EnumAppSide.Server)
            {
                return;
            }

            SoulStabilityMaximum = Math.Max(1, maximumStability);
            SoulStabilityCurrent = GameMath.Clamp(
                currentStability,
                0,
                SoulStabilityMaximum);
        }

        /// <summary>
        /// Emptying is handed to the inventory behaviour; a companion without one drops nothing.
        /// </summary>
        private void DropCompanionInventory()
        {
            EntityBehaviorCompanionInventoryRM inventoryBehavior =
                GetBehavior<EntityBehaviorCompanionInventoryRM>();

            if (inventoryBehavior == null)
            {
                return;
            }

            inventoryBehavior.DropAllContents();
        }

        /// <summary>
        /// Each non-empty slot is emptied and its stack spawned at the companion's position.
        /// </summary>
        private void DropRideableAccessories()
        {
            EntityBehaviorRideableAccessories accessories =
                GetBehavior<EntityBehaviorRideableAccessories>();

            if (accessories?.Inventory == null)
            {
                return;
            }

            for (int i = 0; i < accessories.Inventory.Count; i++)
            {
                ItemSlot slot = accessories.Inventory[i];

                if (slot == null || slot.Empty)
                {
                    continue;
                }

                ItemStack stack = slot.TakeOutWhole();

                if (stack == null)
                {
                    continue;
                }

                World.SpawnItemEntity(stack, Pos.XYZ);

                slot.MarkDirty();
            }

            // The emptied inventory is written to wearablesinventory_rm, so that attribute holds
            // none of the dropped items. The shape is then marked modified so worn accessories
            // stop being drawn.
            TreeAttribute savedInventory = new TreeAttribute();

            accessories.Inventory.ToTreeAttributes(savedInventory);

            WatchedAttributes["wearablesinventory_rm"] = savedInventory;
            WatchedAttributes.MarkPathDirty("wearablesinventory_rm");

            MarkShapeModified();
        }

        /// <summary>
        /// Uses baseDamage only when no weapon is held, and the tier multiplier applies in every
        /// case. Example at tier 1: no weapon with baseDamage 3 gives 3; right 8 alone gives 8;
        /// right 8 and left 4 give 6 + 2 = 8.
        /// </summary>
        public float GetEffectiveMeleeDamage(float baseDamage)
        {
            float rightHandDamage = GetRightHandWeaponDamage();
            float leftHandDamage = GetLeftHandWeaponDamage();

            float effectiveDamage;

            if (rightHandDamage > 0f && leftHandDamage > 0f)
            {
                effectiveDamage = (rightHandDamage * 0.75f) + (leftHandDamage * 0.50f);
            }
            else if (rightHandDamage > 0f)
            {
                effectiveDamage = rightHandDamage;
            }
            else if (leftHandDamage > 0f)
            {
                effectiveDamage = leftHandDamage;
            }
            else
            {
                effectiveDamage = baseDamage;
            }

            effectiveDamage *= GetCompanionTierMultiplier();

            return effectiveDamage;
        }

        /// <summary>
        /// The reduction depends only on the calling: 40 % for a Warden, 15 % for everyone else.
        /// Example: 10 damage becomes 6 for a Warden and 8.5 otherwise; with no shield, damage is
        /// unchanged.
        /// </summary>
        private float ApplyShieldDamageReduction(DamageSource damageSource, float incomingDamage)
        {
            ItemSlot leftHandSlot = GetLeftHandAccessorySlot();
            if (!IsShieldItem(leftHandSlot))
            {
                return incomingDamage;
            }

            float reductionPercent = 0.15f;

            if (CompanionCalling == ECompanionCallingRM.Warden)
            {
                reductionPercent = 0.40f;
            }
            else if (CompanionCalling == ECompanionCallingRM.Warrior)
            {
                reductionPercent = 0.15f;
            }

            reductionPercent = GameMath.Clamp(reductionPercent, 0f, 1f);

            float reducedDamage = incomingDamage * (1f - reductionPercent);

            return reducedDamage;
        }

        /// <summary>
        /// The right hand is checked first, so when both hands hold a training weapon the right one
        /// is reported.
        /// </summary>
        private ItemStack GetEquippedCompanionTrainingWeapon()
        {
            ItemSlot rightHandSlot = GetRightHandAccessorySlot();
            if (rightHandSlot != null &&
                !rightHandSlot.Empty &&
                rightHandSlot.Itemstack?.Collectible?.Attributes?["attachableToEntity"]?["categoryCode"]
                    .AsString(string.Empty) == "companiontrainingweapon")
            {
                return rightHandSlot.Itemstack;
            }

            ItemSlot leftHandSlot = GetLeftHandAccessorySlot();
            if (leftHandSlot != null &&
                !leftHandSlot.Empty &&
                leftHandSlot.Itemstack?.Collectible?.Attributes?["attachableToEntity"]?["categoryCode"].AsString(string.Empty) == "companiontrainingweapon")
            {
                return leftHandSlot.Itemstack;
            }

            return null;
        }

        /// <summary>
        /// Weapon damage is the item's attack power, or 0 when the slot holds no weapon.
        /// </summary>
        public float GetRightHandWeaponDamage()
        {
            ItemSlot rightHandSlot = GetRightHandAccessorySlot();
            if (!IsWeaponItem(rightHandSlot))
            {
                return 0f;
            }

            return rightHandSlot.Itemstack.Collectible.GetAttackPower(rightHandSlot.Itemstack);
        }

        /// <summary>
        /// The right hand is accessory slot 0; null when the behaviour or its inventory is missing
        /// or empty.
        /// </summary>
        private ItemSlot GetRightHandAccessorySlot()
        {
            EntityBehaviorCompanionRideableAccessoriesRM accessories =
                GetBehavior<EntityBehaviorCompanionRideableAccessoriesRM>();

            if (accessories?.Inventory == null || accessories.Inventory.Count <= 0)
            {
                return null;
            }

            return accessories.Inventory[0];
        }

        public float GetLeftHandWeaponDamage()
        {
            ItemSlot leftHandSlot = GetLeftHandAccessorySlot();
            if (!IsWeaponItem(leftHandSlot))
            {
                return 0f;
            }

            return leftHandSlot.Itemstack.Collectible.GetAttackPower(leftHandSlot.Itemstack);
        }

        /// <summary>
        /// Requires more than LEFT_HAND_SLOT_ID slots; otherwise returns null.
        /// </summary>
        private ItemSlot GetLeftHandAccessorySlot()
        {
            EntityBehaviorCompanionRideableAccessoriesRM accessories =
                GetBehavior<EntityBehaviorCompanionRideableAccessoriesRM>();

            if (accessories?.Inventory == null || accessories.Inventory.Count <= LEFT_HAND_SLOT_ID)
            {
                return null;
            }

            return accessories.Inventory[LEFT_HAND_SLOT_ID];
        }

        /// <summary>
        /// Same values as ApplyShieldDamageReduction, returned as a fraction for the info text.
        /// </summary>
        private float GetShieldDamageReductionPercent()
        {
            ItemSlot leftHandSlot = GetLeftHandAccessorySlot();
            if (!IsShieldItem(leftHandSlot))
            {
                return 0f;
            }

            // Base shield reductions
            if (CompanionCalling == ECompanionCallingRM.Warrior)
            {
                return 0.15f;
            }

            if (CompanionCalling == ECompanionCallingRM.Warden)
            {
                return 0.40f;
            }

            return 0.15f;
        }

        private bool HasShieldEquipped()
        {
            ItemSlot leftHandSlot = GetLeftHandAccessorySlot();
            return IsShieldItem(leftHandSlot);
        }

        /// <summary>
        /// Shields and lanterns never count as weapons, even with attack power; any other item
        /// counts when its attack power is above 0.
        /// </summary>
        private bool IsWeaponItem(ItemSlot itemSlot)
        {
            if (itemSlot == null || itemSlot.Empty || itemSlot.Itemstack?.Collectible == null)
            {
                return false;
            }

            string categoryCode = itemSlot.Itemstack.Collectible.Attributes?["attachableToEntity"]?["categoryCode"]
                                           .AsString(string.Empty) ?? string.Empty;

            if (categoryCode == "shield" || categoryCode == "lantern")
            {
                return false;
            }

            // Check if it has attack power (meaning it's a weapon)
            float attackPower = itemSlot.Itemstack.Collectible.GetAttackPower(itemSlot.Itemstack);
            return attackPower > 0f;
        }

        /// <summary>
        /// Identified only by an attachableToEntity category of "shield".
        /// </summary>
        private bool IsShieldItem(ItemSlot itemSlot)
        {
            if (itemSlot == null || itemSlot.Empty || itemSlot.Itemstack?.Collectible == null)
            {
                return false;
            }

            string categoryCode = itemSlot.Itemstack.Collectible.Attributes?["attachableToEntity"]?["categoryCode"].AsString(string.Empty) ?? string.Empty;

            return categoryCode == "shield";
        }

        /// <summary>
        /// Used by ReceiveDamage to swap the hurt animation when a shield is held.
        /// </summary>
        protected string GetHurtAnimation()
        {
            return HasShieldEquipped() ? "balanced-sword-shieldblock" : "hurt";
        }

        /// <summary>
        /// Gets the movement speed multiplier from the blended walk speed stat.
        /// Returns 1.0 (normal speed) when the stat is 0 or below.
        /// </summary>
        public float GetMovementSpeedMultiplier()
        {
            float movementSpeedBonus = Stats.GetBlended(EPlayerStats.walkspeed.ToString());

            if (movementSpeedBonus <= 0f)
            {
                return 1.0f;
            }

            return movementSpeedBonus;
        }

        /// <summary>
        /// Tier 1, or any value other than 2 or 3, gives 1.0.
        /// </summary>
        public float GetCompanionTierMultiplier()
        {
            if (CompanionTier == 2) return 1.5f;
            if (CompanionTier == 3) return 2.0f;

            return 1.0f;
        }

        /// <summary>
        /// Scales max health and max mana from their unscaled bases by the tier multiplier.
        /// Example: base 20 health and 10 mana at tier 3 give 40 and 20. With restoreToFull both
        /// are filled; otherwise current values are only cut down to the new maximum. Client calls
        /// do nothing.
        /// </summary>
        private void ApplyCompanionTierResources(bool restoreToFull)
        {
            if (Api.Side.IsClient())
            {
                return;
            }

            float tierMultiplier = GetCompanionTierMultiplier();

            EntityBehaviorHealth health = GetBehavior<EntityBehaviorHealth>();

            if (health != null)
            {
                // The unscaled base is captured once, so a later call after a tier change scales
                // from the original rather than compounding.
                if (OriginalBaseMaxHealth < 0f)
                {
                    OriginalBaseMaxHealth = health.BaseMaxHealth;
                }

                health.BaseMaxHealth = OriginalBaseMaxHealth * tierMultiplier;

                if (restoreToFull)
                {
                    health.Health = health.MaxHealth;
                }
                else
                {
                    health.Health = Math.Min(health.Health, health.MaxHealth);
                }

                health.MarkDirty();
            }

            MaxMana = Math.Max(0f, OriginalBaseMaxMana * tierMultiplier);

            if (restoreToFull)
            {
                CurrentMana = MaxMana;
            }
            else
            {
                CurrentMana = GameMath.Clamp(CurrentMana, 0f, MaxMana);
            }
        }

        private string GetDefaultCompanionName()
        {
            return "Bound Animus";
        }

        /// <summary>
        /// Trims the name and accepts 1 to 32 characters, then updates the name tag and saves the
        /// name through CompanionManagerRM.
        /// </summary>
        public bool SetCompanionName(IServerPlayer player, string companionName)
        {
            if (Api.Side != EnumAppSide.Server || player?.Entity == null || !IsOwnedBy(player))
            {
                return false;
            }

            companionName = companionName?.Trim() ?? string.Empty;

            if (companionName.Length == 0 || companionName.Length > 32)
            {
                return false;
            }

            CompanionName = companionName;
            UpdateCompanionNameTag();

            CompanionManagerRM.SaveCompanionName(player, this);

            return true;
        }

        /// <summary>
        /// Writes the name into the watched nametag tree, creating the tree when the entity has
        /// none.
        /// </summary>
        private void UpdateCompanionNameTag()
        {
            ITreeAttribute nametag = WatchedAttributes.GetTreeAttribute("nametag");

            if (nametag == null)
            {
                nametag = new TreeAttribute();
                WatchedAttributes.SetAttribute("nametag", nametag);
            }

            nametag.SetString("name", CompanionName);

            WatchedAttributes.MarkPathDirty("nametag");
        }

        /// <summary>
        /// Cleans the input first and rejects a result that is blank.
        /// </summary>
        public bool TryRenameCompanion(IServerPlayer player, string companionName)
        {
            if (Api.Side != EnumAppSide.Server || player?.Entity == null || !IsOwnedBy(player))
            {
                return false;
            }

            string cleanedName = CleanCompanionName(companionName);

            if (string.IsNullOrWhiteSpace(cleanedName))
            {
                return false;
            }

            CompanionName = cleanedName;
            UpdateCompanionNameTag();
            CompanionManagerRM.SaveCompanionName(player, this);

            return true;
        }

        /// <summary>
        /// Trims, cuts to 24 characters, then collapses runs of spaces. Example: "  Rex   the  Bold
        /// " trims to "Rex   the  Bold" and collapses to "Rex the Bold". Because the cut comes
        /// first, the result can end up shorter than 24.
        /// </summary>
        private string CleanCompanionName(string companionName)
        {
            if (string.IsNullOrWhiteSpace(companionName))
            {
                return string.Empty;
            }

            string cleaned = companionName.Trim();

            if (cleaned.Length > 24)
            {
                cleaned = cleaned.Substring(0, 24);
            }

            // Repeating the replacement handles runs of any length: three spaces become two, then
            // one.
            while (cleaned.Contains("  "))
            {
                cleaned = cleaned.Replace("  ", " ");
            }

            return cleaned;
        }

        /// <summary>
        /// Gets the calculated spell damage for Mage summons based on staff and companion tier.
        /// Base spell damage: 5. Staffed: 8.
        /// Companion tier multiplier is applied (tier 2: 1.5x, tier 3: 2.0x).
        /// </summary>
        private float GetMageSpellDamage()
        {
            // Example: a staffed companion at tier 3 deals 8 × 2 = 16.
            float baseSpellDamage = GetMageWeaponSlot() != null ? 8f : 5f;
            baseSpellDamage *= GetCompanionTierMultiplier();
            return baseSpellDamage;
        }

        /// <summary>
        /// Gets the element type of the equipped Mage staff.
        /// Returns the element variant if a staff is equipped, otherwise "rust" (the default element).
        /// </summary>
        private string GetMageSpellElement()
        {
            ItemSlot mageWeaponSlot = GetMageWeaponSlot();
            if (mageWeaponSlot == null)
            {
                return "rust";
            }

            // The element is the staff's "element" variant; a blank value falls back to "rust".
            string element = mageWeaponSlot.Itemstack.Collectible.Variant?["element"];
            if (string.IsNullOrWhiteSpace(element))
            {
                return "rust";
            }

            return element;
        }

        /// <summary>
        /// Gets the equipped Mage weapon/staff slot, if equipped.
        /// </summary>
        private ItemSlot GetMageWeaponSlot()
        {
            // Scans every accessory slot and returns the first whose category is
            // companionmageweapon, ignoring case.
            EntityBehaviorCompanionRideableAccessoriesRM accessories =
                GetBehavior<EntityBehaviorCompanionRideableAccessoriesRM>();

            if (accessories?.Inventory == null)
            {
                return null;
            }

            for (int i = 0; i < accessories.Inventory.Count; i++)
            {
                ItemSlot accessorySlot = accessories.Inventory[i];

                if (accessorySlot == null || accessorySlot.Empty ||
                    accessorySlot.Itemstack?.Collectible == null)
                {
                    continue;
                }

                string categoryCode = accessorySlot.Itemstack.Collectible.Attributes?[
                    "attachableToEntity"]?["categoryCode"].AsString(string.Empty) ?? string.Empty;

                if (categoryCode.Equals("companionmageweapon", StringComparison.OrdinalIgnoreCase))
                {
                    return accessorySlot;
                }
            }

            return null;
        }

        /// <summary>
        /// Passively heals the companion while it is in Passive stance.
        /// Damage identified as healing does not pause the passive healing.
        /// </summary>
        private void UpdatePassiveHealing(double now)
        {
            // Outside Passive stance the next heal keeps being pushed one interval ahead, so after
            // switching to Passive the first heal waits a full second.
            if (CombatStance != ECompanionCombatStance.Passive)
            {
                NextPassiveHealTime = now + PASSIVE_HEAL_INTERVAL;
                return;
            }

            // After real damage, OnHurt has moved this time 5 s ahead, which holds healing back
            // until then.
            if (now < NextPassiveHealTime)
            {
                return;
            }

            NextPassiveHealTime = now + PASSIVE_HEAL_INTERVAL;

            // Heals 0.1 by passing a Heal-type source through ReceiveDamage, so the base health
            // handling applies it.
            ReceiveDamage(new DamageSource
            {
                Source = EnumDamageSource.Machine,
                Type = EnumDamageType.Heal
            }, 0.1f);
        }

        /// <summary>
        /// Drops a vessel block or item for the companion's form/variant combination when the companion is unbound.
        /// Not called when just unsummoning.
        /// </summary>
        private void DropCompanionVariantItem()
        {
            if (Api.Side != EnumAppSide.Server)
            {
                return;
            }

            // The code comes from CompanionManagerRM for this form and variant; a blank code means
            // there is nothing to drop.
            string itemCode = CompanionManagerRM.GetCompanionVariantItemCode(CompanionForm, CompanionVariant);

            if (string.IsNullOrWhiteSpace(itemCode))
            {
                return;
            }

            AssetLocation itemLocation = new AssetLocation(itemCode);
            Item vesselItem = World.GetItem(itemLocation);

            // The code is tried as an item first, then as a block. A block with Id 0 is treated as
            // not found, and a complete miss is logged.
            if (vesselItem != null)
            {
                ItemStack vesselStack = new ItemStack(vesselItem, 1);
                World.SpawnItemEntity(vesselStack, Pos.XYZ);
                return;
            }

            Block vesselBlock = World.GetBlock(itemLocation);

            if (vesselBlock != null && vesselBlock.Id != 0)
            {
                ItemStack vesselStack = new ItemStack(vesselBlock, 1);
                World.SpawnItemEntity(vesselStack, Pos.XYZ);
                return;
            }

            RMReferences.Logger("Could not find companion variant item or block: " + itemCode);
        }
    }
}
