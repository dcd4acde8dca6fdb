/*
 * Implements a single sneak-activated debug item whose variant is chosen by the code part at index
 * 1 of its item code. The three interact hooks keep the use going only while the player sneaks,
 * and on release the stop hook dispatches to one action method for that variant. The debuff
 * variant is dispatched before the admin check; every other variant requires the holder to be an
 * admin. Actions either write player watched attributes directly, call player entity behaviors,
 * send packets from the client, register rifts through the rift mod system, or spawn a rolled
 * grimoire item entity.
 */
using dravolor.src.client;
using dravolor.src.common.entitybehavior;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.traits;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;


namespace dravolor.src.common.item
{
    public class ItemToolAdminRM : Item
    {
        /// <summary>
        /// Static identifier for this item class, readable without an instance.
        /// </summary>
        public static string NAME { get; } = "ItemToolAdminRM";

        /// <summary>
        /// Watched-attribute keys on the player entity; only the current-mana key is read through
        /// its property below, the others appear as literal strings where used.
        /// </summary>
        protected string CurrentManaTextOnly { get; } = "entitybehavior-resource-currentmana_rm";
        protected string PlayerMaxManaTextOnly { get; } = "entitybehavior-resource-playermaxmana_rm";
        protected string CastingToolCurrentlySelectedSpellNameTextOnly { get; } = "entitybehavior-castingtool-currentlyselectedspell-name_rm";

        /// <summary>
        /// Only one of these is non-null, depending on which side loaded the item, so client-only
        /// and server-only code must check the side before using them.
        /// </summary>
        protected ICoreClientAPI capi;
        protected ICoreServerAPI sapi;

        /// <summary>
        /// Resolved once in OnLoaded; spawning rifts reads the next id from it and writes into its
        /// rift dictionary.
        /// </summary>
        protected ModSystemRifts RiftSys;
        protected ModSystemRiftWeather RiftWeather;

        /// <summary>
        /// Trait helper built with the "none" trait name; the forget action calls it to remove
        /// every magical trait from the player.
        /// </summary>
        public MagicalTraitsRM MagicalTraitRM;

        public ItemToolAdminRM() : base()
        {

        }

        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            // The "as" casts leave the field for the other side null instead of throwing.
            capi = api as ICoreClientAPI;
            sapi = api as ICoreServerAPI;
            
            RiftSys = api.ModLoader.GetModSystem<ModSystemRifts>();
            RiftWeather = api.ModLoader.GetModSystem<ModSystemRiftWeather>();

            MagicalTraitRM = new MagicalTraitsRM(EMagicalTraits.none.ToString());
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            // The item code parts at index 0 and 1 pick the language key, so each tool variant
            // shows its own first tooltip line, followed by a blank line and the shared admin-only
            // line.
            string _FirstCodePart = inSlot.Itemstack.Collectible.FirstCodePart();
            string _LastCodePart = inSlot.Itemstack.Collectible.FirstCodePart(1);
            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + _FirstCodePart + "-" + _LastCodePart + "-1"));
            dsc.AppendLine(Lang.Get(" "));
            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-adminonly"));
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);

            // Only the first event of a use is acted on; repeated events while the button is held
            // fall through with the base handling.
            if (!firstEvent) return;

            // Without sneaking the default handling stays, so the item behaves like a plain item.
            if (!byEntity.Controls.Sneak) return;

            // PreventDefault claims the use so that the step and stop hooks run for this item.
            handling = EnumHandHandling.PreventDefault;
        }

        public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            // Returning false ends the use as soon as sneak is released, so the stop hook then
            // returns early and no action runs.
            if (!byEntity.Controls.Sneak) return false;

            return true;
        }

        public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            // Actions fire on release, and only if the player is still sneaking at that moment.
            if (!byEntity.Controls.Sneak) return;

            if (byEntity is EntityPlayer)
            {
                // The index-1 code part selects the action; each comparison is independent, so
                // exactly one branch matches for a given variant.
                string _FirstCodePart = slot.Itemstack.Collectible.FirstCodePart();
                string _LastCodePart = slot.Itemstack.Collectible.FirstCodePart(1);

                // This branch sits above the admin gate, so it runs for any sneaking player
                // holding the debuff variant.
                if (_LastCodePart == "applydebuffs")
                    RunAdminToolApplyDebuffs((EntityPlayer)byEntity, slot);

                // All variants below here require RMUtilities to report the player as an admin.
                if (!RMUtilities.IsAdmin(((EntityPlayer)byEntity).Player)) { return; }

                if (_LastCodePart == "riftspawner")
                    RunAdminToolSpawnRift((EntityPlayer)byEntity, slot);

                if (_LastCodePart == "maxmana")
                    RunAdminToolMaxMana((EntityPlayer)byEntity, slot);

                if (_LastCodePart == "unlockmagic")
                    RunAdminToolUnlockMagic((EntityPlayer)byEntity, slot);

                if (_LastCodePart == "worldshadereffects")
                    RunWorldShaderEffects((EntityPlayer)byEntity, slot);

                if (_LastCodePart == "unlockallachievements")
                    RunAdminToolUnlockAllAchievements((EntityPlayer)byEntity, slot);

                if (_LastCodePart == "forgetallspells")
                    RunAdminToolForgetAllSpells((EntityPlayer)byEntity, slot);

                if (_LastCodePart == "increasemaxmana")
                    RunAdminToolIncreaseMaxMana((EntityPlayer)byEntity, slot);

                // The trailing digit of the variant name becomes the grimoire tier passed on; tier
                // 4 has no tool variant here.
                if (_LastCodePart == "summongrimoire1")
                    RunOculusCreateGrimoire(byEntity.Api.World, (EntityPlayer)byEntity, 1, ESpellSchool.unknown.ToString(), ESpellNames.nospell.ToString());
                if (_LastCodePart == "summongrimoire2")
                    RunOculusCreateGrimoire(byEntity.Api.World, (EntityPlayer)byEntity, 2, ESpellSchool.unknown.ToString(), ESpellNames.nospell.ToString());
                if (_LastCodePart == "summongrimoire3")
                    RunOculusCreateGrimoire(byEntity.Api.World, (EntityPlayer)byEntity, 3, ESpellSchool.unknown.ToString(), ESpellNames.nospell.ToString());

                if (_LastCodePart == "unlockallunderstandings")
                    RunUnlockAllUnderstandings((EntityPlayer)byEntity, slot);

                if (_LastCodePart == "removeallunderstandings")
                    RunRemoveAllUnderstandings((EntityPlayer)byEntity, slot);
            }
        }

        public override bool OnHeldInteractCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason)
        {
            return base.OnHeldInteractCancel(secondsUsed, slot, byEntity, blockSel, entitySel, cancelReason);
        }

        public override void OnHeldAttackStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, ref EnumHandHandling handling)
        {

        }

        /// <summary>
        /// Returning false from the attack hooks ends any attack use at once, and the empty start
        /// and stop hooks leave left-click with no effect.
        /// </summary>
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

        }

        private void RunAdminToolApplyDebuffs(EntityPlayer playerIn, ItemSlot slot)
        {
            // Applies the disarm debuff to the holder with the value 30 passed through to
            // RMHelpers.
            RMHelpers.ApplySpecificDebuff(ESpellNames.disarm.ToString(), 30, playerIn);
        }

        private void RunAdminToolSpawnRift(EntityPlayer playerIn, ItemSlot slot)
        {
            string _FirstCodePart = slot.Itemstack.Collectible.FirstCodePart();
            string _LastCodePart = slot.Itemstack.Collectible.FirstCodePart(1);

            // Spawns a rift of size 3 at the player's eye that lasts at least 60 in-game hours.
            SpawnRiftAtLocation(playerIn, 3f, 60);

            if (playerIn.World.Side == EnumAppSide.Server)
            {
                if (playerIn.World.Side == EnumAppSide.Server && playerIn != null)
                {
                    // The player lookup is cast to IServerPlayer, which only holds on the server,
                    // hence the side check above.
                    var player = playerIn.World.PlayerByUid(playerIn.PlayerUID) as IServerPlayer;
                    player.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:msg-" + _FirstCodePart + "-" + _LastCodePart + "-riftspawned"), EnumChatType.Notification);
                }
            }
            return;
        }

        public void SpawnRiftAtLocation(EntityPlayer playerIn, float sizeIn, double dieIn)
        {
            // The rift is centred at eye height: the player position plus the local eye offset.
            Vec3d pos = playerIn.Pos.XYZ.Add(playerIn.LocalEyePos);
            float size = sizeIn;

            // Lifetime is measured in in-game total hours: for example, spawned at hour 100 with
            // dieIn 60 and a random draw of 0.5, it dies at 100 + 5 + 60 = 165, so the extra
            // random time is between 0 and 10 hours.
            Rift rift = new Rift()
            {
                RiftId = RiftSys.NextRiftId,
                Position = pos,
                Size = size,
                SpawnedTotalHours = api.World.Calendar.TotalHours,
                DieAtTotalHours = api.World.Calendar.TotalHours + api.World.Rand.NextDouble() * 10 + dieIn                
            };

            // Registering by id replaces any rift already stored under the same id; broadcasting
            // afterwards sends the updated set.
            RiftSys.riftsById[rift.RiftId] = rift;
            RiftSys.BroadCastRifts();
            
            // sapi is null on the client, so the weather change is only triggered on the server.
            if (playerIn.World.Side.IsServer())
            {
                RMHelpers.ServerSideTriggerRiftWeatherChange(sapi);
            }
        }

        private void RunAdminToolForgetAllSpells(EntityPlayer byEntity, ItemSlot slot)
        {
            // Resets unlock state, research ciphers, current, max and researched mana, level
            // experience, achievements and extra trait list back to empty or zero.
            byEntity.WatchedAttributes.SetBool("entitybehavior-player-ismagicunlocked_rm", false);
            byEntity.WatchedAttributes.SetStringArray("entitybehavior-player-knownspellciphersfromresearch_rm", new string[0]);
            byEntity.WatchedAttributes.SetInt(CurrentManaTextOnly, 0);
            byEntity.WatchedAttributes.SetInt("entitybehavior-resource-playermaxmana_rm", 0);
            byEntity.WatchedAttributes.SetInt("entitybehavior-resource-researchedmaxmana_rm", 0);
            byEntity.WatchedAttributes.SetFloat("entitybehavior-resource-currentexptonextmaxmanalevel_rm", 0);
            byEntity.WatchedAttributes.SetStringArray("entitybehavior-player-magicalachievements_rm", new string[0]);
            byEntity.WatchedAttributes.SetStringArray("extraResearchedMaxManaTraits", new string[0]);
            // Marking everything dirty makes the cleared values sync as a whole rather than path
            // by path.
            byEntity.WatchedAttributes.MarkAllDirty();

            // On the client a packet is also sent so the server side gets its own notice of the
            // reset.
            if (byEntity.World.Side == EnumAppSide.Client)
                NetworkHandlerRM.clientChannel.SendPacket(new PCAdminToolPlayerForgetAllSpells());

            // Traits are stored apart from the attributes above, so they are cleared through the
            // helper.
            MagicalTraitRM.RemoveAllMagicalTraits(byEntity);

            if (byEntity.World.Side.IsClient())
            {
                // Iterates over a copy of the loaded GUI list and clears the composers of the mana
                // bar, max-mana experience bar and cast bar HUDs.
                foreach (var gui in capi.Gui.LoadedGuis.ToList())
                {
                    if (gui is HudPlayerManaBarRM)
                        gui.ClearComposers();

                    if (gui is HudPlayerMaxManaExpBarRM)
                        gui.ClearComposers();

                    if (gui is HudPlayerCastBarRM)
                        gui.ClearComposers();
                }
            }            
            // The reset-HUD flag is set last, after the mana values are zeroed, and is marked
            // dirty by path so that only this key is flagged for sync.
            byEntity.WatchedAttributes.SetBool("entity-watchedattributes-resethud_rm", true);
            byEntity.WatchedAttributes.MarkPathDirty("entity-watchedattributes-resethud_rm");
        }

        private void RunAdminToolUnlockMagic(EntityPlayer byEntity, ItemSlot slot)
        {
            // Does nothing when magic is already unlocked, so repeated use cannot rerun the
            // first-time unlock.
            if ((byEntity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") && byEntity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))) { return; }

            // Players without the magic-knowledge behavior are skipped silently.
            if (byEntity.HasBehavior<EntityBehaviorMagicKnowledgeRM>())
            {
                byEntity.GetBehavior<EntityBehaviorMagicKnowledgeRM>().FirstTimeTryToUnlockMagicAdminTool();
            }
        }

        private void RunWorldShaderEffects(EntityPlayer byEntity, ItemSlot slot)
        {
            // The effect is centred on what the player looks at within 4.5 blocks, or on the point
            // 4.5 blocks ahead if nothing is hit.
            Vec3d vecTargeted = RayTraceDestination(byEntity, 4.5f);
            
            Vec4f damageColor = ColorUtil.ToRGBAVec4f(ColorUtil.ToRgba(200, 0, 0, 0));
            Vec4f polyColor = ColorUtil.ToRGBAVec4f(ColorUtil.ToRgba(200, 205, 205, 205));

            // Sends a polymorph-type world shader effect at the target point in the player's
            // dimension, with the two colours built above.
            RMHelpers.SendPacketShaderWorldEffect(byEntity.World, vecTargeted, byEntity.Pos.Dimension, EShaderWorldEffectType.SpellPolymorph, damageColor, polyColor, 3000, 5f, 64);
        }

        protected Vec3d RayTraceDestination(Entity sourceentityIn, float maxDist)
        {
            sourceentityIn.Pos.Yaw = sourceentityIn.Pos.Yaw;
            sourceentityIn.Pos.Pitch = sourceentityIn.Pos.Pitch;
            // The ray starts at the eye and follows the entity's current pitch and yaw.
            Vec3d rayStart = sourceentityIn.Pos.XYZ.Add(sourceentityIn.LocalEyePos);
            float rayDistance = maxDist;
            BlockSelection blockSelection = new BlockSelection();
            EntitySelection entitySelection = new EntitySelection();
            // Blocks in the Meta render pass are passed through; entities count only when alive,
            // interactable or carrying a netCaughtItemCode attribute, and never the source entity
            // itself.
            sourceentityIn.World.RayTraceForSelection(rayStart, sourceentityIn.Pos.Pitch, sourceentityIn.Pos.Yaw, rayDistance, ref blockSelection, ref entitySelection, new BlockFilter((BlockPos pos, Block block) => block == null || block.RenderPass != EnumChunkRenderPass.Meta), new EntityFilter((Entity e) => e.Alive && (e.IsInteractable || e.Properties.Attributes?["netCaughtItemCode"].Exists == true) && e.EntityId != sourceentityIn.EntityId));
            Vec3d _finalEndPos = rayStart;

            // A block hit takes priority over an entity hit; with neither, the end point is
            // maxDist ahead along the view direction.
            if (blockSelection != null)
            {
                _finalEndPos = blockSelection.FullPosition;
            }
            else if (entitySelection != null)
            {
                _finalEndPos = entitySelection.Position;
            }
            else
            {
                _finalEndPos = rayStart.AheadCopy(maxDist, sourceentityIn.Pos.Pitch, sourceentityIn.Pos.Yaw);
            }

            return _finalEndPos;
        }

        private void RunAdminToolMaxMana(EntityPlayer byEntity, ItemSlot slot)
        {
            // Only the client sends the refill request, so on the server this action does nothing
            // and the refill itself comes from the packet's handler.
            if (byEntity.World.Side == EnumAppSide.Client)
                NetworkHandlerRM.clientChannel.SendPacket(new PCAdminToolPlayerManaReplenishToMax());
        }

        private void RunAdminToolIncreaseMaxMana(EntityPlayer byEntity, ItemSlot slot)
        {
            // Players without the magic-knowledge behavior get no change.
            if (byEntity.HasBehavior<EntityBehaviorMagicKnowledgeRM>())
            {
                EntityBehaviorMagicKnowledgeRM _behaviorMagicRM = byEntity.GetBehavior<EntityBehaviorMagicKnowledgeRM>();
                // The experience value is written again before each of the five increase calls, so
                // whatever one call does to it, the next starts from the same large value.
                _behaviorMagicRM.CurrentExpToNextMaxManaLevel = 1000000000000;
                _behaviorMagicRM.IncreasePlayerMaxManaByOne();
                _behaviorMagicRM.CurrentExpToNextMaxManaLevel = 1000000000000;
                _behaviorMagicRM.IncreasePlayerMaxManaByOne();
                _behaviorMagicRM.CurrentExpToNextMaxManaLevel = 1000000000000;
                _behaviorMagicRM.IncreasePlayerMaxManaByOne();
                _behaviorMagicRM.CurrentExpToNextMaxManaLevel = 1000000000000;
                _behaviorMagicRM.IncreasePlayerMaxManaByOne();
                _behaviorMagicRM.CurrentExpToNextMaxManaLevel = 1000000000000;
                _behaviorMagicRM.IncreasePlayerMaxManaByOne();
            }
        }

        public void RunOculusCreateGrimoire(IWorldAccessor worldIn, EntityPlayer playerIn, int grimoiretierIn, string spellschoolIn, string specificspellIn)
        {
            // The "final" values are what gets stored on the grimoire; the "item" values are the
            // base numbers read from the spell dictionary.
            int finalManaCost = 0;
            float finalCastTime = 0;
            float finalDuration = 0;
            float finalDamage = 0;
            float finalStats = 0;
            float finalEffect = 0;
            float finalRange = 0;

            int itemManaCost = 0;
            float itemCastTime = 0;
            float itemDuration = 0;
            float itemDamage = 0;
            float itemStats = 0;
            float itemEffect = 0;
            float itemRange = 0;

            ItemStack stack = new ItemStack();

            // Arrays for Lists

            Array spellnameEnums = Enum.GetValues(typeof(ESpellNames));
            List<string> spellsTier1List = new List<string>();
            List<string> spellsTier2List = new List<string>();
            List<string> spellsTier3List = new List<string>();
            List<string> spellsTier4List = new List<string>();

            foreach (object o in spellnameEnums)
            {
                // Buckets every ESpellNames member that has a lowercase entry in the spell
                // dictionary by its tier, in enum order; tiers other than 1 to 4 are left out.
                if (DravoLor.FullSpellDictionary.ContainsKey(o.ToString().ToLower()))
                {
                    if (DravoLor.FullSpellDictionary[o.ToString()].Tier == 1)
                    {
                        spellsTier1List.Add(o.ToString().ToLower());
                    }
                    if (DravoLor.FullSpellDictionary[o.ToString()].Tier == 2)
                    {
                        spellsTier2List.Add(o.ToString().ToLower());
                    }
                    if (DravoLor.FullSpellDictionary[o.ToString()].Tier == 3)
                    {
                        spellsTier3List.Add(o.ToString().ToLower());
                    }
                    if (DravoLor.FullSpellDictionary[o.ToString()].Tier == 4)
                    {
                        spellsTier4List.Add(o.ToString().ToLower());
                    }
                }
            }

            // Only the branch for the requested tier runs; for a tier outside 1 to 4 the stack
            // stays the parameterless ItemStack and all base values stay zero.
            if (grimoiretierIn == 1)
            {
                var random1 = new Random();
                string[] spelllistarray1 = spellsTier1List.ToArray();
                // Picks one spell uniformly from the tier list; the list must not be empty, since
                // Next(0) returns 0 and reading index 0 of an empty array throws.
                string spellnameselected1 = spelllistarray1.GetValue(random1.Next(spelllistarray1.Length)).ToString();

                // The grimoire item is looked up by the code dravolor:grimoire- followed by
                // the lowercase spell name.
                stack = new ItemStack(playerIn.Api.World.GetItem(new AssetLocation("dravolor:grimoire-" + spellnameselected1.ToString().ToLower())), 1);

                itemManaCost = DravoLor.FullSpellDictionary[spellnameselected1.ToLower()].ManaCost;
                itemCastTime = DravoLor.FullSpellDictionary[spellnameselected1.ToLower()].CastTime;
                itemDuration = DravoLor.FullSpellDictionary[spellnameselected1.ToLower()].Duration;
                itemDamage = DravoLor.FullSpellDictionary[spellnameselected1.ToLower()].Damage;
                itemStats = DravoLor.FullSpellDictionary[spellnameselected1.ToLower()].Stats;
                itemEffect = DravoLor.FullSpellDictionary[spellnameselected1.ToLower()].Effect;
                itemRange = DravoLor.FullSpellDictionary[spellnameselected1.ToLower()].Range;
            }
            if (grimoiretierIn == 2)
            {
                var random2 = new Random();
                string[] spelllistarray2 = spellsTier2List.ToArray();
                string spellnameselected2 = spelllistarray2.GetValue(random2.Next(spelllistarray2.Length)).ToString();

                stack = new ItemStack(playerIn.Api.World.GetItem(new AssetLocation("dravolor:grimoire-" + spellnameselected2.ToString().ToLower())), 1);

                itemManaCost = DravoLor.FullSpellDictionary[spellnameselected2.ToLower()].ManaCost;
                itemCastTime = DravoLor.FullSpellDictionary[spellnameselected2.ToLower()].CastTime;
                itemDuration = DravoLor.FullSpellDictionary[spellnameselected2.ToLower()].Duration;
                itemDamage = DravoLor.FullSpellDictionary[spellnameselected2.ToLower()].Damage;
                itemStats = DravoLor.FullSpellDictionary[spellnameselected2.ToLower()].Stats;
                itemEffect = DravoLor.FullSpellDictionary[spellnameselected2.ToLower()].Effect;
                itemRange = DravoLor.FullSpellDictionary[spellnameselected2.ToLower()].Range;
            }
            if (grimoiretierIn == 3)
            {
                var random3 = new Random();
                string[] spelllistarray3 = spellsTier3List.ToArray();
                string spellnameselected3 = spelllistarray3.GetValue(random3.Next(spelllistarray3.Length)).ToString();

                stack = new ItemStack(playerIn.Api.World.GetItem(new AssetLocation("dravolor:grimoire-" + spellnameselected3.ToString().ToLower())), 1);

                itemManaCost = DravoLor.FullSpellDictionary[spellnameselected3.ToLower()].ManaCost;
                itemCastTime = DravoLor.FullSpellDictionary[spellnameselected3.ToLower()].CastTime;
                itemDuration = DravoLor.FullSpellDictionary[spellnameselected3.ToLower()].Duration;
                itemDamage = DravoLor.FullSpellDictionary[spellnameselected3.ToLower()].Damage;
                itemStats = DravoLor.FullSpellDictionary[spellnameselected3.ToLower()].Stats;
                itemEffect = DravoLor.FullSpellDictionary[spellnameselected3.ToLower()].Effect;
                itemRange = DravoLor.FullSpellDictionary[spellnameselected3.ToLower()].Range;
            }
            if (grimoiretierIn == 4)
            {
                var random4 = new Random();
                string[] spelllistarray4 = spellsTier4List.ToArray();
                string spellnameselected4 = spelllistarray4.GetValue(random4.Next(spelllistarray4.Length)).ToString();

                stack = new ItemStack(playerIn.Api.World.GetItem(new AssetLocation("dravolor:grimoire-" + spellnameselected4.ToString().ToLower())), 1);

                itemManaCost = DravoLor.FullSpellDictionary[spellnameselected4.ToLower()].ManaCost;
                itemCastTime = DravoLor.FullSpellDictionary[spellnameselected4.ToLower()].CastTime;
                itemDuration = DravoLor.FullSpellDictionary[spellnameselected4.ToLower()].Duration;
                itemDamage = DravoLor.FullSpellDictionary[spellnameselected4.ToLower()].Damage;
                itemStats = DravoLor.FullSpellDictionary[spellnameselected4.ToLower()].Stats;
                itemEffect = DravoLor.FullSpellDictionary[spellnameselected4.ToLower()].Effect;
                itemRange = DravoLor.FullSpellDictionary[spellnameselected4.ToLower()].Range;
            }

            // All five variables refer to the same world random generator, so the rolls below are
            // successive draws from one sequence.
            Random _rand1 = worldIn.Rand;
            Random _rand2 = worldIn.Rand;
            Random _rand3 = worldIn.Rand;
            Random _rand4 = worldIn.Rand;
            Random _rand5 = worldIn.Rand;

            // Each rolled value is an integer drawn between base times the low config factor and
            // base times the high factor (upper bound exclusive), then divided by 100; for example
            // base 20 with factors 80 and 120 draws from 1600 to 2399, and a draw of 2099 gives 20
            // for the mana cost (integer arithmetic) and 20.99 for the float stats. The low bound
            // must not exceed the high one, or Next throws.
            finalManaCost = _rand1.Next((int)(itemManaCost * DravoLor.config.OCULUS_GRIMOIRE_CREATION_MANACOST_LOWRNG), (int)(itemManaCost * DravoLor.config.OCULUS_GRIMOIRE_CREATION_MANACOST_HIGHRNG)) / 100;
            finalCastTime = _rand2.Next((int)(itemCastTime * DravoLor.config.OCULUS_GRIMOIRE_CREATION_CASTTIME_LOWRNG), (int)(itemCastTime * DravoLor.config.OCULUS_GRIMOIRE_CREATION_CASTTIME_HIGHRNG)) / 100f;
            finalDuration = _rand3.Next((int)(itemDuration * DravoLor.config.OCULUS_GRIMOIRE_CREATION_DURATION_LOWRNG), (int)(itemDuration * DravoLor.config.OCULUS_GRIMOIRE_CREATION_DURATION_HIGHRNG)) / 100f;
            finalDamage = _rand4.Next((int)(itemDamage * DravoLor.config.OCULUS_GRIMOIRE_CREATION_DAMAGE_LOWRNG), (int)(itemDamage * DravoLor.config.OCULUS_GRIMOIRE_CREATION_DAMAGE_HIGHRNG)) / 100f;
            // Stats, effect and range are copied unchanged from the spell definition without a
            // roll.
            finalStats = itemStats;
            finalEffect = itemEffect;
            finalRange = itemRange;

            // The rolled values are stored as stack attributes, so each spawned grimoire carries
            // its own numbers.
            stack.Attributes.SetInt("itemstack-attribute-grimoire-manacost_rm", finalManaCost);
            stack.Attributes.SetFloat("itemstack-attribute-grimoire-casttime_rm", finalCastTime);
            stack.Attributes.SetFloat("itemstack-attribute-grimoire-duration_rm", finalDuration);
            stack.Attributes.SetFloat("itemstack-attribute-grimoire-damage_rm", finalDamage);
            stack.Attributes.SetFloat("itemstack-attribute-grimoire-stats_rm", finalStats);
            stack.Attributes.SetFloat("itemstack-attribute-grimoire-effect_rm", finalEffect);
            stack.Attributes.SetFloat("itemstack-attribute-grimoire-range_rm", finalRange);

            // Drops the grimoire as an item entity one block above the player's feet.
            worldIn.SpawnItemEntity(stack, new Vec3d(playerIn.Pos.X, playerIn.Pos.Y + 1, playerIn.Pos.Z), null);
        }

        private void RunAdminToolUnlockAllAchievements(EntityPlayer byEntity, ItemSlot slot)
        {
            List<string> _achievementsList = new List<string>();
            // Collects every EAchievementTriggers name, so the whole enum becomes the achievement
            // list.
            Array _achievementEnums = Enum.GetValues(typeof(EAchievementTriggers));

            foreach (object o in _achievementEnums)
            {
                _achievementsList.Add(o.ToString());
            }

            // Replaces the existing list outright, so unlocking twice yields the same contents,
            // and marks only that path dirty for syncing.
            byEntity.WatchedAttributes.SetStringArray("entitybehavior-player-magicalachievements_rm", _achievementsList.ToArray());
            byEntity.WatchedAttributes.MarkPathDirty("entitybehavior-player-magicalachievements_rm");
        }

        private void RunUnlockAllUnderstandings(EntityPlayer playerIn, ItemSlot slot)
        {
            // Delegates to the understandings behavior; players without it are left unchanged.
            if (playerIn.HasBehavior<EntityBehaviorMagicalUnderstandingsRM>())
            {
                EntityBehaviorMagicalUnderstandingsRM _behaviorMagicUnderstandingsRM = playerIn.GetBehavior<EntityBehaviorMagicalUnderstandingsRM>();
                _behaviorMagicUnderstandingsRM.AddAllUnderstandings(playerIn);
            }
        }

        private void RunRemoveAllUnderstandings(EntityPlayer playerIn, ItemSlot slot)
        {
            // Mirror of the unlock action, removing all understandings through the same behavior.
            if (playerIn.HasBehavior<EntityBehaviorMagicalUnderstandingsRM>())
            {
                EntityBehaviorMagicalUnderstandingsRM _behaviorMagicUnderstandingsRM = playerIn.GetBehavior<EntityBehaviorMagicalUnderstandingsRM>();
                _behaviorMagicUnderstandingsRM.RemoveAllUnderstandings(playerIn);
            }
        }
    }
}
