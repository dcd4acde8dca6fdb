/*
 * Defines a gravity-affected entity that keeps a fall animation running and, when a player with an
 * empty right hand interacts with it, puts one lightning summoned-weapon item in that hand and
 * then removes itself as picked up.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace dravolor.src.common.entity.projectile;

/// <summary>
/// Spell Code
/// </summary>
public class EntitySpellDebug1RM : EntityAgent
{
    public new static string NAME => nameof(EntitySpellDebug1RM);
    public override byte[] LightHsv => base.LightHsv;
    public override float MaterialDensity => 100;
    public override bool ApplyGravity => true;

    public EntitySpellDebug1RM() { }

    public override void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d) {
        // The light value is assigned before base initialization; the LightHsv override only reads
        // back the base value, so this assignment is what the entity reports.
        LightHsv = new byte[] { 0, 0, 22 };
        base.Initialize(properties, api, InChunkIndex3d);
    }

    public override void OnInteract(EntityAgent byEntity, ItemSlot itemslot, Vec3d hitPosition, EnumInteractMode mode) {
        base.OnInteract(byEntity, itemslot, hitPosition, mode);

        if (byEntity is EntityPlayer entityPlayer) {
            // Only an empty right hand receives the item; otherwise the interaction does nothing
            // beyond the base call and the entity stays.
            if (entityPlayer.RightHandItemSlot.Empty == true) {
                var weaponItem = entityPlayer.World.GetItem(new AssetLocation("dravolor:summonedweapon-lightning"));
                entityPlayer.RightHandItemSlot.Itemstack = new ItemStack(weaponItem, 1);
                entityPlayer.RightHandItemSlot.MarkDirty();
                // Removing the entity right after the hand-off ties the despawn to the pickup;
                // without it the entity would remain and could hand out more items.
                this.Die(EnumDespawnReason.PickedUp);
            }
        }
    }

    public override void OnGameTick(float dt) {
        base.OnGameTick(dt);
        // The animation starts only when it is not already active, so ticks do not restart it. The
        // very high ease speeds switch it in and out almost instantly.
        if (!AnimManager.ActiveAnimationsByAnimCode.ContainsKey("fall")) {
            AnimationMetaData animdata = new AnimationMetaData() { Code = "fall", Animation = "fall", AnimationSpeed = 3f, }.Init();
            animdata.EaseInSpeed = 1000f;
            animdata.EaseOutSpeed = 1000f;
            this.AnimManager.StartAnimation(animdata);
        }
    }

}
