/*
 * Applies the server's magic settings on the client. Each client handler takes a received sync
 * message and writes every field it reads over the matching field of the shared static
 * DravoLor.config. The handlers keep no state of their own. That config object is the only
 * shared state, so a handler's effect lasts until something writes the same field again. The
 * server handlers for the same message types have empty bodies, so a message arriving at the
 * server changes nothing. Values pass straight through with no conversion, clamping or range
 * checks, so the client ends up holding exactly the numbers the message carried.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.system
{
    public partial class NetworkMessageRM
    {
        /// <summary>
        /// "CLIENT"
        /// Send the configs: Settings
        /// </summary>
        public static void ClientPacketSyncConfigsAtLoginSettingsRitualWorldMagic(PCSyncConfigsAtLoginSettingsRitualWorldMagic networkMessage)
        {
            // Copying begins with the chance values for the rune, torch and lantern blocks. Each
            // line overwrites one config field with the message field of the same name. After the
            // method returns, every listed field matches the message. A null message throws on
            // this first read, before any config field has been changed.
            DravoLor.config.BLOCK_TEMPORALMAGICRUNE_CONSUMPTIONCHANCE = networkMessage.BLOCK_TEMPORALMAGICRUNE_CONSUMPTIONCHANCE;
            // The mana torch carries two separate chances, inert and consumption, and they are
            // copied independently. Nothing in this method ties one to the other or checks their
            // sum or range, so the client keeps whatever pair the message held.
            DravoLor.config.BLOCK_LIGHTNEUTRALDARK_MANATORCH_INERTCHANCE = networkMessage.BLOCK_LIGHTNEUTRALDARK_MANATORCH_INERTCHANCE;
            DravoLor.config.BLOCK_LIGHTNEUTRALDARK_MANATORCH_CONSUMPTIONCHANCE = networkMessage.BLOCK_LIGHTNEUTRALDARK_MANATORCH_CONSUMPTIONCHANCE;
            DravoLor.config.BLOCK_MANALANTERN_CONSUMPTIONCHANCE = networkMessage.BLOCK_MANALANTERN_CONSUMPTIONCHANCE;

            // The rituals of decay, world essence, purification and corruption each carry only a
            // reagent amount. A single assignment per ritual is therefore enough to bring that
            // ritual in line with the message.
            DravoLor.config.WORLDMAGIC_RITUALOFDECAY_REAGENT_AMOUNT = networkMessage.WORLDMAGIC_RITUALOFDECAY_REAGENT_AMOUNT;

            DravoLor.config.WORLDMAGIC_RITUALOFWORLDESSENCE_REAGENT_AMOUNT = networkMessage.WORLDMAGIC_RITUALOFWORLDESSENCE_REAGENT_AMOUNT;

            DravoLor.config.WORLDMAGIC_RITUALOFPURIFICATION_REAGENT_AMOUNT = networkMessage.WORLDMAGIC_RITUALOFPURIFICATION_REAGENT_AMOUNT;

            DravoLor.config.WORLDMAGIC_RITUALOFCORRUPTION_REAGENT_AMOUNT = networkMessage.WORLDMAGIC_RITUALOFCORRUPTION_REAGENT_AMOUNT;

            // Creation rituals come as triples per material: batch tier, reagent amount and result
            // amount. All three of a material are copied together. If only some of them were
            // copied, the client would hold a mix of message values and its own earlier values for
            // the same recipe.
            DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_FLINT_BATCHTIER = networkMessage.WORLDMAGIC_RITUALOFCREATION1_FLINT_BATCHTIER;
            DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_FLINT_REAGENT_AMOUNT = networkMessage.WORLDMAGIC_RITUALOFCREATION1_FLINT_REAGENT_AMOUNT;
            DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_FLINT_RESULT_AMOUNT = networkMessage.WORLDMAGIC_RITUALOFCREATION1_FLINT_RESULT_AMOUNT;

            DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_OBSIDIAN_BATCHTIER = networkMessage.WORLDMAGIC_RITUALOFCREATION1_OBSIDIAN_BATCHTIER;
            DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_OBSIDIAN_REAGENT_AMOUNT = networkMessage.WORLDMAGIC_RITUALOFCREATION1_OBSIDIAN_REAGENT_AMOUNT;
            DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_OBSIDIAN_RESULT_AMOUNT = networkMessage.WORLDMAGIC_RITUALOFCREATION1_OBSIDIAN_RESULT_AMOUNT;

            // The rusty gear and temporal gear triples follow the same three-field pattern as
            // flint and obsidian above, one assignment per field.
            DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_RUSTYGEAR_BATCHTIER = networkMessage.WORLDMAGIC_RITUALOFCREATION1_RUSTYGEAR_BATCHTIER;
            DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_RUSTYGEAR_REAGENT_AMOUNT = networkMessage.WORLDMAGIC_RITUALOFCREATION1_RUSTYGEAR_REAGENT_AMOUNT;
            DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_RUSTYGEAR_RESULT_AMOUNT = networkMessage.WORLDMAGIC_RITUALOFCREATION1_RUSTYGEAR_RESULT_AMOUNT;

            DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_TEMPORALGEAR_BATCHTIER = networkMessage.WORLDMAGIC_RITUALOFCREATION1_TEMPORALGEAR_BATCHTIER;
            DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_TEMPORALGEAR_REAGENT_AMOUNT = networkMessage.WORLDMAGIC_RITUALOFCREATION1_TEMPORALGEAR_REAGENT_AMOUNT;
            DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_TEMPORALGEAR_RESULT_AMOUNT = networkMessage.WORLDMAGIC_RITUALOFCREATION1_TEMPORALGEAR_RESULT_AMOUNT;

            DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_FLOWER_BATCHTIER = networkMessage.WORLDMAGIC_RITUALOFCREATION1_FLOWER_BATCHTIER;
            DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_FLOWER_REAGENT_AMOUNT = networkMessage.WORLDMAGIC_RITUALOFCREATION1_FLOWER_REAGENT_AMOUNT;
            DravoLor.config.WORLDMAGIC_RITUALOFCREATION1_FLOWER_RESULT_AMOUNT = networkMessage.WORLDMAGIC_RITUALOFCREATION1_FLOWER_RESULT_AMOUNT;

            // Destruction rituals use the same batch tier, reagent and result triple as the
            // creation block, here for flint, primordial fragment, rusty gear, resin, rot and
            // lime. Each material's three lines stay adjacent, so a new material is added as one
            // more block of three.
            DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_FLINT_BATCHTIER = networkMessage.WORLDMAGIC_RITUALOFDESTRUCTION1_FLINT_BATCHTIER;
            DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_FLINT_REAGENT_AMOUNT = networkMessage.WORLDMAGIC_RITUALOFDESTRUCTION1_FLINT_REAGENT_AMOUNT;
            DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_FLINT_RESULT_AMOUNT = networkMessage.WORLDMAGIC_RITUALOFDESTRUCTION1_FLINT_RESULT_AMOUNT;

            DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_PRIMORDIALFRAGMENT_BATCHTIER = networkMessage.WORLDMAGIC_RITUALOFDESTRUCTION1_PRIMORDIALFRAGMENT_BATCHTIER;
            DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_PRIMORDIALFRAGMENT_REAGENT_AMOUNT = networkMessage.WORLDMAGIC_RITUALOFDESTRUCTION1_PRIMORDIALFRAGMENT_REAGENT_AMOUNT;
            DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_PRIMORDIALFRAGMENT_RESULT_AMOUNT = networkMessage.WORLDMAGIC_RITUALOFDESTRUCTION1_PRIMORDIALFRAGMENT_RESULT_AMOUNT;

            DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_RUSTYGEAR_BATCHTIER = networkMessage.WORLDMAGIC_RITUALOFDESTRUCTION1_RUSTYGEAR_BATCHTIER;
            DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_RUSTYGEAR_REAGENT_AMOUNT = networkMessage.WORLDMAGIC_RITUALOFDESTRUCTION1_RUSTYGEAR_REAGENT_AMOUNT;
            DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_RUSTYGEAR_RESULT_AMOUNT = networkMessage.WORLDMAGIC_RITUALOFDESTRUCTION1_RUSTYGEAR_RESULT_AMOUNT;

            DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_RESIN_BATCHTIER = networkMessage.WORLDMAGIC_RITUALOFDESTRUCTION1_RESIN_BATCHTIER;
            DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_RESIN_REAGENT_AMOUNT = networkMessage.WORLDMAGIC_RITUALOFDESTRUCTION1_RESIN_REAGENT_AMOUNT;
            DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_RESIN_RESULT_AMOUNT = networkMessage.WORLDMAGIC_RITUALOFDESTRUCTION1_RESIN_RESULT_AMOUNT;

            DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_ROT_BATCHTIER = networkMessage.WORLDMAGIC_RITUALOFDESTRUCTION1_ROT_BATCHTIER;
            DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_ROT_REAGENT_AMOUNT = networkMessage.WORLDMAGIC_RITUALOFDESTRUCTION1_ROT_REAGENT_AMOUNT;
            DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_ROT_RESULT_AMOUNT = networkMessage.WORLDMAGIC_RITUALOFDESTRUCTION1_ROT_RESULT_AMOUNT;

            DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_LIME_BATCHTIER = networkMessage.WORLDMAGIC_RITUALOFDESTRUCTION1_LIME_BATCHTIER;
            DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_LIME_REAGENT_AMOUNT = networkMessage.WORLDMAGIC_RITUALOFDESTRUCTION1_LIME_REAGENT_AMOUNT;
            DravoLor.config.WORLDMAGIC_RITUALOFDESTRUCTION1_LIME_RESULT_AMOUNT = networkMessage.WORLDMAGIC_RITUALOFDESTRUCTION1_LIME_RESULT_AMOUNT;

            // Balance rituals carry only a batch tier for each pairing or item, with no reagent or
            // result amount. These six tiers are the only balance values this method changes.
            DravoLor.config.WORLDMAGIC_RITUALOFBALANCE1_GRAVELSAND_BATCHTIER = networkMessage.WORLDMAGIC_RITUALOFBALANCE1_GRAVELSAND_BATCHTIER;

            DravoLor.config.WORLDMAGIC_RITUALOFBALANCE1_FIRECLAYBLUECLAY_BATCHTIER = networkMessage.WORLDMAGIC_RITUALOFBALANCE1_FIRECLAYBLUECLAY_BATCHTIER;

            DravoLor.config.WORLDMAGIC_RITUALOFBALANCE1_FLOWERPOT_BATCHTIER = networkMessage.WORLDMAGIC_RITUALOFBALANCE1_FLOWERPOT_BATCHTIER;

            DravoLor.config.WORLDMAGIC_RITUALOFBALANCE1_PLANTER_BATCHTIER = networkMessage.WORLDMAGIC_RITUALOFBALANCE1_PLANTER_BATCHTIER;

            DravoLor.config.WORLDMAGIC_RITUALOFBALANCE1_STORAGEVESSEL_BATCHTIER = networkMessage.WORLDMAGIC_RITUALOFBALANCE1_STORAGEVESSEL_BATCHTIER;

            DravoLor.config.WORLDMAGIC_RITUALOFBALANCE1_SAPLING_BATCHTIER = networkMessage.WORLDMAGIC_RITUALOFBALANCE1_SAPLING_BATCHTIER;

            // Runic power appears at three numbered levels, each with its own reagent amount. The
            // levels are copied separately, so they can hold different values.
            DravoLor.config.WORLDMAGIC_RITUALOFRUNICPOWER1_REAGENT_AMOUNT = networkMessage.WORLDMAGIC_RITUALOFRUNICPOWER1_REAGENT_AMOUNT;

            DravoLor.config.WORLDMAGIC_RITUALOFRUNICPOWER2_REAGENT_AMOUNT = networkMessage.WORLDMAGIC_RITUALOFRUNICPOWER2_REAGENT_AMOUNT;

            DravoLor.config.WORLDMAGIC_RITUALOFRUNICPOWER3_REAGENT_AMOUNT = networkMessage.WORLDMAGIC_RITUALOFRUNICPOWER3_REAGENT_AMOUNT;

            // The ritual of the rust has only a reagent amount, like the single-value rituals near
            // the top.
            DravoLor.config.WORLDMAGIC_RITUALOFTHERUST1_REAGENT_AMOUNT = networkMessage.WORLDMAGIC_RITUALOFTHERUST1_REAGENT_AMOUNT;

            // Pyrolysis carries a conversion amount next to its reagent amount. Both come from the
            // same message, so they are always applied as a pair.
            DravoLor.config.WORLDMAGIC_RITUALOFPYROLYSIS1_REAGENT_AMOUNT = networkMessage.WORLDMAGIC_RITUALOFPYROLYSIS1_REAGENT_AMOUNT;
            DravoLor.config.WORLDMAGIC_RITUALOFPYROLYSIS1_CONVERSION_AMOUNT = networkMessage.WORLDMAGIC_RITUALOFPYROLYSIS1_CONVERSION_AMOUNT;

            // Orebringer is the only ritual here with an area depth and an ore amount. Together
            // with the reagent amount, these three lines make up its whole set of synced values.
            DravoLor.config.WORLDMAGIC_RITUALOFOREBRINGER1_REAGENT_AMOUNT = networkMessage.WORLDMAGIC_RITUALOFOREBRINGER1_REAGENT_AMOUNT;
            DravoLor.config.WORLDMAGIC_RITUALOFOREBRINGER1_AREA_DEPTH = networkMessage.WORLDMAGIC_RITUALOFOREBRINGER1_AREA_DEPTH;
            DravoLor.config.WORLDMAGIC_RITUALOFOREBRINGER1_ORE_AMOUNT = networkMessage.WORLDMAGIC_RITUALOFOREBRINGER1_ORE_AMOUNT;

            // Warding, grace and resonance each sync a single reagent amount.
            DravoLor.config.WORLDMAGIC_RITUALOFWARDING1_REAGENT_AMOUNT = networkMessage.WORLDMAGIC_RITUALOFWARDING1_REAGENT_AMOUNT;

            DravoLor.config.WORLDMAGIC_RITUALOFGRACE1_REAGENT_AMOUNT = networkMessage.WORLDMAGIC_RITUALOFGRACE1_REAGENT_AMOUNT;

            // This is the last field copied. A ritual field added to the message also needs an
            // assignment in this method; without one, the client keeps its own value for that
            // field.
            DravoLor.config.WORLDMAGIC_RITUALOFRESONANCE1_REAGENT_AMOUNT = networkMessage.WORLDMAGIC_RITUALOFRESONANCE1_REAGENT_AMOUNT;
        }

        /// <summary>
        /// "SERVER"
        /// Send the configs: Settings
        /// </summary>
        public static void ServerPacketSyncConfigsAtLoginSettingsThaumicFoundry(IPlayer fromPlayer, PCSyncConfigsAtLoginSettingsThaumicFoundry networkMessage)
        {

        }

        /// <summary>
        /// "CLIENT"
        /// Send the configs: Settings
        /// </summary>
        public static void ClientPacketSyncConfigsAtLoginSettingsThaumicFoundry(PCSyncConfigsAtLoginSettingsThaumicFoundry networkMessage)
        {

        }

        /// <summary>
        /// "SERVER"
        /// Send the configs: Settings
        /// </summary>
        public static void ServerPacketSyncConfigsAtLoginSettingsSpellforge(IPlayer fromPlayer, PCSyncConfigsAtLoginSettingsSpellforge networkMessage)
        {

        }

        /// <summary>
        /// "CLIENT"
        /// Send the configs: Settings
        /// </summary>
        public static void ClientPacketSyncConfigsAtLoginSettingsSpellforge(PCSyncConfigsAtLoginSettingsSpellforge networkMessage)
        {
            // The three cipher success rates are copied one per tier. The method writes no other
            // config field, so any spellforge setting not listed here keeps the value the client
            // already had.
            DravoLor.config.SPELLFORGE_CIPHERSUCCESSRATE_TIER1 = networkMessage.SPELLFORGE_CIPHERSUCCESSRATE_TIER1;

            DravoLor.config.SPELLFORGE_CIPHERSUCCESSRATE_TIER2 = networkMessage.SPELLFORGE_CIPHERSUCCESSRATE_TIER2;

            DravoLor.config.SPELLFORGE_CIPHERSUCCESSRATE_TIER3 = networkMessage.SPELLFORGE_CIPHERSUCCESSRATE_TIER3;
        }

        /// <summary>
        /// "SERVER"
        /// Send the configs: Settings
        /// </summary>
        public static void ServerPacketSyncConfigsAtLoginSettingsOculus(IPlayer fromPlayer, PCSyncConfigsAtLoginSettingsOculus networkMessage)
        {

        }

        /// <summary>
        /// "CLIENT"
        /// Send the configs: Settings
        /// </summary>
        public static void ClientPacketSyncConfigsAtLoginSettingsOculus(PCSyncConfigsAtLoginSettingsOculus networkMessage)
        {
            // Essence amounts for grimoire creation are copied first, one per tier, followed by
            // the flag and the low/high pairs.
            DravoLor.config.OCULUS_CREATION_ESSENCE_AMOUNT_GRIMOIRE_TIER1 = networkMessage.OCULUS_CREATION_ESSENCE_AMOUNT_GRIMOIRE_TIER1;

            DravoLor.config.OCULUS_CREATION_ESSENCE_AMOUNT_GRIMOIRE_TIER2 = networkMessage.OCULUS_CREATION_ESSENCE_AMOUNT_GRIMOIRE_TIER2;

            DravoLor.config.OCULUS_CREATION_ESSENCE_AMOUNT_GRIMOIRE_TIER3 = networkMessage.OCULUS_CREATION_ESSENCE_AMOUNT_GRIMOIRE_TIER3;

            // This flag is copied with the rest. Nothing inside this method reads it, so it does
            // not change which of the following lines run.
            DravoLor.config.OCULUS_GRIMOIRE_CREATION_ENABLERANDOMATTRIBUTESFROMSYNTHESIS = networkMessage.OCULUS_GRIMOIRE_CREATION_ENABLERANDOMATTRIBUTESFROMSYNTHESIS;

            // Each LOWRNG/HIGHRNG pair is copied bound by bound, so the client keeps exactly the
            // pair sent, including its order. For example, a message with low 2 and high 5 leaves
            // low 2 and high 5 on the client. Nothing here swaps, clamps or compares them.
            DravoLor.config.OCULUS_GRIMOIRE_CREATION_MANACOST_LOWRNG = networkMessage.OCULUS_GRIMOIRE_CREATION_MANACOST_LOWRNG;

            DravoLor.config.OCULUS_GRIMOIRE_CREATION_MANACOST_HIGHRNG = networkMessage.OCULUS_GRIMOIRE_CREATION_MANACOST_HIGHRNG;

            // The cast time, duration, damage and stats pairs below follow the same pattern, and
            // each pair's low line comes before its high line.
            DravoLor.config.OCULUS_GRIMOIRE_CREATION_CASTTIME_LOWRNG = networkMessage.OCULUS_GRIMOIRE_CREATION_CASTTIME_LOWRNG;

            DravoLor.config.OCULUS_GRIMOIRE_CREATION_CASTTIME_HIGHRNG = networkMessage.OCULUS_GRIMOIRE_CREATION_CASTTIME_HIGHRNG;

            DravoLor.config.OCULUS_GRIMOIRE_CREATION_DURATION_LOWRNG = networkMessage.OCULUS_GRIMOIRE_CREATION_DURATION_LOWRNG;

            DravoLor.config.OCULUS_GRIMOIRE_CREATION_DURATION_HIGHRNG = networkMessage.OCULUS_GRIMOIRE_CREATION_DURATION_HIGHRNG;

            DravoLor.config.OCULUS_GRIMOIRE_CREATION_DAMAGE_LOWRNG = networkMessage.OCULUS_GRIMOIRE_CREATION_DAMAGE_LOWRNG;

            DravoLor.config.OCULUS_GRIMOIRE_CREATION_DAMAGE_HIGHRNG = networkMessage.OCULUS_GRIMOIRE_CREATION_DAMAGE_HIGHRNG;

            // Stats is the last pair. After it, every grimoire creation field this message carries
            // has been applied.
            DravoLor.config.OCULUS_GRIMOIRE_CREATION_STATS_LOWRNG = networkMessage.OCULUS_GRIMOIRE_CREATION_STATS_LOWRNG;

            DravoLor.config.OCULUS_GRIMOIRE_CREATION_STATS_HIGHRNG = networkMessage.OCULUS_GRIMOIRE_CREATION_STATS_HIGHRNG;
        }

        /// <summary>
        /// "SERVER"
        /// Send the configs: Settings
        /// </summary>
        public static void ServerPacketSyncConfigsAtLoginSettingsSanctum(IPlayer fromPlayer, PCSyncConfigsAtLoginSettingsSanctum networkMessage)
        {

        }

        /// <summary>
        /// "CLIENT"
        /// Send the configs: Settings
        /// </summary>
        public static void ClientPacketSyncConfigsAtLoginSettingsSanctum(PCSyncConfigsAtLoginSettingsSanctum networkMessage)
        {


        }

        /// <summary>
        /// "SERVER"
        /// Send the configs: Settings
        /// </summary>
        public static void ServerPacketSyncConfigsAtLoginSettingsMagitrix(IPlayer fromPlayer, PCSyncConfigsAtLoginSettingsMagitrix networkMessage)
        {

        }

        /// <summary>
        /// "CLIENT"
        /// Send the configs: Settings
        /// </summary>
        public static void ClientPacketSyncConfigsAtLoginSettingsMagitrix(PCSyncConfigsAtLoginSettingsMagitrix networkMessage)
        {
            // Runestone destruction values come per tier, with one field for the small crystal and
            // one for the large crystal in each of the three tiers. That makes six fields, written
            // in tier order. The order has no effect because each write is independent of the
            // others.
            DravoLor.config.MAGITRIX_RUNESTONETIER1_SMALLELEMENTALCRYSTAL_DESTRUCTION = networkMessage.MAGITRIX_RUNESTONETIER1_SMALLELEMENTALCRYSTAL_DESTRUCTION;
            DravoLor.config.MAGITRIX_RUNESTONETIER1_LARGEELEMENTALCRYSTAL_DESTRUCTION = networkMessage.MAGITRIX_RUNESTONETIER1_LARGEELEMENTALCRYSTAL_DESTRUCTION;

            // The tier 2 small and large crystal values are copied the same way as tier 1, as a
            // pair.
            DravoLor.config.MAGITRIX_RUNESTONETIER2_SMALLELEMENTALCRYSTAL_DESTRUCTION = networkMessage.MAGITRIX_RUNESTONETIER2_SMALLELEMENTALCRYSTAL_DESTRUCTION;
            DravoLor.config.MAGITRIX_RUNESTONETIER2_LARGEELEMENTALCRYSTAL_DESTRUCTION = networkMessage.MAGITRIX_RUNESTONETIER2_LARGEELEMENTALCRYSTAL_DESTRUCTION;

            // The tier 3 pair completes the six fields. A fourth tier would need two more
            // assignments here.
            DravoLor.config.MAGITRIX_RUNESTONETIER3_SMALLELEMENTALCRYSTAL_DESTRUCTION = networkMessage.MAGITRIX_RUNESTONETIER3_SMALLELEMENTALCRYSTAL_DESTRUCTION;
            DravoLor.config.MAGITRIX_RUNESTONETIER3_LARGEELEMENTALCRYSTAL_DESTRUCTION = networkMessage.MAGITRIX_RUNESTONETIER3_LARGEELEMENTALCRYSTAL_DESTRUCTION;
        }

        /// <summary>
        /// "SERVER"
        /// Send the configs: Settings
        /// </summary>
        public static void ServerPacketSyncConfigsAtLoginSettingsGateway(IPlayer fromPlayer, PCSyncConfigsAtLoginSettingsGateway networkMessage)
        {

        }

        /// <summary>
        /// "CLIENT"
        /// Send the configs: Settings
        /// </summary>
        public static void ClientPacketSyncConfigsAtLoginSettingsGateway(PCSyncConfigsAtLoginSettingsGateway networkMessage)
        {
            // The gateway message carries a single global modifier, and this is the only gateway
            // field the method changes. As a modifier, it applies across all gateway essence costs
            // rather than to one of them.
            DravoLor.config.GATEWAY_ESSENCECOST_GLOBALMODIFIER = networkMessage.GATEWAY_ESSENCECOST_GLOBALMODIFIER;
        }

        /// <summary>
        /// "SERVER"
        /// Send the configs: Settings
        /// </summary>
        public static void ServerPacketSyncConfigsAtLoginSettingsManaInfusion(IPlayer fromPlayer, PCSyncConfigsAtLoginSettingsManaInfusion networkMessage)
        {

        }

        /// <summary>
        /// "CLIENT"
        /// Send the configs: Settings
        /// </summary>
        public static void ClientPacketSyncConfigsAtLoginSettingsManaInfusion(PCSyncConfigsAtLoginSettingsManaInfusion networkMessage)
        {
            // The item creation time is copied first, then the per-item costs. The time is a
            // single value shared by every item listed below.
            DravoLor.config.MANAINFUSION_ITEMCREATIONTIME = networkMessage.MANAINFUSION_ITEMCREATIONTIME;

            // Tier 1 wand costs are given per material: stick, bamboo and bone. Each material gets
            // its own line, so they can differ.
            DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_STICK = networkMessage.MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_STICK;
            DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_BAMBOO = networkMessage.MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_BAMBOO;
            DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_BONE = networkMessage.MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_BONE;

            // Tier 2 carries one cost for a whole wood variant group, not one per material as in
            // tier 1.
            DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_WANDTIER2_WOODVARIANT = networkMessage.MANAINFUSION_ITEMCREATIONCOST_WANDTIER2_WOODVARIANT;

            // Tier 3 likewise carries a single cost for the whole metal variant group.
            DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_WANDTIER3_METALVARIANT = networkMessage.MANAINFUSION_ITEMCREATIONCOST_WANDTIER3_METALVARIANT;

            // The primordial fragment cost is the last field. With it, every mana infusion field
            // in this message has been applied to the client config.
            DravoLor.config.MANAINFUSION_ITEMCREATIONCOST_PRIMORDIALFRAGMENT = networkMessage.MANAINFUSION_ITEMCREATIONCOST_PRIMORDIALFRAGMENT;
        }


        /// <summary>
        /// "SERVER"
        /// Send the configs: Settings
        /// </summary>
        public static void ServerPacketSyncSpellConfigsAtLoginSettingsGlobalBuffDebuff(IPlayer fromPlayer, PCSyncSpellConfigsAtLoginSettingsGlobalBuffDebuff networkMessage)
        {

        }
    }
}
