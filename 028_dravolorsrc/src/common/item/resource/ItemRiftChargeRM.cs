/*
 * Defines an item that opens a rift at the holder's eye position when the interact action is held
 * and released while sneaking. It registers the rift with the rift mod system and, on the server,
 * posts a chat notice to that player. The tooltip shows a lore line only when the client player's
 * watched attribute marks magic as unlocked; otherwise it shows a placeholder message. The item's
 * code parts build the language keys. A release spawns a rift only when the second code part is
 * "rift".
 */
using Vintagestory.API.Common;
using Vintagestory.API.Client;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using System.Text;
using dravolor.src.common.particle;

namespace dravolor.src.common.item.resource;

public class ItemRiftChargeRM : Item
{
  public static string NAME { get; } = "ItemRiftChargeRM";

  protected ModSystemRifts RiftSys;
  private ICoreClientAPI capi { get; set; }
  public SimpleParticleProperties particlesHeld;

  private readonly ParticleSystemRM ParticleSystem = new ParticleSystemRM();

  public  ItemRiftChargeRM() { }
  /// <summary>
  /// Runs once per side when the item loads. It caches the rift mod system that SpawnRiftAtLocation
  /// writes into, so rift spawning depends on this having run first.
  /// </summary>
  public override void OnLoaded(ICoreAPI api)
  {
    base.OnLoaded(api);

    this.capi = api as ICoreClientAPI;
    this.ParticleSystem.InitEntityParticles();
    this.RiftSys = api.ModLoader.GetModSystem<ModSystemRifts>();

    // Builds the base particle template once. SpawnParticles later overwrites its position, size,
    // model, opacity and color on this same shared instance.
    particlesHeld = new SimpleParticleProperties(
      1, 1,
      ColorUtil.ToRgba(50, 220, 220, 220),
      new Vec3d(), new Vec3d(),
      new Vec3f(-0.1f, -0.1f, -0.1f), new Vec3f(0.1f, 0.1f, 0.1f),
      1.5f,
      0f,
      0.5f, 0.75f,
      EnumParticleModel.Cube
    );
    particlesHeld.SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.6f);
    particlesHeld.AddPos.Set(0.1f, 0.1f, 0.1f);

    particlesHeld.addLifeLength = 0.5f;
    particlesHeld.RandomVelocityChange = true;
  }

  public override void GetHeldItemInfo(
    ItemSlot inSlot,
    StringBuilder dsc,
    IWorldAccessor world,
    bool withDebugInfo
  )
  {
    string nameFirst = inSlot.Itemstack.Collectible.FirstCodePart();
    // Only the client checks the unlock flag, so a server-side call always appends the lore line.
    if (world.Side.IsClient())
    {
      ICoreClientAPI capi = api as ICoreClientAPI;
      // The flag defaults to false, so a missing value hides the lore and shows the placeholder
      // instead.
      if (!capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
      {
        dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
        dsc.AppendLine(Lang.Get(" "));
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        return;
      }
    }

    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + nameFirst + "-" + 1));
    dsc.AppendLine(Lang.Get(" "));

    base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
  }

  public override void OnHeldInteractStart(
    ItemSlot slot,
    EntityAgent byEntity,
    BlockSelection blockSel,
    EntitySelection entitySel,
    bool firstEvent,
    ref EnumHandHandling handling
  )
  {
    base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);
    // Only the first event of a press counts, and only while sneaking does the item claim the
    // interaction with PreventDefault.
    if (!firstEvent) return;

    EntityControls ctrl = byEntity.Controls;
    if (!ctrl.Sneak) return;

    handling = EnumHandHandling.PreventDefault;
  }

  public override bool OnHeldInteractStep(
    float secondsUsed,
    ItemSlot slot,
    EntityAgent byEntity,
    BlockSelection blockSel,
    EntitySelection entitySel
  )
  {
    EntityControls ctrl = byEntity.Controls;
    // Returning false ends the hold as soon as sneaking is released; while sneaking, the hold
    // continues with no time limit.
    if (!ctrl.Sneak) return false;

    return true;
  }

  public override void OnHeldInteractStop(
    float secondsUsed,
    ItemSlot slot,
    EntityAgent byEntity,
    BlockSelection blockSel,
    EntitySelection entitySel
  )
  {
    // The player must still be sneaking at release, or nothing spawns.
    EntityControls ctrl = byEntity.Controls;
    if (!ctrl.Sneak) return;
    if (byEntity is not EntityPlayer) return;

    string nameSecond = slot.Itemstack.Collectible.FirstCodePart(1);

    EntityPlayer? playerIn = byEntity as EntityPlayer;

    if (nameSecond == "rift")
    {
      this.RunAdminToolSpawnRift(playerIn, slot);
    }
  }

  public override EnumItemStorageFlags GetStorageFlags(ItemStack itemstack)
  {
    // An empty backpack-capable stack may also go in general slots; a non-empty one keeps only its
    // declared flags.
    if ((this.StorageFlags & EnumItemStorageFlags.Backpack) > 0 && CollectibleObject.IsEmptyBackPack(itemstack))
    {
      return EnumItemStorageFlags.Backpack | EnumItemStorageFlags.General;
    }

    return this.StorageFlags;
  }

  public override void InGuiIdle(IWorldAccessor world, ItemStack stack)
  {
  }

  private void RunAdminToolSpawnRift(EntityPlayer? playerIn, ItemSlot slot)
  {
    string nameFirst = slot.Itemstack.Collectible.FirstCodePart();
    string nameSecond = slot.Itemstack.Collectible.FirstCodePart(1);

    // Spawns a rift of size 3 lasting about 60 in-game hours; the server alone spawns and
    // broadcasts it and sends the chat message below.
    if (playerIn.World.Side != EnumAppSide.Server) return;
    this.SpawnRiftAtLocation(playerIn, 3f, 60);
    // Looks up the server player by UID to reach SendMessage; the key joins both code parts,
    // so first part "x" and second part "rift" give msg-x-rift-riftspawned.
    IServerPlayer serverplayerin = playerIn.World.PlayerByUid(playerIn.PlayerUID) as IServerPlayer;
    serverplayerin.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:msg-" + nameFirst + "-" + nameSecond + "-riftspawned"), EnumChatType.Notification);
  }

  public void SpawnRiftAtLocation(EntityPlayer playerIn, float sizeIn, double dieIn)
  {
    // Feet position plus the local eye offset places the rift at head height.
    Vec3d vec = playerIn.Pos.XYZ.Add(playerIn.LocalEyePos);
    float size = sizeIn;
    // NextDouble adds a fraction in [0,1) of an hour: with TotalHours 100 and dieIn 60, the rift
    // dies between 160 and 161.
    Rift rift = new Rift
    {
      RiftId = this.RiftSys.NextRiftId,
      Position = vec,
      Size = size,
      SpawnedTotalHours = this.api.World.Calendar.TotalHours,
      DieAtTotalHours = this.api.World.Calendar.TotalHours + this.api.World.Rand.NextDouble() + dieIn
    };
    // Storing by id replaces any rift already under that id, and the mod system then broadcasts
    // the updated set.
    this.RiftSys.riftsById[rift.RiftId] = rift;
    this.RiftSys.BroadCastRifts((IPlayer)null);
  }

  private void SpawnParticles(IWorldAccessor world, Vec3d pos, bool final)
  {
    // Always spawns when final; otherwise only when NextDouble exceeds 0.8, about one call in
    // five.
    if (!(final || world.Rand.NextDouble() > 0.8))
      return;
    int num1 = 110 + world.Rand.Next(15);
    int num2 = 100 + world.Rand.Next(50);
    // These writes change the shared template, so they persist for every later spawn from
    // particlesHeld.
    this.particlesHeld.MinPos = pos;
    this.particlesHeld.MinSize = 0.2f;
    this.particlesHeld.ParticleModel = EnumParticleModel.Quad;
    this.particlesHeld.OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -150f);
    this.particlesHeld.Color = ColorUtil.ToRgba(150, 53, 20, 4);
    world.SpawnParticles(this.particlesHeld);
  }
}
