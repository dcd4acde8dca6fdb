/*
 * Defines an agent entity that builds its particle system on initialization, stops a leftover hurt
 * animation once dead, and in two calendar windows may drop one extra seasonal head item. That
 * roll happens inside GetDrops: a 5% chance, then a weighted pick among seven October–November or
 * two December variants. The chosen item is spawned straight into the world, and the normal drop
 * list is returned unchanged.
 */
using System;
using dravolor.src.common.helper;
using dravolor.src.common.particle;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Common.Entities;
using Vintagestory.GameContent;

namespace dravolor.src.common.entity;

public class EntityDroneRM : EntityAgent
{
  public ParticleSystemRM ParticlesRM;
  
  public bool IsSummonedCreature { get; set; }
  
  public static string NAME { get; } = "EntityDroneRM";
  
  private double mul1_nh = 0;
  
  private double mul2_nh = 0;

  
  #region entity
  
  public EntityDroneRM() : base() { }
  
  public override float MaterialDensity => 100;

  public override bool ApplyGravity => true;

  public override void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d)
  {
    base.Initialize(properties, api, InChunkIndex3d);
    
    // Built after base.Initialize, so ParticlesRM stays null until Initialize has run.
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

    // Checked on every tick while dead, so a hurt animation that is still running at death, or
    // that starts later, is stopped.
    if (Alive == false)
    {
      if (AnimManager.IsAnimationActive("hurt"))
      {
        AnimManager.StopAnimation("hurt");
      }
    }

  }

  public override void OnInteract(EntityAgent byEntity, ItemSlot itemslot, Vec3d hitPosition, EnumInteractMode mode)
  {
    base.OnInteract(byEntity, itemslot, hitPosition, mode);
  }

  public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer)
  {
    // DateTime.Today is the local date of the machine running this code; the two windows are
    // tested separately but never overlap.
    if ((DateTime.Today.Month == 10 && DateTime.Today.Day >= 15) || (DateTime.Today.Month == 11 && DateTime.Today.Day <= 5))
    {
      // Next(1, 101) yields 1 to 100, so the values 96 to 100 give a 5% chance.
      int rnd_spawnchance = Api.World.Rand.Next(1, 101);
      if (rnd_spawnchance >= 96)
      {
        // Next(1, 116) yields 1 to 115, matched by descending thresholds: 100–115 gives variant 1
        // (16 of 115), 85–99 variant 2 (15), 60–84 variant 3 (25), 45–59, 30–44 and 15–29 variants
        // 4 to 6 (15 each), and 1–14 variant 7 (14).
        int rnd_itemtype_ = Api.World.Rand.Next(1, 116);
        if (rnd_itemtype_ >= 100)
        {
          Item HolidayHead1 = world.GetItem(new AssetLocation("dravolor:holidayhead-halloween1")); 
          // Spawned at the block's centre rather than added to the returned array, so it lands in
          // addition to whatever base.GetDrops gives.
          world.SpawnItemEntity(new ItemStack(HolidayHead1, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5));
        }
        else if (rnd_itemtype_ >= 85)
        {
          Item HolidayHead2 = world.GetItem(new AssetLocation("dravolor:holidayhead-halloween2"));
          world.SpawnItemEntity(new ItemStack(HolidayHead2, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5));
        }
        else if (rnd_itemtype_ >= 60)
        {
          Item HolidayHead3 = world.GetItem(new AssetLocation("dravolor:holidayhead-halloween3"));
          world.SpawnItemEntity(new ItemStack(HolidayHead3, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5));
        }
        else if (rnd_itemtype_ >= 45)
        {
          Item HolidayHead4 = world.GetItem(new AssetLocation("dravolor:holidayhead-halloween4"));
          world.SpawnItemEntity(new ItemStack(HolidayHead4, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5));
        }
        else if (rnd_itemtype_ >= 30)
        {
          Item HolidayHead5 = world.GetItem(new AssetLocation("dravolor:holidayhead-halloween5"));
          world.SpawnItemEntity(new ItemStack(HolidayHead5, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5));
        }
        else if (rnd_itemtype_ >= 15)
        {
          Item HolidayHead6 = world.GetItem(new AssetLocation("dravolor:holidayhead-halloween6"));
          world.SpawnItemEntity(new ItemStack(HolidayHead6, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5));
        }
        else
        {
          Item HolidayHead7 = world.GetItem(new AssetLocation("dravolor:holidayhead-halloween7"));
          world.SpawnItemEntity(new ItemStack(HolidayHead7, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5));
        }
      }
    }

    if (DateTime.Today.Month == 12 && DateTime.Today.Day >= 15 && DateTime.Today.Day <= 31)
    {
      int rnd_spawnchance = Api.World.Rand.Next(1, 101);
      if (rnd_spawnchance >= 96)
      {
        // Also 1 to 100: 50–100 picks the first variant (51%) and 1–49 the second (49%).
        int rnd_itemtype_ = Api.World.Rand.Next(1, 101);
        if (rnd_itemtype_ >= 50)
        {
          Item HolidayHead1 = world.GetItem(new AssetLocation("dravolor:holidayhead-christmas1"));
          world.SpawnItemEntity(new ItemStack(HolidayHead1, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5));
        }
        else
        {
          Item HolidayHead2 = world.GetItem(new AssetLocation("dravolor:holidayhead-christmas2"));
          world.SpawnItemEntity(new ItemStack(HolidayHead2, 1), new Vec3d(pos.X + 0.5, pos.Y + 0.5, pos.Z + 0.5));
        }
      }
    }
    
    return base.GetDrops(world, pos, byPlayer);
  }
  #endregion
}
