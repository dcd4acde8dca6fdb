/*
 * Defines a creature type with no custom logic: every lifecycle override simply calls the
 * EntityAgent base. It fixes MaterialDensity at 100 and keeps gravity on. LastAttackTime is a
 * public slot that nothing in this class reads or writes, so any attack timing must come from
 * elsewhere.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.common.entity;

public class EntitySentinelRM : EntityAgent
{
    private double mul1_nh;
    private double mul2_nh;
    public long LastAttackTime { get; set; }
    public static string NAME { get; } = "EntitySentinelRM";

    public override float MaterialDensity => 100;
    public override bool ApplyGravity => true;
    public EntitySentinelRM() : base()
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
    }

    public override void OnInteract(EntityAgent byEntity, ItemSlot itemslot, Vec3d hitPosition, EnumInteractMode mode)
    {
        base.OnInteract(byEntity, itemslot, hitPosition, mode);
    }
}
