/*
 * Builds the tooltip text for a collectible's held stacks: a description for attunement cores,
 * soulbinding status or a soulbind hint, the magic stat modifiers from the collectible's JSON
 * attributes, magic protection values, and a note for some tier-three armour. OnLoaded must run
 * before GetHeldItemInfo, because it parses the magicStatModifiers attribute into
 * MagicStatModifers and the soulbinding mana cost into SoulboundManaCost, and the tooltip reads
 * both. These values live on the behavior instance, so every stack of the collectible shares them,
 * while the soulbound flag and owner are read from each stack's own attributes. Each tooltip
 * section ends with a spacer line only if it printed at least one entry.
 */
using System;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using dravolor.src.system.effects;
using dravolor.src.system.spells;


namespace dravolor.src.common.collectiblebehavior;

/// <summary>
/// Behavior attached to a collectible: OnLoaded reads the collectible's attributes once, and
/// GetHeldItemInfo appends lines to the StringBuilder it is given each time held-item info is built
/// for one of its stacks.
/// </summary>
public class CollectibleBehaviorMagicEquipStatsDisplayRM : CollectibleBehavior
{

    public static string NAME { get; } = "CollectibleBehaviorMagicEquipStatsDisplayRM";


    /// <summary>
    /// Set in OnLoaded with an 'as' cast, so it is null when the API passed in is not an
    /// ICoreClientAPI.
    /// </summary>
    private ICoreClientAPI capi;

    /// <summary>
    /// Parsed once in OnLoaded from the collectible's magicStatModifiers attribute. It stays null
    /// when the attribute is absent or fails to parse, and GetHeldItemInfo then skips the effects,
    /// magic stats, specialisation and movement sections entirely.
    /// </summary>
    public MagicStatModifiers MagicStatModifers;

    public SpellcastingModifierSystemRM SpellcastingModifiersRM;

    /// <summary>
    /// Mana cost shown in the soulbind hint. It is 50 unless the manacostforsoulbinding attribute
    /// overrides it, and a value of zero or below selects the no-cost message instead of a number.
    /// </summary>
    private int SoulboundManaCost { get; set; }

    private int RepairCost { get; set; }

    protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";

    protected string CurrentManaTextOnly { get; } = "entitybehavior-resource-currentmana_rm";

    /// <summary>
    /// Stack attribute keys: this one holds a bool soulbound flag and the next one holds the
    /// owner's player UID. Both keys must exist on a stack before GetHeldItemInfo treats it as
    /// bound.
    /// </summary>
    protected string AttributeIsSoulboundTextOnly { get; } = "item-attribute-soulbound_rm";

    protected string AttributeSoulboundPlayerIDTextOnly { get; } = "item-attribute-soulbound-playerid_rm";


    public CollectibleBehaviorMagicEquipStatsDisplayRM(CollectibleObject collObj) : base(collObj)
    {
        this.collObj = collObj;
    }


    public override void Initialize(JsonObject properties)
    {
        base.Initialize(properties);
    }

    /// <summary>
    /// Copies this collectible's attributes into fields once, at load time. Defaults are written
    /// before each attribute is checked, so a missing or broken attribute still leaves a usable
    /// value for the tooltip.
    /// </summary>
    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);

        this.capi = api as ICoreClientAPI;

        // Written before the attribute check so the default applies when manacostforsoulbinding is
        // absent.
        this.SoulboundManaCost = 50;

        SpellcastingModifiersRM = new SpellcastingModifierSystemRM();


        // The property pattern matches only a non-null JsonObject whose Exists is true, so a
        // missing Attributes object or a missing key skips parsing and MagicStatModifers stays
        // null.
        if (this.collObj.Attributes?["magicStatModifiers"] is { Exists: true } magicStatModifierJson)
        {
            try
            {
                // A parse failure is caught, logged with the collectible code, and leaves the
                // field null rather than stopping the load.
                MagicStatModifers = magicStatModifierJson.AsObject<MagicStatModifiers>(null);
            }
            catch (Exception e)
            {
                api.World.Logger.Error("Failed loading magicStatModifiers for item/block {0}. Will ignore. Exception: {1}", this.collObj.Code, e);
                MagicStatModifers = null;
            }
        }

        if (this.collObj.Attributes?["manacostforsoulbinding"] is { Exists: true } soulboundManaCostJson)
        {
            try
            {
                // AsInt(1) falls back to 1 when the value cannot be read as an integer, so a
                // malformed entry that does not throw gives a cost of 1, not 50. The catch covers
                // only thrown exceptions.
                this.SoulboundManaCost = soulboundManaCostJson.AsInt(1);
            }
            catch (Exception e)
            {
                api.World.Logger.Error("Failed loading 'manacostforsoulbinding' for item/block {0}. Will ignore. Exception: {1}", this.collObj.Code, e);
                // After an exception the default of 50 is restored.
                this.SoulboundManaCost = 50;
            }
        }

        this.RepairCost = 300;

    }

    /// <summary>
    /// Appends lines in a fixed order: attunement core description, durability spacer, soulbinding,
    /// then the effects, magic stats, specialisation and movement sections from MagicStatModifers,
    /// then protection values from the item's raw attributes, then the armour note and the final
    /// spacer. The base method is not called here.
    /// </summary>
    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        // The description key is built from the first two dash-separated parts of the code path.
        // For a path such as attunementcore-fire, the key becomes
        // dravolor:tooltip-item-attunementcore-fire.
        string Domain = inSlot.Itemstack.Collectible.FirstCodePart(0);
        string Path = inSlot.Itemstack.Collectible.FirstCodePart(1);

        // This is a substring test, so any code path that contains attunementcore- gets the
        // description line, followed by a blank line.
        if (inSlot.Itemstack.Collectible.Code.Path.Contains("attunementcore-"))
        {
            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + Domain + "-" + Path));
            dsc.AppendLine("");
        }

        // Only a blank line is added here. Stacks whose max durability is 0 or 1 get none.
        int durability = inSlot.Itemstack.Collectible.GetMaxDurability(inSlot.Itemstack);
        if (durability >= 2)
        {
            dsc.AppendLine("");
        }

        // The bound branch runs only when both keys exist. If they exist but the flag is false,
        // nothing is shown, and the soulbind hint in the else branch is also skipped.
        if (inSlot.Itemstack.Attributes.HasAttribute(AttributeIsSoulboundTextOnly) && inSlot.Itemstack.Attributes.HasAttribute(AttributeSoulboundPlayerIDTextOnly))
        {
            if (inSlot.Itemstack.Attributes.GetBool(AttributeIsSoulboundTextOnly))
            {
                string SoulboundPlayerIDTextOnlyData = inSlot.Itemstack.Attributes.GetString(AttributeSoulboundPlayerIDTextOnly);

                // When PlayerByUid returns null for the stored UID, no name is available, so the
                // offline message is shown instead.
                var Player = world.PlayerByUid(SoulboundPlayerIDTextOnlyData);
                if (Player is not null)
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-soulbound", Player.PlayerName));
                    dsc.AppendLine("");
                }
                else
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-soulbound-playerisoffline"));
                    dsc.AppendLine("");
                }
            }
        }
        else
        {
            // For stacks without the soulbound keys, the hint appears only when the item also has
            // CollectibleBehaviorWearableSoulbindRM. The cost is the collectible-wide value from
            // OnLoaded, for example the default 50 inserted into the message.
            int manacost = this.SoulboundManaCost;

            if (inSlot.Itemstack.Item.HasBehavior<CollectibleBehaviorWearableSoulbindRM>())
            {
                // A configured cost of 0 or less shows the no-cost message instead of a number.
                if (manacost > 0)
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-soulbind-info", manacost));
                    dsc.AppendLine("");
                }
                else
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-soulbind-info-nomanacost"));
                    dsc.AppendLine("");
                }
            }
        }

        // tooltip properties
        bool tip1 = false;
        bool tip2 = false;
        bool tip3 = false;
        bool tip4 = false;
        bool tip5 = false;

        // Each section below has a header, entries and a tip flag. The flag is set only when an
        // entry is printed, and the spacer that closes the section is written only if its flag is
        // set.
        if (MagicStatModifers is not null)
        {

            // The header tests for any nonzero value, but the entries below require a value above
            // 0. A negative immunity or clairvoyance value therefore prints this header with no
            // entry under it.
            if ((MagicStatModifers.grantspassiveskillclairvoyance != 0) || (MagicStatModifers.immunitytorustsickness != 0) || (MagicStatModifers.immunitytoessenceexhaustion != 0) || (MagicStatModifers.immunitytospellscrollexhaustion != 0) || (MagicStatModifers.immunitytopetspawningexhaustion != 0))
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-effects"));

            }

            // Immunities and clairvoyance are shown as plain statements. Their magnitude is never
            // printed.
            if (MagicStatModifers.immunitytorustsickness > 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-immunitytorustsickness"));
                tip1 = true;
            }

            if (MagicStatModifers.immunitytoessenceexhaustion > 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-immunitytoessenceexhaustion"));
                tip1 = true;
            }

            if (MagicStatModifers.immunitytospellscrollexhaustion > 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-immunitytospellscrollexhaustion"));
                tip1 = true;
            }

            if (MagicStatModifers.immunitytopetspawningexhaustion > 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-immunitytopetspawningexhaustion"));
                tip1 = true;
            }

            if (MagicStatModifers.grantspassiveskillclairvoyance > 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-grantspassiveskillclairvoyance"));
                tip1 = true;
            }

            if (tip1)
            {
                dsc.AppendLine(" ");
            }


            // This header also checks the four immunity fields. An item whose only nonzero values
            // are immunities gets this header with no entries and no closing spacer.
            if ((MagicStatModifers.maxmana != 0) || (MagicStatModifers.manaregen != 0) || (MagicStatModifers.genericmodifiermanacost != 0) || (MagicStatModifers.genericmodifiercasttime != 0) || (MagicStatModifers.genericmodifierduration != 0) || (MagicStatModifers.genericmodifierdamage != 0) || (MagicStatModifers.genericmodifierstats != 0) || (MagicStatModifers.immunitytorustsickness != 0) || (MagicStatModifers.immunitytoessenceexhaustion != 0) || (MagicStatModifers.immunitytospellscrollexhaustion != 0) || (MagicStatModifers.immunitytopetspawningexhaustion != 0))
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-magicstats"));

            }

            // Max mana and mana regen are passed to the message unscaled. The sign chooses the
            // positive or negative key, and zero prints nothing.
            if (MagicStatModifers.maxmana > 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-maxmanapositive", MagicStatModifers.maxmana));
                tip2 = true;
            }
            else if (MagicStatModifers.maxmana < 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-maxmananegative", MagicStatModifers.maxmana));
                tip2 = true;
            }

            if (MagicStatModifers.manaregen > 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-manaregenpositive", MagicStatModifers.manaregen));
                tip2 = true;
            }
            else if (MagicStatModifers.manaregen < 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-manaregennegative", MagicStatModifers.manaregen));
                tip2 = true;
            }

            // For mana cost, a negative modifier is a reduction and uses the positive key, while a
            // positive modifier uses the negative key. Cast time follows the same inverted
            // mapping, and duration, damage and stats map the sign directly.
            if (MagicStatModifers.genericmodifiermanacost < 0)
            {
                // The fraction becomes a percent: -0.15 times 100 is -15, and ToString("#") rounds
                // it to a whole number and keeps the sign, giving "-15". A value that rounds to
                // zero, such as 0.004, formats as an empty string.
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-manacostpositive", (MagicStatModifers.genericmodifiermanacost * 100f).ToString("#")));
                tip2 = true;
            }
            else if (MagicStatModifers.genericmodifiermanacost > 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-manacostnegative", (MagicStatModifers.genericmodifiermanacost * 100f).ToString("#")));
                tip2 = true;
            }

            // Like mana cost, the mapping is inverted: -0.1 passes "-10" with the casttimepositive
            // key.
            if (MagicStatModifers.genericmodifiercasttime < 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-casttimepositive", (MagicStatModifers.genericmodifiercasttime * 100f).ToString("#")));
                tip2 = true;
            }
            else if (MagicStatModifers.genericmodifiercasttime > 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-casttimenegative", (MagicStatModifers.genericmodifiercasttime * 100f).ToString("#")));
                tip2 = true;
            }

            // The mapping is direct here: 0.2 passes "20" with the durationpositive key, and -0.2
            // passes "-20" with the negative key.
            if (MagicStatModifers.genericmodifierduration > 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-durationpositive", (MagicStatModifers.genericmodifierduration * 100f).ToString("#")));
                tip2 = true;
            }
            else if (MagicStatModifers.genericmodifierduration < 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-durationnegative", (MagicStatModifers.genericmodifierduration * 100f).ToString("#")));
                tip2 = true;
            }

            if (MagicStatModifers.genericmodifierdamage > 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-damagepositive", (MagicStatModifers.genericmodifierdamage * 100f).ToString("#")));
                tip2 = true;
            }
            else if (MagicStatModifers.genericmodifierdamage < 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-damagenegative", (MagicStatModifers.genericmodifierdamage * 100f).ToString("#")));
                tip2 = true;
            }

            if (MagicStatModifers.genericmodifierstats > 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-statspositive", (MagicStatModifers.genericmodifierstats * 100f).ToString("#")));
                tip2 = true;
            }
            else if (MagicStatModifers.genericmodifierstats < 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-statsnegative", (MagicStatModifers.genericmodifierstats * 100f).ToString("#")));
                tip2 = true;
            }

            // This spacer is written only if at least one max mana, regen or generic modifier
            // entry was printed.
            if (tip2)
            {
                dsc.AppendLine(" ");
            }


            // The header appears if any of the twenty school modifiers, five each for evocation,
            // alteration, incantation and conjuration, is nonzero.
            if ((MagicStatModifers.evocationmodifiermanacost != 0) || (MagicStatModifers.evocationmodifiercasttime != 0) || (MagicStatModifers.evocationmodifierduration != 0) || (MagicStatModifers.evocationmodifierdamage != 0) || (MagicStatModifers.evocationmodifierstats != 0) || (MagicStatModifers.alterationmodifiermanacost != 0) || (MagicStatModifers.alterationmodifiercasttime != 0) || (MagicStatModifers.alterationmodifierduration != 0) || (MagicStatModifers.alterationmodifierdamage != 0) || (MagicStatModifers.alterationmodifierstats != 0) || (MagicStatModifers.incantationmodifiermanacost != 0) || (MagicStatModifers.incantationmodifiercasttime != 0) || (MagicStatModifers.incantationmodifierduration != 0) || (MagicStatModifers.incantationmodifierdamage != 0) || (MagicStatModifers.incantationmodifierstats != 0) || (MagicStatModifers.conjurationmodifiermanacost != 0) || (MagicStatModifers.conjurationmodifiercasttime != 0) || (MagicStatModifers.conjurationmodifierduration != 0) || (MagicStatModifers.conjurationmodifierdamage != 0) || (MagicStatModifers.conjurationmodifierstats != 0))
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-specialize"));

            }

            // Each school repeats the general pattern: mana cost and cast time are inverted, while
            // duration, damage and stats are direct. All are scaled to a percent and formatted
            // with "#".
            if (MagicStatModifers.evocationmodifiermanacost < 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-evocationmanacostpositive", (MagicStatModifers.evocationmodifiermanacost * 100f).ToString("#")));
                tip3 = true;
            }
            else if (MagicStatModifers.evocationmodifiermanacost > 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-evocationmanacostnegative", (MagicStatModifers.evocationmodifiermanacost * 100f).ToString("#")));
                tip3 = true;
            }

            if (MagicStatModifers.evocationmodifiercasttime < 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-evocationcasttimepositive", (MagicStatModifers.evocationmodifiercasttime * 100f).ToString("#")));
                tip3 = true;
            }
            else if (MagicStatModifers.evocationmodifiercasttime > 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-evocationcasttimenegative", (MagicStatModifers.evocationmodifiercasttime * 100f).ToString("#")));
                tip3 = true;
            }

            if (MagicStatModifers.evocationmodifierduration > 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-evocationdurationpositive", (MagicStatModifers.evocationmodifierduration * 100f).ToString("#")));
                tip3 = true;
            }
            else if (MagicStatModifers.evocationmodifierduration < 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-evocationdurationnegative", (MagicStatModifers.evocationmodifierduration * 100f).ToString("#")));
                tip3 = true;
            }

            if (MagicStatModifers.evocationmodifierdamage > 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-evocationdamagepositive", (MagicStatModifers.evocationmodifierdamage * 100f).ToString("#")));
                tip3 = true;
            }
            else if (MagicStatModifers.evocationmodifierdamage < 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-evocationdamagenegative", (MagicStatModifers.evocationmodifierdamage * 100f).ToString("#")));
                tip3 = true;
            }

            if (MagicStatModifers.evocationmodifierstats > 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-evocationstatspositive", (MagicStatModifers.evocationmodifierstats * 100f).ToString("#")));
                tip3 = true;
            }
            else if (MagicStatModifers.evocationmodifierstats < 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-evocationstatsnegative", (MagicStatModifers.evocationmodifierstats * 100f).ToString("#")));
                tip3 = true;
            }

            // Alteration entries use the same key pattern and sign mapping as evocation.
            if (MagicStatModifers.alterationmodifiermanacost < 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-alterationmanacostpositive", (MagicStatModifers.alterationmodifiermanacost * 100f).ToString("#")));
                tip3 = true;
            }
            else if (MagicStatModifers.alterationmodifiermanacost > 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-alterationmanacostnegative", (MagicStatModifers.alterationmodifiermanacost * 100f).ToString("#")));
                tip3 = true;
            }

            if (MagicStatModifers.alterationmodifiercasttime < 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-alterationcasttimepositive", (MagicStatModifers.alterationmodifiercasttime * 100f).ToString("#")));
                tip3 = true;
            }
            else if (MagicStatModifers.alterationmodifiercasttime > 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-alterationcasttimenegative", (MagicStatModifers.alterationmodifiercasttime * 100f).ToString("#")));
                tip3 = true;
            }

            if (MagicStatModifers.alterationmodifierduration > 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-alterationdurationpositive", (MagicStatModifers.alterationmodifierduration * 100f).ToString("#")));
                tip3 = true;
            }
            else if (MagicStatModifers.alterationmodifierduration < 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-alterationdurationnegative", (MagicStatModifers.alterationmodifierduration * 100f).ToString("#")));
                tip3 = true;
            }

            if (MagicStatModifers.alterationmodifierdamage > 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-alterationdamagepositive", (MagicStatModifers.alterationmodifierdamage * 100f).ToString("#")));
                tip3 = true;
            }
            else if (MagicStatModifers.alterationmodifierdamage < 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-alterationdamagenegative", (MagicStatModifers.alterationmodifierdamage * 100f).ToString("#")));
                tip3 = true;
            }

            if (MagicStatModifers.alterationmodifierstats > 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-alterationstatspositive", (MagicStatModifers.alterationmodifierstats * 100f).ToString("#")));
                tip3 = true;
            }
            else if (MagicStatModifers.alterationmodifierstats < 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-alterationstatsnegative", (MagicStatModifers.alterationmodifierstats * 100f).ToString("#")));
                tip3 = true;
            }

            // Incantation entries use the same key pattern and sign mapping as evocation.
            if (MagicStatModifers.incantationmodifiermanacost < 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-incantationmanacostpositive", (MagicStatModifers.incantationmodifiermanacost * 100f).ToString("#")));
                tip3 = true;
            }
            else if (MagicStatModifers.incantationmodifiermanacost > 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-incantationmanacostnegative", (MagicStatModifers.incantationmodifiermanacost * 100f).ToString("#")));
                tip3 = true;
            }

            if (MagicStatModifers.incantationmodifiercasttime < 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-incantationcasttimepositive", (MagicStatModifers.incantationmodifiercasttime * 100f).ToString("#")));
                tip3 = true;
            }
            else if (MagicStatModifers.incantationmodifiercasttime > 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-incantationcasttimenegative", (MagicStatModifers.incantationmodifiercasttime * 100f).ToString("#")));
                tip3 = true;
            }

            if (MagicStatModifers.incantationmodifierduration > 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-incantationdurationpositive", (MagicStatModifers.incantationmodifierduration * 100f).ToString("#")));
                tip3 = true;
            }
            else if (MagicStatModifers.incantationmodifierduration < 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-incantationdurationnegative", (MagicStatModifers.incantationmodifierduration * 100f).ToString("#")));
                tip3 = true;
            }

            if (MagicStatModifers.incantationmodifierdamage > 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-incantationdamagepositive", (MagicStatModifers.incantationmodifierdamage * 100f).ToString("#")));
                tip3 = true;
            }
            else if (MagicStatModifers.incantationmodifierdamage < 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-incantationdamagenegative", (MagicStatModifers.incantationmodifierdamage * 100f).ToString("#")));
                tip3 = true;
            }

            if (MagicStatModifers.incantationmodifierstats > 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-incantationstatspositive", (MagicStatModifers.incantationmodifierstats * 100f).ToString("#")));
                tip3 = true;
            }
            else if (MagicStatModifers.incantationmodifierstats < 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-incantationstatsnegative", (MagicStatModifers.incantationmodifierstats * 100f).ToString("#")));
                tip3 = true;
            }

            // Conjuration entries use the same key pattern and sign mapping as evocation.
            if (MagicStatModifers.conjurationmodifiermanacost < 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-conjurationmanacostpositive", (MagicStatModifers.conjurationmodifiermanacost * 100f).ToString("#")));
                tip3 = true;
            }
            else if (MagicStatModifers.conjurationmodifiermanacost > 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-conjurationmanacostnegative", (MagicStatModifers.conjurationmodifiermanacost * 100f).ToString("#")));
                tip3 = true;
            }

            if (MagicStatModifers.conjurationmodifiercasttime < 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-conjurationcasttimepositive", (MagicStatModifers.conjurationmodifiercasttime * 100f).ToString("#")));
                tip3 = true;
            }
            else if (MagicStatModifers.conjurationmodifiercasttime > 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-conjurationcasttimenegative", (MagicStatModifers.conjurationmodifiercasttime * 100f).ToString("#")));
                tip3 = true;
            }

            if (MagicStatModifers.conjurationmodifierduration > 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-conjurationdurationpositive", (MagicStatModifers.conjurationmodifierduration * 100f).ToString("#")));
                tip3 = true;
            }
            else if (MagicStatModifers.conjurationmodifierduration < 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-conjurationdurationnegative", (MagicStatModifers.conjurationmodifierduration * 100f).ToString("#")));
                tip3 = true;
            }

            if (MagicStatModifers.conjurationmodifierdamage > 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-conjurationdamagepositive", (MagicStatModifers.conjurationmodifierdamage * 100f).ToString("#")));
                tip3 = true;
            }
            else if (MagicStatModifers.conjurationmodifierdamage < 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-conjurationdamagenegative", (MagicStatModifers.conjurationmodifierdamage * 100f).ToString("#")));
                tip3 = true;
            }

            if (MagicStatModifers.conjurationmodifierstats > 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-conjurationstatspositive", (MagicStatModifers.conjurationmodifierstats * 100f).ToString("#")));
                tip3 = true;
            }
            else if (MagicStatModifers.conjurationmodifierstats < 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-conjurationstatsnegative", (MagicStatModifers.conjurationmodifierstats * 100f).ToString("#")));
                tip3 = true;
            }

            // Any single school entry printed above is enough to trigger this spacer.
            if (tip3)
            {
                dsc.AppendLine(" ");
            }


            // The header and the walk speed entry both test walkspeedmodifier alone. For example,
            // 0.1 prints the header and then "10" with the positive key.
            if (MagicStatModifers.walkspeedmodifier != 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-attributes"));

            }

            if (MagicStatModifers.walkspeedmodifier > 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-walkspeedpositive", (MagicStatModifers.walkspeedmodifier * 100f).ToString("#")));
                tip4 = true;
            }
            else if (MagicStatModifers.walkspeedmodifier < 0)
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-walkspeednegative", (MagicStatModifers.walkspeedmodifier * 100f).ToString("#")));
                tip4 = true;
            }

            if (tip4)
            {
                dsc.AppendLine(" ");
            }
        }


        // Protection values are read from the item's attributes directly, not from
        // MagicStatModifers. This section therefore runs even when that field is null.
        var jsonAttributes2 = inSlot.Itemstack.Item.Attributes?["magicStatModifiers"];

        // These locals start at 0 and change only when their key exists.
        float flatMagicDamageReduction2 = 0f;
        float relativeMagicProtection2 = 0f;
        float magicProtectionTier2 = 0f;


        if ((jsonAttributes2 is { Exists: true }))
        {
            
            // The magicprotection header is written only when flatMagicDamageReduction exists, so
            // relative protection or a tier on its own appears without a header. The header's
            // argument is MagicStatModifers.maxmana, or 0 when MagicStatModifers is null.
            if (jsonAttributes2?["flatMagicDamageReduction"] is { Exists: true } flatMagicDamageReduction2Attribute)
            {
                flatMagicDamageReduction2 = flatMagicDamageReduction2Attribute.AsFloat(0f);
                dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-magicprotection", MagicStatModifers?.maxmana ?? 0));

                // A key that exists with a value of 0 or less prints no entry but still sets tip5,
                // so the final spacer is still written.
                if (flatMagicDamageReduction2 > 0f)
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-flatdamagereduction", flatMagicDamageReduction2));
                }

                tip5 = true;

            }

            if (jsonAttributes2?["relativeMagicProtection"] is { Exists: true } relativeMagicProtection2Attribute)
            {
                relativeMagicProtection2 = relativeMagicProtection2Attribute.AsFloat(0f);

                if (relativeMagicProtection2 > 0f)
                {
                    // The fraction is multiplied by 100 but not passed through the "#" format:
                    // 0.25 is passed as 25.
                    dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-percentprotection", (relativeMagicProtection2 * 100)));
                }

                tip5 = true;

            }

            // The tier is read as a float and printed only when it is above 0. Like the other two
            // keys, its mere presence sets tip5.
            if (jsonAttributes2?["magicProtectionTier"] is { Exists: true } magicProtectionTier2Attribute)
            {
                magicProtectionTier2 = magicProtectionTier2Attribute.AsFloat(0f);

                if (magicProtectionTier2 > 0f)
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-equipmentstatsdisplay-protectiontier", magicProtectionTier2));
                }

                tip5 = true;

            }

        }

        // The archmage note needs all three conditions: the "dravolor" domain, "-tier3" in
        // the path, and a head, body or legs armour prefix.
        if (inSlot.Itemstack.Collectible.Code.Domain.Equals("dravolor") && inSlot.Itemstack.Collectible.Code.Path.Contains("-tier3") && (inSlot.Itemstack.Collectible.Code.Path.Contains("armorhead-") || inSlot.Itemstack.Collectible.Code.Path.Contains("armorbody-") || inSlot.Itemstack.Collectible.Code.Path.Contains("armorlegs-")))
        {
            // A blank line separates the armour note from the lines before it.
            dsc.AppendLine("");

            dsc.AppendLine(Lang.Get("dravolor:msg-collectiblebehavior-archmagearmorbonus"));
        }


        // The protection spacer is written after the armour note. When both apply, the note sits
        // directly under the protection lines and the spacer follows it.
        if (tip5)
        {
            dsc.AppendLine(" ");
        }

    }

}
