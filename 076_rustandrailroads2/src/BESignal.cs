/*
 * Keeps a block entity linked to one ISignaler block, whose position is saved under
 * BEPlatform.LinkToKey, and draws it as a red or green variant block depending on whether that
 * signaler reports clear. A placed or loaded position goes through ReceiveBlockPos, which leaves
 * the old signaler's listeners and joins the new one's only if a signaler entity exists there. On
 * the client a half-second tick marks the entity dirty so it is re-tesselated. The same tick plays
 * a bell once after tesselation has seen the signal go from clear to not clear. A "remove" signal
 * drops the link so the plain block mesh returns.
 */
using System.Collections.Concurrent;
using System.Numerics;
using System.Runtime.Loader;
using System.Text.Json;
using System.Text.Json.Serialization;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.Server;
namespace rustandrailroads2
{
    public class BESignal : BlockEntity, IBlockPosReceiver, ISignalReceiver
    {
        public enum enSignalStates { BLACK, RED, GREEN};
        protected BlockPos? monitorpos;
        public BlockPos? MonitorPos { get => monitorpos; }
        private ICoreClientAPI? capi;
        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);

            // The saved position is registered again here because only the position is saved, not
            // the listener subscription.
            if (monitorpos != null)
            {
                ReceiveBlockPos(monitorpos);
            }

            if(api is ICoreClientAPI)
            {
                capi = api as ICoreClientAPI;
                // The client tick runs every 500 ms, with its first run delayed by a random 0 to
                // 49 ms.
                RegisterGameTickListener(clientTick, 500, Api.World.Rand.Next(50));
            }
        }
        /// <summary>
        /// Holds the clear state seen by the previous tesselation, so a clear-to-red change can be
        /// detected.
        /// </summary>
        private bool lastsignal = false;
        /// <summary>
        /// Set by OnTesselation and consumed by the next clientTick, so each clear-to-red change
        /// rings the bell once.
        /// </summary>
        private bool playsound = false;
        public virtual void clientTick(float pf)
        {
            if(playsound)
            {
                Api.World.PlaySoundAt(new AssetLocation("rustandrailroads2:sounds/train-crossing-bell-45051"), Pos, 1, null, true, 32, 1.0f);
                playsound = false;
            }
            // Redrawing every tick makes OnTesselation query the signaler again, which is how its
            // state changes reach the mesh.
            MarkDirty(true);
        }
        /// <summary>
        /// When called with the current position, as Initialize does, the listener is removed and
        /// then added back. A null position, or one without a signaler entity, only unsubscribes
        /// and leaves monitorpos unchanged.
        /// </summary>
        public void ReceiveBlockPos(BlockPos? blockpos)
        {
            if(monitorpos != null)
            {
                var signaler = Api.World.BlockAccessor.GetBlockEntity(monitorpos) as ISignaler;
                if (signaler != null)
                {
                    signaler.RemoveListener(this);
                }
            }
            if (blockpos != null)
            {
                var signaler = Api.World.BlockAccessor.GetBlockEntity(blockpos) as ISignaler;
                if (signaler != null)
                {
                    monitorpos = blockpos;
                    signaler.AddListener(this);
                } 
            }
        }
        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
        {
            bool signalstate = false;

            if (monitorpos != null)
            {
                var signaler = Api.World.BlockAccessor.GetBlockEntity(monitorpos) as ISignaler;
                if (signaler != null)
                {
                    signalstate = signaler.IsSignalClear(); 
                }
            }


            string signaltexture = "rustandrailroads2:signal";
            // The variant is the last part of this block's code. For example, a code ending in
            // "-north" yields "rustandrailroads2:signal-green-north" when the signal is clear.
            string variant = this.Block.Code.EndVariant();
            if (monitorpos == null)
            {
                monitorpos = null;
                return base.OnTesselation(mesher, tessThreadTesselator);
            }
            else
            {
                if (signalstate)
                {
                    signaltexture = signaltexture + "-green-" + variant;
                }
                else
                {
                    // Only a clear-to-not-clear change arms the bell. A signal that stays red does
                    // not ring again.
                    if (lastsignal) playsound = true;
                    signaltexture = signaltexture + "-red-" + variant;
                }
                lastsignal = signalstate;
                // The coloured variant is looked up as a separate block, and its mesh replaces
                // this block's own.
                var block = Api.World.GetBlock(new AssetLocation(signaltexture));
                MeshData blockmesh = null;
                
                capi.Tesselator.TesselateBlock(block, out blockmesh);
                mesher.AddMeshData(blockmesh);
                return true;
            }
        }

        /// <summary>
        /// Only "remove" changes state. The state argument is not read, because the redraw asks the
        /// signaler directly.
        /// </summary>
        public void ReceiveSignal(string signal, bool state)
        {
            if(signal == "remove")
            {
                monitorpos = null;
            }
            MarkDirty(true);
        }
        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve)
        {
            base.FromTreeAttributes(tree, worldAccessForResolve);
            monitorpos = tree.GetBlockPos(BEPlatform.LinkToKey, null);
        }

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            if (monitorpos != null)
            {
                tree.SetBlockPos(BEPlatform.LinkToKey, monitorpos);
            }
            else
            {
                // A BlockPos is stored as three attributes with X, Y and Z suffixes, so clearing
                // it removes each one.
                tree.RemoveAttribute(BEPlatform.LinkToKey + "X");
                tree.RemoveAttribute(BEPlatform.LinkToKey + "Y");
                tree.RemoveAttribute(BEPlatform.LinkToKey + "Z");
            }
        }
    }
}
