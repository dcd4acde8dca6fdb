// Stand-in for the host game's API.
using System.Collections.Concurrent;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;

namespace Vintagestory.API.Client
{
    public interface IClientWorldAccessor : IWorldAccessor
    {
        IClientPlayer Player { get; }
        new IClientGameCalendar Calendar { get; }
        void AddCameraShake(float strengh);
        void SetCameraShake(float strengh);
        void ReduceCameraShake(float amount);
        /// <summary>The rgba colour tinted by the climate and season colour maps at that position.</summary>
        int ApplyColorMapOnRgba(ColorMap climateColorMap, ColorMap seasonColorMap, int color, int posX, int posY, int posZ, bool flipRb = true);
        /// <summary>The rgba colour tinted by the named colour maps for the given rainfall and temperature.</summary>
        int ApplyColorMapOnRgba(string climateColorMap, string seasonColorMap, int color, int rain, int temp, bool flipRb = true);
        /// <summary>The rgba colour tinted by the named colour maps at that position.</summary>
        int ApplyColorMapOnRgba(string climateColorMap, string seasonColorMap, int color, int posX, int posY, int posZ, bool flipRb = true);
        /// <summary>The climate the colour maps read at the position; null for a block not tinted by climate.</summary>
        ColorMapData? GetColorMapData(Block block, int posX, int posY, int posZ);
        ConcurrentDictionary<long, Entity> LoadedEntities { get; }
        CollisionTester CollisionTester { get; }
        /// <summary>Shows the blocks in the highlight slot; an empty list clears the slot.</summary>
        void HighlightBlocks(IPlayer player, int highlightSlotId, System.Collections.Generic.List<Vintagestory.API.MathTools.BlockPos> blocks, System.Collections.Generic.List<int> colors, EnumHighlightBlocksMode mode = EnumHighlightBlocksMode.Absolute, EnumHighlightShape shape = EnumHighlightShape.Arbitrary, float scale = 1f);
        void HighlightBlocks(IPlayer player, int highlightSlotId, System.Collections.Generic.List<Vintagestory.API.MathTools.BlockPos> blocks, EnumHighlightBlocksMode mode = EnumHighlightBlocksMode.Absolute, EnumHighlightShape shape = EnumHighlightShape.Arbitrary);
        ILoadedSound LoadSound(SoundParams param);
    }
}
