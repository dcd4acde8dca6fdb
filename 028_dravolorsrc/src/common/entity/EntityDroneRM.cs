/*
 * Runs a flying drone creature whose only custom behaviour is cleanup on death and a rare seasonal
 * bonus drop. Each tick, once the drone is dead, any running "hurt" animation is stopped. On
 * death, GetDrops may spawn one extra holiday item into the world through
 * RMUtilities.SpawnHolidayDrop and then returns the normal drops unchanged. The season is taken
 * from DateTime.Today on the machine that runs GetDrops.
 */
using System;
using System.Collections.Generic;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.common.entity;

public class EntityDroneRM : EntityAgent
{
    private double mul1_nh;
    private double mul2_nh;
    public static string NAME { get; } = "EntityDroneRM";

    public bool IsSummonedCreature { get; set; } = false;

    public override float MaterialDensity => 100;
    public override bool ApplyGravity => true;

    public EntityDroneRM() : base()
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

        // The killing hit can leave the "hurt" animation running, so it is stopped on every tick
        // after death rather than once.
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

    public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer)
    {
        // The autumn and winter windows use different months, so at most one of the two holiday
        // blocks can run for a given day.
        bool isHalloweenDrop = (DateTime.Today.Month == 10 && DateTime.Today.Day >= 15) || (DateTime.Today.Month == 11 && DateTime.Today.Day <= 5);
        if (isHalloweenDrop)
        {
            // Next(1, 101) returns 1 to 100, so the check below passes for 1, 2, 3 or 4, a 4%
            // chance per death.
            int randomChance = Api.World.Rand.Next(1, 101);
            if (randomChance <= 4)
            {
                // Each entry pairs an item code with a flag passed on to SpawnHolidayDrop; only
                // the three pumpkin entries carry true. With 11 entries, each has a 1 in 11 chance
                // once the 4% roll succeeds.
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
                // The holiday item is spawned straight into the world at the death position, so it
                // is not added to the array that this method returns.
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

        // The base drops are returned whether or not a holiday item was spawned.
        return base.GetDrops(world, pos, byPlayer);
    }
}
