/*
 * Runs a creature that is nudged upward each tick, plus the same death cleanup and seasonal drop
 * as the other creatures. OnGameTick adds a small upward push while the creature's feet are in
 * liquid. While it is alive, a second push is added whenever the block below it is not air, which
 * IsCreatureBelowAir works out through FindBlockUnderEntity. After death the "hurt" animation is
 * stopped. GetDrops may add a holiday item before returning the normal drops.
 */
using System;
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.common.entity;

public class EntitySentryRM : EntityAgent
{
    private double mul1_nh;
    private double mul2_nh;
    public static string NAME { get; } = "EntitySentryRM";

    public bool IsSummonedCreature { get; set; } = false;

    public override float MaterialDensity => 100;
    public override bool ApplyGravity => true;

    public EntitySentryRM() : base()
    {

    }

    public override void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d)
    {
        base.Initialize(properties, api, InChunkIndex3d);
    }

    public override void OnEntitySpawn()
    {
        base.OnEntitySpawn();
    }

    public override void OnGameTick(float dt)
    {
        base.OnGameTick(dt);
        if (FeetInLiquid)
        {
            // Adds 0.005 to vertical motion on every tick the feet are in liquid, so the lift
            // builds up over consecutive ticks.
            Pos.Motion.Set(new Vec3d(Pos.Motion.X, Pos.Motion.Y + 0.005, Pos.Motion.Z));
        }

        // This push applies only when the block below is not air. If the creature is also in
        // liquid, both pushes add up to 0.006 per tick.
        if (!IsCreatureBelowAir() && Alive)
        {
            Pos.Motion.Set(new Vec3d(Pos.Motion.X, Pos.Motion.Y + 0.001, Pos.Motion.Z));
        }

        if (Alive == false)
        {
            if (AnimManager.IsAnimationActive("hurt"))
                AnimManager.StopAnimation("hurt");
        }
    }

    public override void OnInteract(EntityAgent byEntity, ItemSlot itemslot, Vec3d hitPosition, EnumInteractMode mode)
    {
        base.OnInteract(byEntity, itemslot, hitPosition, mode);
    }

    public bool IsCreatureBelowAir()
    {
        // Block id 0 is air, so this returns true only when the block one below the creature's
        // position is empty.
        if (FindBlockUnderEntity(this, 1).Id == 0) return true;
        return false;
    }

    public Block FindBlockUnderEntity(Entity parEntity, int blockpos)
    {
        // The block position comes from this entity's own Pos, but the world and dimension come
        // from parEntity. Example: at whole-block Y 64 with blockpos 1, the block read is at Y 63
        // in the same column.
        var localBlockAccessor = parEntity.World.BlockAccessor.GetBlock(
            new BlockPos(
                Pos.XYZInt.X,
                Pos.XYZInt.Y - blockpos,
                Pos.XYZInt.Z,
                parEntity.Pos.Dimension

            ));
        return localBlockAccessor;
    }

    public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer)
    {
        // The autumn and winter windows use different months, so at most one holiday drop can
        // spawn per death. Each window has its own 4% roll on Next(1, 101), which yields 1 to 100.
        bool isHalloweenDrop = (DateTime.Today.Month == 10 && DateTime.Today.Day >= 15) || (DateTime.Today.Month == 11 && DateTime.Today.Day <= 5);
        if (isHalloweenDrop)
        {
            int randomChance = Api.World.Rand.Next(1, 101);
            if (randomChance <= 4)
            {
                List<(string holidayFace, bool holidayLight)> dropFaceOptions = new()
                {
                    ("dravolor:holidayhead-halloween1", false),
                    ("dravolor:holidayhead-halloween2", false),
                    ("dravolor:holidayhead-halloween3", false),
                    ("dravolor:holidayhead-halloween4", false),
                    ("dravolor:holidayhead-halloween5", false),
                    ("dravolor:holidayhead-halloween6", false),
                    ("dravolor:holidayhead-halloween7", false),
                    ("dravolor:holidayhead-halloween8", false),
                    ("dravolor:pumpkin-normal-lantern-up", true),
                    ("dravolor:pumpkin-purple-lantern-up", true),
                    ("dravolor:pumpkin-green-lantern-up", true),
                };
                (string holidayFace, bool holidayLight) randomFaceOption = dropFaceOptions[Api.World.Rand.Next(dropFaceOptions.Count)];
                // The chosen item is spawned directly into the world. The array returned below
                // still holds only the base drops.
                RMUtilities.SpawnHolidayDrop(world: world, pos: pos, (randomFaceOption.holidayFace, randomFaceOption.holidayLight));
            }
        }

        bool isChristmasDrop = (DateTime.Today.Month == 12 && DateTime.Today.Day >= 15) ||
        (DateTime.Today.Month == 1 && DateTime.Today.Day == 1);
        if (isChristmasDrop)
        {
            int randomChance = Api.World.Rand.Next(1, 101);
            if (randomChance <= 4)
            {
                List<(string holidayFace, bool holidayLight)> dropFaceOptions = new()
                {
                    ("dravolor:holidayhead-christmas1", false),
                    ("dravolor:holidayhead-christmas2", false),
                };
                (string holidayFace, bool holidayLight) randomFaceOption = dropFaceOptions[Api.World.Rand.Next(dropFaceOptions.Count)];
                RMUtilities.SpawnHolidayDrop(world: world, pos: pos, (randomFaceOption.holidayFace, randomFaceOption.holidayLight));
            }
        }

        return base.GetDrops(world, pos, byPlayer);
    }
}
