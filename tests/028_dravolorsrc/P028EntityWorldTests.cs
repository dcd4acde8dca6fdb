/*
 * Drives the mod end to end on a test host where the player "Mage" has already joined. It covers
 * gateway storage, damage modifiers, spells, magic unlocking and meditation, buffs, rifts,
 * rituals, companions and golems. Each test builds its own host, registers the blocks and items it
 * needs by their codes, and advances time only with host.Tick, so the asserted values are those
 * after the given span. Where an effect is produced on the server but read on the client, as with
 * meditation research, the blocks are set in both worlds.
 */
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Xunit;
using dravolor.src.common.entity.companion.rockgolem;
using dravolor.src.common.entity.companion;
using dravolor.src.common.entity;
using dravolor.src.common.entitybehavior;
using dravolor.src.common.block.sigil;
using dravolor.src.common.blockentity.sigil;
using dravolor.src.common.item.resource;
using dravolor.src.system.effects;
using dravolor.src.system.enums.companions;
using dravolor.src.system.enums.spells;
using dravolor.src.system.modsystems;
using dravolor.src;

namespace Tests.P028
{
    /// <summary>Starts the part as the start does, with the player "Mage" online (its client is the own one).</summary>
    static class P028EntStart
    {
        /// <summary>
        /// The caller owns the returned host and disposes of it through using.
        /// </summary>
        public static GameHost Host()
        {
            var host = TestHost.Start(typeof(ModSystemGatewaysRM), "028_dravolorsrc");
            host.Join("Mage");
            return host;
        }
    }

    public class P028GatewayTests
    {
        [Fact]
        public void GatewayInventoriesGoIntoTheSaveGameAndComeBack()
        {
            using var host = P028EntStart.Host();
            // The mod system is fetched for TryToGetItemStackAttributes, the lookup that is
            // checked after the reload.
            var gateways = host.Server.ModLoader.GetModSystem<ModSystemGatewaysRM>();
            Assert.NotNull(gateways);
            var keystone = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("dravolor:gatewaykeystone") });
            var pos = new BlockPos(10, 20, 30);
            // A single-slot inventory whose id ends with the position, holding a keystone whose
            // "destination" attribute is traced through save and load.
            var inv = new InventoryGeneric(1, "storedgatewaypedestal-" + pos, host.Server);
            inv[0].Itemstack = new ItemStack(keystone);
            inv[0].Itemstack.Attributes.SetString("destination", "north tower");
            // Replaces the static dictionary the mod system saves from, so the only gateway is the
            // one at (10,20,30).
            DravoLor.FullGatewayDictionary = new Dictionary<BlockPos, InventoryGeneric> { [pos] = inv };

            // Not marked dirty: the world save leaves the save game alone.
            host.Server.EventImpl.TriggerGameWorldSave();
            // No "dravolor-gatewaydata" entry exists yet, because nothing has been marked dirty.
            Assert.Null(host.Server.WorldManager.SaveGame.GetData("dravolor-gatewaydata"));

            // Only after this flag is set does the world-save handler write the entry.
            ModSystemGatewaysRM.MarkGatewayDataDirty();
            host.Server.EventImpl.TriggerGameWorldSave();
            Assert.NotNull(host.Server.WorldManager.SaveGame.GetData("dravolor-gatewaydata"));

            // Cleared so that the dictionary seen next can only come from the save-game-loaded
            // handler.
            DravoLor.FullGatewayDictionary = null;
            host.Server.EventImpl.TriggerSaveGameLoaded();
            var loaded = Assert.Single(DravoLor.FullGatewayDictionary);
            Assert.Equal(pos, loaded.Key);
            Assert.Equal("dravolor:gatewaykeystone", loaded.Value[0].Itemstack.Collectible.Code.ToString());
            // A new BlockPos with the same coordinates finds the entry, so the lookup matches
            // positions by value; an unknown position still returns an attribute tree, whose
            // "destination" is null.
            Assert.Equal("north tower", gateways.TryToGetItemStackAttributes(new BlockPos(10, 20, 30)).GetString("destination"));
            Assert.Null(gateways.TryToGetItemStackAttributes(new BlockPos(1, 2, 3)).GetString("destination"));

            // A player coming back later is sent the gateways as they are now, not as loaded.
            loaded.Value[0].Itemstack.Attributes.SetString("destination", "south gate");
            // After the rejoin the lookup yields "south gate", the value set on the loaded
            // inventory, not the saved "north tower".
            host.Leave("Mage");
            host.Join("Mage");
            Assert.Equal("south gate", gateways.TryToGetItemStackAttributes(pos).GetString("destination"));
        }
    }

    public class P028ElementalDamageTests
    {
        /// <summary>
        /// The creature is weak to fire at x2 and resists water at x0.5, and nature is its strength
        /// element with amount 1; rust appears nowhere, so rust hits pass unchanged.
        /// </summary>
        const string Elements = "{ weaknessElement1RM: 'fire', weaknessAmount1RM: 2, resistanceElement1RM: 'water', resistanceAmount1RM: 0.5, strengthElement1RM: 'nature', strengthAmount1RM: 1 }";

        /// <summary>
        /// A plain EntityAgent with the drone's code, these element attributes and a health
        /// behaviour. The elemental modifier behaviour is not added here, yet the test finds it
        /// present after spawning.
        /// </summary>
        static Vintagestory.API.Common.EntityAgent Creature(GameHost host, string elements = Elements)
        {
            var e = new Vintagestory.API.Common.EntityAgent { Code = new AssetLocation("dravolor:elementaldrone-fire") };
            e.Properties = new Vintagestory.API.Common.Entities.EntityProperties { Code = e.Code, Attributes = Vintagestory.API.Datastructures.JsonObject.FromJson(elements) };
            e.AddBehavior(new Vintagestory.GameContent.EntityBehaviorHealth(e));
            host.Server.WorldImpl.SpawnEntity(e);
            return e;
        }

        /// <summary>
        /// An entity-sourced injury that carries the element the modifiers read.
        /// </summary>
        static dravolor.src.system.effects.ElementalDamageSource Hit(dravolor.src.system.enums.spells.EnumMagicElement element)
            => new dravolor.src.system.effects.ElementalDamageSource { Source = EnumDamageSource.Entity, Type = EnumDamageType.Injury, ElementalType = element };

        [Fact]
        public void WeaknessResistanceAndStrengthChangeTheDamageACreatureTakes()
        {
            using var host = P028EntStart.Host();
            var drone = Creature(host);
            var health = drone.GetBehavior<Vintagestory.GameContent.EntityBehaviorHealth>();
            health.Health = 15;
            Assert.True(drone.HasBehavior<dravolor.src.common.entitybehavior.EntityBehaviorElementalDamageModifiersRM>());

            // Fire 3 x weakness 2 = 6, so health drops from 15 to 9.
            drone.ReceiveDamage(Hit(dravolor.src.system.enums.spells.EnumMagicElement.fire), 3);
            Assert.Equal(9, health.Health);
            host.Tick(600);
            // Water 4 x resistance 0.5 = 2, so health drops from 9 to 7.
            drone.ReceiveDamage(Hit(dravolor.src.system.enums.spells.EnumMagicElement.water), 4);
            Assert.Equal(7, health.Health);
            host.Tick(600);
            // A nature hit on a creature whose strength is nature raises health by the full 5,
            // from 7 to 12.
            drone.ReceiveDamage(Hit(dravolor.src.system.enums.spells.EnumMagicElement.nature), 5);
            Assert.Equal(12, health.Health);
            host.Tick(600);
            // Rust has no modifier here: 12 - 2 = 10.
            drone.ReceiveDamage(Hit(dravolor.src.system.enums.spells.EnumMagicElement.rust), 2);
            Assert.Equal(10, health.Health);

            // A lightning strike on a creature weak to lightning and resisting it: 4 x 2 x 0.5.
            var storm = Creature(host, "{ weaknessElement1RM: 'lightning', weaknessAmount1RM: 2, resistanceElement1RM: 'lightning', resistanceAmount1RM: 0.5, strengthElement1RM: 'none', strengthAmount1RM: 1 }");
            var stormHealth = storm.GetBehavior<Vintagestory.GameContent.EntityBehaviorHealth>();
            stormHealth.Health = 15;
            // This weather source carries no ElementalType, yet its Electricity damage type is
            // handled as lightning, taking health from 15 to 11.
            storm.ReceiveDamage(new DamageSource { Source = EnumDamageSource.Weather, Type = EnumDamageType.Electricity }, 4);
            Assert.Equal(11, stormHealth.Health);
        }

        [Fact]
        public void WornArmorLosesFlatAndRelativeMagicProtectionFromTheirOwnPerTierArrays()
        {
            using var host = P028EntStart.Host();
            var mage = host.Join("Mage").Entity;
            // Flat 1 and relative 0.5 protection; a tier above the armor's loses half the relative value and nothing of the flat one.
            var armor = host.Server.WorldImpl.AddItem(new ItemWearable
            {
                Code = new AssetLocation("dravolor:magicarmor-test"),
                Durability = 1000,
                Attributes = JsonObject.FromJson("{ magicStatModifiers: { flatMagicDamageReduction: 1, relativeMagicProtection: 0.5, magicProtectionTier: 0, perTierRelativeMagicProtectionLoss: [0.5, 0.5], perTierFlatMagicDamageReductionLoss: [0, 0] } }")
            });
            var character = mage.Player.InventoryManager.GetOwnInventory("character");
            // Slots 12, 13 and 14 of the character inventory each get the same armor.
            foreach (int slot in new[] { 12, 13, 14 }) character[slot].Itemstack = new ItemStack(armor);
            var health = mage.GetBehavior<EntityBehaviorHealth>();
            health.Health = 20;

            // (10 - 1) x (1 - 0.25)
            mage.ReceiveDamage(new ElementalDamageSource { Source = EnumDamageSource.Entity, Type = EnumDamageType.Injury, ElementalType = EnumMagicElement.rust, DamageTier = 1 }, 10);
            // 20 - 6.75 = 13.25, compared to 3 decimal places because health is a float.
            Assert.Equal(13.25f, health.Health, 3);
        }

        [Fact]
        public void AManaShieldFocusPaysForAHitWithManaButLetsHealsThrough()
        {
            using var host = P028EntStart.Host();
            var mage = host.Join("Mage").Entity;
            // The mana-shielding focus goes in the left-hand slot, with 50 mana set aside to pay
            // from.
            var focus = host.Server.WorldImpl.AddItem(new dravolor.src.common.item.tool.focus.ItemToolFocusManaShieldingRM { Code = new AssetLocation("dravolor:toolfocus-basic-manashield"), Durability = 100 });
            mage.LeftHandItemSlot.Itemstack = new ItemStack(focus);
            mage.WatchedAttributes.SetInt("entitybehavior-resource-currentmana_rm", 50);
            var health = mage.GetBehavior<Vintagestory.GameContent.EntityBehaviorHealth>();
            health.Health = 10;

            // The 4-point injury is paid from mana one for one: health stays at 10 and mana falls
            // to 46.
            mage.ReceiveDamage(new DamageSource { Source = EnumDamageSource.Entity, Type = EnumDamageType.Injury }, 4);
            Assert.Equal(10, health.Health);
            Assert.Equal(46, mage.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm"));
            host.Tick(600);
            // This plain heal and the elemental heal from a player source both reach health (10 +
            // 3 + 2 = 15) and cost no mana.
            mage.ReceiveDamage(new DamageSource { Source = EnumDamageSource.Internal, Type = EnumDamageType.Heal }, 3);
            host.Tick(600);
            mage.ReceiveDamage(new dravolor.src.system.effects.ElementalDamageSource { Source = EnumDamageSource.Player, Type = EnumDamageType.Heal }, 2);
            Assert.Equal(15, health.Health);
            Assert.Equal(46, mage.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm"));
        }

        [Fact]
        public void ASpellOrbHitsTheCreatureInItsPathWithItsElementButNeverItsCaster()
        {
            using var host = P028EntStart.Host();
            var caster = host.Join("Mage").Entity;
            var drone = Creature(host);
            var health = drone.GetBehavior<Vintagestory.GameContent.EntityBehaviorHealth>();
            health.Health = 15;
            // The drone stands 3 blocks east of the caster, on the orb's path; Pos is copied from
            // ServerPos so that both positions agree.
            drone.ServerPos.SetPos(caster.ServerPos.X + 3, caster.ServerPos.Y, caster.ServerPos.Z);
            drone.Pos.SetFrom(drone.ServerPos);

            var orb = new dravolor.src.common.entity.projectile.EntityProjectileSpellRustOrbRM { Code = new AssetLocation("dravolor:spellrustorb-fire") };
            orb.FiredBy = caster;
            orb.Damage = 3;
            orb.ServerPos.SetFrom(caster.ServerPos);
            // The orb starts at the caster and moves along +X, so it has to pass its caster before
            // it reaches the drone.
            orb.ServerPos.Motion.Set(0.25, 0, 0);
            host.Server.WorldImpl.SpawnEntity(orb);
            // The element comes from the last part of the code, "fire", so the fire-weak drone
            // takes 3 x 2.
            Assert.Equal("fire", orb.Element);

            host.Tick(1000);
            Assert.False(orb.Alive);
            // The drone ends at 15 - 6 = 9, and the caster keeps its 15.
            Assert.Equal(9, health.Health);
            Assert.Equal(15, caster.GetBehavior<Vintagestory.GameContent.EntityBehaviorHealth>().Health);
        }

        [Fact]
        public void ASummonLightOrbLeavesItsLightWhereItHitsAWall()
        {
            using var host = P028EntStart.Host();
            var caster = host.Join("Mage").Entity;
            var world = host.Server.WorldImpl;
            var light = world.AddBlock(new dravolor.src.common.block.spell.BlockSpellSummonLightRM { Code = new AssetLocation("dravolor:spellsummonlight-tier2"), EntityClass = dravolor.src.common.blockentity.spell.BlockEntitySpellSummonLightRM.NAME });
            var stone = world.AddBlock(new Block { Code = new AssetLocation("game:rock-granite") });

            // Casting summonlight1 straight through OnCastStop spawns the single summon-light
            // projectile that is looked up next.
            DravoLor.FullSpellDictionary["summonlight1"].OnCastStop(0f, caster.RightHandItemSlot, caster, null, null, false, false, false, 0f);
            var orb = world.LoadedEntities.Values.OfType<dravolor.src.common.entity.projectile.EntityProjectileSpellSummonLightRM>().Single();
            // The wall goes 4 blocks from the start along the orb's normalized direction, so the
            // flight has to end there.
            var motion = orb.ServerPos.Motion.Clone().Normalize();
            var start = orb.ServerPos.XYZ;
            var wall = start.AddCopy(motion.X * 4, motion.Y * 4, motion.Z * 4).AsBlockPos;
            world.BlockAccessor.SetBlock(stone.BlockId, wall);

            host.Tick(3000);
            Assert.False(orb.Alive);
            // LastFreePos is where the orb was before the hit. The light block and its block
            // entity must stand there, within 2 of the wall, and the wall itself must still be
            // granite.
            var lit = orb.LastFreePos;
            Assert.NotNull(lit);
            Assert.Same(light, world.BlockAccessor.GetBlock(lit));
            Assert.IsType<dravolor.src.common.blockentity.spell.BlockEntitySpellSummonLightRM>(world.BlockAccessor.GetBlockEntity(lit));
            Assert.True(lit.DistanceTo(wall) < 2);
            Assert.Same(stone, world.BlockAccessor.GetBlock(wall));
        }

        [Fact]
        public void AHealthBarrierTakesTheHitUntilItIsUsedUp()
        {
            using var host = P028EntStart.Host();
            var drone = Creature(host);
            var health = drone.GetBehavior<Vintagestory.GameContent.EntityBehaviorHealth>();
            health.Health = 20;
            // A 5-point barrier held in a watched float attribute.
            drone.WatchedAttributes.SetFloat("entitybehavior-spell-healthbarrier_rm", 5);

            // The 3 damage comes out of the barrier, 5 to 2, and health stays at 20.
            drone.ReceiveDamage(Hit(dravolor.src.system.enums.spells.EnumMagicElement.rust), 3);
            Assert.Equal(20, health.Health);
            Assert.Equal(2, drone.WatchedAttributes.GetFloat("entitybehavior-spell-healthbarrier_rm"));
            host.Tick(600);
            // 6 against a barrier of 2: the barrier absorbs 2 and the other 4 take health from 20
            // to 16, leaving the barrier at 0.
            drone.ReceiveDamage(Hit(dravolor.src.system.enums.spells.EnumMagicElement.rust), 6);
            Assert.Equal(16, health.Health);
            Assert.Equal(0, drone.WatchedAttributes.GetFloat("entitybehavior-spell-healthbarrier_rm"));
        }

        [Fact]
        public void APlayersMeleeKillDropsOneMemoryCrystalAtMostAndADeathWithoutSourceDropsNone()
        {
            using var host = P028EntStart.Host();
            var world = host.Server.WorldImpl;
            world.AddItem(new Item { Code = new AssetLocation("dravolor:crystallizedmemories") });
            var player = host.Join("Hunter").Entity;
            // Counts crystallizedmemories item entities across the loaded world; it is read before
            // and after each kill.
            int Crystals() => world.LoadedEntities.Values.OfType<EntityItem>().Count(e => e.Itemstack.Collectible.Code.Path == "crystallizedmemories");
            // A double-headed drifter drops one for a player without magic at 40 in 99.
            for (int i = 0; i < 30; i++)
            {
                // Each drifter is built with the default elements and then given the drifter code,
                // the code the drop chance is tied to.
                var drifter = Creature(host);
                drifter.Code = new AssetLocation("game:drifter-double-headed");
                int before = Crystals();
                // A blunt attack of 100 with the player as both source and cause, so each drifter
                // dies in one hit.
                drifter.ReceiveDamage(new DamageSource { Source = EnumDamageSource.Player, Type = EnumDamageType.BluntAttack, SourceEntity = player, CauseEntity = player }, 100);
                Assert.False(drifter.Alive);
                Assert.InRange(Crystals() - before, 0, 1);
            }
            // At 40 in 99 per kill, the chance that all 30 kills drop nothing is (59/99)^30, about
            // 2 in 10 million.
            Assert.True(Crystals() > 0);
            int all = Crystals();
            // Dying without any damage source must add no crystal.
            Creature(host).Die();
            Assert.Equal(all, Crystals());
        }
    }

    public class P028MagicKnowledgeTests
    {
        /// <summary>
        /// Starts a host and returns the joined Mage with its magic-knowledge behaviour; the caller
        /// disposes of the host.
        /// </summary>
        static (GameHost host, ServerPlayer player, EntityBehaviorMagicKnowledgeRM magic) Mage()
        {
            var host = P028EntStart.Host();
            var player = host.Join("Mage");
            return (host, player, player.Entity.GetBehavior<EntityBehaviorMagicKnowledgeRM>());
        }

        static ItemSlot HoldRustyDust(GameHost host, ServerPlayer player)
        {
            // A stack of 2, so the unlock can be seen using up exactly one dust.
            var dust = host.Server.WorldImpl.AddItem(new ItemRustyDustRM { Code = new AssetLocation("dravolor:rustydust") });
            var slot = player.Entity.RightHandItemSlot;
            slot.Itemstack = new ItemStack(dust, 2);
            return slot;
        }

        [Fact]
        public void RustyDustHeldLongEnoughUnlocksMagic()
        {
            var (host, player, magic) = Mage();
            using var _ = host;
            Assert.False(magic.IsMagicUnlocked);
            var slot = HoldRustyDust(host, player);

            // Stopping the hold at 3 does not unlock magic; stopping it at 6 does.
            slot.Itemstack.Collectible.OnHeldInteractStop(3f, slot, player.Entity, null, null);
            Assert.False(magic.IsMagicUnlocked);

            slot.Itemstack.Collectible.OnHeldInteractStop(6f, slot, player.Entity, null, null);
            Assert.True(magic.IsMagicUnlocked);
            Assert.Equal(1, slot.StackSize);
            // Max mana after the unlock is the configured starting value.
            Assert.Equal(DravoLor.config.ENTITYBEHAVIOR_MAXMANA_STARTINGPLAYERMANA, magic.TotalMaxMana);
            // The unlock fills the pool.
            Assert.Equal(magic.TotalMaxMana, magic.CurrentMana);
        }

        [Fact]
        public void SittingWithEmptyHandsStartsMeditationThatRefillsMana()
        {
            var (host, player, magic) = Mage();
            using var _ = host;
            var slot = HoldRustyDust(host, player);
            slot.Itemstack.Collectible.OnHeldInteractStop(6f, slot, player.Entity, null, null);
            slot.Itemstack = null;
            // Mana is emptied and synced to the client, so any mana seen afterwards came from
            // meditation.
            magic.CurrentMana = 0;
            host.SyncWatchedAttributes();

            var clientEntity = host.Client.WorldImpl.Player.Entity;
            // Sitting is set on the client entity's controls, where player input would set it.
            clientEntity.Controls.FloorSitting = true;
            // Waits the configured activation time plus a margin of 5, scaled by 1000.
            host.Tick((DravoLor.config.ENTITYBEHAVIOR_MEDITATION_TIMETOACTIVATE + 5) * 1000);

            Assert.True(magic.MeditationActive);
            Assert.True(magic.CurrentMana > 0);
        }
    
        [Fact]
        public void LookingAtAResearchBlockWhileMeditatingResearchesIt()
        {
            var (host, player, magic) = Mage();
            using var _ = host;
            var slot = HoldRustyDust(host, player);
            slot.Itemstack.Collectible.OnHeldInteractStop(6f, slot, player.Entity, null, null);
            slot.Itemstack = null;
            // The moonstone stands in both worlds; the player looks at it from three blocks south, level with it.
            var at = new BlockPos(512000, 121, 511997);
            // Each world registers its own moonstone block and sets it at the same position.
            foreach (var world in new WorldImpl[] { host.Server.WorldImpl, host.Client.WorldImpl })
                world.BlockAccessor.SetBlock(world.AddBlock(new dravolor.src.common.block.BlockMoonstoneRM { Code = new AssetLocation("dravolor:moonstone") }).BlockId, at);
            TestHost.Aim(host, at.ToCenter(), at.ToCenter().Add(0, 0, 3));
            var me = host.Client.WorldImpl.Player.Entity;
            int before = player.Entity.WatchedAttributes.GetInt("entitybehavior-resource-researchedmaxmana_rm");
            // The expected chat line, built from the language key with the moonstone's research
            // amount.
            string line = Vintagestory.API.Config.Lang.Get("dravolor:msg-meditationinsight-maxmanaincreased", DravoLor.MeditationInsightResearch["researchmoonstone"]);

            // Not meditating: looking does nothing.
            host.Tick((DravoLor.config.MEDITATIONINSIGHT_RESEARCHTIME + 5) * 1000);
            // Even past the research time, a player who is not sitting gains no researched max
            // mana, and the client spawns no particles.
            Assert.Equal(before, player.Entity.WatchedAttributes.GetInt("entitybehavior-resource-researchedmaxmana_rm"));
            Assert.Equal(0, host.Client.WorldImpl.ParticleSpawnCount);

            // The server's player researches it, once, with its chat line; the client shows it.
            me.Controls.FloorSitting = true;
            // The doubled span covers both activation and research; Single then checks that the
            // extra time still produced the message exactly once.
            host.Tick((DravoLor.config.ENTITYBEHAVIOR_MEDITATION_TIMETOACTIVATE + DravoLor.config.MEDITATIONINSIGHT_RESEARCHTIME + 5) * 2000);
            Assert.Equal(before + DravoLor.MeditationInsightResearch["researchmoonstone"], player.Entity.WatchedAttributes.GetInt("entitybehavior-resource-researchedmaxmana_rm"));
            Assert.Single(player.Messages, line);
            // The trait list is read from the client entity, so it must have been synced from the
            // server.
            Assert.Contains("researchmoonstone", me.WatchedAttributes.GetStringArray("extraResearchedMaxManaTraits"));
            Assert.True(host.Client.WorldImpl.ParticleSpawnCount > 0);
            Assert.Empty(host.AllErrors);
        }

        [Fact]
        public void MeditatingAtTheEldrathiumSigilResearchesEldrathiumAndAnAdminArtifactStaysQuiet()
        {
            var (host, player, magic) = Mage();
            using var _ = host;
            var slot = HoldRustyDust(host, player);
            slot.Itemstack.Collectible.OnHeldInteractStop(6f, slot, player.Entity, null, null);
            slot.Itemstack = null;
            // The player stands between the two blocks and turns from the admin artifact to the sigil.
            var sigil = new BlockPos(512000, 121, 511997);
            var artifact = new BlockPos(512000, 121, 512003);
            foreach (var world in new WorldImpl[] { host.Server.WorldImpl, host.Client.WorldImpl })
            {
                world.BlockAccessor.SetBlock(world.AddBlock(new BlockRitualSigilEldrathiumRM { Code = new AssetLocation("dravolor:ritualsigil-eldrathium-north") }).BlockId, sigil);
                world.BlockAccessor.SetBlock(world.AddBlock(new dravolor.src.common.block.BlockStationAncientArtifactRM { Code = new AssetLocation("dravolor:magicstationancientmonolith-admin-1") }).BlockId, artifact);
            }
            // The eye point lies 3 blocks south of the sigil and 3 blocks north of the artifact,
            // so each Aim turns the player fully toward one of them.
            var eye = sigil.ToCenter().Add(0, 0, 3);
            var me = host.Client.WorldImpl.Player.Entity;

            TestHost.Aim(host, artifact.ToCenter(), eye);
            me.Controls.FloorSitting = true;
            // Meditation must start while the admin artifact is the target, with no error logged.
            host.Tick((DravoLor.config.ENTITYBEHAVIOR_MEDITATION_TIMETOACTIVATE + 5) * 1000);
            Assert.True(magic.MeditationActive);
            Assert.Empty(host.AllErrors);

            TestHost.Aim(host, sigil.ToCenter(), eye);
            // After turning to the sigil and waiting past the research time, eldrathium is
            // researched.
            host.Tick((DravoLor.config.MEDITATIONINSIGHT_RESEARCHTIME + 5) * 2000);
            Assert.Contains("researcheldrathium", me.WatchedAttributes.GetStringArray("extraResearchedMaxManaTraits"));
            Assert.Empty(host.AllErrors);
        }
}

    public class P028BuffTests
    {
        [Fact]
        public void NightVisionBrightensTheViewWhileItLastsAndStopsWhenItRunsOut()
        {
            using var host = P028EntStart.Host();
            var player = host.Join("Mage");
            // Applies nightvision1 for a duration of 3 with no extra stats, under the code
            // "dravolor-nightvision1".
            new StatusEffectsRM().ApplyStatusEffect(player.Entity, new Dictionary<string, float>(), "dravolor-" + ESpellNames.nightvision1, 3f, ESpellNames.nightvision1.ToString());
            var uniforms = host.Client.Render.ShaderUniforms;

            host.Tick(1000);
            // 1000 into the effect the client's night-vision uniform is 0.4; after 5000 in total,
            // beyond the duration of 3, it is back to 0.
            Assert.Equal(0.4f, uniforms.NightVisionStrength);

            host.Tick(4000);
            Assert.Equal(0f, uniforms.NightVisionStrength);
        }

        [Fact]
        public void ADebuffActsWhileItLastsAndIsUndoneWhenItTimesOut()
        {
            using var host = P028EntStart.Host();
            var player = host.Join("Mage");
            var effects = new StatusEffectsRM();
            // Applies the weighted debuff for a duration of 3, so it is active at once.
            effects.ApplyStatusEffect(player.Entity, new Dictionary<string, float>(), "dravolor-" + ESpellNames.weighted, 3f, ESpellNames.weighted.ToString());
            Assert.True(effects.IsEffectActive(player.Entity, ESpellNames.weighted.ToString()));
            // The server tells the player's own buff list of it.
            Assert.True(dravolor.src.client.HudPlayerBuffListRM.Current.BuffList.ContainsKey(ESpellNames.weighted.ToString()));

            host.Tick(1000);
            // While the debuff is active, the player's move-speed multiplier is halved.
            Assert.Equal(0.5f, player.WorldData.MoveSpeedMultiplier);

            host.Tick(3000);
            Assert.False(effects.IsEffectActive(player.Entity, ESpellNames.weighted.ToString()));
            // Once the debuff times out, the multiplier is back at 1.
            Assert.Equal(1f, player.WorldData.MoveSpeedMultiplier);
        }
    
        [Fact]
        public void TimedBuffsSavedAtLogoutAreRestoredOnTheFirstTickAfterLogin()
        {
            using var host = P028EntStart.Host();
            var player = host.Join("Mage");
            // What the logout handler leaves on the player: buff names and their remaining seconds.
            player.Entity.WatchedAttributes.SetString("player-watchedattributes-bufflistname-fromlastlogout_rm", "nosuchbuff;swiftness1;riftbloomtea3");
            // Durations line up with names by position: nosuchbuff 20, swiftness1 20 and
            // riftbloomtea3 2.
            player.Entity.WatchedAttributes.SetString("player-watchedattributes-bufflistduration-fromlastlogout_rm", "20;20;2");
            // The tea's full duration is set to 600, so a restore that used it instead of the
            // saved 2 would keep the tea active.
            DravoLor.FullSpellDictionary["riftbloomtea3"].Duration = 600;
            var effects = new StatusEffectsRM();
            Assert.False(effects.IsEffectActive(player.Entity, "swiftness1"));

            // An unknown name before it does not stop the restore of the buff after it.
            host.Tick(500);
            // Both known buffs are back after the first 500 of ticking after login.
            Assert.True(effects.IsEffectActive(player.Entity, "swiftness1"));
            Assert.True(effects.IsEffectActive(player.Entity, "riftbloomtea3"));
            // The tea comes back for the time it had left, not for its full length.
            host.Tick(2500);
            // The extra 2500 brings the total past the saved 2 seconds, so the tea has ended.
            Assert.False(effects.IsEffectActive(player.Entity, "riftbloomtea3"));
            Assert.Empty(host.AllErrors);
        }
}

    public class P028RiftTests
    {
        [Fact]
        public void PlantsNearARiftTurnIntoRiftbloomOnTheRiftTick()
        {
            using var host = P028EntStart.Host();
            host.Join("Mage");
            // The riftbloom block is registered only in the server world, where the conversions
            // are counted.
            host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("dravolor:riftbloom-unstable-3-slow-rust-free") });
            // The rift's own cell plus its east, west, upper and south neighbours.
            var plants = new[] { new BlockPos(512000, 120, 512002), new BlockPos(512001, 120, 512002), new BlockPos(511999, 120, 512002), new BlockPos(512000, 121, 512002), new BlockPos(512000, 120, 512003) };
            foreach (var world in new[] { host.Server.WorldImpl, host.Client.WorldImpl })
            {
                var flower = world.AddBlock(new BlockPlant { Code = new AssetLocation("game:flower-lupine-blue-free") });
                foreach (var pos in plants) world.BlockAccessor.SetBlock(flower.BlockId, pos);
            }
            var rifts = host.Server.ModLoader.GetModSystem<ModSystemRifts>();
            // Registers rift 1 centred in the middle plant's block with size 3, then broadcasts it
            // before a short tick.
            rifts.riftsById[1] = new Rift { RiftId = 1, Position = new Vec3d(512000.5, 120.5, 512002.5), Size = 3 };
            rifts.BroadCastRifts();
            host.Tick(50);

            int Changed() => plants.Count(p => host.Server.WorldImpl.BlockAccessor.GetBlock(p).Code.Path == "riftbloom-unstable-3-slow-rust-free");
            host.Tick(7000);
            Assert.Equal(0, Changed());
            host.Tick(2000);
            // Nothing has changed after 7000; 2000 later at least one plant and at most four have
            // turned into riftbloom.
            Assert.InRange(Changed(), 1, 4);
        }
    }

    public class P028RitualTests
    {
        [Fact]
        public void EveryRitualsPatternLoadsAndTheSigilHighlightsWhatItsLayoutLacks()
        {
            using var host = P028EntStart.Host();
            var player = host.Client.WorldImpl.Player;
            // The client player's magic is marked as unlocked before the sigil is right-clicked.
            player.Entity.WatchedAttributes.SetBool("entitybehavior-player-ismagicunlocked_rm", true);
            var world = host.Client.WorldImpl;
            var rituals = host.Client.ModLoader.GetModSystem<ModSystemRitualsRM>();
            // For every listed ritual in every facing, no cell may belong to two parts, and every
            // part must name a block type.
            foreach (var ritual in new[] { "ritualofdecay", "ritualofworldessence", "ritualofpurification", "ritualofcorruption", "minorritualofcreation", "minorritualofdestruction", "minorritualofbalance", "ritualofrunicpower1", "ritualofrunicpower2", "ritualofrunicpower3", "ritualoftherust", "ritualofpyrolysis", "ritualoforebringer", "ritualofbinding", "spellritualofwarding", "spellritualofgrace", "spellritualofresonance", "spellritualofstormsong", "ritualofelementalinfusion" })
                foreach (var facing in new[] { "north", "east", "south", "west" })
                {
                    var pattern = rituals.GetRitualPattern(ritual, facing);
                    var cells = pattern.Values.SelectMany(p => p.Positions).ToList();
                    Assert.Equal(cells.Count, cells.Distinct().Count());
                    Assert.All(pattern.Values, p => Assert.NotNull(p.BlockType));
                }

            var center = new BlockPos(512000, 120, 512010);
            var sigil = world.AddBlock(new BlockRitualSigilRM { Code = new AssetLocation("dravolor:ritualsigil-normal-ritualofdecay-north"), EntityClass = BlockEntityRitualSigilRM.NAME });
            world.BlockAccessor.SetBlock(sigil.BlockId, center);
            var hay = world.AddBlock(new Block { Code = new AssetLocation("game:hay-normal-ud") });
            // Only the hay part of the decay pattern is built, so its other parts are still
            // missing.
            foreach (var p in rituals.GetRitualPattern("ritualofdecay", "north")["hayblocks"].Positions) world.BlockAccessor.SetBlock(hay.BlockId, center.AddCopy(p.X, p.Y, p.Z));

            // The right-click on the incomplete layout returns false and leaves exactly one
            // highlight set, listing 28 missing cells.
            Assert.False(((BlockEntityRitualSigilRM)world.BlockAccessor.GetBlockEntity(center)).OnPlayerRightClick(player, new BlockSelection { Position = center }));
            var missing = world.Highlights.Values.Single().Blocks;
            Assert.Equal(28, missing.Count);
            // A cell that is already filled is never listed; the decay test below sees this same
            // offset emptied once the ritual fires.
            Assert.DoesNotContain(center.AddCopy(2, 0, 2), missing);
        }

        /// <summary>The caster looks down at the block and casts the transmutation spell with the staff.</summary>
        static void Transmute(EntityPlayer caster, BlockPos at)
        {
            var transmutation = DravoLor.FullSpellDictionary["transmutation1"];
            // Sets range 10 on the shared spell entry before each cast, then aims the caster at
            // the block.
            transmutation.Range = 10;
            P028SpellTests.Aim(caster, at);
            P028SpellTests.Cast(transmutation, caster);
        }

        /// <summary>Places the ritual's sigil at the centre and its pattern's parts around it.</summary>
        static void BuildRitual(WorldImpl world, ModSystemRitualsRM rituals, BlockPos center, string ritual, Dictionary<string, Block> parts)
        {
            var sigil = world.AddBlock(new BlockRitualSigilRM { Code = new AssetLocation("dravolor:ritualsigil-normal-" + ritual + "-north"), EntityClass = BlockEntityRitualSigilRM.NAME });
            world.BlockAccessor.SetBlock(sigil.BlockId, center);
            // Every part name in the pattern needs a block in parts, or the dictionary lookup
            // throws.
            foreach (var (part, cells) in rituals.GetRitualPattern(ritual, "north"))
                foreach (var p in cells.Positions) world.BlockAccessor.SetBlock(parts[part].BlockId, center.AddCopy(p.X, p.Y, p.Z));
        }

        [Fact]
        public void TheMinorRitualOfCreationTurnsStoneIntoFlintOnlyOnACompletePattern()
        {
            using var host = P028EntStart.Host();
            var caster = host.Join("Mage").Entity;
            var world = host.Server.WorldImpl;
            var rituals = host.Server.ModLoader.GetModSystem<ModSystemRitualsRM>();
            var rune = world.AddBlock(new dravolor.src.common.block.BlockMagicRuneRM { Code = new AssetLocation("dravolor:magicruneblock-evocation") });
            var torch = world.AddBlock(new Block { Code = new AssetLocation("dravolor:manatorch-light-lit") });
            var sigil = world.AddBlock(new BlockRitualSigilRM { Code = new AssetLocation("dravolor:ritualsigil-minor-minorritualofcreation-north"), EntityClass = BlockEntityRitualSigilRM.NAME });
            var stone = world.AddItem(new Item { Code = new AssetLocation("game:stone-granite") });
            var flint = world.AddItem(new Item { Code = new AssetLocation("game:flint") });
            var center = new BlockPos(512000, 120, 512000);
            world.BlockAccessor.SetBlock(sigil.BlockId, center);
            // Six granite stones dropped one block east of the sigil serve as the reagent.
            var reagent = world.SpawnItemEntity(new ItemStack(stone, 6), center.ToVec3d().Add(1.5, 0.5, 0.5));
            var pattern = rituals.GetRitualPattern("minorritualofcreation", "north");
            // Sums the stack sizes of flint item entities within 5 of the centre.
            int Flint() => world.GetEntitiesAround(center.ToVec3d(), 5, 5, e => e is EntityItem ei && ei.Itemstack.Collectible == flint).Sum(e => ((EntityItem)e).Itemstack.StackSize);

            // Runes only: the mana torches are missing, so nothing happens.
            foreach (var p in pattern["runes"].Positions) world.BlockAccessor.SetBlock(rune.BlockId, center.AddCopy(p.X, p.Y, p.Z));
            Transmute(caster, center);
            // The incomplete cast leaves all 6 stones.
            Assert.Equal(6, ((EntityItem)reagent).Itemstack.StackSize);
            Assert.Equal(0, Flint());

            // Complete: one batch of the configured 4 stone gives 1 flint, and the sigil is used up.
            foreach (var p in pattern["manatorches"].Positions) world.BlockAccessor.SetBlock(torch.BlockId, center.AddCopy(p.X, p.Y, p.Z));
            Transmute(caster, center);
            // 6 - 4 leaves 2 stones, 1 flint appears, and the sigil's cell is air (block id 0).
            Assert.Equal(2, ((EntityItem)reagent).Itemstack.StackSize);
            Assert.Equal(1, Flint());
            Assert.Equal(0, world.BlockAccessor.GetBlock(center).BlockId);
        }

        [Fact]
        public void TransmutationCastAtACompleteRitualOfDecaysSigilFiresIt()
        {
            using var host = P028EntStart.Host();
            var caster = host.Join("Mage").Entity;
            var world = host.Server.WorldImpl;
            var rituals = host.Server.ModLoader.GetModSystem<ModSystemRitualsRM>();
            var center = new BlockPos(512000, 120, 512020);
            BuildRitual(world, rituals, center, "ritualofdecay", new Dictionary<string, Block>
            {
                ["runes"] = world.AddBlock(new dravolor.src.common.block.BlockMagicRuneRM { Code = new AssetLocation("dravolor:magicruneblock-evocation") }),
                ["torches"] = world.AddBlock(new Block { Code = new AssetLocation("game:torch-basic-lit-up") }),
                ["hayblocks"] = world.AddBlock(new Block { Code = new AssetLocation("game:hay-normal-ud") }),
            });
            var rot = world.AddItem(new Item { Code = new AssetLocation("game:rot") });
            // A stick dropped first is no reagent: the ritual takes the fragment and leaves it.
            var stick = world.SpawnItemEntity(new ItemStack(world.AddItem(new Item { Code = new AssetLocation("game:stick") })), center.ToVec3d().Add(1.5, 0.5, 0.5));
            // The primordial fragment, dropped at the same spot, is the reagent the ritual takes.
            world.SpawnItemEntity(new ItemStack(world.AddItem(new Item { Code = new AssetLocation("dravolor:primordialfragment") })), center.ToVec3d().Add(1.5, 0.5, 0.5));

            Transmute(caster, center);

            // 32 rot are counted, over live item entities near the centre only.
            Assert.Equal(32, world.GetEntitiesAround(center.ToVec3d(), 5, 5, e => e is EntityItem ei && ei.Alive && ei.Itemstack.Collectible == rot).Sum(e => ((EntityItem)e).Itemstack.StackSize));
            // The cell at offset (2,0,2) is air once the ritual has fired.
            Assert.Equal(0, world.BlockAccessor.GetBlock(center.AddCopy(2, 0, 2)).BlockId);
            Assert.True(stick.Alive);
        }

        [Fact]
        public void ElementalInfusionTakesOneCipherOfADroppedStack()
        {
            using var host = P028EntStart.Host();
            var caster = host.Join("Mage").Entity;
            var world = host.Server.WorldImpl;
            var rituals = host.Server.ModLoader.GetModSystem<ModSystemRitualsRM>();
            var center = new BlockPos(512000, 120, 512030);
            BuildRitual(world, rituals, center, "ritualofelementalinfusion", new Dictionary<string, Block>
            {
                ["crystals"] = world.AddBlock(new dravolor.src.common.block.crystal.BlockElementalCrystalRM { Code = new AssetLocation("dravolor:elementalcrystals-fire-small-up") }),
                ["runes"] = world.AddBlock(new dravolor.src.common.block.BlockMagicRuneRM { Code = new AssetLocation("dravolor:magicruneblock-evocation") }),
                ["magecandles"] = world.AddBlock(new dravolor.src.common.block.lightsource.BlockMageCandleRM { Code = new AssetLocation("dravolor:magecandle-ritual-inert-up") }),
            });
            var firetouch = world.AddItem(new Item { Code = new AssetLocation("dravolor:spellcipher-firetouch1") });
            // A stack of two temporal-touch ciphers: the ritual takes one, and one fire-touch
            // cipher appears.
            var ciphers = (EntityItem)world.SpawnItemEntity(new ItemStack(world.AddItem(new Item { Code = new AssetLocation("dravolor:spellcipher-temporaltouch1") }), 2), center.ToVec3d().Add(1.5, 0.5, 0.5));

            Transmute(caster, center);

            Assert.Equal(1, ciphers.Itemstack.StackSize);
            Assert.Equal(1, world.GetEntitiesAround(center.ToVec3d(), 5, 5, e => e is EntityItem ei && ei.Alive && ei.Itemstack.Collectible == firetouch).Sum(e => ((EntityItem)e).Itemstack.StackSize));
        }
    }

    public class P028CompanionTests
    {
        [Fact]
        public void ABoundCompanionFollowsItsOwnersOrdersOnly()
        {
            using var host = P028EntStart.Host();
            var owner = host.Join("Mage");
            var stranger = host.Join("Stranger");

            // Binding the Animus succeeds only once for this owner; the second attempt returns
            // false.
            Assert.True(CompanionManagerRM.TryBindAnimus(owner));
            Assert.False(CompanionManagerRM.TryBindAnimus(owner));

            var golem = new EntityCompanionRockGolemWarriorRM { Code = new AssetLocation("dravolor:companion-rockgolem-warrior") };
            // The golem's max mana of 20 comes from its properties' attributes.
            golem.Properties = new Vintagestory.API.Common.Entities.EntityProperties { Code = golem.Code, Attributes = JsonObject.FromJson("{ maxMana: 20 }") };
            golem.AddBehavior(new EntityBehaviorHealth(golem));
            golem.ServerPos.SetPos(512002, 120, 512000);
            host.Server.WorldImpl.SpawnEntity(golem);
            // After both calls the golem is the owner's active companion, with Follow as its
            // movement order.
            golem.InitializeCompanion(owner);
            golem.EnsureLinkedToOwner(owner);
            Assert.True(golem.IsOwnedBy(owner));
            Assert.Same(golem, CompanionManagerRM.GetActiveCompanion(owner));
            Assert.Equal(ECompanionMovementOrder.Follow, golem.MovementOrder);

            // The owner's client sends the orders, as the companion HUD does.
            dravolor.src.system.RMHelpers.SendPacketCompanionCommands(host.Client.World, ECompanionCommand.Stay);
            dravolor.src.system.RMHelpers.SendPacketCompanionCommands(host.Client.World, ECompanionCommand.Aggressive);
            // The server's golem already shows Stay and Aggressive when these assertions run.
            Assert.Equal(ECompanionMovementOrder.Stay, golem.MovementOrder);
            Assert.Equal(ECompanionCombatStance.Aggressive, golem.CombatStance);

            // A stranger's Follow is refused and changes nothing, while the owner's is accepted.
            Assert.False(golem.ExecuteCommand(stranger, ECompanionCommand.Follow));
            Assert.Equal(ECompanionMovementOrder.Stay, golem.MovementOrder);
            Assert.True(golem.ExecuteCommand(owner, ECompanionCommand.Follow));
            Assert.Equal(ECompanionMovementOrder.Follow, golem.MovementOrder);

            // A newer body takes the link: the replaced one leaves without costing the Animus
            // stability or the newer body's saved record.
            var next = new EntityCompanionRockGolemWarriorRM { Code = golem.Code, Properties = golem.Properties };
            next.AddBehavior(new EntityBehaviorHealth(next));
            host.Server.WorldImpl.SpawnEntity(next);
            next.InitializeCompanion(owner);
            // After 1100 the older golem is despawned, the newer one is the active companion, and
            // the saved soul stability reads 3.
            host.Tick(1100);
            Assert.Equal(Vintagestory.API.Common.Entities.EnumEntityState.Despawned, golem.State);
            Assert.Same(next, CompanionManagerRM.GetActiveCompanion(owner));
            Assert.Equal(3, owner.Entity.WatchedAttributes.GetInt("savedcompanionsoulstabilitycurrent_rm"));
        }
    }

    public class P028CompanionTrainingTests
    {
        [Fact]
        public void TrainingHitsAddExperienceOnlyWithTheTrainingWeaponOfItsCallingUpToTheCap()
        {
            using var host = P028EntStart.Host();
            var golem = new EntityCompanionRockGolemWarriorRM { Code = new AssetLocation("dravolor:companion-rockgolem-warrior") };
            golem.Properties = new Vintagestory.API.Common.Entities.EntityProperties { Code = golem.Code, Attributes = JsonObject.FromJson("{}") };
            golem.AddBehavior(new dravolor.src.common.entitybehavior.companion.EntityBehaviorCompanionRideableAccessoriesRM(golem));
            host.Server.WorldImpl.SpawnEntity(golem);
            var sword = host.Server.WorldImpl.AddItem(new Item { Code = new AssetLocation("dravolor:companiontrainingweapon-warrior"),
                Attributes = JsonObject.FromJson("{ attachableToEntity: { categoryCode: 'companiontrainingweapon' }, companiontrainingcalling: 'warrior', companiontrainingexperiencemaximum: 3 }") });
            // The training slot exists before any weapon is attached, and the first add fails
            // because the slot is empty.
            var slot = CompanionTrainingManagerRM.GetTrainingItemSlot(golem);

            Assert.False(CompanionTrainingManagerRM.AddTrainingExperience(golem, ECompanionCallingRM.Warrior, 1));
            slot.Itemstack = new ItemStack(sword);
            Assert.False(CompanionTrainingManagerRM.AddTrainingExperience(golem, ECompanionCallingRM.Mage, 1));
            // The warrior calling with the warrior weapon accepts 2, which is still below the cap
            // of 3.
            Assert.True(CompanionTrainingManagerRM.AddTrainingExperience(golem, ECompanionCallingRM.Warrior, 2));
            Assert.False(CompanionTrainingManagerRM.IsTrainingComplete(golem));
            // Another 2 is accepted, but experience stops at the cap of 3, which completes
            // training; any later add returns false.
            Assert.True(CompanionTrainingManagerRM.AddTrainingExperience(golem, ECompanionCallingRM.Warrior, 2));
            Assert.Equal(3, CompanionTrainingManagerRM.GetTrainingExperience(golem));
            Assert.True(CompanionTrainingManagerRM.IsTrainingComplete(golem));
            Assert.False(CompanionTrainingManagerRM.AddTrainingExperience(golem, ECompanionCallingRM.Warrior, 1));
            // The progress is kept with the companion's accessory inventory.
            Assert.NotNull(golem.WatchedAttributes["rideableInventory"]);
        }
    }

    public class P028GolemTests
    {
        [Fact]
        public void AGolemWorksOnlyFromAChestItsOwnerMayLendIt()
        {
            using var host = P028EntStart.Host();
            var owner = host.Join("Mage");
            var stranger = host.Join("Stranger");
            var world = host.Server.WorldImpl;
            var golem = new dravolor.src.common.entity.golem.EntityGolemClayRM { Code = new AssetLocation("dravolor:golem-clay") };
            golem.ServerPos.SetPos(512002, 120, 512000);
            world.SpawnEntity(golem);
            // Mage owns the golem, and the chest's owner decides whether the link is valid.
            golem.AssignOwner(owner);
            var chestBlock = world.AddBlock(new dravolor.src.common.block.tool.BlockGolemChestRM { Code = new AssetLocation("dravolor:golemchest"), EntityClass = dravolor.src.common.blockentity.tool.BlockEntityGolemChestRM.NAME });
            var chestPos = new Vintagestory.API.MathTools.BlockPos(512004, 120, 512000);
            world.BlockAccessor.SetBlock(chestBlock.BlockId, chestPos);
            golem.LinkChest(chestPos);
            var chest = golem.GetLinkedChest();

            chest.AssignOwner(stranger);
            // A chest owned by someone else makes the link invalid; giving the chest to the
            // golem's owner makes it valid again.
            Assert.False(golem.IsLinkedChestValid());
            chest.AssignOwner(owner);
            Assert.True(golem.IsLinkedChestValid());
        }
    }
}
