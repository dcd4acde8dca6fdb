/*
 * Defines an agent entity that falls under gravity, builds its own particle system at
 * initialization and, each tick, nudges its vertical motion up when it stands in liquid or when
 * the block directly below it is not air. When dead it stops any running hurt animation. Its drops
 * follow the same seasonal rules as the ravager: a 5 in 100 roll for a random head item in two
 * calendar windows, spawned at the block centre, before the base drops are returned.
 */
using dravolor.src.common.particle;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.entity
{
    public class EntitySentryRM : EntityAgent
    {
        public static string NAME { get; } = "EntitySentryRM";

        public ParticleSystemRM ParticlesRM;

        public bool IsSummonedCreature { get; set; }

        double mul1_nh = default(double);
        double mul2_nh = default(double);

        public EntitySentryRM()
        {
        }

        public override float MaterialDensity => 100;
        public override bool ApplyGravity { get => true; }

        public override void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d)
        {
            base.Initialize(properties, api, InChunkIndex3d);

            ParticlesRM = new ParticleSystemRM();
            ParticlesRM.InitEntityParticles();
        }

        public override void OnEntitySpawn()
        {
            base.OnEntitySpawn();
        }

        public override void OnGameTick(float dt)
        {
            base.OnGameTick(dt);

            // Adds 0.01 upward motion per tick while the feet are in liquid.
            if (this.FeetInLiquid)
            {
                this.Pos.Motion.Set(new Vec3d(this.Pos.Motion.X, this.Pos.Motion.Y + 0.01, this.Pos.Motion.Z));
            }
            // Also adds 0.01 while alive with a non-air block below, so in liquid over a solid
            // floor the push doubles to 0.02 per tick.
            if (!this.IsCreatureBelowAir() && this.Alive)
            {
                this.Pos.Motion.Set(new Vec3d(this.Pos.Motion.X, this.Pos.Motion.Y + 0.01, this.Pos.Motion.Z));
            }

            // A dead entity drops its hurt animation so that it does not keep playing.
            if (this.Alive == false)
            {
                if (this.AnimManager.IsAnimationActive("hurt"))
                {
                    AnimManager.StopAnimation("hurt");
                }
            }

            
        }

        public override void OnInteract(EntityAgent byEntity, ItemSlot itemslot, Vec3d hitPosition, EnumInteractMode mode)
        {
            base.OnInteract(byEntity, itemslot, hitPosition, mode);
        }

        public bool IsCreatureBelowAir()
        {
            // Checks the block one below; id 0 counts as air.
            if (FindBlockUnderEntity(this, 1).Id == 0) { return true; }
            return false;
        }

        public Block FindBlockUnderEntity(Entity parEntity, int blockpos)
        {
            // Position comes from this entity's integer position, not from parEntity, which
            // supplies only the world accessor; blockpos is how many blocks down to look, in
            // dimension 0.
            Block blockBelow = parEntity.World.BlockAccessor.GetBlock(new BlockPos(Pos.XYZInt.X, Pos.XYZInt.Y - blockpos, Pos.XYZInt.Z, dimension: 0));
            return blockBelow;
        }

        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer)
        {
            // Seasonal window checked against the local calendar date; inside it, a roll of 96 to
            // 100 out of 100 gives a 5 in 100 chance of a head drop.
            if ((DateTime.Today.Month == 10 && DateTime.Today.Day >= 15) || (DateTime.Today.Month == 11 && DateTime.Today.Day <= 5))
            {
                int randomValue = Api.World.Rand.Next(1, 101);
                if (randomValue >= 96)
                {
                    // Bands over 1 to 115 give the first head 16 values, the last head 14, the
                    // band from 60 to 84 gets 25, and every other band gets 15.
                    int randomPumpkin = Api.World.Rand.Next(1, 116);
                    if (randomPumpkin >= 100)
                    {
                        Item itemStackToSpawn = world.GetItem(new AssetLocation("dravolor:holidayhead-halloween1"));
                        world.SpawnItemEntity(new ItemStack(itemStackToSpawn, 1), new Vec3d(pos.X + 0.5f, pos.Y + 0.5f, pos.Z + 0.5f));
                    }
                    else if (randomPumpkin >= 85)
                    {
                        Item itemStackToSpawn = world.GetItem(new AssetLocation("dravolor:holidayhead-halloween2"));
                        world.SpawnItemEntity(new ItemStack(itemStackToSpawn, 1), new Vec3d(pos.X + 0.5f, pos.Y + 0.5f, pos.Z + 0.5f));
                    }
                    else if (randomPumpkin >= 60)
                    {
                        Item itemStackToSpawn = world.GetItem(new AssetLocation("dravolor:holidayhead-halloween3"));
                        world.SpawnItemEntity(new ItemStack(itemStackToSpawn, 1), new Vec3d(pos.X + 0.5f, pos.Y + 0.5f, pos.Z + 0.5f));
                    }
                    else if (randomPumpkin >= 45)
                    {
                        Item itemStackToSpawn = world.GetItem(new AssetLocation("dravolor:holidayhead-halloween4"));
                        world.SpawnItemEntity(new ItemStack(itemStackToSpawn, 1), new Vec3d(pos.X + 0.5f, pos.Y + 0.5f, pos.Z + 0.5f));
                    }
                    else if (randomPumpkin >= 30)
                    {
                        Item itemStackToSpawn = world.GetItem(new AssetLocation("dravolor:holidayhead-halloween5"));
                        world.SpawnItemEntity(new ItemStack(itemStackToSpawn, 1), new Vec3d(pos.X + 0.5f, pos.Y + 0.5f, pos.Z + 0.5f));
                    }
                    else if (randomPumpkin >= 15)
                    {
                        Item itemStackToSpawn = world.GetItem(new AssetLocation("dravolor:holidayhead-halloween6"));
                        world.SpawnItemEntity(new ItemStack(itemStackToSpawn, 1), new Vec3d(pos.X + 0.5f, pos.Y + 0.5f, pos.Z + 0.5f));
                    }
                    else
                    {
                        Item itemStackToSpawn = world.GetItem(new AssetLocation("dravolor:holidayhead-halloween7"));
                        world.SpawnItemEntity(new ItemStack(itemStackToSpawn, 1), new Vec3d(pos.X + 0.5f, pos.Y + 0.5f, pos.Z + 0.5f));
                    }

                }
            }

            if (DateTime.Today.Month == 12 && (DateTime.Today.Day >= 15 && DateTime.Today.Day <= 31))
            {
                int randomValue = Api.World.Rand.Next(1, 101);
                if (randomValue >= 96)
                {
                    int randomChristmas = Api.World.Rand.Next(1, 101);
                    // 51 of the 100 possible values pick the first head.
                    if (randomChristmas >= 50)
                    {
                        Item itemStackToSpawn = world.GetItem(new AssetLocation("dravolor:holidayhead-christmas1"));
                        world.SpawnItemEntity(new ItemStack(itemStackToSpawn, 1), new Vec3d(pos.X + 0.5f, pos.Y + 0.5f, pos.Z + 0.5f));
                    }
                    else
                    {
                        Item itemStackToSpawn = world.GetItem(new AssetLocation("dravolor:holidayhead-christmas2"));
                        world.SpawnItemEntity(new ItemStack(itemStackToSpawn, 1), new Vec3d(pos.X + 0.5f, pos.Y + 0.5f, pos.Z + 0.5f));
                    }
                }
            }
            // Seasonal items are spawned straight into the world; the returned drops are the base
            // ones alone.
            return base.GetDrops(world, pos, byPlayer);
        }
    }
}
