/*
 * Tracks a smoker's state (0 empty, 1 filled, 2 lit), a lit-until time in total game hours and a
 * quarter-turn rotation, and draws the matching "state" variant. A one-second tick turns a lit
 * smoker back to empty once the calendar passes its end time. On the client, a 100 ms listener
 * spawns smoke from a particle template copied from the lit variant. RefreshSmoke starts or stops
 * that listener after loading, placing or lighting. State, end time and rotation are kept in tree
 * attributes and read from the placing stack's attributes. Changes to state or rotation clear the
 * cached mesh and mark the block dirty, and drawing adds 90 degrees to the rotation.
 */
using System;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Server;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Config;

namespace ExpandedBeekeeping
{
    public class BlockEntityHiveSmoker : BlockEntity
    {
        /// <summary>
        /// -1 means no smoke listener is registered; StartSmoke checks it so only one is ever
        /// active.
        /// </summary>
        private long smokeListenerId = -1L;
        /// <summary>
        /// Built on first use on the client; stays null if the lit variant has no particles.
        /// </summary>
        private AdvancedParticleProperties smokeTemplate = null;

        private const string AttrRotY = "rotY";
        private const string AttrBurnEndHours = "hfBurnEndTotalHours";
        private const string AttrState = "hfState";

        // state: 0 empty, 1 filled, 2 lit
        int state = 0;
        int rotY = 0;
        /// <summary>
        /// Absolute game time at which burning ends; 0 means no end time is set.
        /// </summary>
        double burnEndTotalHours = 0;

        /// <summary>
        /// Unrotated mesh of the current state variant, rebuilt after state or rotation changes.
        /// </summary>
        MeshData cachedMesh;

        public int GetRotY() => rotY;

        public double GetBurnEndTotalHours() => burnEndTotalHours;
        public int GetState() => state;

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);

            // Tick once per second for burn-out checks.
            RegisterGameTickListener(OnTick, 1000);

            // If we are lit on load, start the smoke particles.
            if (api.Side == EnumAppSide.Client && state == 2)
            {
                StartSmoke();
            }
        }

        private void OnTick(float dt)
        {
            // A lit smoker with no end time (0) is never expired by this tick.
            if (state != 2 || burnEndTotalHours <= 0)
            {
                return;
            }

            double now = Api.World.Calendar.TotalHours;
            if (burnEndTotalHours <= now)
            {
                burnEndTotalHours = 0;
                // Burning out goes straight to empty, not filled; on the client SetState also
                // stops the smoke.
                SetState(0);
            }
        }

        public override void OnBlockPlaced(ItemStack byItemStack = null)
        {
            base.OnBlockPlaced(byItemStack);

            if (byItemStack?.Attributes != null)
            {
                // Missing keys default to 0. State is clamped into 0..2, so a stored 5 becomes 2.
                rotY = NormalizeRot(byItemStack.Attributes.GetInt(AttrRotY, 0));
                burnEndTotalHours = byItemStack.Attributes.GetDouble(AttrBurnEndHours, 0);
                state = GameMath.Clamp(byItemStack.Attributes.GetInt(AttrState, 0), 0, 2);
            }

            if (state == 2)
            {
                // If they placed it after the burn expired, normalize.
                if (Api?.World?.Calendar != null)
                {
                    double now = Api.World.Calendar.TotalHours;
                    if (burnEndTotalHours <= now)
                    {
                        burnEndTotalHours = 0;
                        state = 0;
                    }
                }
            }

            cachedMesh = null;
            MarkDirty(true);

            if (Api?.Side == EnumAppSide.Client)
            {
                Api.World.BlockAccessor.MarkBlockDirty(Pos);
            }

            RefreshSmoke();
        }

        private int NormalizeRot(int degrees)
        {
            // Folds any angle into 0..359 and keeps only exact quarter turns. For example, -90
            // becomes 270, while 45 falls back to 0.
            degrees = ((degrees % 360) + 360) % 360;
            switch (degrees)
            {
                case 90:
                case 180:
                case 270:
                case 0:
                    return degrees;
                default:
                    return 0;
            }
        }

        private void EnsureMesh(ITesselatorAPI tesselator)
        {
            if (cachedMesh != null) return;

            string variant = state == 2 ? "lit" : state == 1 ? "filled" : "empty";
            // If no block exists for the chosen variant code, the current block is drawn instead.
            Block variantBlock = Api.World.GetBlock(Block.CodeWithVariant("state", variant)) ?? Block;

            tesselator.TesselateBlock(variantBlock, out cachedMesh);
        }

        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tesselator)
        {
            // Never re-mesh on the server.
            if (Api?.Side != EnumAppSide.Client) return false;

            EnsureMesh(tesselator);

            MeshData toRender = cachedMesh;

            // The model is drawn a quarter turn ahead of rotY: rotY 0 renders at π/2, and rotY 180
            // at 3π/2.
            float radY = (rotY + 90) * GameMath.DEG2RAD;
            if (radY != 0)
            {
                // Rotating a clone keeps the cached mesh unrotated for later passes.
                toRender = toRender.Clone().Rotate(Vec3f.Half, 0f, radY, 0f);
            }

            mesher.AddMeshData(toRender);
            return true;
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);

            state = tree.GetInt(AttrState, 0);
            burnEndTotalHours = tree.GetDouble(AttrBurnEndHours, 0);
            rotY = NormalizeRot(tree.GetInt(AttrRotY, 0));

            // Synced state or rotation changes need a fresh variant mesh, so the cache is dropped.
            cachedMesh = null;

            if (Api?.Side == EnumAppSide.Client)
            {
                Api.World.BlockAccessor.MarkBlockDirty(Pos);
            }

            // Before Initialize, Api is null and this does nothing; afterwards it matches smoke to
            // the loaded state and time.
            RefreshSmoke();
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            tree.SetInt(AttrState, state);
            tree.SetDouble(AttrBurnEndHours, burnEndTotalHours);
            tree.SetInt(AttrRotY, rotY);
        }

        public void SetState(int newState)
        {
            // Setting the current state again skips redraws and listener churn.
            if (state == newState) return;

            state = newState;
            cachedMesh = null;

            if (Api?.Side == EnumAppSide.Client)
            {
                if (state == 2)
                {
                    StartSmoke();
                }
                else
                {
                    StopSmoke();
                }
            }

            MarkDirty(true);
            // With no Api the whole chain is skipped.
            Api?.World.BlockAccessor.MarkBlockDirty(Pos);
        }

        /// <summary>
        /// Writes the state directly instead of through SetState, so RefreshSmoke decides the
        /// smoke. An end time already past gives the lit mesh without smoke until the tick empties
        /// it.
        /// </summary>
        public void SetLit(double endHours)
        {
            state = 2;
            burnEndTotalHours = endHours;
            cachedMesh = null;
            MarkDirty(true);
            if (Api?.Side == EnumAppSide.Client)
            {
                Api.World.BlockAccessor.MarkBlockDirty(Pos);
            }
            RefreshSmoke();
        }

        private void StartSmoke()
        {
            // Runs only on the client and registers at most one listener.
            if (Api?.Side != EnumAppSide.Client || smokeListenerId != -1L) return;

            EnsureSmokeTemplate();
            if (smokeTemplate == null)
            {
                return;
            }

            smokeListenerId = RegisterGameTickListener(_ =>
            {
                // The listener stays registered after burnout and just stops spawning until
                // StopSmoke removes it.
                if (state != 2) return;
                if (burnEndTotalHours <= Api.World.Calendar.TotalHours) return;

                var p = smokeTemplate.Clone();
                // Each puff starts at the block centre.
                p.basePos = Pos.ToVec3d().Add(0.5, 0.5, 0.5);
                Api.World.SpawnParticles(p);
            }, 100);
        }

        private void StopSmoke()
        {
            if (smokeListenerId != -1L)
            {
                UnregisterGameTickListener(smokeListenerId);
                smokeListenerId = -1L;
            }
        }

        public void SetRotY(int degrees)
        {
            degrees = NormalizeRot(degrees);
            // An unchanged normalized rotation needs no redraw.
            if (rotY == degrees) return;
            rotY = degrees;
            cachedMesh = null;
            MarkDirty(true);
            if (Api?.Side == EnumAppSide.Client)
            {
                Api.World.BlockAccessor.MarkBlockDirty(Pos);
            }
        }

        public bool IsLitNow()
        {
            if (state != 2) return false;
            if (Api?.World?.Calendar == null) return false;
            // Lit means state 2 and an end time still in the future; without a calendar the answer
            // is false.
            return burnEndTotalHours > Api.World.Calendar.TotalHours;
        }

        /// <summary>
        /// Changes only the end time; state and cached mesh stay as they are.
        /// </summary>
        public void SetBurnEndTotalHours(double endHours)
        {
            burnEndTotalHours = endHours;
            MarkDirty(true);
            if (Api?.Side == EnumAppSide.Client)
            {
                Api.World.BlockAccessor.MarkBlockDirty(Pos);
            }
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            base.GetBlockInfo(forPlayer, dsc);

            if (state == 0)
            {
                dsc.AppendLine(Lang.Get("expandedbeekeeping:smoker-empty"));
                return;
            }
            if (state == 1)
            {
                dsc.AppendLine(Lang.Get("expandedbeekeeping:smoker-filled"));
                return;
            }

            // Any state other than 0 or 1 reports the remaining burn time in game hours.
            double now = Api.World.Calendar.TotalHours;
            double remaining = burnEndTotalHours - now;
            if (remaining <= 0)
            {
                dsc.AppendLine(Lang.Get("expandedbeekeeping:smoker-empty"));
                return;
            }

            // For example, 2.5 hours remaining shows the hours text. 0.25 gives ceil(15) = 15
            // minutes, and 0.001 gives ceil(0.06) = 1 minute.
            if (remaining >= 1)
            {
                dsc.AppendLine(Lang.Get("expandedbeekeeping:smoker-lit-hours", remaining));
            }
            else
            {
                int minutesLeft = Math.Max(1, (int)Math.Ceiling(remaining * 60.0));
                dsc.AppendLine(Lang.Get("expandedbeekeeping:smoker-lit-minutes", minutesLeft));
            }
        }

        private void EnsureSmokeTemplate()
        {
            if (smokeTemplate != null) return;

            // The template comes from the lit variant's particle emitters; with none, no smoke is
            // ever spawned.
            var litBlock = Api.World.GetBlock(Block.CodeWithVariant("state", "lit"));
            var props = litBlock?.ParticleProperties;
            if (props != null && props.Length > 0)
            {
                // Copy the last emitter of the lit variant rather than a fixed index.
                smokeTemplate = props[props.Length - 1].Clone();
            }
        }

        public override void OnBlockRemoved()
        {
            if (Api?.Side == EnumAppSide.Client)
            {
                // Unregisters the smoke listener so it stops when the block goes away.
                StopSmoke();
            }
            base.OnBlockRemoved();
        }

        private void RefreshSmoke()
        {
            if (Api?.Side != EnumAppSide.Client) return;
            // Smoke runs only while lit and before the end time; otherwise any listener is
            // removed.
            if (state == 2 && burnEndTotalHours > Api.World.Calendar.TotalHours)
            {
                StartSmoke();
            }
            else
            {
                StopSmoke();
            }
        }
    }
}
