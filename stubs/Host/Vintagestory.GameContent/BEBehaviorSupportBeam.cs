// Stand-in for the host game's API.
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>The beams a block holds; each is listed with the side's ModSystemSupportBeamPlacer while it stands.</summary>
    public class BEBehaviorSupportBeam : BlockEntityBehavior
    {
        public PlacedBeam[] Beams = new PlacedBeam[0];
        ModSystemSupportBeamPlacer placer;

        public BEBehaviorSupportBeam(BlockEntity blockentity) : base(blockentity) { }

        public override void Initialize(ICoreAPI api, JsonObject properties)
        {
            base.Initialize(api, properties);
            placer = api.ModLoader.GetModSystem<ModSystemSupportBeamPlacer>();
        }

        Vec3d Absolute(Vec3d rel) => Pos.ToVec3d().Add(rel);

        /// <summary>Adds a beam with ends relative to this block, made of the given block.</summary>
        public void AddBeam(Vec3d start, Vec3d end, Block material)
        {
            Beams = Beams.Append(new PlacedBeam { Start = start, End = end, BlockId = material?.BlockId ?? 0 }).ToArray();
            placer?.OnBeamAdded(Absolute(start), Absolute(end));
            Blockentity.MarkDirty(true);
        }

        /// <summary>Removes the beam at index; with drop, one of its block falls at the beam's middle.</summary>
        public void BreakBeam(int index, bool drop = true)
        {
            if (index < 0 || index >= Beams.Length) return;
            var beam = Beams[index];
            Beams = Beams.Where((_, i) => i != index).ToArray();
            var start = Absolute(beam.Start);
            var end = Absolute(beam.End);
            placer?.OnBeamRemoved(start, end);
            var material = Api.World.GetBlock(beam.BlockId);
            if (drop && beam.BlockId != 0 && material != null && Api.Side == EnumAppSide.Server)
            {
                Api.World.SpawnItemEntity(new ItemStack(material), (start + end) / 2);
            }
            Blockentity.MarkDirty(true);
        }

        public override void OnBlockRemoved()
        {
            foreach (var beam in Beams) placer?.OnBeamRemoved(Absolute(beam.Start), Absolute(beam.End));
            base.OnBlockRemoved();
        }
    }
}
