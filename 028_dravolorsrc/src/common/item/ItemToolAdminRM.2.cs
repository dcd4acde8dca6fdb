/*
 * Admin-only tool whose variants are told apart by the second part of the item code; releasing a
 * sneak-held use runs the matching action for a player with admin rights. OnHeldInteractStart
 * claims the use only on its first event while sneaking, OnHeldInteractStep keeps it going while
 * sneak stays held, and OnHeldInteractStop checks sneak and admin status before dispatching. The
 * actions rewrite the player's watched attributes, send client-to-server packets, call the
 * magic-knowledge behavior, register rifts with the rift mod system, or roll and drop a grimoire.
 * API handles and mod system references are cached in OnLoaded and read by the actions.
 */
namespace dravolor.src.common.item;

using dravolor.src.client;
using dravolor.src.common.entitybehavior;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.spell;
using dravolor.src.system.traits;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

//===================================================================================================================================================================================//

public class ItemToolAdminRM : Item
{
    //VARIABLES=========================================================================================================================================================//

    public static string NAME { get; } = "ItemToolAdminRM";

    /// <summary>
    /// OnLoaded sets exactly one of capi and sapi, by the side the item loads on; capi is read for
    /// the HUD refresh when spells are forgotten and sapi for the rift weather change.
    /// </summary>
    protected ICoreClientAPI capi;
    protected ICoreServerAPI sapi;
    /// <summary>
    /// Rift registry read by SpawnRiftAtLocation for the next id, the id map and the broadcast.
    /// </summary>
    protected ModSystemRifts RiftSys;
    protected ModSystemRiftWeather RiftWeather;
    /// <summary>
    /// Watched-attribute key for the player's current mana; the forget-spells action zeroes it
    /// through this property, while the max-mana key is written there as a literal.
    /// </summary>
    protected string CurrentManaTextOnly { get; } = "entitybehavior-resource-currentmana_rm";
    protected string PlayerMaxManaTextOnly { get; } = "entitybehavior-resource-playermaxmana_rm";
    protected string CastingToolCurrentlySelectedSpellNameTextOnly { get; } = "entitybehavior-castingtool-currentlyselectedspell-name_rm";
    //Magical Traits//
    public MagicalTraitsRM MagicalTraitRM;

    //CONSTRUCTOR=======================================================================================================================================================//

    public ItemToolAdminRM() : base() { }

    //OVERRIDES=========================================================================================================================================================//

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);

        // The as casts give null on the side that does not match, so capi and sapi are read only
        // behind a side check in the actions below.
        capi = api as ICoreClientAPI;
        sapi = api as ICoreServerAPI;

        RiftSys = api.ModLoader.GetModSystem<ModSystemRifts>(true);
        RiftWeather = api.ModLoader.GetModSystem<ModSystemRiftWeather>(true);

        // Trait helper built with the none trait name; the forget-spells action calls its
        // RemoveAllMagicalTraits on the using player.
        MagicalTraitRM = new MagicalTraitsRM(EMagicalTraits.none.ToString());
    }

    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        // The first two code parts build the lang key: for parts X and Y the first line is
        // dravolor:tooltip-item-X-Y-1, then a blank line and the shared admin-only notice, before
        // the base info.
        string itemtype = inSlot.Itemstack.Collectible.FirstCodePart(0);
        string itemname = inSlot.Itemstack.Collectible.FirstCodePart(1);

        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + itemtype + "-" + itemname + "-1"));
        dsc.AppendLine(Lang.Get(@" "));
        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-adminonly"));

        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }

    public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
    {
        // Base handling runs first; the checks below only decide whether it is overridden, and
        // only a use begun on the first event while sneaking sets PreventDefault.
        base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);

        //quit if this is not the first event
        if (firstEvent == false) return;

        //quit if sneak button is not held
        if (byEntity.Controls.Sneak != true) return;

        //Start Casting//
        handling = EnumHandHandling.PreventDefault;
    }

    /// <summary>
    /// Returning false once sneak is let go ends the hold, and Stop re-checks sneak, so an action
    /// fires only when the use ends with sneak still held.
    /// </summary>
    public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
    {
        //quit if sneak button is not held
        if (byEntity.Controls.Sneak != true) return false;

        //let OnHeldInteractStart run till next event (sneak button released)
        return true;
    }

    public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
    {
        //quit if sneak button is not held
        if (byEntity.Controls.Sneak != true) return;

        //Run Tool Logic
        if (byEntity is EntityPlayer)
        {
            //quit if player is not an admin with console permissions
            if (RMReferences.IsAdmin((byEntity as EntityPlayer).Player) == false) { return; }

            //simplifications
            string itemtype = slot.Itemstack.Collectible.FirstCodePart(0);
            // Dispatch reads only the second code part; the names compared are all distinct, so at
            // most one branch runs per release and an unmatched name does nothing.
            string itemname = slot.Itemstack.Collectible.FirstCodePart(1);

            //Apply Debuffs//
            if (itemname == "applydebuffs")
            {
                RunAdminToolApplyDebuffs((byEntity as EntityPlayer), slot);
            }

            //Spawn Rift//
            if (itemname == "riftspawner")
            {
                RunAdminToolSpawnRift((byEntity as EntityPlayer), slot);
            }

            //Replenish Mana to Max//
            if (itemname == "maxmana")
            {
                RunAdminToolMaxMana((byEntity as EntityPlayer), slot);
            }

            //Unlock Magic//
            if (itemname == "unlockmagic")
            {
                RunAdminToolUnlockMagic((byEntity as EntityPlayer), slot);
            }

            //Unlock All Achievments//
            if (itemname == "unlockallachievements")
            {
                RunAdminToolUnlockAllAchievements((byEntity as EntityPlayer), slot);
            }

            //Forget All Spells//
            if (itemname == "forgetallspells")
            {
                RunAdminToolForgetAllSpells((byEntity as EntityPlayer), slot);
            }

            //Increase Max Mana by 5//
            if (itemname == "increasemaxmana")
            {
                RunAdminToolIncreaseMaxMana((byEntity as EntityPlayer), slot);
            }

            //Summon Tier 1 Grimoire//
            if (itemname == "summongrimoire1")
            {
                // The grimoire variants pass only the tier; school and spell are given as the
                // unknown and nospell enum names.
                RunOculusCreateGrimoire(byEntity.Api.World, byEntity as EntityPlayer, 1, ESpellSchool.unknown.ToString(), ESpellNames.nospell.ToString());
            }

            //Summon Tier 2 Grimoire//
            if (itemname == "summongrimoire2")
            {
                RunOculusCreateGrimoire(byEntity.Api.World, byEntity as EntityPlayer, 2, ESpellSchool.unknown.ToString(), ESpellNames.nospell.ToString());
            }

            //Summon Tier 3 Grimoire//
            if (itemname == "summongrimoire3")
            {
                RunOculusCreateGrimoire(byEntity.Api.World, byEntity as EntityPlayer, 3, ESpellSchool.unknown.ToString(), ESpellNames.nospell.ToString());
            }
        }
    }

    public override bool OnHeldInteractCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason)
    {
        return base.OnHeldInteractCancel(secondsUsed, slot, byEntity, blockSel, entitySel, cancelReason);
    }

    /// <summary>
    /// The four attack handlers skip the base class: start and stop do nothing, and step and cancel
    /// return false.
    /// </summary>
    public override void OnHeldAttackStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, ref EnumHandHandling handling)
    {
        return;
    }

    public override bool OnHeldAttackCancel(float secondsPassed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSelection, EntitySelection entitySel, EnumItemUseCancelReason cancelReason)
    {
        return false;
    }

    public override bool OnHeldAttackStep(float secondsPassed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSelection, EntitySelection entitySel)
    {
        return false;
    }

    public override void OnHeldAttackStop(float secondsPassed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSelection, EntitySelection entitySel)
    {
        return;
    }

    //RUN TOOL LOGIC=========================================================//
    private void RunAdminToolApplyDebuffs(EntityPlayer playerIn, ItemSlot slot)
    {
        // Sends eight debuff packets in turn, each with the value 60, to the using player.
        RMHelpers.SendPacketApplyDebuffLucentAgony(60, playerIn);
        RMHelpers.SendPacketApplyDebuffUmbralAgony(60, playerIn);
        RMHelpers.SendPacketApplyDebuffSilence(60, playerIn);
        RMHelpers.SendPacketApplyDebuffEssenceExhaustion(60, playerIn);
        RMHelpers.SendPacketApplyDebuffManaburn(60, playerIn);
        RMHelpers.SendPacketApplyDebuffRecoil(60, playerIn);
        RMHelpers.SendPacketApplyDebuffWeakness(60, playerIn);
        RMHelpers.SendPacketApplyDebuffConfusion(60, playerIn);
    }

    private void RunAdminToolSpawnRift(EntityPlayer playerIn, ItemSlot slot)
    {
        string itemtype = slot.Itemstack.Collectible.FirstCodePart(0);
        string itemname = slot.Itemstack.Collectible.FirstCodePart(1);

        // Spawns a rift of size 3 with a base lifetime of 60 hours; on the server the player is
        // then told by chat with the key dravolor:msg-X-Y-riftspawned built from the two code
        // parts.
        this.SpawnRiftAtLocation(playerIn, 3.0F, 60.0);

        if (playerIn.World.Side == EnumAppSide.Server)
        {
            if (playerIn.World.Side == EnumAppSide.Server && playerIn != null) //use to cover null possibilities
            {
                (playerIn.World.PlayerByUid(playerIn.PlayerUID) as IServerPlayer).SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:msg-" + itemtype + "-" + itemname + "-riftspawned"), EnumChatType.Notification, null);
            }
        }
    }

    public void SpawnRiftAtLocation(EntityPlayer playerIn, float sizeIn, double dieIn)
    {
        // The rift is centred at the player's eye: the feet position plus the local eye offset.
        Vec3d pos = playerIn.Pos.XYZ.Add(playerIn.LocalEyePos);
        float size = sizeIn;

        Rift rift = new Rift();
        // NextRiftId supplies the key under which the rift is stored in riftsById.
        rift.RiftId = RiftSys.NextRiftId;
        rift.Position = pos;
        rift.Size = size;
        rift.SpawnedTotalHours = api.World.Calendar.TotalHours;
        // Lifetime is dieIn plus a random 0 to 10 hours; with dieIn 60 and a draw of 0.25 the rift
        // dies 62.5 hours after the TotalHours recorded at spawn.
        rift.DieAtTotalHours = api.World.Calendar.TotalHours + api.World.Rand.NextDouble() * 10.0 + dieIn;

        RiftSys.riftsById[rift.RiftId] = rift;

        // Broadcast follows the map insert; on the server the rift weather change is then
        // triggered through the cached server API.
        RiftSys.BroadCastRifts(null);

        if (playerIn.World.Side.IsServer() == true)
        {
            RMHelpers.ServerSideTriggerRiftWeatherChange(sapi);
        }
    }

    private void RunAdminToolForgetAllSpells(EntityPlayer byEntity, ItemSlot slot)
    {
        // Resets magic state on this side: unlock flag off, research ciphers, current and max
        // mana, researched max mana, experience, achievements and the extra trait list are all
        // cleared, then every watched attribute is marked dirty.
        byEntity.WatchedAttributes.SetBool("entitybehavior-player-ismagicunlocked_rm", (bool)false);
        byEntity.WatchedAttributes.SetStringArray("entitybehavior-player-knownspellciphersfromresearch_rm", new string[] { });

        byEntity.WatchedAttributes.SetInt(CurrentManaTextOnly, 0);
        byEntity.WatchedAttributes.SetInt("entitybehavior-resource-playermaxmana_rm", (int)0);
        byEntity.WatchedAttributes.SetInt("entitybehavior-resource-researchedmaxmana_rm", (int)0);
        byEntity.WatchedAttributes.SetFloat("entitybehavior-resource-currentexptonextmaxmanalevel_rm", (float)0.0f);

        byEntity.WatchedAttributes.SetStringArray("entitybehavior-player-magicalachievements_rm", new string[] { });

        byEntity.WatchedAttributes.SetStringArray("extraResearchedMaxManaTraits", new string[] { });

        byEntity.WatchedAttributes.MarkAllDirty();

        // When this runs on the client the reset is also requested from the server by packet;
        // traits are removed on whichever side this runs.
        if (byEntity.World.Side == EnumAppSide.Client)
        {
            //Client asks Server to forget all spells//
            NetworkHandlerRM.clientChannel.SendPacket<PCAdminToolPlayerForgetAllSpells>(new PCAdminToolPlayerForgetAllSpells());
        }

        MagicalTraitRM.RemoveAllMagicalTraits(byEntity);

        //udpate GUI
        if (byEntity.World.Side.IsClient() == true)
        {
            // ToList copies the loaded dialog list before the loop, and only the mana bar,
            // max-mana experience bar and cast bar dialogs have their composers cleared.
            foreach (GuiDialog dialog in capi.Gui.LoadedGuis.ToList())
            {
                if (dialog is HudPlayerManaBarRM) { dialog.ClearComposers(); }
                if (dialog is HudPlayerMaxManaExpBarRM) { dialog.ClearComposers(); }
                if (dialog is HudPlayerCastBarRM) { dialog.ClearComposers(); }
            }
        }

        //tell server to resync hud
        byEntity.WatchedAttributes.SetBool("entity-watchedattributes-resethud_rm", true);
        // After the MarkAllDirty above, this path alone is marked dirty again so the reset-HUD
        // flag set to true is picked up.
        byEntity.WatchedAttributes.MarkPathDirty("entity-watchedattributes-resethud_rm");
    }

    private void RunAdminToolUnlockMagic(EntityPlayer byEntity, ItemSlot slot)
    {
        //Prevent multiple requests//
        if (byEntity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") == true
            && byEntity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false) == true)
        { return; }

        //allow run if entity has required behavior
        if (byEntity.HasBehavior<EntityBehaviorMagicKnowledgeRM>())
        {
            // Unlocking is left to the magic-knowledge behavior; a player without that behavior
            // gets nothing.
            byEntity.GetBehavior<EntityBehaviorMagicKnowledgeRM>().FirstTimeTryToUnlockMagicAdminTool();
        }
    }

    private void RunAdminToolMaxMana(EntityPlayer byEntity, ItemSlot slot)
    {
        // Only the client sends the replenish request; on the server this method does nothing.
        if (byEntity.World.Side == EnumAppSide.Client)
        {
            NetworkHandlerRM.clientChannel.SendPacket<PCAdminToolPlayerManaReplenishToMax>(new PCAdminToolPlayerManaReplenishToMax());
        }
    }

    private void RunAdminToolIncreaseMaxMana(EntityPlayer byEntity, ItemSlot slot)
    {
        if (byEntity.HasBehavior<EntityBehaviorMagicKnowledgeRM>())
        {
            EntityBehaviorMagicKnowledgeRM mana = byEntity.GetBehavior<EntityBehaviorMagicKnowledgeRM>();

            // Before each of the five increase calls the experience toward the next level is set
            // to a very large value, one set-and-call pair per point, matching the
            // increase-by-five branch.
            mana.CurrentExpToNextMaxManaLevel = 999999999999f; //going 5 times, please :)
            mana.IncreasePlayerMaxManaByOne();

            mana.CurrentExpToNextMaxManaLevel = 999999999999f; //going 5 times, please :)
            mana.IncreasePlayerMaxManaByOne();

            mana.CurrentExpToNextMaxManaLevel = 999999999999f; //going 5 times, please :)
            mana.IncreasePlayerMaxManaByOne();

            mana.CurrentExpToNextMaxManaLevel = 999999999999f; //going 5 times, please :)
            mana.IncreasePlayerMaxManaByOne();

            mana.CurrentExpToNextMaxManaLevel = 999999999999f; //going 5 times, please :)
            mana.IncreasePlayerMaxManaByOne();
        }
    }

    public void RunOculusCreateGrimoire(IWorldAccessor worldIn, EntityPlayer playerIn, int grimoiretierIn, string spellschoolIn, string specificspellIn)
    {
        // Base stats read from the spell dictionary and the final values written onto the
        // grimoire; stack stays an empty ItemStack unless the tier is 1 to 4.
        int sManacost = 0; float sCasttime = 0.0f, sDuration = 0.0f, sDamage = 0.0f, sStats = 0.0f, sEffect = 0.0f, sRange = 0.0f;
        float sFinalManacost = 0, sFinalCasttime = 0.0f, sFinalDuration = 0.0f, sFinalDamage = 0.0f, sFinalStats = 0.0f, sFinalEffect = 0.0f, sFinalRange = 0.0f;

        ItemStack stack = new ItemStack();

        Array enumArray = Enum.GetValues(typeof(ESpellNames));

        List<string> tier1SpellList = new List<string>();
        List<string> tier2SpellList = new List<string>();
        List<string> tier3SpellList = new List<string>();
        List<string> tier4SpellList = new List<string>();

        // Sorts each spell enum name that has a lowercase key in FullSpellDictionary into one of
        // four tier lists, storing the lowercase name.
        foreach (var spell in enumArray)
        {
            if (DravoLor.FullSpellDictionary.ContainsKey(spell.ToString().ToLower()) == true)
            {
                if (DravoLor.FullSpellDictionary[spell.ToString()].Tier == 1) { tier1SpellList.Add(spell.ToString().ToLower()); }
                if (DravoLor.FullSpellDictionary[spell.ToString()].Tier == 2) { tier2SpellList.Add(spell.ToString().ToLower()); }
                if (DravoLor.FullSpellDictionary[spell.ToString()].Tier == 3) { tier3SpellList.Add(spell.ToString().ToLower()); }
                if (DravoLor.FullSpellDictionary[spell.ToString()].Tier == 4) { tier4SpellList.Add(spell.ToString().ToLower()); }
            }
        }

        //TIER 1
        if (grimoiretierIn == 1)
        {
            // Picks one tier-1 spell with a fresh Random, builds the item from dravolor:grimoire-
            // plus that name, and copies its seven base stats.
            Random spellRngGen = new Random();
            string[] spellList = tier1SpellList.ToArray();
            string spellChosen = spellList.GetValue(spellRngGen.Next(spellList.Length)).ToString();

            stack = new ItemStack(playerIn.Api.World.GetItem(new AssetLocation("dravolor:grimoire-" + spellChosen.ToString().ToLower())), 1);
            sManacost = DravoLor.FullSpellDictionary[spellChosen.ToString().ToLower()].ManaCost;
            sCasttime = DravoLor.FullSpellDictionary[spellChosen.ToString().ToLower()].CastTime;
            sDuration = DravoLor.FullSpellDictionary[spellChosen.ToString().ToLower()].Duration;
            sDamage = DravoLor.FullSpellDictionary[spellChosen.ToString().ToLower()].Damage;
            sStats = DravoLor.FullSpellDictionary[spellChosen.ToString().ToLower()].Stats;
            sEffect = DravoLor.FullSpellDictionary[spellChosen.ToString().ToLower()].Effect;
            sRange = DravoLor.FullSpellDictionary[spellChosen.ToString().ToLower()].Range;
        }

        //TIER 2
        if (grimoiretierIn == 2)
        {
            // Same steps as tier 1, drawing from the tier-2 list.
            Random spellRngGen = new Random();
            string[] spellList = tier2SpellList.ToArray();
            string spellChosen = spellList.GetValue(spellRngGen.Next(spellList.Length)).ToString();

            stack = new ItemStack(playerIn.Api.World.GetItem(new AssetLocation("dravolor:grimoire-" + spellChosen.ToString().ToLower())), 1);
            sManacost = DravoLor.FullSpellDictionary[spellChosen.ToString().ToLower()].ManaCost;
            sCasttime = DravoLor.FullSpellDictionary[spellChosen.ToString().ToLower()].CastTime;
            sDuration = DravoLor.FullSpellDictionary[spellChosen.ToString().ToLower()].Duration;
            sDamage = DravoLor.FullSpellDictionary[spellChosen.ToString().ToLower()].Damage;
            sStats = DravoLor.FullSpellDictionary[spellChosen.ToString().ToLower()].Stats;
            sEffect = DravoLor.FullSpellDictionary[spellChosen.ToString().ToLower()].Effect;
            sRange = DravoLor.FullSpellDictionary[spellChosen.ToString().ToLower()].Range;
        }

        //TIER 3
        if (grimoiretierIn == 3)
        {
            // Same steps as tier 1, drawing from the tier-3 list.
            Random spellRngGen = new Random();
            string[] spellList = tier3SpellList.ToArray();
            string spellChosen = spellList.GetValue(spellRngGen.Next(spellList.Length)).ToString();

            stack = new ItemStack(playerIn.Api.World.GetItem(new AssetLocation("dravolor:grimoire-" + spellChosen.ToString().ToLower())), 1);
            sManacost = DravoLor.FullSpellDictionary[spellChosen.ToString().ToLower()].ManaCost;
            sCasttime = DravoLor.FullSpellDictionary[spellChosen.ToString().ToLower()].CastTime;
            sDuration = DravoLor.FullSpellDictionary[spellChosen.ToString().ToLower()].Duration;
            sDamage = DravoLor.FullSpellDictionary[spellChosen.ToString().ToLower()].Damage;
            sStats = DravoLor.FullSpellDictionary[spellChosen.ToString().ToLower()].Stats;
            sEffect = DravoLor.FullSpellDictionary[spellChosen.ToString().ToLower()].Effect;
            sRange = DravoLor.FullSpellDictionary[spellChosen.ToString().ToLower()].Range;
        }

        //TIER 4
        if (grimoiretierIn == 4)
        {
            // Same steps as tier 1, drawing from the tier-4 list; no action in this file requests
            // tier 4.
            Random spellRngGen = new Random();
            string[] spellList = tier4SpellList.ToArray();
            string spellChosen = spellList.GetValue(spellRngGen.Next(spellList.Length)).ToString();

            stack = new ItemStack(playerIn.Api.World.GetItem(new AssetLocation("dravolor:grimoire-" + spellChosen.ToString().ToLower())), 1);
            sManacost = DravoLor.FullSpellDictionary[spellChosen.ToString().ToLower()].ManaCost;
            sCasttime = DravoLor.FullSpellDictionary[spellChosen.ToString().ToLower()].CastTime;
            sDuration = DravoLor.FullSpellDictionary[spellChosen.ToString().ToLower()].Duration;
            sDamage = DravoLor.FullSpellDictionary[spellChosen.ToString().ToLower()].Damage;
            sStats = DravoLor.FullSpellDictionary[spellChosen.ToString().ToLower()].Stats;
            sEffect = DravoLor.FullSpellDictionary[spellChosen.ToString().ToLower()].Effect;
            sRange = DravoLor.FullSpellDictionary[spellChosen.ToString().ToLower()].Range;
        }

        var rngManacost = worldIn.Rand;
        var rngCasttime = worldIn.Rand;
        var rngDuration = worldIn.Rand;
        var rngDamage = worldIn.Rand;
        var rngStats = worldIn.Rand;

        // Mana cost is rolled between the base scaled by the low and high config factors, and int
        // division by 100 keeps the whole part only: a base of 20 with 75 and 125 draws from 1500
        // to 2499, and a draw of 2099 gives 20.
        sFinalManacost = rngManacost.Next((int)((sManacost) * DravoLor.config.OCULUS_GRIMOIRE_CREATION_MANACOST_LOWRNG), (int)((sManacost) * DravoLor.config.OCULUS_GRIMOIRE_CREATION_MANACOST_HIGHRNG)) / 100;
        // Cast time, duration and damage are floats: the scaled base is cast to int for the roll
        // and divided by 100f, so fractions are kept. A base of 1.5 with 75 and 125 draws from
        // 112 to 186, and a draw of 150 gives 1.5.
        sFinalCasttime = rngCasttime.Next((int)(sCasttime * DravoLor.config.OCULUS_GRIMOIRE_CREATION_CASTTIME_LOWRNG), (int)(sCasttime * DravoLor.config.OCULUS_GRIMOIRE_CREATION_CASTTIME_HIGHRNG)) / 100f;
        sFinalDuration = rngDuration.Next((int)(sDuration * DravoLor.config.OCULUS_GRIMOIRE_CREATION_DURATION_LOWRNG), (int)(sDuration * DravoLor.config.OCULUS_GRIMOIRE_CREATION_DURATION_HIGHRNG)) / 100f;
        sFinalDamage = rngDamage.Next((int)(sDamage * DravoLor.config.OCULUS_GRIMOIRE_CREATION_DAMAGE_LOWRNG), (int)(sDamage * DravoLor.config.OCULUS_GRIMOIRE_CREATION_DAMAGE_HIGHRNG)) / 100f;
        // Stats, effect and range are not rolled; they keep the dictionary values.
        sFinalStats = sStats;
        sFinalEffect = sEffect;
        sFinalRange = sRange;

        // Final values go onto the stack as attributes, mana cost as an int and the rest as
        // floats.
        stack.Attributes.SetInt("itemstack-attribute-grimoire-manacost_rm", (int)sFinalManacost);
        stack.Attributes.SetFloat("itemstack-attribute-grimoire-casttime_rm", (float)sFinalCasttime);
        stack.Attributes.SetFloat("itemstack-attribute-grimoire-duration_rm", (float)sFinalDuration);
        stack.Attributes.SetFloat("itemstack-attribute-grimoire-damage_rm", (float)sFinalDamage);
        stack.Attributes.SetFloat("itemstack-attribute-grimoire-stats_rm", (float)sFinalStats);
        stack.Attributes.SetFloat("itemstack-attribute-grimoire-effect_rm", (float)sFinalEffect);
        stack.Attributes.SetFloat("itemstack-attribute-grimoire-range_rm", (float)sFinalRange);

        // The grimoire is dropped as an item entity one block above the player's feet, with a null
        // velocity argument.
        worldIn.SpawnItemEntity(stack, new Vec3d(playerIn.Pos.X, playerIn.Pos.Y + 1, playerIn.Pos.Z), null);
    }

    private void RunAdminToolUnlockAllAchievements(EntityPlayer byEntity, ItemSlot slot)
    {
        List<string> achList = new List<string>() { };

        // Collects the name of every EAchievementTriggers value and writes the list over the
        // player's achievements, replacing what was there; the path is then marked dirty.
        Array enumArray = Enum.GetValues(typeof(EAchievementTriggers));

        foreach (var trigger in enumArray)
        {
            achList.Add(trigger.ToString());
        }

        byEntity.WatchedAttributes.SetStringArray("entitybehavior-player-magicalachievements_rm", achList.ToArray());
        byEntity.WatchedAttributes.MarkPathDirty("entitybehavior-player-magicalachievements_rm");
    }
}
