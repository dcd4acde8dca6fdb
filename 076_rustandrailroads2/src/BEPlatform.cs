/*
 * Acts as a rail track node. It stores up to ten links to other nodes and persists them in tree
 * attributes. AddLink links both ends, and OnBlockRemoved tells each linked node to drop this one.
 * On the client it rebuilds a rail mesh from copies of one track block mesh, rotated and
 * translated along each link. It keeps two signal flags, clear and busy. Trains set the busy flag
 * through EnteringNode and ExitingNode, a wrench hit toggles the clear flag, and every change is
 * pushed to registered receivers, but only on the server. Name and mute edits made in the client
 * dialog travel as block entity packets to the server, and a clear-signals packet walks the whole
 * linked network to reset its flags. Static geometry helpers supply tunnel volumes for clearance
 * checks and heading and pitch angles for the mesh.
 */
using rustandrailroads2;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Runtime.ConstrainedExecution;
using System.Text;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.Client.NoObf;
using Vintagestory.GameContent;

namespace rustandrailroads2
{
    public class BEPlatform : BlockEntity, ITrackNode, ISignaler
    {
        protected ICoreClientAPI capi;
        protected ICoreServerAPI sapi;
        /// <summary>
        /// Default gauge, replaced by the block's "gauge" attribute in Initialize; OkayToLink
        /// refuses any partner whose gauge string differs.
        /// </summary>
        private string gauge = "narrow";
        /// <summary>
        /// Asset code of the block whose tesselated mesh genMesh repeats along each link.
        /// </summary>
        private string trackshape = "rustandrailroads2:rnrrails-flat_simple";
        /// <summary>
        /// Caps links in AddLink and fixes the number of numbered save slots (ConnectionKey plus 0
        /// to 9) written and read in the tree attributes.
        /// </summary>
        public const int MaxConnections = 10;
        protected Vec3i exitVector;
        protected MeshData displaytrack;
        protected ITrackUser userinsegment;
        protected string name;
        protected GUINodeConfig? nodeconfigGUI;
        /// <summary>
        /// Prefix for the numbered per-link keys in the saved tree, e.g. "connection0".
        /// </summary>
        public static string ConnectionKey = "connection";
        /// <summary>
        /// Item stack attribute holding the previous node's position; OnBlockPlaced links to it and
        /// then overwrites it with this Pos, so consecutive placements chain together.
        /// </summary>
        public static string LinkToKey = "LinkTo";
        public static string EmptySignalKey = "signal";
        public static string BusySignalKey = "signalbusy";
        /// <summary>
        /// The node counts as clear only while emptysignal is true and busysignal is false; see
        /// IsSignalClear.
        /// </summary>
        protected bool emptysignal = true;
        protected bool busysignal = false;
        protected bool muteTrains = false;
        private List<BlockPos> connectedNodes = new List<BlockPos>();
        private List<ISignalReceiver> signalReceivers = new List<ISignalReceiver>();
        /// <summary>
        /// X is the tunnel width and Y its height, in blocks, sampled by GetTrackPathTo; both can
        /// be overridden by block attributes.
        /// </summary>
        private Vec2i Clearance = new Vec2i(5, 7);
        /// <summary>
        /// Largest Euclidean distance for a new link; OkayToLink lets an already existing link
        /// through regardless of this limit.
        /// </summary>
        private int maxLength = 16;

        private List<Vec3d> trackpoints;

        /// <summary>
        /// Hopper entity directly below, found by UpdateFlowBlocks; DoInventoryLoading does nothing
        /// while it is null.
        /// </summary>
        private BlockEntityItemFlow downflowblock;

        public string Gauge { get => gauge; }
        public virtual bool MuteTrains { get => muteTrains; }
        public string Name { get => name; }
        public List<BlockPos> ConnectedNodes { get => connectedNodes; }

        public bool IsSignalClear()
        {
            return emptysignal && !busysignal;
        }

        /// <summary>
        /// capi or sapi must be assigned before genMesh runs, because genMesh returns at once when
        /// capi is null; on the server no mesh is ever built.
        /// </summary>
        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);
            // Blocks without attributes keep the field defaults declared above.
            if (Block.Attributes is not null)
            {
                gauge = Block.Attributes["gauge"].AsString(gauge);
                Clearance.X = Block.Attributes["clearanceX"].AsInt(Clearance.X);
                Clearance.Y = Block.Attributes["clearanceY"].AsInt(Clearance.Y);
                maxLength = Block.Attributes["maxlength"].AsInt(maxLength);
                trackshape = Block.Attributes["trackshape"].AsString(trackshape);
            }
            if (api.Side == EnumAppSide.Client) capi = api as ICoreClientAPI;
            else sapi = api as ICoreServerAPI;
            genMesh();
            UpdateFlowBlocks();
        }
        /// <summary>
        /// Semi-transparent colours (alpha 128); GetTrackPathTo uses white and red as per-point
        /// scores.
        /// </summary>
        public static int white = ColorUtil.ColorFromRgba(255, 255, 255, 128);
        public static int red = ColorUtil.ColorFromRgba(255, 0, 0, 128);
        public static int green = ColorUtil.ColorFromRgba(0, 255, 0, 128);
        public static int blue = ColorUtil.ColorFromRgba(0, 0, 255, 128);
        public static int yellow = ColorUtil.ColorFromRgba(255, 255, 0, 128);


        /// <summary>
        /// Returns the horizontal heading in radians from atan2(dx, dz), so +Z is 0; e.g. a
        /// destination one block toward +X gives π/2. A null argument yields -1.
        /// </summary>
        public static float Heading(BlockPos? origin, BlockPos? destination)
        {
            if (destination == null || origin == null) return -1;
            return (float)Math.Atan2(destination.X - origin.X, destination.Z - origin.Z);
        }

        /// <summary>
        /// Checks run in this order: gauge, null, self, existing link (accepted at once), then
        /// distance; e.g. with maxLength 16, a new node 20 blocks away is refused.
        /// </summary>
        public virtual bool OkayToLink(BlockPos? newdestpos, string gauge)
        {
            if (gauge != this.gauge) { return false; }
            if (newdestpos == null)
            {
                return false;
            }
            if (newdestpos == Pos)
            {
                return false;
            }
            if (ConnectedNodes.Contains(newdestpos))
            {
                return true;
            }
            if (newdestpos.DistanceTo(Pos) > maxLength)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Measures the horizontal run on X when X differs and on Z otherwise, ignoring the other
        /// axis, and returns 0 to 90 degrees; e.g. p1 (0,0,0) to p2 (4,4,0) gives atan2(4,4) = 45°.
        /// </summary>
        public static double GetVerticalAngle(Vintagestory.API.MathTools.BlockPos p1, Vintagestory.API.MathTools.BlockPos p2)
        {
            double a = 0;
            if (p1.X != p2.X) a = p1.X - p2.X;
            else a = p2.Z - p1.Z;

            double b = p2.Y - p1.Y;

            return Math.Abs(System.Math.Atan2(Math.Abs(b), Math.Abs(a)) * (180 / MathF.PI));
        }

        /// <summary>
        /// A null position maps to the origin vector rather than throwing.
        /// </summary>
        public static System.Numerics.Vector3 BlockPosToVector3(BlockPos? p)
        {
            if (p == null) { return System.Numerics.Vector3.Zero; }
            return new System.Numerics.Vector3(p.X, p.Y, p.Z);
        }

        /// <summary>
        /// The int casts truncate toward zero, so -0.5 becomes 0, not -1.
        /// </summary>
        public static Vintagestory.API.MathTools.BlockPos Vector3ToBlockPos(System.Numerics.Vector3 v)
        {
            return new BlockPos((int)v.X, (int)v.Y, (int)v.Z);
        }


        /// <summary>
        /// Samples a box-shaped volume along the segment from start to end. The points are spaced
        /// step apart along the line, spread across the width, and run from step to height above
        /// the floor line. Duplicates are dropped through a linear List.Contains, so cost grows
        /// with the number of points squared.
        /// </summary>
        public static List<BlockPos> RectGetTunnelPoints(BlockPos startbp, BlockPos endbp, float width, float height, float step = 1)
        {
            System.Numerics.Vector3 start = BEPlatform.BlockPosToVector3(startbp);
            System.Numerics.Vector3 end = BEPlatform.BlockPosToVector3(endbp);


            List<BlockPos> points = new List<BlockPos>();

            System.Numerics.Vector3 dir = System.Numerics.Vector3.Normalize(end - start), right, up;
            float length = System.Numerics.Vector3.Distance(start, end);

            up = System.Numerics.Vector3.UnitY;

            // right is horizontal and perpendicular to the travel direction, giving the sideways
            // axis of the tunnel cross-section.
            right = System.Numerics.Vector3.Normalize(System.Numerics.Vector3.Cross(up, dir));

            // up is rebuilt perpendicular to dir, so on a slope the tunnel's height axis tilts
            // with the track.
            up = System.Numerics.Vector3.Normalize(System.Numerics.Vector3.Cross(dir, right));


            // e.g. width 5, step 0.5 gives halfWidth 5, so j runs -5..5 and the sideways offsets
            // span -2.5 to 2.5 blocks.
            int halfWidth = (int)Math.Ceiling(width / 2 / step);
            int halfHeight = (int)Math.Ceiling(height / 2 / step);

            // The bound is inclusive, so length 10 with step 0.5 gives 21 samples from start to
            // end.
            for (int i = 0, t = (int)Math.Ceiling(length / step); i <= t; i++)
            {
                System.Numerics.Vector3 base_pos = start + dir * (i * step);
                for (int j = -halfWidth; j <= halfWidth; j++)
                {
                    for (int k = 1; k <= (int)Math.Ceiling(height / step); k++)    // 1 -> because it started at the ground
                    {
                        System.Numerics.Vector3 offset = right * (j * step) + up * (k * step);
                        BlockPos point = Vector3ToBlockPos(base_pos + offset);
                        if (!points.Contains(point)) points.Add(point);
                    }
                }
            }

            return points;
        }

        /// <summary>
        /// Scans the bounding box of the segment, grown by radius, at the given resolution. It
        /// keeps each sample within radius of the segment, truncated to a block position and
        /// deduplicated.
        /// </summary>
        public static List<BlockPos> GetCylinderTunnelPoints(BlockPos startbp, BlockPos endbp, float radius, float resolution = 1f)
        {
            List<BlockPos> points = new List<BlockPos>();

            // Convert to C# System.Numerics.Vector3
            System.Numerics.Vector3 start = BEPlatform.BlockPosToVector3(startbp);
            System.Numerics.Vector3 end = BEPlatform.BlockPosToVector3(endbp);


            // Find bounding box for cylinder
            Vector3 min = System.Numerics.Vector3.Min(start, end) - new System.Numerics.Vector3(radius);
            // The box floor is clamped to the lower endpoint, so only the part of the cylinder at
            // or above that height is produced.
            min.Y = Math.Min(start.Y, end.Y);
            Vector3 max = System.Numerics.Vector3.Max(start, end) + new System.Numerics.Vector3(radius);

            // Direction vector
            System.Numerics.Vector3 segD = end - start;
            float length = segD.Length();
            segD = System.Numerics.Vector3.Normalize(segD);

            for (float x = min.X; x <= max.X; x += resolution)
            {
                for (float y = min.Y; y <= max.Y; y += resolution)
                {
                    for (float z = min.Z; z <= max.Z; z += resolution)
                    {
                        System.Numerics.Vector3 point = new System.Numerics.Vector3(x, y, z);
                        float dist = DistancePointToSegment(point, start, end);
                        if (dist <= radius)
                        {
                            Vintagestory.API.MathTools.BlockPos bp = BEPlatform.Vector3ToBlockPos(point);
                            if (!points.Contains(bp)) points.Add(bp);
                        }
                    }
                }
            }

            return points;
        }

        // Helper to find distance from point to segment
        public static float DistancePointToSegment(System.Numerics.Vector3 point, System.Numerics.Vector3 a, System.Numerics.Vector3 b)
        {
            System.Numerics.Vector3 ab = b - a;
            System.Numerics.Vector3 ap = point - a;
            float t = System.Numerics.Vector3.Dot(ap, ab) / System.Numerics.Vector3.Dot(ab, ab);
            t = Math.Clamp(t, 0, 1);
            System.Numerics.Vector3 closest = a + ab * t;
            return System.Numerics.Vector3.Distance(point, closest);
        }

        /// <summary>
        /// R is a heading in degrees and X a distance; the result is X blocks opposite the heading
        /// at the same height. E.g. R 0, X 2 from (0,0,0) gives (0,0,-2), and R 90, X 3 gives
        /// (-3,0,0).
        /// </summary>
        public static Vec3d GetPointBehind(Vec3d P1, double R, double X)
        {
            // Convert heading degrees to radians
            double headingRad = (Math.PI / 180) * R;

            // Calculate offset relative to P1
            // 0° heading = +Z direction
            // 90° heading = -X direction
            double dx = -X * Math.Sin(headingRad);
            double dz = -X * Math.Cos(headingRad);

            // New point P2 = P1 + offset
            Vec3d pos = new Vec3d(P1.X + dx, P1.Y, P1.Z + dz);
            return pos;
        }



        /// <summary>
        /// Removes only this side of a link and rebuilds the mesh; calling it for a position that
        /// is not linked does nothing. OnBlockRemoved on a neighbour calls it here.
        /// </summary>
        public virtual void RemoveNode(BlockPos removelocation)
        {
            if (ConnectedNodes.Contains(removelocation))
            {
                ConnectedNodes.Remove(removelocation);
                SendMeshUpdate();
            }
        }

        /// <summary>
        /// Validates this side, then asks the destination entity to agree, adds the link locally
        /// and calls the destination's AddLink back. The clearance arguments play no part in the
        /// checks below.
        /// </summary>
        public virtual bool AddLink(BlockPos destinationPos, bool requiresClearPath = false, bool doClearPath = false)
        {
            if (destinationPos == Pos)
            {
                return false;
            }
            if (!OkayToLink(destinationPos, gauge)) { return false; }
            // An existing link returns true without remeshing or marking dirty.
            if (ConnectedNodes.Contains(destinationPos)) { return true; }
            if (ConnectedNodes != null && ConnectedNodes.Count >= MaxConnections)
            {
                return false;
            }
            ITrackNode? destinationEntity = Api.World.BlockAccessor.GetBlockEntity(destinationPos) as ITrackNode;
            // Fails when no track node exists at the destination.
            if (destinationEntity == null || destinationEntity == this) { destinationEntity = null; return false; }
            if (!destinationEntity.OkayToLink(Pos, gauge))
            {
                return false;
            }
            // Adding locally before the reciprocal call matters. The destination's AddLink asks
            // this node OkayToLink (already linked, so true) and then calls back here, where the
            // Contains check at the top returns true and ends the recursion.
            if (!ConnectedNodes.Contains(destinationPos))
            {
                ConnectedNodes.Add(destinationPos);
            }

            // If the far side refuses, for example because it already has MaxConnections links,
            // the local half is rolled back.
            if (!destinationEntity.AddLink(Pos))
            {
                ConnectedNodes.Remove(destinationPos);
                return false;
            }
            MarkDirty(true);
            genMesh();
            return true;
        }

        public void SendMeshUpdate()
        {
            genMesh();
            MarkDirty(true);
        }


        /// <summary>
        /// Regenerates the mesh on every tesselation pass; errors while merging into the chunk mesh
        /// are swallowed.
        /// </summary>
        public override bool OnTesselation(ITerrainMeshPool mesher, ITesselatorAPI tessThreadTesselator)
        {
            if (ConnectedNodes != null)
            {
                genMesh();
            }
            if (displaytrack != null)
            {
                try
                {
                    mesher.AddMeshData(displaytrack);
                }
                catch { }
            }
            return base.OnTesselation(mesher, tessThreadTesselator);
        }

        /// <summary>
        /// Builds the client mesh by tesselating the trackshape block once and cloning it for each
        /// piece. For each link, pieces are placed at j/distint of the offset to the destination,
        /// one block up. The loop stops near the midpoint. E.g. distance 8 gives j 0..4, at 0 to 4
        /// blocks out. Distance 7 gives j 0..3, or 0..4 when ShouldMakeLastTrack picks this end.
        /// </summary>
        protected virtual void genMesh()
        {
            if (capi == null) return;

            //---------
            // Mesh
            //---------

            Vintagestory.API.Common.Block track = Api.World.GetBlock(new AssetLocation(trackshape));

            MeshData TrackMesh = null;
            capi?.Tesselator.TesselateBlock(track, out TrackMesh);

            // The previous mesh is disposed before rebuilding so each call starts from an empty
            // mesh.
            displaytrack?.Dispose();
            displaytrack = null;
            foreach (Vintagestory.API.MathTools.BlockPos dest in ConnectedNodes)
            {
                if (dest == null) continue;
                trackpoints = new List<Vec3d>();
                float halfsize = 0.5f;
                Vintagestory.API.MathTools.Vec3f origin = new Vintagestory.API.MathTools.Vec3f(halfsize, halfsize, halfsize);

                int dx = Math.Sign(dest.X - Pos.X);
                int dz = Math.Sign(dest.Z - Pos.Z);
                int dy = Math.Sign(dest.Y - Pos.Y);
                float dist = (float)Pos.DistanceTo(dest);
                int distint = (int)(dist);
                int lastjump = 0;
                BlockPos traveldist = dest - Pos;
                if (distint % 2 != 0)
                {
                    bool issecond = ShouldMakeLastTrack(Pos, dest);
                    if (issecond)
                    {
                        lastjump = 1;
                    }

                }
                for (int j = 0; j < ((1 + lastjump) + distint / 2); j++)
                {
                    float lerpValue = j / (float)distint;
                    Vec3d trackOffset = Vec3d.Lerp(Vec3d.Zero, traveldist.ToVec3d(), lerpValue);
                    MeshData tempdisplaytrack = TrackMesh.Clone();
                    float curHeading = Heading(Pos, dest);
                    float pitch = (float)GetVerticalAngle(Pos, dest);
                    int yoff = 1;
                    // The tuple names differ from the returned meaning: headingX receives the yaw
                    // and headingY the pitch, both in degrees; 0.017453292 converts degrees to
                    // radians.
                    var (headingX, headingY, headingZ) = CalculateYawPitchRoll(Pos.ToVec3d(), dest.ToVec3d());
                    // Pitch is applied around X before yaw around Y, so the slope is set in the
                    // piece's own frame and then turned to face the destination.
                    tempdisplaytrack.Rotate(origin, headingY * 0.017453292f, 0, 0);
                    tempdisplaytrack.Rotate(origin, 0, headingX * 0.017453292f, 0);
                    tempdisplaytrack.Translate((float)trackOffset.X, (float)trackOffset.Y + yoff, (float)trackOffset.Z);

                    if (displaytrack == null)
                    {
                        displaytrack = tempdisplaytrack;
                    }
                    else
                    {
                        try
                        {
                            displaytrack.AddMeshData(tempdisplaytrack);
                        }
                        catch { }
                    }
                }
            }
        }

        /// <summary>
        /// Decides which end of an odd-length link draws the extra middle piece: true when this end
        /// lies at greater X, or else at greater Z. It throws when X and Z both match, since no
        /// horizontal direction exists to decide by.
        /// </summary>
        public static bool ShouldMakeLastTrack(BlockPos origin, BlockPos destination)
        {
            if (origin.X > destination.X) return true;
            if (origin.Z > destination.Z) return true;
            if (origin.X == destination.X && origin.Z == destination.Z)
            {
                throw new Exception($"{origin} same as {destination}"); // Cant calc for same points
            }
            return false;
        }

        /// <summary>
        /// Returns -1 for unlinked positions and for this node's own position.
        /// </summary>
        public float GetDistanceTo(BlockPos pos)
        {

            if (!connectedNodes.Contains(pos) || pos == Pos) return -1;
            return (float)pos.DistanceTo(Pos);

        }

        /// <summary>
        /// Always writes MaxConnections slots. Unused slots get (0,0,0), which FromTreeAttributes
        /// reads back as empty, so a real link at 0,0,0 would not survive a save.
        /// </summary>
        public override void ToTreeAttributes(ITreeAttribute tree)   // Save function
        {
            base.ToTreeAttributes(tree);
            tree.SetString("name", Name);
            tree.SetBool(BusySignalKey, busysignal);
            tree.SetBool("muteTrains", muteTrains);
            BlockPos empty = new BlockPos(0, 0, 0);
            for (int i = 0; i < MaxConnections; i++)
            {
                if (i >= ConnectedNodes.Count || ConnectedNodes[i] == null)
                {

                    tree.SetBlockPos(ConnectionKey + i.ToString(), empty);
                    continue;
                }
                tree.SetBlockPos(ConnectionKey + i.ToString(), ConnectedNodes[i]);
            }

            tree.SetBool(EmptySignalKey, emptysignal);
        }


        /// <summary>
        /// Rebuilds the link list from the numbered slots, skipping those equal to the zero
        /// placeholder. The saved busy and clear flags default to not busy and clear.
        /// </summary>
        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)  // Load from save
        {
            base.FromTreeAttributes(tree, worldForResolving);
            name = tree.GetString("name", "");
            muteTrains = tree.GetBool("muteTrains", muteTrains);
            busysignal = tree.GetBool(BusySignalKey, false);
            connectedNodes = new List<BlockPos>();
            BlockPos empty = new BlockPos(0, 0, 0);
            for (int i = 0; i < MaxConnections; i++)
            {
                BlockPos blockPos = tree.GetBlockPos(ConnectionKey + i.ToString(), empty);
                if (blockPos != null && blockPos != empty)
                {
                    connectedNodes.Add(blockPos);
                }
            }
            emptysignal = tree.GetBool(EmptySignalKey, true);
        }

        /// <summary>
        /// Lists linked nodes and any signal state in the block info text.
        /// </summary>
        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            base.GetBlockInfo(forPlayer, dsc);
            dsc.AppendLine(Pos.ToLocalPosition(Api).ToString());
            if (connectedNodes.Count > 0)
            {
                dsc.AppendLine("Connected To:");
                for (int i = 0; i < ConnectedNodes.Count; i++)
                {
                    dsc.AppendLine($"{ConnectedNodes[i].ToLocalPosition(Api)}");
                }
            }
            if (emptysignal) dsc.AppendLine("Signal Clear");
            if (busysignal) dsc.AppendLine("Train Approaches");

        }

        /// <summary>
        /// When the placing stack carries a LinkTo position that passes OkayToLink, it links there
        /// and stores this Pos back into the stack for the next placement. The stack is updated
        /// even if AddLink itself returns false. If the link is refused, base.OnBlockPlaced is
        /// skipped.
        /// </summary>
        public override void OnBlockPlaced(ItemStack? byItemStack = null)
        {
            if (byItemStack != null)
            {
                BlockPos? linktoBlockPos = byItemStack.Attributes.GetBlockPos(LinkToKey, null);
                if (linktoBlockPos != null)
                {
                    bool canlink = OkayToLink(linktoBlockPos, gauge);

                    if (canlink)
                    {
                        AddLink(linktoBlockPos, false, true);
                        byItemStack.Attributes.SetBlockPos(LinkToKey, Pos);
                    }
                    else return;
                }
            }
            base.OnBlockPlaced(byItemStack);
        }

        /// <summary>
        /// Only acts on the server and only for the two known keys. Receivers hear the new state
        /// before MarkDirty syncs it to clients.
        /// </summary>
        public void SetSignal(string signal, bool state)
        {
            if (signal == EmptySignalKey && Api.Side == EnumAppSide.Server)
            {
                emptysignal = state;
                foreach (ISignalReceiver receiver in signalReceivers)
                {
                    if (receiver == null) continue;
                    receiver.ReceiveSignal(signal, state);
                }
                MarkDirty(true);
            }
            else if (signal == BusySignalKey && Api.Side == EnumAppSide.Server)
            {
                busysignal = state;
                foreach (ISignalReceiver receiver in signalReceivers)
                {
                    if (receiver == null) continue;
                    receiver.ReceiveSignal(signal, state);
                }
                MarkDirty(true);
            }
        }
        /// <summary>
        /// Same keys and server-only rule as SetSignal, but marks dirty before notifying; receivers
        /// get the value after the flip.
        /// </summary>
        public void ToggleSignal(string signal)
        {
            if (signal == EmptySignalKey && Api.Side == EnumAppSide.Server)
            {
                emptysignal = !emptysignal;
                MarkDirty(true);
                foreach (ISignalReceiver receiver in signalReceivers)
                {
                    if (receiver == null) continue;
                    receiver.ReceiveSignal(signal, emptysignal);
                }
            }
            else if (signal == BusySignalKey && Api.Side == EnumAppSide.Server)
            {
                busysignal = !busysignal;
                MarkDirty(true);
                foreach (ISignalReceiver receiver in signalReceivers)
                {
                    if (receiver == null) continue;
                    receiver.ReceiveSignal(signal, busysignal);
                }
            }
        }
        /// <summary>
        /// A train entering sets busy, so IsSignalClear turns false until ExitingNode clears it.
        /// </summary>
        public void EnteringNode(ITrackUser user)
        {
            SetSignal(BEPlatform.BusySignalKey, true);
        }
        public void ExitingNode(ITrackUser user)
        {
            SetSignal(BEPlatform.BusySignalKey, false);
        }
        /// <summary>
        /// Flips the clear flag and forces busy off, so a wrench hit also unsticks a node left
        /// busy.
        /// </summary>
        public virtual void WrenchHit(bool alternate = false)
        {
            ToggleSignal(EmptySignalKey);
            SetSignal(BusySignalKey, false);

            MarkDirty(false);
        }

        /// <summary>
        /// Returns two parallel lists of colours and positions over the tunnel volume, from one
        /// block above this node to one above the destination, sampled at 0.5. Each position is
        /// white when its block is highly replaceable (above 5000) or a platform block, and red
        /// otherwise. Both lists are empty when the link is not allowed.
        /// </summary>
        public (List<int> joints, List<BlockPos>? nodes) GetTrackPathTo(BlockPos destination)
        {
            List<BlockPos> trackpoints = new List<BlockPos>();
            List<int> scores = new List<int>();
            if (!OkayToLink(destination, gauge)) { return (scores, trackpoints); }
            trackpoints = RectGetTunnelPoints(Pos.UpCopy(1), destination.UpCopy(1), Clearance.X, Clearance.Y, 0.5f);
            for (int i = 0; i < trackpoints.Count; i++)
            {
                Vintagestory.API.Common.Block b = Api.World.BlockAccessor.GetBlock(trackpoints[i]);
                if (b.Replaceable > 5000 || b.GetType() == typeof(BlockPlatform))
                {
                    scores.Add(white);
                }
                else
                {
                    scores.Add(red);
                }
            }
            return (scores, trackpoints);
        }

        /// <summary>
        /// Returns a copy so callers cannot move this entity's Pos.
        /// </summary>
        public BlockPos NodePos => Pos.Copy();

        /// <summary>
        /// Accepts the block below only if its code contains "hopper", its entity is an item flow
        /// entity and its block is a BlockHopper. Otherwise downflowblock ends up null or is left
        /// unchanged.
        /// </summary>
        public virtual void UpdateFlowBlocks()
        {
            Vintagestory.API.Common.Block downblock = Api.World.BlockAccessor.GetBlock(Pos.DownCopy());    // Is a down input being used?

            if (!downblock.Code.ToString().Contains("hopper")) return;

            downflowblock = Api.World.BlockAccessor.GetBlockEntity(Pos.DownCopy()) as BlockEntityItemFlow;
            if (downflowblock == null)
            {
                return;
            }
            if (downflowblock.Block is BlockHopper) { }
            else downflowblock = null;
        }

        /// <summary>
        /// Moves items from the first container carried by the track user into the hopper below.
        /// The user must be within 10 blocks of the point one above this node and carry a
        /// rideable-accessories inventory. Its first non-empty slot must hold a typed container.
        /// </summary>
        public bool DoInventoryLoading(ITrackUser user)
        {
            if (user.UserEntity == null) return false;
            if (downflowblock == null) return false;
            double distance = user.UserEntity.Pos.XYZ.DistanceTo(new Vec3d(Pos.X, Pos.Y + 1, Pos.Z));
            if (distance > 10) return false;
            var behavior = user.UserEntity.GetBehavior<EntityBehaviorRideableAccessories>();
            if (behavior == null || behavior.Inventory == null) return false;
            if (behavior.Inventory != null && behavior.Inventory.Empty) return false;

            ItemSlot firstItem = behavior.Inventory.FirstNonEmptySlot;
            List<ItemStack> stacks = new List<ItemStack>();

            if (firstItem.Itemstack.Collectible is not BlockGenericTypedContainer) return false;


            // Get some items out of the container

            ITreeAttribute IClothAttribute = firstItem.Itemstack.Attributes.GetTreeAttribute("backpack");

            if (IClothAttribute == null) return false;

            ITreeAttribute cloth_Slots = IClothAttribute.GetTreeAttribute("slots");
            foreach (KeyValuePair<string, IAttribute> slotEntry in cloth_Slots.SortedCopy())
            {
                ItemStack stack = (ItemStack)slotEntry.Value?.GetValue();
                if (stack != null)
                {
                    stack.ResolveBlockOrItem(Api.World);
                }
                stacks.Add(stack);
            }
            if (stacks == null || stacks.Count == 0) return false;
            var destItemstack = stacks.FirstOrDefault(x => x != null && x.StackSize > 0);
            if (destItemstack == null) return false;

            // Get item from firstItem and put it into the next hopper



            DummyInventory inv = new DummyInventory(Api);
            (inv)[0].Itemstack = destItemstack;
            // The hopper picks a target slot as if the items were pushed in from above, through a
            // throwaway one-slot inventory.
            ItemSlot? gotoslot = downflowblock.Inventory?.GetAutoPushIntoSlot(BlockFacing.UP, (inv)[0]);
            if (gotoslot == null) return false;
            int moved = (inv)[0].TryPutInto(Api.World, gotoslot);
            if (moved == 0) return false;
            // The emptied dummy slot is cleared; the carrier's slot and watched attributes are
            // then marked dirty and the accessory inventory stored.
            if ((inv)[0].StackSize <= 0)
            {
                (inv)[0].Itemstack = null;
            }
            firstItem.MarkDirty();
            user.UserEntity.WatchedAttributes.MarkAllDirty();
            behavior.storeInv();
            return true;
        }
        /// <summary>
        /// With more than two trackpoints, progress 0..1 is scaled over the segments. E.g. 5 points
        /// and 0.6 give 2.4, so the result is 40% of the way from point 2 to point 3. Otherwise it
        /// interpolates straight from this node's corner to LinkedTo's corner.
        /// </summary>
        public Vec3d GetPosition(double progress, BlockPos LinkedTo)
        {
            Vec3d posStart = new Vec3d(Pos.X, Pos.Y, Pos.Z);
            Vec3d posEnd = posStart.Clone();
            if (trackpoints != null && trackpoints.Count > 2)
            {
                double totalpoints = trackpoints.Count;
                progress *= totalpoints - 1;
                double fraction = progress - Math.Floor(progress);
                int index = (int)Math.Floor(progress);
                index = Math.Clamp(index, 0, trackpoints.Count - 2);

                Vec3d p3 = Lerp(trackpoints[index], trackpoints[index + 1], fraction);
                return p3;
            }



            if (LinkedTo != null)
            {
                posEnd = new Vec3d(LinkedTo.X, LinkedTo.Y, LinkedTo.Z);
            }

            if (posStart != posEnd)
            {
                return Lerp(posStart, posEnd, progress);
            }
            return posStart;
        }
        /// <summary>
        /// Returns angles in degrees: yaw from atan2(x, z) and pitch from asin(-y) on the unit
        /// direction. E.g. direction (0, 0.6, 0.8) gives yaw 0 and pitch ≈ -36.87°. Roll is always
        /// 0.
        /// </summary>
        private static (float yaw, float pitch, float roll) CalculateYawPitchRoll(Vec3d source, Vec3d target)
        {
            // Direction vector
            Vec3d dir = (target - source).Normalize();

            // Yaw: horizontal rotation (Z axis)
            float yaw = MathF.Atan2((float)dir.X, (float)dir.Z) * (180 / MathF.PI);

            // Pitch: vertical rotation (X axis)
            float pitch = MathF.Asin(-(float)dir.Y) * (180 / MathF.PI);

            // Roll: rotation around the direction vector
            // Typically 0 unless you have a reference up vector
            float roll = 0;

            return (yaw, pitch, roll);
        }

        /// <summary>
        /// t is not clamped, so values outside 0..1 extrapolate past the ends.
        /// </summary>
        public static Vec3d Lerp(Vec3d start, Vec3d end, double t)
        {
            return new Vec3d(
                start.X + (end.X - start.X) * t,
                start.Y + (end.Y - start.Y) * t,
                start.Z + (end.Z - start.Z) * t
            );
        }

        /// <summary>
        /// Breadth-first walk on the client from the node's links. It returns every reachable node
        /// whose signal is clear, and nodes that are not clear block the path beyond them. The
        /// start node itself is not in the result, and a node without links yields an empty list.
        /// </summary>
        public static void FindLinkedNodes(ICoreClientAPI capi, ref List<ITrackNode> nodelist, ITrackNode node)
        {
            nodelist = new List<ITrackNode>();
            var alllinks = new Dictionary<BlockPos, ITrackNode>();
            var linklist = new List<BlockPos>();
            var donelist = new List<BlockPos>();
            donelist.Add(node.NodePos);
            foreach (BlockPos linkPos in node.ConnectedNodes)
            {
                linklist.Add(linkPos);

            }

            if (linklist.Count > 0)
            {
                // Caps the walk at 10000 steps as a guard for very large networks.
                int maxeternal = 10000;
                int j = 0;
                while (j < maxeternal && linklist.Count > 0)
                {
                    j++;
                    if (donelist.Contains(linklist[0]))
                    {
                        linklist.RemoveAt(0);
                        continue;
                    }
                    AddLinksTo(capi, linklist[0], ref linklist, ref donelist, ref alllinks);
                    linklist.RemoveAt(0);
                }
                nodelist = alllinks.Values.ToList();
            }


        }



        /// <summary>
        /// Marks the position visited, stops at positions with no track node or a signal that is
        /// not clear, records the node once and queues its unseen neighbours.
        /// </summary>
        private static void AddLinksTo(ICoreClientAPI capi, BlockPos check, ref List<BlockPos> linklist, ref List<BlockPos> donelist, ref Dictionary<BlockPos, ITrackNode> final)
        {
            if (!donelist.Contains(check))
            {
                donelist.Add(check);

            }
            ITrackNode? trackpart =
                capi.World.BlockAccessor.GetBlockEntity(check) as ITrackNode;
            if (trackpart == null || trackpart.IsSignalClear() == false) return;    // Plz don't try to navigate through busy blocks!
            if (final.ContainsKey(check) == false)
            {
                final[check] = trackpart;
            }

            if (trackpart.ConnectedNodes == null || trackpart.ConnectedNodes.Count == 0) return;
            foreach (BlockPos linkPos in trackpart.ConnectedNodes)
            {
                if (linklist.Contains(linkPos)) continue;
                if (donelist.Contains(linkPos)) continue;
                linklist.Add(linkPos);
            }
        }
        /// <summary>
        /// Detaches this node from every linked neighbour, then sends "remove" to each signal
        /// receiver before the base removal.
        /// </summary>
        public override void OnBlockRemoved()
        {
            if (connectedNodes?.Count > 0)
            {
                for (int i = 0; i < connectedNodes.Count; i++)
                {
                    ITrackNode? track = Api.World.BlockAccessor.GetBlockEntity(connectedNodes[i]) as ITrackNode;
                    if (track != null)
                    {
                        track.RemoveNode(Pos);
                    }
                }
            }
            foreach (ISignalReceiver receiver in signalReceivers)
            {
                if (receiver == null) continue;
                receiver.ReceiveSignal("remove", true);
            }
            base.OnBlockRemoved();
        }
        /// <summary>
        /// Duplicate receivers are ignored. A new receiver is immediately told the current clear
        /// state, under an empty signal name.
        /// </summary>
        public void AddListener(ISignalReceiver receiver)
        {
            if (signalReceivers?.Contains(receiver) == true) return;
            signalReceivers.Add(receiver);
            receiver.ReceiveSignal("", IsSignalClear());
        }
        public void RemoveListener(ISignalReceiver receiver)
        {
            if (signalReceivers?.Contains(receiver) == true)
                signalReceivers.Remove(receiver);
        }
        /// <summary>
        /// Resets this node's flags, then walks the whole linked network, resetting each node
        /// regardless of its signal. It returns the number of visited positions including this one,
        /// or 0 when there are no links even though this node was reset. The walk ends because only
        /// unvisited, unqueued positions are added.
        /// </summary>
        private int ClearNetwork()
        {
            SetSignal(EmptySignalKey, true);
            SetSignal(BusySignalKey, false);
            MarkDirty(false);
            if (ConnectedNodes != null && ConnectedNodes.Count > 0)
            {
                var linklist = new List<BlockPos>(ConnectedNodes);
                var donelist = new List<BlockPos>();
                donelist.Add(Pos);
                int maxeternal = 10000;
                int j = 0;
                while (j < maxeternal && linklist.Count > 0)
                {
                    if (linklist.Count == 0) break;
                    AddLinksTo(Api, linklist[0], ref linklist, ref donelist);
                    linklist.RemoveAt(0);

                }

                return donelist.Count;
            }
            return 0;
        }



        /// <summary>
        /// Server-side counterpart of the client AddLinksTo. It forces each found node clear and
        /// not busy, and expands through nodes whatever their signal.
        /// </summary>
        private static void AddLinksTo(ICoreAPI api, BlockPos check, ref List<BlockPos> linklist, ref List<BlockPos> donelist)
        {
            if (!donelist.Contains(check))
            {
                donelist.Add(check);

            }
            ITrackNode? trackpart = api.World.BlockAccessor.GetBlockEntity(check) as ITrackNode;
            if (trackpart == null) return;
            trackpart.SetSignal(EmptySignalKey, true);
            trackpart.SetSignal(BusySignalKey, false);
            if (trackpart.ConnectedNodes == null || trackpart.ConnectedNodes.Count == 0) return;
            foreach (BlockPos linkPos in trackpart.ConnectedNodes)
            {
                if (linklist.Contains(linkPos)) continue;
                if (donelist.Contains(linkPos)) continue;
                linklist.Add(linkPos);
            }
        }

        public int RequestFuel(int amt)
        {
            return 0;
        }

        /// <summary>
        /// Runs on the server. NAME is applied and returns without calling the base handler, and
        /// CLEARSIGNALS replies in chat with ClearNetwork's count. SETMUTE uses the server branch
        /// of ChangeMute.
        /// </summary>
        public override void OnReceivedClientPacket(IPlayer fromPlayer, int packetid, byte[] data)
        {
            if (packetid == (int)enPackets.NAME)
            {
                string newName = SerializerUtil.Deserialize<string>(data);
                ChangeName(newName);
                return;
            }
            else if (packetid == (int)enPackets.CLEARSIGNALS)
            {
                sapi.SendMessage(fromPlayer, GlobalConstants.GeneralChatGroup, $"{ClearNetwork()} nodes' signals reset", EnumChatType.Notification);
            }
            else if (packetid == (int)enPackets.SETMUTE)
            {
                bool mute = SerializerUtil.Deserialize<bool>(data);
                ChangeMute(mute);
            }
            base.OnReceivedClientPacket(fromPlayer, packetid, data);
        }


        public virtual string GetName()
        {
            return Name;
        }

        /// <summary>
        /// Called on both sides: the client sets the name locally and sends it to the server, and
        /// the server sets it and marks dirty so clients resync.
        /// </summary>
        public void ChangeName(string newname)
        {
            if (capi is not null)
            {
                name = newname;
                byte[] nodeName = SerializerUtil.Serialize(newname);
                capi.Network.SendBlockEntityPacket(Pos, (int)enPackets.NAME, nodeName);
            }
            else
            {
                name = newname;
                MarkDirty();
            }
        }
        /// <summary>
        /// Same client-to-server round trip as ChangeName, for the mute flag.
        /// </summary>
        public void ChangeMute(bool mute)
        {
            if (capi is not null)
            {
                muteTrains = mute;
                byte[] muteData = SerializerUtil.Serialize(mute);
                capi.Network.SendBlockEntityPacket(Pos, (int)enPackets.SETMUTE, muteData);
            }
            else
            {
                muteTrains = mute;
                MarkDirty();
            }
        }

        /// <summary>
        /// Any open dialog is closed first, so at most one config dialog per entity is tracked.
        /// </summary>
        public void OpenNodeConfigGUI()
        {
            if (nodeconfigGUI != null)
            {
                nodeconfigGUI.TryClose();
            }
            nodeconfigGUI = new GUINodeConfig(capi, this);
            nodeconfigGUI.TryOpen();
        }
        public void CloseNodeConfigGUI()
        {
            nodeconfigGUI?.TryClose();
        }

        /// <summary>
        /// Packet ids shared by ChangeName, ChangeMute and OnReceivedClientPacket; client and
        /// server must agree on these values.
        /// </summary>
        public enum enPackets
        {
            NAME = 88123,
            CLEARSIGNALS = 88124,
            SETMUTE = 88125,
        }
    }
}
