using System;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace LoggingMod
{
    public class BEStickStorage : BlockEntity
    {
        public const int MaxSticks = 128;
        /// <summary>How many additional storestick.json mesh instances we draw (each holds up to 4 sticks).</summary>
        const int MaxVisualMeshes = 32; // 32 * 4 = 128 sticks
        const int SticksPerVisual  = 4;

        int _stickCount;
        volatile MeshData _mesh;

        static Shape _stickShape;

        // Per-stick orientation is derived from a deterministic hash of the visual index so the
        // pile looks consistent across sessions and reloads — otherwise every reload would
        // shuffle where each stick lands.
        const float BaseRotationDeg = 0f;
        const int   SticksPerLayer  = 6;      // sticks side-by-side per layer
        const float StickSpacing    = 0.14f;  // gap between sticks at rest
        const float StickFootprintScale = 0.8f;  // slight horizontal shrink per mesh so piles sit a touch narrower

        public int StickCount => _stickCount;

        public bool IsEmpty => _stickCount == 0;
        public bool IsFull  => _stickCount >= MaxSticks;

        public int AddSticks(int amount)
        {
            // Adding beyond capacity is truncated; the return tells the caller how many were
            // actually taken, 0 when full or amount is non-positive.
            int space  = MaxSticks - _stickCount;
            int added  = Math.Min(amount, space);
            if (added <= 0) return 0;
            _stickCount += added;
            MarkDirty(redrawOnClient: true);
            return added;
        }

        public int RemoveSticks(int amount)
        {
            // Removes at most what is stored; 0 or negative requests change nothing and skip the
            // sync.
            int taken = Math.Min(amount, _stickCount);
            if (taken <= 0) return 0;
            _stickCount -= taken;
            MarkDirty(redrawOnClient: true);
            return taken;
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetInt("stickCount", _stickCount);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(tree, worldAccessForResolve);
            _stickCount = tree.GetInt("stickCount", 0);
        }

        int VisualMeshCount
        {
            get
            {
                if (_stickCount == 0) return 0;
                // E.g. 9 sticks need ceil(9 / 4) = 3 visuals; capped at 32, which is exactly 128
                // sticks.
                int needed = (int)Math.Ceiling((double)_stickCount / SticksPerVisual);
                return Math.Min(MaxVisualMeshes, needed);
            }
        }

        int _lastMeshedVisualCount = -1;

        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tess)
        {
            // Rebuild whenever the visible mesh COUNT changes; StickCount alone can change
            // without any visible change (adding sticks to existing visual slots), and would
            // otherwise cause the client to resubmit an unchanged mesh on every tick.
            int vis = VisualMeshCount;
            if (_mesh == null || _lastMeshedVisualCount != vis)
            {
                _mesh = BuildMesh(tess, vis);
                _lastMeshedVisualCount = vis;
            }
            if (_mesh != null)
                mesher.AddMeshData(_mesh);

            // False keeps the block's own default mesh drawn alongside the pile.
            return false;
        }

        MeshData BuildMesh(ITesselatorAPI tess, int visualCount)
        {
            if (visualCount <= 0) return null;

            // The stick shape is loaded straight from its asset; no block is registered for it.
            if (_stickShape == null)
            {
                // The shape is cached statically after the first successful load; a failed load is
                // retried on the next build.
                var res  = Api.Assets.TryGet(new AssetLocation("loggingmod:shapes/storestick.json"));
                _stickShape = res?.ToObject<Shape>();
                if (_stickShape == null) return null;
            }

            tess.TesselateShape(Block, _stickShape, out MeshData baseMesh);
            if (baseMesh == null) return null;

            // Single combined mesh for all visual meshes — combining into one MeshData avoids
            // the builder rebuilding its indices per call and keeps everything submitted as a
            // single immutable pool entry per block entity.
            var combined = new MeshData(
                24 * visualCount,   // vertex capacity guess: 24 vertices per stick shape
                36 * visualCount,   // index capacity guess
                false, true, true, true);

            for (int vi = 0; vi < visualCount; vi++)
            {
                var mesh      = baseMesh.Clone();
                // Distribute sticks 6-per-layer, stacked up in Y. Layer K pushes upward by
                // K*0.12 blocks so the pile builds the way the player added sticks
                // rather than splaying them out in X or Z.
                int layer      = vi / SticksPerLayer;
                int slot       = vi % SticksPerLayer;
                // The last layer may be partial, so centring uses its real count; e.g. 8 visuals
                // give a second layer of 2 centred on slot 0.5.
                int sticksInLayer = Math.Min(SticksPerLayer, visualCount - layer * SticksPerLayer);
                float centerSlot = (sticksInLayer - 1) / 2f;

                // Deterministic per-mesh rotation from vi so stacking feels organic but stays
                // stable across sessions.
                float tilt = (vi * 41) % 9 - 4;                 // +-4 deg about Y
                float yaw  = (vi * 67) % 181 - 90;              // +-90 deg about X

                // With 6 in a layer the slots spread from -0.35 to +0.35 around the centre.
                float offZ = (slot - centerSlot) * StickSpacing; // spreads in Z
                float offX = 0f;
                float offY = layer * 0.12f;                      // 0.12 layer gap = 1.92px between layers (reads as a gap)

                // Compress Z slightly around the block centre so the pile sits in from the
                // block edges; Y stays unscaled to preserve stick length.
                mesh.Scale(new Vec3f(0.5f, 0.5f, 0.5f), 1f, 1.0f, StickFootprintScale);

                // Order: (1) rotate about X around a pivot near the stick's bottom.
                // (2) rotate about Y around the block centre. (3) slide the pile to its
                // slot. Translate is applied last so per-stick offsets stay constant.
                mesh.Rotate(new Vec3f(0.5f, 0.05f, 0.5f), yaw * GameMath.DEG2RAD, 0f, 0f);
                mesh.Rotate(new Vec3f(0.5f, 0.5f, 0.5f), 0f, tilt * GameMath.DEG2RAD, 0f);
                mesh.Translate(offX, offY, offZ);

                combined.AddMeshData(mesh);
            }

            return combined;
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            base.GetBlockInfo(forPlayer, dsc);
            dsc.AppendLine(Lang.Get("loggingmod:stickstorage-info-count", _stickCount, MaxSticks));
        }
    }
}
