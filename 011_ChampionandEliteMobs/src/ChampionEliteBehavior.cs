/*
 * Gives eligible game-domain rust monsters an elite rank (Champion, Unique, Minion or Treasure)
 * with affixes, and applies everything that rank implies. State lives in the entity's watched or
 * plain attribute tree. RefreshState loads it, rolls it once on the server, repairs and saves it,
 * then applies health, size, speed and tint, which OnGameTick keeps reapplying. Damage passes
 * through OnEntityReceiveDamage or the internal static entry points, which turn the attacker's
 * affixes into SourceAffixFlags for damage scaling, knockback, temporal burn and rust rot. On
 * death the server drops rank loot and splits Splitting mobs into three smaller offspring.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Champion_and_Elite_Mobs
{
    public sealed class ChampionEliteBehavior : EntityBehavior
    {
        /// <summary>
        /// Registered behavior code. ResolveEliteBehaviorForDamageSourceEntity also uses it to
        /// create this behavior on agents that carry a rank attribute but lack the behavior, and it
        /// prefixes SpeedStatSourceKey.
        /// </summary>
        public const string BehaviorCode = "championandelitemobs:elite";

        /// <summary>
        /// Read on each access, so every use sees whatever ChampionEliteConfig.Active holds at that
        /// moment rather than a snapshot taken at construction.
        /// </summary>
        private static ChampionEliteConfig Config => ChampionEliteConfig.Active;

        /// <summary>
        /// Attribute keys for the persisted elite state. They are written into WatchedAttributes
        /// when present, otherwise Attributes, so the same keys serve this behavior and the static
        /// helpers that inspect other entities' trees.
        /// </summary>
        private const string RankKey = "championandelitemobs:rank";
        private const string TintKey = "championandelitemobs:tint";
        private const string Affix0Key = "championandelitemobs:affix0";
        private const string Affix1Key = "championandelitemobs:affix1";
        private const string HealthBonusAppliedKey = "championandelitemobs:healthbonusapplied";
        private const string UniqueMinionsSpawnedKey = "championandelitemobs:uniqueminionsspawned";
        private const string UniqueMinionSpawnedCountKey = "championandelitemobs:uniqueminionsspawnedcount";
        private const string UniqueMinionsSpawningKey = "championandelitemobs:uniqueminionsspawning";
        /// <summary>
        /// Unscaled sizes captured once for Giantism, so each tick multiplies the stored base
        /// instead of the box it already enlarged.
        /// </summary>
        private const string GiantismBaseCollisionLengthKey = "championandelitemobs:giantismbasecollength";
        private const string GiantismBaseCollisionHeightKey = "championandelitemobs:giantismbasecolheight";
        private const string GiantismBaseSelectionLengthKey = "championandelitemobs:giantismbasesellength";
        private const string GiantismBaseSelectionHeightKey = "championandelitemobs:giantismbaseselheight";
        private const string GiantismBaseClientSizeKey = "championandelitemobs:giantismbaseclientsize";
        private const string TreasureMobTagKey = "championandelitemobs:treasuremob";
        private const string TreasureDriftersBagCode = "championandelitemobs:treasuredriftersbag";
        /// <summary>
        /// HasSplitKey is set to 1 once a mob has split, and on every offspring, so no mob splits
        /// twice. SplitOffspringKey marks the children and drives their lighter tint, smaller size,
        /// reduced damage and extra speed.
        /// </summary>
        private const string HasSplitKey = "championandelitemobs:hassplit";
        private const string SplitOffspringKey = "championandelitemobs:splitoffspring";
        /// <summary>
        /// Parent's maximum health at death, stored on each offspring for
        /// ApplySplitMobHealthOverrideIfNeeded.
        /// </summary>
        private const string SplitParentMaxHealthKey = "championandelitemobs:splitparentmaxhealth";
        /// <summary>
        /// Parent dimensions copied onto each offspring before it spawns. The offspring then scales
        /// them by SplitOffspringSizeMultiplier.
        /// </summary>
        private const string SplitBaseClientSizeKey = "championandelitemobs:splitbaseclientsize";
        private const string SplitBaseCollisionLengthKey = "championandelitemobs:splitbasecollisionx";
        private const string SplitBaseCollisionHeightKey = "championandelitemobs:splitbasecollisiony";
        private const string SplitBaseSelectionLengthKey = "championandelitemobs:splitbaseselectionx";
        private const string SplitBaseSelectionHeightKey = "championandelitemobs:splitbaseselectiony";
        /// <summary>
        /// Source key under which the walk speed offset is written to the entity's stats, so each
        /// tick overwrites the same entry instead of stacking a new one.
        /// </summary>
        private const string SpeedStatSourceKey = BehaviorCode + ":speed";
        private const string WalkSpeedStat = "walkspeed";
        /// <summary>
        /// Domain for vanilla codes. Rust monster and drifter checks require it, and
        /// ResolveCollectible falls back to it.
        /// </summary>
        private const string VanillaGameDomain = "game";
        private const string OutlawModDomain = "outlawmod122";
        /// <summary>
        /// Global cap on split offspring per one-second window, shared by every instance through
        /// the two static fields below. Example: if five Splitting mobs die in the same second, 15
        /// spawns are attempted and the last three are dropped.
        /// </summary>
        private const int MaxSplitSpawnsPerSecond = 12;
        private static int splitSpawnsThisWindow;
        private static long splitSpawnWindowStartMs;
        /// <summary>
        /// Offspring modifiers. Size and damage are multiplied, health becomes the parent's max
        /// times the health factor, and speed is multiplied after affix bonuses. Example: a parent
        /// with 30 max health gives each offspring 9.9 health.
        /// </summary>
        private const float SplitOffspringSizeMultiplier = 0.65f;
        private const float SplitOffspringDamageMultiplier = 0.33f;
        private const float SplitOffspringHealthMultiplier = 0.33f;
        private const float SplitOffspringSpeedMultiplier = 1.15f;
        /// <summary>
        /// Upper clamp for the configured temporal burn ratio. A config value of 3 is treated as
        /// 1.5.
        /// </summary>
        private const float MaxTemporalBurnStabilityDamageMultiplier = 1.5f;
        /// <summary>
        /// Path prefixes of eligible monsters. A path matches when it equals a prefix or starts
        /// with the prefix followed by a dash.
        /// </summary>
        private static readonly string[] RustMonsterCodePrefixes = { "drifter", "bowtorn", "shiver", "bell", "locust" };
        /// <summary>
        /// Paths kept out of elite ranks when they appear in either the OutlawModDomain domain or
        /// the game domain.
        /// </summary>
        private static readonly string[] OutlawModEntityCodePaths =
        {
            "bandit-axe",
            "bandit-knife",
            "bandit-spear",
            "deserter-archer",
            "deserter-bannerman",
            "deserter-footman",
            "hound-feral",
            "hound-hunting",
            "looter",
            "poacher-archer",
            "poacher-spear",
            "yeoman-archer"
        };
        /// <summary>
        /// Treasure loot candidates. Only codes that resolve in the current world are kept, and two
        /// random picks drop together, possibly the same code twice.
        /// </summary>
        private static readonly string[] FennotraEquipmentPartCodes =
        {
            "jonasparts-connector01",
            "jonasparts-cylinder01",
            "jonasparts-cylinder02",
            "jonasparts-tank01",
            "jonasparts-tank02",
            "jonasparts-valve01"
        };
        /// <summary>
        /// Preferred firearm parts for the optional guns table. If none resolve,
        /// DropTreasureGunsTable scans registered codes instead.
        /// </summary>
        private static readonly string[] FirearmPreferredSteelPartCodes =
        {
            "maltiezfirearms:lock-flintlock-steel",
            "maltiezfirearms:barrel-carbine-steel",
            "maltiezfirearms:barrel-musket-steel",
            "maltiezfirearms:barrel-blunderbuss-steel",
            "maltiezfirearms:ramrod-carbine-steel",
            "maltiezfirearms:ramrod-musket-steel"
        };
        /// <summary>
        /// Fallback schematics for the blueprints table. They are picked when no betterruins
        /// schematic exists, or on the 10% branch when both kinds exist.
        /// </summary>
        private static readonly string[] BoneplateSchematicCodes =
        {
            "elivory:el-ivory-schematic",
            "elivory:el-ivory-rolled-schematic"
        };
        /// <summary>
        /// Render color for Treasure mobs, used instead of the rank tint tables.
        /// </summary>
        private static readonly Vec4f TreasureTint = new Vec4f(1f, 0.96f, 0.58f, 1f);
        /// <summary>
        /// Light value assigned to entity.LightHsv on each visual refresh of a Treasure mob.
        /// </summary>
        private static readonly byte[] TreasureGlowHsv = { 11, 4, 8 };
        /// <summary>
        /// Reflected Items or Blocks member per world type, keyed by the runtime type's full name
        /// plus the member name. A lookup that finds nothing is cached as null too.
        /// </summary>
        private static readonly Dictionary<string, MemberInfo> worldCollectibleMemberCache = new Dictionary<string, MemberInfo>(StringComparer.Ordinal);
        /// <summary>
        /// Remembers which DamageSource instances have already caused temporal burn. The weak table
        /// lets entries disappear along with their source objects. The lock makes the
        /// check-then-add in TryMarkTemporalBurnProcessed atomic.
        /// </summary>
        private static readonly ConditionalWeakTable<DamageSource, object> temporalBurnProcessedDamageSources = new ConditionalWeakTable<DamageSource, object>();
        private static readonly object temporalBurnProcessedDamageSourcesLock = new object();

        /// <summary>
        /// Bitmask of attacker traits gathered from the cause entity, the source entity and any
        /// projectile owner. ORing them lets a projectile carry its shooter's affixes. Splitting
        /// here means the attacker is a split offspring, not merely that it has the affix.
        /// </summary>
        [Flags]
        private enum SourceAffixFlags
        {
            None = 0,
            ExtraFast = 1 << 0,
            ExtraStrong = 1 << 1,
            Giantism = 1 << 2,
            Knockback = 1 << 3,
            TemporalBurn = 1 << 4,
            RustRot = 1 << 5,
            Splitting = 1 << 6
        }

        /// <summary>
        /// Current affixes, at most two after normalization. Order matters, because index 0 and
        /// index 1 map to Affix0Key and Affix1Key.
        /// </summary>
        private readonly List<MonsterAffix> affixes = new List<MonsterAffix>();
        /// <summary>
        /// Per-instance lookup results keyed case-insensitively. Null results are kept too, so
        /// missing items are not looked up again.
        /// </summary>
        private readonly Dictionary<string, CollectibleObject> collectibleCache = new Dictionary<string, CollectibleObject>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Movement multipliers captured the first time a non-neutral speed is applied. They are
        /// kept afterwards, so every tick sets base times multiplier instead of compounding.
        /// </summary>
        private float? baseMovespeedMultiplier;
        private float? baseControlsMovespeedMultiplier;
        /// <summary>
        /// Seconds since the last ApplyVisualState call. The tick reapplies visuals every 0.1 s.
        /// </summary>
        private float visualRefreshAccum;
        /// <summary>
        /// Lazily built code lists for the treasure tables. Once built, even an empty list is kept
        /// for the life of the behavior.
        /// </summary>
        private List<string> cachedFennotraParts;
        private List<string> cachedFirearmSteelParts;
        private List<string> cachedBetterRuinsBlueprints;
        private List<string> cachedBoneplateSchematics;
        /// <summary>
        /// Cached only when non-empty, so an empty result is rebuilt on the next drop. The flag
        /// below limits the empty-pool warning to once per behavior.
        /// </summary>
        private List<List<string>> cachedBrokenArmorDropPools;
        private bool loggedMissingBrokenArmorPools;
        /// <summary>
        /// Treasure flee state: whether a reflection flee call has ever succeeded, the elapsed-ms
        /// time of the next reflection call, and whether manual flee controls are currently being
        /// pushed.
        /// </summary>
        private bool treasureAiForcedFlee;
        private long treasureNextFleeForceMs;
        private bool treasureManualFleeActive;

        /// <summary>
        /// None makes the behavior inert: OnGameTick, OnEntityDeath and GetInfoText return early.
        /// </summary>
        public MonsterRank Rank { get; private set; } = MonsterRank.None;

        /// <summary>
        /// -1 means no tint. Otherwise it indexes UniqueTints for Unique and Minion, ChampionTints
        /// for Champion, or is 0 for Treasure.
        /// </summary>
        public int TintIndex { get; private set; } = -1;

        public ChampionEliteBehavior(Entity entity) : base(entity)
        {
        }

        public IReadOnlyList<MonsterAffix> Affixes => affixes;

        public override string PropertyName() => BehaviorCode;

        /// <summary>
        /// Writes a complete elite state into a not-yet-spawned entity's attribute tree, so that
        /// entity's own behavior loads it instead of rolling. Returns false without writing when
        /// the tree is missing or the target can't hold the rank. Non-Unique ranks get the minion
        /// flags preset as done, so only Unique mobs summon. Forced affixes are deduplicated,
        /// stripped of conflicting pairs and cut to the rank's limit. Example: forcing Giantism,
        /// Splitting and Knockback on a Unique yields Giantism and Knockback.
        /// </summary>
        public static bool TryConfigureEntityState(
            Entity target,
            MonsterRank rank,
            int tintIndex,
            IEnumerable<MonsterAffix> forcedAffixes = null)
        {
            SyncedTreeAttribute tree = target.WatchedAttributes ?? target.Attributes;
            if (tree == null)
            {
                return false;
            }

            bool isElite = rank == MonsterRank.Champion || rank == MonsterRank.Unique || rank == MonsterRank.Minion;
            // Champion, Unique and Minion ranks need a game-domain rust monster path that isn't on
            // the outlaw list.
            if (isElite && (IsOutlawModEntity(target) || !IsRustMonsterEntity(target)))
            {
                return false;
            }

            // Treasure needs the feature enabled, a drifter code, and a position at least
            // TreasureSpawnDepthBelowSeaLevel below sea level.
            if (rank == MonsterRank.Treasure && (!(Config.TreasureDrifterSpawningEnabled && IsDrifterEntity(target)) || !IsBelowSeaLevelDepth(target, Config.TreasureSpawnDepthBelowSeaLevel)))
            {
                return false;
            }

            // Unique allows two affixes, Champion one, and every other rank none.
            int maxAffixCount = rank switch
            {
                MonsterRank.Unique => 2,
                MonsterRank.Champion => 1,
                _ => 0
            };
            List<MonsterAffix> normalizedAffixes = NormalizeAffixSelection(forcedAffixes ?? Enumerable.Empty<MonsterAffix>(), maxAffixCount).ToList();

            tree.SetInt(RankKey, (int)rank);
            tree.SetInt(TintKey, tintIndex);
            tree.SetInt(Affix0Key, normalizedAffixes.Count > 0 ? (int)normalizedAffixes[0] : -1);
            tree.SetInt(Affix1Key, normalizedAffixes.Count > 1 ? (int)normalizedAffixes[1] : -1);
            // Applied bonus starts at zero, so ApplyFlatHealthBonusIfNeeded adds the full rank
            // bonus to the new entity.
            tree.SetDouble(HealthBonusAppliedKey, 0.0);
            tree.SetInt(TreasureMobTagKey, rank == MonsterRank.Treasure ? 1 : 0);
            tree.SetInt(UniqueMinionsSpawningKey, 0);
            tree.SetInt(UniqueMinionsSpawnedKey, rank == MonsterRank.Unique ? 0 : 1);
            tree.SetInt(UniqueMinionSpawnedCountKey, rank == MonsterRank.Unique ? 0 : Config.UniqueMinionCount);
            tree.SetInt(HasSplitKey, 0);
            tree.SetInt(SplitOffspringKey, 0);

            return true;
        }

        /// <summary>
        /// State is refreshed at several lifecycle points. Each call reloads from attributes, and
        /// rolling only happens while no rank key is stored, so repeated refreshes never reroll.
        /// </summary>
        public override void Initialize(EntityProperties properties, JsonObject attributes)
        {
            base.Initialize(properties, attributes);
            RefreshState();
        }

        public override void AfterInitialized(bool onFirstSpawn)
        {
            RefreshState();
        }

        /// <summary>
        /// Minions are attempted here because the entity now has a world id. TrySpawnUniqueMinions
        /// refuses to run while EntityId is 0.
        /// </summary>
        public override void OnEntitySpawn()
        {
            RefreshState();
            if (entity.World.Side == EnumAppSide.Server)
            {
                TrySpawnUniqueMinions();
            }
        }

        public override void OnEntityLoaded()
        {
            RefreshState();
        }

        /// <summary>
        /// Runs on both sides: visuals every 0.1 s and stat and size modifiers every tick. Minions,
        /// the health bonus and treasure fleeing run only on the server.
        /// </summary>
        public override void OnGameTick(float deltaTime)
        {
            if (Rank == MonsterRank.None)
            {
                return;
            }

            visualRefreshAccum += deltaTime;
            if (visualRefreshAccum >= 0.1f)
            {
                visualRefreshAccum = 0f;
                ApplyVisualState();
            }

            if (entity.World.Side == EnumAppSide.Server)
            {
                TrySpawnUniqueMinions();
                ApplyFlatHealthBonusIfNeeded();
                ApplyTreasureMobBehavior(deltaTime);
            }

            ApplyStatModifiers();
        }

        /// <summary>
        /// Server-only death rewards, in this order: loot, a CanJewelryCompat gem attempt, then
        /// splitting.
        /// </summary>
        public override void OnEntityDeath(DamageSource damageSourceForDeath)
        {
            if (entity.World.Side != EnumAppSide.Server || Rank == MonsterRank.None)
            {
                return;
            }

            SpawnBonusLoot(damageSourceForDeath);
            CanJewelryCompat.TryDropGemForMob(entity, Rank);
            TrySplitOnDeath();
        }

        /// <summary>
        /// HasSplitKey is set before spawning, so repeated death handling cannot split the same mob
        /// again. A dying Unique is also marked as having all its minions, so it no longer summons.
        /// </summary>
        private void TrySplitOnDeath()
        {
            ITreeAttribute storage = GetStorageAttributes();
            if (storage == null || !HasAffix(MonsterAffix.Splitting))
            {
                return;
            }

            if (storage.GetInt(HasSplitKey, 0) == 1)
            {
                return;
            }

            storage.SetInt(HasSplitKey, 1);

            if (Rank == MonsterRank.Unique)
            {
                storage.SetInt(UniqueMinionsSpawnedKey, 1);
                storage.SetInt(UniqueMinionSpawnedCountKey, Config.UniqueMinionCount);
            }

            SpawnSplitMobs();
        }

        /// <summary>
        /// Creates three copies of the parent's entity type around it. Each copy is scaled and
        /// configured before SpawnEntity, so its behavior loads offspring state during
        /// initialization. Failed creations or configurations are skipped without counting. Only
        /// spawns that don't throw count toward the shared per-second cap.
        /// </summary>
        private void SpawnSplitMobs()
        {
            IClassRegistryAPI classRegistry = entity.Api?.ClassRegistry;
            if (classRegistry == null)
            {
                return;
            }

            // Prefers the type looked up by code, so offspring use the registered properties.
            // Falls back to the parent's own properties when no code exists.
            AssetLocation entityCode = ((RegistryObject)entity).Code ?? entity.Properties?.Code;
            EntityProperties entityType = entityCode != null ? entity.World.GetEntityType(entityCode) : entity.Properties;
            if (entityType == null)
            {
                return;
            }

            const int splitCount = 3;
            long nowMs = entity.World.ElapsedMilliseconds;
            // Starts a new window when more than 1000 ms have passed since the current one began.
            // The counter is shared across all Splitting mobs.
            if (nowMs - splitSpawnWindowStartMs > 1000L)
            {
                splitSpawnWindowStartMs = nowMs;
                splitSpawnsThisWindow = 0;
            }
            for (int i = 0; i < splitCount; i++)
            {
                if (splitSpawnsThisWindow >= MaxSplitSpawnsPerSecond)
                {
                    return;
                }

                Entity splitEntity = classRegistry.CreateEntity(entityType);
                if (splitEntity == null)
                {
                    continue;
                }

                Vec3d spawnPos = GetSplitMobSpawnPosition(i, splitCount);
                splitEntity.Pos.SetPos(spawnPos);
                ApplySplitMobScaling(splitEntity);
                if (!TryConfigureSplitMobEntityState(splitEntity))
                {
                    continue;
                }

                // A spawn that throws is ignored and not counted.
                try
                {
                    entity.World.SpawnEntity(splitEntity);
                    splitSpawnsThisWindow++;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Spreads spawns evenly on a ring with slight jitter. Example with three: base angles 0,
        /// 2.09 and 4.19 radians plus up to 0.25, at a distance of 0.9 to 1.45 blocks, raised 0.1.
        /// </summary>
        private Vec3d GetSplitMobSpawnPosition(int splitIndex, int splitCount)
        {
            double angle = splitIndex * (Math.PI * 2.0 / splitCount) + entity.World.Rand.NextDouble() * 0.25;
            double distance = 0.9 + entity.World.Rand.NextDouble() * 0.55;
            return entity.Pos.XYZ.AddCopy(
                Math.Cos(angle) * distance,
                0.1,
                Math.Sin(angle) * distance);
        }

        /// <summary>
        /// Copies the parent's client size and collision and selection sizes onto the offspring's
        /// tree. It prefers the live boxes, then the parent's properties, then the offspring's,
        /// then 1. The offspring's own ApplySplitMobScaling later multiplies these by 0.65, so a
        /// 0.8 by 1.8 collision box becomes 0.52 by 1.17.
        /// </summary>
        private void ApplySplitMobScaling(Entity splitMob)
        {
            SyncedTreeAttribute tree = splitMob.WatchedAttributes ?? splitMob.Attributes;
            if (tree == null)
            {
                return;
            }

            float clientSize = entity.Properties?.Client?.Size > 0f
                ? entity.Properties.Client.Size
                : splitMob.Properties?.Client?.Size > 0f ? splitMob.Properties.Client.Size : 1f;
            float collisionX = entity.CollisionBox?.XSize ?? entity.Properties?.CollisionBoxSize?.X ?? splitMob.Properties?.CollisionBoxSize?.X ?? 1f;
            float collisionY = entity.CollisionBox?.YSize ?? entity.Properties?.CollisionBoxSize?.Y ?? splitMob.Properties?.CollisionBoxSize?.Y ?? 1f;
            float selectionX = entity.SelectionBox?.XSize ?? entity.Properties?.SelectionBoxSize?.X ?? entity.Properties?.CollisionBoxSize?.X ?? splitMob.Properties?.SelectionBoxSize?.X ?? splitMob.Properties?.CollisionBoxSize?.X ?? 1f;
            float selectionY = entity.SelectionBox?.YSize ?? entity.Properties?.SelectionBoxSize?.Y ?? entity.Properties?.CollisionBoxSize?.Y ?? splitMob.Properties?.SelectionBoxSize?.Y ?? splitMob.Properties?.CollisionBoxSize?.Y ?? 1f;

            tree.SetDouble(SplitBaseClientSizeKey, clientSize);
            tree.SetDouble(SplitBaseCollisionLengthKey, collisionX);
            tree.SetDouble(SplitBaseCollisionHeightKey, collisionY);
            tree.SetDouble(SplitBaseSelectionLengthKey, selectionX);
            tree.SetDouble(SplitBaseSelectionHeightKey, selectionY);

            // The health read here is the parent's at the moment of death. The second value out of
            // TryGetHealth is stored as "max health" and becomes the base for the offspring's
            // health.
            if (ChampionEliteReflection.TryGetHealth(entity, out _, out float parentMaxHealth))
            {
                tree.SetDouble(SplitParentMaxHealthKey, parentMaxHealth);
            }
        }

        /// <summary>
        /// Offspring inherit tint and affixes, so they keep Splitting, but are marked as already
        /// split and as offspring. They therefore never split again and get the offspring
        /// modifiers. A Champion parent stays Champion and any other rank becomes Unique, with
        /// minion flags preset as done so offspring never summon.
        /// </summary>
        private bool TryConfigureSplitMobEntityState(Entity target)
        {
            SyncedTreeAttribute tree = target.WatchedAttributes ?? target.Attributes;
            if (tree == null)
            {
                return false;
            }

            MonsterRank rank = Rank == MonsterRank.Champion ? MonsterRank.Champion : MonsterRank.Unique;
            tree.SetInt(RankKey, (int)rank);
            tree.SetInt(TintKey, TintIndex);
            tree.SetInt(Affix0Key, affixes.Count > 0 ? (int)affixes[0] : -1);
            tree.SetInt(Affix1Key, affixes.Count > 1 ? (int)affixes[1] : -1);
            tree.SetDouble(HealthBonusAppliedKey, 0.0);
            tree.SetInt(HasSplitKey, 1);
            tree.SetInt(SplitOffspringKey, 1);
            tree.SetInt(UniqueMinionsSpawnedKey, 1);
            tree.SetInt(UniqueMinionSpawnedCountKey, Config.UniqueMinionCount);

            return true;
        }

        /// <summary>
        /// Server-side hook for damage this entity receives. Knockback is added first. Unless
        /// ShouldBypassVanillaDamageAffixPath is true, damage is scaled by the attacker's
        /// multiplier and this mob's incoming multiplier, then reduced by Defiant. Temporal burn is
        /// skipped only when the bypass and the post-damage hook both apply. Example: 10 damage,
        /// attacker 1.5, incoming 0.8 and Defiant 2 go 10, 15, 12, 10.
        /// </summary>
        public override void OnEntityReceiveDamage(DamageSource damageSource, ref float damage)
        {
            if (entity.World.Side != EnumAppSide.Server || damage <= 0f)
            {
                return;
            }

            // Resolved once and reused, so GetSourceAffixFlags doesn't look up or reload the
            // attacker's behavior a second time.
            ChampionEliteBehavior sourceBehavior = ResolveSourceBehavior(damageSource);
            SourceAffixFlags sourceAffixFlags = GetSourceAffixFlags(damageSource, sourceBehavior);
            float sourceMultiplier = GetOutgoingDamageMultiplierFromSourceAffixes(sourceAffixFlags);
            bool hasCombatOverhaulPostDamageHook = ChampionEliteReflection.HasCombatOverhaulPostDamageHook(entity);
            bool shouldBypassVanillaDamageAffixPath = ChampionEliteReflection.ShouldBypassVanillaDamageAffixPath(damageSource, entity);

            if ((sourceAffixFlags & SourceAffixFlags.Knockback) != 0)
            {
                damageSource.KnockbackStrength += Config.KnockbackExtraDistanceBlocks;
            }

            if (!shouldBypassVanillaDamageAffixPath)
            {
                damage *= sourceMultiplier;
                damage *= GetIncomingDamageMultiplier();
                damage = ApplyWeaponTypeResistance(damage, damageSource);
            }

            if (!shouldBypassVanillaDamageAffixPath || !hasCombatOverhaulPostDamageHook)
            {
                TryApplyTemporalBurnFromSourceAffixes(entity, damageSource, damage);
            }
            // Each hit from a RustRot source starts its own independent damage-over-time chain, so
            // repeated hits stack.
            if ((sourceAffixFlags & SourceAffixFlags.RustRot) != 0 && entity is EntityAgent targetAgent)
            {
                ApplyRustRot(targetAgent);
            }
        }

        /// <summary>
        /// Reloads state and clears it for entities that no longer qualify. On the server it then
        /// rolls a rank once, repairs tint and affixes, saves, and applies minions, health,
        /// offspring health and stats. Clients only reload and apply visuals. A stored rank of None
        /// from an earlier roll prevents rerolling.
        /// </summary>
        public void RefreshState()
        {
            MonsterRank previousRank = Rank;

            LoadStateFromAttributes();
            // Entering Treasure rank resets the flee timers, so the reflection flee call runs on
            // the next tick.
            if (previousRank != Rank && Rank == MonsterRank.Treasure)
            {
                treasureAiForcedFlee = false;
                treasureNextFleeForceMs = 0L;
                treasureManualFleeActive = false;
            }
            if (TryClearEliteStateForNonRustEntity())
            {
                return;
            }

            bool hadElitePersistedState = Rank != MonsterRank.None;
            bool canRerollElite = IsEligibleEntity(entity);

            // Entities that can't roll but carry a persisted rank still get their state applied.
            if (!canRerollElite && !hadElitePersistedState)
            {
                return;
            }

            if (entity.World.Side == EnumAppSide.Server)
            {
                if (Rank == MonsterRank.None)
                {
                    // HasAttribute tells never-rolled apart from rolled-as-None. The latter
                    // returns here, so ordinary mobs stay ordinary.
                    if (canRerollElite && GetStorageAttributes()?.HasAttribute(RankKey) != true)
                    {
                        RollNewState();
                    }
                    else
                    {
                        return;
                    }
                }

                EnsureTintIndexMatchesRank();
                EnsureAffixCountMatchesRank();
                SaveStateToAttributes();
                TrySpawnUniqueMinions();
                ApplyFlatHealthBonusIfNeeded();
                ApplySplitMobHealthOverrideIfNeeded();
                ApplyStatModifiers();
            }

            ApplyVisualState();
        }

        /// <summary>
        /// Adds "[Rank] tint" and the affix display names, starting on a new line when earlier text
        /// didn't end with one. Treasure shows a fixed tint name.
        /// </summary>
        public override void GetInfoText(StringBuilder infotext)
        {
            if (Rank == MonsterRank.None)
            {
                return;
            }

            if (infotext.Length > 0 && infotext[infotext.Length - 1] != '\n')
            {
                infotext.AppendLine();
            }

            string displayTintName = Rank == MonsterRank.Treasure ? "light yellow" : GetTintName();
            infotext.AppendLine($"[{GetRankName()}] {displayTintName}");
            if (Affixes.Count > 0)
            {
                infotext.AppendLine("Affixes:");
                foreach (MonsterAffix affix in Affixes)
                {
                    AffixDefinition def = ChampionEliteDefinitions.GetAffixDefinition(affix);
                    infotext.AppendLine($"- {def.DisplayName}");
                }
            }
        }

        /// <summary>
        /// Rolls a new rank. Treasure is tried first for eligible deep drifters. Otherwise one
        /// uniform roll in [0,1) picks the band: below UniqueChance is Unique, below UniqueChance
        /// plus ChampionChance is Champion, else None. Example: with 0.02 and 0.08, a roll of 0.05
        /// gives Champion and 0.12 gives None. Rank, tint and affixes are saved afterwards by
        /// RefreshState.
        /// </summary>
        private void RollNewState()
        {
            Random random = entity.World.Rand;

            if (Config.TreasureDrifterSpawningEnabled && IsTreasureSpawnCandidate(entity) && random.NextDouble() < Config.TreasureChance)
            {
                Rank = MonsterRank.Treasure;
                TintIndex = 0;
                affixes.Clear();
                GetStorageAttributes()?.SetInt(TreasureMobTagKey, 1);
                GetStorageAttributes()?.SetInt(UniqueMinionsSpawningKey, 0);
                GetStorageAttributes()?.SetInt(UniqueMinionsSpawnedKey, 1);
                return;
            }

            float roll = (float)random.NextDouble();

            if (roll < Config.UniqueChance)
            {
                Rank = MonsterRank.Unique;
                TintIndex = random.Next(ChampionEliteDefinitions.UniqueTints.Length);
                affixes.Clear();
                // Fewer than two affixes may come back when conflicts exhaust the pool.
                // EnsureAffixCountMatchesRank then tops the list up.
                affixes.AddRange(PickDistinctAffixesForEntity(2, random));
                GetStorageAttributes()?.SetInt(UniqueMinionsSpawningKey, 0);
                GetStorageAttributes()?.SetInt(UniqueMinionsSpawnedKey, 0);
            }
            else if (roll < Config.UniqueChance + Config.ChampionChance)
            {
                Rank = MonsterRank.Champion;
                TintIndex = random.Next(ChampionEliteDefinitions.ChampionTints.Length);
                affixes.Clear();
                affixes.AddRange(PickDistinctAffixesForEntity(1, random));
                GetStorageAttributes()?.SetInt(UniqueMinionsSpawningKey, 0);
                GetStorageAttributes()?.SetInt(UniqueMinionsSpawnedKey, 1);
            }
            else
            {
                Rank = MonsterRank.None;
                TintIndex = -1;
                affixes.Clear();
                GetStorageAttributes()?.SetInt(TreasureMobTagKey, 0);
                GetStorageAttributes()?.SetInt(UniqueMinionsSpawningKey, 0);
                GetStorageAttributes()?.SetInt(UniqueMinionsSpawnedKey, 1);
            }
        }

        /// <summary>
        /// Missing keys keep the current in-memory rank and tint. Negative affix values mean an
        /// empty slot, and a second affix equal to the first is dropped.
        /// </summary>
        private void LoadStateFromAttributes()
        {
            ITreeAttribute tree = GetStorageAttributes();
            if (tree == null)
            {
                return;
            }

            Rank = (MonsterRank)tree.GetInt(RankKey, (int)Rank);
            TintIndex = tree.GetInt(TintKey, TintIndex);

            affixes.Clear();
            int affix0 = tree.GetInt(Affix0Key, -1);
            int affix1 = tree.GetInt(Affix1Key, -1);

            if (affix0 >= 0)
            {
                affixes.Add((MonsterAffix)affix0);
            }

            if (affix1 >= 0 && affix1 != affix0)
            {
                affixes.Add((MonsterAffix)affix1);
            }
        }

        /// <summary>
        /// Writes rank, tint, both affix slots (-1 when empty) and the treasure tag. Minion and
        /// split flags are written elsewhere.
        /// </summary>
        private void SaveStateToAttributes()
        {
            ITreeAttribute tree = GetStorageAttributes();
            if (tree == null)
            {
                return;
            }

            tree.SetInt(RankKey, (int)Rank);
            tree.SetInt(TintKey, TintIndex);
            tree.SetInt(Affix0Key, affixes.Count > 0 ? (int)affixes[0] : -1);
            tree.SetInt(Affix1Key, affixes.Count > 1 ? (int)affixes[1] : -1);
            tree.SetInt(TreasureMobTagKey, Rank == MonsterRank.Treasure ? 1 : 0);
        }

        /// <summary>
        /// Treasure mobs get a fixed tint, a glow and hand-slot cleanup. Other ranks use their
        /// tint, lightened by MinionTintLightenFactor for Minions and by a further 0.35 for split
        /// offspring.
        /// </summary>
        private void ApplyVisualState()
        {
            if (Rank == MonsterRank.None || TintIndex < 0)
            {
                return;
            }

            if (Rank == MonsterRank.Treasure)
            {
                ChampionEliteReflection.TrySetRenderColor(entity, TreasureTint);
                entity.LightHsv = TreasureGlowHsv;
                TryEquipTreasureBagVisual();
                return;
            }

            EliteTint tint = GetTint();
            Vec4f effectiveColor = Rank == MonsterRank.Minion
                ? LightenTint(tint.Color, Config.MinionTintLightenFactor)
                : tint.Color;

            ITreeAttribute storage = GetStorageAttributes();
            if (storage != null && HasAffix(MonsterAffix.Splitting) && storage.GetInt(SplitOffspringKey, 0) == 1)
            {
                effectiveColor = LightenTint(effectiveColor, 0.35f);
            }

            ChampionEliteReflection.TrySetRenderColor(entity, effectiveColor);
        }

        /// <summary>
        /// Sizes are applied first, then the speed multiplier on both ServerControls and Controls
        /// and as a walkspeed stat offset. Once a base is captured, the multiplier is applied on
        /// every call, so a value returning to 1 restores the base. Finally the Defiant resistance
        /// and the outgoing multiplier go to TryApplyCombatOverhaulAffixUiOverrides.
        /// </summary>
        private void ApplyStatModifiers()
        {
            if (!(entity is EntityAgent agent))
            {
                return;
            }

            ApplyGiantismScaling();
            ApplySplitMobScaling();

            float speedMultiplier = GetSpeedMultiplier();

            if (Math.Abs(speedMultiplier - 1f) > 0.0001f || baseMovespeedMultiplier.HasValue)
            {
                if (agent.ServerControls != null)
                {
                    if (!baseMovespeedMultiplier.HasValue)
                    {
                        baseMovespeedMultiplier = agent.ServerControls.MovespeedMultiplier;
                    }

                    agent.ServerControls.MovespeedMultiplier = baseMovespeedMultiplier.Value * speedMultiplier;
                }
            }

            if (Math.Abs(speedMultiplier - 1f) > 0.0001f || baseControlsMovespeedMultiplier.HasValue)
            {
                if (agent.Controls != null)
                {
                    if (!baseControlsMovespeedMultiplier.HasValue)
                    {
                        baseControlsMovespeedMultiplier = agent.Controls.MovespeedMultiplier;
                    }

                    agent.Controls.MovespeedMultiplier = baseControlsMovespeedMultiplier.Value * speedMultiplier;
                }
            }

            // The stat is given as an offset: a multiplier of 1.2 writes 0.2, and 1.0 writes 0,
            // which replaces any earlier value under the same source key.
            ApplyStatMultiplier(SpeedStatSourceKey, speedMultiplier - 1f, WalkSpeedStat);
            ChampionEliteReflection.TryApplyCombatOverhaulAffixUiOverrides(
                entity,
                HasAffix(MonsterAffix.Defiant) ? Config.DefiantResistanceByWeaponType : 0f,
                GetOutgoingDamageMultiplier());
        }

        /// <summary>
        /// Drops loot by rank. Treasure uses its own tables. Unique drops 5 rusty gears plus a tier
        /// bonus and one temporal gear. Champion drops the special late-tier amount plus a temporal
        /// gear when its code matches, otherwise the tier table amount. Example: a Champion
        /// "drifter-deep" is tier 2 and drops 2 rusty gears, and a Unique "drifter-tainted" drops 6
        /// or 7.
        /// </summary>
        private void SpawnBonusLoot(DamageSource damageSource)
        {
            if (Rank != MonsterRank.Champion && Rank != MonsterRank.Unique && Rank != MonsterRank.Treasure)
            {
                return;
            }

            // Items spawn slightly above the body position.
            Vec3d deathPos = entity.Pos.XYZ.AddCopy(0, 0.15, 0);
            int difficultyTier = GetMonsterDifficultyTier();

            if (Rank == MonsterRank.Treasure)
            {
                SpawnTreasureLoot(deathPos);
                return;
            }

            if (Rank == MonsterRank.Unique)
            {
                int uniqueRustBonus = GetUniqueDifficultyRustyBonus();
                int mainCount = 5 + uniqueRustBonus;
                SpawnExtraItemStack("gear-rusty", mainCount, deathPos);
                SpawnExtraItemStack("gear-temporal", 1, deathPos);
                return;
            }

            // Only Champions reach this point, because Unique returned above.
            if (TryGetSpecialLootOverride(out int overrideRustyGearCount, out bool grantsTemporalGear))
            {
                SpawnExtraItemStack("gear-rusty", overrideRustyGearCount, deathPos);
                if (grantsTemporalGear)
                {
                    SpawnExtraItemStack("gear-temporal", 1, deathPos);
                }
                return;
            }

            if (Rank == MonsterRank.Champion)
            {
                int championRustyGears = GetChampionExtraRustyGears(difficultyTier);
                SpawnExtraItemStack("gear-rusty", championRustyGears, deathPos);
            }
        }

        /// <summary>
        /// Checks the lower-case code path against the shiver rules first, then the other late-tier
        /// types. Any match also grants a temporal gear.
        /// </summary>
        private bool TryGetSpecialLootOverride(out int rustyGearCount, out bool grantsTemporalGear)
        {
            rustyGearCount = 0;
            grantsTemporalGear = false;

            if (Rank != MonsterRank.Champion && Rank != MonsterRank.Unique)
            {
                return false;
            }

            string codePath = (((RegistryObject)entity).Code?.Path ?? entity.Properties?.Code?.Path ?? string.Empty).ToLowerInvariant();
            if (TryGetShiverLateTierLoot(codePath, out rustyGearCount))
            {
                grantsTemporalGear = true;
                return true;
            }

            if (TryGetOtherHighestTierLoot(codePath, out rustyGearCount))
            {
                grantsTemporalGear = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Matches only paths containing "shiver". "bellhead", "bellheaded", "deepsplit" or
        /// "deepstilt" give 8, and any other path with "stilt" gives 6. Example: "shiver-stilt"
        /// gives 6, while "shiver-deepstilt" gives 8 because the late-tier check runs first.
        /// </summary>
        private static bool TryGetShiverLateTierLoot(string codePath, out int rustyGearCount)
        {
            rustyGearCount = 0;

            if (!codePath.Contains("shiver", StringComparison.Ordinal))
            {
                return false;
            }

            bool isLateTierShiver = codePath.Contains("bellhead", StringComparison.Ordinal)
                || codePath.Contains("bellheaded", StringComparison.Ordinal)
                || codePath.Contains("deepsplit", StringComparison.Ordinal)
                || codePath.Contains("deepstilt", StringComparison.Ordinal);

            if (isLateTierShiver)
            {
                rustyGearCount = 8;
                return true;
            }

            if (codePath.Contains("stilt", StringComparison.Ordinal))
            {
                rustyGearCount = 6;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Late-tier drifters give 6, locusts with "sawblade" give 5 and bowtorns with "gearfoot"
        /// give 6. The first match wins.
        /// </summary>
        private static bool TryGetOtherHighestTierLoot(string codePath, out int rustyGearCount)
        {
            rustyGearCount = 0;

            bool isLateTierDrifter = codePath.Contains("drifter", StringComparison.Ordinal)
                && (codePath.Contains("double-headed", StringComparison.Ordinal) || codePath.Contains("bellhead", StringComparison.Ordinal) || codePath.Contains("bellheaded", StringComparison.Ordinal));
            if (isLateTierDrifter)
            {
                rustyGearCount = 6;
                return true;
            }

            bool isLateTierSawblade = codePath.Contains("locust", StringComparison.Ordinal) && codePath.Contains("sawblade", StringComparison.Ordinal);
            if (isLateTierSawblade)
            {
                rustyGearCount = 5;
                return true;
            }

            bool isLateTierBowtorn = codePath.Contains("bowtorn", StringComparison.Ordinal) && codePath.Contains("gearfoot", StringComparison.Ordinal);
            if (isLateTierBowtorn)
            {
                rustyGearCount = 6;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Substring checks in a fixed order decide the tier, and the first match wins. A path
        /// containing both "corrupt" and "deep" is tier 4. Paths containing none of the tokens are
        /// tier 1.
        /// </summary>
        private int GetMonsterDifficultyTier()
        {
            string codePath = (((RegistryObject)entity).Code?.Path ?? entity.Properties?.Code?.Path ?? string.Empty).ToLowerInvariant();

            if (codePath.Contains("double-headed", StringComparison.Ordinal))
            {
                return 6;
            }

            if (codePath.Contains("nightmare", StringComparison.Ordinal))
            {
                return 5;
            }

            if (codePath.Contains("corrupt", StringComparison.Ordinal))
            {
                return 4;
            }

            if (codePath.Contains("tainted", StringComparison.Ordinal))
            {
                return 3;
            }

            if (codePath.Contains("deep", StringComparison.Ordinal))
            {
                return 2;
            }

            return 1;
        }

        /// <summary>
        /// Bonus rusty gears for a Unique: final tier 6, nightmare 4, corrupt 2 or 3, tainted 1 or
        /// 2, deep 1, otherwise 0. Rand.Next excludes its upper bound, so Next(2, 4) returns 2 or
        /// 3.
        /// </summary>
        private int GetUniqueDifficultyRustyBonus()
        {
            string codePath = (((RegistryObject)entity).Code?.Path ?? entity.Properties?.Code?.Path ?? string.Empty).ToLowerInvariant();

            if (IsFinalTierMonster(codePath))
            {
                return 6;
            }

            if (codePath.Contains("nightmare", StringComparison.Ordinal))
            {
                return 4;
            }

            if (codePath.Contains("corrupt", StringComparison.Ordinal))
            {
                return entity.World.Rand.Next(2, 4);
            }

            if (codePath.Contains("tainted", StringComparison.Ordinal))
            {
                return entity.World.Rand.Next(1, 3);
            }

            if (codePath.Contains("deep", StringComparison.Ordinal))
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// True for any double-headed path and for any path the two late-tier loot rules accept.
        /// </summary>
        private static bool IsFinalTierMonster(string codePath)
        {
            if (codePath.Contains("double-headed", StringComparison.Ordinal))
            {
                return true;
            }

            return TryGetShiverLateTierLoot(codePath, out _) || TryGetOtherHighestTierLoot(codePath, out _);
        }

        /// <summary>
        /// Maps tier to rusty gears: tier 1 gives 1, tiers 2 and 3 give 2, tiers 4 and 5 give 3,
        /// and any other tier gives 4.
        /// </summary>
        private static int GetChampionExtraRustyGears(int difficultyTier)
        {
            int rustyBonus = difficultyTier switch
            {
                1 => 1,
                2 => 2,
                3 => 2,
                4 => 3,
                5 => 3,
                _ => 4
            };

            return Math.Clamp(rustyBonus, 1, 4);
        }

        /// <summary>
        /// Drops one stack of the resolved collectible with a small random offset (up to 0.175
        /// sideways, 0.05 to 0.15 up) and a small upward velocity. Nothing happens for a
        /// non-positive amount or an unknown code.
        /// </summary>
        private void SpawnExtraItemStack(string itemPath, int amount, Vec3d origin)
        {
            if (amount <= 0)
            {
                return;
            }

            CollectibleObject collectible = ResolveCollectible(itemPath);
            if (collectible == null)
            {
                return;
            }

            ItemStack stack = new ItemStack(collectible, amount);
            Vec3d spawnPos = origin.AddCopy(
                (entity.World.Rand.NextDouble() - 0.5) * 0.35,
                0.05 + entity.World.Rand.NextDouble() * 0.1,
                (entity.World.Rand.NextDouble() - 0.5) * 0.35);
            Vec3d velocity = new Vec3d(
                (entity.World.Rand.NextDouble() - 0.5) * 0.05,
                0.08 + entity.World.Rand.NextDouble() * 0.04,
                (entity.World.Rand.NextDouble() - 0.5) * 0.05);

            entity.World.SpawnItemEntity(stack, spawnPos, velocity);
        }

        /// <summary>
        /// Seeds and cloth are always tried first. The four other tables are shuffled and tried in
        /// order until five tables have dropped, so when all succeed the last shuffled table is
        /// skipped. Guns and broken armor are chance-gated, blueprints are always tried, and a bag
        /// may drop last.
        /// </summary>
        private void SpawnTreasureLoot(Vec3d deathPos)
        {
            int dropCount = 0;

            if (DropTreasureSeedsTable(deathPos)) dropCount++;
            if (DropTreasureClothTable(deathPos)) dropCount++;

            List<Func<Vec3d, bool>> remainingTables = new List<Func<Vec3d, bool>>
            {
                DropTreasureIngotsTable,
                DropTreasureRustyGearsTable,
                DropTreasureTemporalGearsTable,
                DropTreasureFennotraPartsTable
            };

            // Fisher–Yates shuffle: each position swaps with a random index at or below it.
            for (int i = remainingTables.Count - 1; i > 0; i--)
            {
                int swapIndex = entity.World.Rand.Next(i + 1);
                (remainingTables[i], remainingTables[swapIndex]) = (remainingTables[swapIndex], remainingTables[i]);
            }

            foreach (Func<Vec3d, bool> tableDrop in remainingTables)
            {
                // Checked before each table, so at most five tables count, seeds and cloth
                // included.
                if (dropCount >= 5)
                {
                    break;
                }

                if (tableDrop(deathPos))
                {
                    dropCount++;
                }
            }

            if (entity.World.Rand.NextDouble() < Config.TreasureOptionalGunsDropChance)
            {
                DropTreasureGunsTable(deathPos);
            }

            if (entity.World.Rand.NextDouble() < Config.TreasureBrokenArmorDropChance)
            {
                DropTreasureBrokenArmorTable(deathPos);
            }

            DropTreasureBlueprintsTable(deathPos);

            if (entity.World.Rand.NextDouble() < Config.TreasureBagDropChance)
            {
                SpawnExtraItemStack(TreasureDriftersBagCode, 1, deathPos);
            }
        }

        private bool DropTreasureSeedsTable(Vec3d deathPos)
        {
            return TryDropWeightedTreasureEntry(
                deathPos,
                (codes: new[] { "seeds-cabbage" }, min: 5, max: 15, weight: 1),
                (codes: new[] { "seeds-pumpkin" }, min: 3, max: 7, weight: 1),
                (codes: new[] { "seeds-flax" }, min: 5, max: 20, weight: 1),
                (codes: new[] { "seeds-rice" }, min: 5, max: 15, weight: 1));
        }

        private bool DropTreasureClothTable(Vec3d deathPos)
        {
            return TryDropWeightedTreasureEntry(
                deathPos,
                (codes: new[] { "flaxtwine" }, min: 8, max: 20, weight: 8),
                (codes: new[] { "linen-normal-down" }, min: 4, max: 6, weight: 2));
        }

        private bool DropTreasureIngotsTable(Vec3d deathPos)
        {
            return TryDropWeightedTreasureEntry(
                deathPos,
                (codes: new[] { "ingot-gold" }, min: 2, max: 5, weight: 1),
                (codes: new[] { "ingot-silver" }, min: 3, max: 5, weight: 1));
        }

        private bool DropTreasureRustyGearsTable(Vec3d deathPos)
        {
            return TryDropWeightedTreasureEntry(
                deathPos,
                (codes: new[] { "gear-rusty" }, min: 8, max: 20, weight: 1));
        }

        private bool DropTreasureTemporalGearsTable(Vec3d deathPos)
        {
            return TryDropWeightedTreasureEntry(
                deathPos,
                (codes: new[] { "gear-temporal" }, min: 1, max: 2, weight: 1));
        }

        private bool DropTreasureFennotraPartsTable(Vec3d deathPos)
        {
            // Built once per behavior. Only codes that resolve are kept.
            cachedFennotraParts ??= FennotraEquipmentPartCodes.Where(code => ResolveCollectible(code) != null).ToList();
            List<string> fennotraParts = cachedFennotraParts;
            if (fennotraParts.Count == 0)
            {
                return false;
            }

            SpawnExtraItemStack(fennotraParts[entity.World.Rand.Next(fennotraParts.Count)], 1, deathPos);
            SpawnExtraItemStack(fennotraParts[entity.World.Rand.Next(fennotraParts.Count)], 1, deathPos);
            return true;
        }

        private bool DropTreasureGunsTable(Vec3d deathPos)
        {
            // Uses the preferred steel parts when any resolve. Otherwise it scans every registered
            // code containing "maltiezfirearms" and "steel" but not "pistol", and keeps those
            // naming both a gun family and a piece word. The result is cached even when empty.
            cachedFirearmSteelParts ??= (FirearmPreferredSteelPartCodes.Where(code => ResolveCollectible(code) != null).Distinct().ToList() is var preferredParts && preferredParts.Count > 0
                ? preferredParts
                : FindItemCodesByTokens(new[] { "maltiezfirearms", "steel" }, Array.Empty<string>(), new[] { "pistol" })
                    .Where(code =>
                    {
                        string normalized = code.ToLowerInvariant();
                        bool isPart =
                            normalized.Contains("carbine", StringComparison.Ordinal)
                            || normalized.Contains("musket", StringComparison.Ordinal)
                            || normalized.Contains("blunderbuss", StringComparison.Ordinal)
                            || normalized.Contains("flintlock", StringComparison.Ordinal);
                        bool isGunPiece =
                            normalized.Contains("barrel", StringComparison.Ordinal)
                            || normalized.Contains("ramrod", StringComparison.Ordinal)
                            || normalized.Contains("lock", StringComparison.Ordinal)
                            || normalized.Contains("part", StringComparison.Ordinal);
                        return isPart && isGunPiece;
                    })
                    .Distinct()
                    .ToList());
            List<string> steelGunParts = cachedFirearmSteelParts;
            if (steelGunParts.Count == 0)
            {
                return false;
            }

            SpawnExtraItemStack(steelGunParts[entity.World.Rand.Next(steelGunParts.Count)], 1, deathPos);
            return true;
        }

        /// <summary>
        /// Picks a pool uniformly, then a piece within it, so each armor slot is equally likely
        /// however many codes its pool holds.
        /// </summary>
        private bool DropTreasureBrokenArmorTable(Vec3d deathPos)
        {
            List<List<string>> brokenArmorDropPools = cachedBrokenArmorDropPools;
            if (brokenArmorDropPools == null || brokenArmorDropPools.Count == 0)
            {
                brokenArmorDropPools = BuildTreasureBrokenArmorDropPools();
                if (brokenArmorDropPools.Count > 0)
                {
                    cachedBrokenArmorDropPools = brokenArmorDropPools;
                }
            }

            if (brokenArmorDropPools.Count == 0)
            {
                if (!loggedMissingBrokenArmorPools)
                {
                    loggedMissingBrokenArmorPools = true;
                    entity.Api?.Logger.Warning("[Champion and Elite Mobs] Broken armor drop pool is empty. No matching collectibles were found.");
                }

                return false;
            }

            List<string> selectedSet = brokenArmorDropPools[entity.World.Rand.Next(brokenArmorDropPools.Count)];
            string selectedPiece = selectedSet[entity.World.Rand.Next(selectedSet.Count)];
            SpawnExtraItemStack(selectedPiece, 1, deathPos);
            return true;
        }

        /// <summary>
        /// Builds six pools (head, body and legs for two armor sets) from codes containing "armor"
        /// and "broken". Empty pools are dropped and each remaining pool is deduplicated.
        /// </summary>
        private List<List<string>> BuildTreasureBrokenArmorDropPools()
        {
            List<string> discoveredBrokenArmorCodes = FindItemCodesByTokens(new[] { "armor", "broken" }, Array.Empty<string>(), Array.Empty<string>()).Distinct().ToList();

            List<List<string>> resolvedPools = new List<List<string>>
            {
                ResolveTreasureBrokenArmorCodes(
                    new[]
                    {
                        "armor-head-antique-blackguard-broken",
                        "game:armor-head-antique-blackguard-broken",
                        "combatoverhaul:armor-head-antique-blackguard-broken",
                        "combatoverhaulforked:armor-head-antique-blackguard-broken"
                    },
                    new[] { "blackguard" },
                    new[] { "head", "helm", "helmet" },
                    discoveredBrokenArmorCodes),
                ResolveTreasureBrokenArmorCodes(
                    new[]
                    {
                        "armor-body-antique-blackguard-broken",
                        "game:armor-body-antique-blackguard-broken",
                        "combatoverhaul:armor-body-antique-blackguard-broken",
                        "combatoverhaulforked:armor-body-antique-blackguard-broken"
                    },
                    new[] { "blackguard" },
                    new[] { "body", "chest", "cuirass", "breastplate", "torso" },
                    discoveredBrokenArmorCodes),
                ResolveTreasureBrokenArmorCodes(
                    new[]
                    {
                        "armor-legs-antique-blackguard-broken",
                        "game:armor-legs-antique-blackguard-broken",
                        "combatoverhaul:armor-legs-antique-blackguard-broken",
                        "combatoverhaulforked:armor-legs-antique-blackguard-broken"
                    },
                    new[] { "blackguard" },
                    new[] { "legs", "leg", "greaves", "greave", "pants" },
                    discoveredBrokenArmorCodes),
                ResolveTreasureBrokenArmorCodes(
                    new[]
                    {
                        "armor-head-antique-forlorn-broken",
                        "game:armor-head-antique-forlorn-broken",
                        "combatoverhaul:armor-head-antique-forlorn-broken",
                        "combatoverhaulforked:armor-head-antique-forlorn-broken"
                    },
                    new[] { "forlorn", "forlornhope", "forlorn-hope" },
                    new[] { "head", "helm", "helmet" },
                    discoveredBrokenArmorCodes),
                ResolveTreasureBrokenArmorCodes(
                    new[]
                    {
                        "armor-body-antique-forlorn-broken",
                        "game:armor-body-antique-forlorn-broken",
                        "combatoverhaul:armor-body-antique-forlorn-broken",
                        "combatoverhaulforked:armor-body-antique-forlorn-broken"
                    },
                    new[] { "forlorn", "forlornhope", "forlorn-hope" },
                    new[] { "body", "chest", "cuirass", "breastplate", "torso" },
                    discoveredBrokenArmorCodes),
                ResolveTreasureBrokenArmorCodes(
                    new[]
                    {
                        "armor-legs-antique-forlorn-broken",
                        "game:armor-legs-antique-forlorn-broken",
                        "combatoverhaul:armor-legs-antique-forlorn-broken",
                        "combatoverhaulforked:armor-legs-antique-forlorn-broken"
                    },
                    new[] { "forlorn", "forlornhope", "forlorn-hope" },
                    new[] { "legs", "leg", "greaves", "greave", "pants" },
                    discoveredBrokenArmorCodes)
            };

            return resolvedPools
                .Where(codes => codes.Count > 0)
                .Select(codes => codes.Distinct().ToList())
                .ToList();
        }

        /// <summary>
        /// Resolves in three steps. First, preferred codes that resolve. Else, discovered
        /// broken-armor codes containing both a set token and a part token. Else, a fresh scan for
        /// the set tokens, filtered to codes containing "broken" and a part token.
        /// </summary>
        private List<string> ResolveTreasureBrokenArmorCodes(
            string[] preferredCodes,
            string[] requiredSetTokens,
            string[] partTokens,
            List<string> discoveredBrokenArmorCodes)
        {
            List<string> preferred = preferredCodes
                .Where(code => ResolveCollectible(code) != null)
                .Distinct()
                .ToList();
            if (preferred.Count > 0)
            {
                return preferred;
            }

            List<string> discoveredMatches = discoveredBrokenArmorCodes
                .Where(code =>
                {
                    string normalized = code.ToLowerInvariant();
                    bool matchesSetToken = requiredSetTokens.Any(token => normalized.Contains(token, StringComparison.OrdinalIgnoreCase));
                    bool matchesPartToken = partTokens.Any(token => normalized.Contains(token, StringComparison.OrdinalIgnoreCase));
                    return matchesSetToken && matchesPartToken;
                })
                .Distinct()
                .ToList();
            if (discoveredMatches.Count > 0)
            {
                return discoveredMatches;
            }

            return FindItemCodesByTokens(requiredSetTokens, Array.Empty<string>(), Array.Empty<string>())
                .Where(code =>
                {
                    string normalized = code.ToLowerInvariant();
                    bool isBroken = normalized.Contains("broken", StringComparison.Ordinal);
                    bool matchesPart = partTokens.Any(token => normalized.Contains(token, StringComparison.OrdinalIgnoreCase));
                    return isBroken && matchesPart;
                })
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Schematic lists are cached on first use. When both lists have entries, a betterruins
        /// schematic is chosen 90% of the time. Otherwise whichever list is non-empty is used, and
        /// nothing drops when both are empty.
        /// </summary>
        private bool DropTreasureBlueprintsTable(Vec3d deathPos)
        {
            cachedBetterRuinsBlueprints ??= (FindItemCodesByTokens(new[] { "betterruins:br-schematic" }, Array.Empty<string>(), Array.Empty<string>())
                .Concat(FindItemCodesByTokens(new[] { "br-schematic" }, new[] { "betterruins" }, Array.Empty<string>()))
                .Distinct()
                .ToList());
            cachedBoneplateSchematics ??= BoneplateSchematicCodes.Where(code => ResolveCollectible(code) != null).Distinct().ToList();
            List<string> betterRuinsBlueprints = cachedBetterRuinsBlueprints;
            List<string> boneplateSchematics = cachedBoneplateSchematics;
            if (betterRuinsBlueprints.Count == 0 && boneplateSchematics.Count == 0)
            {
                return false;
            }

            bool pickBetterRuins = betterRuinsBlueprints.Count > 0
                && (boneplateSchematics.Count == 0 || entity.World.Rand.NextDouble() < 0.9);
            if (pickBetterRuins)
            {
                SpawnExtraItemStack(betterRuinsBlueprints[entity.World.Rand.Next(betterRuinsBlueprints.Count)], 1, deathPos);
                return true;
            }

            SpawnExtraItemStack(boneplateSchematics[entity.World.Rand.Next(boneplateSchematics.Count)], 1, deathPos);
            return true;
        }

        /// <summary>
        /// Keeps entries with at least one resolvable code and raises weights below 1 to 1, then
        /// walks a random roll below the total weight. Example: cloth weights 8 and 2 total 10, so
        /// rolls 0 to 7 pick flaxtwine and 8 or 9 pick linen. The amount is uniform between min and
        /// max inclusive. Returns false when no entry resolves.
        /// </summary>
        private bool TryDropWeightedTreasureEntry(Vec3d deathPos, params (string[] codes, int min, int max, int weight)[] entries)
        {
            List<(List<string> codes, int min, int max, int weight)> validEntries = new List<(List<string> codes, int min, int max, int weight)>();
            foreach ((string[] codes, int min, int max, int weight) entry in entries)
            {
                List<string> resolvedCodes = entry.codes.Where(code => ResolveCollectible(code) != null).ToList();
                if (resolvedCodes.Count == 0)
                {
                    continue;
                }

                validEntries.Add((resolvedCodes, entry.min, entry.max, Math.Max(1, entry.weight)));
            }

            if (validEntries.Count == 0)
            {
                return false;
            }

            int totalWeight = validEntries.Sum(entry => entry.weight);
            // Next(total) yields 0 to total-1. Each entry subtracts its weight from the roll until
            // the roll falls below an entry's weight.
            int roll = entity.World.Rand.Next(totalWeight);
            (List<string> codes, int min, int max, int weight) selected = validEntries[0];
            foreach ((List<string> codes, int min, int max, int weight) entry in validEntries)
            {
                if (roll < entry.weight)
                {
                    selected = entry;
                    break;
                }

                roll -= entry.weight;
            }

            string chosenCode = selected.codes[entity.World.Rand.Next(selected.codes.Count)];
            // The upper bound gets +1 because Next's maximum is exclusive.
            int amount = entity.World.Rand.Next(selected.min, selected.max + 1);
            SpawnExtraItemStack(chosenCode, amount, deathPos);
            return true;
        }

        /// <summary>
        /// Collects codes from the world's Items and Blocks through reflection, as domain:path
        /// strings, deduplicated.
        /// </summary>
        private List<string> FindItemCodesByTokens(string[] requiredTokens, string[] optionalTokens, string[] excludedTokens)
        {
            List<string> result = new List<string>();

            object rawItems = GetWorldCollectibles(nameof(IWorldAccessor.Items), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            AddCollectibleCodesByTokens(result, rawItems, requiredTokens, optionalTokens, excludedTokens);

            object rawBlocks = GetWorldCollectibles(nameof(IWorldAccessor.Blocks), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            AddCollectibleCodesByTokens(result, rawBlocks, requiredTokens, optionalTokens, excludedTokens);

            return result.Distinct().ToList();
        }

        /// <summary>
        /// Looks up a property, then a field, by name on the world's runtime type and reads it.
        /// Returns null when neither exists.
        /// </summary>
        private object GetWorldCollectibles(string memberName, BindingFlags flags)
        {
            string cacheKey = entity.World.GetType().FullName + "." + memberName;
            if (!worldCollectibleMemberCache.TryGetValue(cacheKey, out MemberInfo member))
            {
                member = entity.World.GetType().GetProperty(memberName, flags)
                    ?? (MemberInfo)entity.World.GetType().GetField(memberName, flags);
                worldCollectibleMemberCache[cacheKey] = member;
            }

            return member switch
            {
                PropertyInfo propertyInfo => propertyInfo.GetValue(entity.World),
                FieldInfo fieldInfo => fieldInfo.GetValue(entity.World),
                _ => null
            };
        }

        /// <summary>
        /// A collectible matches when its lower-case full code contains every required token, at
        /// least one optional token when any are given, and no excluded token. Non-collectible
        /// entries and null codes are skipped.
        /// </summary>
        private static void AddCollectibleCodesByTokens(List<string> result, object rawCollectibles, string[] requiredTokens, string[] optionalTokens, string[] excludedTokens)
        {
            if (!(rawCollectibles is System.Collections.IEnumerable collectibles))
            {
                return;
            }

            foreach (object item in collectibles)
            {
                if (!(item is CollectibleObject collectible) || collectible.Code == null)
                {
                    continue;
                }

                string fullCode = collectible.Code.ToString().ToLowerInvariant();
                bool matchesRequired = requiredTokens.All(token => fullCode.Contains(token, StringComparison.OrdinalIgnoreCase));
                if (!matchesRequired)
                {
                    continue;
                }

                if (optionalTokens.Length > 0 && !optionalTokens.Any(token => fullCode.Contains(token, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }

                if (excludedTokens.Any(token => fullCode.Contains(token, StringComparison.OrdinalIgnoreCase)))
                {
                    continue;
                }

                result.Add(collectible.Code.ToString());
            }
        }

        /// <summary>
        /// Tries an item first, then a block. A miss in a non-game domain is retried as game:path,
        /// so "x:gear-rusty" can still resolve to the vanilla gear. Every outcome, null included,
        /// is cached under the original code.
        /// </summary>
        private CollectibleObject ResolveCollectible(string code)
        {
            if (string.IsNullOrWhiteSpace(code))
            {
                return null;
            }

            if (collectibleCache.TryGetValue(code, out CollectibleObject cachedCollectible))
            {
                return cachedCollectible;
            }

            AssetLocation parsed = AssetLocation.CreateOrNull(code) ?? new AssetLocation(code);
            CollectibleObject resolved = entity.World.GetItem(parsed) ?? (CollectibleObject)entity.World.GetBlock(parsed);
            if (resolved != null || parsed.Domain == VanillaGameDomain)
            {
                collectibleCache[code] = resolved;
                return resolved;
            }

            AssetLocation vanillaFallback = new AssetLocation(VanillaGameDomain, parsed.Path);
            resolved = entity.World.GetItem(vanillaFallback) ?? (CollectibleObject)entity.World.GetBlock(vanillaFallback);
            collectibleCache[code] = resolved;
            return resolved;
        }

        /// <summary>
        /// Runs on the server every tick for Treasure mobs. Every 9 seconds it asks
        /// ChampionEliteReflection again to force flee and disable combat tasks. On every tick it
        /// also steers away from the nearest player by hand.
        /// </summary>
        private void ApplyTreasureMobBehavior(float deltaTime)
        {
            if (Rank != MonsterRank.Treasure || entity.World.Side != EnumAppSide.Server || !(entity is EntityAgent agent))
            {
                return;
            }

            TryEquipTreasureBagVisual();

            long nowMs = entity.World.ElapsedMilliseconds;
            if (nowMs < treasureNextFleeForceMs)
            {
                ApplyTreasureManualFlee(agent, deltaTime);
                return;
            }

            treasureAiForcedFlee |= ChampionEliteReflection.TryForceTreasureDrifterAlwaysFlee(entity);
            ChampionEliteReflection.TryDisableTreasureDrifterCombatTasks(entity);
            treasureNextFleeForceMs = nowMs + 9000L;
            ApplyTreasureManualFlee(agent, deltaTime);
        }

        /// <summary>
        /// Finds the nearest living player by squared 3D distance. Beyond 18 blocks (324 squared)
        /// it releases the controls once and stops. Otherwise it turns toward the horizontal
        /// direction away from that player at up to 6 rad per second and walks forward. It moves
        /// slower when badly aimed: a 1 rad error gives factor 3 and a step of 0.0084.
        /// </summary>
        private void ApplyTreasureManualFlee(EntityAgent agent, float deltaTime)
        {
            EntityPlayer nearestPlayer = null;
            double nearestDistSq = double.MaxValue;
            if (entity.World.AllPlayers != null)
            {
                foreach (var worldPlayer in entity.World.AllPlayers)
                {
                    EntityPlayer player = worldPlayer?.Entity;
                    if (player == null || !player.Alive)
                    {
                        continue;
                    }

                    double dx = player.Pos.X - entity.Pos.X;
                    double dy = player.Pos.Y - entity.Pos.Y;
                    double dz = player.Pos.Z - entity.Pos.Z;
                    double distSq = dx * dx + dy * dy + dz * dz;
                    if (distSq < nearestDistSq)
                    {
                        nearestDistSq = distSq;
                        nearestPlayer = player;
                    }
                }
            }

            const double refleeDistanceSq = 18d * 18d;
            if (nearestPlayer == null || nearestDistSq > refleeDistanceSq)
            {
                if (treasureManualFleeActive)
                {
                    treasureManualFleeActive = false;
                    if (agent.ServerControls != null)
                    {
                        agent.ServerControls.Forward = false;
                        agent.ServerControls.Sprint = false;
                        agent.ServerControls.WalkVector.Set(0d, 0d, 0d);
                    }
                    if (agent.Controls != null)
                    {
                        agent.Controls.Forward = false;
                        agent.Controls.Sprint = false;
                        agent.Controls.WalkVector.Set(0d, 0d, 0d);
                    }
                }
                return;
            }

            Vec3d awayFromPlayer = entity.Pos.XYZ.SubCopy(nearestPlayer.Pos.XYZ);
            awayFromPlayer.Y = 0;
            // Standing on the player's position gives no direction, so a random horizontal one is
            // used instead.
            if (awayFromPlayer.LengthSq() < 0.00001)
            {
                awayFromPlayer = new Vec3d(entity.World.Rand.NextDouble() - 0.5, 0, entity.World.Rand.NextDouble() - 0.5);
            }
            awayFromPlayer.Normalize();

            // Atan2(x, z) matches the Sin and Cos of yaw used for the walk vector below.
            float targetYaw = (float)Math.Atan2(awayFromPlayer.X, awayFromPlayer.Z);
            float currentYaw = entity.Pos.Yaw;
            float deltaYaw = GameMath.AngleRadDistance(currentYaw, targetYaw);
            float maxTurnThisTick = 6f * Math.Max(0f, deltaTime);
            // The modulo keeps yaw within one full turn in either direction.
            entity.Pos.Yaw = (currentYaw + GameMath.Clamp(deltaYaw, -maxTurnThisTick, maxTurnThisTick)) % (float)(Math.PI * 2.0);

            const float fleeSpeedPerTick = 0.0252f;
            float aimDiffFactor = Math.Max(1f, Math.Abs(deltaYaw) * 3f);
            float moveStep = fleeSpeedPerTick / aimDiffFactor;
            float fleeYaw = entity.Pos.Yaw;
            double moveX = Math.Sin(fleeYaw) * moveStep;
            double moveZ = Math.Cos(fleeYaw) * moveStep;
            treasureManualFleeActive = true;

            if (agent.ServerControls != null)
            {
                agent.ServerControls.Forward = true;
                agent.ServerControls.Backward = false;
                agent.ServerControls.Left = false;
                agent.ServerControls.Right = false;
                agent.ServerControls.Sprint = false;
                agent.ServerControls.WalkVector.Set(moveX, 0d, moveZ);
            }

            if (agent.Controls != null)
            {
                agent.Controls.Forward = true;
                agent.Controls.Backward = false;
                agent.Controls.Left = false;
                agent.Controls.Right = false;
                agent.Controls.Sprint = false;
                agent.Controls.WalkVector.Set(moveX, 0d, moveZ);
            }
        }

        /// <summary>
        /// On the server, for Treasure mobs, empties either hand slot that holds a treasure bag
        /// under either accepted code.
        /// </summary>
        private void TryEquipTreasureBagVisual()
        {
            if (Rank != MonsterRank.Treasure || entity.World.Side != EnumAppSide.Server || !(entity is EntityAgent agent))
            {
                return;
            }

            ItemSlot offhandSlot = agent.LeftHandItemSlot;
            if (IsTreasureBagCode(offhandSlot?.Itemstack?.Collectible?.Code?.ToString()))
            {
                offhandSlot.Itemstack = null;
            }

            ItemSlot mainhandSlot = agent.RightHandItemSlot;
            if (IsTreasureBagCode(mainhandSlot?.Itemstack?.Collectible?.Code?.ToString()))
            {
                mainhandSlot.Itemstack = null;
            }
        }

        private static bool IsTreasureBagCode(string collectibleCode)
        {
            if (string.IsNullOrWhiteSpace(collectibleCode))
            {
                return false;
            }

            return collectibleCode.Equals(TreasureDriftersBagCode, StringComparison.OrdinalIgnoreCase)
                || collectibleCode.Equals("championandelitemobs:item-treasuredriftersbag", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// For living Giantism mobs, scales collision, selection and client size from base values
        /// stored once in attributes, so repeated ticks don't compound. Touch distance gets
        /// GiantismExtraTouchDistance added, and melee ranges are widened through reflection.
        /// Example: a 1 by 2 collision box with multiplier 1.5 becomes 1.5 by 3.
        /// </summary>
        private void ApplyGiantismScaling()
        {
            if (!HasAffix(MonsterAffix.Giantism))
            {
                return;
            }

            if (!entity.Alive)
            {
                return;
            }

            ITreeAttribute storage = GetStorageAttributes();
            if (storage == null)
            {
                return;
            }

            float sizeMultiplier = GetGiantismSizeMultiplierForEntity();

            float collisionX = ReadOrStoreBaseDimension(storage, GiantismBaseCollisionLengthKey, entity.Properties?.CollisionBoxSize?.X ?? entity.CollisionBox?.XSize ?? 1f);
            float collisionY = ReadOrStoreBaseDimension(storage, GiantismBaseCollisionHeightKey, entity.Properties?.CollisionBoxSize?.Y ?? entity.CollisionBox?.YSize ?? 1f);
            float selectionX = ReadOrStoreBaseDimension(storage, GiantismBaseSelectionLengthKey, entity.Properties?.SelectionBoxSize?.X ?? entity.Properties?.CollisionBoxSize?.X ?? entity.SelectionBox?.XSize ?? 1f);
            float selectionY = ReadOrStoreBaseDimension(storage, GiantismBaseSelectionHeightKey, entity.Properties?.SelectionBoxSize?.Y ?? entity.Properties?.CollisionBoxSize?.Y ?? entity.SelectionBox?.YSize ?? 1f);

            // Boxes are resized only when their base dimensions are positive.
            if (collisionX > 0.0001f && collisionY > 0.0001f)
            {
                entity.SetCollisionBox(collisionX * sizeMultiplier, collisionY * sizeMultiplier);
            }

            if (selectionX > 0.0001f && selectionY > 0.0001f)
            {
                entity.SetSelectionBox(selectionX * sizeMultiplier, selectionY * sizeMultiplier);
            }

            if (entity.Properties?.Client != null)
            {
                float baseClientSize = ReadOrStoreBaseDimension(storage, GiantismBaseClientSizeKey, entity.Properties != null && entity.Properties.Client.Size > 0 ? entity.Properties.Client.Size : 1f);
                entity.Properties.Client.Size = baseClientSize * sizeMultiplier;
            }

            // The extra touch distance is added to whatever GetTouchDistance returns, and the
            // squared field is updated to match.
            double extraTouchDistance = entity.GetTouchDistance();
            extraTouchDistance += Config.GiantismExtraTouchDistance;
            entity.touchDistance = extraTouchDistance;
            entity.touchDistanceSq = extraTouchDistance * extraTouchDistance;
            ChampionEliteReflection.TryApplyGiantismMeleeTaskRangeOverrides(
                entity,
                GetGiantismReachMultiplier(sizeMultiplier),
                Config.GiantismExtraAttackRange);
        }

        /// <summary>
        /// Offspring sizes come from the parent dimensions stored at split time. Missing values
        /// fall back to this entity's own properties or boxes and are stored. All three sizes are
        /// multiplied by 0.65.
        /// </summary>
        private void ApplySplitMobScaling()
        {
            if (!HasAffix(MonsterAffix.Splitting) || !IsSplitOffspring())
            {
                return;
            }

            ITreeAttribute storage = GetStorageAttributes();
            if (storage == null)
            {
                return;
            }

            if (!entity.Alive)
            {
                return;
            }

            float baseClientSize = (float)storage.GetDouble(SplitBaseClientSizeKey, 0.0);
            if (baseClientSize < 0.0001f)
            {
                baseClientSize = entity.Properties?.Client?.Size > 0f ? entity.Properties.Client.Size : 1f;
                storage.SetDouble(SplitBaseClientSizeKey, baseClientSize);
            }

            float collisionX = (float)storage.GetDouble(SplitBaseCollisionLengthKey, 0.0);
            if (collisionX < 0.0001f)
            {
                collisionX = entity.Properties?.CollisionBoxSize?.X ?? entity.CollisionBox?.XSize ?? 1f;
                storage.SetDouble(SplitBaseCollisionLengthKey, collisionX);
            }

            float collisionY = (float)storage.GetDouble(SplitBaseCollisionHeightKey, 0.0);
            if (collisionY < 0.0001f)
            {
                collisionY = entity.Properties?.CollisionBoxSize?.Y ?? entity.CollisionBox?.YSize ?? 1f;
                storage.SetDouble(SplitBaseCollisionHeightKey, collisionY);
            }

            float selectionX = (float)storage.GetDouble(SplitBaseSelectionLengthKey, 0.0);
            if (selectionX < 0.0001f)
            {
                selectionX = entity.Properties?.SelectionBoxSize?.X ?? entity.Properties?.CollisionBoxSize?.X ?? entity.SelectionBox?.XSize ?? collisionX;
                storage.SetDouble(SplitBaseSelectionLengthKey, selectionX);
            }

            float selectionY = (float)storage.GetDouble(SplitBaseSelectionHeightKey, 0.0);
            if (selectionY < 0.0001f)
            {
                selectionY = entity.Properties?.SelectionBoxSize?.Y ?? entity.Properties?.CollisionBoxSize?.Y ?? entity.SelectionBox?.YSize ?? collisionY;
                storage.SetDouble(SplitBaseSelectionHeightKey, selectionY);
            }

            if (entity.Properties?.Client != null)
            {
                entity.Properties.Client.Size = baseClientSize * SplitOffspringSizeMultiplier;
            }

            if (collisionX > 0.0001f && collisionY > 0.0001f)
            {
                entity.SetCollisionBox(collisionX * SplitOffspringSizeMultiplier, collisionY * SplitOffspringSizeMultiplier);
            }

            if (selectionX > 0.0001f && selectionY > 0.0001f)
            {
                entity.SetSelectionBox(selectionX * SplitOffspringSizeMultiplier, selectionY * SplitOffspringSizeMultiplier);
            }
        }

        /// <summary>
        /// Splits RustRotTotalDamage evenly over RustRotTicksPerDuration ticks spread across the
        /// duration. Example: 6 damage, 3 ticks and 3 seconds give 2 damage every 1000 ms. The
        /// first tick lands immediately.
        /// </summary>
        private static void ApplyRustRot(EntityAgent targetAgent)
        {
            if (Config.RustRotTotalDamage <= 0f || Config.RustRotDurationSeconds <= 0 || Config.RustRotTicksPerDuration <= 0)
            {
                return;
            }

            int totalTicks = Math.Max(1, Config.RustRotTicksPerDuration);
            float tickDamage = Config.RustRotTotalDamage / totalTicks;
            int intervalMs = Math.Max(1, (int)Math.Round((Config.RustRotDurationSeconds * 1000.0) / totalTicks));
            ApplyRustRotTick(targetAgent, tickDamage, totalTicks, intervalMs);
        }

        /// <summary>
        /// Tries to lower current health directly. If that fails, it deals an internal hit without
        /// knockback, handing the reflection helper the type names Poison and Bleed. It then
        /// reschedules itself until the ticks run out or the target dies.
        /// </summary>
        private static void ApplyRustRotTick(EntityAgent targetAgent, float tickDamage, int remainingTicks, int intervalMs)
        {
            if (remainingTicks <= 0 || tickDamage <= 0f || !targetAgent.Alive)
            {
                return;
            }

            if (!ChampionEliteReflection.TryOffsetCurrentHealth(targetAgent, -tickDamage))
            {
                DamageSource tickDamageSource = new DamageSource
                {
                    Source = EnumDamageSource.Internal,
                    Type = EnumDamageType.BluntAttack,
                    KnockbackStrength = 0f
                };
                ChampionEliteReflection.TrySetDamageSourceEnumByName(tickDamageSource, nameof(DamageSource.Type), "Poison", "Bleed");
                targetAgent.ReceiveDamage(tickDamageSource, tickDamage);
            }

            if (remainingTicks <= 1 || !targetAgent.Alive)
            {
                return;
            }

            targetAgent.World.RegisterCallback(_ => ApplyRustRotTick(targetAgent, tickDamage, remainingTicks - 1, intervalMs), intervalMs);
        }

        /// <summary>
        /// Returns a stored positive value. Otherwise it stores and returns the fallback, or 1 when
        /// the fallback isn't positive.
        /// </summary>
        private static float ReadOrStoreBaseDimension(ITreeAttribute tree, string key, float fallback)
        {
            float storedValue = (float)tree.GetDouble(key, 0.0);
            if (storedValue > 0.0001f)
            {
                return storedValue;
            }

            float baseValue = fallback > 0.0001f ? fallback : 1f;
            tree.SetDouble(key, baseValue);
            return baseValue;
        }

        /// <summary>
        /// Applies only the difference between the wanted bonus and the recorded one, so rank or
        /// affix changes can raise or lower it. Example: 20 recorded and 10 now wanted gives -10.
        /// The record is updated only when the offset succeeds, so a failure retries next tick.
        /// </summary>
        private void ApplyFlatHealthBonusIfNeeded()
        {
            ITreeAttribute storage = GetStorageAttributes();
            if (storage == null)
            {
                return;
            }

            float targetBonus = GetFlatHealthBonus();
            float appliedBonus = (float)storage.GetDouble(HealthBonusAppliedKey, 0.0);
            float bonusDelta = targetBonus - appliedBonus;
            if (Math.Abs(bonusDelta) <= 0.0001f)
            {
                return;
            }

            if (ChampionEliteReflection.TryOffsetHealth(entity, bonusDelta))
            {
                storage.SetDouble(HealthBonusAppliedKey, targetBonus);
            }
        }

        /// <summary>
        /// Moves an offspring's current health to 33% of its parent's max, at least 1, by
        /// offsetting the difference. Skipped when no parent value is stored or when the entity has
        /// no health left.
        /// </summary>
        private void ApplySplitMobHealthOverrideIfNeeded()
        {
            if (!HasAffix(MonsterAffix.Splitting) || !IsSplitOffspring())
            {
                return;
            }

            ITreeAttribute storage = GetStorageAttributes();
            if (storage == null)
            {
                return;
            }

            float parentMaxHealth = (float)storage.GetDouble(SplitParentMaxHealthKey, 0.0);
            if (parentMaxHealth <= 0.0001f)
            {
                return;
            }

            if (!ChampionEliteReflection.TryGetHealth(entity, out float currentHealth, out _) || currentHealth <= 0.0001f)
            {
                return;
            }

            float targetHealth = Math.Max(1f, parentMaxHealth * SplitOffspringHealthMultiplier);
            float healthDelta = targetHealth - currentHealth;
            if (Math.Abs(healthDelta) <= 0.0001f)
            {
                return;
            }

            ChampionEliteReflection.TryOffsetHealth(entity, healthDelta);
        }

        /// <summary>
        /// Server-side, for Unique mobs with a real entity id. The in-progress flag blocks re-entry
        /// while minions spawn, and the count is stored after each success so partial progress
        /// resumes. Example: with 3 configured and 1 already spawned, indices 1 and 2 are tried.
        /// Bells and a count of 0 are marked done without spawning. The done flag is set only once
        /// the count is reached.
        /// </summary>
        private void TrySpawnUniqueMinions()
        {
            if (Rank != MonsterRank.Unique || entity.World.Side != EnumAppSide.Server)
            {
                return;
            }

            ITreeAttribute storage = GetStorageAttributes();
            if (storage == null || storage.GetInt(UniqueMinionsSpawnedKey, 0) == 1 || storage.GetInt(UniqueMinionsSpawningKey, 0) == 1)
            {
                return;
            }

            // EntityId 0 means the entity isn't in a world yet. The call is repeated from
            // OnEntitySpawn and later ticks.
            if (entity.EntityId <= 0L || entity.State == EnumEntityState.Despawned)
            {
                return;
            }

            if (IsBellEntity(entity))
            {
                storage.SetInt(UniqueMinionsSpawnedKey, 1);
                storage.SetInt(UniqueMinionSpawnedCountKey, 0);
                return;
            }

            int minionCount = Math.Max(0, Config.UniqueMinionCount);
            if (minionCount == 0)
            {
                storage.SetInt(UniqueMinionsSpawnedKey, 1);
                storage.SetInt(UniqueMinionSpawnedCountKey, 0);
                return;
            }

            // Clamped so a stale or oversized stored count can't go below zero or past the
            // configured total.
            int spawnedCount = Math.Clamp(storage.GetInt(UniqueMinionSpawnedCountKey, 0), 0, minionCount);
            storage.SetInt(UniqueMinionsSpawningKey, 1);
            try
            {
                for (int i = spawnedCount; i < minionCount; i++)
                {
                    if (SpawnUniqueMinion(i, minionCount))
                    {
                        spawnedCount++;
                        storage.SetInt(UniqueMinionSpawnedCountKey, spawnedCount);
                    }
                }
            }
            finally
            {
                // Cleared in finally, so an exception can't leave the mob marked as spawning
                // forever.
                storage.SetInt(UniqueMinionsSpawningKey, 0);
            }

            if (spawnedCount >= minionCount)
            {
                storage.SetInt(UniqueMinionsSpawnedKey, 1);
            }
        }

        /// <summary>
        /// Creates one minion of the same entity type, places it on the ring and configures it as a
        /// Minion with the parent's tint clamped into UniqueTints range. Success means SpawnEntity
        /// didn't throw and the minion isn't despawned.
        /// </summary>
        private bool SpawnUniqueMinion(int minionIndex, int minionCount)
        {
            IClassRegistryAPI classRegistry = entity.Api?.ClassRegistry;
            if (classRegistry == null)
            {
                return false;
            }

            AssetLocation entityCode = ((RegistryObject)entity).Code ?? entity.Properties?.Code;
            EntityProperties entityType = entityCode != null ? entity.World.GetEntityType(entityCode) : entity.Properties;
            if (entityType == null)
            {
                return false;
            }

            Entity minion = classRegistry.CreateEntity(entityType);
            if (minion == null)
            {
                return false;
            }

            Vec3d spawnPos = GetMinionSpawnPosition(minionIndex, minionCount);
            minion.Pos.SetPos(spawnPos);
            int minionTintIndex = Math.Clamp(TintIndex, 0, ChampionEliteDefinitions.UniqueTints.Length - 1);
            if (!TryConfigureEntityState(minion, MonsterRank.Minion, minionTintIndex))
            {
                return false;
            }

            try
            {
                entity.World.SpawnEntity(minion);
                return minion.State != EnumEntityState.Despawned;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same ring layout as the offspring, with the count floored at 1 to avoid dividing by
        /// zero.
        /// </summary>
        private Vec3d GetMinionSpawnPosition(int minionIndex, int minionCount)
        {
            int safeCount = Math.Max(1, minionCount);
            double angle = minionIndex * (Math.PI * 2.0 / safeCount) + entity.World.Rand.NextDouble() * 0.25;
            double distance = 0.9 + entity.World.Rand.NextDouble() * 0.55;
            return entity.Pos.XYZ.AddCopy(
                Math.Cos(angle) * distance,
                0.1,
                Math.Sin(angle) * distance);
        }

        /// <summary>
        /// Static entry for other damage pipelines. It applies the attacker and target multipliers
        /// and Defiant, but leaves damage unchanged when the target has the post-damage hook.
        /// ApplyCombatOverhaulFinalDamageModifiers applies the same set of modifiers.
        /// </summary>
        internal static void ApplyCombatOverhaulDamageModifiers(Entity target, DamageSource damageSource, ref float damage)
        {
            if (damage <= 0f)
            {
                return;
            }

            if (ChampionEliteReflection.HasCombatOverhaulPostDamageHook(target))
            {
                return;
            }

            ChampionEliteBehavior sourceBehavior = ResolveSourceBehavior(damageSource);
            float sourceMultiplier = GetOutgoingDamageMultiplier(damageSource, sourceBehavior);
            damage *= sourceMultiplier;

            ChampionEliteBehavior targetBehavior = target.GetBehavior<ChampionEliteBehavior>();
            if (targetBehavior != null)
            {
                damage *= targetBehavior.GetIncomingDamageMultiplier();
                damage = targetBehavior.ApplyWeaponTypeResistance(damage, damageSource);
            }
        }

        /// <summary>
        /// Defiant subtracts a flat amount from piercing, slashing and blunt damage, floored at 0.
        /// With resistance 2, 5 damage becomes 3; with resistance 6 it becomes 0.
        /// </summary>
        private float ApplyWeaponTypeResistance(float damage, DamageSource damageSource)
        {
            if (!HasAffix(MonsterAffix.Defiant) || damage <= 0f)
            {
                return damage;
            }

            EnumDamageType damageType = damageSource.Type;
            bool isWeaponDamage = damageType == EnumDamageType.PiercingAttack
                || damageType == EnumDamageType.SlashingAttack
                || damageType == EnumDamageType.BluntAttack;
            if (!isWeaponDamage)
            {
                return damage;
            }

            return Math.Max(0f, damage - Config.DefiantResistanceByWeaponType);
        }

        /// <summary>
        /// Affix speed changes add up as offsets, then offspring multiply the total. Example:
        /// ExtraFast 1.3 and StoneSkin 0.9 give 1 + 0.3 - 0.1 = 1.2, or 1.38 for an offspring.
        /// </summary>
        private float GetSpeedMultiplier()
        {
            float flatSpeedBonus = 0f;

            if (HasAffix(MonsterAffix.ExtraFast))
            {
                flatSpeedBonus += GetExtraFastSpeedMultiplierForEntity() - 1f;
            }

            if (HasAffix(MonsterAffix.ExtraStrong))
            {
                flatSpeedBonus += ChampionEliteDefinitions.GetAffixDefinition(MonsterAffix.ExtraStrong).SpeedMultiplier - 1f;
            }

            if (HasAffix(MonsterAffix.StoneSkin))
            {
                flatSpeedBonus += ChampionEliteDefinitions.GetAffixDefinition(MonsterAffix.StoneSkin).SpeedMultiplier - 1f;
            }

            if (HasAffix(MonsterAffix.Giantism))
            {
                flatSpeedBonus += ChampionEliteDefinitions.GetAffixDefinition(MonsterAffix.Giantism).SpeedMultiplier - 1f;
            }

            float speedMultiplier = 1f + flatSpeedBonus;
            if (HasAffix(MonsterAffix.Splitting) && IsSplitOffspring())
            {
                speedMultiplier *= SplitOffspringSpeedMultiplier;
            }
            return speedMultiplier;
        }

        /// <summary>
        /// Damage multiplier this mob deals, built from its own affixes. Only the flags that change
        /// the multiplier are set.
        /// </summary>
        private float GetOutgoingDamageMultiplier()
        {
            SourceAffixFlags flags = SourceAffixFlags.None;
            if (HasAffix(MonsterAffix.ExtraFast))
            {
                flags |= SourceAffixFlags.ExtraFast;
            }

            if (HasAffix(MonsterAffix.ExtraStrong))
            {
                flags |= SourceAffixFlags.ExtraStrong;
            }

            if (HasAffix(MonsterAffix.Giantism))
            {
                flags |= SourceAffixFlags.Giantism;
            }

            if (IsSplitOffspring())
            {
                flags |= SourceAffixFlags.Splitting;
            }

            return GetOutgoingDamageMultiplierFromSourceAffixes(flags);
        }

        /// <summary>
        /// Product of each affix's incoming multiplier: 0.8 and 0.9 give 0.72.
        /// </summary>
        private float GetIncomingDamageMultiplier()
        {
            float multiplier = 1f;

            foreach (MonsterAffix affix in Affixes)
            {
                multiplier *= ChampionEliteDefinitions.GetAffixDefinition(affix).IncomingDamageMultiplier;
            }

            return multiplier;
        }

        private bool HasAffix(MonsterAffix affix)
        {
            return affixes.Contains(affix);
        }

        /// <summary>
        /// Gathers flags from the three entities a damage source can name, deduplicated by id so
        /// each entity is read once. Stops early once all six affix flags are set.
        /// </summary>
        private static SourceAffixFlags GetSourceAffixFlags(DamageSource damageSource, ChampionEliteBehavior resolvedSourceBehavior = null)
        {
            if (damageSource == null)
            {
                return SourceAffixFlags.None;
            }

            SourceAffixFlags flags = SourceAffixFlags.None;
            List<Entity> entityCandidates = new List<Entity>(3)
            {
                damageSource.GetCauseEntity(),
                damageSource.CauseEntity,
                damageSource.SourceEntity
            };
            HashSet<long> visitedEntityIds = new HashSet<long>();

            foreach (Entity entityCandidate in entityCandidates)
            {
                flags |= GetSourceAffixFlagsForEntity(entityCandidate, resolvedSourceBehavior, visitedEntityIds);
                if (flags == (SourceAffixFlags.ExtraFast | SourceAffixFlags.ExtraStrong | SourceAffixFlags.Giantism | SourceAffixFlags.Knockback | SourceAffixFlags.TemporalBurn | SourceAffixFlags.RustRot))
                {
                    break;
                }
            }

            return flags;
        }

        /// <summary>
        /// Combines flags from the entity's behavior and from its raw attributes, then does the
        /// same for a projectile's owner if one exists and wasn't visited yet.
        /// </summary>
        private static SourceAffixFlags GetSourceAffixFlagsForEntity(Entity entityCandidate, ChampionEliteBehavior resolvedSourceBehavior, HashSet<long> visitedEntityIds)
        {
            if (entityCandidate == null || !visitedEntityIds.Add(entityCandidate.EntityId))
            {
                return SourceAffixFlags.None;
            }

            SourceAffixFlags flags = SourceAffixFlags.None;
            // Reuses the already resolved behavior when the ids match, avoiding a second lookup
            // and reload.
            ChampionEliteBehavior behavior = resolvedSourceBehavior != null && resolvedSourceBehavior.entity.EntityId == entityCandidate.EntityId
                ? resolvedSourceBehavior
                : ResolveEliteBehaviorForDamageSourceEntity(entityCandidate);
            flags |= GetSourceAffixFlagsFromBehavior(behavior);
            flags |= GetSourceAffixFlagsFromAttributes(entityCandidate);

            Entity projectileOwner = ChampionEliteReflection.TryGetProjectileOwner(entityCandidate);
            if (projectileOwner != null && visitedEntityIds.Add(projectileOwner.EntityId))
            {
                ChampionEliteBehavior
                    projectileOwnerBehavior = resolvedSourceBehavior != null && resolvedSourceBehavior.entity.EntityId == projectileOwner.EntityId
                    ? resolvedSourceBehavior
                    : ResolveEliteBehaviorForDamageSourceEntity(projectileOwner);
                flags |= GetSourceAffixFlagsFromBehavior(projectileOwnerBehavior);
                flags |= GetSourceAffixFlagsFromAttributes(projectileOwner);
            }

            return flags;
        }

        private static SourceAffixFlags GetSourceAffixFlagsFromBehavior(ChampionEliteBehavior behavior)
        {
            if (behavior == null)
            {
                return SourceAffixFlags.None;
            }

            SourceAffixFlags flags = SourceAffixFlags.None;
            if (behavior.HasAffix(MonsterAffix.ExtraFast))
            {
                flags |= SourceAffixFlags.ExtraFast;
            }

            if (behavior.HasAffix(MonsterAffix.ExtraStrong))
            {
                flags |= SourceAffixFlags.ExtraStrong;
            }

            if (behavior.HasAffix(MonsterAffix.Giantism))
            {
                flags |= SourceAffixFlags.Giantism;
            }

            if (behavior.HasAffix(MonsterAffix.Knockback))
            {
                flags |= SourceAffixFlags.Knockback;
            }

            if (behavior.HasAffix(MonsterAffix.TemporalBurn))
            {
                flags |= SourceAffixFlags.TemporalBurn;
            }

            if (behavior.HasAffix(MonsterAffix.RustRot))
            {
                flags |= SourceAffixFlags.RustRot;
            }
            if (behavior.IsSplitOffspring())
            {
                flags |= SourceAffixFlags.Splitting;
            }

            return flags;
        }

        /// <summary>
        /// Reads affixes straight from attributes, so entities without a loaded behavior still pass
        /// on their traits. Rank None yields nothing.
        /// </summary>
        private static SourceAffixFlags GetSourceAffixFlagsFromAttributes(Entity entityCandidate)
        {
            SyncedTreeAttribute tree = entityCandidate.WatchedAttributes ?? entityCandidate.Attributes;
            if (tree == null)
            {
                return SourceAffixFlags.None;
            }

            MonsterRank rank = (MonsterRank)tree.GetInt(RankKey, (int)MonsterRank.None);
            if (rank == MonsterRank.None)
            {
                return SourceAffixFlags.None;
            }

            SourceAffixFlags flags = SourceAffixFlags.None;
            flags |= GetSourceAffixFlag((MonsterAffix)tree.GetInt(Affix0Key, -1));
            flags |= GetSourceAffixFlag((MonsterAffix)tree.GetInt(Affix1Key, -1));
            // The offspring flag counts even though it isn't stored as an affix.
            if (tree.GetInt(SplitOffspringKey, 0) == 1)
            {
                flags |= SourceAffixFlags.Splitting;
            }
            return flags;
        }

        private static SourceAffixFlags GetSourceAffixFlag(MonsterAffix affix)
        {
            return affix switch
            {
                MonsterAffix.ExtraFast => SourceAffixFlags.ExtraFast,
                MonsterAffix.ExtraStrong => SourceAffixFlags.ExtraStrong,
                MonsterAffix.Giantism => SourceAffixFlags.Giantism,
                MonsterAffix.Knockback => SourceAffixFlags.Knockback,
                MonsterAffix.TemporalBurn => SourceAffixFlags.TemporalBurn,
                MonsterAffix.RustRot => SourceAffixFlags.RustRot,
                _ => SourceAffixFlags.None
            };
        }

        /// <summary>
        /// Multiplies the outgoing factors of ExtraFast, ExtraStrong and Giantism, plus the
        /// offspring factor. Example: ExtraStrong at 1.5 on an offspring gives 1.5 × 0.33 = 0.495.
        /// </summary>
        private static float GetOutgoingDamageMultiplierFromSourceAffixes(SourceAffixFlags sourceAffixFlags)
        {
            float multiplier = 1f;

            if ((sourceAffixFlags & SourceAffixFlags.ExtraFast) != 0)
            {
                multiplier *= ChampionEliteDefinitions.GetAffixDefinition(MonsterAffix.ExtraFast).OutgoingDamageMultiplier;
            }

            if ((sourceAffixFlags & SourceAffixFlags.ExtraStrong) != 0)
            {
                multiplier *= ChampionEliteDefinitions.GetAffixDefinition(MonsterAffix.ExtraStrong).OutgoingDamageMultiplier;
            }

            if ((sourceAffixFlags & SourceAffixFlags.Giantism) != 0)
            {
                multiplier *= ChampionEliteDefinitions.GetAffixDefinition(MonsterAffix.Giantism).OutgoingDamageMultiplier;
            }

            if ((sourceAffixFlags & SourceAffixFlags.Splitting) != 0)
            {
                multiplier *= SplitOffspringDamageMultiplier;
            }

            return multiplier;
        }

        internal static float GetOutgoingDamageMultiplier(DamageSource damageSource)
        {
            if (damageSource == null)
            {
                return 1f;
            }

            ChampionEliteBehavior sourceBehavior = ResolveSourceBehavior(damageSource);
            return GetOutgoingDamageMultiplier(damageSource, sourceBehavior);
        }

        internal static void ApplyCombatOverhaulFinalDamageBonus(ref float damage, DamageSource damageSource)
        {
            if (damageSource == null || damage <= 0f)
            {
                return;
            }

            float multiplier = GetOutgoingDamageMultiplier(damageSource);
            if (Math.Abs(multiplier - 1f) > 0.0001f)
            {
                damage *= multiplier;
            }
        }

        /// <summary>
        /// Applies the attacker multiplier when it differs from 1, then the target's incoming
        /// multiplier and Defiant.
        /// </summary>
        internal static void ApplyCombatOverhaulFinalDamageModifiers(Entity target, DamageSource damageSource, ref float damage)
        {
            ApplyCombatOverhaulFinalDamageBonus(ref damage, damageSource);

            if (damageSource == null || damage <= 0f)
            {
                return;
            }

            ChampionEliteBehavior targetBehavior = target.GetBehavior<ChampionEliteBehavior>();
            if (targetBehavior == null)
            {
                return;
            }

            damage *= targetBehavior.GetIncomingDamageMultiplier();
            damage = targetBehavior.ApplyWeaponTypeResistance(damage, damageSource);
        }

        /// <summary>
        /// Only players take temporal burn: a share of the final damage, clamped to between 0 and
        /// 1.5 times, goes to temporal stability, once per DamageSource. Example: 8 damage with
        /// ratio 0.5 gives 4.
        /// </summary>
        internal static void TryApplyTemporalBurnFromSourceAffixes(Entity target, DamageSource damageSource, float finalDamage)
        {
            if (!(target is EntityPlayer) || damageSource == null || finalDamage <= 0f)
            {
                return;
            }

            ChampionEliteBehavior sourceBehavior = ResolveSourceBehavior(damageSource);
            SourceAffixFlags sourceAffixFlags = GetSourceAffixFlags(damageSource, sourceBehavior);
            if ((sourceAffixFlags & SourceAffixFlags.TemporalBurn) == 0)
            {
                return;
            }

            if (!TryMarkTemporalBurnProcessed(damageSource))
            {
                return;
            }

            float temporalMultiplier = Math.Clamp(Config.TemporalBurnStabilityDamageMultiplier, 0f, MaxTemporalBurnStabilityDamageMultiplier);
            float temporalStabilityDamage = Math.Max(0f, finalDamage) * temporalMultiplier;
            if (temporalStabilityDamage <= 0f)
            {
                return;
            }

            ChampionEliteReflection.TryApplyTemporalStabilityDamage(target, temporalStabilityDamage);
        }

        /// <summary>
        /// Returns true only the first time a given DamageSource instance is seen.
        /// </summary>
        private static bool TryMarkTemporalBurnProcessed(DamageSource damageSource)
        {
            lock (temporalBurnProcessedDamageSourcesLock)
            {
                if (temporalBurnProcessedDamageSources.TryGetValue(damageSource, out _))
                {
                    return false;
                }

                temporalBurnProcessedDamageSources.Add(damageSource, new object());
                return true;
            }
        }

        private static float GetOutgoingDamageMultiplier(DamageSource damageSource, ChampionEliteBehavior sourceBehavior)
        {
            SourceAffixFlags sourceAffixFlags = GetSourceAffixFlags(damageSource, sourceBehavior);
            return GetOutgoingDamageMultiplierFromSourceAffixes(sourceAffixFlags);
        }

        /// <summary>
        /// Checks the three candidates for a ranked behavior first, then their projectile owners.
        /// The first hit wins.
        /// </summary>
        private static ChampionEliteBehavior ResolveSourceBehavior(DamageSource damageSource)
        {
            if (damageSource == null)
            {
                return null;
            }

            List<Entity> entityCandidates = new List<Entity>(3)
            {
                damageSource.GetCauseEntity(),
                damageSource.CauseEntity,
                damageSource.SourceEntity
            };

            foreach (Entity entityCandidate in entityCandidates)
            {
                ChampionEliteBehavior behavior = ResolveEliteBehaviorForDamageSourceEntity(entityCandidate);
                if (behavior != null)
                {
                    return behavior;
                }
            }

            foreach (Entity entityCandidate in entityCandidates)
            {
                Entity projectileOwner = ChampionEliteReflection.TryGetProjectileOwner(entityCandidate);
                ChampionEliteBehavior ownerBehavior = ResolveEliteBehaviorForDamageSourceEntity(projectileOwner);
                if (ownerBehavior != null)
                {
                    return ownerBehavior;
                }
            }

            return null;
        }

        /// <summary>
        /// Reloads the behavior from attributes before checking rank, so the attacker's latest
        /// persisted state is used. An agent with a stored rank but no behavior gets one created
        /// and attached, which lasts beyond this call.
        /// </summary>
        private static ChampionEliteBehavior ResolveEliteBehaviorForDamageSourceEntity(Entity entityCandidate)
        {
            if (entityCandidate == null)
            {
                return null;
            }

            ChampionEliteBehavior behavior = entityCandidate.GetBehavior<ChampionEliteBehavior>();
            if (behavior != null)
            {
                behavior.LoadStateFromAttributes();
                return behavior.Rank != MonsterRank.None ? behavior : null;
            }

            if (!(entityCandidate is EntityAgent))
            {
                return null;
            }

            SyncedTreeAttribute tree = entityCandidate.WatchedAttributes ?? entityCandidate.Attributes;
            if (tree == null || tree.GetInt(RankKey, (int)MonsterRank.None) == (int)MonsterRank.None)
            {
                return null;
            }

            // Created through the class registry by BehaviorCode, then attached so later lookups
            // find it directly.
            behavior = entityCandidate.Api?.ClassRegistry.CreateEntityBehavior(entityCandidate, BehaviorCode) as ChampionEliteBehavior;
            if (behavior == null)
            {
                return null;
            }

            entityCandidate.AddBehavior(behavior);
            behavior.LoadStateFromAttributes();
            return behavior.Rank != MonsterRank.None ? behavior : null;
        }

        /// <summary>
        /// Unique and Minion share UniqueTints and the other ranks use ChampionTints. The index is
        /// clamped into range.
        /// </summary>
        private EliteTint GetTint()
        {
            EliteTint[] tints = Rank == MonsterRank.Unique || Rank == MonsterRank.Minion
                ? ChampionEliteDefinitions.UniqueTints
                : ChampionEliteDefinitions.ChampionTints;

            int index = Math.Clamp(TintIndex, 0, tints.Length - 1);
            return tints[index];
        }

        private string GetTintName()
        {
            return GetTint().Name;
        }

        private string GetRankName()
        {
            return Rank switch
            {
                MonsterRank.Unique => "Unique",
                MonsterRank.Champion => "Champion",
                MonsterRank.Minion => "Minion",
                MonsterRank.Treasure => "Treasure",
                _ => "None"
            };
        }

        private static string GetAffixName(MonsterAffix affix)
        {
            return ChampionEliteDefinitions.GetAffixDefinition(affix).DisplayName;
        }

        /// <summary>
        /// Living agents that are creatures, not players, game-domain rust monsters, and not on the
        /// outlaw list.
        /// </summary>
        public static bool IsEligibleEntity(Entity entity)
        {
            return entity is EntityAgent
                && entity.Alive
                && entity.IsCreature
                && !(entity is EntityPlayer)
                && !IsOutlawModEntity(entity)
                && IsRustMonsterEntity(entity);
        }

        /// <summary>
        /// Example: "drifter-deep" and "drifter" match, while "drifterling" doesn't.
        /// </summary>
        public static bool IsRustMonsterCodePath(string codePath)
        {
            if (string.IsNullOrWhiteSpace(codePath))
            {
                return false;
            }

            string normalized = codePath.ToLowerInvariant();
            return RustMonsterCodePrefixes.Any(prefix => normalized == prefix || normalized.StartsWith(prefix + "-", StringComparison.Ordinal));
        }

        public static bool IsRustMonsterCode(AssetLocation code)
        {
            return IsVanillaGameCode(code) && IsRustMonsterCodePath(code.Path);
        }

        public static bool IsTreasureBaseEntityCodePath(string codePath)
        {
            if (string.IsNullOrWhiteSpace(codePath))
            {
                return false;
            }

            return codePath.Equals("drifter", StringComparison.OrdinalIgnoreCase)
                || codePath.StartsWith("drifter-", StringComparison.OrdinalIgnoreCase);
        }

        public static bool IsTreasureBaseEntityCode(AssetLocation code)
        {
            return IsVanillaGameCode(code) && IsTreasureBaseEntityCodePath(code.Path);
        }

        /// <summary>
        /// Uses the world's sea level when available, else 110. Example: with a required depth of
        /// 20, y 90 qualifies at sea level 110 but y 91 doesn't.
        /// </summary>
        public static bool IsTreasureDepthEligible(IWorldAccessor world, double yCoordinate)
        {
            if (!Config.TreasureDrifterSpawningEnabled)
            {
                return false;
            }

            double seaLevel = ChampionEliteReflection.TryGetWorldSeaLevel(world, out double worldSeaLevel)
                ? worldSeaLevel
                : 110d;
            return yCoordinate <= (seaLevel - Config.TreasureSpawnDepthBelowSeaLevel);
        }

        private static bool IsRustMonsterEntity(Entity entity)
        {
            AssetLocation code = ((RegistryObject)entity).Code ?? entity.Properties?.Code;
            return IsRustMonsterCode(code);
        }

        private static bool IsOutlawModEntity(Entity entity)
        {
            AssetLocation code = ((RegistryObject)entity).Code ?? entity.Properties?.Code;
            return IsOutlawModEntityCode(code);
        }

        /// <summary>
        /// Matches listed paths case-insensitively, in the OutlawModDomain or game domain only.
        /// </summary>
        private static bool IsOutlawModEntityCode(AssetLocation code)
        {
            if (code == null)
            {
                return false;
            }

            bool isOutlawModDomain = string.Equals(code.Domain, OutlawModDomain, StringComparison.OrdinalIgnoreCase);
            bool isVanillaDomain = IsVanillaGameCode(code);
            if (!isOutlawModDomain && !isVanillaDomain)
            {
                return false;
            }

            return OutlawModEntityCodePaths.Any(path => code.Path.Equals(path, StringComparison.OrdinalIgnoreCase));
        }

        private static bool IsDrifterEntity(Entity entity)
        {
            AssetLocation code = ((RegistryObject)entity).Code ?? entity.Properties?.Code;
            return IsTreasureBaseEntityCode(code);
        }

        private static bool IsVanillaGameCode(AssetLocation code)
        {
            return code != null && string.Equals(code.Domain, VanillaGameDomain, StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsTreasureSpawnCandidate(Entity entity)
        {
            if (!Config.TreasureDrifterSpawningEnabled || !IsDrifterEntity(entity))
            {
                return false;
            }

            return IsBelowSeaLevelDepth(entity, Config.TreasureSpawnDepthBelowSeaLevel);
        }

        private static bool IsBelowSeaLevelDepth(Entity entity, float minDepthBelowSeaLevel)
        {
            double seaLevel = ChampionEliteReflection.TryGetWorldSeaLevel(entity.World, out double worldSeaLevel)
                ? worldSeaLevel
                : 110d;
            return entity.Pos.Y <= (seaLevel - minDepthBelowSeaLevel);
        }

        /// <summary>
        /// Only an exact "bell" or a path starting with "bell-" matches, so "bellhead" paths don't.
        /// </summary>
        private static bool IsBellEntity(Entity entity)
        {
            string codePath = ((RegistryObject)entity).Code?.Path ?? entity.Properties?.Code?.Path ?? string.Empty;
            string normalized = codePath.ToLowerInvariant();
            if (normalized.Length == 0)
            {
                return false;
            }

            return normalized == "bell" || normalized.StartsWith("bell-", StringComparison.Ordinal);
        }

        /// <summary>
        /// Strips state from entities that carry a rank but are no longer rust monsters or are on
        /// the outlaw list. The server removes the recorded health bonus and resets every key,
        /// marking minions done so nothing spawns. Both sides reset the fields and the render
        /// color. Returns false when there is nothing to clear.
        /// </summary>
        private bool TryClearEliteStateForNonRustEntity()
        {
            if (Rank == MonsterRank.None || (IsRustMonsterEntity(entity) && !IsOutlawModEntity(entity)))
            {
                return false;
            }

            ITreeAttribute storage = GetStorageAttributes();
            if (storage != null && entity.World.Side == EnumAppSide.Server)
            {
                float appliedBonus = (float)storage.GetDouble(HealthBonusAppliedKey, 0.0);
                if (Math.Abs(appliedBonus) > 0.0001f)
                {
                    ChampionEliteReflection.TryOffsetHealth(entity, -appliedBonus);
                }

                storage.SetDouble(HealthBonusAppliedKey, 0.0);
                storage.SetInt(RankKey, (int)MonsterRank.None);
                storage.SetInt(TintKey, -1);
                storage.SetInt(Affix0Key, -1);
                storage.SetInt(Affix1Key, -1);
                storage.SetInt(TreasureMobTagKey, 0);
                storage.SetInt(HasSplitKey, 0);
                storage.SetInt(SplitOffspringKey, 0);
                storage.SetInt(UniqueMinionsSpawnedKey, 1);
                storage.SetInt(UniqueMinionSpawnedCountKey, 0);
            }

            Rank = MonsterRank.None;
            TintIndex = -1;
            affixes.Clear();
            ChampionEliteReflection.TrySetRenderColor(entity, new Vec4f(1f, 1f, 1f, 1f));
            return true;
        }

        /// <summary>
        /// Checked in order with StartsWith on the lower-case path, so any path beginning with
        /// "bell" uses the bell multiplier.
        /// </summary>
        private float GetGiantismSizeMultiplierForEntity()
        {
            string codePath = ((RegistryObject)entity).Code?.Path ?? entity.Properties?.Code?.Path ?? string.Empty;
            string normalized = codePath.ToLowerInvariant();

            if (normalized.StartsWith("bell", StringComparison.Ordinal))
            {
                return Config.GiantismBellSizeMultiplier;
            }

            if (normalized.StartsWith("shiver", StringComparison.Ordinal))
            {
                return Config.GiantismShiverSizeMultiplier;
            }

            if (normalized.StartsWith("bowtorn", StringComparison.Ordinal))
            {
                return Config.GiantismBowtornSizeMultiplier;
            }

            if (normalized.StartsWith("locust", StringComparison.Ordinal))
            {
                return Config.GiantismLocustSizeMultiplier;
            }

            if (normalized.StartsWith("drifter", StringComparison.Ordinal))
            {
                return Config.GiantismDrifterSizeMultiplier;
            }

            return Config.GiantismSizeMultiplier;
        }

        private float GetExtraFastSpeedMultiplierForEntity()
        {
            string codePath = ((RegistryObject)entity).Code?.Path ?? entity.Properties?.Code?.Path ?? string.Empty;
            string normalized = codePath.ToLowerInvariant();

            if (normalized.StartsWith("locust", StringComparison.Ordinal))
            {
                return Config.ExtraFastLocustSpeedMultiplier;
            }

            if (normalized.StartsWith("bowtorn", StringComparison.Ordinal))
            {
                return Config.ExtraFastBowtornSpeedMultiplier;
            }

            if (normalized.StartsWith("shiver", StringComparison.Ordinal))
            {
                return Config.ExtraFastShiverSpeedMultiplier;
            }

            return Config.ExtraFastDefaultSpeedMultiplier;
        }

        /// <summary>
        /// Sizes below 1 count as 1. Example: size 1.5 with 0.5 per step gives a reach multiplier
        /// of 1.25.
        /// </summary>
        private static float GetGiantismReachMultiplier(float sizeMultiplier)
        {
            float sizeDelta = Math.Max(1f, sizeMultiplier);
            return 1f + (sizeDelta - 1f) * Config.GiantismReachScalePerSizeDelta;
        }

        /// <summary>
        /// Watched attributes are preferred, so stored state reaches clients when that tree exists.
        /// </summary>
        private ITreeAttribute GetStorageAttributes()
        {
            return entity.WatchedAttributes ?? entity.Attributes;
        }

        /// <summary>
        /// Minion, Treasure and None hold no affixes. Unique is trimmed and topped up to two,
        /// Champion to one.
        /// </summary>
        private void EnsureAffixCountMatchesRank()
        {
            if (Rank == MonsterRank.Minion)
            {
                affixes.Clear();
                return;
            }
            if (Rank == MonsterRank.Treasure)
            {
                affixes.Clear();
                return;
            }

            if (Rank == MonsterRank.Unique)
            {
                NormalizeCurrentAffixes(2);
                AddRandomAffixesUntilCount(2);
                return;
            }

            if (Rank == MonsterRank.Champion)
            {
                NormalizeCurrentAffixes(1);
                AddRandomAffixesUntilCount(1);
                return;
            }

            affixes.Clear();
        }

        /// <summary>
        /// Out-of-range indexes are rerolled within the rank's tint count. Treasure is fixed at 0.
        /// </summary>
        private void EnsureTintIndexMatchesRank()
        {
            if (Rank == MonsterRank.None)
            {
                TintIndex = -1;
                return;
            }

            if (Rank == MonsterRank.Treasure)
            {
                TintIndex = 0;
                return;
            }

            int tintCount = GetTintCountForRank(Rank);
            if (TintIndex < 0 || TintIndex >= tintCount)
            {
                TintIndex = entity.World.Rand.Next(tintCount);
            }
        }

        /// <summary>
        /// Draws a full shuffled affix order and adds each one that is neither present nor
        /// conflicting until the target is met. It may stop short.
        /// </summary>
        private void AddRandomAffixesUntilCount(int targetCount)
        {
            if (targetCount <= 0)
            {
                affixes.Clear();
                return;
            }

            int needed = targetCount - affixes.Count;
            if (needed <= 0)
            {
                return;
            }

            IEnumerable<MonsterAffix> picks = PickDistinctAffixesForEntity(ChampionEliteDefinitions.Affixes.Length, entity.World.Rand);
            foreach (MonsterAffix affix in picks)
            {
                if (affixes.Contains(affix))
                {
                    continue;
                }
                if (!CanAddAffix(affixes, affix))
                {
                    continue;
                }

                affixes.Add(affix);
                if (affixes.Count >= targetCount)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Rank bonus, plus the Giantism bonus when that affix is present.
        /// </summary>
        private float GetFlatHealthBonus()
        {
            float rankBonus = Rank switch
            {
                MonsterRank.Champion => Config.ChampionFlatHealthBonus,
                MonsterRank.Unique => Config.UniqueFlatHealthBonus,
                MonsterRank.Minion => Config.MinionFlatHealthBonus,
                MonsterRank.Treasure => Config.TreasureFlatHealthBonus,
                _ => 0f
            };
            float giantismBonus = HasAffix(MonsterAffix.Giantism) ? Config.GiantismFlatHealthBonus : 0f;
            return rankBonus + giantismBonus;
        }

        private static int GetTintCountForRank(MonsterRank rank)
        {
            return rank switch
            {
                MonsterRank.Unique or MonsterRank.Minion => ChampionEliteDefinitions.UniqueTints.Length,
                MonsterRank.Champion => ChampionEliteDefinitions.ChampionTints.Length,
                MonsterRank.Treasure => 1,
                _ => 0
            };
        }

        /// <summary>
        /// Moves RGB toward white by the clamped factor and leaves alpha unchanged. Example: R 0.2
        /// with factor 0.5 becomes 0.6.
        /// </summary>
        private static Vec4f LightenTint(Vec4f color, float factor)
        {
            float clamped = Math.Clamp(factor, 0f, 1f);
            return new Vec4f(
                color.R + (1f - color.R) * clamped,
                color.G + (1f - color.G) * clamped,
                color.B + (1f - color.B) * clamped,
                color.A);
        }

        /// <summary>
        /// Draws without replacement, skipping Splitting for bells and anything that conflicts with
        /// earlier picks. It may return fewer than count.
        /// </summary>
        private IEnumerable<MonsterAffix> PickDistinctAffixesForEntity(int count, Random rand)
        {
            List<MonsterAffix> available = ChampionEliteDefinitions.Affixes.Select(def => def.Affix).ToList();
            List<MonsterAffix> picked = new List<MonsterAffix>(count);

            while (picked.Count < count && available.Count > 0)
            {
                int index = rand.Next(available.Count);
                MonsterAffix affix = available[index];
                available.RemoveAt(index);

                if (!CanNaturallyRollAffix(affix) || !CanAddAffix(picked, affix))
                {
                    continue;
                }

                picked.Add(affix);
            }

            return picked;
        }

        private bool CanNaturallyRollAffix(MonsterAffix affix)
        {
            if (affix == MonsterAffix.Splitting && IsBellEntity(entity))
            {
                return false;
            }

            return true;
        }

        private bool IsSplitOffspring()
        {
            ITreeAttribute tree = GetStorageAttributes();
            return tree != null && tree.GetInt(SplitOffspringKey, 0) == 1;
        }

        /// <summary>
        /// ToList runs before Clear because the lazy source is the affixes list itself; clearing
        /// first would leave nothing to read.
        /// </summary>
        private void NormalizeCurrentAffixes(int maxAffixCount)
        {
            List<MonsterAffix> normalized = NormalizeAffixSelection(affixes, maxAffixCount).ToList();
            affixes.Clear();
            affixes.AddRange(normalized);
        }

        /// <summary>
        /// Lazily yields distinct, non-conflicting affixes in source order up to the limit. A limit
        /// of 0 or less yields nothing.
        /// </summary>
        private static IEnumerable<MonsterAffix> NormalizeAffixSelection(IEnumerable<MonsterAffix> source, int maxAffixCount)
        {
            if (maxAffixCount <= 0)
            {
                yield break;
            }

            List<MonsterAffix> selected = new List<MonsterAffix>(maxAffixCount);
            foreach (MonsterAffix affix in source.Distinct())
            {
                if (!CanAddAffix(selected, affix))
                {
                    continue;
                }

                selected.Add(affix);
                yield return affix;

                if (selected.Count >= maxAffixCount)
                {
                    yield break;
                }
            }
        }

        private static bool CanAddAffix(IEnumerable<MonsterAffix> currentAffixes, MonsterAffix candidateAffix)
        {
            foreach (MonsterAffix current in currentAffixes)
            {
                if (AreAffixesMutuallyExclusive(current, candidateAffix))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Only Splitting and Giantism exclude each other, in either order.
        /// </summary>
        private static bool AreAffixesMutuallyExclusive(MonsterAffix firstAffix, MonsterAffix secondAffix)
        {
            return (firstAffix == MonsterAffix.Splitting && secondAffix == MonsterAffix.Giantism)
                || (firstAffix == MonsterAffix.Giantism && secondAffix == MonsterAffix.Splitting);
        }

        /// <summary>
        /// Writes the value under sourceKey for each named stat. Exceptions from entities without
        /// that stat are swallowed.
        /// </summary>
        private void ApplyStatMultiplier(string sourceKey, float multiplier, params string[] statNames)
        {
            foreach (string statName in statNames)
            {
                if (string.IsNullOrWhiteSpace(statName))
                {
                    continue;
                }

                try
                {
                    entity.Stats.Set(statName, sourceKey, multiplier, false);
                }
                catch
                {
                    // Some entities may have limited stat support; fallback controls are applied separately.
                }
            }
        }
    }
}
