/*
 * Runs whole spell casts on a test host the way a player does, through the casting staff. Each
 * test then checks what one spell family leaves behind: mana spent, status effects, health,
 * temporal stability, spawned projectiles and summoned objects, changed blocks and client
 * particles. Setup starts the part with the spell's config switch on, joins a caster with 100
 * mana, and pins the spell's cost, a one-second cast time and a range of 10 on the table's shared
 * instance. Equip and Cast then hand over the staff and school core and step the held use until
 * the cast time passes. CreatureAhead and Aim place targets in a line of sight that faces north
 * along -Z.
 */
using System.Linq;
using dravolor.src;
using dravolor.src.common.entity.projectile;
using dravolor.src.common.item.tool.spellcasting;
using dravolor.src.system.abstracts;
using dravolor.src.system.effects;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Xunit;

namespace Tests.P028
{
    /// <summary>One spell of each family cast from the spell table on the server, as the casting tools run it.</summary>
    public class P028SpellTests
    {
        const string Mana = "entitybehavior-resource-currentmana_rm";

        /// <summary>Casts as a player does with the casting staff: the staff in the right hand with the spell selected and the
        /// attunement core of its school worn, the use held a quarter second a step until the cast time has passed, then let go.</summary>
        internal static void Cast(SpellBase spell, EntityPlayer caster)
        {
            var staff = Equip(spell, caster);
            var slot = caster.RightHandItemSlot;
            var handling = EnumHandHandling.NotHandled;
            staff.OnHeldInteractStart(slot, caster, null, null, true, ref handling);
            float secondsUsed = 0;
            // The condition is checked before the 0.25 s is added. With CastTime 1, the steps run
            // at 0.25, 0.5, 0.75 and 1.0, and the loop stops once secondsUsed reaches 1.0. A step
            // that returns false ends the loop early, and Stop is still called with the time
            // reached.
            while (secondsUsed < spell.CastTime && staff.OnHeldInteractStep(secondsUsed += 0.25f, slot, caster, null, null)) { }
            staff.OnHeldInteractStop(secondsUsed, slot, caster, null, null);
        }

        /// <summary>Gives the caster the casting staff in the right hand, the spell selected and the attunement core of its school worn.</summary>
        static ItemToolStaffRM Equip(SpellBase spell, EntityPlayer caster)
        {
            var world = (WorldImpl)caster.World;
            // Reuses an item already registered under the same code, and registers the given one
            // only when there is none or it is of another type. Equip can therefore run for two
            // players, as in the duplication test, without registering the staff or a core twice.
            T Item<T>(T item) where T : Item => world.GetItem(item.Code) as T ?? world.AddItem(item);
            var staff = Item(new ItemToolStaffRM { Code = new AssetLocation("dravolor", "toolspellcasting-crude-plain"), Durability = 100 });
            var core = Item(new Item { Code = new AssetLocation("dravolor", "attunementcore-basic-" + spell.School) });
            caster.Player.InventoryManager.GetOwnInventory(GlobalConstants.characterInvClassName)[7].Itemstack = new ItemStack(core);
            caster.RightHandItemSlot.Itemstack = new ItemStack(staff);
            caster.WatchedAttributes.SetBool("entitybehavior-player-ismagicunlocked_rm", true);
            // The spell is selected by writing its Id, not its class or display name, under this
            // watched attribute key.
            caster.WatchedAttributes.SetString("entitybehavior-castingtool-currentlyselectedspell-name_rm", spell.Id);
            return staff;
        }

        /// <summary>Puts the caster's eyes three blocks above the block, looking straight down at it, or, from the side, level with it three blocks south looking north.</summary>
        internal static void Aim(EntityPlayer caster, BlockPos at, bool fromAbove = true)
        {
            // Both positions are set so the client-side and server-side copies agree on where the
            // caster stands.
            foreach (var pos in new[] { caster.Pos, caster.ServerPos })
            {
                // The eye height is subtracted so that the eyes, not the feet, land at the given
                // height. For block (100, 80, 200) seen from the side, the eyes end at (100.5,
                // 80.5, 203.5).
                pos.SetPos(at.X + 0.5, at.Y + (fromAbove ? 3 : 0.5) - caster.LocalEyePos.Y, at.Z + (fromAbove ? 0.5 : 3.5));
                pos.Yaw = 0;
                pos.Pitch = fromAbove ? -GameMath.PIHALF : 0;
            }
        }

        /// <summary>The started part with the spell switched on in its spell config, a caster with 100 mana facing north (-Z),
        /// and the spell from the table with its cost and cast time.</summary>
        static (GameHost host, EntityPlayer caster, SpellBase spell) Setup(ESpellNames name, int manaCost)
        {
            var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc", h =>
            {
                var config = RMModConfigSpells.Load(h.Server);
                // The brick's setting alone drops the digit of its name.
                string setting = name == ESpellNames.magiciansbrick0 ? "MAGICIANSBRICK" : name.ToString().ToUpperInvariant();
                // The field is found by name, for example slow1 to SLOW1_ENABLED. GetField returns
                // null for a name with no such field, and SetValue on that null then throws.
                typeof(RMModConfigSpells).GetField(setting + "_ENABLED").SetValue(config, true);
                RMModConfigSpells.Save(h.Server, config);
            });
            var caster = host.Join("Caster").Entity;
            caster.WatchedAttributes.SetInt(Mana, 100);
            // This is the table's own instance, so the cost, cast time and range written next are
            // what every later lookup of this key sees, for as long as the table is not rebuilt.
            var spell = DravoLor.FullSpellDictionary[name.ToString()];
            spell.ManaCost = manaCost;
            spell.CastTime = 1f;
            spell.Range = 10;
            return (host, caster, spell);
        }

        /// <summary>A creature with health, standing three blocks ahead of the caster.</summary>
        static EntityAgent CreatureAhead(GameHost host, EntityPlayer caster, float health)
        {
            var creature = new EntityAgent { Code = new AssetLocation("game:wolf-male") };
            // The 1 by 2 collision box gives the caster's line of sight something to hit.
            creature.SetCollisionBox(1, 2);
            // It sits three blocks along -Z at the caster's own X and Y, which is straight ahead
            // of a caster facing north.
            creature.ServerPos.SetPos(caster.ServerPos.X, caster.ServerPos.Y, caster.ServerPos.Z - 3);
            host.Server.World.SpawnEntity(creature);
            // The add-on gives spawned creatures their health behaviour; add one only where it did not.
            var hp = creature.GetBehavior<EntityBehaviorHealth>();
            // MaxHealth is set before Health, so the starting value is read against a cap of 20.
            if (hp == null) creature.AddBehavior(hp = new EntityBehaviorHealth(creature));
            hp.MaxHealth = 20;
            hp.Health = health;
            return creature;
        }

        [Fact]
        public void DebuffSpellSlowsTheCreatureInSight()
        {
            var (host, caster, spell) = Setup(ESpellNames.slow1, 10);
            // Setup returns a host that has not been disposed. The using binding disposes it when
            // the test ends, even if an assertion throws.
            using var _ = host;
            spell.Duration = 30;
            spell.Stats = 0.4f;
            var wolf = CreatureAhead(host, caster, 20);

            Cast(spell, caster);

            // A cost of 10 taken from 100 leaves 90.
            Assert.Equal(90, caster.WatchedAttributes.GetInt(Mana));
            Assert.True(new StatusEffectsRM().IsEffectActive(wolf, "slow1"));
            // GetBlended combines every walkspeed modifier, so any value below 1 shows the slow
            // took hold on the wolf.
            Assert.True(wolf.Stats.GetBlended("walkspeed") < 1);
            // The caster's own walkspeed must carry no dravolor-slow1 entry, so the debuff went
            // only to the target.
            Assert.False(caster.Stats.Values.TryGetValue("walkspeed", out var own) && own.ContainsKey("dravolor-slow1"));
        }

        [Fact]
        public void AScribeOnADuplicationArrayKeepsItsModeWhileAnotherMageCasts()
        {
            var (host, caster, spell) = Setup(ESpellNames.slow1, 10);
            using var _ = host;
            var world = host.Server.WorldImpl;
            // The final assertion expects the scribe's off hand to hold this very item instance,
            // so it is registered before anything is cast.
            var scroll = world.AddItem(new Item { Code = new AssetLocation("dravolor", "toolspellscroll-slow1") });
            // A second mage stands ten blocks east on a duplication array with a scroll of binding in the off hand.
            var scribe = host.Join("Scribe").Entity;
            foreach (var pos in new[] { scribe.Pos, scribe.ServerPos })
                pos.SetPos(caster.ServerPos.X + 10, caster.ServerPos.Y, caster.ServerPos.Z);
            // The array block is set at the scribe's own block position, ten blocks east and out
            // of the caster's line north.
            world.BlockAccessor.SetBlock(world.AddBlock(new Block { Code = new AssetLocation("dravolor:duplicationarray-normal") }).BlockId, scribe.Pos.AsBlockPos);
            scribe.LeftHandItemSlot.Itemstack = new ItemStack(world.AddItem(new Item { Code = new AssetLocation("dravolor", "toolscrollofbinding") }));
            scribe.WatchedAttributes.SetInt(Mana, 100);
            // Equip reuses the staff item already registered for the caster, so both mages hold
            // the same item type.
            var staff = Equip(spell, scribe);
            var handling = EnumHandHandling.NotHandled;
            staff.OnHeldInteractStart(scribe.RightHandItemSlot, scribe, null, null, true, ref handling);

            // The caster's whole cast with the same staff type runs while the scribe holds on; the scribe lets go at the creation time.
            Cast(spell, caster);
            // The stop uses the config's scroll creation cast time as the seconds held, not a time
            // measured by steps.
            staff.OnHeldInteractStop(DravoLor.config.ITEMSPELLSCROLL_COST_CREATIONCASTTIME, scribe.RightHandItemSlot, scribe, null, null);

            // Assert.Same demands the registered slow1 scroll item itself, not just an item with
            // an equal code.
            Assert.Same(scroll, scribe.LeftHandItemSlot.Itemstack.Collectible);
        }

        [Fact]
        public void SingleTargetSpellWithNoCreatureInSightCostsNothing()
        {
            var (host, caster, spell) = Setup(ESpellNames.slow1, 10);
            using var _ = host;
            spell.Duration = 30;
            var wolf = CreatureAhead(host, caster, 20);
            // Both positions move 5 blocks east, so neither the server nor the client copy stays
            // in the line north.
            wolf.ServerPos.X += 5;
            wolf.Pos.X += 5;

            Cast(spell, caster);

            // No target means no mana is taken, so the full 100 remains.
            Assert.Equal(100, caster.WatchedAttributes.GetInt(Mana));
            Assert.False(new StatusEffectsRM().IsEffectActive(wolf, "slow1"));
        }

        [Theory]
        [InlineData(ESpellNames.terror1)]
        [InlineData(ESpellNames.delirium1)]
        [InlineData(ESpellNames.immobilize1)]
        public void AreaCrowdControlSpellPassesOverADroppedItemAndAnImmuneCreature(ESpellNames name)
        {
            // This watched attribute is where the crowd control count is kept on each creature.
            const string Counter = "entity-watchedattribute-specialstatus-crowdcontrol-counter_rm";
            var (host, caster, spell) = Setup(name, 10);
            using var _ = host;
            // Listed before the wolf: a dropped item, then a creature already struck three times in the window.
            var world = host.Server.WorldImpl;
            // The dropped flint lies at (+1, 0, -1) from the caster, close to the line of sight,
            // so the spell's search meets an item entity among the creatures.
            world.SpawnItemEntity(new ItemStack(world.AddItem(new Item { Code = new AssetLocation("game:flint") })), caster.ServerPos.XYZ.Add(1, 0, -1));
            var immune = CreatureAhead(host, caster, 20);
            // The immune creature starts at a count of 3 and is not asserted afterwards. Only the
            // other two creatures are checked.
            immune.WatchedAttributes.SetInt(Counter, 3);
            var wolf = CreatureAhead(host, caster, 20);
            var second = CreatureAhead(host, caster, 20);
            // A creature gets a task AI behaviour only where spawning did not already give it one,
            // so none ends up with two.
            foreach (var creature in new[] { immune, wolf, second })
                if (!creature.HasBehavior<EntityBehaviorTaskAI>()) creature.AddBehavior(new EntityBehaviorTaskAI(creature));

            Cast(spell, caster);

            // Both creatures stand at the same spot three blocks ahead, and each must be struck
            // exactly once: 0 to 1.
            Assert.Equal(1, wolf.WatchedAttributes.GetInt(Counter));
            Assert.Equal(1, second.WatchedAttributes.GetInt(Counter));
            // One cast costs its mana and plays its sound once, however many creatures it strikes.
            Assert.Equal(90, caster.WatchedAttributes.GetInt(Mana));
            // world.Sounds holds played sound locations as strings, and Single fails on zero
            // matches or on more than one.
            Assert.Single(world.Sounds, s => s == spell.SoundAssetLocationSpellCastingSuccessful.ToString());
        }

        [Theory]
        [InlineData(ESpellNames.judgement1)]
        [InlineData(ESpellNames.judgement2)]
        [InlineData(ESpellNames.siphon2)]
        public void StrikeOnACreatureInSightShowsItsFallingBurstOnTheClient(ESpellNames name)
        {
            var (host, caster, spell) = Setup(name, 10);
            using var _ = host;
            var wolf = CreatureAhead(host, caster, 20);
            // The client world gets its own copy with the same code and box at the wolf's
            // position, so the client-side cast has a creature in sight.
            var seen = new EntityAgent { Code = wolf.Code };
            seen.SetCollisionBox(1, 2);
            seen.Pos.SetPos(wolf.ServerPos);
            host.Client.WorldImpl.SpawnEntity(seen);
            // A 50 ms tick runs before the baseline is read.
            host.Tick(50);
            var world = host.Client.WorldImpl;
            // The particle count before the cast is the baseline, so only the cast's own spawns
            // are compared.
            int shown = world.ParticleSpawnCount;

            Cast(spell, world.Player.Entity);

            // The burst spawns 300 times, on top of the few selection particles of the held cast.
            Assert.True(world.ParticleSpawnCount - shown >= 300, $"{world.ParticleSpawnCount - shown} spawns");
        }

        [Fact]
        public void HealSpellRestoresTheHealthOfTheCreatureInSight()
        {
            var (host, caster, spell) = Setup(ESpellNames.flashheal1, 15);
            using var _ = host;
            // With Stats 6, the wolf's health goes from 5 to 11 out of its maximum of 20, and 15
            // mana goes from 100 to 85.
            spell.Stats = 6;
            var wolf = CreatureAhead(host, caster, 5);

            Cast(spell, caster);

            Assert.Equal(85, caster.WatchedAttributes.GetInt(Mana));
            Assert.Equal(11, wolf.GetBehavior<EntityBehaviorHealth>().Health);

            // A cast finished under the recoil debuff leaves no recoil armed once the debuff has ended.
            var effects = new StatusEffectsRM();
            // Recoil is applied with an empty stat dictionary for 30 s under the recoil spell's
            // name, which is the name RemoveEffect uses below.
            effects.ApplyStatusEffect(caster, new System.Collections.Generic.Dictionary<string, float>(), "dravolor-recoil", 30f, ESpellNames.recoil.ToString());
            host.Tick(1000);
            // Mana is refilled before each later cast, so its cost never stops a cast.
            caster.WatchedAttributes.SetInt(Mana, 100);
            Cast(spell, caster);
            effects.RemoveEffect(caster, ESpellNames.recoil.ToString());
            host.Tick(1000);
            caster.WatchedAttributes.SetInt(Mana, 100);
            var slot = caster.RightHandItemSlot;
            var handling = EnumHandHandling.NotHandled;
            slot.Itemstack.Item.OnHeldInteractStart(slot, caster, null, null, true, ref handling);
            // A fresh hold stepped at 1.25 s must return true, meaning the use keeps going rather
            // than being cut short.
            Assert.True(slot.Itemstack.Item.OnHeldInteractStep(1.25f, slot, caster, null, null));
        }

        [Fact]
        public void SummonSpellPlacesTheSummonedToolWhereTheCasterLooks()
        {
            var (host, caster, spell) = Setup(ESpellNames.summonobjectknife1, 20);
            using var _ = host;

            Cast(spell, caster);

            // Single fails unless the cast spawned exactly one summoned object.
            var knife = host.Server.WorldImpl.LoadedEntities.Values.OfType<EntitySpellSummonedObjectRM>().Single();
            Assert.Equal(80, caster.WatchedAttributes.GetInt(Mana));
            // The knife must land at the full range of 10 along -Z, at the caster's X, to three
            // decimals.
            Assert.Equal(caster.ServerPos.Z - 10, knife.ServerPos.Z, 3);
            Assert.Equal(caster.ServerPos.X, knife.ServerPos.X, 3);
        }

        [Fact]
        public void RuneOfExplosionWithNothingInSightLandsAtTheSpellsRange()
        {
            var (host, caster, spell) = Setup(ESpellNames.runeofexplosion2, 20);
            using var _ = host;

            Cast(spell, caster);

            var rune = host.Server.WorldImpl.LoadedEntities.Values.OfType<EntitySpellSummonedObjectRM>().Single();
            // With nothing in sight, the rune must still land 10 blocks along -Z, at the spell's
            // range.
            Assert.Equal(caster.ServerPos.Z - 10, rune.ServerPos.Z, 3);
        }

        [Fact]
        public void SiphonFillsTheCastersTemporalStabilityNoHigherThanFull()
        {
            var (host, caster, spell) = Setup(ESpellNames.siphon1, 10);
            using var _ = host;
            spell.Stats = 0.3f;
            // Temporal stability is switched on in the world config before the caster's value is
            // set.
            host.Server.WorldImpl.Config.SetBool("temporalStability", true);
            caster.WatchedAttributes.SetDouble("temporalStability", 0.9);
            // The creature is only a target for the siphon, so the returned entity is not kept.
            CreatureAhead(host, caster, 20);

            Cast(spell, caster);

            Assert.Equal(90, caster.WatchedAttributes.GetInt(Mana));
            // 0.9 plus a Stats of 0.3 would be 1.2. The result must stop at 1.0.
            Assert.Equal(1.0, caster.WatchedAttributes.GetDouble("temporalStability"), 3);
        }

        [Fact]
        public void TemporalFunnelFillsANearlyFullPlayerToFullAndTakesOnlyThatFromTheCaster()
        {
            // The spell from Setup is discarded, because the join below rebuilds the table and the
            // spell is looked up again afterwards.
            var (host, caster, _) = Setup(ESpellNames.temporalfunnel1, 10);
            using var _ = host;
            host.Server.WorldImpl.Config.SetBool("temporalStability", true);
            caster.WatchedAttributes.SetDouble("temporalStability", 0.8);
            var target = host.Join("Target").Entity;
            target.ServerPos.SetPos(caster.ServerPos.X, caster.ServerPos.Y, caster.ServerPos.Z - 3);
            // The target's client-side position is copied from its server position, so both show
            // it three blocks ahead.
            target.Pos.SetFrom(target.ServerPos);
            target.WatchedAttributes.SetDouble("temporalStability", 0.95);
            // A join sends the spell settings again, which builds the spell table anew.
            var spell = DravoLor.FullSpellDictionary["temporalfunnel1"];
            (spell.ManaCost, spell.CastTime, spell.Range, spell.Stats) = (10, 1f, 10, 0.2f);

            Cast(spell, caster);

            Assert.Equal(90, caster.WatchedAttributes.GetInt(Mana));
            // The target needs only 0.05 to go from 0.95 to 1.0. The caster must lose just that
            // 0.05, going from 0.8 to 0.75, not the full Stats of 0.2.
            Assert.Equal(1.0, target.WatchedAttributes.GetDouble("temporalStability"), 3);
            Assert.Equal(0.75, caster.WatchedAttributes.GetDouble("temporalStability"), 3);
        }

        [Fact]
        public void GravityWellSpellOpensAWellThatLastsTheSpellsDurationAndDiesWithItsCaster()
        {
            var (host, caster, spell) = Setup(ESpellNames.gravitywell1, 25);
            using var _ = host;
            spell.Duration = 8;

            Cast(spell, caster);

            var well = host.Server.WorldImpl.LoadedEntities.Values.OfType<EntitySpellGravityWellRM>().Single();
            // A cost of 25 taken from 100 leaves 75.
            Assert.Equal(75, caster.WatchedAttributes.GetInt(Mana));
            Assert.Same(caster, well.FiredBy);
            // The duration is compared against GetModifiedDuration for this caster, not against
            // the raw 8, so any duration modifiers are included on both sides.
            Assert.Equal(spell.GetModifiedDuration(caster, "gravitywell1"), well.GravityWellDurationSeconds);
            Assert.Equal(caster.ServerPos.Z - 10, well.ServerPos.Z, 3);

            host.Tick(200);
            Assert.True(well.Alive);
            // The well is still alive 200 ms after the cast. Killing the caster must end it within
            // the next 200 ms tick.
            caster.Die();
            host.Tick(200);
            Assert.False(well.Alive);
        }

        [Fact]
        public void ProjectileSpellLaunchesAnOrbWithTheCastersDamage()
        {
            var (host, caster, spell) = Setup(ESpellNames.rustorb1, 8);
            using var _ = host;
            spell.Damage = 7;

            Cast(spell, caster);

            var orb = host.Server.WorldImpl.LoadedEntities.Values.OfType<EntityProjectileSpellRustOrbRM>().Single();
            Assert.Equal(92, caster.WatchedAttributes.GetInt(Mana));
            Assert.Same(caster, orb.FiredBy);
            // The orb must carry the spell's Damage of 7 unchanged, and 8 mana is taken from 100,
            // leaving 92.
            Assert.Equal(7, orb.Damage);
            // Negative Z motion means the orb flies north, the way the caster faces.
            Assert.True(orb.ServerPos.Motion.Z < 0);
        }

        [Fact]
        public void WorldSpellWetsTheFarmlandAroundTheBlockInSight()
        {
            var (host, caster, spell) = Setup(ESpellNames.hydration1, 5);
            using var _ = host;
            spell.Stats = 0.5f;
            // The Farmland block entity class must be registered before the farmland blocks are
            // set, so that each placed block gets its entity.
            host.Server.RegisterBlockEntityClass("Farmland", typeof(BlockEntityFarmland));
            var farmland = host.Server.WorldImpl.AddBlock(new BlockFarmland { Code = new AssetLocation("game:farmland-dry-low"), EntityClass = "Farmland" });
            // The target block is one up and three north of the caster's feet, level with the eyes
            // of a caster facing north.
            var target = caster.ServerPos.AsBlockPos.Add(0, 1, -3);
            // The second farmland sits one east and one down from the target, at the caster's foot
            // level, beside the block in sight.
            var beside = target.AddCopy(1, -1, 0);
            host.Server.World.BlockAccessor.SetBlock(farmland.BlockId, target);
            host.Server.World.BlockAccessor.SetBlock(farmland.BlockId, beside);
            var wet = (BlockEntityFarmland)host.Server.World.BlockAccessor.GetBlockEntity(beside);
            wet.MoistureLevel = 0.2f;

            Cast(spell, caster);

            Assert.Equal(95, caster.WatchedAttributes.GetInt(Mana));
            // Stats 0.5 added to the neighbour's 0.2 gives 0.7.
            Assert.Equal(0.7f, wet.MoistureLevel, 3);
            // The aimed-at farmland must end at 0.5, the spell's Stats.
            Assert.Equal(0.5f, ((BlockEntityFarmland)host.Server.World.BlockAccessor.GetBlockEntity(target)).MoistureLevel, 3);

            // The same cast on the client shows its particles at the farmland in sight.
            host.Client.World.BlockAccessor.SetBlock(host.Client.WorldImpl.AddBlock(new BlockFarmland { Code = farmland.Code }).BlockId, target);
            // The client gets its own farmland block at the same position and then a 50 ms tick,
            // so its cast has farmland in sight.
            host.Tick(50);
            int shown = host.Client.WorldImpl.ParticleSpawnCount;
            Cast(spell, host.Client.WorldImpl.Player.Entity);
            Assert.True(host.Client.WorldImpl.ParticleSpawnCount > shown);
            // AllErrors must stay empty across both the server cast and the client cast.
            Assert.Empty(host.AllErrors);
        }
        [Fact]
        public void MagiciansBrickThrowsABrickWithTheSpellsDamage()
        {
            var (host, caster, spell) = Setup(ESpellNames.magiciansbrick0, 3);
            using var _ = host;
            spell.Damage = 4;

            Cast(spell, caster);

            // Single fails unless exactly one thrown brick was spawned.
            var brick = host.Server.WorldImpl.LoadedEntities.Values.OfType<EntityThrownMagiciansBrickRM>().Single();
            Assert.Same(caster, brick.FiredBy);
            Assert.Equal(4, brick.Damage);
        }

        [Fact]
        public void ReapSpellHarvestsTheRipeCropInSightOnce()
        {
            var (host, caster, spell) = Setup(ESpellNames.reap1, 5);
            using var _ = host;
            var world = host.Server.WorldImpl;
            var carrot = world.AddItem(new Item { Code = new AssetLocation("game:vegetable-carrot") });
            // createUniform(3, 0) has no spread, so the crop always drops exactly 3 carrots.
            var crop = world.AddBlock(new BlockCrop { Code = new AssetLocation("game:crop-carrot-7"), Drops = new[] { new BlockDropItemStack { ResolvedItemstack = new ItemStack(carrot), Quantity = NatFloat.createUniform(3, 0) } } });
            var target = caster.ServerPos.AsBlockPos.Add(0, 1, -3);
            world.BlockAccessor.SetBlock(crop.BlockId, target);
            // Beside it a ripe bush whose harvest rolls nothing this time: it is emptied and drops nothing.
            var bush = world.AddBlock(new BlockPlant { Code = new AssetLocation("game:bush-ripe"), VariantStrict = { ["state"] = "ripe" } });
            // The bush's harvest quantity is uniform(0, 0), so every harvest rolls zero items.
            bush.BlockBehaviors = new BlockBehavior[] { new BlockBehaviorHarvestable(bush) { harvestedStacks = new[] { new BlockDropItemStack { ResolvedItemstack = new ItemStack(carrot), Quantity = NatFloat.createUniform(0, 0) } } } };
            // A ripe bush changes into this block, which has the same code base with state empty.
            var emptied = world.AddBlock(new BlockPlant { Code = new AssetLocation("game:bush-empty"), VariantStrict = { ["state"] = "empty" } });
            world.BlockAccessor.SetBlock(bush.BlockId, target.AddCopy(1, 0, 0));

            Cast(spell, caster);

            // Block id 0 at the crop's position means the crop was removed.
            Assert.Equal(0, world.BlockAccessor.GetBlock(target).BlockId);
            Assert.Equal(emptied.BlockId, world.BlockAccessor.GetBlock(target.AddCopy(1, 0, 0)).BlockId);
            // A zero-quantity harvest must spawn no item entity at all, not one that holds a null
            // stack.
            Assert.DoesNotContain(world.LoadedEntities.Values.OfType<EntityItem>(), e => e.Itemstack == null);
            // The carrots are summed over every item entity. A total of 3 means the crop dropped
            // once and the empty bush added none.
            Assert.Equal(3, world.LoadedEntities.Values.OfType<EntityItem>().Where(e => e.Itemstack.Collectible == carrot).Sum(e => e.Itemstack.StackSize));
        }

        [Fact]
        public void ReapSpellOfTheSecondTierPicksOnlyRipeFruitTreesAndHarvestsACropOnce()
        {
            var (host, caster, spell) = Setup(ESpellNames.reap2, 5);
            using var _ = host;
            var world = host.Server.WorldImpl;
            var carrot = world.AddItem(new Item { Code = new AssetLocation("game:vegetable-carrot") });
            var crop = world.AddBlock(new BlockCrop { Code = new AssetLocation("game:crop-carrot-7"), Drops = new[] { new BlockDropItemStack { ResolvedItemstack = new ItemStack(carrot), Quantity = NatFloat.createUniform(3, 0) } } });
            host.Server.RegisterBlockEntityClass("FruitTreePart", typeof(BlockEntityFruitTreePart));
            // The branch block is registered with redapple properties under fruittree-branch,
            // which is the code the foliage names in its branchBlock attribute.
            world.AddBlock(new BlockFruitTreeBranch { Code = new AssetLocation("game:fruittree-branch"), TypeProps = { ["redapple"] = new BlockFruitTreeProperties() } });
            var foliage = world.AddBlock(new BlockFruitTreePart { Code = new AssetLocation("game:fruittree-foliage"), EntityClass = "FruitTreePart", Attributes = new Vintagestory.API.Datastructures.JsonObject(Newtonsoft.Json.Linq.JToken.Parse("{ branchBlock: 'fruittree-branch' }")) });
            var target = caster.ServerPos.AsBlockPos.Add(0, 1, -3);
            world.BlockAccessor.SetBlock(crop.BlockId, target);
            // Each tree is a single foliage block dx blocks east of the crop, with its block
            // entity set to the redapple type and the given state.
            BlockEntityFruitTreePart Tree(int dx, EnumFoliageState state)
            {
                world.BlockAccessor.SetBlock(foliage.BlockId, target.AddCopy(dx, 0, 0));
                var part = (BlockEntityFruitTreePart)world.BlockAccessor.GetBlockEntity(target.AddCopy(dx, 0, 0));
                part.TreeType = "redapple";
                part.FoliageState = state;
                return part;
            }
            var ripe = Tree(1, EnumFoliageState.Ripe);
            var dormant = Tree(-1, EnumFoliageState.Dormant);

            Cast(spell, caster);

            // A second-tier harvest must still yield 3 carrots in total from the crop, not 6.
            Assert.Equal(3, world.LoadedEntities.Values.OfType<EntityItem>().Where(e => e.Itemstack.Collectible == carrot).Sum(e => e.Itemstack.StackSize));
            // The ripe tree must be marked harvested and go back to Plain. The dormant tree on the
            // other side stays Dormant.
            Assert.True(ripe.Harvested);
            Assert.Equal(EnumFoliageState.Plain, ripe.FoliageState);
            Assert.Equal(EnumFoliageState.Dormant, dormant.FoliageState);
        }

        /// <summary>
        /// An empty block entity class, registered as Plain, gives the bush block an entity that
        /// can carry the FruitingBush behaviour.
        /// </summary>
        public class PlainBlockEntity : BlockEntity { }

        [Fact]
        public void GrowthSpellOfTheSecondTierChargesForTheBushItGrowsAndNotForAFieldWithNothingToGrow()
        {
            var (host, caster, spell) = Setup(ESpellNames.growth2, 10);
            using var _ = host;
            var world = host.Server.WorldImpl;
            host.Server.RegisterBlockEntityClass("Farmland", typeof(BlockEntityFarmland));
            host.Server.RegisterBlockEntityClass("Plain", typeof(PlainBlockEntity));
            host.Server.RegisterBlockEntityBehaviorClass("FruitingBush", typeof(BEBehaviorFruitingBush));
            var target = caster.ServerPos.AsBlockPos.Add(0, 1, -3);
            world.BlockAccessor.SetBlock(world.AddBlock(new BlockFarmland { Code = new AssetLocation("game:farmland-dry-low"), EntityClass = "Farmland" }).BlockId, target);

            Cast(spell, caster);
            // Farmland with nothing growing on it leaves all 100 mana.
            Assert.Equal(100, caster.WatchedAttributes.GetInt(Mana));

            // The same position is overwritten with the bush, so the second cast aims at it.
            world.BlockAccessor.SetBlock(world.AddBlock(new Block { Code = new AssetLocation("game:bush"), EntityClass = "Plain", BlockEntityBehaviors = new[] { new BlockEntityBehaviorType { Name = "FruitingBush" } } }).BlockId, target);
            var bush = world.BlockAccessor.GetBlockEntity(target).GetBehavior<BEBehaviorFruitingBush>();
            // The bush starts Young with 100 transition hours left and must reach Mature after one
            // cast, which costs 10.
            bush.BState.Growthstate = EnumFruitingBushGrowthState.Young;
            bush.BState.TransitionHoursLeft = 100;

            Cast(spell, caster);
            Assert.Equal(EnumFruitingBushGrowthState.Mature, bush.BState.Growthstate);
            Assert.Equal(90, caster.WatchedAttributes.GetInt(Mana));
        }

        [Fact]
        public void SurfaceAscentLiftsAnUndergroundCasterOntoTheRoofAndChargesForIt()
        {
            var (host, caster, spell) = Setup(ESpellNames.surfaceascent2, 10);
            using var _ = host;
            spell.Stats = 20;
            // The granite roof is ten blocks above the caster's feet, within the Stats of 20.
            var roof = caster.ServerPos.AsBlockPos.Add(0, 10, 0);
            host.Server.World.BlockAccessor.SetBlock(host.Server.WorldImpl.AddBlock(new Block { Code = new AssetLocation("game:rock-granite") }).BlockId, roof);

            Cast(spell, caster);

            // The caster must end with its feet at roof.Y + 1, standing on top of the roof block.
            Assert.Equal(roof.Y + 1, caster.ServerPos.Y, 3);
            Assert.Equal(90, caster.WatchedAttributes.GetInt(Mana));
        }

        [Fact]
        public void RiftwalkerMovesTheCasterToTheMiddleOfTheBlockItsJumpEndsIn()
        {
            var (host, caster, spell) = Setup(ESpellNames.riftwalker1, 10);
            using var _ = host;
            host.Tick(50);
            // The cast runs with the client's own player entity, and the result is read from that
            // entity's Pos.
            var client = host.Client.WorldImpl.Player.Entity;
            Aim(client, new BlockPos(100, 80, 200), fromAbove: false);

            Cast(spell, client);

            // The jump ends 10 blocks north of the eyes, at (100.5, 80.5, 193.5), in block (100, 80, 193).
            Assert.Equal(100.5, client.Pos.X, 3);
            Assert.Equal(193.5, client.Pos.Z, 3);
        }

        [Fact]
        public void BlinkWithNothingInRangeLeavesTheCasterWhereItsTeleportPutHim()
        {
            var (host, caster, spell) = Setup(ESpellNames.blink1, 10);
            using var _ = host;
            Aim(caster, new BlockPos(100, 80, 200), fromAbove: false);

            Cast(spell, caster);

            // The view ends 10 blocks north of the eyes, at (100.5, 80.5, 193.5); the teleport floors only its height.
            Assert.Equal(100.5, caster.Pos.X, 3);
            // The eyes end 80.5 high, and the teleport brings the feet to 80, while X and Z keep
            // their half-block centres.
            Assert.Equal(80, caster.Pos.Y, 3);
            Assert.Equal(193.5, caster.Pos.Z, 3);
        }

        [Fact]
        public void BefriendAnimalSpellRaisesTheGenerationOfTheCreatureInSightNoFurtherThanTheCap()
        {
            var (host, caster, spell) = Setup(ESpellNames.befriendanimal3, 10);
            using var _ = host;
            spell.Stats = 3;
            // The cap is written straight into the loaded spell config after start, so no restart
            // is needed.
            DravoLor.configSpell.BEFRIENDANIMAL3_BASE_MAXGENERATION = 10;
            var wolf = CreatureAhead(host, caster, 20);
            // Generation 9 plus a Stats of 3 would be 12, so the cap of 10 decides the result.
            wolf.WatchedAttributes.SetInt("generation", 9);

            Cast(spell, caster);

            Assert.Equal(10, wolf.WatchedAttributes.GetInt("generation"));
            Assert.Equal(90, caster.WatchedAttributes.GetInt(Mana));
        }

        [Fact]
        public void ARuneSavedAndLoadedAgainKeepsTheDamageItDeals()
        {
            var (host, caster, spell) = Setup(ESpellNames.runeofexplosion2, 20);
            using var _ = host;
            spell.Damage = 6;
            Cast(spell, caster);
            var rune = host.Server.WorldImpl.LoadedEntities.Values.OfType<EntitySpellSummonedObjectRM>().Single();
            // The damage is checked to be above zero first, so the comparison after loading cannot
            // pass on 0 equals 0.
            Assert.True(rune.ModifiedDamage > 0);

            var saved = new System.IO.MemoryStream();
            using (var writer = new System.IO.BinaryWriter(saved)) rune.ToBytes(writer, false);
            // A fresh entity is made from the same entity properties and filled from the saved
            // bytes, so only the serialized state carries ModifiedDamage across.
            var loaded = (EntitySpellSummonedObjectRM)host.Server.WorldImpl.ClassRegistry.CreateEntity(rune.Properties);
            using (var reader = new System.IO.BinaryReader(new System.IO.MemoryStream(saved.ToArray()))) loaded.FromBytes(reader, false);

            Assert.Equal(rune.ModifiedDamage, loaded.ModifiedDamage);
        }

        [Fact]
        public void AnAnimatedObjectAsTheClientLoadsItShowsTheDamageOfTheObjectItCarries()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            host.Join("Owner");
            var world = host.Client.WorldImpl;
            // The entity is created from its registered type code on the client, and no cast is
            // involved.
            var animated = (EntitySpellAnimateObjectRM)world.ClassRegistry.CreateEntity(world.GetEntityType(new AssetLocation("dravolor:spellanimateobject-meleeweapon-tier1-normal")));
            // The primaryobject attribute names the same knife code that the carried inventory
            // holds in slot 0.
            animated.WatchedAttributes.SetString("primaryobject", "game:knife-summonedobject-knife1-unstable");
            // The server has already put the knife in its first slot and sent the inventory along.
            var carried = new InventoryGeneric(4, "petslot-0", host.Client);
            carried[0].Itemstack = new ItemStack(world.AddItem(new Item { Code = new AssetLocation("game:knife-summonedobject-knife1-unstable") }));
            var tree = new Vintagestory.API.Datastructures.TreeAttribute();
            carried.ToTreeAttributes(tree);
            animated.WatchedAttributes["petInv"] = tree;
            // The entity is spawned only after both watched attributes are in place.
            world.SpawnEntity(animated);

            // A knife hits for 2, halved at tier 1.
            Assert.Contains("Damage : 1 (Rust)", animated.GetInfoText());
        }

        [Fact]
        public void AnAnimatedObjectDispelledByItsOwnerDropsTheObjectItWasMadeFrom()
        {
            var (host, caster, spell) = Setup(ESpellNames.animateobject1, 10);
            using var _ = host;
            var world = host.Server.WorldImpl;
            // The summoned knife item is registered once, and both the lying stack and the final
            // check refer to this instance.
            var knife = world.AddItem(new Item { Code = new AssetLocation("game:knife-summonedobject-knife1-unstable") });
            // A summoned knife lies where the view ends, 10 blocks north of the eyes.
            var lying = (EntityItem)world.SpawnItemEntity(new ItemStack(knife), caster.Pos.XYZ.Add(caster.LocalEyePos).Add(0, 0, -10));

            Cast(spell, caster);
            var animated = world.LoadedEntities.Values.OfType<EntitySpellAnimateObjectRM>().Single();
            // The cast must consume the lying knife, whose entity is no longer alive.
            Assert.False(lying.Alive);
            caster.Controls.Sneak = true;
            // The owner dispels the animated object with a sneaking interact aimed at its own
            // position.
            animated.OnInteract(caster, caster.RightHandItemSlot, animated.Pos.XYZ, Vintagestory.API.Common.Entities.EnumInteractMode.Interact);

            // Exactly one live item entity holding the knife must exist afterwards: the dropped
            // original, with no copy.
            Assert.Single(world.LoadedEntities.Values.OfType<EntityItem>(), e => e.Alive && e.Itemstack?.Collectible == knife);
        }

        [Fact]
        public void SpellTableHoldsEveryBuiltSpellAndSortsThemByTierAndEssence()
        {
            using var host = TestHost.Start(typeof(DravoLor), "028_dravolorsrc");
            // The spells the first commit keeps out of its table: work in progress, unused, and the old system.spell ones.
            static bool Disabled(System.Type t) => t.Namespace.EndsWith(".wipdisabled") || t.Namespace.EndsWith(".unused") || t.Namespace == "dravolor.src.system.spell";
            // This finds every concrete SpellBase subclass in the part's assembly outside the
            // excluded namespaces.
            var built = typeof(DravoLor).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(SpellBase)) && !t.IsAbstract && !Disabled(t)).ToList();
            var registered = DravoLor.FullSpellDictionary.Values.Select(s => s.GetType()).ToHashSet();
            // The names of any built spell missing from the table are listed, so a failure shows
            // exactly which ones they are.
            Assert.Empty(built.Where(t => !registered.Contains(t)).Select(t => t.FullName));

            var byTierAndEssence = new[]
            {
                (1, "light", DravoLor.SubSpellDictionaryTier1Light), (1, "neutral", DravoLor.SubSpellDictionaryTier1Neutral), (1, "dark", DravoLor.SubSpellDictionaryTier1Dark),
                (2, "light", DravoLor.SubSpellDictionaryTier2Light), (2, "neutral", DravoLor.SubSpellDictionaryTier2Neutral), (2, "dark", DravoLor.SubSpellDictionaryTier2Dark),
                (3, "light", DravoLor.SubSpellDictionaryTier3Light), (3, "neutral", DravoLor.SubSpellDictionaryTier3Neutral), (3, "dark", DravoLor.SubSpellDictionaryTier3Dark),
            };
            foreach (var (tier, essence, table) in byTierAndEssence)
            {
                // Both key lists are sorted before comparing, so only their contents count, not
                // the order of the dictionary.
                var expected = DravoLor.FullSpellDictionary.Where(kv => kv.Value.Tier == tier && kv.Value.EssenceType == essence).Select(kv => kv.Key).OrderBy(k => k);
                Assert.Equal(expected, table.Keys.OrderBy(k => k));
            }
            // This checks one known entry directly, so the sub-tables cannot all pass by being
            // empty alongside an empty table.
            Assert.Contains("gravitywell1", DravoLor.SubSpellDictionaryTier3Dark.Keys);
        }
    }
}
