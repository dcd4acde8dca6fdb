/*
 * Defines the tailoring skill, the shared XP and item-classification helpers the patches call, and
 * the mod system that connects them to the game. StartPre builds the Tailoring skill and stores it
 * in a static property. The patches read that property and its ability IDs, and they return early
 * when it is null or when an optional ability's ID is -1. On the client, display strings are
 * replaced with their translations. On the server, Harmony patches are applied, several of them
 * only when a matching mod is enabled. Items are identified everywhere by the domain and path
 * strings of their code.
 */
using System;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Server;
using Vintagestory.API.Client;
using HarmonyLib;
using Vintagestory.API.Config;
using XLib.XLeveling;

namespace XSkillsTailoring
{
    // Skill definition
    public class Tailoring : Skill
    {
        // Ability IDs — indices into PlayerSkill's ability array.
        public int SpindlewiseId { get; private set; }
        /// <summary>
        /// Set to -1 in the constructor when neither the knitting mod nor the wool mod is enabled,
        /// so callers must check for a negative value before using it as an index.
        /// </summary>
        public int NeedlewiseId { get; private set; }
        public int SoSewMeId { get; private set; }
        public int SwiftFingersId { get; private set; }
        public int AwlAwareId { get; private set; }
        public int MeasuredWorkId { get; private set; }
        public int ThreadkeeperId { get; private set; }
        public int DyerId { get; private set; }
        public int SenseOfDyingId { get; private set; }
        public int TailorId { get; private set; }
        public int ScrapsId { get; private set; }
        /// <summary>
        /// Like NeedlewiseId, this stays -1 unless the spinningwheel mod is enabled.
        /// </summary>
        public int FibercraftMasterId { get; private set; }
        public int PatternCutterId { get; private set; }
        public int DarnItId { get; private set; }
        public int FroggerId { get; private set; }

        /// <summary>
        /// Registers the skill with XLeveling and then adds abilities in a fixed order. Each
        /// AddAbility result is stored, both for the patches and for attaching requirements through
        /// this[id]. Because of that, an ability has to be added before any ability that requires
        /// it.
        /// </summary>
        public Tailoring(ICoreAPI api) : base(
            "tailoring",
            "xskillstailoring:skill-tailoring",
            "xskillstailoring:group-tailoring",
            200, 1.33f, 25)
        {
            // Because of the ?., the skill is still built but not registered when no XLeveling
            // instance is available.
            XLeveling.Instance(api)?.RegisterSkill(this);

            // Needlewise is only added when the knitting or wool mod is loaded.
            bool knittingEnabled = api.ModLoader.IsModEnabled("knitting");
            bool woolEnabled = api.ModLoader.IsModEnabled("wool");
            bool spinningWheelEnabled = api.ModLoader.IsModEnabled("spinningwheel");

            SpindlewiseId = AddAbility(new Ability(
                "spindlewise", "xskillstailoring:ability-spindlewise",
                "xskillstailoring:abilitydesc-spindlewise",
                1, 3, new[] { 15, 30, 50 }
            ));

            // Assigned before the mod check so the patches' "< 0" tests can tell when the ability
            // was never added.
            NeedlewiseId = -1;
            if (knittingEnabled || woolEnabled)
            {
                NeedlewiseId = AddAbility(new Ability(
                    "needlewise", "xskillstailoring:ability-needlewise",
                    "xskillstailoring:abilitydesc-needlewise",
                    1, 3, new[] { 15, 30, 50 }
                ));
            }

            SoSewMeId = AddAbility(new Ability(
                "sosewme", "xskillstailoring:ability-sosewme",
                "xskillstailoring:abilitydesc-sosewme",
                1, 3, new[] { 5, 0, 5, 15, 0, 15, 30, 0, 30 }
            ));

            Ability swiftFingers = new Ability(
                "swiftfingers", "xskillstailoring:ability-swiftfingers",
                "xskillstailoring:abilitydesc-swiftfingers",
                1, 3, new[] { 10, 0, 10, 20, 0, 10, 40, 0, 40 }
            );
            // this[SpindlewiseId] looks up the ability added just above, which is why Spindlewise
            // comes first.
            swiftFingers.AddRequirement(new AbilityRequirement(this[SpindlewiseId], 1));
            SwiftFingersId = AddAbility(swiftFingers);

            AwlAwareId = AddAbility(new Ability(
                "awlaware", "xskillstailoring:ability-awlaware",
                "xskillstailoring:abilitydesc-awlaware",
                3, 3, new[] { 15, 30, 50 }
            ));

            MeasuredWorkId = AddAbility(new Ability(
                "measuredwork", "xskillstailoring:ability-measuredwork",
                "xskillstailoring:abilitydesc-measuredwork",
                3, 3, new[] { 15, 30, 50 }
            ));

            ThreadkeeperId = AddAbility(new Ability(
                "threadkeeper", "xskillstailoring:ability-threadkeeper",
                "xskillstailoring:abilitydesc-threadkeeper",
                3, 3, new[] { 5, 0, 5, 15, 0, 15, 30, 0, 30 }
            ));

            DyerId = AddAbility(new Ability(
                "dyer", "xskillstailoring:ability-dyer",
                "xskillstailoring:abilitydesc-dyer",
                3, 3, new[] { 10, 20, 35 }
            ));

            Ability senseOfDying = new Ability(
                "senseofdying", "xskillstailoring:ability-senseofdying",
                "xskillstailoring:abilitydesc-senseofdying",
                5, 1, 0
            );
            senseOfDying.AddRequirement(new AbilityRequirement(this[DyerId], 1));
            SenseOfDyingId = AddAbility(senseOfDying);

            TailorId = AddAbility(new Ability(
                "tailor", "xskillstailoring:ability-tailor",
                "xskillstailoring:abilitydesc-tailor",
                5, 1, new[] { 40 }
            ));
            // The Tailor ability is also recorded as the skill's SpecialisationID.
            SpecialisationID = TailorId;

            Ability scraps = new Ability(
                "scraps", "xskillstailoring:ability-scraps",
                "xskillstailoring:abilitydesc-scraps",
                5, 3, new[] { 5, 0, 5, 15, 0, 15, 30, 0, 30 }
            );
            scraps.AddRequirement(new AbilityRequirement(this[ThreadkeeperId], 1));
            ScrapsId = AddAbility(scraps);

            // Follows the same -1 convention as Needlewise, and the spinning wheel patch returns
            // early while the value is negative.
            FibercraftMasterId = -1;
            if (spinningWheelEnabled)
            {
                Ability fibercraftMaster = new Ability(
                    "fibercraftmaster", "xskillstailoring:ability-fibercraftmaster",
                    "xskillstailoring:abilitydesc-fibercraftmaster",
                    5, 2, new[] { 5, 0, 5, 10, 0, 5 }
                );
                fibercraftMaster.AddRequirement(new AbilityRequirement(this[ThreadkeeperId], 1));
                FibercraftMasterId = AddAbility(fibercraftMaster);
            }

            Ability patternCutter = new Ability(
                "patterncutter", "xskillstailoring:ability-patterncutter",
                "xskillstailoring:abilitydesc-patterncutter",
                7, 3, new[] { 5, 0, 5, 15, 0, 15, 30, 0, 30 }
            );
            patternCutter.AddRequirement(new AbilityRequirement(this[MeasuredWorkId], 1));
            PatternCutterId = AddAbility(patternCutter);

            Ability darnit = new Ability(
                "darnit", "xskillstailoring:ability-darnit",
                "xskillstailoring:abilitydesc-darnit",
                7, 3, new[] { 15, 30, 50 }
            );
            darnit.AddRequirement(new AbilityRequirement(this[ScrapsId], 1));
            DarnItId = AddAbility(darnit);

            Ability frogger = new Ability(
                "frogger", "xskillstailoring:ability-frogger",
                "xskillstailoring:abilitydesc-frogger",
                10, 1, 0
            );
            // Frogger has three requirements, each at level 1: Pattern Cutter, Scraps and
            // Threadkeeper, all of which are added earlier in this constructor.
            frogger.AddRequirement(new AbilityRequirement(this[PatternCutterId], 1));
            frogger.AddRequirement(new AbilityRequirement(this[ScrapsId], 1));
            frogger.AddRequirement(new AbilityRequirement(this[ThreadkeeperId], 1));
            FroggerId = AddAbility(frogger);

            // Selects XLeveling's quadratic experience equation and sets its three parameters.
            // This code only passes these values on and uses them nowhere else.
            ExperienceEquation = QuadraticEquation;
            ExpBase = 40;
            ExpMult = 10;
            ExpEquationValue = 0.8f;

            // Multipliers are keyed by character class code and range from 0.3 down to -0.15.
            // Classes that are not listed get no entry.
            ClassExpMultipliers["tailor"] = 0.3f;
            ClassExpMultipliers["handwright"] = 0.15f;
            ClassExpMultipliers["innkeeper"] = 0.1f;
            ClassExpMultipliers["wanderer"] = 0.05f;
            ClassExpMultipliers["farmer"] = 0.05f;
            ClassExpMultipliers["gatherer"] = 0.05f;
            ClassExpMultipliers["forager"] = 0.05f;
            ClassExpMultipliers["blacksmith"] = -0.15f;
            ClassExpMultipliers["miner"] = -0.15f;
            ClassExpMultipliers["deepforger"] = -0.15f;
            ClassExpMultipliers["lumberjack"] = -0.1f;
            ClassExpMultipliers["entropic"] = -0.1f;
            ClassExpMultipliers["hunter"] = -0.05f;
            ClassExpMultipliers["wildrunner"] = -0.05f;
            ClassExpMultipliers["druid"] = -0.05f;
            ClassExpMultipliers["archer"] = -0.05f;
        }
    }

    // Utility class - static XP constants, skill accessors, and ingredient
    // classification helpers — the single source of truth for the tailoring XP economy
    // and material identification.
    // -------
    // Fiber and twine form the base XP tier. Twine is a refining step over
    // raw fiber, so it carries more. Linen is the first crafted textile product,
    // cloth and leather are more refined still. Plain vs dyed vs pattern
    // variants are all classified, but identically for XP purposes.
    // -------
    // Spinning wheel carries slightly less XP per operation than the drop
    // spindle. Knitting and the dye barrel carry more, the leather barrel
    // carries the most.
    // -------
    // Classification helpers use exact-match for items that only have one registration
    // pattern (flax) and domain+prefix for domains with many patterns.
    public static class TailoringXp
    {
        // ----------------------------------------------------------------------------
        // XP values per ingredient type
        // ----------------------------------------------------------------------------

        public const float IngredientFiber  = 0.05f;  // raw plant or animal fiber
        public const float IngredientTwine  = 0.1f;   // any twine pattern
        public const float IngredientLinen  = 0.15f;  // any linen pattern
        public const float IngredientCloth  = 0.20f;  // any cloth pattern
        public const float IngredientLeather = 0.20f; // any leather pattern

        // ----------------------------------------------------------------------------
        // XP values per recipe action
        // ----------------------------------------------------------------------------

        public const float SpinningWheel = 0.10f;
        public const float DropSpindle   = 0.15f;
        public const float Knitting      = 0.20f;
        public const float DyeBarrel     = 0.20f;
        public const float LeatherBarrel = 0.30f;

        // ----------------------------------------------------------------------------
        // Skill accessor
        // ----------------------------------------------------------------------------

        public static PlayerSkill GetSkill(IPlayer player)
        {
            // Returns null when the skill was never built, the player is null, the player has no
            // entity, or the entity has no PlayerSkillSet behavior. Otherwise it indexes the skill
            // set by the skill's Id, and the patches treat a null result as giving nothing.
            Tailoring skill = XSkillsTailoringModSystem.Tailoring;
            if (skill == null) return null;
            if (player == null) return null;
            return player.Entity?.GetBehavior<PlayerSkillSet>()?[skill.Id];
        }

        // ----------------------------------------------------------------------------
        // Ingredient XP — returns 0 if item is not a tailoring ingredient
        // ----------------------------------------------------------------------------

        public static float GetIngredientXp(string domain, string path)
        {
            // The checks run in order and the first match wins. For example, ("wool",
            // "twine-wool-red") fails IsRawFiber because it lacks the "fibers-" prefix, then
            // matches IsWoolTwine and returns 0.1. ("game", "cloth-plain") reaches IsPlainCloth
            // and returns 0.20.
            if (IsRawFiber(domain, path))  return IngredientFiber;
            if (IsAnyTwine(domain, path))  return IngredientTwine;
            if (IsLinen(domain, path))     return IngredientLinen;
            if (IsPlainCloth(domain, path)) return IngredientCloth;
            if (IsDyedCloth(domain, path))  return IngredientCloth;
            if (IsPatternCloth(domain, path)) return IngredientCloth;
            if (IsAnyLeather(domain, path)) return IngredientLeather;
            return 0f;
        }

        // ----------------------------------------------------------------------------
        // Ingredient classification helpers
        // ----------------------------------------------------------------------------

        public static bool IsRawFiber(string domain, string path)
        {
            // Each domain test comes first, so StartsWith is only reached, and can only throw on a
            // null path, when that domain matches.
            if (domain == "game" && path == "flaxfibers") return true;
            if (domain == "tailorsdelight" && path.StartsWith("fiber-")) return true;
            if (domain == "wool" && path.StartsWith("fibers-")) return true;
            return false;
        }

        public static bool IsFlaxTwine(string domain, string path)
            => domain == "game" && path == "flaxtwine";

        public static bool IsTDTwine(string domain, string path)
            => domain == "tailorsdelight" && path.StartsWith("twine-");

        public static bool IsWoolTwine(string domain, string path)
            => domain == "wool" && path.StartsWith("twine-wool-");

        public static bool IsAnyTwine(string domain, string path)
            => IsFlaxTwine(domain, path) || IsTDTwine(domain, path) || IsWoolTwine(domain, path);

        public static bool IsLinen(string domain, string path)
            => domain == "game" && path.StartsWith("linen-");

        public static bool IsPlainCloth(string domain, string path)
            => domain == "game" && path == "cloth-plain";

        public static bool IsDyedCloth(string domain, string path)
        {
            // Every game "cloth-" code except "cloth-plain" counts as dyed, so plain cloth is
            // matched only by IsPlainCloth. Any tailorsdelight "cloth-" code also counts as dyed.
            if (domain == "game" && path.StartsWith("cloth-") && path != "cloth-plain") return true;
            if (domain == "tailorsdelight" && path.StartsWith("cloth-")) return true;
            if (domain == "wool" && path.StartsWith("cloth-wool-")) return true;
            return false;
        }

        // Checkered and panel cloth from tailorsdelight.
        public static bool IsPatternCloth(string domain, string path)
        {
            // Neither prefix begins with "cloth-", so IsDyedCloth never matches these codes, and
            // this separate check is needed for them.
            if (domain == "tailorsdelight" && path.StartsWith("checkeredcloth-")) return true;
            if (domain == "tailorsdelight" && path.StartsWith("panel-cloth-")) return true;
            return false;
        }

        public static bool IsAnyLeather(string domain, string path)
        {
            if (domain == "game" && path.StartsWith("leather-")) return true;
            if (domain == "tailorsdelight" && path.StartsWith("leather-")) return true;
            return false;
        }

        // ----------------------------------------------------------------------------
        // Tool and consumable classification helpers
        // ----------------------------------------------------------------------------

        public static bool IsWoolNeedle(string domain, string path)
            => domain == "wool" && path.StartsWith("kneedle-");

        /// <summary>
        /// This is a type test, so subclasses of ItemWearable also count.
        /// </summary>
        public static bool IsWearable(CollectibleObject collectible)
            => collectible is Vintagestory.GameContent.ItemWearable;

        /// <summary>
        /// An item counts as a backpack when backpack.quantitySlots in its attributes is above
        /// zero. A missing key falls back to the 0 passed to AsInt, and null attributes
        /// short-circuit to false.
        /// </summary>
        public static bool IsBackpack(CollectibleObject collectible)
            => collectible?.Attributes != null
            && collectible.Attributes["backpack"]["quantitySlots"].AsInt(0) > 0;

        public static bool IsClothingOrBackpack(CollectibleObject collectible)
            => IsWearable(collectible) || IsBackpack(collectible);

        public static bool IsSewingConsumable(string domain, string path)
        {
            // The game prefix has no dash, so every game code starting with "sewingkit" qualifies.
            if (domain == "game" && path.StartsWith("sewingkit")) return true;
            if (domain == "tailorsdelight" && path.StartsWith("needle-")) return true;
            return false;
        }

        public static bool IsBarrelDyeOutput(string domain, string path)
        {
            // Any item in the linenbackpacks domain counts, whatever its path. The other entries
            // reuse the twine and dyed-cloth checks above.
            if (IsTDTwine(domain, path)) return true;
            if (IsDyedCloth(domain, path)) return true;
            if (domain == "tailorsdelight" && path.StartsWith("cloth-")) return true;
            if (domain == "tailorsdelight" && path.StartsWith("leather-")) return true;
            if (domain == "linenbackpacks") return true;
            if (IsWoolTwine(domain, path)) return true;
            return false;
        }

        public static bool IsFinishedLeather(string domain, string path)
        {
            // From the game domain only normal and sturdy leather count, while any tailorsdelight
            // "leather-" code does. IsAnyLeather, by contrast, accepts every game "leather-" code.
            if (domain == "game" && path.StartsWith("leather-normal-")) return true;
            if (domain == "game" && path.StartsWith("leather-sturdy-")) return true;
            if (domain == "tailorsdelight" && path.StartsWith("leather-")) return true;
            return false;
        }

        public static bool IsLeatherBundle(string domain, string path)
            => domain == "tailorsdelight" && path.StartsWith("leatherbundle-");
    }

    // ModSystem entry point. Instantiates the skill, applies the Harmony patches,
    // and wires up lang lookups.
    public class XSkillsTailoringModSystem : ModSystem
    {
        /// <summary>
        /// Created only in StartServerSide, so it stays null on the client, and Dispose relies on
        /// that with ?..
        /// </summary>
        private Harmony harmony;
        private const string HarmonyId = "xskillstailoring";

        /// <summary>
        /// Shared handle read by every patch and by GetSkill, and null until StartPre has run.
        /// </summary>
        public static Tailoring Tailoring { get; private set; }

        /// <summary>
        /// Mod systems with a lower ExecuteOrder start earlier, so this value decides which systems
        /// start before this one.
        /// </summary>
        public override double ExecuteOrder() => 0.26;

        public override void StartPre(ICoreAPI api)
        {
            base.StartPre(api);
            // StartPre runs on both client and server, so each side builds its own skill instance.
            Tailoring = new Tailoring(api);
        }

        public override void StartClientSide(ICoreClientAPI api)
        {
            // Replaces each lang key stored during construction with its translated text. The
            // server keeps the raw keys.
            if (Tailoring == null) return;
            Tailoring.DisplayName = Lang.GetUnformatted(Tailoring.DisplayName);
            Tailoring.Group = Lang.GetUnformatted(Tailoring.Group);
            foreach (Ability ability in Tailoring.Abilities)
            {
                ability.DisplayName = Lang.GetUnformatted(ability.DisplayName);
                ability.Description = Lang.GetUnformatted(ability.Description);
            }
        }

        public override void StartServerSide(ICoreServerAPI api)
        {
            // PatchAll applies any attribute-marked patch classes in this assembly. The patches
            // below are applied by hand because their targets are looked up at runtime or depend
            // on other mods.
            harmony = new Harmony(HarmonyId);
            harmony.PatchAll();

            // Patch BlockEntityBarrel
            BarrelPatch.Apply(harmony, api);

            if (api.ModLoader.IsModEnabled("spinningwheel"))
            {
                // The block entity type is looked up by its registered class name, so this code
                // needs no compile-time reference to the spinningwheel mod.
                var spinningWheelType = api.ClassRegistry.GetBlockEntity("BlockEntitySpinningWheel");
                if (spinningWheelType != null)
                {
                    SpinningWheelPatch.Apply(harmony, spinningWheelType);
                    api.Logger.Notification("[XSkillsTailoring] Patched BlockEntitySpinningWheel.");
                }
                else
                {
                    api.Logger.Warning("[XSkillsTailoring] spinningwheel mod enabled but BlockEntitySpinningWheel not found.");
                }

                // The loom is optional: when it is absent, no warning is logged and the remaining
                // patches are still applied.
                var flyShuttleLoomType = api.ClassRegistry.GetBlockEntity("BlockEntityFlyShuttleLoom");
                if (flyShuttleLoomType != null)
                {
                    FlyShuttleLoomPatch.Apply(harmony, flyShuttleLoomType);
                    api.Logger.Notification("[XSkillsTailoring] Patched BlockEntityFlyShuttleLoom.");
                }

                // The drop spindle patch is applied only inside this spinningwheel check.
                DropSpindlePatch.Apply(harmony, api);
            }

            if (api.ModLoader.IsModEnabled("knitting"))
            {
                KnittingPatch.Apply(harmony, api);
            }

            if (api.ModLoader.IsModEnabled("wool"))
            {
                // The Needlewise durability reduction is patched only when the wool mod is
                // enabled, even though the ability is also added when only knitting is enabled.
                WoolNeedleDurabilityPatch.Apply(harmony, api);
            }

            api.Logger.Notification("[XSkillsTailoring] Loaded.");
        }

        public override void Dispose()
        {
            // Removes only the patches made under this Harmony ID and leaves other mods' patches
            // in place.
            harmony?.UnpatchAll(HarmonyId);
            harmony = null;
        }
    }
}
