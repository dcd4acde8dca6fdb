using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace daldania;

/// <summary>
/// Holds up to four knives, shown standing in the block: a held knife goes into the first free
/// slot, an empty hand takes the last one put in.
/// </summary>
public class BlockEntityKnifeBlock : BlockEntityDisplay
{
    private readonly InventoryGeneric inventory;

    public BlockEntityKnifeBlock()
    {
        inventory = new InventoryDisplayed(this, 4, "knifeblock-0", null);
    }

    public override string InventoryClassName => "knifeblock";

    public override InventoryBase Inventory => inventory;

    public bool OnInteract(IPlayer byPlayer)
    {
        ItemSlot handSlot = byPlayer.InventoryManager.ActiveHotbarSlot;

        if (handSlot.Empty)
        {
            for (int i = inventory.Count - 1; i >= 0; i--)
            {
                if (inventory[i].Empty) continue;
                ItemStack knife = inventory[i].TakeOut(1);
                if (!byPlayer.InventoryManager.TryGiveItemstack(knife))
                {
                    Api.World.SpawnItemEntity(knife, Pos);
                }
                Changed();
                return true;
            }
            return false;
        }

        if (handSlot.Itemstack.Collectible.Tool != EnumTool.Knife) return false;

        for (int i = 0; i < inventory.Count; i++)
        {
            if (!inventory[i].Empty) continue;
            if (handSlot.TryPutInto(Api.World, inventory[i], 1) == 0) return false;
            Api.World.PlaySoundAt(new AssetLocation("sounds/player/build"), byPlayer.Entity, byPlayer);
            Changed();
            return true;
        }

        return false;
    }

    private void Changed()
    {
        MarkDirty(true);
        updateMeshes();
    }

    /// <summary>
    /// The knives stand side by side along the block, turned with its facing.
    /// </summary>
    protected override float[][] genTransformationMatrices()
    {
        float[][] tfMatrices = new float[inventory.Count][];
        int rotY = Block?.Attributes?["facing"].AsInt(0) ?? 0;

        for (int i = 0; i < inventory.Count; i++)
        {
            tfMatrices[i] = new Matrixf()
                .Translate(0.5f, 0, 0.5f)
                .RotateYDeg(90 * rotY)
                .Translate(-0.5f + (i + 1) / 5f, 0.25f, 0)
                .Values;
        }

        return tfMatrices;
    }
}
