/*
 * Drains resin from a stored log trunk while a firepit directly below holds a temperature inside a
 * configured window, banking the millilitres until they can be scraped out as whole units. A
 * server tick every 500 ms advances drain or char progress and marks the entity dirty. Clients
 * rebuild the trunk and fill meshes and start or stop the draining animation from the synced
 * attributes. Per-trunk progress travels on the trunk stack itself, so a trunk moved to another
 * rack resumes where it left off, while the banked resin stays with the rack.
 */
using System;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace LoggingMod
{
    public class BEResinRack : BlockEntity
    {
        private ItemStack _trunk;
        private float _resinMaxMl;          // snapshot at store time — never recalculates
        /// <summary>
        /// Total resin taken from the current trunk; draining stops once this reaches _resinMaxMl.
        /// </summary>
        private float _resinDrainedMl;
        /// <summary>
        /// Seconds spent above MaxHeatForResin while not draining; nothing in this class lowers it
        /// while the trunk stays, so cooling the firepit does not reset it.
        /// </summary>
        private float _charHeatSeconds;
        private bool _charred;
        /// <summary>
        /// Resin collected but not yet extracted; removing the trunk does not clear it, so it stays
        /// with the rack across trunk swaps.
        /// </summary>
        private float _bankedMl;
        private long _listenerId;

        // Tracks the previous tick's draining state so we can detect transitions
        private bool _wasActivelyDraining = false;

        // Animation sync — derived from syncedTree["isActivelyDraining"] on the client
        private bool _syncedIsActivelyDraining;
        private volatile Vintagestory.API.Client.MeshData _mesh;
        private string _lastMeshedKey;

        // Fill-level indicator shown inside the drum; it rises with the banked fraction
        // of the next resin unit.
        private volatile Vintagestory.API.Client.MeshData _fillMesh;
        private string _lastFillKey;

        public bool IsEmpty      => _trunk == null;
        public bool IsCharred    => _charred;
        public float BankedMl    => _bankedMl;
        /// <summary>
        /// True once TryExtractResin would return at least one whole unit.
        /// </summary>
        public bool IsReadyToScrape => _bankedMl >= LoggingConfig.Current.MlPerResinUnit;

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            // The listener is registered on both sides, but OnServerTick returns at once on the
            // client.
            _listenerId = RegisterGameTickListener(OnServerTick, 500);
        }

        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();
            // Stops the 500 ms tick once the block is gone.
            UnregisterGameTickListener(_listenerId);
        }

        public bool IsActivelyDraining
        {
            get
            {
                // Checks run in order: no trunk or charred, then trunk spent, then temperature;
                // both bounds are inclusive, so a firepit at exactly MinHeatForResin or
                // MaxHeatForResin still drains.
                if (_trunk == null || _charred) return false;
                // A trunk of a non-resin wood has a maximum of 0, so it counts as spent from the
                // start.
                if (_resinDrainedMl >= _resinMaxMl) return false;
                float temp = GetFirepitTemperature();
                var cfg = LoggingConfig.Current;
                return temp >= cfg.MinHeatForResin && temp <= cfg.MaxHeatForResin;
            }
        }

        private void OnServerTick(float dt)
        {
            if (Api.Side != EnumAppSide.Server) return;
            if (_trunk == null || _charred) return;

            float temp = GetFirepitTemperature();
            var cfg = LoggingConfig.Current;
            bool dirty = false;

            if (IsActivelyDraining)
            {
                // Rate times elapsed seconds, capped by what remains: at 2 ml/s and dt 0.5 this
                // adds 1 ml, but with only 0.3 ml left it adds 0.3, so the drained total never
                // passes the snapshot.
                float amount = Math.Min(cfg.ResinDrainMlPerSecond * dt, _resinMaxMl - _resinDrainedMl);
                _resinDrainedMl += amount;
                _bankedMl += amount;
                dirty = true;
            }
            else if (temp > cfg.MaxHeatForResin)
            {
                // Overheat counts only while not draining, so a trunk above the window, including
                // a spent one, gathers char time.
                _charHeatSeconds += dt;

                if (_charHeatSeconds >= cfg.CharHeatSecondsRequired)
                {
                    // Charring is permanent for this trunk; once set, the early return above skips
                    // every later tick.
                    _charred = true;
                    InvalidateMesh();
                }

                dirty = true;
            }

            // Re-evaluated after the update because this tick may have just reached the maximum
            // and ended draining.
            bool nowDraining = IsActivelyDraining;
            // Updated every tick but only synced when draining flips or progress changed; clients
            // read it to drive the animation.
            _syncedIsActivelyDraining = nowDraining;
            if (nowDraining != _wasActivelyDraining)
            {
                _wasActivelyDraining = nowDraining;
                dirty = true;
            }
            // MarkDirty(true) sends the new state to clients and asks them to redraw.
            if (dirty) MarkDirty(true);
        }

        private float GetFirepitTemperature()
        {
            // Only a firepit directly below counts; any other block or none gives 0, which reads
            // as too cold.
            var firepit = Api.World.BlockAccessor.GetBlockEntity(Pos.DownCopy()) as BlockEntityFirepit;
            return firepit?.furnaceTemperature ?? 0f;
        }

        public bool TryStoreTrunk(ItemStack trunk, IPlayer byPlayer)
        {
            // A rack holds one trunk; a second store is refused and the caller keeps its stack.
            if (_trunk != null) return false;

            // Works on a clone, so stamping attributes never changes the caller's stack.
            _trunk = trunk.Clone();

            if (_trunk.Attributes.HasAttribute("resinMaxMl"))
            {
                // Trunk was stored previously — reuse the stamped (immutable) snapshot.
                _resinMaxMl = _trunk.Attributes.GetFloat("resinMaxMl");
            }
            else if (IsResinCapable(_trunk))
            {
                // Fresh trunk — compute and stamp the snapshot now so it survives
                // inventory round-trips even when ToItemStack is never called.
                var temp = new TreeTrunkInventory(Api, null);
                // A throwaway inventory with no position reads the log count out of the trunk's
                // attributes.
                temp.FromTreeAttributes(_trunk.Attributes);
                var cfg = LoggingConfig.Current;
                int leakyBonus = _trunk.Attributes.GetInt("resinLogCount", 0);
                // For example, 6 logs with 2 leaky logs give 6 × MlPerLog + 2 × MlPerLeakyLog.
                _resinMaxMl = temp.LogCount * cfg.MlPerLog + leakyBonus * cfg.MlPerLeakyLog;
                _trunk.Attributes.SetFloat("resinMaxMl", _resinMaxMl);
            }
            else
            {
                // Other woods get a zero maximum and never drain, though they can still char when
                // overheated.
                _resinMaxMl = 0f;
            }

            // Progress stamped by a previous rack is restored; a fresh trunk starts at zero.
            _resinDrainedMl   = _trunk.Attributes.GetFloat("resinDrainedMl", 0f);
            _charHeatSeconds  = _trunk.Attributes.GetFloat("charHeatSeconds", 0f);
            _charred          = _trunk.Attributes.GetBool("charred", false);
            InvalidateMesh();
            MarkDirty(true);
            return true;
        }

        /// <summary>
        /// Removes the trunk and returns it. Snapshot in _resinMaxMl is preserved
        /// on the stack as an immutable attribute so the next rack can restore it.
        /// </summary>
        public ItemStack TryRetrieveTrunk()
        {
            if (_trunk == null) return null;

            // Returns the stored clone itself, stamped with progress, rather than a new copy.
            var result = _trunk;
            // Stamp drain progress only — maxMl is already written at store time.
            result.Attributes.SetFloat("resinDrainedMl",  _resinDrainedMl);
            result.Attributes.SetFloat("charHeatSeconds", _charHeatSeconds);
            result.Attributes.SetBool("charred",          _charred);

            // After the reset the rack reports empty and IsActivelyDraining is false.
            _trunk           = null;
            _resinMaxMl      = 0f;
            _resinDrainedMl  = 0f;
            _charHeatSeconds = 0f;
            _charred         = false;
            InvalidateMesh();
            MarkDirty(true);
            return result;
        }

        public static bool IsResinCapable(ItemStack trunk)
        {
            // vanilla sawnoff uses Variant["wood"] = "grown-<wood>" (e.g. "grown-maple")
            string wood = trunk.Block?.Variant?.ContainsKey("wood") == true
                ? trunk.Block.Variant["wood"] : null;
            // No wood variant, or no block at all, means not resin-capable.
            if (wood == null) return false;
            // "grown-maple" becomes "maple"; a value without the prefix is used as is, and
            // matching against ResinCapableWoods is exact.
            string stripped = wood.StartsWith("grown-") ? wood.Substring("grown-".Length) : wood;
            foreach (var w in LoggingConfig.Current.ResinCapableWoods)
                if (stripped == w) return true;
            return false;
        }

        /// <summary>
        /// Extracts whole resin units. Returns units extracted (0 if nothing full yet).
        /// </summary>
        public int TryExtractResin()
        {
            // Integer division truncates: 250 ml banked with 100 ml units yields 2 units and
            // leaves 50 ml toward the next one.
            int units = (int)(_bankedMl / LoggingConfig.Current.MlPerResinUnit);
            if (units <= 0) return 0;
            _bankedMl -= units * LoggingConfig.Current.MlPerResinUnit;
            MarkDirty(true);
            return units;
        }

        public void ToItemStack(ItemStack rackStack)
        {
            var treeAttrs = new TreeAttribute();
            ToTreeAttributes(treeAttrs);
            // Merges the full entity state, including the position the base class writes, into the
            // rack item's attributes; FromItemStack reads it back.
            rackStack.Attributes.MergeTree(treeAttrs);
        }

        public void FromItemStack(ItemStack rackStack)
        {
            // The stack carries the coordinates of the rack it was taken from; keep this rack's own.
            var currentPos = Pos;
            FromTreeAttributes(rackStack.Attributes, Api.World);
            if (currentPos != null) Pos = currentPos;
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            // The trunk key is left out when empty, which FromTreeAttributes reads back as no
            // trunk.
            if (_trunk != null) tree["trunk"] = new ItemstackAttribute(_trunk);
            tree.SetFloat("resinMaxMl",                  _resinMaxMl);
            tree.SetFloat("resinDrainedMl",              _resinDrainedMl);
            tree.SetFloat("charHeatSeconds",             _charHeatSeconds);
            tree.SetBool("charred",                      _charred);
            tree.SetFloat("bankedMl",                    _bankedMl);
            // Carries the server's draining state to clients for the animation.
            tree.SetBool("isActivelyDraining",           _syncedIsActivelyDraining);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            // Keep the original position if the loaded tree leaves Pos at (0,0,0).
            var originalPos = Pos;
            base.FromTreeAttributes(tree, worldAccessForResolve);
            if (Pos.X == 0 && Pos.Y == 0 && Pos.Z == 0
                && originalPos != null
                && (originalPos.X != 0 || originalPos.Y != 0 || originalPos.Z != 0))
            {
                Pos = originalPos;
            }

            var attr = tree["trunk"] as ItemstackAttribute;
            if (attr?.value is ItemStack loaded)
            {
                // Resolving against the world lets Block and its wood variant be read for meshing
                // and resin checks.
                loaded.ResolveBlockOrItem(worldAccessForResolve);
                _trunk = loaded;
            }
            else _trunk = null;

            _resinMaxMl       = tree.GetFloat("resinMaxMl", 0f);
            _resinDrainedMl   = tree.GetFloat("resinDrainedMl", 0f);
            _charHeatSeconds  = tree.GetFloat("charHeatSeconds", 0f);
            _charred          = tree.GetBool("charred", false);
            _bankedMl         = tree.GetFloat("bankedMl", 0f);
            _syncedIsActivelyDraining = tree.GetBool("isActivelyDraining", false);
            // Forces the trunk mesh to rebuild on the next tesselation after any load or sync.
            InvalidateMesh();

            // Only clients react to the synced draining flag; Api can still be null here, hence
            // the null check.
            if (Api?.Side == EnumAppSide.Client)
                UpdateDrainAnimation();
        }

        public void InvalidateMesh()
        {
            _mesh = null;
            _lastMeshedKey = null;
        }

        /// <summary>
        /// Null when the block has no animatable behaviour, in which case the animation steps are
        /// skipped.
        /// </summary>
        private BlockEntityAnimationUtil animUtil => GetBehavior<BEBehaviorAnimatable>()?.animUtil;

        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tess)
        {
            // The animator is set up lazily on the first tesselation, using the resinrack shape
            // code.
            if (animUtil?.animator == null)
                animUtil?.InitializeAnimator("resinrack");
            bool handled = base.OnTesselation(mesher, tess);

            // Always rebuild-on-change the fill indicator; cheap (one cube) and we need it
            // even on drums with no trunk loaded.
            string fillKey = $"fill-{(int)(_bankedMl * 10f)}";
            // The key changes every 0.1 ml: 12.34 ml gives "fill-123", so small drain ticks still
            // move the indicator.
            if (_fillMesh == null || _lastFillKey != fillKey)
            {
                _fillMesh = BuildFillIndicatorMesh(tess);
                _lastFillKey = fillKey;
            }
            if (_fillMesh != null)
                mesher.AddMeshData(_fillMesh);

            // Without a trunk only the fill indicator is drawn.
            if (_trunk == null) return handled;
            string wood = _trunk.Block?.Variant?.ContainsKey("wood") == true
                ? _trunk.Block.Variant["wood"] : null;
            if (wood == null) return handled;

            // Rebuilt only when the wood or the charred state changes, or after InvalidateMesh.
            string key = $"{wood}-{_charred}";
            if (_mesh == null || _lastMeshedKey != key)
            {
                _mesh = BuildMesh(tess, wood);
                _lastMeshedKey = key;
            }

            if (_mesh != null)
                mesher.AddMeshData(_mesh);

            return handled;
        }

        private MeshData BuildFillIndicatorMesh(ITesselatorAPI tess)
        {
            float unit = LoggingConfig.Current.MlPerResinUnit;
            // Capped at 1, so a bank holding more than one unit shows a full indicator.
            float frac = Math.Min(1f, _bankedMl / unit);
            // Nothing is drawn while the bank is empty.
            if (frac <= 0f) return null;

            // Dedicated fill-indicator shape; only shown once something is banked.
            var loc = new AssetLocation("loggingmod:resinrack-fill")
                .WithPathPrefixOnce("shapes/")
                .WithPathAppendixOnce(".json");
            var shape = Shape.TryGet(Api, loc);
            if (shape == null) return null;

            tess.TesselateShape(Block, shape, out MeshData mesh);
            // Raise the indicator with the banked fraction of the next unit.
            mesh.Translate(0f, frac * 0.055f, 0f);
            // At half a unit banked the shape sits 0.0275 blocks above its base position; at a
            // full unit, 0.055.
            return mesh;
        }

        private void UpdateDrainAnimation()
        {
            if (animUtil == null) return;
            bool shouldDrain = _syncedIsActivelyDraining;
            bool isDraining  = animUtil.activeAnimationsByAnimCode.ContainsKey("draining");

            // Starting only when absent avoids restarting the animation on every sync; stopping
            // only when running avoids redundant stops.
            if (shouldDrain && !isDraining)
            {
                animUtil.StartAnimation(new AnimationMetaData
                {
                    Animation      = "draining",
                    Code           = "draining",
                    AnimationSpeed = 1f,
                    EaseOutSpeed   = 6f,
                    EaseInSpeed    = 15f
                });
            }
            else if (!shouldDrain && isDraining)
            {
                animUtil.StopAnimation("draining");
            }
        }

        private MeshData BuildMesh(ITesselatorAPI tess, string wood)
        {
            // vanilla sawnoff uses Variant["wood"] = "grown-<wood>" (e.g. "grown-maple")
            // and registers file sawnoff-<bare-wood>.json — strip the "grown-" prefix
            // before constructing the block code
            string stripped = wood.StartsWith("grown-") ? wood.Substring("grown-".Length) : wood;
            // Falls back to the ud orientation when the ns block does not resolve.
            var block = Api.World.GetBlock(new AssetLocation($"game:log-placed-{stripped}-ns"))
                     ?? Api.World.GetBlock(new AssetLocation($"game:log-placed-{stripped}-ud"));
            // Returns null, so no trunk is drawn, when neither variant resolves to a real block.
            if (block == null || block.Id == 0) return null;

            // Two copies of the placed log with swapped X/Y scaling so together they read
            // as a rounder trunk lying along Z inside the drum.
            tess.TesselateBlock(block, out MeshData log);
            if (log == null) return null;

            tess.TesselateBlock(block, out MeshData outerLog);
            if (outerLog == null) return null;

            // Both copies are scaled about the block centre, one about 0.6 wide by 0.54 tall and
            // the other the reverse, each stretched 1.9× along Z and lifted a quarter block.
            log.Scale(new Vec3f(0.5f, 0.5f, 0.5f), 0.6f, 0.54f, 1.9f);
            log.Translate(0f, 0.25f, 0f);

            // Tiny Z nudge keeps the two overlapping copies from z-fighting.
            outerLog.Scale(new Vec3f(0.5f, 0.5f, 0.5f), 0.54f, 0.6f, 1.9f);
            outerLog.Translate(0f, 0.25f, 0.001f);

            if (_charred)
            {
                ApplyCharredTint(log);
                ApplyCharredTint(outerLog);
            }

            // The second copy is merged into the first, which is returned as one mesh.
            log.AddMeshData(outerLog);

            return log;
        }

        private static void ApplyCharredTint(Vintagestory.API.Client.MeshData mesh)
        {
            // Intentional no-op.
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            base.GetBlockInfo(forPlayer, dsc);
            // Banked and unit amounts are shown truncated to whole millilitres.
            dsc.AppendLine(Lang.Get("loggingmod:resinrack-banked", (int)_bankedMl, (int)LoggingConfig.Current.MlPerResinUnit));
            // Status lines are tried in order: empty, charred, spent, then the firepit temperature
            // against the window.
            if (_trunk == null)
            {
                dsc.AppendLine(Lang.Get("loggingmod:resinrack-empty"));
            }
            else if (_charred)
            {
                dsc.AppendLine(Lang.Get("loggingmod:resinrack-charred"));
            }
            else if (_resinDrainedMl >= _resinMaxMl)
            {
                dsc.AppendLine(Lang.Get("loggingmod:resinrack-trunkspent"));
            }
            else
            {
                var cfg = LoggingConfig.Current;
                var temp = GetFirepitTemperature();
                if (temp < cfg.MinHeatForResin)
                    dsc.AppendLine(Lang.Get("loggingmod:resinrack-toocold"));
                else if (temp > cfg.MaxHeatForResin)
                    dsc.AppendLine(Lang.Get("loggingmod:resinrack-overheating"));
                else
                    dsc.AppendLine(Lang.Get("loggingmod:resinrack-draining", (int)_resinDrainedMl, (int)_resinMaxMl));
            }
        }
    }
}
