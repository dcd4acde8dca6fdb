/*
 * Implements the ancient artifact station block, whose variants (monolith, spire, marker, pylon,
 * plus inert, unstable, permanent and admin forms) are told apart only by substrings of the block
 * code path. A meditating player who keeps looking at a studyable variant builds up study time.
 * After 0.05 in-game hours the server grants that variant's discovery trait, checks whether the
 * player now holds all sixty-four research traits to unlock an achievement, and swaps the block
 * for its inert form. Breaking an inert or permanent variant returns the artifact itself, while
 * breaking any other variant with a pickaxe rolls several independent loot tables. The study timer
 * lives in shared instance properties that are reloaded from per-player maps at the start of each
 * look tick and written back at its end.
 */
using dravolor.src.common.blockentity;
using dravolor.src.common.item;
using dravolor.src.common.item.tool;
using dravolor.src.common.item.tool.spellcasting;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.interfaces;
using SpellBase = dravolor.src.system.abstracts.SpellBase;
using dravolor.src.system.traits;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
namespace dravolor.src.common.block
{
    /// <summary>
    /// Extends BlockOre, so mining tier info and base break behaviour come from the ore block.
    /// Every variant-specific choice in this class is made by testing Code.Path for substrings.
    /// </summary>
    public class BlockStationAncientArtifactRM: BlockOre
    {
        public static string NAME { get; } = "BlockStationAncientArtifactRM";
        /// <summary>
        /// Assigned in OnLoaded with an "as" cast, so it holds the client API on the client and is
        /// null on a server. GetHeldItemInfo reads the player through it.
        /// </summary>
        public ICoreClientAPI capi;
        /// <summary>
        /// The trait that studying this variant grants. Its name is the artifact kind followed by
        /// the last code part, and OnBeingLookedAt does nothing while it is null.
        /// </summary>
        public MagicalTraitsRM MeditationInsightDiscovery;
        /// <summary>
        /// This holds the study timer of the player currently being processed; each player's
        /// value is kept in a per-player map between look ticks.
        /// </summary>
        protected double MeditationInsightResearchTimer { get; set; }
        /// <summary>
        /// True from the start of a study session until the one-off insight particle packet has
        /// been sent for it, so that effect appears once per session rather than once per tick.
        /// </summary>
        protected bool MeditationInsightResearchTimerSpawnParticles { get; set; }
        /// <summary>
        /// Study start times keyed only by PlayerUID, not by block position. A player therefore
        /// carries one timer, and OnBeingLookedAt removes the entry as soon as that player stops
        /// meditating.
        /// </summary>
        private readonly Dictionary<string, double> meditationTimersByPlayer = new Dictionary<string, double>();
        /// <summary>
        /// Companion map to the timers: the per-player particle flag, saved and restored together
        /// with the timer on each look tick.
        /// </summary>
        private readonly Dictionary<string, bool> meditationParticlesByPlayer = new Dictionary<string, bool>();

        /// <summary>
        /// Watched-attribute key that GetHeldItemInfo checks to decide whether the player may read
        /// the real tooltip.
        /// </summary>
        protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";


        public BlockStationAncientArtifactRM()
        {
            
        }

        /// <summary>
        /// Runs once per block type at load time. It resets the shared study properties and derives
        /// the discovery trait from the code: if a monolith code ends in "7", the trait name
        /// becomes "researchancientmonolith7".
        /// </summary>
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            capi = api as ICoreClientAPI;
            MeditationInsightResearchTimer = 0;
            MeditationInsightResearchTimerSpawnParticles = false;
            // Only non-admin variants get a discovery trait, named after the artifact kind plus
            // the last code part. An admin variant or an unmatched path leaves the field null, and
            // OnBeingLookedAt then does nothing for those blocks.
            if (LastCodePart(0) != null) {
                if(Code.Path.Contains("magicstationancientmonolith-") && !Code.Path.Contains("-admin")) {
                    MeditationInsightDiscovery = new MagicalTraitsRM("researchancientmonolith" + LastCodePart(0));
                }
                if(Code.Path.Contains("magicstationancientspire-") && !Code.Path.Contains("-admin")) {
                    MeditationInsightDiscovery = new MagicalTraitsRM("researchancientspire" + LastCodePart(0));
                }
                if(Code.Path.Contains("magicstationancientmarker-") && !Code.Path.Contains("-admin")) {
                    MeditationInsightDiscovery = new MagicalTraitsRM("researchancientmarker" + LastCodePart(0));
                }
                if(Code.Path.Contains("magicstationancientpylon-") && !Code.Path.Contains("-admin")) {
                    MeditationInsightDiscovery = new MagicalTraitsRM("researchancientpylon" + LastCodePart(0));
                }
            }
        }
        /// <summary>
        /// Replaces the held-item description without calling base, so only the lines added here
        /// appear. FirstCodePart(0) and FirstCodePart(1) give the artifact kind and its state.
        /// </summary>
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            string thinRoot = inSlot.Itemstack.Collectible.FirstCodePart(0);
            string thinBase = inSlot.Itemstack.Collectible.FirstCodePart(1);
            // Both checks must pass: the attribute has to exist and hold true. Any other player
            // sees only the incomprehension message.
            if (capi.World.Player.Entity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && capi.World.Player.Entity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false)){
                // Only the inert and permanent states get a description. For a code "X-inert-…"
                // the key becomes "dravolor:tooltip-block-X-inert-1", and any other state adds no
                // text at all.
                if (thinBase.Equals("inert")) { 
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-" + thinRoot + "-" + thinBase + "-1"));
                    dsc.AppendLine(Lang.Get(""));
                }
                if (thinBase.Equals("permanent")){
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-block-" + thinRoot + "-" + thinBase + "-1"));
                    dsc.AppendLine(Lang.Get(""));
                }
            }
            else {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                dsc.AppendLine(Lang.Get(""));
            }
        }
        /// <summary>
        /// Returning false when the right hand holds a resonator, proto wand, basic wand or
        /// spellcasting tool leaves the interaction unhandled by the block. Any other hand content
        /// is passed to the block entity.
        /// </summary>
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            ItemSlot hotbarSlot = byPlayer.InventoryManager.ActiveHotbarSlot;
            // The Class and Item null checks come before the type tests, so a block stack or an
            // empty item reference in the hand never reaches the "is" checks.
            if (!byPlayer.Entity.RightHandItemSlot.Empty && byPlayer.Entity.RightHandItemSlot.Itemstack.Class == EnumItemClass.Item && byPlayer.Entity.RightHandItemSlot.Itemstack.Item != null && (byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolResonatorRM || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolProtoWandRM || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolBasicWandRM || byPlayer.Entity.RightHandItemSlot.Itemstack.Item is ItemToolSpellcastingRM)){
                return false;
            }
            else {
                // The "as" cast yields null when no artifact block entity sits at that position.
                // In that case nothing is forwarded, but the method still returns true.
                BlockEntityStationAncientArtifactRM besaa = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityStationAncientArtifactRM;
                if (besaa != null) {
                    besaa.OnInteract(byPlayer);
                    // MarkDirty follows OnInteract so that whatever the block entity changed is
                    // synced and saved.
                    besaa.MarkDirty();
                }
            }
            return true;
        }
        /// <summary>
        /// Called every tick while a player looks at this block. Because the study properties are
        /// shared, each call first loads this player's saved values, works on them, and then stores
        /// them back at the end.
        /// </summary>
        public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
        {
            // Inert and unstable artifacts, and those without a discovery trait, can't be studied,
            // so looking at them does nothing and leaves the timer alone.
            if(MeditationInsightDiscovery == null || Code.Path.Contains("-inert-") || Code.Path.Contains("-unstable-")) {
                return;
            }
            // A player with no saved entry starts at 0, which the check further down treats as "no
            // session started yet".
            MeditationInsightResearchTimer = meditationTimersByPlayer.TryGetValue(byPlayer.PlayerUID, out double savedTimer) ? savedTimer : 0;
            MeditationInsightResearchTimerSpawnParticles = meditationParticlesByPlayer.TryGetValue(byPlayer.PlayerUID, out bool savedParticles) && savedParticles;
            // Stopping meditation wipes the session entirely. Returning to the artifact later
            // restarts the full 0.05-hour wait.
            if (byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-meditation-active_rm", false) == false) {
                MeditationInsightResearchTimer = 0;
                MeditationInsightResearchTimerSpawnParticles = false;
                meditationTimersByPlayer.Remove(byPlayer.PlayerUID);
                meditationParticlesByPlayer.Remove(byPlayer.PlayerUID);
                return;
            }
            // A fresh look also restarts the clock, even if a timer was saved: glancing away and
            // back counts from the current time.
            if (firstTick) {
                MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                MeditationInsightResearchTimerSpawnParticles = true;
            }
            // Covers a lost first tick: a timer still at 0 is stamped with the current time, so
            // the wait starts here instead of counting from hour zero.
            if (MeditationInsightResearchTimer == 0){
                MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                MeditationInsightResearchTimerSpawnParticles = true;
            }

            // Only a player who lacks the trait can study. For someone who already knows it, the
            // method just saves the timer and nothing else happens.
            if(MeditationInsightDiscovery.CheckIfTraitIsKnownForWorkbenchRecipe(byPlayer, MeditationInsightDiscovery.Trait) == false){
                // discovery
                if (byPlayer.Entity.World.Side.IsClient() && blockSel != null && MeditationInsightResearchTimerSpawnParticles) {
                    // Cleared before sending, so later ticks of the same session skip this branch.
                    // Only the client sends this packet.
                    MeditationInsightResearchTimerSpawnParticles = false;
                    RMHelpers.SendPacketSpellEffectBlockPos(byPlayer.Entity.World, blockSel.Position, 5, EParticleSpellEffects.meditationinsight.ToString());
                }
                // Threshold of 0.05 in-game hours. Example: a session stamped at TotalHours 120.00
                // completes once TotalHours reaches 120.05 or more, and every later tick passes
                // too, until the block changes.
                if (MeditationInsightResearchTimer + 0.05 <= byPlayer.Entity.World.Calendar.TotalHours) {
                    if (byPlayer.Entity.World.Side.IsClient()) {
                        // Sent on each client tick past the threshold, until the swap to the inert
                        // block reaches the client.
                        RMHelpers.SendPacketSpellEffectBlockPos(byPlayer.Entity.World, blockSel.Position, 2, EParticleSpellEffects.rust.ToString());
                    }
                    if (byPlayer.Entity.World.Side.IsServer()){
                        MeditationInsightDiscovery.AddMagicalTraitForResearchedMaxMana(byPlayer, true, 0); //display as new
                        // Reads the list of trait names the player has researched. If the
                        // attribute is missing the result is null, and the achievement check is
                        // skipped.
                        string[] extraResearchedMaxManaTraits = byPlayer.Entity.WatchedAttributes.GetStringArray("extraResearchedMaxManaTraits");
                        if (extraResearchedMaxManaTraits != null){
                            // The achievement needs all 64 names present: numbers 1 to 16 for each
                            // of monolith, spire, marker and pylon. A single missing name skips
                            // the unlock.
                            if (extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmonolith1.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmonolith2.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmonolith3.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmonolith4.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmonolith5.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmonolith6.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmonolith7.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmonolith8.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmonolith9.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmonolith10.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmonolith11.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmonolith12.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmonolith13.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmonolith14.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmonolith15.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmonolith16.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientspire1.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientspire2.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientspire3.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientspire4.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientspire5.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientspire6.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientspire7.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientspire8.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientspire9.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientspire10.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientspire11.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientspire12.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientspire13.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientspire14.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientspire15.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientspire16.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmarker1.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmarker2.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmarker3.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmarker4.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmarker5.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmarker6.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmarker7.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmarker8.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmarker9.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmarker10.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmarker11.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmarker12.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmarker13.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmarker14.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmarker15.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientmarker16.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientpylon1.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientpylon2.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientpylon3.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientpylon4.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientpylon5.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientpylon6.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientpylon7.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientpylon8.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientpylon9.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientpylon10.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientpylon11.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientpylon12.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientpylon13.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientpylon14.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientpylon15.ToString()) && extraResearchedMaxManaTraits.Contains(EMagicalTraits.researchancientpylon16.ToString())){
                                // Reached every time a trait is granted while all 64 are present,
                                // not only the first time the set becomes complete.
                                RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(byPlayer.Entity.World, byPlayer.Entity, EAchievementTriggers.achievementmeditationinsightancientartifactscomplete.ToString(), true);
                            }
                        }
                        // CodeWithPart replaces the second code part. A code A-B-C becomes
                        // A-inert-C, and that variant's path makes later look ticks stop at the
                        // early return.
                        Block block = byPlayer.Entity.World.GetBlock(CodeWithPart("inert", 1));
                        // Only the server swaps the block, so the change reaches clients through
                        // normal block sync. The studied variant disappears from the world.
                        byPlayer.Entity.World.BlockAccessor.SetBlock(block.Id, blockSel.Position);
                    }
                    // Runs on both sides once the threshold has passed, so the block at that
                    // position is redrawn.
                    byPlayer.Entity.World.BlockAccessor.MarkBlockDirty(blockSel.Position);
                }
            }
            // Reached on every path that did not return early, including the case where the trait
            // is already known, so the timer and flag persist into the next tick.
            meditationTimersByPlayer[byPlayer.PlayerUID] = MeditationInsightResearchTimer;
            meditationParticlesByPlayer[byPlayer.PlayerUID] = MeditationInsightResearchTimerSpawnParticles;
        }
        /// <summary>
        /// Charged variants get a highlight with components 0, 255, 255 and alpha 1. All other
        /// variants get zero colour components with alpha 1.
        /// </summary>
        public override Vec4f GetSelectionColor(ICoreClientAPI capi, BlockPos pos)
        {
            if (Code.Path.Contains("-charged"))
            {
                return new Vec4f(0f, 255f, 255f, 1);
            }
            return new Vec4f(0f, 0f / 255f, 0f / 255f, 1);
        }
        /// <summary>
        /// Returns a fixed packed colour, switched to a second fixed value when the mod config
        /// enables colorblind mode. Position plays no part.
        /// </summary>
        public override int GetColor(ICoreClientAPI capi, BlockPos pos)
        {
            var gotcolor = 34559;
            if (DravoLor.config.COLORBLIND_MODE == true){
                gotcolor = 9080652;
            }
            return gotcolor;
        }
        /// <summary>
        /// Has three outcomes. Inert and permanent variants return the artifact and then run the
        /// base break. Other variants broken by a player roll loot on a pickaxe and are then
        /// removed. Other variants broken without a player are neither looted nor removed here.
        /// </summary>
        public override void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1f)
        {
            if (Code.Path.Contains("-inert-") || Code.Path.Contains("-permanent-")){
                if (Code.Path.Contains("-inert-")){
                    // The inert variant drops a block looked up by its own path under the
                    // "dravolor" domain, so it comes back as itself.
                    Block blank = world.GetBlock(new AssetLocation("dravolor:" + Code.Path));
                    world.SpawnItemEntity(new ItemStack(blank, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5), null);
                }
                if (Code.Path.Contains("-permanent-")){
                    // A permanent variant drops the inert form of the same artifact plus one
                    // vanilla rusty gear.
                    Block blank1 = world.GetBlock(CodeWithPart("inert", 1));
                    world.SpawnItemEntity(new ItemStack(blank1, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5), null);
                    Item blank2 = world.GetItem(new AssetLocation("game:" + "gear-rusty"));
                    world.SpawnItemEntity(new ItemStack(blank2, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5), null);
                }
                // The base break runs only in this branch. The loot branch below clears the block
                // itself instead.
                base.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier);
            }
            else if (byPlayer != null){
                // Only a pickaxe rolls loot. Any other tool still destroys the block below, but
                // yields nothing.
                if (byPlayer.InventoryManager.ActiveTool == EnumTool.Pickaxe){
                    // Rand.Next(1, 101) yields 1 to 100, so 85 or more is 16 chances in 100 for a
                    // magic armour roll.
                    if(world.Rand.Next(1,101) >= 85){
                        string magicDesc = "maxmana";
                        // Rand.Next(1, 9) yields 1 to 8, each mapped by the switch to a stat
                        // suffix. For example, 2 gives "manaregen" and 8 gives "runspeed".
                        int mdInt = world.Rand.Next(1, 9);
                        if (mdInt > 8){
                            mdInt = 0;
                        }
                        switch (mdInt){
                            case 0:
                                magicDesc = "maxmana";
                                break;
                            case 1:
                                magicDesc = "maxmana";
                                break;
                            case 2:
                                magicDesc = "manaregen";
                                break;
                            case 3:
                                magicDesc = "manacost";
                                break;
                            case 4:
                                magicDesc = "casttime";
                                break;
                            case 5:
                                magicDesc = "duration";
                                break;
                            case 6:
                                magicDesc = "damage";
                                break;
                            case 7:
                                magicDesc = "stats";
                                break;
                            case 8:
                                magicDesc = "runspeed";
                                break;
                        }
                        // One roll, used by whichever artifact kind matches. Of 100 values: 92 to
                        // 100 (9) give tier 3, 77 to 91 (15) tier 2, 52 to 76 (25) tier 1, and 1
                        // to 51 nothing. A roll of 80 on a spire with "damage" gives
                        // "armorneck-tier2-eldrathium-damage".
                        int armorForMagic = world.Rand.Next(1, 101);
                        if (Code.Path.Contains("magicstationancientspire-")){
                            if (armorForMagic >= 92){
                                Item blank3 = world.GetItem(new AssetLocation("dravolor:" + "armorneck-tier3-eldrathium-" + magicDesc));
                                world.SpawnItemEntity(new ItemStack(blank3, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5), null);
                            }
                            else if (armorForMagic >= 77){
                                Item blank4 = world.GetItem(new AssetLocation("dravolor:" + "armorneck-tier2-eldrathium-" + magicDesc));
                                world.SpawnItemEntity(new ItemStack(blank4, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5), null);
                            }
                            else if (armorForMagic >= 52){
                                Item blank5 = world.GetItem(new AssetLocation("dravolor:" + "armorneck-tier1-eldrathium-" + magicDesc));
                                world.SpawnItemEntity(new ItemStack(blank5, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5), null);
                            }
                        }
                        // Monoliths use the same tier thresholds but drop waist armour.
                        if (Code.Path.Contains("magicstationancientmonolith-")){
                            if (armorForMagic >= 92){
                                Item blank6 = world.GetItem(new AssetLocation("dravolor:" + "armorwaist-tier3-eldrathium-" + magicDesc));
                                world.SpawnItemEntity(new ItemStack(blank6, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5), null);
                            }
                            else if (armorForMagic >= 77){
                                Item blank7 = world.GetItem(new AssetLocation("dravolor:" + "armorwaist-tier2-eldrathium-" + magicDesc));
                                world.SpawnItemEntity(new ItemStack(blank7, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5), null);
                            }
                            else if (armorForMagic >= 52){
                                Item blank8 = world.GetItem(new AssetLocation("dravolor:" + "armorwaist-tier1-eldrathium-" + magicDesc));
                                world.SpawnItemEntity(new ItemStack(blank8, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5), null);
                            }
                        }
                        // Pylons drop arm armour with the same thresholds.
                        if (Code.Path.Contains("magicstationancientpylon-")){
                            if(armorForMagic >= 92){
                                Item blank9 = world.GetItem(new AssetLocation("dravolor:" + "armorarm-tier3-eldrathium-" + magicDesc));
                                world.SpawnItemEntity(new ItemStack(blank9, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5), null);
                            }
                            else if(armorForMagic >= 77){
                                Item blank10 = world.GetItem(new AssetLocation("dravolor:" + "armorarm-tier2-eldrathium-" + magicDesc));
                                world.SpawnItemEntity(new ItemStack(blank10, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5), null);
                            }
                            else if(armorForMagic >= 52){
                                Item blank11 = world.GetItem(new AssetLocation("dravolor:" + "armorarm-tier1-eldrathium-" + magicDesc));
                                world.SpawnItemEntity(new ItemStack(blank11, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5), null);
                            }
                        }
                        // Markers use exactly the same arm armour codes as pylons.
                        if (Code.Path.Contains("magicstationancientmarker-")){
                            if(armorForMagic >= 92){
                                Item blank9 = world.GetItem(new AssetLocation("dravolor:" + "armorarm-tier3-eldrathium-" + magicDesc));
                                world.SpawnItemEntity(new ItemStack(blank9, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5), null);
                            }
                            else if(armorForMagic >= 77){
                                Item blank10 = world.GetItem(new AssetLocation("dravolor:" + "armorarm-tier2-eldrathium-" + magicDesc));
                                world.SpawnItemEntity(new ItemStack(blank10, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5), null);
                            }
                            else if(armorForMagic >= 52){
                                Item blank11 = world.GetItem(new AssetLocation("dravolor:" + "armorarm-tier1-eldrathium-" + magicDesc));
                                world.SpawnItemEntity(new ItemStack(blank11, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5), null);
                            }
                        }
                    }
                    // The scroll tiers exclude each other: 95 to 100 (6 in 100) give tier 3, 85 to
                    // 94 (10) tier 2, 70 to 84 (15) tier 1.
                    int generalLoot = world.Rand.Next(1, 101);
                    if (generalLoot >= 95){
                        Item blank12 = world.GetItem(new AssetLocation("dravolor:" + "runicscroll-tier3"));
                        world.SpawnItemEntity(new ItemStack(blank12, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5), null);
                    }
                    else if (generalLoot >= 85){
                        Item blank13 = world.GetItem(new AssetLocation("dravolor:" + "runicscroll-tier2"));
                        world.SpawnItemEntity(new ItemStack(blank13, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5), null);
                    }
                    else if (generalLoot >= 70){
                        Item blank14 = world.GetItem(new AssetLocation("dravolor:" + "runicscroll-tier1"));
                        world.SpawnItemEntity(new ItemStack(blank14, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5), null);
                    }
                    int resourcesT1 = world.Rand.Next(1, 101);
                    // Rand.Next(1, 3) gives 1 or 2, but only the arcanus drop uses this count.
                    // Chimerite and etherium always drop one.
                    int resourcesT1amount = world.Rand.Next(1, 3);
                    // Chimerite on 90 to 100 (11 in 100), etherium on 70 to 89 (20), arcanus on 30
                    // to 69 (40). Below 30 this table gives nothing.
                    if(resourcesT1 >= 90){
                        Item blank15 = world.GetItem(new AssetLocation("dravolor:" + "chimerite-normal"));
                        world.SpawnItemEntity(new ItemStack(blank15, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5), null);
                    }
                    else if(resourcesT1 >= 70){
                        Item blank16 = world.GetItem(new AssetLocation("dravolor:" + "etherium-normal"));
                        world.SpawnItemEntity(new ItemStack(blank16, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5), null);
                    }
                    else if(resourcesT1 >= 30){
                        Item blank17 = world.GetItem(new AssetLocation("dravolor:" + "arcanus-normal"));
                        world.SpawnItemEntity(new ItemStack(blank17, resourcesT1amount), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5), null);
                    }
                    int resourcesT1gems = world.Rand.Next(1, 101);
                    // Moonstone on 96 to 100 (5 in 100), bloodstone on 92 to 95 (4).
                    if(resourcesT1gems >= 96){
                        Item blank18 = world.GetItem(new AssetLocation("dravolor:" + "moonstone"));
                        world.SpawnItemEntity(new ItemStack(blank18, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5), null);
                    }
                    else if(resourcesT1gems >= 92){
                        Item blank19 = world.GetItem(new AssetLocation("dravolor:" + "bloodstone"));
                        world.SpawnItemEntity(new ItemStack(blank19, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5), null);
                    }
                    int resourcesT2 = world.Rand.Next(1, 101);
                    int resourcesT2amount = world.Rand.Next(1, 3);
                    // 95 to 100, so 6 chances in 100, for one or two crystallized memories.
                    if(resourcesT2 >= 95){
                        Item blank20 = world.GetItem(new AssetLocation("dravolor:" + "crystallizedmemories"));
                        world.SpawnItemEntity(new ItemStack(blank20, resourcesT2amount), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5), null);
                    }
                    int resourcesT3 = world.Rand.Next(1, 101);
                    Item blank21 = world.GetItem(new AssetLocation("dravolor:" + "enchantedstone"));
                    // Enchanted stone drops on every pickaxe break, in a stack of 4 to 16 because
                    // Next's upper bound is exclusive.
                    world.SpawnItemEntity(new ItemStack(blank21, world.Rand.Next(4, 17)), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5), null);
                    // Tiers that exclude each other on a separate roll: xegonite on 80 to 100 (21
                    // in 100), astralith on 60 to 79, netherite on 40 to 59, each 2 to 8 items.
                    // Abysium on 30 to 39 gives 1 to 4 items.
                    if(resourcesT3 >= 80){
                        Item blank22 = world.GetItem(new AssetLocation("dravolor:" + "xegonite"));
                        world.SpawnItemEntity(new ItemStack(blank22, world.Rand.Next(2, 9)), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5), null);
                    }
                    else if(resourcesT3 >= 60){
                        Item blank23 = world.GetItem(new AssetLocation("dravolor:" + "astralith"));
                        world.SpawnItemEntity(new ItemStack(blank23, world.Rand.Next(2, 9)), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5), null);
                    }
                    else if(resourcesT3 >= 40){
                        Item blank24 = world.GetItem(new AssetLocation("dravolor:" + "netherite"));
                        world.SpawnItemEntity(new ItemStack(blank24, world.Rand.Next(2, 9)), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5), null);
                    }
                    else if(resourcesT3 >= 30){
                        Item blank25 = world.GetItem(new AssetLocation("dravolor:" + "abysium"));
                        world.SpawnItemEntity(new ItemStack(blank25, world.Rand.Next(1, 5)), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5), null);
                    }
                    int scrollLoot = world.Rand.Next(1, 101);
                    // Eleven chances in 100. The candidates are rebuilt on each break from every
                    // tier-1 spell in the global dictionary.
                    if (scrollLoot >= 90){
                        Dictionary<string, SpellBase> listofscrolls = new Dictionary<string, SpellBase>();
                        foreach (string collectedSpell in DravoLor.FullSpellDictionary.Keys){
                            if(DravoLor.FullSpellDictionary.Keys != null){
                                if (!listofscrolls.ContainsKey(collectedSpell)){
                                    if(DravoLor.FullSpellDictionary[collectedSpell].Tier == 1){
                                        listofscrolls.Add(collectedSpell, DravoLor.FullSpellDictionary[collectedSpell]);
                                    }
                                }
                            }
                        }
                        // With no tier-1 spells there is no scroll. Otherwise an index in 0 to
                        // Count-1 picks one spell uniformly, and its key completes the item code.
                        if(listofscrolls.Count >= 1){
                            int listofscrollsInt = world.Rand.Next(0, listofscrolls.Count);
                            Item blank26 = world.GetItem(new AssetLocation("dravolor:" + "toolspellscroll-" + listofscrolls.ElementAt(listofscrollsInt).Key));
                            world.SpawnItemEntity(new ItemStack(blank26, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5), null);
                        }
                    }
                    // Four independent rolls, each 5 chances in 100 (96 to 100), so a single break
                    // can yield any number of the four transmog stones.
                    int transmogLoot1 = world.Rand.Next(1, 101);
                    if (transmogLoot1 >= 96){
                        Item blank27 = world.GetItem(new AssetLocation("dravolor:" + "tooltransmogstone-staffshape"));
                        world.SpawnItemEntity(new ItemStack(blank27, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5), null);
                    }
                    int transmogLoot2 = world.Rand.Next(1, 101);
                    if (transmogLoot2 >= 96){
                        Item blank28 = world.GetItem(new AssetLocation("dravolor:" + "tooltransmogstone-staffcolor"));
                        world.SpawnItemEntity(new ItemStack(blank28, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5), null);
                    }
                    int transmogLoot3 = world.Rand.Next(1, 101);
                    if (transmogLoot3 >= 96){
                        Item blank29 = world.GetItem(new AssetLocation("dravolor:" + "tooltransmogstone-magearmorshape"));
                        world.SpawnItemEntity(new ItemStack(blank29, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5), null);
                    }
                    int transmogLoot4 = world.Rand.Next(1, 101);
                    if (transmogLoot4 >= 96){
                        Item blank30 = world.GetItem(new AssetLocation("dravolor:" + "tooltransmogstone-magearmorcolor"));
                        world.SpawnItemEntity(new ItemStack(blank30, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5), null);
                    }
                    int familiarLoot = world.Rand.Next(1, 201);
                    // Rand.Next(1, 201) yields 1 to 200, so 2 in 200, that is 1 in 100, tries a
                    // familiar drop.
                    if (familiarLoot <= 2){
                        RunAttemptToDropFamiliar(pos);
                    }
                    int basicwandLoot = world.Rand.Next(1, 101);
                    // Six chances in 100 for a stone basic wand.
                    if(basicwandLoot >= 95){
                        Item blank31 = world.GetItem(new AssetLocation("dravolor:" + "toolbasicwand-stone-magiciansbrick0"));
                        world.SpawnItemEntity(new ItemStack(blank31, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5), null);
                    }
                }
                // Runs for every player break of a non-inert, non-permanent variant whatever the
                // tool. Setting block id 0 clears the position.
                SpawnBlockBrokenParticles(pos);
                world.BlockAccessor.SetBlock(0, pos);
            }
        }
        /// <summary>
        /// Builds the text shown when looking at the placed block: mining tier, then each
        /// behaviour's text, then one line per matching state. TrimEnd strips the trailing blank
        /// lines.
        /// </summary>
        public override string GetPlacedBlockInfo(IWorldAccessor world, BlockPos pos, IPlayer forPlayer)
        {
            StringBuilder dsc = new StringBuilder();

            // Mining tier info appears only when a tier is required.
            if (RequiredMiningTier > 0)
            {
                AddMiningTierInfo(dsc);
                dsc.AppendLine("\n");
            }

            foreach (BlockBehavior behavior in BlockBehaviors)
            {
                dsc.Append(behavior.GetPlacedBlockInfo(world, pos, forPlayer));
            }
            // These three checks are independent, so a code path containing several of the markers
            // gets several lines.
            if (Code.Path.Contains("-unstable-")){
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-ancientartifact-thisistoounstabletomeditatewith"));
            }
            if (Code.Path.Contains("-inert-")){
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-ancientartifact-thisisashellofitsformerself"));
            }
            if (Code.Path.Contains("-permanent-")){
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-ancientartifact-thisresonateswiththerust"));
            }
            return dsc.ToString().TrimEnd();
        }
        /// <summary>
        /// Picks a random familiar name and tries to drop it. The name dictionary needs at least
        /// one entry, because ElementAt(familiarLoot2 - 1) indexes it directly.
        /// </summary>
        protected void RunAttemptToDropFamiliar(BlockPos pos){
            // The roll is 1 to Count. With 5 names, Next(1, 6) yields 1 to 5, which maps to
            // positions 0 to 4.
            int familiarLoot2 = api.World.Rand.Next(1, DravoLor.NamesForUnlockedPets.Keys.Count + 1);
            int familiarLootPlus = DravoLor.NamesForUnlockedPets.Keys.Count;
            if(familiarLoot2 > familiarLootPlus){
                familiarLoot2 = 1;
            }
            string creatureIn = DravoLor.NamesForUnlockedPets.ElementAt(familiarLoot2 - 1).Key;
            if (DravoLor.NamesForUnlockedPets.ContainsKey(creatureIn)){
                AttemptToDropFamiliar(creatureIn, pos);
            }
        }
        /// <summary>
        /// The item code is "dravolor:itementityfamiliar-" plus the name. An unknown name gives a
        /// null item and no drop.
        /// </summary>
        protected void AttemptToDropFamiliar(string creatureIn, BlockPos pos){
            Item block = api.World.GetItem(new AssetLocation("dravolor:" + "itementityfamiliar-" + creatureIn));
            if (block != null){
                ItemStack itstack = new ItemStack(block, 1);
                // Spawns at the block's corner coordinates from ToVec3d, unlike the other drops,
                // which use the block centre with +0.5 offsets.
                api.World.SpawnItemEntity(itstack, pos.ToVec3d());
            }
        }
    }
}
