using Vintagestory.API.Common;

namespace WindowStorageLib
{
    /// <summary>
    /// The light the block gives off: the brightest light of the items on display, kept in
    /// CachedLightHsv (null when none glows) for BlockWindowStorageLib.GetLightHsv.
    /// </summary>
    public class WindowLightManager
    {
        private readonly BEWindowStorageLib be;

        public WindowLightManager(BEWindowStorageLib be)
        {
            this.be = be;
        }

        public byte[] CachedLightHsv { get; private set; }

        public void Reset() => CachedLightHsv = null;

        public void UpdateLightCache()
        {
            byte[] brightest = null;
            var inv = be.Inventory;
            var blockAccessor = be.Api?.World.BlockAccessor;
            if (inv != null)
            {
                foreach (var slot in inv)
                {
                    if (slot.Empty) continue;
                    var hsv = slot.Itemstack.Collectible.GetLightHsv(blockAccessor, null, slot.Itemstack);
                    if (hsv != null && hsv.Length >= 3 && hsv[2] > 0 && (brightest == null || hsv[2] > brightest[2])) brightest = hsv;
                }
            }
            CachedLightHsv = brightest;
        }

        /// <summary>Lets the world relight the block with the cached light.</summary>
        public void ApplyLight()
        {
            if (be.Api == null || be.Pos == null) return;
            be.Api.World.BlockAccessor.MarkBlockDirty(be.Pos);
        }

        public void OnBlockBroken() => RemoveLight();

        public void OnBlockRemoved() => RemoveLight();

        private void RemoveLight()
        {
            if (CachedLightHsv != null && be.Api != null && be.Pos != null) be.Api.World.BlockAccessor.RemoveBlockLight(CachedLightHsv, be.Pos);
            CachedLightHsv = null;
        }
    }
}
