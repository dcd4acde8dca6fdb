using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

using HarmonyLib;

using Newtonsoft.Json;

using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace DynamicClassesModSystem
{
    /// <summary>
    /// Mod system that holds all trait state in static fields, so the Harmony patch methods, which
    /// have no instance, can reach it. The server fields are filled by LoadOrCreateTraitsConfig and
    /// read while validating selections. The client fields are filled only by the catalog packet
    /// handler registered in Start.
    /// </summary>
    public class DynamicClassesModSystem : ModSystem
    {
        /// <summary>
        /// Both sides register and look up the channel under this name: Start registers it, while
        /// RequestTraitsCatalog, ClientSendSelection and ClientSendSkinOnly fetch it through
        /// GetChannel. The message types registered on it must match on client and server.
        /// </summary>
        private const string ChannelName = "dynamictraits";

        /// <summary>
        /// Created only on the client, in StartPre, under the id that Dispose passes to UnpatchAll.
        /// On the server it stays null, and Dispose's null-conditional call then does nothing.
        /// </summary>
        private Harmony harmony;
        /// <summary>
        /// Client API captured in StartPre. Static patch methods use it when they cannot resolve an
        /// API from the patched instance, and GetCapi falls back to it.
        /// </summary>
        private static ICoreClientAPI capiStatic;
        /// <summary>
        /// Set in both StartPre and Start; the instance methods OnServerTraitsSelected and Dispose
        /// log and enqueue tasks through it.
        /// </summary>
        private ICoreAPI api;

        /// <summary>
        /// Assigned in Start on the server side only; the catalog replies, the join push and the
        /// dialog-opening commands all send through it.
        /// </summary>
        private IServerNetworkChannel serverCh;
        /// <summary>
        /// Assigned in Start on the client side only; it carries the catalog and open-dialog
        /// handlers.
        /// </summary>
        private IClientNetworkChannel clientCh;

        /// <summary>
        /// Group list received in the last catalog packet. It starts empty, so ReadGroupsClient
        /// returns no groups until the server has sent a catalog.
        /// </summary>
        private static TraitGroupDto[] clientGroups = Array.Empty<TraitGroupDto>();
        /// <summary>
        /// Groups built by LoadOrCreateTraitsConfig from each enabled config. TraitsConflict,
        /// GetGroupMaxChoices and SharesGroupWithMaxChoicesGreaterThan1 look groups up here by
        /// title, so a title that appears twice resolves to its first entry.
        /// </summary>
        private static List<TraitGroupDto> serverGroups = new List<TraitGroupDto>();

        /// <summary>
        /// Points budget every server-side selection starts from. LoadOrCreateTraitsConfig
        /// overwrites it with the core config value, clamped to at least 1; the client copy comes
        /// from the catalog packet.
        /// </summary>
        private static int serverStartingPoints = 20;
        private static int clientStartingPoints = 20;
        internal static int ClientStartingPoints { get { return clientStartingPoints; } }

        /// <summary>
        /// Extra points charged for each trait already chosen in the same first group. Kept at 0 or
        /// more by the Math.Max clamp when loaded; the Pos value applies to traits that cost points
        /// and the Neg value to traits that refund points.
        /// </summary>
        private static int serverSameGroupPosPenalty = 0;
        private static int serverSameGroupNegPenalty = 0;
        /// <summary>
        /// Client copies of the penalties. They are read from the catalog packet by reflection, so
        /// they stay 0 when the packet type has no such fields.
        /// </summary>
        internal static int clientSameGroupPosPenalty = 0;
        internal static int clientSameGroupNegPenalty = 0;

        /// <summary>
        /// When true, TraitsConflict also rejects two traits that push the same normalized stat in
        /// opposite directions. The core config sets it; the fatal-error fallback turns it back on.
        /// </summary>
        private static bool serverBlockOppositeOnSameAttr = true;
        private static bool clientBlockOppositeOnSameAttr = true;
        internal static bool ClientBlockOppositeOnSameAttr { get { return clientBlockOppositeOnSameAttr; } }

        /// <summary>
        /// When true, two traits sharing a group conflict unless that group allows more than one
        /// choice, and a group with MaxChoices 0 accepts only one selection.
        /// </summary>
        private static bool serverBlockSameGroup = false;
        private static bool clientBlockSameGroup = false;
        internal static bool ClientBlockSameGroup { get { return clientBlockSameGroup; } }

        /// <summary>
        /// Trait catalogs keyed by code with case-insensitive lookup, so "Fast" and "fast" name the
        /// same entry. The server one is replaced wholesale on each config load; the client one is
        /// rebuilt from each catalog packet.
        /// </summary>
        private static Dictionary<string, TraitInfo> serverTraits = new Dictionary<string, TraitInfo>(StringComparer.OrdinalIgnoreCase);
        private static Dictionary<string, TraitInfo> clientTraits = new Dictionary<string, TraitInfo>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Maps each trait code to the distinct group titles that list it, in the order the groups
        /// were appended. The first title is the group whose count and penalty apply when that
        /// trait is selected.
        /// </summary>
        private static Dictionary<string, List<string>> serverCodeGroups = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Player UIDs granted one /changetraits use. The command removes the UID as it runs, so
        /// each grant is spent once; the set is held only in memory.
        /// </summary>
        private static HashSet<string> serverAllowChangeTraitsOnce = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Player UIDs granted one /changeskin use, consumed the same way as the trait allowance.
        /// </summary>
        private static HashSet<string> serverAllowChangeSkinOnce = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// UIDs that ran /changetraits and may therefore submit a second selection.
        /// OnServerTraitsSelected removes the UID when it accepts that re-selection for a player
        /// who already has extraTraits.
        /// </summary>
        private static HashSet<string> serverPendingTraitChange = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // Kemono pending guard
        private static volatile bool kemonoOpenPending = false;

        /// <summary>
        /// Companion trait codes that the generated-traits merge skips and the curated allow set
        /// omits unless the temporalityplus mod id is loaded.
        /// </summary>
        private static readonly HashSet<string> TemporalityPlusCompanionCodes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "hunted","rusted","fromthere","knowledge"
        };

        /// <summary>
        /// Codes BuildCuratedAllowSet adds when the aldiclasses mod id is loaded, so newly found
        /// asset traits with these codes start enabled instead of being appended to DisabledCodes.
        /// </summary>
        private static readonly HashSet<string> AldiAllowedCodes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "mountaineater", "prospector", "tough", "myopic", "heavyhanded",
            "farmer", "forager", "greenfingered", "animalfriend",
            "saddler", "strongshoulders", "improviser",
            "nervous", "claustrophobic",
            "preserver",
            "lumberjack", "forester", "burner", "woodsman",
            "kind", "smith", "cokefurnacemaster",
            "mender", "strongarms", "nearsighted",
            "glassblower", "potter", "artisan", "digger",
            "civil", "hungry",
            "millwright", "carpenter", "fitter", "gatherer", "backpacker",
            "frugal", "fleetfooted", "healthy", "timberwright",
            "pacifist", "butcher", "culinary", "firestarter", "foodsnitcher",
            "heavy", "booming", "handwright", "notimeforthat",
            "druid", "herbalist", "focused", "clumsyminer",
            "versatile", "ranger", "furtive", "flenser", "dexterous",
            "clothier", "bowyer", "fragile", "precioushands",
            "keepthemaway", "unstoppable", "greedy", "hardy", "merciless", "highconsumption", "loud", "keepthemnear",
            "entropy", "tinkerer", "technical", "precise", "keeneye", "untrained", "threadweaver", "sailwright", "carefulcut",
            "frail", "mason", "carefulstrike", "sturdy",
            "miner", "freeaswind", "getingetout", "highlyefficient",
            "evasive", "weaponshy", "nudist", "timberborn", "naturebound", "labourofchoice"
        };

        /// <summary>
        /// Turns a trait code into a display title by replacing underscores and hyphens with spaces
        /// and title-casing with the invariant culture, for example "stay_at-home" becomes "Stay At
        /// Home". A code with no separators only gets its first letter raised, so "betweenworlds"
        /// becomes "Betweenworlds".
        /// </summary>
        private static string NiceTitle(string code)
        {
            if (string.IsNullOrWhiteSpace(code)) return "";
            string spaced = code.Replace('_', ' ').Replace('-', ' ');
            return System.Globalization.CultureInfo.InvariantCulture.TextInfo.ToTitleCase(spaced);
        }

        /// <summary>
        /// Collects every trait declared in config/traits.json under the base domains and each
        /// loaded mod's domain, merging entries that share a code into one definition.
        /// TryWriteClassGeneratedTraitsSnapshot feeds the result into the generated-traits file.
        /// </summary>
        private static List<DynamicTraitDef> BuildTraitsFromGameAssets(ICoreAPI api)
        {
            IAssetManager am = api.Assets;


            // Maps the JSON type string to the ordinal used everywhere else: "positive", "good" or
            // "buff" in any case give 1, and anything else, including null or blank, gives 0.
            int ToTypeOrd(string o)
            {
                o = (o ?? "").Trim();
                if (string.IsNullOrEmpty(o)) return 0;
                if (o.Equals("positive", StringComparison.OrdinalIgnoreCase)) return 1;
                if (o.Equals("good", StringComparison.OrdinalIgnoreCase)) return 1;
                if (o.Equals("buff", StringComparison.OrdinalIgnoreCase)) return 1;
                return 0;
            }
            // The base domains are always scanned; the reflection below adds one domain per loaded
            // mod.
            var configDomains = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "game", "survival" };


            // Reaches the mod list by reflection on ModLoader.Mods and Info. Any failure here is
            // swallowed, leaving only the base domains.
            try
            {
                var loaderProp = api.GetType().GetProperty("ModLoader");
                object loader = loaderProp != null ? loaderProp.GetValue(api) : null;

                var modsProp = loader != null ? loader.GetType().GetProperty("Mods") : null;
                var mods = modsProp != null ? modsProp.GetValue(loader) as System.Collections.IEnumerable : null;

                if (mods != null)
                {
                    foreach (var mod in mods)
                    {
                        var infoProp = mod.GetType().GetProperty("Info");
                        object info = infoProp != null ? infoProp.GetValue(mod) : null;

                        var modIdProp = info != null ? info.GetType().GetProperty("ModID") : null;
                        var domainProp = info != null ? info.GetType().GetProperty("Domain") : null;
                        var idProp = info != null ? info.GetType().GetProperty("ID") : null;

                        // Takes the first non-null value among ModID, Domain and ID and stores it
                        // lowercased, so "Foo" and "foo" collapse into one set entry.
                        string domain =
                            (modIdProp != null ? modIdProp.GetValue(info) as string : null) ??
                            (domainProp != null ? domainProp.GetValue(info) as string : null) ??
                            (idProp != null ? idProp.GetValue(info) as string : null);

                        if (!string.IsNullOrWhiteSpace(domain))
                            configDomains.Add(domain.ToLowerInvariant());
                    }
                }
            }
            catch { }

            // The bundled traits.json of this mod is only scanned while AldiClasses is loaded.
            if (!HasAldiClasses(api))
            {
                // Only this exact lowercase domain is removed, which works because domains were
                // lowercased when they were added.
                configDomains.Remove("sonitodynamictraitsrebirth");
            }

            // Merged definitions keyed by code with case-insensitive lookup, so the same code
            // declared in two domains yields one trait.
            var result = new Dictionary<string, DynamicTraitDef>(StringComparer.OrdinalIgnoreCase);

            // Missing assets, unreadable assets and files that fail to parse are each skipped, so
            // one broken mod file does not stop the scan.
            foreach (string domain in configDomains)
            {
                var traitsPath = new AssetLocation(domain + ":config/traits.json");
                IAsset asset = null;

                try
                {
                    asset = am.TryGet(traitsPath, loadAsset: true);
                }
                catch
                {
                    asset = null;
                }

                if (asset == null)
                    continue;

                try
                {
                    // The whole file deserializes as one array. A parse failure throws into the
                    // catch below and drops every entry of that file.
                    var items = asset.ToObject<SurvivalTraitJson[]>();
                    if (items == null)
                        continue;

                    foreach (var it in items)
                    {
                        if (it == null || string.IsNullOrWhiteSpace(it.code))
                            continue;

                        string code = it.code.Trim();
                        var attrs = it.attributes ?? new Dictionary<string, double>();
                        int typeOrd = ToTypeOrd(it.type);

                        DynamicTraitDef def;
                        // The first sighting of a code creates the definition with TypeOrd 0 and a
                        // generated title; later sightings add to it.
                        if (!result.TryGetValue(code, out def))
                        {
                            def = new DynamicTraitDef
                            {
                                Code = code,
                                Title = NiceTitle(code),
                                TypeOrd = 0,
                                Attributes = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase),
                                IncompatibleWith = new List<string>()
                            };
                            result[code] = def;
                        }

                        // Positive is sticky: once any domain marks a code positive it stays
                        // positive, and a later neutral or negative entry cannot clear it.
                        if (typeOrd == 1)
                            def.TypeOrd = 1;

                        foreach (var a in attrs)
                        {
                            // Keys are normalized, so "walkSpeed" and "walkspeedmul" both land on
                            // "walkspeed". When several entries set the same key, the one read
                            // last wins.
                            string key = NormalizeStatKey(a.Key ?? "");
                            def.Attributes[key] = a.Value;
                        }

                        if (string.IsNullOrWhiteSpace(def.Title))
                            def.Title = NiceTitle(code);
                    }
                }
                catch { }
            }

            // Finishes every merged definition once all domains are read, so descriptions reflect
            // the final attribute set.
            foreach (var def in result.Values)
            {
                def.Description = BuildDesc(def.Attributes);

                // Points still at 0 get a token value: for example a trait with TypeOrd 0 gets +1,
                // refunding one point, while a positive trait gets -1, costing one point.
                if (def.Points == 0)
                    def.Points = (def.TypeOrd <= 0) ? 1 : -1;

                if (def.IncompatibleWith == null)
                    def.IncompatibleWith = new List<string>();
            }

            return result.Values.ToList();
        }

        /// <summary>
        /// Renders attributes as "key: value" pairs joined by ", ". Small non-flat values read as
        /// percentages and everything else as plain numbers; null or empty input gives "".
        /// </summary>
        private static string BuildDesc(Dictionary<string, double> attrs)
        {
            if (attrs == null || attrs.Count == 0) return "";

            var parts = new List<string>();
            foreach (var kv in attrs)
            {
                string key = kv.Key ?? "";
                double val = kv.Value;

                string suffix;
                // Keys containing "points" or "maxhealth" are absolute amounts and are never shown
                // as percentages.
                bool isFlatKey = key.IndexOf("points", StringComparison.OrdinalIgnoreCase) >= 0
                                 || key.IndexOf("maxhealth", StringComparison.OrdinalIgnoreCase) >= 0;

                // Values whose magnitude lies above 0 and at most 2.0 are treated as multipliers,
                // so 0 itself and anything beyond 2 print as plain numbers.
                bool isSmallFraction = Math.Abs(val) > 0.0 && Math.Abs(val) <= 2.0;

                if (!isFlatKey && isSmallFraction)
                {
                    // For example walkspeed 0.15 becomes "walkspeed: +15%", and hungerrate -0.3
                    // becomes "hungerrate: -30%", the minus sign coming from ToString.
                    suffix = (val > 0 ? "+" : "") + (val * 100.0).ToString("0.#") + "%";
                }
                else
                {
                    // For example maxhealthExtraPoints 6 becomes "+6", -3.5 becomes "-3.5", and a
                    // value of 0 prints as "0" with no sign.
                    suffix = (val > 0 ? "+" : "") + val.ToString("0.##");
                }

                parts.Add(key + ": " + suffix);
            }

            return string.Join(", ", parts);
        }

        /// <summary>
        /// Built-in core traits used to seed core-traits.json, as a fallback when that file has no
        /// traits, and as the catalog after a fatal config error. Positive traits carry negative
        /// Points, so they spend budget, while negative traits carry positive Points and refund it.
        /// </summary>
        private static List<DynamicTraitDef> BuildDefaultBaseList()
        {
            var list = new List<DynamicTraitDef>();


            // Each trait receives a fresh dictionary, because the definition keeps the instance it
            // is given as its Attributes.
            var d = new Dictionary<string, double>();

            d["healingeffectivness"] = 0.35;
            d["maxhealthExtraPoints"] = 6.0;
            // For example healthy costs 12 points, grants +35% healing and +6 max health, and
            // lists sickly as incompatible; sickly lists healthy back, so the check holds from
            // either side.
            list.Add(new DynamicTraitDef { Code = "healthy", Title = "Healthy", Description = BuildDesc(d), Points = -12, TypeOrd = 1, Attributes = d, IncompatibleWith = new List<string> { "sickly" } });

            d = new Dictionary<string, double>();

            d["maxhealthExtraPoints"] = 15.0;
            d["armorWalkSpeedAffectedness"] = -0.2;
            list.Add(new DynamicTraitDef { Code = "beefy", Title = "Beefy", Description = BuildDesc(d), Points = -18, TypeOrd = 1, Attributes = d, IncompatibleWith = new List<string> { "skinny" } });

            d = new Dictionary<string, double>();

            d["walkspeed"] = 0.15;
            list.Add(new DynamicTraitDef { Code = "fast", Title = "Fast", Description = BuildDesc(d), Points = -20, TypeOrd = 1, Attributes = d, IncompatibleWith = new List<string> { "slow" } });

            d = new Dictionary<string, double>();

            d["rangedWeaponsAcc"] = 0.25;
            d["rangedWeaponsSpeed"] = 0.25;
            list.Add(new DynamicTraitDef { Code = "marksman", Title = "Marksman", Description = BuildDesc(d), Points = -20, TypeOrd = 1, Attributes = d, IncompatibleWith = new List<string> { "shaky" } });

            d = new Dictionary<string, double>();

            d["meleeWeaponsDamage"] = 0.15;
            d["rangedWeaponsDamage"] = 0.15;
            d["miningSpeedMul"] = 0.10;
            d["bowDrawingStrength"] = 0.2;

            // Strong is the costliest default at 40 points, which is more than the fallback budget
            // of 20, so it can only be taken after negative traits have refunded enough points.
            list.Add(new DynamicTraitDef { Code = "strong", Title = "Strong", Description = BuildDesc(d), Points = -40, TypeOrd = 1, Attributes = d, IncompatibleWith = new List<string> { "weak", "skinny" } });

            d = new Dictionary<string, double>();

            d["rustyGearDropRate"] = 0.5;
            d["mechanicalsDamage"] = 0.6;
            d["temporalGearTLRepairCost"] = -0.5;
            d["armorDurabilityLoss"] = -0.3;
            list.Add(new DynamicTraitDef { Code = "tinkerer", Title = "Tinkerer", Description = BuildDesc(d), Points = -14, TypeOrd = 1, Attributes = d, IncompatibleWith = new List<string> { "inept" } });

            d = new Dictionary<string, double>();

            d["animalLootDropRate"] = 0.5;
            d["animalHarvestingTime"] = -0.5;
            list.Add(new DynamicTraitDef { Code = "butcher", Title = "Butcher", Description = BuildDesc(d), Points = -14, TypeOrd = 1, Attributes = d, IncompatibleWith = new List<string>() });

            d = new Dictionary<string, double>();

            d["forageDropRate"] = 0.6;
            d["wildCropDropRate"] = 0.6;
            list.Add(new DynamicTraitDef { Code = "forager", Title = "Forager", Description = BuildDesc(d), Points = -16, TypeOrd = 1, Attributes = d, IncompatibleWith = new List<string>() });

            d = new Dictionary<string, double>();

            d["vesselContentsDropRate"] = 0.6;
            d["wholeVesselLootChance"] = 0.4;
            d["jumpHeightMul"] = 0.1;
            list.Add(new DynamicTraitDef { Code = "explorer", Title = "Explorer", Description = BuildDesc(d), Points = -16, TypeOrd = 1, Attributes = d, IncompatibleWith = new List<string> { "stayathome" } });

            d = new Dictionary<string, double>();

            d["miningSpeedMul"] = 0.25;
            d["oreDropRate"] = 0.3;
            list.Add(new DynamicTraitDef { Code = "delver", Title = "Delver", Description = BuildDesc(d), Points = -18, TypeOrd = 1, Attributes = d, IncompatibleWith = new List<string> { "speleophobic" } });

            d = new Dictionary<string, double>();

            d["jumpHeightMul"] = 0.25;
            list.Add(new DynamicTraitDef { Code = "jumper", Title = "Jumper", Description = BuildDesc(d), Points = -8, TypeOrd = 1, Attributes = d, IncompatibleWith = new List<string> { "grounded" } });

            d = new Dictionary<string, double>();

            d["hungerrate"] = -0.3;
            list.Add(new DynamicTraitDef { Code = "ascetic", Title = "Ascetic", Description = BuildDesc(d), Points = -14, TypeOrd = 1, Attributes = d, IncompatibleWith = new List<string> { "glutton" } });

            d = new Dictionary<string, double>();

            d["animalSeekingRange"] = -0.8;
            list.Add(new DynamicTraitDef { Code = "stealthy", Title = "Stealthy", Description = BuildDesc(d), Points = -18, TypeOrd = 1, Attributes = d, IncompatibleWith = new List<string> { "loud" } });

            d = new Dictionary<string, double>();

            d["healingeffectivness"] = -0.25;
            d["maxhealthExtraPoints"] = -5.0;
            // Negative traits start at TypeOrd 0 with positive Points; selecting sickly raises the
            // remaining budget by 10.
            list.Add(new DynamicTraitDef { Code = "sickly", Title = "Sickly", Description = BuildDesc(d), Points = 10, TypeOrd = 0, Attributes = d, IncompatibleWith = new List<string> { "healthy" } });

            d = new Dictionary<string, double>();

            d["maxhealthExtraPoints"] = -9.0;
            d["armorWalkSpeedAffectedness"] = 0.15;
            list.Add(new DynamicTraitDef { Code = "skinny", Title = "Skinny", Description = BuildDesc(d), Points = 12, TypeOrd = 0, Attributes = d, IncompatibleWith = new List<string> { "beefy", "strong" } });

            d = new Dictionary<string, double>();

            d["walkspeed"] = -0.10;
            list.Add(new DynamicTraitDef { Code = "slow", Title = "Slow", Description = BuildDesc(d), Points = 12, TypeOrd = 0, Attributes = d, IncompatibleWith = new List<string> { "fast" } });

            d = new Dictionary<string, double>();

            d["rangedWeaponsAcc"] = -0.15;
            d["rangedWeaponsSpeed"] = -0.15;
            list.Add(new DynamicTraitDef { Code = "shaky", Title = "Shaky", Description = BuildDesc(d), Points = 10, TypeOrd = 0, Attributes = d, IncompatibleWith = new List<string> { "marksman" } });

            d = new Dictionary<string, double>();

            d["meleeWeaponsDamage"] = -0.10;
            d["rangedWeaponsDamage"] = -0.10;
            d["miningSpeedMul"] = -0.08;
            d["bowDrawingStrength"] = -0.10;

            list.Add(new DynamicTraitDef { Code = "weak", Title = "Weak", Description = BuildDesc(d), Points = 18, TypeOrd = 0, Attributes = d, IncompatibleWith = new List<string> { "strong" } });

            d = new Dictionary<string, double>();

            d["rustyGearDropRate"] = -0.20;
            d["mechanicalsDamage"] = -0.4;
            d["armorDurabilityLoss"] = 0.10;
            list.Add(new DynamicTraitDef { Code = "inept", Title = "Inept", Description = BuildDesc(d), Points = 10, TypeOrd = 0, Attributes = d, IncompatibleWith = new List<string> { "tinkerer" } });

            d = new Dictionary<string, double>();

            d["vesselContentsDropRate"] = -0.3;
            list.Add(new DynamicTraitDef { Code = "stayathome", Title = "Stay-at-home", Description = BuildDesc(d), Points = 8, TypeOrd = 0, Attributes = d, IncompatibleWith = new List<string> { "explorer" } });

            d = new Dictionary<string, double>();

            d["miningSpeedMul"] = -0.15;
            d["oreDropRate"] = -0.10;
            list.Add(new DynamicTraitDef { Code = "speleophobic", Title = "Speleophobic", Description = BuildDesc(d), Points = 12, TypeOrd = 0, Attributes = d, IncompatibleWith = new List<string> { "delver" } });

            d = new Dictionary<string, double>();

            d["jumpHeightMul"] = -0.10;
            list.Add(new DynamicTraitDef { Code = "grounded", Title = "Grounded", Description = BuildDesc(d), Points = 6, TypeOrd = 0, Attributes = d, IncompatibleWith = new List<string> { "jumper" } });

            d = new Dictionary<string, double>();

            d["hungerrate"] = 0.20;
            list.Add(new DynamicTraitDef { Code = "glutton", Title = "Glutton", Description = BuildDesc(d), Points = 12, TypeOrd = 0, Attributes = d, IncompatibleWith = new List<string> { "ascetic" } });

            d = new Dictionary<string, double>();

            d["animalSeekingRange"] = 0.3;
            list.Add(new DynamicTraitDef { Code = "loud", Title = "Loud", Description = BuildDesc(d), Points = 6, TypeOrd = 0, Attributes = d, IncompatibleWith = new List<string> { "stealthy" } });

            return list;
        }

        /// <summary>
        /// Default groups for the core traits. MaxChoices is not set here, so each group's limit
        /// comes from whatever TraitGroupDto defaults to.
        /// </summary>
        private static List<TraitGroupDto> BuildDefaultGroups()
        {
            return new List<TraitGroupDto>
            {
                new TraitGroupDto
                {
                    Title = "Strength",
                    Codes = new string[] { "healthy","beefy","strong","sickly","skinny","weak" }
                },
                new TraitGroupDto
                {
                    Title = "Agility",
                    Codes = new string[] { "fast","jumper","stealthy","slow","grounded","loud" }
                },
                new TraitGroupDto
                {
                    Title = "Dexterity",
                    Codes = new string[] { "marksman","butcher","shaky" }
                },
                new TraitGroupDto
                {
                    Title = "Luck",
                    Codes = new string[] { "forager","delver","speleophobic" }
                },
                new TraitGroupDto
                {
                    Title = "Intelligence",
                    Codes = new string[] { "tinkerer","ascetic","explorer","inept","stayathome","glutton" }
                },
            };
        }

        /// <summary>
        /// Combat defaults used when the CombatOverhaulAdditionalSystem type exists. Codes shared
        /// with the core list, such as marksman, beefy, weak and shaky, replace the core entries
        /// during the merge because these are added afterwards.
        /// </summary>
        private static List<DynamicTraitDef> BuildDefaultCOList()
        {
            var list = new List<DynamicTraitDef>();

            var d = new Dictionary<string, double>();

            d["rangedWeaponsAcc"] = 0.25;
            d["rangedWeaponsSpeed"] = 0.25;
            d["bowsProficiency"] = 0.50;
            d["firearmsProficiency"] = 0.50;
            d["crossbowsProficiency"] = 0.50;
            d["slingsProficiency"] = 0.40;
            d["steadyAim"] = 0.50;

            // This marksman differs from the core one in cost and attributes, so ComputeDelta
            // keeps it when seeding combat-overhaul-traits.json.
            list.Add(new DynamicTraitDef { Code = "marksman", Title = "Marksman", Description = BuildDesc(d), Points = -30, TypeOrd = 1, Attributes = d, IncompatibleWith = new List<string> { "shaky" } });

            d = new Dictionary<string, double>();

            d["maxhealthExtraPoints"] = 15.0;
            d["armorWalkSpeedAffectedness"] = -0.2;
            d["armorManipulationSpeedAffectedness"] = -0.50;
            list.Add(new DynamicTraitDef { Code = "beefy", Title = "Beefy", Description = BuildDesc(d), Points = -18, TypeOrd = 1, Attributes = d, IncompatibleWith = new List<string> { "skinny" } });

            d = new Dictionary<string, double>();

            d["meleeWeaponsDamage"] = -0.10;
            d["rangedWeaponsDamage"] = -0.10;
            d["miningSpeedMul"] = -0.08;
            d["bowDrawingStrength"] = -0.10;
            d["armorManipulationSpeedAffectedness"] = 0.2;

            list.Add(new DynamicTraitDef { Code = "weak", Title = "Weak", Description = BuildDesc(d), Points = 18, TypeOrd = 0, Attributes = d, IncompatibleWith = new List<string> { "strong" } });

            d = new Dictionary<string, double>();

            d["rangedWeaponsAcc"] = -0.15;
            d["rangedWeaponsSpeed"] = -0.15;
            d["bowsProficiency"] = -0.20;
            d["steadyAim"] = -0.50;
            list.Add(new DynamicTraitDef { Code = "shaky", Title = "Shaky", Description = BuildDesc(d), Points = 15, TypeOrd = 0, Attributes = d, IncompatibleWith = new List<string> { "marksman" } });

            d = new Dictionary<string, double>();

            d["oneHandedSwordsProficiency"] = 0.50;
            d["twoHandedSwordsProficiency"] = 0.50;
            d["axesProficiency"] = 0.50;
            d["clubsProficiency"] = 0.80;

            list.Add(new DynamicTraitDef { Code = "warrior", Title = "Warrior", Description = BuildDesc(d), Points = -16, TypeOrd = 1, Attributes = d, IncompatibleWith = new List<string> { "coward" } });

            d = new Dictionary<string, double>();

            d["spearsProficiency"] = 0.50;
            d["javelinsProficiency"] = 0.50;
            d["halberdsProficiency"] = 0.50;
            d["quarterstaffProficiency"] = 0.50;

            list.Add(new DynamicTraitDef { Code = "disciplined", Title = "Disciplined", Description = BuildDesc(d), Points = -12, TypeOrd = 1, Attributes = d, IncompatibleWith = new List<string> { "undisciplined" } });

            d = new Dictionary<string, double>();

            d["oneHandedSwordsProficiency"] = -0.30;
            d["twoHandedSwordsProficiency"] = -0.30;
            d["axesProficiency"] = -0.30;
            list.Add(new DynamicTraitDef { Code = "coward", Title = "Coward", Description = BuildDesc(d), Points = 10, TypeOrd = 0, Attributes = d, IncompatibleWith = new List<string> { "warrior" } });

            d = new Dictionary<string, double>();

            d["spearsProficiency"] = -0.30;
            d["javelinsProficiency"] = -0.30;
            d["halberdsProficiency"] = -0.30;
            d["quarterstaffProficiency"] = -0.30;
            list.Add(new DynamicTraitDef { Code = "undisciplined", Title = "Undisciplined", Description = BuildDesc(d), Points = 8, TypeOrd = 0, Attributes = d, IncompatibleWith = new List<string> { "disciplined" } });

            return list;
        }

        /// <summary>
        /// Groups appended after the core groups. Their titles reuse "Strength" and "Dexterity", so
        /// serverCodeGroups records the same title for both, and title lookups resolve to the first
        /// group carrying it.
        /// </summary>
        private static List<TraitGroupDto> BuildDefaultCOGroups()
        {
            return new List<TraitGroupDto>
            {
                new TraitGroupDto
                {
                    Title = "Strength",
                    Codes = new string[] { "warrior","coward" }
                },
                new TraitGroupDto
                {
                    Title = "Dexterity",
                    Codes = new string[] { "disciplined","undisciplined" }
                },
            };
        }

        /// <summary>
        /// Defaults used when the DravoLor type exists. Their codes are also excluded from the
        /// generated file and from the generated-traits merge.
        /// </summary>
        private static List<DynamicTraitDef> BuildDefaultRBMList()
        {
            var list = new List<DynamicTraitDef>();

            var d = new Dictionary<string, double>();

            d["walkspeed"] = 0.1;
            list.Add(new DynamicTraitDef { Code = "betweenworlds", Title = NiceTitle("betweenworlds"), Description = BuildDesc(d), Points = -8, TypeOrd = 1, Attributes = d, IncompatibleWith = new List<string>() });

            d = new Dictionary<string, double>();

            // A zero value describes as "enlightenmentbonus: 0", and TraitsConflict skips
            // zero-sign attributes, so this entry never triggers an opposite-sign conflict.
            d["enlightenmentbonus"] = 0.0;
            list.Add(new DynamicTraitDef { Code = "enlightenment", Title = NiceTitle("enlightenment"), Description = BuildDesc(d), Points = -15, TypeOrd = 1, Attributes = d, IncompatibleWith = new List<string>() });

            d = new Dictionary<string, double>();

            d["hungerrate"] = -0.2;
            list.Add(new DynamicTraitDef { Code = "essencefed", Title = NiceTitle("essencefed"), Description = BuildDesc(d), Points = -10, TypeOrd = 1, Attributes = d, IncompatibleWith = new List<string>() });

            d = new Dictionary<string, double>();

            d["rustyGearDropRate"] = 0.2;
            list.Add(new DynamicTraitDef { Code = "gearcalling", Title = NiceTitle("gearcalling"), Description = BuildDesc(d), Points = -5, TypeOrd = 1, Attributes = d, IncompatibleWith = new List<string>() });

            d = new Dictionary<string, double>();

            d["maxhealthExtraPoints"] = -3.5;
            d["meleeWeaponsDamage"] = -0.15;
            list.Add(new DynamicTraitDef { Code = "fractured", Title = NiceTitle("fractured"), Description = BuildDesc(d), Points = 15, TypeOrd = 0, Attributes = d, IncompatibleWith = new List<string>() });

            d = new Dictionary<string, double>();

            d["forageDropRate"] = -0.2;
            d["wildCropDropRate"] = -0.2;
            d["animalHarvestingTime"] = 0.25;
            list.Add(new DynamicTraitDef { Code = "rusttouch", Title = NiceTitle("rusttouch"), Description = BuildDesc(d), Points = 15, TypeOrd = 0, Attributes = d, IncompatibleWith = new List<string>() });

            return list;
        }

        /// <summary>
        /// One group holding all six codes, with MaxChoices 0, so the group limit is governed by
        /// BlockSameGroupIncompat.
        /// </summary>
        private static List<TraitGroupDto> BuildDefaultRBMGroups()
        {
            return new List<TraitGroupDto>
            {
                new TraitGroupDto
                {
                    Title = "Valnetix Magic",
                    Codes = new string[] { "betweenworlds","enlightenment","essencefed","fractured","gearcalling","rusttouch" },
                    Description = "",
                    MaxChoices = 0
                }
            };
        }

        /// <summary>
        /// Loads, seeds and saves the JSON config files, copies the core settings into the server
        /// static fields, merges every enabled source into one trait catalog, and rebuilds
        /// serverGroups and serverCodeGroups. Any exception reaching the outer catch replaces all
        /// of this with built-in defaults.
        /// </summary>
        private static Dictionary<string, TraitInfo> LoadOrCreateTraitsConfig(ICoreAPI api)
        {
            // Returns the defaults that differ from (or are missing in) the core traits.
            List<DynamicTraitDef> ComputeDelta(IEnumerable<DynamicTraitDef> src, IDictionary<string, DynamicTraitDef> baseMap)
            {
                // A default counts as a delta when its code is missing from the core traits or any
                // compared field differs. For example the combat marksman costs 30 against the
                // core marksman's 20, so it is kept.
                var delta = new List<DynamicTraitDef>();
                foreach (var def in (src ?? Enumerable.Empty<DynamicTraitDef>()))
                {
                    if (def == null || string.IsNullOrWhiteSpace(def.Code)) continue;

                    DynamicTraitDef baseDef;
                    if (!baseMap.TryGetValue(def.Code, out baseDef) || baseDef == null)
                    {
                        delta.Add(def);
                        continue;
                    }

                    // Titles and descriptions compare ordinally and case-sensitively; attribute
                    // maps and incompatibility sets compare through the helpers below, which
                    // ignore key case and list order.
                    bool same = string.Equals(def.Title ?? "", baseDef.Title ?? "", StringComparison.Ordinal)
                                && string.Equals(def.Description ?? "", baseDef.Description ?? "", StringComparison.Ordinal)
                                && def.Points == baseDef.Points
                                && def.TypeOrd == baseDef.TypeOrd
                                && SameAttrs(def.Attributes, baseDef.Attributes)
                                && SameSets(def.IncompatibleWith, baseDef.IncompatibleWith);

                    if (!same) delta.Add(def);
                }
                return delta;
            }

            // Same rule as ComputeDelta, applied to the Valnetix defaults.
            List<DynamicTraitDef> ComputeDeltaRBM(IEnumerable<DynamicTraitDef> src, IDictionary<string, DynamicTraitDef> baseMap)
            {
                var delta = new List<DynamicTraitDef>();
                foreach (var def in (src ?? Enumerable.Empty<DynamicTraitDef>()))
                {
                    if (def == null || string.IsNullOrWhiteSpace(def.Code)) continue;

                    DynamicTraitDef baseDef;
                    if (!baseMap.TryGetValue(def.Code, out baseDef) || baseDef == null)
                    {
                        delta.Add(def);
                        continue;
                    }

                    bool same = string.Equals(def.Title ?? "", baseDef.Title ?? "", StringComparison.Ordinal)
                                && string.Equals(def.Description ?? "", baseDef.Description ?? "", StringComparison.Ordinal)
                                && def.Points == baseDef.Points
                                && def.TypeOrd == baseDef.TypeOrd
                                && SameAttrs2(def.Attributes, baseDef.Attributes)
                                && SameSets2(def.IncompatibleWith, baseDef.IncompatibleWith);

                    if (!same) delta.Add(def);
                }
                return delta;
            }

            // Compares two attribute maps after normalizing keys into case-insensitive
            // dictionaries, so "walkSpeed": 0.1 equals "walkspeed": 0.1. Keys that normalize alike
            // collapse to one entry, with the later one kept.
            bool SameAttrs(IDictionary<string, double> left, IDictionary<string, double> right)
            {
                left = left ?? new Dictionary<string, double>();
                right = right ?? new Dictionary<string, double>();

                var normLeft = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
                var normRight = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
                foreach (var kv in left) normLeft[NormalizeStatKey(kv.Key ?? "")] = kv.Value;
                foreach (var kv in right) normRight[NormalizeStatKey(kv.Key ?? "")] = kv.Value;

                // Equal counts plus every left key found with an exactly equal value on the right
                // means the maps match.
                if (normLeft.Count != normRight.Count) return false;

                foreach (var kv in normLeft)
                {
                    double other;
                    if (!normRight.TryGetValue(kv.Key, out other)) return false;
                    if (kv.Value != other) return false;
                }
                return true;
            }

            // Same comparison as SameAttrs, used by ComputeDeltaRBM.
            bool SameAttrs2(IDictionary<string, double> left, IDictionary<string, double> right)
            {
                left = left ?? new Dictionary<string, double>();
                right = right ?? new Dictionary<string, double>();

                var normLeft = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
                var normRight = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
                foreach (var kv in left) normLeft[NormalizeStatKey(kv.Key ?? "")] = kv.Value;
                foreach (var kv in right) normRight[NormalizeStatKey(kv.Key ?? "")] = kv.Value;

                if (normLeft.Count != normRight.Count) return false;

                foreach (var kv in normLeft)
                {
                    double other;
                    if (!normRight.TryGetValue(kv.Key, out other)) return false;
                    if (kv.Value != other) return false;
                }
                return true;
            }

            // Treats null as empty and ignores order, duplicates and case, so ["Slow"] equals
            // ["slow", "slow"].
            bool SameSets(IEnumerable<string> left, IEnumerable<string> right)
            {
                var setLeft = new HashSet<string>(left ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
                var setRight = new HashSet<string>(right ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
                return setLeft.SetEquals(setRight);
            }

            // Same comparison as SameSets, used by ComputeDeltaRBM.
            bool SameSets2(IEnumerable<string> left, IEnumerable<string> right)
            {
                var setLeft = new HashSet<string>(left ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
                var setRight = new HashSet<string>(right ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
                return setLeft.SetEquals(setRight);
            }

            try
            {
                // The three optional sources are detected differently: by a type name, by a type
                // name, and by mod id through the mod loader.
                bool hasCO = AccessTools.TypeByName("CombatOverhaulAdditionalSystem") != null;
                bool hasRBM = HasDravoLor();
                bool hasAldi = HasAldiClasses(api);

                // Paths are relative to the ModConfig folder that LoadModConfig and StoreModConfig
                // use.
                var coreFile = "sonitodynamictraitsrebirth/core-traits.json";
                var coFile = "sonitodynamictraitsrebirth/combat-overhaul-traits.json";
                var rbmFile = "sonitodynamictraitsrebirth/valnetix-magic-traits.json";
                var genFile = "sonitodynamictraitsrebirth/class-generated-traits.json";
                var aldiFile = "sonitodynamictraitsrebirth/aldiclasses-traits.json";

                try
                {
                    // The data path is only requested through the server API; on the client the
                    // cast gives null, so no folder is created there.
                    var dataPath = ((api as ICoreServerAPI) as ICoreAPICommon)?.GetOrCreateDataPath("ModConfig");
                    if (!string.IsNullOrEmpty(dataPath))
                    {
                        var cfgFolder = System.IO.Path.Combine(dataPath, "sonitodynamictraitsrebirth");
                        if (!System.IO.Directory.Exists(cfgFolder))
                            System.IO.Directory.CreateDirectory(cfgFolder);
                    }
                }
                catch { }

                // A null result means the file is missing or unreadable, and seeding starts from
                // the bundled default asset.
                var baseCfg = api.LoadModConfig<DynamicTraitsConfig>(coreFile);
                bool saveBase = false;
                if (baseCfg == null)
                {
                    try
                    {
                        // A failure reading the bundled asset is swallowed, and the in-code
                        // defaults below are used instead.
                        var defAsset = api.Assets.TryGet(new AssetLocation("sonitodynamictraitsrebirth:config/core-traits-default.json"), true);
                        if (defAsset != null)
                        {
                            baseCfg = defAsset.ToObject<DynamicTraitsConfig>();
                        }
                    }
                    catch { }

                    if (baseCfg == null)
                    {
                        // In-code seed: 30 starting points, both blocking rules off, no penalties,
                        // and the default traits and groups.
                        baseCfg = new DynamicTraitsConfig
                        {
                            Enable = true,
                            BlockOppositeOnSameAttribute = false,
                            BlockSameGroupIncompat = false,
                            StartingPoints = 30,
                            SameGroupPosPointsPenality = 0,
                            SameGroupNegPointsPenality = 0,
                            Traits = BuildDefaultBaseList(),
                            TraitGroups = BuildDefaultGroups().Select(traitGroupDto => new DynamicTraitGroup
                            {
                                Title = traitGroupDto.Title,
                                Codes = (traitGroupDto.Codes ?? Array.Empty<string>()).ToList(),
                                Description = "",
                                MaxChoices = 0
                            }).ToList()
                        };
                    }

                    // A newly created core config is always written back, so the next load finds
                    // it.
                    saveBase = true;
                }
                else
                {
                    // An existing file is only patched where parts are missing, and it is saved
                    // only when something was filled in.
                    if (baseCfg.Traits == null || baseCfg.Traits.Count == 0)
                    {
                        baseCfg.Traits = BuildDefaultBaseList();
                        saveBase = true;
                    }

                    foreach (var t in baseCfg.Traits)
                    {
                        if (string.IsNullOrWhiteSpace(t.Description))
                        {
                            t.Description = BuildDesc(t.Attributes);
                            saveBase = true;
                        }
                    }

                    if (baseCfg.TraitGroups == null || baseCfg.TraitGroups.Count == 0)
                    {
                        baseCfg.TraitGroups = BuildDefaultGroups().Select(traitGroupDto => new DynamicTraitGroup
                        {
                            Title = traitGroupDto.Title,
                            Codes = (traitGroupDto.Codes ?? Array.Empty<string>()).ToList(),
                            Description = "",
                            MaxChoices = 0
                        }).ToList();
                        saveBase = true;
                    }

                    // A non-positive budget is reset to 20 and saved, so a file with
                    // StartingPoints 0 ends at 20.
                    if (baseCfg.StartingPoints <= 0)
                    {
                        baseCfg.StartingPoints = 20;
                        saveBase = true;
                    }
                }

                try
                {
                    // A failed save is logged but not rethrown, so the in-memory config is still
                    // used for this session.
                    if (saveBase) api.StoreModConfig(baseCfg, coreFile);
                }
                catch (Exception ex)
                {
                    Log(api, $"ERROR saving base config: {ex}");
                }

                DynamicTraitsConfig coCfg = null;
                List<DynamicTraitDef> coDefaults = null;
                // Combat traits load only when the type exists; otherwise coCfg stays null and
                // neither its traits nor its groups are used.
                if (hasCO)
                {
                    coDefaults = BuildDefaultCOList();
                    coCfg = api.LoadModConfig<DynamicTraitsConfig>(coFile);
                    bool saveCO = false;

                    // ToDictionary throws on core traits that share a code regardless of case,
                    // which sends the whole load into the fatal fallback.
                    var coreMap = (baseCfg.Traits ?? new List<DynamicTraitDef>())
                        .ToDictionary(t => t.Code ?? "", t => t, StringComparer.OrdinalIgnoreCase);

                    if (coCfg == null)
                    {
                        // A new combat file stores only the defaults that differ from the core,
                        // because the merge below adds all defaults before applying this file.
                        var deltaList = ComputeDelta(coDefaults, coreMap).ToList();
                        coCfg = new DynamicTraitsConfig
                        {
                            Enable = true,
                            Traits = deltaList,
                            TraitGroups = BuildDefaultCOGroups().Select(traitGroupDto => new DynamicTraitGroup
                            {
                                Title = traitGroupDto.Title,
                                Codes = (traitGroupDto.Codes ?? Array.Empty<string>()).ToList(),
                                Description = "",
                                MaxChoices = 0
                            }).ToList()
                        };
                        saveCO = true;
                    }
                    else
                    {
                        // A file with no Traits list still yields the full combat defaults at
                        // merge time, since defaults are added before overrides.
                        if (coCfg.Traits == null)
                            coCfg.Traits = new List<DynamicTraitDef>();

                        foreach (var t in coCfg.Traits)
                        {
                            if (string.IsNullOrWhiteSpace(t.Description))
                            {
                                t.Description = BuildDesc(t.Attributes);
                                saveCO = true;
                            }
                        }

                        if (coCfg.TraitGroups == null || coCfg.TraitGroups.Count == 0)
                        {
                            coCfg.TraitGroups = BuildDefaultCOGroups().Select(traitGroupDto => new DynamicTraitGroup
                            {
                                Title = traitGroupDto.Title,
                                Codes = (traitGroupDto.Codes ?? Array.Empty<string>()).ToList(),
                                Description = "",
                                MaxChoices = 0
                            }).ToList();
                            saveCO = true;
                        }
                    }

                    try
                    {
                        if (saveCO) api.StoreModConfig(coCfg, coFile);
                    }
                    catch (Exception ex)
                    {
                        Log(api, $"ERROR saving CO config: {ex}");
                    }
                }

                DynamicTraitsConfig rbmCfg = null;
                List<DynamicTraitDef> rbmDefaults = null;
                // The Valnetix file follows the same seed-or-patch steps as the combat file.
                if (hasRBM)
                {
                    rbmDefaults = BuildDefaultRBMList();
                    rbmCfg = api.LoadModConfig<DynamicTraitsConfig>(rbmFile);
                    bool saveRBM = false;

                    var coreMap = (baseCfg.Traits ?? new List<DynamicTraitDef>())
                        .ToDictionary(t => t.Code ?? "", t => t, StringComparer.OrdinalIgnoreCase);

                    if (rbmCfg == null)
                    {
                        // Only defaults that are new or differ from the core entries are stored in
                        // a freshly created file.
                        var deltaList = ComputeDeltaRBM(rbmDefaults, coreMap).ToList();
                        rbmCfg = new DynamicTraitsConfig
                        {
                            Enable = true,
                            Traits = deltaList,
                            TraitGroups = BuildDefaultRBMGroups().Select(traitGroupDto => new DynamicTraitGroup
                            {
                                Title = traitGroupDto.Title,
                                Codes = (traitGroupDto.Codes ?? Array.Empty<string>()).ToList(),
                                Description = "",
                                MaxChoices = 0
                            }).ToList()
                        };
                        saveRBM = true;
                    }
                    else
                    {
                        if (rbmCfg.Traits == null)
                            rbmCfg.Traits = new List<DynamicTraitDef>();

                        foreach (var t in rbmCfg.Traits)
                        {
                            if (string.IsNullOrWhiteSpace(t.Description))
                            {
                                t.Description = BuildDesc(t.Attributes);
                                saveRBM = true;
                            }
                        }

                        if (rbmCfg.TraitGroups == null || rbmCfg.TraitGroups.Count == 0)
                        {
                            rbmCfg.TraitGroups = BuildDefaultRBMGroups().Select(traitGroupDto => new DynamicTraitGroup
                            {
                                Title = traitGroupDto.Title,
                                Codes = (traitGroupDto.Codes ?? Array.Empty<string>()).ToList(),
                                Description = "",
                                MaxChoices = 0
                            }).ToList();
                            saveRBM = true;
                        }
                    }

                    try
                    {
                        if (saveRBM) api.StoreModConfig(rbmCfg, rbmFile);
                    }
                    catch (Exception ex)
                    {
                        Log(api, $"ERROR saving RBM config: {ex}");
                    }
                }

                DynamicTraitsConfig aldiCfg = null;
                // The aldiclasses file is seeded from its bundled default asset, or empty. An
                // existing file is not patched.
                if (hasAldi)
                {
                    aldiCfg = api.LoadModConfig<DynamicTraitsConfig>(aldiFile);
                    bool saveAldi = false;

                    if (aldiCfg == null)
                    {
                        // Seed from the bundled default asset when no config file exists yet.
                        try
                        {
                            var defAsset = api.Assets.TryGet(new AssetLocation(
                                "sonitodynamictraitsrebirth:config/aldiclasses-traits-default.json"), true);
                            if (defAsset != null)
                                aldiCfg = defAsset.ToObject<DynamicTraitsConfig>();
                        }
                        catch { }

                        if (aldiCfg == null)
                            aldiCfg = new DynamicTraitsConfig
                            {
                                Enable = true,
                                Traits = new List<DynamicTraitDef>(),
                                TraitGroups = new List<DynamicTraitGroup>()
                            };
                        saveAldi = true;
                    }

                    try
                    {
                        if (saveAldi) api.StoreModConfig(aldiCfg, aldiFile);
                    }
                    catch (Exception ex)
                    {
                        Log(api, $"ERROR saving Aldi config: {ex}");
                    }
                }

                // A missing generated file yields a disabled config that is not saved here;
                // TryWriteClassGeneratedTraitsSnapshot creates the file.
                var genCfg = api.LoadModConfig<GeneratedTraitsConfig>(genFile);
                if (genCfg == null)
                {
                    genCfg = new GeneratedTraitsConfig();
                    genCfg.Enable = false;
                }

                // When the core config is disabled, the previous static values stay in place,
                // except the penalties, which drop to 0.
                serverBlockOppositeOnSameAttr = baseCfg.Enable ? baseCfg.BlockOppositeOnSameAttribute : serverBlockOppositeOnSameAttr;
                serverBlockSameGroup = baseCfg.Enable ? baseCfg.BlockSameGroupIncompat : serverBlockSameGroup;
                // For example StartingPoints 0 in an enabled config becomes 1 here; the 20
                // fallback only applies when the file is loaded through the patching branch above.
                serverStartingPoints = baseCfg.Enable ? Math.Max(1, baseCfg.StartingPoints) : serverStartingPoints;
                serverSameGroupPosPenalty = baseCfg.Enable ? Math.Max(0, baseCfg.SameGroupPosPointsPenality) : 0;
                serverSameGroupNegPenalty = baseCfg.Enable ? Math.Max(0, baseCfg.SameGroupNegPointsPenality) : 0;


                // The final catalog. Later sources overwrite earlier ones with the same code, so
                // the order below sets precedence: core, combat, Valnetix, aldiclasses, generated.
                Dictionary<string, TraitInfo> dict = new Dictionary<string, TraitInfo>(StringComparer.OrdinalIgnoreCase);

                // Converts a definition into the runtime TraitInfo, replacing any previous entry
                // with the same code. Blank codes are ignored and a blank title falls back to the
                // code.
                void AddOrReplace(DynamicTraitDef t)
                {
                    if (string.IsNullOrWhiteSpace(t?.Code)) return;
                    dict[t.Code] = new TraitInfo
                    {
                        Code = t.Code,
                        Title = string.IsNullOrWhiteSpace(t.Title) ? t.Code : t.Title,
                        Description = t.Description ?? "",
                        Points = t.Points,
                        TypeOrd = t.TypeOrd,
                        Attrs = t.Attributes ?? new Dictionary<string, double>(),
                        Incompat = new HashSet<string>(t.IncompatibleWith ?? new List<string>(), StringComparer.OrdinalIgnoreCase)
                    };
                }

                // Core traits listed in DisabledCodes are left out of the catalog but stay in the
                // file.
                if (baseCfg.Enable)
                {
                    var disabled = new HashSet<string>(baseCfg.DisabledCodes ?? new List<string>(), StringComparer.OrdinalIgnoreCase);
                    var merged = baseCfg.Traits;
                    foreach (var t in (merged ?? Enumerable.Empty<DynamicTraitDef>()))
                    {
                        if (disabled.Contains(t.Code ?? "")) continue;
                        AddOrReplace(t);
                    }
                }

                // Defaults first, then the file's entries, so a file entry with the same code
                // overrides its default while defaults missing from the file still appear.
                if (hasCO && coCfg != null && coCfg.Enable)
                {
                    var defaults = BuildDefaultCOList();
                    foreach (var t in (defaults ?? Enumerable.Empty<DynamicTraitDef>())) AddOrReplace(t);

                    var overrides = coCfg.Traits;
                    foreach (var t in (overrides ?? Enumerable.Empty<DynamicTraitDef>())) AddOrReplace(t);
                }

                // Same defaults-then-overrides order for the Valnetix traits.
                if (hasRBM && rbmCfg != null && rbmCfg.Enable)
                {
                    var defaults = BuildDefaultRBMList();
                    foreach (var t in (defaults ?? Enumerable.Empty<DynamicTraitDef>())) AddOrReplace(t);

                    var overrides = rbmCfg.Traits;
                    foreach (var t in (overrides ?? Enumerable.Empty<DynamicTraitDef>())) AddOrReplace(t);
                }

                // Aldiclasses traits honour DisabledCodes and overwrite earlier entries with the
                // same code.
                if (hasAldi && aldiCfg != null && aldiCfg.Enable)
                {
                    var disabled = new HashSet<string>(aldiCfg.DisabledCodes ?? new List<string>(), StringComparer.OrdinalIgnoreCase);
                    var merged = aldiCfg.Traits ?? new List<DynamicTraitDef>();
                    foreach (var t in merged)
                    {
                        if (disabled.Contains(t.Code ?? "")) continue;
                        AddOrReplace(t);
                    }
                }

                // Generated traits come last and can override any earlier source, except for the
                // codes filtered out below.
                if (genCfg != null && genCfg.Enable)
                {
                    var disabled = new HashSet<string>(genCfg.DisabledCodes ?? new List<string>(), StringComparer.OrdinalIgnoreCase);

                    // The bundled companion set is only read when aldiclasses is absent; when it
                    // is loaded, bundledForGen is null and the filter is skipped.
                    bool hasAldi2 = HasAldiClasses(api);
                    var bundledForGen = hasAldi2 ? null : GetBundledAldiCompanionCodes(api);
                    bool hasTP = HasTemporalityPlus(api);

                    // Codes owned by the Valnetix Magic defaults are never taken from the generated file.
                    var rbmOwnedCodes = new HashSet<string>(
                        BuildDefaultRBMList().Select(t => t.Code),
                        StringComparer.OrdinalIgnoreCase);

                    var merged = genCfg.Traits;
                    foreach (var t in (merged ?? Enumerable.Empty<DynamicTraitDef>()))
                    {
                        string c = t.Code ?? "";
                        if (disabled.Contains(c)) continue;
                        // Without AldiClasses the bundled companion codes are left out of the generated set.
                        if (bundledForGen != null && bundledForGen.Contains(c)) continue;
                        // TemporalityPlus codes are only offered while that mod is loaded.
                        if (!hasTP && TemporalityPlusCompanionCodes.Contains(c)) continue;
                        if (rbmOwnedCodes.Contains(c)) continue;
                        AddOrReplace(t);
                    }
                }

                // Build groups from:
                // - core config groups (if it exists)
                // - combat overhaul groups (if it exists)
                // - rbm groups (if it exists)
                // - gen config groups (if it exists)
                serverGroups = new List<TraitGroupDto>();

                // Copies one config's groups into serverGroups as DTOs, skipping disabled configs
                // and null entries and defaulting null fields to empty.
                void AppendGroupsCfg(DynamicTraitsConfig cfg)
                {
                    if (cfg?.TraitGroups == null) return;
                    if (!cfg.Enable) return;

                    foreach (var gcfg in cfg.TraitGroups)
                    {
                        if (gcfg == null) continue;
                        var gs = new TraitGroupDto
                        {
                            Title = gcfg.Title ?? "",
                            Codes = (gcfg.Codes ?? new List<string>()).ToArray(),
                            Description = gcfg.Description ?? "",
                            MaxChoices = gcfg.MaxChoices
                        };
                        serverGroups.Add(gs);
                    }
                }

                // Same copy for the generated config's groups, whose config type differs.
                void AppendGroupsGen(GeneratedTraitsConfig cfg)
                {
                    if (cfg?.TraitGroups == null) return;
                    if (!cfg.Enable) return;

                    foreach (var gcfg in cfg.TraitGroups)
                    {
                        if (gcfg == null) continue;
                        var gs = new TraitGroupDto
                        {
                            Title = gcfg.Title ?? "",
                            Codes = (gcfg.Codes ?? new List<string>()).ToArray(),
                            Description = gcfg.Description ?? "",
                            MaxChoices = gcfg.MaxChoices
                        };
                        serverGroups.Add(gs);
                    }
                }

                // Groups keep the order of their sources, which decides the first group recorded
                // for each code and which group a repeated title resolves to.
                AppendGroupsCfg(baseCfg);
                if (hasCO) AppendGroupsCfg(coCfg);
                if (hasRBM) AppendGroupsCfg(rbmCfg);
                if (hasAldi) AppendGroupsCfg(aldiCfg);
                AppendGroupsGen(genCfg);

                // If no enabled source contributed a group, the built-in core groups are used so
                // group rules still have data.
                if (serverGroups == null || serverGroups.Count == 0)
                {
                    serverGroups = BuildDefaultGroups();
                }

                // Rebuilds the code-to-groups index from serverGroups. Groups with blank titles or
                // no code list are skipped.
                serverCodeGroups = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
                foreach (var g in serverGroups)
                {
                    if (g == null || string.IsNullOrWhiteSpace(g.Title) || g.Codes == null) continue;
                    foreach (var c in g.Codes)
                    {
                        if (string.IsNullOrWhiteSpace(c)) continue;

                        List<string> list;
                        if (!serverCodeGroups.TryGetValue(c, out list))
                        {
                            list = new List<string>();
                            serverCodeGroups[c] = list;
                        }

                        // A title is recorded once per code, so a group listing a code twice, or
                        // two groups sharing a title, do not count it twice.
                        bool exists = list.Any(t => string.Equals(t, g.Title, StringComparison.OrdinalIgnoreCase));
                        if (!exists) list.Add(g.Title);
                    }
                }

                Log(api, $"Config ready: {dict.Count} traits, {serverGroups.Count} groups, StartPoints={serverStartingPoints}, BlockOpp={serverBlockOppositeOnSameAttr}, BlockSameGroup={serverBlockSameGroup}, PosPen={serverSameGroupPosPenalty}, NegPen={serverSameGroupNegPenalty}");
                return dict;
            }
            catch (Exception ex)
            {
                // Fallback catalog: built-in core traits and groups, 20 starting points,
                // opposite-attribute blocking on, and no group blocking or penalties.
                Log(api, $"FATAL in LoadOrCreateTraitsConfig: {ex}");

                serverBlockOppositeOnSameAttr = true;
                serverBlockSameGroup = false;
                serverStartingPoints = 20;
                serverSameGroupPosPenalty = 0;
                serverSameGroupNegPenalty = 0;

                var baseline = BuildDefaultBaseList();
                var dict = new Dictionary<string, TraitInfo>(StringComparer.OrdinalIgnoreCase);
                foreach (var t in baseline)
                {
                    if (string.IsNullOrWhiteSpace(t.Code)) continue;
                    dict[t.Code] = new TraitInfo
                    {
                        Code = t.Code,
                        Title = string.IsNullOrWhiteSpace(t.Title) ? t.Code : t.Title,
                        Description = t.Description ?? "",
                        Points = t.Points,
                        TypeOrd = t.TypeOrd,
                        Attrs = t.Attributes ?? new Dictionary<string, double>(),
                        Incompat = new HashSet<string>(t.IncompatibleWith ?? new List<string>(), StringComparer.OrdinalIgnoreCase)
                    };
                }

                // The code-to-groups index is rebuilt the same way as on the normal path, so group
                // rules still work after a failure.
                serverGroups = BuildDefaultGroups();
                serverCodeGroups = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
                foreach (var g in serverGroups)
                {
                    if (g == null || string.IsNullOrWhiteSpace(g.Title) || g.Codes == null) continue;
                    foreach (var c in g.Codes)
                    {
                        if (string.IsNullOrWhiteSpace(c)) continue;

                        List<string> list;
                        if (!serverCodeGroups.TryGetValue(c, out list))
                        {
                            list = new List<string>();
                            serverCodeGroups[c] = list;
                        }

                        bool exists = list.Any(t => string.Equals(t, g.Title, StringComparison.OrdinalIgnoreCase));
                        if (!exists) list.Add(g.Title);
                    }
                }

                return dict;
            }
        }

        /// <summary>
        /// Decides whether two traits may not be chosen together: an explicit incompatibility
        /// listed in either trait, opposite nonzero effects on the same normalized stat when that
        /// rule is on, or a shared group when group blocking is on and no shared group allows
        /// several choices.
        /// </summary>
        private static bool TraitsConflict(TraitInfo a, TraitInfo b)
        {
            if (a.Incompat.Contains(b.Code) || b.Incompat.Contains(a.Code))
                return true;

            // For example fast (walkspeed +0.15) and slow (walkspeed -0.10) conflict here even
            // without their incompatibility lists, while fast and betweenworlds (walkspeed +0.1)
            // do not.
            if (serverBlockOppositeOnSameAttr)
            {
                foreach (var kv in a.Attrs)
                {
                    string ka = NormalizeStatKey(kv.Key);
                    int sa = Math.Sign(kv.Value);
                    if (sa == 0) continue;

                    double vb;
                    // Tries the raw key and then its normalized form. A match with zero or the
                    // same sign moves on to the next attribute without scanning.
                    if (b.Attrs.TryGetValue(kv.Key, out vb) || b.Attrs.TryGetValue(ka, out vb))
                    {
                        int sb = Math.Sign(vb);
                        if (sb == 0 || sb == sa) continue;
                        return true;
                    }

                    // Reached only when neither lookup matched, so keys that differ only after
                    // normalization still meet, for example "walkspeed" against "walkspeedmul".
                    foreach (var kb in b.Attrs)
                    {
                        if (NormalizeStatKey(kb.Key).Equals(ka, StringComparison.OrdinalIgnoreCase))
                        {
                            int sb = Math.Sign(kb.Value);
                            if (sb != 0 && sb != sa) return true;
                        }
                    }
                }
            }

            // Shared-group blocking is lifted if any group the two traits share allows more than
            // one choice.
            if (serverBlockSameGroup && InSameGroup(a.Code, b.Code))
            {
                if (!SharesGroupWithMaxChoicesGreaterThan1(a.Code, b.Code))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// True when the two codes share a group title whose first definition in serverGroups has
        /// MaxChoices above 1; unknown codes give false.
        /// </summary>
        private static bool SharesGroupWithMaxChoicesGreaterThan1(string codeA, string codeB)
        {
            List<string> groupsA;
            if (!serverCodeGroups.TryGetValue(codeA, out groupsA) || groupsA == null || groupsA.Count == 0) return false;

            List<string> groupsB;
            if (!serverCodeGroups.TryGetValue(codeB, out groupsB) || groupsB == null || groupsB.Count == 0) return false;

            for (int i = 0; i < groupsA.Count; i++)
            {
                for (int j = 0; j < groupsB.Count; j++)
                {
                    if (!string.Equals(groupsA[i], groupsB[j], StringComparison.OrdinalIgnoreCase)) continue;
                    string gtitle = groupsA[i];
                    // Repeated titles resolve to the first matching group, so a later group
                    // reusing the title with a higher limit is not consulted.
                    var gdef = serverGroups.FirstOrDefault(x => string.Equals(x.Title, gtitle, StringComparison.OrdinalIgnoreCase));
                    int maxC = gdef != null ? Math.Max(0, gdef.MaxChoices) : 0;
                    if (maxC > 1) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when the two codes have any group title in common; blank codes and codes in no
        /// group give false.
        /// </summary>
        private static bool InSameGroup(string codeA, string codeB)
        {
            if (string.IsNullOrWhiteSpace(codeA) || string.IsNullOrWhiteSpace(codeB)) return false;

            List<string> gl;
            if (!serverCodeGroups.TryGetValue(codeA, out gl) || gl == null || gl.Count == 0) return false;

            List<string> gr;
            if (!serverCodeGroups.TryGetValue(codeB, out gr) || gr == null || gr.Count == 0) return false;

            for (int i = 0; i < gl.Count; i++)
                for (int j = 0; j < gr.Count; j++)
                    if (string.Equals(gl[i], gr[j], StringComparison.OrdinalIgnoreCase))
                        return true;

            return false;
        }

        /// <summary>
        /// Never returns null: an empty array stands in until a catalog arrives.
        /// </summary>
        internal static IReadOnlyList<TraitGroupDto> ReadGroupsClient() { return clientGroups ?? Array.Empty<TraitGroupDto>(); }

        /// <summary>
        /// Prefixes every message and swallows logging failures, including a null API, so logging
        /// cannot break the caller.
        /// </summary>
        private static void Log(ICoreAPI api, string msg)
        {
            try { api.Logger.Notification("[DynamicTraits] " + msg); } catch { }
        }

        /// <summary>
        /// Rebuilds class-generated-traits.json from the traits currently found in loaded assets.
        /// It keeps entries already saved in the file, fills gaps from the bundled template, and
        /// disables newly found codes that are not on the curated allow list. Any failure is logged
        /// and nothing is written.
        /// </summary>
        private static void TryWriteClassGeneratedTraitsSnapshot(ICoreAPI api)
        {
            try
            {
                // A missing file starts as an enabled, empty config, so the first write produces
                // an active generated file.
                var existing = api.LoadModConfig<GeneratedTraitsConfig>(
                    "sonitodynamictraitsrebirth/class-generated-traits.json");
                if (existing == null)
                {
                    existing = new GeneratedTraitsConfig
                    {
                        Enable = true,
                        Traits = new List<DynamicTraitDef>(),
                        TraitGroups = new List<DynamicTraitGroup>()
                    };
                }

                // Template traits by code; they are only used for codes that are not already saved
                // in the file.
                var patch = new Dictionary<string, DynamicTraitDef>(StringComparer.OrdinalIgnoreCase);
                var templateCodes = new List<string>();

                try
                {
                    var asset = api.Assets.TryGet(new AssetLocation(
                        "sonitodynamictraitsrebirth:config/class-generated-template.json"), true);

                    if (asset != null)
                    {
                        var cfg = asset.ToObject<GeneratedTraitsConfig>();
                        if (cfg?.Traits != null)
                        {
                            foreach (var t in cfg.Traits.Where(t =>
                                t != null && !string.IsNullOrWhiteSpace(t.Code)))
                            {
                                patch[t.Code] = t;
                            }
                        }
                        // The template's DisabledCodes are kept aside and applied only if the
                        // saved file has none.
                        if (cfg?.DisabledCodes != null)
                            templateCodes = cfg.DisabledCodes;
                    }
                }
                catch { }

                // The template's disabled codes are only used when the saved file has none.
                if ((existing.DisabledCodes == null || existing.DisabledCodes.Count == 0)
                    && templateCodes.Count > 0)
                {
                    existing.DisabledCodes = new List<string>(templateCodes);
                }

                // Guarantees a list to append to below, even when neither the file nor the
                // template supplied one.
                if (existing.DisabledCodes == null)
                    existing.DisabledCodes = new List<string>();

                var coreCfg = api.LoadModConfig<DynamicTraitsConfig>(
                    "sonitodynamictraitsrebirth/core-traits.json");
                // The allow set is computed from the saved core file and the mods currently
                // loaded, so loading a supported mod changes which new codes start enabled.
                var curatedAllowSet = BuildCuratedAllowSet(api, coreCfg);

                // Mirrors DisabledCodes for case-insensitive membership tests, so adding a code
                // cannot duplicate an existing entry that differs only in case.
                var existingDisabled = new HashSet<string>(
                    existing.DisabledCodes,
                    StringComparer.OrdinalIgnoreCase);

                var existingCodes = new HashSet<string>(
                    (existing.Traits ?? new List<DynamicTraitDef>())
                        .Where(t => t != null && !string.IsNullOrWhiteSpace(t.Code))
                        .Select(t => t.Code),
                    StringComparer.OrdinalIgnoreCase);

                // Codes owned by the built-in Valnetix Magic and Combat Overhaul defaults stay out of the generated file.
                var builtInOwnedCodes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var t in BuildDefaultRBMList())
                    if (!string.IsNullOrWhiteSpace(t?.Code)) builtInOwnedCodes.Add(t.Code);
                foreach (var t in BuildDefaultCOList())
                    if (!string.IsNullOrWhiteSpace(t?.Code)) builtInOwnedCodes.Add(t.Code);

                // Saved entries whose codes belong to the combat or Valnetix defaults are dropped
                // here and are therefore removed from the file on this write. ToDictionary throws
                // on duplicate codes, which leaves the file unwritten.
                var existingMap = (existing.Traits ?? new List<DynamicTraitDef>())
                    .Where(t => t != null && !string.IsNullOrWhiteSpace(t.Code) && !builtInOwnedCodes.Contains(t.Code))
                    .ToDictionary(t => t.Code, StringComparer.OrdinalIgnoreCase);

                // The asset scan excludes the same built-in codes, so those traits can only come
                // from their own config files.
                var assetMap = BuildTraitsFromGameAssets(api)
                    .Where(t => !builtInOwnedCodes.Contains(t.Code))
                    .ToDictionary(t => t.Code, StringComparer.OrdinalIgnoreCase);

                // Newly found asset traits outside the curated allow-list start out disabled.
                foreach (var code in assetMap.Keys)
                {
                    // Only codes new to the file are considered, so a code the user has already
                    // saved stays in whatever enabled or disabled state they chose.
                    if (!existingCodes.Contains(code) && !curatedAllowSet.Contains(code) && existingDisabled.Add(code))
                    {
                        existing.DisabledCodes.Add(code);
                    }
                }

                var mergedTraits = new List<DynamicTraitDef>();
                foreach (var kv in assetMap)
                {
                    string code = kv.Key;
                    DynamicTraitDef assetDef = kv.Value;
                    DynamicTraitDef ex, p;
                    DynamicTraitDef chosen;
                    // Precedence per code: saved entry, then template entry, then the
                    // asset-derived definition.
                    if (existingMap.TryGetValue(code, out ex))
                        chosen = ex;
                    else if (patch.TryGetValue(code, out p))
                        chosen = p;
                    else
                        chosen = assetDef;

                    // Asset-derived definitions already carry ±1, so this ±15 default only reaches
                    // saved or template entries whose Points are 0.
                    if (chosen.Points == 0)
                        chosen.Points = (chosen.TypeOrd <= 0) ? 15 : -15;

                    if (string.IsNullOrWhiteSpace(chosen.Title))
                        chosen.Title = NiceTitle(chosen.Code);

                    if (string.IsNullOrWhiteSpace(chosen.Description))
                        chosen.Description = BuildDesc(chosen.Attributes);

                    chosen.Attributes = chosen.Attributes ?? new Dictionary<string, double>();
                    chosen.IncompatibleWith = chosen.IncompatibleWith ?? new List<string>();
                    mergedTraits.Add(chosen);
                }

                // Saved traits whose codes no longer appear in any asset are kept, after the same
                // filling of defaults.
                foreach (var kv in existingMap)
                {
                    if (assetMap.ContainsKey(kv.Key))
                        continue;

                    DynamicTraitDef d = kv.Value;

                    if (d.Points == 0)
                        d.Points = (d.TypeOrd <= 0) ? 15 : -15;

                    if (string.IsNullOrWhiteSpace(d.Title))
                        d.Title = NiceTitle(d.Code);

                    if (string.IsNullOrWhiteSpace(d.Description))
                        d.Description = BuildDesc(d.Attributes);

                    d.Attributes = d.Attributes ?? new Dictionary<string, double>();
                    d.IncompatibleWith = d.IncompatibleWith ?? new List<string>();

                    mergedTraits.Add(d);
                }

                // Replaces the file's trait list and keeps any saved groups. The write happens
                // even when nothing changed.
                existing.Traits = mergedTraits;
                existing.TraitGroups = existing.TraitGroups ?? new List<DynamicTraitGroup>();
                api.StoreModConfig(existing, "sonitodynamictraitsrebirth/class-generated-traits.json");
                Log(api, $"Wrote class-generated-traits.json (post-patch) with {mergedTraits.Count} traits.");
            }
            catch (Exception ex)
            {
                Log(api, $"ERROR writing class-generated-traits.json in AssetsLoaded: {ex}");
            }
        }

        /// <summary>
        /// Maps a few known aliases onto canonical stat names, for example "walkSpeed" and
        /// "walkspeedmul" to "walkspeed" and "maxhealth" to "maxhealthExtraPoints". Any other key
        /// comes back unchanged, and null or blank gives "".
        /// </summary>
        internal static string NormalizeStatKey(string key)
        {
            if (string.IsNullOrWhiteSpace(key)) return "";
            if (key.Equals("walkSpeed", StringComparison.OrdinalIgnoreCase)) return "walkspeed";
            if (key.Equals("walkspeedmul", StringComparison.OrdinalIgnoreCase)) return "walkspeed";
            if (key.Equals("maxhealth", StringComparison.OrdinalIgnoreCase)) return "maxhealthExtraPoints";
            return key;
        }

        /// <summary>
        /// Calls the generic Entity.GetBehavior&lt;T&gt;() for a type known only by name, returning
        /// null when that type or the method cannot be found.
        /// </summary>
        private static object GetBehavior(Entity e, string fullName)
        {
            var t = AccessTools.TypeByName(fullName);
            if (t == null) return null;

            // Selects the parameterless generic overload, so the closed method can be built from
            // the runtime type.
            var mi = typeof(Entity).GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                                   .FirstOrDefault(m => m.IsGenericMethodDefinition && m.Name == "GetBehavior" && m.GetParameters().Length == 0);
            if (mi == null) return null;

            var gi = mi.MakeGenericMethod(t);
            return gi.Invoke(e, null);
        }

        /// <summary>
        /// Looks for a character-creation dialog type from a Kemono assembly: first through a fixed
        /// list of full names, then by scanning assemblies whose names contain "kemono" for a
        /// GuiDialog subclass whose full name contains both "create" and "character". The first
        /// match wins.
        /// </summary>
        private static bool TryFindKemonoCreateDialogType(out Type dlgType)
        {
            dlgType = null;

            var candidateFullNames = new[]
            {
                "Kemono.GuiDialogCreateCharacter",
                "Kemono.GuiDialogCreateCharacter",
                "Kemono.GuiDialogCreateCustomCharacter",
                "Kemono.GuiDialogKemonoCreateCharacter",
                "Kemono.GuiDialogKemonoCharacterCreation",
                "KemonoCharacter.GuiDialogCreateCharacter",
                "VS.Kemono.GuiDialogCreateCharacter"
            };

            // The first name that resolves wins; later candidates are not tried.
            foreach (var fn in candidateFullNames)
            {
                var t = AccessTools.TypeByName(fn);
                if (t != null)
                {
                    dlgType = t;
                    return true;
                }
            }

            try
            {
                // Assemblies whose types cannot be enumerated are skipped instead of ending the
                // scan.
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    var name = asm.GetName().Name ?? "";
                    if (name.IndexOf("kemono", StringComparison.OrdinalIgnoreCase) < 0)
                        continue;

                    Type[] types;
                    try { types = asm.GetTypes(); }
                    catch { continue; }

                    foreach (var t in types)
                    {
                        if (!typeof(GuiDialog).IsAssignableFrom(t))
                            continue;

                        var full = t.FullName ?? t.Name;
                        // For example a type named "SomeNs.GuiDialogCreateCharacterX" in a
                        // matching assembly qualifies because both words appear,
                        // case-insensitively.
                        if (full.IndexOf("create", StringComparison.OrdinalIgnoreCase) >= 0 &&
                            full.IndexOf("character", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            dlgType = t;
                            return true;
                        }
                    }
                }
            }
            catch { }

            return false;
        }

        /// <summary>
        /// Pushes the entity's blended max health into the health behavior by reflection, sets
        /// current health to that maximum, calls the first refresh or sync method found, and marks
        /// the health attribute dirty so clients receive the change.
        /// </summary>
        private static void ForceRefreshHealth(Entity e)
        {
            // Read first, so the trait and mirror modifiers already set on the maxhealth stat are
            // included.
            float max = e.Stats.GetBlended("maxhealth");

            var behaviorHealth = GetBehavior(e, "Vintagestory.GameContent.EntityBehaviorHealth");
            if (behaviorHealth != null)
            {
                var t = behaviorHealth.GetType();
                var pMax = t.GetProperty("MaxHealth", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (pMax != null && pMax.CanWrite)
                    pMax.SetValue(behaviorHealth, max);

                // Current health is set to the new maximum, so the player ends at full health
                // after any trait change.
                var pHealth = t.GetProperty("Health", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (pHealth != null)
                    pHealth.SetValue(behaviorHealth, max);

                // Only the first existing name in this chain is invoked.
                var mi = t.GetMethod("UpdateFromStats", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                      ?? t.GetMethod("Recalc", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                      ?? t.GetMethod("Recalculate", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                      ?? t.GetMethod("RecalcProperties", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                      ?? t.GetMethod("MarkDirty", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                      ?? t.GetMethod("SyncToClient", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                      ?? t.GetMethod("syncToClient", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

                if (mi != null)
                {
                    var ps = mi.GetParameters();
                    object[] args = null;
                    // A single bool parameter receives true; any other signature gets an array of
                    // nulls of the right length, so Invoke has a matching argument count.
                    if (ps.Length == 1 && ps[0].ParameterType == typeof(bool))
                        args = new object[] { true };
                    else if (ps.Length > 0)
                        args = new object[ps.Length];

                    mi.Invoke(behaviorHealth, args);
                }
            }

            // Marked dirty even when the behavior was not found, so any change already made to the
            // health attribute is still synced.
            e.WatchedAttributes.MarkPathDirty("health");
        }
        
        
        private static int I(double v) { return (int)Math.Round(v); }

        private static ElementBounds F(double x, double y, double w, double h)
        {
            return ElementBounds.Fixed(I(x), I(y), I(w), I(h));
        }

        /// <summary>
        /// PlayerModelLib presence is decided by whether its character dialog type resolves by
        /// name.
        /// </summary>
        private static bool HasPlayerModelLib()
        {
            return AccessTools.TypeByName("PlayerModelLib.GuiDialogCreateCustomCharacter") != null;
        }

        /// <summary>
        /// The Valnetix traits depend on this type name resolving.
        /// </summary>
        public static bool HasDravoLor()
        {
            return AccessTools.TypeByName("DravoLor") != null;
        }

        private static bool HasAldiClasses(ICoreAPI api)
        {
            return HasModLoaded(api, "aldiclasses");
        }

        private static bool HasTemporalityPlus(ICoreAPI api)
        {
            return HasModLoaded(api, "temporalityplus");
        }

        /// <summary>
        /// Walks ModLoader.Mods by reflection and compares each Info.ModID to the given id,
        /// ignoring case. Any reflection failure or missing property yields false.
        /// </summary>
        private static bool HasModLoaded(ICoreAPI api, string modid)
        {
            try
            {
                var loaderProp = api.GetType().GetProperty("ModLoader");
                object loader = loaderProp != null ? loaderProp.GetValue(api) : null;

                var modsProp = loader != null ? loader.GetType().GetProperty("Mods") : null;
                var mods = modsProp != null ? modsProp.GetValue(loader) as System.Collections.IEnumerable : null;

                if (mods != null)
                    foreach (var mod in mods)
                    {
                        var infoProp = mod.GetType().GetProperty("Info");
                        object info = infoProp != null ? infoProp.GetValue(mod) : null;

                        var idProp = info != null ? info.GetType().GetProperty("ModID") : null;
                        string mid = (idProp != null ? idProp.GetValue(info) as string : null) ?? "";

                        if (mid.Equals(modid, StringComparison.OrdinalIgnoreCase))
                            return true;
                    }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Cache for GetBundledAldiCompanionCodes; once set it is reused for the life of the
        /// process.
        /// </summary>
        private static HashSet<string> _bundledAldiCodes = null;

        private static HashSet<string> GetBundledAldiCompanionCodes(ICoreAPI api)
        {
            // Reads the codes declared in the bundled traits.json; cached after the first call.
            if (_bundledAldiCodes != null) return _bundledAldiCodes;
            var codes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            try
            {
                var path = new AssetLocation("sonitodynamictraitsrebirth:config/traits.json");
                var asset = api.Assets.TryGet(path, true);
                if (asset != null)
                {
                    var items = asset.ToObject<SurvivalTraitJson[]>();
                    if (items != null)
                        foreach (var it in items)
                            if (it != null && !string.IsNullOrWhiteSpace(it.code))
                                codes.Add(it.code.Trim());
                }
            }
            catch { }

            // An empty set is cached too, so a failed first read is not retried.
            _bundledAldiCodes = codes;
            return codes;
        }

        /// <summary>
        /// Builds the set of codes that may start enabled in the generated file. Codes outside it
        /// are appended to DisabledCodes when first found.
        /// </summary>
        private static HashSet<string> BuildCuratedAllowSet(ICoreAPI api, DynamicTraitsConfig coreCfg)
        {
            var allow = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // 1) Base DynamicClasses defaults — always included since they are shipped by this mod.
            foreach (var t in BuildDefaultBaseList())
                if (!string.IsNullOrWhiteSpace(t?.Code)) allow.Add(t.Code);

            // 2) Every trait persisted in core-traits.json.
            if (coreCfg?.Traits != null)
                foreach (var t in coreCfg.Traits)
                    if (!string.IsNullOrWhiteSpace(t?.Code)) allow.Add(t.Code);

            // 3) Combat Overhaul curated defaults — allowed only when CO is loaded.
            if (AccessTools.TypeByName("CombatOverhaulAdditionalSystem") != null)
                foreach (var t in BuildDefaultCOList())
                    if (!string.IsNullOrWhiteSpace(t?.Code)) allow.Add(t.Code);

            // 4) Valnetix Magic curated defaults — allowed only when RBM is loaded.
            if (HasDravoLor())
                foreach (var t in BuildDefaultRBMList())
                    if (!string.IsNullOrWhiteSpace(t?.Code)) allow.Add(t.Code);

            // 5) AldiClasses curated codes — allowed only when AldiClasses is loaded.
            if (HasAldiClasses(api))
                foreach (var c in AldiAllowedCodes)
                    allow.Add(c);

            // 6) TemporalityPlus 4-code set — allowed only when TemporalityPlus is loaded.
            if (HasTemporalityPlus(api))
                foreach (var c in TemporalityPlusCompanionCodes)
                    allow.Add(c);

            return allow;
        }

        /// <summary>
        /// Copies the catalog into wire DTOs. Attrs is copied into a new dictionary, so the packet
        /// does not share the server's attribute maps.
        /// </summary>
        private static TraitDto[] ToDto(Dictionary<string, TraitInfo> map)
        {
            return map.Values.Select(t => new TraitDto
            {
                Code = t.Code,
                Title = t.Title,
                Description = t.Description,
                Points = t.Points,
                TypeOrd = t.TypeOrd,
                Attrs = new Dictionary<string, double>(t.Attrs),
                IncompatCodes = (t.Incompat ?? new HashSet<string>()).ToArray()
            }).ToArray();
        }

        /// <summary>
        /// Rebuilds the client catalog from the packet; a later DTO with the same code, in any
        /// case, replaces an earlier one.
        /// </summary>
        private static Dictionary<string, TraitInfo> FromDto(TraitDto[] arr)
        {
            var map = new Dictionary<string, TraitInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (var o in (arr ?? Array.Empty<TraitDto>()))
            {
                map[o.Code] = new TraitInfo
                {
                    Code = o.Code,
                    Title = o.Title,
                    Description = o.Description,
                    Points = o.Points,
                    TypeOrd = o.TypeOrd,
                    Attrs = o.Attrs ?? new Dictionary<string, double>(),
                    Incompat = new HashSet<string>(o.IncompatCodes ?? Array.Empty<string>(), StringComparer.OrdinalIgnoreCase)
                };
            }
            return map;
        }

        // ---------- Class Gear Loader ----------

        // Returns the JsonItemStack gear list for the named class from all loaded
        // config/characterclasses/*.json asset files (base game + any mod-injected overrides).
        private static List<JsonItemStack> LoadClassGearSet(ICoreAPI api, string classCode)
        {
            // Returns an empty list for a blank class code, and GiveClassStartingGear then falls
            // back to random gear.
            var result = new List<JsonItemStack>();
            if (string.IsNullOrWhiteSpace(classCode)) return result;

            try
            {
                // Each asset under config/characterclasses is read as raw JSON, so files from the
                // base game and from mods are all scanned.
                var manyClasses = api.Assets.GetMany<Newtonsoft.Json.Linq.JToken>(
                    api.Logger, "config/characterclasses");

                foreach (var kvp in manyClasses)
                {
                    var token = kvp.Value;
                    // A file holding a single object is wrapped into a one-element array, so both
                    // file shapes are handled the same way.
                    var array = token as Newtonsoft.Json.Linq.JArray
                             ?? (token is Newtonsoft.Json.Linq.JObject ? new Newtonsoft.Json.Linq.JArray(token) : null);
                    if (array == null) continue;

                    foreach (var item in array)
                    {
                        // Every matching class entry in every file adds its gear, so a class
                        // defined in two files contributes both lists.
                        var codeStr = item["code"]?.ToString();
                        if (!string.Equals(codeStr, classCode, StringComparison.OrdinalIgnoreCase))
                            continue;

                        var gearArray = item["gear"] as Newtonsoft.Json.Linq.JArray;
                        if (gearArray == null) continue;

                        foreach (var gearToken in gearArray)
                        {
                            try
                            {
                                var jstack = gearToken.ToObject<JsonItemStack>();
                                if (jstack == null) continue;
                                // Items that cannot be resolved to a loaded collectible are
                                // skipped without logging, as are tokens that fail to deserialize.
                                if (jstack.Resolve(api.World, "dyntraits class gear", false))
                                    result.Add(jstack);
                            }
                            catch { }
                        }
                    }
                }

                Log(api, $"LoadClassGearSet({classCode}): resolved {result.Count} items");
            }
            catch (Exception ex)
            {
                Log(api, $"LoadClassGearSet({classCode}) error: {ex}");
            }

            return result;
        }

        /// <summary>
        /// Dresses the player with the named class's wearable gear, filling only empty clothing
        /// slots. With no resolvable gear it hands off to the randomized pool.
        /// </summary>
        private static void GiveClassStartingGear(IServerPlayer fromPlayer, ICoreAPI api, string classCode)
        {
            try
            {
                var gearSet = LoadClassGearSet(api, classCode);
                if (gearSet.Count == 0)
                {
                    // An unknown class code, or a class without gear, still gets random starting
                    // clothes.
                    Log(api, $"GiveClassStartingGear: no gear resolved for class '{classCode}', falling back to random pool");
                    GiveRandomizedStartingGear(fromPlayer, api);
                    return;
                }

                var entity = fromPlayer.Entity;
                var invBehavior = entity?.GetBehavior<EntityBehaviorPlayerInventory>();
                if (invBehavior == null) { Log(api, "GiveClassStartingGear: inventory behavior missing"); return; }

                var invClothes = invBehavior.Inventory;
                if (invClothes == null) { Log(api, "GiveClassStartingGear: inventory null"); return; }

                // Shape and skin reloads are held off while several slots change and switched back
                // on once the loop ends.
                invBehavior.doReloadShapeAndSkin = false;
                int dressed = 0;

                foreach (var jstack in gearSet)
                {
                    var itemstack = jstack.ResolvedItemstack?.Clone();
                    if (itemstack == null) continue;

                    EnumCharacterDressType dressType = EnumCharacterDressType.Unknown;
                    // The dress type comes from the wearable interface when present, otherwise
                    // from the item's clothescategory attribute parsed case-insensitively; items
                    // with neither are skipped.
                    var ws = itemstack.Collectible.GetCollectibleInterface<IWearableStatsSupplier>();
                    if (ws != null)
                    {
                        dressType = ws.GetDressType(new DummySlot(itemstack));
                    }
                    else
                    {
                        var catStr = itemstack.ItemAttributes?["clothescategory"].AsString();
                        if (catStr != null)
                            Enum.TryParse(catStr, true, out dressType);
                    }

                    if (dressType == EnumCharacterDressType.Unknown) continue;

                    // The dress type's numeric value is used as the slot index, and values outside
                    // the inventory are skipped.
                    int slotIdx = (int)dressType;
                    if (slotIdx < 0 || slotIdx >= invClothes.Count) continue;
                    if (invClothes[slotIdx].Itemstack != null) continue; // don't overwrite existing

                    invClothes[slotIdx].Itemstack = itemstack;
                    invClothes[slotIdx].MarkDirty();
                    dressed++;
                    Log(api, $"GiveClassStartingGear: [{dressType}] = {itemstack.Collectible?.Code}");
                }

                // Marking skinConfig dirty after re-enabling reloads sends the new look to clients
                // once, for all items.
                invBehavior.doReloadShapeAndSkin = true;
                entity.WatchedAttributes.MarkPathDirty("skinConfig");
                Log(api, $"GiveClassStartingGear: complete — gave {dressed} items from class '{classCode}' to {fromPlayer.PlayerName}");
            }
            catch (Exception ex)
            {
                Log(api, $"GiveClassStartingGear error: {ex}");
            }
        }

        // ---------- Server-side character class ----------

        // Applies the chosen class on the server entity through the CharacterSystem.
        private static void ApplyServerCharacterClass(ICoreAPI api, EntityPlayer entity, string classCode)
        {
            if (string.IsNullOrWhiteSpace(classCode) || entity == null) return;
            try
            {
                // CharacterSystem is reached by name and through a reflected generic
                // GetModSystem(bool) call, which is invoked with true.
                var csType = AccessTools.TypeByName("Vintagestory.GameContent.CharacterSystem");
                var csInstance = csType != null
                    ? api.ModLoader.GetType()
                          .GetMethod("GetModSystem", new[] { typeof(bool) })
                          ?.MakeGenericMethod(csType)
                          ?.Invoke(api.ModLoader, new object[] { true })
                    : null;

                if (csInstance == null)
                {
                    Log(api, "ApplyServerCharacterClass: CharacterSystem not found server-side");
                    return;
                }

                var miSetClass = csInstance.GetType().GetMethod(
                    "setCharacterClass",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

                if (miSetClass == null)
                {
                    Log(api, "ApplyServerCharacterClass: setCharacterClass not found");
                    return;
                }

                // Calls setCharacterClass(entity, classCode, true); failures, including an unknown
                // class, are caught and logged.
                miSetClass.Invoke(csInstance, new object[] { entity, classCode, true });
                Log(api, $"ApplyServerCharacterClass: set '{classCode}' for {entity.Player?.PlayerName}");
            }
            catch (Exception ex)
            {
                Log(api, $"ApplyServerCharacterClass error: {ex}");
            }
        }

        // ---------- Randomized starting gear helpers ----------

        private static List<List<JsonItemStack>> LoadAllClassGearSets(ICoreAPI api)
        {
            // One list per class entry that has at least one resolvable gear item, gathered across
            // every character-class asset.
            var result = new List<List<JsonItemStack>>();
            try
            {
                var manyClasses = api.Assets.GetMany<Newtonsoft.Json.Linq.JToken>(
                    api.Logger, "config/characterclasses");

                foreach (var kvp in manyClasses)
                {
                    var token = kvp.Value;
                    var array = token as Newtonsoft.Json.Linq.JArray
                             ?? (token is Newtonsoft.Json.Linq.JObject ? new Newtonsoft.Json.Linq.JArray(token) : null);
                    if (array == null) continue;

                    foreach (var item in array)
                    {
                        try
                        {
                            var gearArray = item["gear"] as Newtonsoft.Json.Linq.JArray;
                            if (gearArray == null || gearArray.Count == 0) continue;

                            var gearSet = new List<JsonItemStack>();
                            foreach (var gearToken in gearArray)
                            {
                                try
                                {
                                    var jstack = gearToken.ToObject<JsonItemStack>();
                                    if (jstack == null) continue;
                                    if (jstack.Resolve(api.World, "dyntraits starting gear", false))
                                        gearSet.Add(jstack);
                                }
                                catch { }
                            }
                            // Classes with no resolvable gear add no set, so they do not dilute
                            // the random pool.
                            if (gearSet.Count > 0) result.Add(gearSet);
                        }
                        catch { }
                    }
                }

                Log(api, $"LoadAllClassGearSets: found {result.Count} gear sets across all character class files");
            }
            catch (Exception ex)
            {
                Log(api, $"LoadAllClassGearSets error: {ex}");
            }
            return result;
        }

        /// <summary>
        /// Gives one random item per empty clothing slot, drawn from all classes' gear pooled by
        /// slot.
        /// </summary>
        private static void GiveRandomizedStartingGear(IServerPlayer fromPlayer, ICoreAPI api)
        {
            try
            {
                var gearSets = LoadAllClassGearSets(api);
                if (gearSets.Count == 0)
                {
                    Log(api, "GiveRandomizedStartingGear: no gear sets resolved, skipping");
                    return;
                }

                // Bucket all items by equip slot.
                var slotItems = new Dictionary<EnumCharacterDressType, List<ItemStack>>();
                foreach (var gearSet in gearSets)
                {
                    foreach (var jstack in gearSet)
                    {
                        if (jstack.ResolvedItemstack == null) continue;
                        var candidate = jstack.ResolvedItemstack.Clone();

                        EnumCharacterDressType dressType = EnumCharacterDressType.Unknown;
                        var ws = candidate.Collectible.GetCollectibleInterface<IWearableStatsSupplier>();
                        if (ws != null)
                        {
                            dressType = ws.GetDressType(new DummySlot(candidate));
                        }
                        else
                        {
                            var catStr = candidate.ItemAttributes?["clothescategory"].AsString();
                            if (catStr != null) Enum.TryParse(catStr, true, out dressType);
                        }
                        if (dressType == EnumCharacterDressType.Unknown) continue;

                        // Every occurrence adds an entry, so an item listed by three classes is
                        // three times as likely to be drawn for its slot as an item listed once.
                        if (!slotItems.TryGetValue(dressType, out var bucket))
                            slotItems[dressType] = bucket = new List<ItemStack>();
                        bucket.Add(candidate);
                    }
                }

                if (slotItems.Count == 0)
                {
                    Log(api, "GiveRandomizedStartingGear: no wearable items resolved into slots, skipping");
                    return;
                }

                var entity = fromPlayer.Entity;
                var invBehavior = entity?.GetBehavior<EntityBehaviorPlayerInventory>();
                if (invBehavior == null)
                {
                    Log(api, "GiveRandomizedStartingGear: EntityBehaviorPlayerInventory not found, skipping");
                    return;
                }

                var invClothes = invBehavior.Inventory;
                if (invClothes == null)
                {
                    Log(api, "GiveRandomizedStartingGear: inventory null, skipping");
                    return;
                }

                // Uses the world's random source; each slot draws independently of the others.
                var rng = api.World.Rand;
                invBehavior.doReloadShapeAndSkin = false;
                int given = 0;

                foreach (var kvp in slotItems)
                {
                    int slotIdx = (int)kvp.Key;
                    if (slotIdx < 0 || slotIdx >= invClothes.Count) continue;
                    if (invClothes[slotIdx].Itemstack != null) continue; // already occupied

                    // Uniform pick within the slot's bucket, for example index 0 to 3 when four
                    // items share the slot.
                    int idx = rng.Next(kvp.Value.Count);
                    var itemstack = kvp.Value[idx].Clone();
                    invClothes[slotIdx].Itemstack = itemstack;
                    invClothes[slotIdx].MarkDirty();
                    given++;
                    Log(api, $"GiveRandomizedStartingGear: [{kvp.Key}] = {itemstack.Collectible?.Code}");
                }

                // Reloads are switched back on and skinConfig is marked dirty once, after all
                // slots are filled.
                invBehavior.doReloadShapeAndSkin = true;
                entity.WatchedAttributes.MarkPathDirty("skinConfig");
                Log(api, $"GiveRandomizedStartingGear: complete — gave {given} items to {fromPlayer.PlayerName}");
            }
            catch (Exception ex)
            {
                Log(api, $"GiveRandomizedStartingGear error: {ex}");
            }
        }
        
        /// <summary>
        /// On the server, writes the generated-traits file once assets exist. When that file is
        /// enabled, the catalog is rebuilt so the freshly written entries join it.
        /// </summary>
        public override void AssetsLoaded(ICoreAPI api)
        {
            base.AssetsLoaded(api);
            try
            {
                Log(api, $"AssetsLoaded enter, side={api.Side}");
                if (api.Side != EnumAppSide.Server)
                {
                    Log(api, "AssetsLoaded exit: not server side");
                    return;
                }

                Log(api, "AssetsLoaded: writing class-generated-traits snapshot");
                TryWriteClassGeneratedTraitsSnapshot(api);

                var genFile2 = "sonitodynamictraitsrebirth/class-generated-traits.json";
                var genCfg = api.LoadModConfig<GeneratedTraitsConfig>(genFile2);
                Log(api, $"AssetsLoaded: loaded genCfg Enable={genCfg?.Enable ?? false}");

                // A disabled generated file leaves serverTraits as it was; when enabled, the whole
                // catalog and group data are reloaded, replacing any earlier load.
                if (genCfg != null && genCfg.Enable)
                {
                    serverTraits = LoadOrCreateTraitsConfig(api);
                    Log(api, "AssetsLoaded: refreshed serverTraits after writing class-generated-traits.json");
                }

                Log(api, "AssetsLoaded exit OK");
            }
            catch (Exception ex)
            {
                Log(api, $"AssetsLoaded exception: {ex}");
            }
        }

        /// <summary>
        /// Client-only Harmony setup. It picks one way to open the trait dialog, preferring
        /// PlayerModelLib's dialog close, then a Kemono dialog close, then the vanilla join
        /// handler. The class trait text and traits tab are patched in every case.
        /// </summary>
        public override void StartPre(ICoreAPI api)
        {
            this.api = api;

            try
            {
                Log(api, $"StartPre enter, side={api.Side}");
                if (api.Side != EnumAppSide.Client)
                {
                    Log(api, "StartPre exit: not client side");
                    return;
                }

                // Stored for the static patch methods, which receive no API of their own.
                capiStatic = (ICoreClientAPI)api;
                harmony = new Harmony("dynamicclasses.traits");
                Log(api, "StartPre: created Harmony instance dynamicclasses.traits");

                var csType = AccessTools.TypeByName("Vintagestory.GameContent.CharacterSystem");
                Log(api, $"StartPre: CharacterSystem type found={csType != null}");

                if (csType == null)
                {
                    Log(api, "StartPre exit: CharacterSystem not found");
                    return;
                }

                // Only one of the three opening hooks is installed, so with PlayerModelLib present
                // the vanilla join handler runs unpatched.
                if (HasPlayerModelLib())
                {
                    Log(api, "StartPre: PlayerModelLib detected");
                    var pmlDialog = AccessTools.TypeByName("PlayerModelLib.GuiDialogCreateCustomCharacter");
                    Log(api, $"StartPre: PML dialog type found={pmlDialog != null}");

                    if (pmlDialog != null)
                    {
                        var m = pmlDialog.GetMethod("OnGuiClosed", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                        Log(api, $"StartPre: PML OnGuiClosed method found={m != null}");

                        if (m != null)
                        {
                            harmony.Patch(m, postfix: new HarmonyMethod(typeof(DynamicClassesModSystem).GetMethod(nameof(OpenTraitsAfterPml_Postfix), BindingFlags.Static | BindingFlags.NonPublic)));
                            Log(api, "StartPre: patched PML OnGuiClosed with OpenTraitsAfterPml_Postfix");
                            Log(api, "PlayerModelLib detected; traits will open after its dialog closes.");
                        }
                    }
                }
                else if (TryFindKemonoCreateDialogType(out Type kemonoDlg))
                {
                    // The Kemono hook reuses the PlayerModelLib postfix, so it also reads
                    // DidSelect and opens the dialog in traits-only mode.
                    Log(api, "StartPre: Kemono detected type=" + (kemonoDlg != null ? kemonoDlg.FullName : null));
                    var m = kemonoDlg.GetMethod("OnGuiClosed", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    Log(api, $"StartPre: Kemono OnGuiClosed method found={m != null}");

                    if (m != null)
                    {
                        harmony.Patch(m, postfix: new HarmonyMethod(typeof(DynamicClassesModSystem).GetMethod(nameof(OpenTraitsAfterPml_Postfix), BindingFlags.Static | BindingFlags.NonPublic)));
                        Log(api, "StartPre: patched Kemono OnGuiClosed with OpenTraitsAfterPml_Postfix");
                        Log(api, "Kemono detected (" + kemonoDlg.FullName + "); traits will open after its dialog closes.");
                    }
                }
                else
                {
                    // Without either creation mod, the vanilla join handler is patched so this
                    // dialog opens in place of the vanilla one.
                    Log(api, "StartPre: no PML/Kemono detected, patching vanilla Event_PlayerJoin");
                    var m = csType.GetMethod("Event_PlayerJoin", BindingFlags.Instance | BindingFlags.NonPublic);
                    Log(api, $"StartPre: CharacterSystem.Event_PlayerJoin found={m != null}");

                    if (m != null)
                    {
                        // The prefix can return false, so the vanilla handler body is skipped when
                        // the trait dialog takes over.
                        harmony.Patch(m, prefix: new HarmonyMethod(typeof(DynamicClassesModSystem).GetMethod(nameof(ClientBlockOpen_Prefix), BindingFlags.Static | BindingFlags.NonPublic)));
                        Log(api, "StartPre: patched Event_PlayerJoin with ClientBlockOpen_Prefix");
                        Log(api, "Using vanilla CharacterSystem hook (no PML/Kemono).");
                    }
                }

                // Only the parameterless overload is patched; if it is not found the vanilla text
                // is left alone.
                var getTextM = AccessTools.Method(csType, "getClassTraitText", Type.EmptyTypes);
                Log(api, $"StartPre: getClassTraitText found={getTextM != null}");
                if (getTextM != null)
                {
                    harmony.Patch(getTextM, prefix: new HarmonyMethod(typeof(DynamicClassesModSystem).GetMethod(nameof(GetClassTraitText_Prefix), BindingFlags.Static | BindingFlags.NonPublic)));
                    Log(api, "StartPre: patched getClassTraitText with GetClassTraitText_Prefix");
                }

                // The tab patch applies only when an overload taking a single GuiComposer exists.
                var composeM = AccessTools.Method(csType, "composeTraitsTab", new Type[] { typeof(GuiComposer) });
                Log(api, $"StartPre: composeTraitsTab found={composeM != null}");
                if (composeM != null)
                {
                    harmony.Patch(composeM, prefix: new HarmonyMethod(typeof(DynamicClassesModSystem).GetMethod(nameof(ComposeTraitsTab_Prefix), BindingFlags.Static | BindingFlags.NonPublic)));
                    Log(api, "StartPre: patched composeTraitsTab with ComposeTraitsTab_Prefix");
                }

                Log(api, "StartPre exit OK");
            }
            catch (Exception ex)
            {
                Log(api, $"StartPre exception: {ex}");
            }
        }

        /// <summary>
        /// Registers the shared channel on both sides. The server then builds the catalog, answers
        /// catalog requests, pushes the catalog on join, and adds the allowance and re-open
        /// commands. The client installs handlers that cache the catalog and open the dialog on
        /// request.
        /// </summary>
        public override void Start(ICoreAPI api)
        {
            this.api = api;

            try
            {
                Log(api, $"Start enter, side={api.Side}");

                // Message types are registered in the same order on both sides, since the channel
                // relies on matching registrations.
                var ch = api.Network.RegisterChannel(ChannelName)
                      .RegisterMessageType<TraitsSelectPacket>()
                      .RegisterMessageType<TraitsCatalogPacket>()
                      .RegisterMessageType<RequestTraitsCatalogPacket>()
                      .RegisterMessageType<OpenTraitsDialogPacket>();
                Log(api, "Start: network channel registered and message types bound");

                if (api.Side == EnumAppSide.Server)
                {
                    serverCh = (IServerNetworkChannel)ch;

                    // Builds the catalog before any handler is attached, so the first request or
                    // join already sees it.
                    serverTraits = LoadOrCreateTraitsConfig(api);
                    Log(api, $"Start[Server]: loaded serverTraits count={serverTraits?.Count ?? 0}");

                    serverCh.SetMessageHandler<TraitsSelectPacket>(OnServerTraitsSelected);
                    Log(api, "Start[Server]: SetMessageHandler TraitsSelectPacket");

                    // Replies only to the requester with the current catalog, budget, groups and
                    // blocking flags.
                    serverCh.SetMessageHandler<RequestTraitsCatalogPacket>((fromPlayer, req) =>
                    {
                        try
                        {
                            var pkt = new TraitsCatalogPacket
                            {
                                Traits = ToDto(serverTraits),
                                BlockOppositeOnSameAttribute = serverBlockOppositeOnSameAttr,
                                StartingPoints = serverStartingPoints,
                                Groups = serverGroups.ToArray(),
                                BlockSameGroupIncompat = serverBlockSameGroup
                            };

                            // Penalties are set by reflection and only when the packet type
                            // declares these fields.
                            var fPos = typeof(TraitsCatalogPacket).GetField("SameGroupPosPointsPenality", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                            var fNeg = typeof(TraitsCatalogPacket).GetField("SameGroupNegPointsPenality", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                            if (fPos != null) fPos.SetValue(pkt, serverSameGroupPosPenalty);
                            if (fNeg != null) fNeg.SetValue(pkt, serverSameGroupNegPenalty);

                            serverCh.SendPacket(pkt, new[] { fromPlayer });
                            Log(api, $"Start[Server]: sent catalog on request to {fromPlayer?.PlayerName}");
                        }
                        catch (Exception ex)
                        {
                            Log(api, $"Start[Server]: error sending catalog to {fromPlayer?.PlayerName}: {ex}");
                        }
                    });

                    var sapi = api as ICoreServerAPI;
                    // Each joining player receives the catalog unasked, so the dialog has data
                    // even before the client requests it.
                    sapi.Event.PlayerJoin += (IServerPlayer plr) =>
                    {
                        try
                        {
                            Log(api, $"Start[Server]: PlayerJoin {plr?.PlayerName}, pushing catalog");
                            var pkt = new TraitsCatalogPacket
                            {
                                Traits = ToDto(serverTraits),
                                BlockOppositeOnSameAttribute = serverBlockOppositeOnSameAttr,
                                StartingPoints = serverStartingPoints,
                                Groups = serverGroups.ToArray(),
                                BlockSameGroupIncompat = serverBlockSameGroup
                            };

                            var fPos = typeof(TraitsCatalogPacket).GetField("SameGroupPosPointsPenality", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                            var fNeg = typeof(TraitsCatalogPacket).GetField("SameGroupNegPointsPenality", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                            if (fPos != null) fPos.SetValue(pkt, serverSameGroupPosPenalty);
                            if (fNeg != null) fNeg.SetValue(pkt, serverSameGroupNegPenalty);

                            serverCh.SendPacket(pkt, new[] { plr });
                            Log(api, $"Pushed catalog on join to {plr.PlayerName}");
                        }
                        catch (Exception ex)
                        {
                            Log(api, $"Start[Server]: PlayerJoin catalog push error: {ex}");
                        }
                    };

                    // Admin command that grants one /changetraits use to a player by name.
                    sapi.ChatCommands
                        .Create("allowchangetraitsonce")
                        .WithDescription("Allow a player to run /changetraits once")
                        .RequiresPrivilege(Privilege.grantrevoke)
                        .WithArgs(sapi.ChatCommands.Parsers.Word("playername"))
                        .HandleWith(args =>
                        {
                            try
                            {
                                // The name is matched case-insensitively against online players
                                // first and then all known players, so an offline player can be
                                // granted an allowance too.
                                string targetName = (string)args[0];

                                var onlinePlayers = sapi.World.AllOnlinePlayers.OfType<IServerPlayer>();
                                var target = onlinePlayers.FirstOrDefault(p =>
                                                p.PlayerName != null &&
                                                p.PlayerName.Equals(targetName, StringComparison.OrdinalIgnoreCase))
                                            ?? sapi.World.AllPlayers.OfType<IServerPlayer>().FirstOrDefault(p =>
                                                p.PlayerName != null &&
                                                p.PlayerName.Equals(targetName, StringComparison.OrdinalIgnoreCase));

                                if (target == null)
                                    return TextCommandResult.Error("Player '" + targetName + "' not found.", "");

                                if (string.IsNullOrEmpty(target.PlayerUID))
                                    return TextCommandResult.Error("Could not resolve target's UID.", "");

                                // The grant is stored by UID, so it survives a rename; granting
                                // twice before use still allows only one use.
                                serverAllowChangeTraitsOnce.Add(target.PlayerUID);
                                Log(api, "Command allowchangetraitsonce: granted to " + target.PlayerName);
                                return TextCommandResult.Success("Granted one-time /changetraits to " + target.PlayerName + ".");
                            }
                            catch (Exception ex)
                            {
                                Log(api, $"Command allowchangetraitsonce error: {ex}");
                                return TextCommandResult.Error("Internal error.", "");
                            }
                        });
                    // Admin command that grants one /changeskin use, with the same lookup and UID
                    // storage as the traits allowance.
                    sapi.ChatCommands
    .Create("allowchangeskinonce")
    .WithDescription("Allow a player to run /changeskin once")
    .RequiresPrivilege(Privilege.grantrevoke)
    .WithArgs(sapi.ChatCommands.Parsers.Word("playername"))
    .HandleWith(args =>
    {
        try
        {
            string targetName = (string)args[0];
            var onlinePlayers = sapi.World.AllOnlinePlayers.OfType<IServerPlayer>();
            var target = onlinePlayers.FirstOrDefault(p =>
                            p.PlayerName != null &&
                            p.PlayerName.Equals(targetName, StringComparison.OrdinalIgnoreCase))
                        ?? sapi.World.AllPlayers.OfType<IServerPlayer>().FirstOrDefault(p =>
                            p.PlayerName != null &&
                            p.PlayerName.Equals(targetName, StringComparison.OrdinalIgnoreCase));
            if (target == null)
                return TextCommandResult.Error("Player '" + targetName + "' not found.", "");
            if (string.IsNullOrEmpty(target.PlayerUID))
                return TextCommandResult.Error("Could not resolve target's UID.", "");
            serverAllowChangeSkinOnce.Add(target.PlayerUID);
            Log(api, "Command allowchangeskinonce: granted to " + target.PlayerName);
            return TextCommandResult.Success("Granted one-time /changeskin to " + target.PlayerName + ".");
        }
        catch (Exception ex)
        {
            Log(api, $"Command allowchangeskinonce error: {ex}");
            return TextCommandResult.Error("Internal error.", "");
        }
    });
                    
                    // Player command that opens the dialog in appearance-only mode, and only when
                    // an allowance is present.
                    sapi.ChatCommands
    .Create("changeskin")
    .WithDescription("Open the appearance editor (requires admin allowance)")
    .RequiresPlayer()
    .RequiresPrivilege(Privilege.chat)
    .HandleWith(args =>
    {
        try
        {
            var caller = args.Caller.Player as IServerPlayer;
            if (caller == null)
                return TextCommandResult.Error("Only players can use this.", "");

            // Remove both tests and spends the allowance, so a second call fails until an admin
            // grants another.
            if (!serverAllowChangeSkinOnce.Remove(caller.PlayerUID))
            {
                Log(api, "Command changeskin: denied for " + caller.PlayerName);
                return TextCommandResult.Error(
                    "You are not authorized to change appearance right now. Ask an admin to run: /allowchangeskinonce playername",
                    "");
            }

            // Skin-only mode sends back a packet flagged SkinOnly, which the server applies
            // without touching traits, class or gear.
            serverCh.SendPacket(new OpenTraitsDialogPacket
            {
                TraitsOnly = false,
                SkinOnly = true
            }, new[] { caller });
            Log(api, "Command changeskin: opening dialog for " + caller.PlayerName);
            return TextCommandResult.Success("Opening appearance editor...");
        }
        catch (Exception ex)
        {
            Log(api, $"Command changeskin error: {ex}");
            return TextCommandResult.Error("Internal error.", "");
        }
    });

                    // Player command that re-opens the trait selection, spending one allowance.
                    sapi.ChatCommands
                        .Create("changetraits")
                        .WithDescription("Open the Dynamic Traits selection menu again (requires admin allowance)")
                        .RequiresPlayer()
                        .RequiresPrivilege(Privilege.chat)
                        .HandleWith(args =>
                        {
                            try
                            {
                                var caller = args.Caller.Player as IServerPlayer;
                                if (caller == null)
                                    return TextCommandResult.Error("Only players can use this.", "");

                                // Spends the allowance; without one the command fails and nothing
                                // is sent.
                                if (!serverAllowChangeTraitsOnce.Remove(caller.PlayerUID))
                                {
                                    Log(api, "Command changetraits: denied for " + caller.PlayerName);
                                    return TextCommandResult.Error(
                                        "You are not authorized to change traits right now. Ask an admin to run: /allowchangetraitsonce playername",
                                        "");
                                }

                                // Recorded before the dialog opens, so the next submitted
                                // selection is accepted even though the player already has
                                // extraTraits.
                                serverPendingTraitChange.Add(caller.PlayerUID);
                                serverCh.SendPacket(new OpenTraitsDialogPacket { TraitsOnly = true }, new[] { caller });
                                Log(api, "Command changetraits: opening dialog for " + caller.PlayerName);
                                return TextCommandResult.Success("Opening trait menu...");
                            }
                            catch (Exception ex)
                            {
                                Log(api, $"Command changetraits error: {ex}");
                                return TextCommandResult.Error("Internal error.", "");
                            }
                        });

                    Log(api, "Start[Server] exit OK");
                    return;
                }

                // From here on the code runs only on the client, because the server branch
                // returned above.
                clientCh = (IClientNetworkChannel)ch;
                Log(api, "Start[Client]: clientCh set");

                // Replaces the whole client catalog and settings on every packet, then asks any
                // open trait dialog to reload from this cache.
                clientCh.SetMessageHandler<TraitsCatalogPacket>((pkt) =>
                {
                    try
                    {
                        Log(api, "Start[Client]: received TraitsCatalogPacket");

                        // The previous client catalog is discarded, not merged.
                        clientTraits = FromDto(pkt.Traits);
                        clientGroups = pkt.Groups ?? Array.Empty<TraitGroupDto>();

                        // UI title override (client-side only)
                        var plr = ((ICoreClientAPI)api).World?.Player;
                        // For one hard-coded player name, the butcher trait's title is changed in
                        // this client's copy only; the server catalog is unaffected.
                        if (plr != null && string.Equals(plr.PlayerName, "ExamplePlayer", StringComparison.OrdinalIgnoreCase))
                        {
                            TraitInfo ti;
                            if (clientTraits.TryGetValue("butcher", out ti))
                                ti.Title = "Bay Harbour Butcher";
                        }

                        clientBlockOppositeOnSameAttr = pkt.BlockOppositeOnSameAttribute;
                        clientBlockSameGroup = pkt.BlockSameGroupIncompat;
                        // A non-positive budget from the server is shown as 20 on this client.
                        clientStartingPoints = pkt.StartingPoints <= 0 ? 20 : pkt.StartingPoints;

                        var fClPos = typeof(TraitsCatalogPacket).GetField("SameGroupPosPointsPenality", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        var fClNeg = typeof(TraitsCatalogPacket).GetField("SameGroupNegPointsPenality", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        // Penalties default to 0 when the packet type has no such fields.
                        clientSameGroupPosPenalty = fClPos != null ? (int)fClPos.GetValue(pkt) : 0;
                        clientSameGroupNegPenalty = fClNeg != null ? (int)fClNeg.GetValue(pkt) : 0;

                        Log(api, $"Received catalog: {clientTraits.Count} traits, StartPoints={clientStartingPoints}, BlockOpp={clientBlockOppositeOnSameAttr}, BlockSameGroup={clientBlockSameGroup}, PosPen={clientSameGroupPosPenalty}, NegPen={clientSameGroupNegPenalty}");

                        var cap = ((ICoreClientAPI)api);
                        // Open dialogs are reloaded so a catalog arriving after the dialog opened
                        // still shows up.
                        foreach (var dlg in cap.Gui.LoadedGuis.OfType<GuiDialogDynamicTraitsCreate>())
                        {
                            dlg.ReloadTraitsFromCache();
                        }
                        Log(api, "Start[Client]: notified open trait dialogs to reload cache");
                    }
                    catch (Exception ex)
                    {
                        Log(api, $"Start[Client]: TraitsCatalogPacket handler exception: {ex}");
                    }
                });

                // Opens the dialog on the main thread in the mode the server asked for. A null
                // packet defaults to traits-only and not skin-only.
                clientCh.SetMessageHandler<OpenTraitsDialogPacket>((pkt) =>
                {
                    try
                    {
                        var g = api;
                        Log(g, $"Start[Client]: received OpenTraitsDialogPacket traitsOnly={pkt?.TraitsOnly ?? true}");

                        var cap = (ICoreClientAPI)api;
                        cap.Event.EnqueueMainThreadTask(() =>
                        {
                            try
                            {
                                // Any trait dialogs already open are closed first, so only one
                                // instance is shown; ToList keeps the loop valid while closing
                                // changes the loaded set.
                                foreach (var d in cap.Gui.LoadedGuis.OfType<GuiDialogDynamicTraitsCreate>().ToList())
                                {
                                    d.TryClose();
                                }

                                var dlg = new GuiDialogDynamicTraitsCreate(
                                    cap,
                                    null,
                                    traitsOnly: pkt?.TraitsOnly ?? true,
                                    skinOnly: pkt?.SkinOnly ?? false
                                );
                                dlg.PrepAndOpen();
                                Log(api, "Start[Client]: opened GuiDialogDynamicTraitsCreate from packet");
                            }
                            catch (Exception ex)
                            {
                                Log(api, $"Start[Client]: error opening dialog from packet: {ex}");
                            }
                        }, "OpenDynamicTraitsDialog");
                    }
                    catch (Exception ex)
                    {
                        Log(api, $"Start[Client]: OpenTraitsDialogPacket handler exception: {ex}");
                    }
                });

                Log(api, "Start[Client] exit OK");
            }
            catch (Exception ex)
            {
                Log(api, $"Start exception: {ex}");
            }
        }

        /// <summary>
        /// Removes only the patches registered under this mod's Harmony id.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                Log(api, "Dispose enter");
                harmony?.UnpatchAll("dynamicclasses.traits");
                Log(api, "Dispose: UnpatchAll dynamicclasses.traits done");
            }
            catch (Exception ex)
            {
                Log(api, $"Dispose exception: {ex}");
            }
        }

        /// <summary>
        /// Server handler for a submitted selection. It applies valid skin parts, then, for full
        /// selections, validates trait codes in submission order, stores the accepted codes,
        /// replaces earlier trait stat modifiers, refreshes health, applies the class, and gives
        /// starting gear once per player.
        /// </summary>
        private void OnServerTraitsSelected(IServerPlayer fromPlayer, TraitsSelectPacket p)
        {
            Log(api, $"OnServerTraitsSelected enter: player={fromPlayer?.PlayerName} uid={fromPlayer?.PlayerUID} traitsIn={p?.Traits?.Length ?? 0} skinParts={p?.Skin?.Count ?? 0}");

            var entity = fromPlayer.Entity;
            if (entity == null)
            {
                Log(api, "OnServerTraitsSelected: entity null, abort");
                return;
            }

            // Skin parts are applied on the main thread, and only parts whose code and variant
            // exist on the entity.
            if (p.Skin != null && p.Skin.Count > 0)
            {
                var sk = entity.GetBehavior<EntityBehaviorExtraSkinnable>();
                Log(api, $"OnServerTraitsSelected: incoming skin parts={p.Skin.Count} skinnablePresent={sk != null}");

                if (sk != null)
                {
                    api.Event.EnqueueMainThreadTask(() =>
                    {
                        int applied = 0;
                        foreach (var kv in p.Skin)
                        {
                            // Unknown parts or variants are skipped individually, so one bad entry
                            // does not block the rest.
                            if (sk.AvailableSkinPartsByCode.TryGetValue(kv.Key, out var part) && part.Variants.Any(v => v.Code == kv.Value))
                            {
                                sk.selectSkinPart(kv.Key, kv.Value, true, true);
                                applied++;
                                Log(api, $"OnServerTraitsSelected: applied skin {kv.Key}:{kv.Value}");
                            }
                            else
                            {
                                Log(api, $"OnServerTraitsSelected: skipped skin {kv.Key}:{kv.Value} not found");
                            }
                        }
                        entity.WatchedAttributes.MarkPathDirty("skinConfig");
                        Log(api, $"OnServerTraitsSelected: skinConfig marked dirty, applied={applied}");
                    }, "dyntraits-applyskin");
                }
            }

            // A skin-only packet ends here after broadcasting player data, so traits, class and
            // gear stay as they are.
            if (p.SkinOnly)
            {
                fromPlayer.BroadcastPlayerData();
                Log(api, "OnServerTraitsSelected: SkinOnly packet — skipped traits/class/gear, exit");
                return;
            }

            // A player who already has extraTraits is refused unless /changetraits queued a
            // re-selection. Remove is only evaluated when the attribute exists, so an allowance is
            // not spent on a first selection.
            if (entity.WatchedAttributes.HasAttribute("extraTraits") && !serverPendingTraitChange.Remove(fromPlayer.PlayerUID))
            {
                Log(api, "OnServerTraitsSelected: traits already chosen and no allowance for " + fromPlayer.PlayerName + ", abort");
                return;
            }

            // Validation uses the live server catalog.
            var traitsMap = ReadTraitsServer(api);
            Log(api, $"OnServerTraitsSelected: serverTraits count={traitsMap?.Count ?? 0}");

            var chosen = new List<string>();
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var groupCounts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            // Cost of adding a trait once the same-group penalty is applied. The count comes from
            // the trait's first group and the penalty depends on the sign of Points, so both kinds
            // of trait become less worthwhile as their group fills. Unknown codes count as 0.
            int EffectivePointsForAdd(string traitCode)
            {
                TraitInfo traitInfo;
                if (!traitsMap.TryGetValue(traitCode, out traitInfo) || traitInfo == null) return 0;

                string firstGroup = null;
                List<string> traitGroups;
                if (serverCodeGroups.TryGetValue(traitCode, out traitGroups) && traitGroups != null && traitGroups.Count > 0)
                    firstGroup = traitGroups[0];

                int sameGroupCount = 0;
                if (!string.IsNullOrWhiteSpace(firstGroup))
                    groupCounts.TryGetValue(firstGroup, out sameGroupCount);

                // Cost traits get dearer: jumper (-8) with a positive penalty of 2 and one Agility
                // trait already chosen gives -8 - 2 = -10. Refund traits shrink: slow (+12) with a
                // negative penalty of 3 and one chosen gives 9.
                if (traitInfo.Points < 0) return traitInfo.Points - serverSameGroupPosPenalty * sameGroupCount;
                if (traitInfo.Points > 0) return traitInfo.Points - serverSameGroupNegPenalty * sameGroupCount;
                // Traits with 0 Points fall back to TypeOrd to decide which penalty applies.
                if (traitInfo.TypeOrd > 0) return traitInfo.Points - serverSameGroupPosPenalty * sameGroupCount;
                return traitInfo.Points - serverSameGroupNegPenalty * sameGroupCount;
            }

            // True when any group of the trait is full: MaxChoices above 0 caps the count,
            // otherwise BlockSameGroupIncompat allows one. For example with MaxChoices 2 and two
            // already taken the trait is skipped.
            bool GroupLimitReachedForAdd(string traitCode)
            {
                List<string> traitGroups;
                if (!serverCodeGroups.TryGetValue(traitCode, out traitGroups) || traitGroups == null || traitGroups.Count == 0) return false;

                foreach (var groupTitle in traitGroups)
                {
                    int maxChoices = GetGroupMaxChoices(groupTitle);
                    int taken;
                    groupCounts.TryGetValue(groupTitle, out taken);

                    // A group with a positive limit ignores BlockSameGroupIncompat entirely.
                    if (maxChoices > 0)
                    {
                        if (taken >= maxChoices) return true;
                        continue;
                    }

                    if (serverBlockSameGroup && taken >= 1) return true;
                }
                return false;
            }

            // Each selection starts from the server budget, not from the player's earlier total.
            int points = serverStartingPoints;

            Log(api, $"OnServerTraitsSelected: startingPoints={points} blockSameGroup={serverBlockSameGroup} posPenalty={serverSameGroupPosPenalty} negPenalty={serverSameGroupNegPenalty}");

            // Codes are checked in packet order, so when two codes clash the earlier one is kept
            // and the later one is skipped.
            foreach (var code in (p.Traits ?? Array.Empty<string>()))
            {
                if (string.IsNullOrWhiteSpace(code)) continue;

                TraitInfo info;
                if (!traitsMap.TryGetValue(code, out info))
                {
                    Log(api, "OnServerTraitsSelected: skip unknown trait " + code);
                    continue;
                }
                // Duplicates are caught case-insensitively through the catalog's canonical code.
                if (seen.Contains(info.Code))
                {
                    Log(api, "OnServerTraitsSelected: skip duplicate " + info.Code);
                    continue;
                }

                // Checked before conflicts and cost, so a trait skipped here consumes no points.
                if (GroupLimitReachedForAdd(info.Code))
                {
                    Log(api, "OnServerTraitsSelected: skip " + info.Code + " group limit reached");
                    continue;
                }

                bool conflict = false;
                // Checked only against traits already accepted, so a rejected trait cannot block
                // later ones.
                foreach (var ch in chosen)
                {
                    var other = traitsMap[ch];
                    if (TraitsConflict(info, other)) { conflict = true; break; }
                }
                if (conflict)
                {
                    Log(api, "OnServerTraitsSelected: skip " + info.Code + " conflict");
                    continue;
                }

                int eff = EffectivePointsForAdd(info.Code);
                // The running total may fall to 0 but never below. For example with 20 points,
                // strong (-40) is skipped, while fast (-20) is accepted and leaves 0.
                if (points + eff < 0)
                {
                    Log(api, $"OnServerTraitsSelected: skip {info.Code} insufficient points eff={eff} remaining={points}");
                    continue;
                }

                int oldPts = points;
                chosen.Add(info.Code);
                seen.Add(info.Code);
                points += eff;

                Log(api, $"OnServerTraitsSelected: add {info.Code} eff={eff} points {oldPts}->{points}");

                // Only the first group's count rises, matching the group EffectivePointsForAdd
                // reads; the trait's other groups are not counted for it.
                List<string> grps;
                if (serverCodeGroups.TryGetValue(info.Code, out grps) && grps != null && grps.Count > 0)
                {
                    var gname = grps[0];
                    int cur;
                    if (!groupCounts.TryGetValue(gname, out cur)) cur = 0;
                    groupCounts[gname] = cur + 1;
                    Log(api, $"OnServerTraitsSelected: group {gname} count={groupCounts[gname]}");
                }
            }

            Log(api, $"OnServerTraitsSelected: finalized {chosen.Count} traits [{string.Join(",", chosen)}]");

            // Sets the player's createCharacter mod data flag to true after every accepted full
            // selection.
            fromPlayer.SetModData("createCharacter", true);
            Log(api, "OnServerTraitsSelected: setModData createCharacter=true for " + fromPlayer.PlayerName);

            // The accepted codes, in acceptance order, become the entity's extraTraits, which the
            // client patches read to show the traits.
            entity.WatchedAttributes.SetStringArray("extraTraits", chosen.ToArray());
            entity.WatchedAttributes.MarkPathDirty("extraTraits");
            Log(api, "OnServerTraitsSelected: extraTraits set and marked dirty");

            // Removes every modifier this system adds (source "trait", "trait_mirror" or
            // "trait:<code>") from every stat, so a re-selection replaces the old effects instead
            // of stacking on them.
            int cleared = 0;
            foreach (var statType in entity.Stats)
            {
                var keysToRemove = new List<string>();
                foreach (var kvp in statType.Value.ValuesByKey)
                {
                    string k = kvp.Key ?? "";
                    if (k.Equals("trait", StringComparison.OrdinalIgnoreCase) ||
                        k.Equals("trait_mirror", StringComparison.OrdinalIgnoreCase) ||
                        k.StartsWith("trait:", StringComparison.OrdinalIgnoreCase))
                    {
                        keysToRemove.Add(k);
                    }
                }
                // Keys are collected first and removed afterwards, because ValuesByKey cannot
                // change while it is being enumerated.
                foreach (var k in keysToRemove)
                {
                    statType.Value.Remove(k);
                    cleared++;
                }
            }
            Log(api, $"OnServerTraitsSelected: cleared previous trait stats removed={cleared}");

            float totalExtraHp = 0f;
            int statsApplied = 0;

            foreach (var ch in chosen)
            {
                TraitInfo ti;
                if (!traitsMap.TryGetValue(ch, out ti) || ti == null) continue;

                foreach (var kv in ti.Attrs)
                {
                    string key = NormalizeStatKey(kv.Key);
                    float val = (float)kv.Value;

                    // One modifier source per trait, so two traits touching the same stat add
                    // separate modifiers.
                    string src = "trait:" + ti.Code;
                    entity.Stats.Set(key, src, val, true);
                    statsApplied++;

                    // Extra health is summed across traits for the mirror below; for example
                    // healthy (+6) with fractured (-3.5) gives 2.5.
                    if (key.Equals("maxhealthExtraPoints", StringComparison.OrdinalIgnoreCase))
                        totalExtraHp += val;

                    Log(api, $"OnServerTraitsSelected: stat set {key}={val} source=trait");
                }
            }

            Log(api, $"OnServerTraitsSelected: stats applied count={statsApplied} totalExtraHp={totalExtraHp}");

            // The summed extra health is also set on the maxhealth stat under its own source; when
            // it sums to 0 nothing is written there.
            if (totalExtraHp != 0f)
            {
                entity.Stats.Set("maxhealth", "trait_mirror", totalExtraHp, true);
                Log(api, $"OnServerTraitsSelected: maxhealth mirror set {totalExtraHp}");
            }

            // Health is refreshed now and again on the main thread, so the value is applied again
            // after the current work finishes.
            ForceRefreshHealth(entity);
            Log(api, "OnServerTraitsSelected: forced health refresh immediate");

            api.Event.EnqueueMainThreadTask(() =>
            {
                ForceRefreshHealth(entity);
                Log(api, "OnServerTraitsSelected: forced health refresh scheduled");
            }, "dyntraits-healthrefresh");

            // Player data, including inventory, is broadcast before the class and gear steps below
            // run.
            fromPlayer.BroadcastPlayerData(sendInventory: true);
            Log(api, "OnServerTraitsSelected exit: player data broadcasted");

            // Apply character class server-side so the profile shows it.
            string classCode = p.ClassCode ?? "";
            if (!string.IsNullOrWhiteSpace(classCode))
                ApplyServerCharacterClass(api, entity, classCode);

            // Give a class-based or randomized set of wearable items only on the first character creation.
            if (!fromPlayer.GetModData<bool>("hadGearGiven", false))
            {
                // An explicit gear code wins over the class code; "__random__" or a blank value
                // selects random gear.
                string gearCode = !string.IsNullOrWhiteSpace(p.GearCode) ? p.GearCode : classCode;
                if (string.Equals(gearCode, "__random__", StringComparison.OrdinalIgnoreCase) || string.IsNullOrWhiteSpace(gearCode))
                    GiveRandomizedStartingGear(fromPlayer, api);
                else
                    GiveClassStartingGear(fromPlayer, api, gearCode);
                // Set regardless of how many items were actually given, so gear is not handed out
                // again on later selections.
                fromPlayer.SetModData("hadGearGiven", true);
                Log(api, "OnServerTraitsSelected: hadGearGiven set true for " + fromPlayer.PlayerName);
            }
            else
            {
                Log(api, "OnServerTraitsSelected: skipping gear (already given) for " + fromPlayer.PlayerName);
            }
        }

        /// <summary>
        /// Returns the live server catalog instead of a copy, or an empty map when none is loaded.
        /// </summary>
        internal static Dictionary<string, TraitInfo> ReadTraitsServer(ICoreAPI api)
        {
            var d = serverTraits ?? new Dictionary<string, TraitInfo>();
            try { Log(api, $"ReadTraitsServer: count={d.Count}"); } catch { }
            return d;
        }

        /// <summary>
        /// Returns the live client catalog, which starts empty until a catalog packet arrives.
        /// </summary>
        internal static Dictionary<string, TraitInfo> ReadTraitsClient(ICoreClientAPI capi)
        {
            var d = clientTraits ?? new Dictionary<string, TraitInfo>();
            try { Log(capi, $"ReadTraitsClient: count={d.Count}"); } catch { }
            return d;
        }

        /// <summary>
        /// Asks the server for a catalog; the reply reaches the TraitsCatalogPacket handler set in
        /// Start.
        /// </summary>
        internal static void RequestTraitsCatalog(ICoreClientAPI capi)
        {
            try
            {
                Log(capi, "RequestTraitsCatalog: sending RequestTraitsCatalogPacket");
                capi.Network.GetChannel(ChannelName).SendPacket(new RequestTraitsCatalogPacket());
            }
            catch (Exception ex)
            {
                Log(capi, $"RequestTraitsCatalog: exception {ex}");
            }
        }

        /// <summary>
        /// Sends the player's currently applied skin parts with SkinOnly set, so the server changes
        /// appearance only.
        /// </summary>
        internal static void ClientSendSkinOnly(ICoreClientAPI capi)
        {
            var skin = new Dictionary<string, string>();
            var sk = capi.World?.Player?.Entity?.GetBehavior<EntityBehaviorExtraSkinnable>();
            if (sk != null)
            {
                foreach (var item in sk.AppliedSkinParts)
                {
                    if (!string.IsNullOrEmpty(item.PartCode) && !string.IsNullOrEmpty(item.Code))
                        skin[item.PartCode] = item.Code;
                }
            }
            var pkt = new TraitsSelectPacket
            {
                Traits = Array.Empty<string>(),
                Skin = skin,
                ClassCode = "",
                SkinOnly = true
            };
            try
            {
                capi.Network.GetChannel(ChannelName).SendPacket(pkt);
                Log(capi, $"ClientSendSkinOnly: sent skin-only packet parts={skin.Count}");
            }
            catch (Exception ex)
            {
                Log(capi, $"ClientSendSkinOnly: send exception {ex}");
            }
        }

        /// <summary>
        /// Sends the final trait, class and gear choice together with the current skin parts,
        /// remembers the trait and skin choices in client settings, then signals that the player is
        /// ready.
        /// </summary>
        internal static void ClientSendSelection(ICoreClientAPI capi, HashSet<string> traits, string classCode = "", string gearCode = "")
        {
            try { Log(capi, $"ClientSendSelection enter: traits={traits?.Count ?? 0}"); } catch { }

            var skin = new Dictionary<string, string>();
            var sk = capi.World?.Player?.Entity?.GetBehavior<EntityBehaviorExtraSkinnable>();
            if (sk != null)
            {
                foreach (var item in sk.AppliedSkinParts)
                {
                    if (!string.IsNullOrEmpty(item.PartCode) && !string.IsNullOrEmpty(item.Code))
                        skin[item.PartCode] = item.Code;
                }
            }

            // Codes are sent in the set's enumeration order, which is the order the server uses to
            // resolve conflicts and budget.
            var arr = (traits != null) ? traits.ToArray() : Array.Empty<string>();

            var pkt = new TraitsSelectPacket
            {
                Traits = arr,
                Skin = skin,
                ClassCode = classCode ?? "",
                GearCode = gearCode ?? ""
            };

            try
            {
                // Stored as "part:variant" pairs joined by commas, for example
                // "hair:long,eyes:blue".
                var existing = new List<string>(skin.Count);

                foreach (var kv in skin)
                    existing.Add(kv.Key + ":" + kv.Value);

                capi.Settings.String["lastSkinSelection"] = string.Join(",", existing);
                Log(capi, $"ClientSendSelection: stored lastSkinSelection parts={skin.Count}");
            }
            catch (Exception ex)
            {
                capi.Logger.Warning("[DynamicTraits] Could not store lastSkinSelection: " + ex);
            }

            // Stored as trimmed, comma-joined codes; the traits tab and class text fall back to
            // this when the entity has no extraTraits yet.
            try
            {
                var exT = new List<string>(arr.Length);

                foreach (var t in arr)
                {
                    if (!string.IsNullOrWhiteSpace(t))
                        exT.Add(t.Trim());
                }

                capi.Settings.String["lastTraitSelection"] = string.Join(",", exT);
                Log(capi, $"ClientSendSelection: stored lastTraitSelection count={exT.Count}");
            }
            catch (Exception ex)
            {
                Log(capi, $"ClientSendSelection: could not store lastTraitSelection: {ex}");
            }

            try
            {
                // The selection is sent before the ready signal; if sending throws, the ready
                // signal and finish event are not sent.
                capi.Network.GetChannel(ChannelName).SendPacket(pkt);
                Log(capi, $"ClientSendSelection: packet sent traits={pkt.Traits.Length} skin={pkt.Skin.Count}");

                capi.Network.SendPlayerNowReady();
                capi.Event.PushEvent("finishcharacterselection");
                Log(capi, "ClientSendSelection: sent PlayerNowReady and finishcharacterselection");
            }
            catch (Exception ex)
            {
                Log(capi, $"ClientSendSelection: send exception {ex}");
            }
        }

        /// <summary>
        /// Opens the full trait dialog, including appearance, for the given source. The game is
        /// paused and the begin-selection event is pushed on the main thread, and the game resumes
        /// when the dialog closes.
        /// </summary>
        private static void OpenTraitsFrom(ICoreClientAPI capi, object source)
        {
            try
            {
                Log(capi, "OpenTraitsFrom: enter");

                if (capi == null) { Log(capiStatic, "OpenTraitsFrom: capi is null, abort"); return; }
                // A null source falls back to the local player object.
                if (source == null) source = capi.World?.Player;

                Log(capi, "OpenTraitsFrom: source=" + (source == null ? "null" : source.GetType().FullName));

                var dlg = new GuiDialogDynamicTraitsCreate(capi, source, traitsOnly: false, skinOnly: false);
                // The unpause is attached before opening, so it runs however the dialog gets
                // closed.
                dlg.OnClosed += () =>
                {
                    Log(capi, "OpenTraitsFrom: dialog closed, unpausing");
                    capi.PauseGame(false);
                };

                capi.Event.EnqueueMainThreadTask(() =>
                {
                    Log(capi, "OpenTraitsFrom: enqueue open, pausing and pushing begincharacterselection");
                    capi.PauseGame(true);
                    capi.Event.PushEvent("begincharacterselection");

                    var ok = dlg.TryOpen();
                    Log(capi, $"OpenTraitsFrom: TryOpen returned {ok}");
                }, "open-dyntraits");
            }
            catch (Exception ex)
            {
                Log(capiStatic, $"OpenTraitsFrom: exception {ex}");
            }
        }

        /// <summary>
        /// Finds a client API on a patched dialog through its "capi" field, its "api" field or its
        /// CoreClientAPI property, in that order, falling back to capiStatic.
        /// </summary>
        private static ICoreClientAPI GetCapi(object __instance)
        {
            try
            {
                Log(capiStatic, "GetCapi: resolving for " + (__instance == null ? "null" : __instance.GetType().FullName));

                // Traverse reads non-public fields by name; a missing field or a wrong type falls
                // through to the next attempt.
                var t = Traverse.Create(__instance);

                try
                {
                    var fromCapiField = t.Field("capi").GetValue<ICoreClientAPI>();
                    if (fromCapiField != null)
                    {
                        Log(fromCapiField, "GetCapi: found via field 'capi'");
                        return fromCapiField;
                    }
                }
                catch { }

                try
                {
                    var fromApiField = t.Field("api").GetValue<ICoreClientAPI>();
                    if (fromApiField != null)
                    {
                        Log(fromApiField, "GetCapi: found via field 'api'");
                        return fromApiField;
                    }
                }
                catch { }

                // The property is read only when neither field produced an API.
                var p = __instance.GetType().GetProperty("CoreClientAPI",
                    BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                if (p != null)
                {
                    var fromProperty = p.GetValue(__instance) as ICoreClientAPI;
                    if (fromProperty != null)
                    {
                        Log(fromProperty, "GetCapi: found via property 'CoreClientAPI'");
                        return fromProperty;
                    }
                }
            }
            catch (Exception ex)
            {
                Log(capiStatic, $"GetCapi: exception {ex}");
            }

            Log(capiStatic, "GetCapi: falling back to capiStatic");
            return capiStatic;
        }

        /// <summary>
        /// Postfix on an external creation dialog's close. When that dialog reports a completed
        /// selection, or has no DidSelect property, it opens the trait dialog in traits-only mode,
        /// since appearance was handled there.
        /// </summary>
        private static void OpenTraitsAfterPml_Postfix(object __instance)
        {
            try
            {
                Log(capiStatic, "OpenTraitsAfterPml_Postfix: enter for " + (__instance == null ? "null" : __instance.GetType().FullName));

                var t = __instance?.GetType();
                if (t == null)
                {
                    Log(capiStatic, "OpenTraitsAfterPml_Postfix: type null, abort");
                    return;
                }

                // Defaults to true, so dialogs without a readable bool DidSelect still lead on to
                // trait selection.
                bool didSelect = true;
                try
                {
                    var didSelectProp = t.GetProperty("DidSelect", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (didSelectProp != null && didSelectProp.PropertyType == typeof(bool))
                        didSelect = (bool)didSelectProp.GetValue(__instance);
                    Log(capiStatic, $"OpenTraitsAfterPml_Postfix: DidSelect={didSelect}");
                }
                catch (Exception ex)
                {
                    Log(capiStatic, $"OpenTraitsAfterPml_Postfix: DidSelect read error {ex}");
                }

                if (!didSelect)
                {
                    Log(capiStatic, "OpenTraitsAfterPml_Postfix: DidSelect false, abort");
                    return;
                }

                ICoreClientAPI capi = null;
                try
                {
                    // The API is looked up in the same order as GetCapi, with capiStatic used
                    // below when none is found.
                    var capiField = t.GetField("capi", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                    if (capiField != null) capi = capiField.GetValue(__instance) as ICoreClientAPI;

                    if (capi == null)
                    {
                        var apiField = t.GetField("api", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        if (apiField != null) capi = apiField.GetValue(__instance) as ICoreClientAPI;
                    }

                    if (capi == null)
                    {
                        var capiProp = t.GetProperty("CoreClientAPI", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        if (capiProp != null) capi = capiProp.GetValue(__instance) as ICoreClientAPI;
                    }

                    Log(capi ?? capiStatic, $"OpenTraitsAfterPml_Postfix: capi resolved={capi != null}");
                }
                catch (Exception ex)
                {
                    Log(capiStatic, $"OpenTraitsAfterPml_Postfix: capi resolve error {ex}");
                }

                if (capi == null) capi = capiStatic;
                if (capi == null)
                {
                    Log(capiStatic, "OpenTraitsAfterPml_Postfix: no capi, abort");
                    return;
                }

                // Traits-only, so the appearance chosen in the external dialog is left untouched.
                var dlg = new GuiDialogDynamicTraitsCreate(capi, __instance, traitsOnly: true, skinOnly: false);
                dlg.OnClosed += () =>
                {
                    Log(capi, "OpenTraitsAfterPml_Postfix: dialog closed, unpausing");
                    capi.PauseGame(false);
                };

                // Pausing, pushing the event and opening all happen together in one main-thread
                // task.
                capi.Event.EnqueueMainThreadTask(() =>
                {
                    Log(capi, "OpenTraitsAfterPml_Postfix: enqueue open, pausing and pushing begincharacterselection");
                    capi.PauseGame(true);
                    capi.Event.PushEvent("begincharacterselection");
                    var ok = dlg.TryOpen();
                    Log(capi, $"OpenTraitsAfterPml_Postfix: TryOpen returned {ok}");
                }, "open-dyntraits");
            }
            catch (Exception ex)
            {
                Log(capiStatic, $"OpenTraitsAfterPml_Postfix: exception {ex}");
            }
        }

        /// <summary>
        /// Prefix on the vanilla join handler. For the local player who has not yet selected, it
        /// opens the trait dialog and returns false so the vanilla dialog is skipped; in every
        /// other case, including errors, it returns true and vanilla runs.
        /// </summary>
        private static bool ClientBlockOpen_Prefix(object __instance, IClientPlayer byPlayer)
        {
            try
            {
                Log(capiStatic, "ClientBlockOpen_Prefix: enter");

                if (capiStatic == null) { Log(capiStatic, "ClientBlockOpen_Prefix: capiStatic null, allow vanilla"); return true; }
                // Joins of other players reach this handler too; only the local player's own join
                // is intercepted.
                if (byPlayer.PlayerUID != capiStatic.World.Player.PlayerUID) { Log(capiStatic, "ClientBlockOpen_Prefix: not our player, allow vanilla"); return true; }

                bool alreadyDidSelect = false;
                try
                {
                    // Reads the vanilla private didSelect flag; if it is missing or unreadable the
                    // player counts as not having selected.
                    var f = __instance.GetType().GetField("didSelect", BindingFlags.Instance | BindingFlags.NonPublic);
                    if (f != null && f.GetValue(__instance) is bool x) alreadyDidSelect = x;
                    Log(capiStatic, $"ClientBlockOpen_Prefix: didSelect={alreadyDidSelect}");
                }
                catch (Exception ex)
                {
                    Log(capiStatic, $"ClientBlockOpen_Prefix: didSelect read error {ex}");
                }
                if (alreadyDidSelect) { Log(capiStatic, "ClientBlockOpen_Prefix: already selected, allow vanilla"); return true; }

                // Full mode, since no other dialog handled appearance on this path.
                var dlg = new GuiDialogDynamicTraitsCreate(capiStatic, __instance, traitsOnly: false, skinOnly: false);

                dlg.OnClosed += () =>
                {
                    Log(capiStatic, "ClientBlockOpen_Prefix: dialog closed, unpausing");
                    capiStatic.PauseGame(false);
                };

                // Only the pause is deferred to the main thread; the event is pushed and the
                // dialog opened right away.
                capiStatic.Event.EnqueueMainThreadTask(() =>
                {
                    Log(capiStatic, "ClientBlockOpen_Prefix: pausing game");
                    capiStatic.PauseGame(true);
                }, "pausegame");

                capiStatic.Event.PushEvent("begincharacterselection");

                var ok = dlg.TryOpen();
                Log(capiStatic, $"ClientBlockOpen_Prefix: opened={ok}, suppressing vanilla");
                // False skips the original handler, so vanilla's own character dialog does not
                // open as well.
                return false;
            }
            catch (Exception ex)
            {
                Log(capiStatic, $"ClientBlockOpen_Prefix: exception {ex}, allow vanilla");
                return true;
            }
        }

        /// <summary>
        /// Replaces the vanilla class trait text with one line per selected trait, preferring the
        /// entity's extraTraits and falling back to the cached lastTraitSelection. It always
        /// returns false, so the vanilla text is never built.
        /// </summary>
        [HarmonyPrefix, HarmonyPriority(Priority.First), HarmonyBefore("PlayerModelLib")]
        private static bool GetClassTraitText_Prefix(object __instance, ref string __result)
        {
            Log(capiStatic, "GetClassTraitText_Prefix: enter");

            try
            {
                if (capiStatic == null || capiStatic.World?.Player?.Entity == null)
                {
                    __result = "";
                    Log(capiStatic, "GetClassTraitText_Prefix: capi/entity missing, returning empty");
                    return false;
                }

                // The entity's synced attribute is the main source, because it reflects what the
                // server accepted.
                var extras = capiStatic.World.Player.Entity.WatchedAttributes
                    ?.GetStringArray("extraTraits", null) ?? Array.Empty<string>();

                Log(capiStatic, $"GetClassTraitText_Prefix: extraTraits count={extras.Length}");

                // The cache covers the time before the server's extraTraits have reached this
                // client.
                if (extras.Length == 0)
                {
                    string last = null;
                    try { last = capiStatic.Settings.String["lastTraitSelection"]; } catch { }
                    if (!string.IsNullOrWhiteSpace(last))
                    {
                        var split = last.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        var cachedList = new List<string>(split.Length);
                        foreach (var sp in split)
                        {
                            var s = sp?.Trim();
                            if (!string.IsNullOrWhiteSpace(s)) cachedList.Add(s);
                        }
                        extras = cachedList.ToArray();
                        Log(capiStatic, $"GetClassTraitText_Prefix: using cached lastTraitSelection count={extras.Length}");
                    }
                }

                // No traits gives an empty text rather than the vanilla class text.
                if (extras.Length == 0)
                {
                    __result = "";
                    Log(capiStatic, "GetClassTraitText_Prefix: no traits, returning empty");
                    return false;
                }

                var map = ReadTraitsClient(capiStatic);
                var sb = new StringBuilder();

                // Each line reads "Title: Description", or just the title when there is no
                // description, or the raw code when the client catalog lacks it.
                foreach (var code in extras)
                {
                    TraitInfo ti;
                    if (map.TryGetValue(code, out ti) && ti != null)
                    {
                        var title = string.IsNullOrWhiteSpace(ti.Title) ? code : ti.Title;
                        if (!string.IsNullOrWhiteSpace(ti.Description))
                        {
                            sb.AppendLine($"{title}: {ti.Description}");
                        }
                        else
                        {
                            sb.AppendLine(title);
                        }
                    }
                    else
                    {
                        sb.AppendLine(code);
                    }
                }

                __result = sb.ToString();
                Log(capiStatic, $"GetClassTraitText_Prefix: built text lines={extras.Length}");
                return false;
            }
            catch (Exception ex)
            {
                Log(capiStatic, $"GetClassTraitText_Prefix: exception {ex}");
                __result = "";
                return false;
            }
        }
        
        /// <summary>
        /// Replaces the vanilla traits tab with positive and negative icon grids built from the
        /// same trait sources as the class text. When no selected traits are found, it lets the
        /// vanilla tab render.
        /// </summary>
        [HarmonyPrefix]
        private static bool ComposeTraitsTab_Prefix(object __instance, GuiComposer compo)
        {
            Log(capiStatic, "ComposeTraitsTab_Prefix: enter");

            // With no player entity yet, vanilla composes the tab.
            if (capiStatic == null || capiStatic.World?.Player?.Entity == null)
                return true;

            var entityExtra = capiStatic.World.Player.Entity.WatchedAttributes;
            var extraTraits = entityExtra?.GetStringArray("extraTraits", null) ?? Array.Empty<string>();
            var extras = extraTraits;

            Log(capiStatic, $"ComposeTraitsTab_Prefix: extraTraits count={extras.Length}");

            // The cached lastTraitSelection is used when the entity has no extraTraits yet.
            if (extras.Length == 0)
            {
                string last = null;
                try { last = capiStatic.Settings.String["lastTraitSelection"]; } catch { }
                if (!string.IsNullOrWhiteSpace(last))
                {
                    var split = last.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    var cached = new List<string>(split.Length);

                    foreach (var part in split)
                    {
                        var s = part?.Trim();
                        if (!string.IsNullOrWhiteSpace(s)) cached.Add(s);
                    }

                    extras = cached.ToArray();
                    Log(capiStatic, $"ComposeTraitsTab_Prefix: using cached lastTraitSelection count={extras.Length}");
                }
            }

            // With no trait codes from either source, vanilla composes the tab.
            if (extras.Length == 0)
            {
                Log(capiStatic, "ComposeTraitsTab_Prefix: no extraTraits found, falling back to vanilla");
                return true;
            }

            var map = ReadTraitsClient(capiStatic);
            Log(capiStatic, $"ComposeTraitsTab_Prefix: client trait catalog size={map.Count}");

            var posList = new List<TraitBadge>();
            var negList = new List<TraitBadge>();

            // Codes missing from the client catalog get no badge.
            foreach (var code in extras)
            {
                TraitInfo info;
                if (!map.TryGetValue(code, out info) || info == null) continue;

                var tex = GuiDialogDynamicTraitsCreate.GetTraitIcon(capiStatic, code);

                var badge = new TraitBadge
                {
                    Code = code,
                    Title = string.IsNullOrWhiteSpace(info.Title) ? code : info.Title,
                    Description = info.Description ?? "",
                    Icon = tex
                };

                // Positive means TypeOrd above 0 or a point cost, so a trait with TypeOrd 0 and
                // negative Points still counts as positive.
                bool isPositive = info.TypeOrd > 0 || info.Points < 0;

                if (isPositive)
                    posList.Add(badge);
                else
                    negList.Add(badge);
            }

            Log(capiStatic, $"ComposeTraitsTab_Prefix: positives={posList.Count}, negatives={negList.Count}");

            // Layout constants in GUI units; y starts below the tab header area.
            int x = 0;
            int y = 25;
            int tileW = 80;
            int tileH = 70;
            int iconSize = 40;
            int vGap = 10;
            int headerH = 18;
            int textGap = 6;

            // With width 385 and 80-wide tiles a row holds 4 badges, since 385 / 80 rounds down to
            // 4.
            int width = 385;

            // Rows times tile height: for example 5 badges need ceil(5 / 4) = 2 rows, so 140
            // units; 0 badges need 0.
            int RecalcGridHeight(int count)
            {
                if (count <= 0) return 0;
                int perRow = Math.Max(1, width / tileW);
                return (int)Math.Ceiling((double)count / perRow) * tileH;
            }

            Log(capiStatic, $"ComposeTraitsTab_Prefix: layout tileW={tileW}, tileH={tileH}, iconSize={iconSize}, headerH={headerH}, vGap={vGap}");

            compo.AddRichtext("Positive traits",
                              CairoFont.WhiteSmallText(),
                              ElementBounds.Fixed(x, y, width, headerH), null);

            // After the header y is 25 + 18 + 4 = 47, where the positive grid starts.
            y += headerH + 4;

            int contentWidth = width;
            int posGridHeight = RecalcGridHeight(posList.Count);
            int negGridHeight = RecalcGridHeight(negList.Count);

            Log(capiStatic, $"ComposeTraitsTab_Prefix: posGridH={posGridHeight}, negGridH={negGridHeight}");

            // With 5 positives the grid spans y 47 to 187, and the negative header then sits at
            // 187 + 10 = 197.
            if (posList.Count > 0)
            {
                var posBounds = ElementBounds.Fixed(x, y, contentWidth, posGridHeight);
                compo.AddInteractiveElement(new GuiElementTraitGrid(capiStatic, posBounds, posList,
                                                tileW: tileW, tileH: tileH,
                                                iconSize: iconSize, titlePad: textGap), "posgrid");

                Log(capiStatic, $"ComposeTraitsTab_Prefix: added posgrid at x={x}, y={y}, w={contentWidth}, h={posGridHeight}");

                AddHoverHints(compo, posBounds, posList, tileW, tileH, contentWidth);
                y += posGridHeight + vGap;
            }
            else
            {
                // An empty positive section still advances y a little, so the negative header does
                // not overlap the positive one.
                y += 6;
            }

            compo.AddRichtext("Negative traits",
                              CairoFont.WhiteSmallText(),
                              ElementBounds.Fixed(x, y, width, headerH), null);

            y += headerH + 4;

            if (negList.Count > 0)
            {
                var negBounds = ElementBounds.Fixed(x, y, contentWidth, negGridHeight);
                compo.AddInteractiveElement(new GuiElementTraitGrid(capiStatic, negBounds, negList,
                                                    tileW: tileW, tileH: tileH,
                                                    iconSize: iconSize, titlePad: textGap), "neggrid");

                Log(capiStatic, $"ComposeTraitsTab_Prefix: added neggrid at x={x}, y={y}, w={contentWidth}, h={negGridHeight}");

                AddHoverHints(compo, negBounds, negList, tileW, tileH, contentWidth);
                y += negGridHeight + vGap;
            }

            Log(capiStatic, "ComposeTraitsTab_Prefix: custom traits tab composed, suppressing vanilla");
            // Returning false skips the vanilla traits tab, so only these grids are shown.
            return false;
        }

        /// <summary>
        /// Adds one hover region per badge, laid out with the same row width as the grid, so each
        /// tooltip sits over its tile.
        /// </summary>
        private static void AddHoverHints(GuiComposer compo, ElementBounds gridBounds, List<TraitBadge> items, int tileW, int tileH, int sectionWidth)
        {
            if (items == null || items.Count == 0) return;

            // Must match the grid's own per-row count, or tooltips would drift off their tiles.
            int perRow = Math.Max(1, sectionWidth / tileW);

            var font = CairoFont.WhiteDetailText();

            for (int i = 0; i < items.Count; i++)
            {
                // For example the sixth badge (index 5) with 4 per row lands in column 1, row 1,
                // at offset (80, 70) inside the grid.
                int col = i % perRow;
                int row = i / perRow;

                var hb = ElementBounds
                    .Fixed(col * tileW, row * tileH, tileW, tileH)
                    .WithParent(gridBounds);

                // Tooltips show only the description, up to 340 units wide; a badge without one
                // gets an empty hover text.
                compo.AddHoverText(items[i].Description ?? "", font, 340, hb);
            }
        }

        /// <summary>
        /// Limit of the first group with this title in serverGroups, clamped to at least 0; unknown
        /// titles give 0, which means no explicit limit.
        /// </summary>
        internal static int GetGroupMaxChoices(string gtitle)
        {
            var gdef = serverGroups.FirstOrDefault(x => string.Equals(x.Title, gtitle, StringComparison.OrdinalIgnoreCase));
            if (gdef != null) return Math.Max(0, gdef.MaxChoices);
            return 0;
        }

        /// <summary>
        /// Postfix meant for a Kemono creation dialog's confirm. If it runs, it schedules the full
        /// trait dialog unless an open is already pending.
        /// </summary>
        [HarmonyPatch]
        private static class Kemono_OnConfirm_Patch
        {
            /// <summary>
            /// Resolves the dialog type by this exact name; null when no such type is loaded.
            /// </summary>
            static Type TargetType()
            {
                return AccessTools.TypeByName("kemono.GuiDialogCreateCharacterKemono");
            }

            [HarmonyPostfix]
            [HarmonyPatch("OnConfirm")]
            static void Postfix(object __instance)
            {
                var capi = GetCapi(__instance);
                if (capi == null) { Log(capiStatic, "Kemono_OnConfirm_Patch: capi null, abort"); return; }

                // The shared pending flag stops the confirm and close postfixes from both
                // scheduling a dialog for the same action.
                if (kemonoOpenPending)
                {
                    Log(capi, "Kemono_OnConfirm_Patch: open already pending, skip");
                    return;
                }

                kemonoOpenPending = true;
                Log(capi, "Kemono_OnConfirm_Patch: scheduling traits dialog open");

                // The flag is cleared in finally once the queued open has run, even if opening
                // throws.
                capi.Event.EnqueueMainThreadTask(() =>
                {
                    try
                    {
                        Log(capi, "Kemono_OnConfirm_Patch: opening traits dialog");
                        DynamicClassesModSystem.OpenTraitsFrom(capi, __instance);
                    }
                    finally
                    {
                        kemonoOpenPending = false;
                        Log(capi, "Kemono_OnConfirm_Patch: cleared pending flag");
                    }
                }, "open-dyntraits");
            }
        }

        /// <summary>
        /// Postfix meant for the same dialog's close, sharing the pending guard with the confirm
        /// postfix.
        /// </summary>
        [HarmonyPatch]
        private static class Kemono_OnGuiClosed_Patch
        {
            static Type TargetType()
            {
                return AccessTools.TypeByName("kemono.GuiDialogCreateCharacterKemono");
            }

            [HarmonyPostfix]
            [HarmonyPatch("OnGuiClosed")]
            static void Postfix(object __instance)
            {
                var capi = GetCapi(__instance);
                if (capi == null) { Log(capiStatic, "Kemono_OnGuiClosed_Patch: capi null, abort"); return; }

                // If an open is already queued from the confirm postfix, this close does not queue
                // a second one.
                if (kemonoOpenPending)
                {
                    Log(capi, "Kemono_OnGuiClosed_Patch: open already pending, skip");
                    return;
                }

                kemonoOpenPending = true;
                Log(capi, "Kemono_OnGuiClosed_Patch: scheduling traits dialog open");

                capi.Event.EnqueueMainThreadTask(() =>
                {
                    try
                    {
                        Log(capi, "Kemono_OnGuiClosed_Patch: opening traits dialog");
                        DynamicClassesModSystem.OpenTraitsFrom(capi, __instance);
                    }
                    finally
                    {
                        kemonoOpenPending = false;
                        Log(capi, "Kemono_OnGuiClosed_Patch: cleared pending flag");
                    }
                }, "open-dyntraits");
            }
        }
    }
}
