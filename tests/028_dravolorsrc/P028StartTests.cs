/*
 * Starts the DravoLor mod system in a test host that runs a server and a client together, then
 * drives it through joins, spawns, leaves, frame ticks and hotbar input. Every test builds its own
 * host through Start and disposes it when done. The assertions read back registries, DravoLor's
 * static spell, recipe and config tables, player and entity watched attributes, the hub's packet
 * log and the host's error list. Two tests work on the client's Harmony-patched hotbar and
 * player-control code.
 */
using System.Linq;
using dravolor.src;
using dravolor.src.client.renderer;
using dravolor.src.common.entity.aitask;
using dravolor.src.common.entitybehavior;
using dravolor.src.common.item;
using dravolor.src.common.item.tool.spellcasting;
using dravolor.src.system.craftingtables.thaumicworkbench.inventory;
using dravolor.src.system.enums;
using dravolor.src.system.enums.magicsystem;
using HarmonyLib;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.Client.NoObf;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P028
{
    /// <summary>The main ModSystem DravoLor as the start joins it: its registrations, tables, join and leave
    /// handlers, entity hooks and the two client Harmony patches.</summary>
    public class P028StartTests
    {
        /// <summary>
        /// Both hub sides must hold this channel, and the join test builds its expected packet log
        /// lines from the same name.
        /// </summary>
        const string Channel = "dravolor-networkchannel";

        /// <summary>
        /// Callers own the returned host and must dispose it, either in a finally block or with
        /// using.
        /// </summary>
        static GameHost Start() => TestHost.Start(typeof(DravoLor), "028_dravolorsrc");

        [Fact]
        public void StartRegistersClassesTablesPatchesAndChannelAndDisposeUnpatches()
        {
            // The host is disposed in finally instead of through using, so that the last assertion
            // runs after disposal and can see whether the patches were removed.
            var host = Start();
            try
            {
                // Server and client each run the start, so every shared registration is checked on
                // both APIs.
                foreach (CoreAPIBase api in new CoreAPIBase[] { host.Server, host.Client })
                {
                    Assert.Equal(typeof(ItemGenericRM), api.Registered.GetItemClass(ItemGenericRM.NAME));
                    Assert.Equal(typeof(EntityBehaviorMagicKnowledgeRM), api.Registered.GetEntityBehaviorClass(EntityBehaviorMagicKnowledgeRM.NAME));
                    // The join test reads the player's inventory back under this same class name.
                    Assert.Equal(typeof(InventoryPlayerVoidVaultRM), api.Registered.InventoryClassToTypeMapping["voidvault"]);
                    Assert.True(api.RecipeRegistries.ContainsKey("dravolorworkbenchrecipes"));
                }
                // The workbench table is the list of the registry made at the last StartPre (the client's).
                Assert.Same(((RecipeRegistryGeneric<GridRecipe>)host.Client.RecipeRegistries["dravolorworkbenchrecipes"]).Recipes, DravoLor.WorkbenchRecipes);
                // Renderers exist only on the client, so this mapping is checked on one side.
                Assert.Equal(typeof(ChannelingRingRendererRM), host.Client.Registered.EntityRendererClassNameToTypeMapping[ChannelingRingRendererRM.NAME]);
                // AiTaskRegistry is static, so this entry is not tied to either API.
                Assert.Equal(typeof(AiTaskFollowOwnerRM), AiTaskRegistry.TaskTypes[AiTaskFollowOwnerRM.NAME]);
                Assert.True(host.Hub.ServerChannels.ContainsKey(Channel));
                Assert.True(host.Hub.ClientChannels.ContainsKey(Channel));

                // Every spell of a tier table stands in the full table under the same key; the furnace
                // finds each recipe by its Id.
                Assert.True(DravoLor.FullSpellDictionary.Count > 250);
                foreach (var sub in new[] { DravoLor.SubSpellDictionaryTier1Light, DravoLor.SubSpellDictionaryTier2Neutral, DravoLor.SubSpellDictionaryTier3Dark })
                {
                    Assert.NotEmpty(sub);
                    // Assert.Same requires the very object stored in the full table, not an equal
                    // copy.
                    foreach (var (key, spell) in sub) Assert.Same(DravoLor.FullSpellDictionary[key], spell);
                }
                // The furnace table must hold exactly 16 recipes, and each key must match the Id
                // the recipe carries.
                Assert.Equal(16, DravoLor.ArclightFurnaceRecipes.Count);
                foreach (var (key, recipe) in DravoLor.ArclightFurnaceRecipes) Assert.Equal(key, recipe.Id);

                // The Harmony owner id "dravolor" must appear on both patched client methods.
                Assert.Contains("dravolor", Harmony.GetPatchInfo(AccessTools.Method(typeof(HudHotbar), nameof(HudHotbar.OnMouseWheel))).Owners);
                Assert.Contains("dravolor", Harmony.GetPatchInfo(AccessTools.Method(typeof(SystemPlayerControl), nameof(SystemPlayerControl.OnGameTick))).Owners);
            }
            finally { host.Dispose(); }
            // Once the host is disposed, nothing may remain patched under that owner id.
            Assert.False(Harmony.HasAnyPatches("dravolor"));
        }

        [Fact]
        public void JoiningPlayerGetsBehavioursConfigPacketsAndVoidVault()
        {
            using var host = Start();
            // The log is cleared so the packet checks below only see what the join itself sends.
            host.Hub.Log.Clear();
            // A mana cost of 0 set on the server reaches the client, which copies it into the shared config.
            DravoLor.configSpell.SUMMONOBJECTHOE1_BASE_MANACOST = 0;
            // Join runs the server join handlers and returns only after the client has received
            // the login packets, as the next assertion depends on.
            var player = host.Join("Mage");
            Assert.Equal(0, DravoLor.configSpell.SUMMONOBJECTHOE1_BASE_MANACOST);

            // The server's player entity and the client's own player entity must each carry all
            // five behaviours.
            foreach (var entity in new EntityPlayer[] { player.Entity, host.Client.WorldImpl.Player.Entity })
            {
                Assert.NotNull(entity.GetBehavior<EntityBehaviorMagicKnowledgeRM>());
                Assert.NotNull(entity.GetBehavior<EntityBehaviorBuffSystemRM>());
                Assert.NotNull(entity.GetBehavior<EntityBehaviorPetSystemRM>());
                Assert.NotNull(entity.GetBehavior<EntityBehaviorMagicParticlesRM>());
                Assert.NotNull(entity.GetBehavior<EntityBehaviorMagicalUnderstandingsRM>());
            }
            // The headless behaviour is checked only on the client entity.
            Assert.NotNull(host.Client.WorldImpl.Player.Entity.GetBehavior<EntityBehaviorPlayerHeadlessRM>());
            Assert.IsType<InventoryPlayerVoidVaultRM>(player.InventoryManager.GetOwnInventory("voidvault"));

            // There are nine general settings packets, each logged as "server->client", the
            // channel name and then the packet type name.
            foreach (var packet in new[] { "General", "ItemBlock", "RustMage", "RitualWorldMagic", "Spellforge", "Oculus", "Magitrix", "Gateway", "ManaInfusion" })
                Assert.Contains($"server->client {Channel} PCSyncConfigsAtLoginSettings{packet}", host.Hub.Log);
            // There are seven spell config packets, which use the same log format under a separate
            // name prefix.
            foreach (var packet in new[] { "GlobalBuffDebuff", "Innate", "General", "Evocation", "Alteration", "Incantation", "Conjuration" })
                Assert.Contains($"server->client {Channel} PCSyncSpellConfigsAtLoginSettings{packet}", host.Hub.Log);
            Assert.Empty(host.AllErrors);

            // A second join event adds no second copy of a behaviour.
            host.Server.EventImpl.TriggerPlayerJoin(player);
            // OfType counts behaviour instances, so Single fails if the repeated join event
            // attached a second copy.
            Assert.Single(player.Entity.Behaviors.OfType<EntityBehaviorBuffSystemRM>());
        }

        [Fact]
        public void MasteryWaitsForItsPrerequisiteAndUnlocksWithIt()
        {
            using var host = Start();
            var player = host.Join("Mage").Entity;
            var understandings = player.GetBehavior<EntityBehaviorMagicalUnderstandingsRM>();

            // DravoLor's prerequisite table: fire mastery needs fire; fire needs nothing.
            understandings.AddUnderstandingProgress(player, EMagicalUnderstanding.FireMastery, 150f);
            // The 150 added is capped at 100, and the progress is kept even though the
            // prerequisite is still missing.
            Assert.Equal(100f, understandings.GetUnderstandingProgress(player, EMagicalUnderstanding.FireMastery));
            // Full progress alone does not grant the mastery while Fire is not yet understood.
            Assert.False(understandings.HasUnderstanding(player, EMagicalUnderstanding.FireMastery));

            understandings.AddUnderstandingProgress(player, EMagicalUnderstanding.Fire, 100f);
            Assert.True(understandings.HasUnderstanding(player, EMagicalUnderstanding.Fire));
            // No new progress is added here; completing Fire is enough to unlock the mastery with
            // the 100 it already holds.
            Assert.True(understandings.HasUnderstanding(player, EMagicalUnderstanding.FireMastery));
            // ElementalMastery received no progress at all, so it stays locked.
            Assert.False(understandings.HasUnderstanding(player, EMagicalUnderstanding.ElementalMastery));
        }

        [Fact]
        public void SpawnedCreatureGetsSpecialStatusOnlyWhenMarked()
        {
            using var host = Start();
            // Three wolves are spawned: one carrying a crowd-control timer, one flagged as a spell
            // duplicate, and one with neither.
            var marked = new EntityAgent { Code = new AssetLocation("game:wolf") };
            marked.WatchedAttributes.SetInt("entity-watchedattribute-specialstatus-crowdcontrol-timer_rm", 5);
            var duplicate = new EntityAgent { Code = new AssetLocation("game:wolf") };
            duplicate.WatchedAttributes.SetBool("entity-watchedattribute-spellduplicate-isaduplicate_rm", true);
            var plain = new EntityAgent { Code = new AssetLocation("game:wolf") };
            foreach (var e in new[] { marked, duplicate, plain }) host.Server.WorldImpl.SpawnEntity(e);

            Assert.NotNull(marked.GetBehavior<EntityBehaviorSpecialStatusEffectRM>());
            Assert.NotNull(duplicate.GetBehavior<EntityBehaviorSpecialStatusEffectRM>());
            Assert.Null(plain.GetBehavior<EntityBehaviorSpecialStatusEffectRM>());
            // Even the unmarked creature gets the buff and particle behaviours.
            Assert.NotNull(plain.GetBehavior<EntityBehaviorBuffSystemRM>());
            Assert.NotNull(plain.GetBehavior<EntityBehaviorMagicParticlesRM>());

            host.Server.EventImpl.TriggerEntitySpawn(marked);
            // Firing the spawn event again must not attach a second special status behaviour.
            Assert.Single(marked.Behaviors.OfType<EntityBehaviorSpecialStatusEffectRM>());
        }

        [Fact]
        public void LeavingPlayerTakesOnlyAnActivePetAlongAndKeepsItsBuffs()
        {
            using var host = Start();
            var player = host.Join("Mage");
            var pet = new EntityAgent { Code = new AssetLocation("game:wolf") };
            host.Server.WorldImpl.SpawnEntity(pet);
            // Mage's pet link points at the wolf, but the link is marked inactive for now.
            player.Entity.WatchedAttributes.SetLong("player-watchedattributes-pet-entityid_rm", pet.EntityId);
            player.Entity.WatchedAttributes.SetBool("player-watchedattributes-pet-isactive_rm", false);
            var other = host.Join("Other");
            // Other points at the same wolf without setting any active flag, so its leaving must
            // spare the pet.
            other.Entity.WatchedAttributes.SetLong("player-watchedattributes-pet-entityid_rm", pet.EntityId);

            // Active buffs are kept for the next login: an endless one as -1, a timed one with its time left,
            // an expired one not at all.
            var timed = DravoLor.FullSpellDictionary.Where(p => p.Value.BuffDurationType == EnumBuffDurationType.timed).Select(p => p.Key).Take(2).ToArray();
            var watched = player.Entity.WatchedAttributes;
            long now = player.Entity.World.ElapsedMilliseconds;
            // Worked example: stoneskin2 is endless and should save as -1. timed[0] expires 12500
            // ms after now and should save as 12.5 seconds. timed[1] expired 1 ms ago and should
            // be dropped.
            foreach (var id in new[] { "stoneskin2", timed[0], timed[1] }) watched.SetBool("effectactive-" + id, true);
            watched.SetBool("infiniteeffect-stoneskin2", true);
            watched.SetLong("effectexpiration-" + timed[0], now + 12500);
            watched.SetLong("effectexpiration-" + timed[1], now - 1);

            host.Leave("Other");
            Assert.True(pet.Alive);
            // Only after the link is marked active does Mage's leaving remove the wolf.
            player.Entity.WatchedAttributes.SetBool("player-watchedattributes-pet-isactive_rm", true);
            host.Leave("Mage");
            Assert.False(pet.Alive);
            // Names and durations are parallel ';'-separated lists, so each duration is looked up
            // at the index of its name.
            var names = watched.GetString("player-watchedattributes-bufflistname-fromlastlogout_rm").Split(';');
            var durations = watched.GetString("player-watchedattributes-bufflistduration-fromlastlogout_rm").Split(';');
            Assert.Equal(new[] { "-1", "12.5" }, new[] { durations[System.Array.IndexOf(names, "stoneskin2")], durations[System.Array.IndexOf(names, timed[0])] });
            Assert.DoesNotContain(timed[1], names);
        }

        [Fact]
        public void FatigueTakesTheJumpKeyAndGivesItBack()
        {
            using var host = Start();
            var player = host.Join("Mage");
            var controls = host.Client.WorldImpl.Player.Entity.Controls;
            // Space is held through the client's raw key state, which the patched player-control
            // tick reads.
            host.Client.InputImpl.KeyboardKeyStateRaw[(int)GlKeys.Space] = true;
            // One frame tick turns the held key into the jump control.
            host.Tick(host.FrameMs);
            Assert.True(controls.Jump);

            // The flag is set on the server's entity, and one frame later the client's jump
            // control is off.
            player.Entity.WatchedAttributes.SetBool("effectactive-fatigue", true);
            host.Tick(host.FrameMs);
            Assert.False(controls.Jump);

            player.Entity.WatchedAttributes.SetBool("effectactive-fatigue", false);
            // Clearing the flag hands the still-held Space back to the jump control on the next
            // frame.
            host.Tick(host.FrameMs);
            Assert.True(controls.Jump);
            Assert.Empty(host.AllErrors);
        }

        [Fact]
        public void SneakingWheelOnAStaffSelectsTheNextMemorizedSpellAndKeepsTheSlot()
        {
            using var host = Start();
            var player = host.Join("Mage");
            var client = host.Client.WorldImpl.Player;
            var staff = new ItemToolStaffRM { Code = new AssetLocation("dravolor:toolspellcasting-staff-magician-plain") };
            client.InventoryManager.ActiveHotbarSlot.Itemstack = new ItemStack(staff);
            // The memorized spell is stored under the slot2 key, while the selection read back
            // below reports sanctum slot 1.
            client.Entity.WatchedAttributes.SetString("entitybehavior-memorizedspellfromsanctum-slot2-name_rm", "fireball1");
            // Exactly one HudHotbar is loaded, and its patched OnMouseWheel receives the events.
            var hotbar = host.Client.GuiImpl.LoadedGuis.OfType<HudHotbar>().Single();
            int slot = client.InventoryManager.ActiveHotbarSlotNumber;

            // While sneaking with a staff, the wheel picks a spell and leaves the hotbar slot
            // unchanged.
            client.Entity.Controls.Sneak = true;
            hotbar.OnMouseWheel(new MouseWheelEventArgs { delta = -1 });
            Assert.Equal(slot, client.InventoryManager.ActiveHotbarSlotNumber);
            Assert.Equal("fireball1", client.Entity.WatchedAttributes.GetString("entitybehavior-castingtool-currentlyselectedspell-name_rm"));
            Assert.Equal(1, client.Entity.WatchedAttributes.GetInt("entitybehavior-castingtool-currentlyselectedspell-sanctumslot_rm"));

            // Without sneaking, the same wheel event moves the hotbar as usual.
            client.Entity.Controls.Sneak = false;
            hotbar.OnMouseWheel(new MouseWheelEventArgs { delta = -1 });
            Assert.NotEqual(slot, client.InventoryManager.ActiveHotbarSlotNumber);
            Assert.Empty(host.AllErrors);
        }
    }
}
