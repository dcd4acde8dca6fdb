using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.Common;
using Vintagestory.GameContent;

namespace rustandrailroads2
{
    /// <summary>
    /// Acts as the renderer for its own meshes, supplies VehicleSeat instances for the seatable
    /// behaviour, and exposes the ITrackUser surface that track nodes and neighbouring cars call.
    /// Coupling is stored as entity ids rather than references, so links survive reload and are
    /// resolved again on each access.
    /// </summary>
    public class EntityPushCart : Entity, IRenderer, ISeatInstSupplier, IMountableListener, ITrackUser
    {

        public override bool IsCreature
        {
            get
            {
                // If its a creature, wolves may target it
                return true;
            }
        }


        /// <summary>
        /// Sort order and draw range reported for the renderer registered in Initialize for the
        /// opaque stage.
        /// </summary>
        public double RenderOrder => 0.5;

        public int RenderRange => 24;

        public RailSchedule RailSchedule => railschedule;

        /// <summary>
        /// Null means no schedule. SaveSchedule mirrors it under the railschedule attribute, and
        /// the client rebuilds it in UpdateSchedule.
        /// </summary>
        protected RailSchedule railschedule = null;

        /// <summary>
        /// Packet ids the client sends with SendEntityPacket. OnReceivedClientPacket compares the
        /// incoming id against each value, so both sides must use these same numbers.
        /// </summary>
        public enum enPackets

        {

            NAME = 88123,

            CLEARSHAPE = 88124,

            DECOUPLE = 88125,

            SETSCHEDULE = 88126

        }


        /// <summary>
        /// Engine gravity is off because every position is set explicitly. Rail cars are placed on
        /// the track curve each tick, and free-range craft add their own downward velocity when
        /// nobody controls them or fuel runs out.
        /// </summary>
        public override bool ApplyGravity => false;

        public override bool IsInteractable => true;

        public override float MaterialDensity => 100;

        /// <summary>
        /// Filled from the mountAnimations property. AsObject is given null as the fallback, so the
        /// field ends up null when the attribute is absent, replacing the empty dictionary.
        /// </summary>
        public Dictionary<string, string> MountAnimations = new();

        /// <summary>
        /// Exactly one of capi and sapi is assigned in Initialize. Code here therefore uses capi !=
        /// null as its test for running on the client, as in updatePosition, ClearShapes and
        /// ChangeName.
        /// </summary>
        private ICoreClientAPI capi;
        protected GUITrain trainGUI;
        protected GUITrainConfig trainconfigGUI;


        private ICoreServerAPI sapi;

        /// <summary>
        /// The segment being travelled: progress 0 is at startNodePos and 1 is at endNodePos.
        /// WriteNodeData mirrors all three to the startnode, endnode and progress attributes; a
        /// null pair means the car is on no track.
        /// </summary>
        private BlockPos? startNodePos, endNodePos;
        private double progress;

        /// <summary>
        /// Overwritten in Initialize by the speed attribute, whose fallback is 0.1. On rails it
        /// caps railspeed; in free-range mode it caps the distance moved per tick as speed times
        /// dt.
        /// </summary>
        private double speed = 10;

        public Vec3i blocksize;

        public bool Linkable => linkable;
        /// <summary>
        /// Multiplies railspeed once per updatePosition call. With no throttle a speed of 1 falls
        /// to 0.9, then 0.81, and passes the 0.0005 snap-to-zero threshold after 73 ticks.
        /// </summary>
        public double railfriction => 0.9;


        private bool linkable = false;
        /// <summary>
        /// Signed speed along the current segment in blocks per second, because progress grows by
        /// railspeed divided by segment length times dt. A negative value means moving toward
        /// startNodePos. It is published as the speed attribute and read back in OnEntityLoaded.
        /// </summary>
        private double railspeed = 0;

        /// <summary>
        /// Signed control input clamped to the range -1 to 1; positive drives toward endNodePos.
        /// Synced through the throttle attribute.
        /// </summary>
        private double throttle = 0;

        public bool ThrottleLock => throttlelock;

        /// <summary>
        /// When set, DoSounds and ThrottleUpdate keep the throttle even while nobody sits in a
        /// controlling seat.
        /// </summary>
        private bool throttlelock = false;

        /// <summary>
        /// Edge detector for the Ctrl key: it is set after a toggle and cleared once Ctrl is
        /// released, so holding the key flips throttlelock only once.
        /// </summary>
        private bool skipthrottlelock = false;

        /// <summary>
        /// Junction steering request from the driver: -1 for left, 1 for right, 0 for straight.
        /// ThrottleUpdate resets it every tick before reading the keys, and the next-node and
        /// last-node searches read it when a segment ends.
        /// </summary>
        protected int turnrequest = 0;

        public virtual double Throttle
        {
            get { return throttle; }
        }


        /// <summary>
        /// Throttle change per second while forward or backward is held; at 0.5 it takes two
        /// seconds to go from 0 to full.
        /// </summary>
        private double railthrottlesensitivity = 0.5;

        private bool freerange = false;


        public bool FreeRange => freerange;

        private bool canfly = false;

        public bool CanFly => canfly;

        /// <summary>
        /// Highest Y a free-range craft may reach. It is also the height the craft is put back to
        /// if it drops below Y 1.
        /// </summary>
        private int operatingCeiling = 200;

        public int OperatingCeiling => operatingCeiling;

        /// <summary>
        /// Free-range tuning. The per-tick forward push is clamped to plus or minus
        /// frthrottlestrength, and the vertical rates scale with it; frturnstrength is yaw
        /// acceleration per second, and frfriction decays both linear and angular velocity every
        /// tick.
        /// </summary>
        private double frthrottlestrength = 1;
        private float frturnstrength = 1f / 80f;

        private double frfriction = 0.95;

        public BlockPos StartNodePos => startNodePos;
        public BlockPos EndNodePos => endNodePos;

        /// <summary>
        /// Twice the car length plus one; for example, a zsize of 3 gives 7.
        /// </summary>
        private double maxlinkdistance => blocksize.Z * 2 + 1;

        public virtual double MaxLinkDistance => maxlinkdistance;



        public const String cartidkey = "cartid";


        /// <summary>
        /// Horn cooldown in seconds. HonkHorn plays only when the counter is 0 and then adds
        /// hornplaymintime, and DoSounds counts it back down, so the horn sounds at most once per
        /// second.
        /// </summary>
        private float hornplaycounter = 0;
        private float hornplaymintime = 1;

        private string hornsound = "rustandrailroads2:sounds/trainhorn-soft-steam";



        /// <summary>
        /// Item code tessellated in OnTesselation to give the plain frame mesh, which is drawn when
        /// no chiseled body exists.
        /// </summary>
        private string frameshape = "";

        /// <summary>
        /// Wheel spin angle in radians. The client advances it from observed movement, and
        /// OnRenderFrame applies it as a Z rotation to each wheel.
        /// </summary>
        double wheelrotation = 0;

        /// <summary>
        /// Client position from the previous tick, used to measure how far the car moved for wheel
        /// spin.
        /// </summary>
        private Vec3d lastclientpos = null;



        /// <summary>
        /// Track gauge; a node is only used when its Gauge string equals this one.
        /// </summary>
        private string gauge = "narrow";
        /// <summary>
        /// Shift of half a block on X and Z, added to every track position before it becomes the
        /// entity position.
        /// </summary>
        public static Vec3d Offset => new Vec3d(0.5, 0, 0.5);
        public string Gauge => gauge;



        /// <summary>
        /// Client-side: whether the local player sits in one of this car's seats, and which seat.
        /// OnGameTick recomputes both each tick and uses them to keep the camera offset in step
        /// with the seat.
        /// </summary>
        private bool playerridingme = false;

        private IMountableSeat playerinthisseat = null;


        /// <summary>
        /// Cell coordinates of grid cells whose stored chiseled stack has a blockName starting with
        /// seat. Null means not yet computed or no seat found, and OnGameTick calls SetSeatOffsets
        /// again on every tick while it stays null.
        /// </summary>
        private List<Vec3f> seatoffsets = null;
        private List<Vec3f> cargooffsets = null;
        private List<string> seatnames = null;

        public virtual List<Vec3f> SeatOffsets => seatoffsets;


        /// <summary>
        /// Optional fuel behaviour. When it is absent, the fuel checks treat the car as fueled, and
        /// the null-conditional calls skip fuel use.
        /// </summary>
        EntityBehaviorFueled fuelsystem;

        public EntityBehaviorFueled FuelSystem => fuelsystem;

        /// <summary>
        /// Distance along the track between this car and the car coupled behind it, used by
        /// GetTailTrackPos. It defaults to 4 and can be overridden by the traincaroffset attribute.
        /// </summary>
        private double traincaroffset = 4;

        /// <summary>
        /// Free-range linear and angular velocity, created on the first DoManualControls call.
        /// </summary>
        private Vec3d frVelocity;
        private Vec3f angVelocity;


        public const string type = "pushcart";

        /// <summary>
        /// Cached coupled chain ordered head first, as built by GetTrain. It is rebuilt on coupling
        /// changes and whenever it is still null.
        /// </summary>
        private LinkedList<ITrackUser> train;


        MeshData extramesh;

        /// <summary>
        /// GPU handles: meshRef holds the merged chiseled body, and wheelmeshRef holds the wheel
        /// mesh drawn at each wheel point.
        /// </summary>
        MeshRef meshRef;
        MeshRef wheelmeshRef = null;


        /// <summary>
        /// Plain frame mesh and its CPU data. The data is kept so that OnStateChanged can upload it
        /// again after Dispose has released the handle.
        /// </summary>
        MeshRef defaultMeshRef;
        MeshData defaultMeshData;



        /// <summary>
        /// End node positions passed, appended by FindNextControlNode each time a segment is left
        /// going forward.
        /// </summary>
        List<BlockPos> nodehistory = new List<BlockPos>();



        public long ITUEntityID => EntityId;

        /// <summary>
        /// Client entry point for the schedule dialog. A null schedule sends SETSCHEDULE with no
        /// payload; otherwise the schedule is serialized and the server applies it in
        /// OnReceivedClientPacket. On the server capi is null, so neither path sends anything.
        /// </summary>
        public virtual void SetScheduleFromUI(RailSchedule newSchedule) // Seperate so we can override in child classes if needed
        {
            if (newSchedule == null || capi == null)
            {
                capi?.Network.SendEntityPacket(EntityId, (int)enPackets.SETSCHEDULE, null);
                return;
            }
            byte[] bytes = SerializerUtil.Serialize(newSchedule);
            capi.Network.SendEntityPacket(EntityId, (int)enPackets.SETSCHEDULE, bytes);
        }

        /// <summary>
        /// Removes the schedule and, through SaveSchedule, the railschedule attribute.
        /// </summary>
        public void ClearSchedule()
        {
            railschedule = null;
            SaveSchedule();
        }

        /// <summary>
        /// Requires a non-null schedule, which it dereferences to restart from the first item with
        /// the action counter at zero, before persisting it.
        /// </summary>
        public virtual void SetRailSchedule(RailSchedule newschedule)
        {
            railschedule = newschedule;
            railschedule.actioncounter = 0;
            railschedule.currentitem = 0;
            // Store
            SaveSchedule();
        }

        /// <summary>
        /// Saves the schedule to tree attributes
        /// </summary>
        public void SaveSchedule()
        {
            // A null schedule deletes the key instead of serializing null.
            if(railschedule == null)
            {
                WatchedAttributes.RemoveAttribute("railschedule");
                return;
            }
            // Watched attributes reach clients, where the railschedule listener rebuilds the
            // object from these bytes.
            byte[] bytes = SerializerUtil.Serialize(railschedule);
            WatchedAttributes.SetBytes("railschedule", bytes);
        }









        /// <summary>
        /// Hook for subclasses. OnInteract calls it whenever the interacting slot holds an
        /// ItemEngineerWrench, and returns right after without trying any other interaction.
        /// </summary>
        public virtual void DoEngineerWrench(EntityAgent byEntity, ItemSlot itemslot, Vec3d hitPosition, EnumInteractMode mode)
        {
            return;
        }


        #region LinkingFunctions

        /// <summary>
        /// Entity ids of the neighbours; -1 means no link. Each change is written to the
        /// frontcarEntityID and backcarEntityID attributes, which OnEntityLoaded reads back with -1
        /// as the default.
        /// </summary>
        private long frontcarEntityID = -1;
        private long backcarEntityID = -1;

        /// <summary>
        /// Returns the TrackUser entity linked at the front of this cart. 
        /// </summary>
        public ITrackUser LinkFront
        {
            get
            {
                // Resolved from the world on every access. It therefore yields null while the
                // linked entity is unloaded or is not an ITrackUser, even though the stored id is
                // kept.
                if (frontcarEntityID == -1) return null;
                return Api?.World?.GetEntityById(frontcarEntityID) as ITrackUser;
            }
        }

        /// <summary>
        /// Mirror of LinkFront for the car behind, with the same lookup on each access.
        /// </summary>
        public ITrackUser LinkBack
        {
            get
            {
                if (backcarEntityID == -1) return null;
                return Api?.World?.GetEntityById(backcarEntityID) as ITrackUser;
            }
        }

        /// <summary>
        /// Clears only this car's side of the front link and rebuilds the cached chain. The former
        /// front car still lists this car as its back until it is told separately, as DecoupleAll
        /// and CoupleFront do.
        /// </summary>
        public void DecoupleFront()
        {
            frontcarEntityID = -1;
            WatchedAttributes.SetLong("frontcarEntityID", frontcarEntityID);
            train = GetTrain(this);
        }

        /// <summary>
        /// Back-link counterpart of DecoupleFront, with the same one-sided effect.
        /// </summary>
        public void DecoupleBack()
        {
            backcarEntityID = -1;
            WatchedAttributes.SetLong("backcarEntityID", backcarEntityID);
            train = GetTrain(this);
        }

        /// <summary>
        /// Breaks both links on both sides: each neighbour drops its reference to this car before
        /// this car clears its own id. On the client a DECOUPLE packet is also sent, so the server
        /// repeats the operation on its copy.
        /// </summary>
        public void DecoupleAll()
        {
            if (LinkFront != null)
            {
                LinkFront.DecoupleBack();
            }
            frontcarEntityID = -1;
            WatchedAttributes.SetLong("frontcarEntityID", frontcarEntityID);

            if (LinkBack != null)
            {
                LinkBack.DecoupleFront();
            }
            backcarEntityID = -1;
            WatchedAttributes.SetLong("backcarEntityID", backcarEntityID);
            if (capi != null)
            {
                capi.Network.SendEntityPacket(EntityId, (int)enPackets.DECOUPLE, null);
            }
        }

        /// <summary>
        /// Makes newfront this car's front neighbour. A previous front car is told to drop its back
        /// link first, so it does not keep pointing here. It always returns true, so TryLink's
        /// success branch is taken once it reaches this call.
        /// </summary>
        public bool CoupleFront(long newfront)
        {
            if (frontcarEntityID != -1)
            {
                ITrackUser olduser = Api.World.GetEntityById(frontcarEntityID) as ITrackUser;
                if (olduser != null)
                {
                    olduser.DecoupleBack();
                }
            }
            frontcarEntityID = newfront;
            WatchedAttributes.SetLong("frontcarEntityID", frontcarEntityID);
            train = GetTrain(this);
            return true;
        }


        /// <summary>
        /// Couples linktouser behind this car: this car becomes its front and it becomes this car's
        /// back. It fails when this type is not linkable, the target is null, or the target is this
        /// entity. A different car already coupled behind is detached first; then the partner's
        /// CoupleFront is called, and only after it accepts is the back id stored and the chain
        /// rebuilt.
        /// </summary>
        public bool TryLink(ITrackUser linktouser)
        {
            if (linkable == false) return false;
            if (linktouser == null) return false;

            if (linktouser.UserEntity.EntityId == this.EntityId)
            {
                return false;
            }

            if (backcarEntityID != -1 && backcarEntityID != linktouser.ITUEntityID)
            {
                ITrackUser oldback = Api.World.GetEntityById(backcarEntityID) as ITrackUser;
                if (oldback != null)
                {
                    oldback.DecoupleFront();
                }
            }


            if (linktouser.CoupleFront(this.EntityId) == true)
            {
                backcarEntityID = linktouser.ITUEntityID;
                WatchedAttributes.SetLong("backcarEntityID", backcarEntityID);
                train = GetTrain(this);
                return true;
            }

            return false;
        }

        #endregion

        public Vec3i BlockSize => blocksize;







        /// <summary>
        /// Display name; empty means GetName falls back to the entity type's name.
        /// </summary>
        protected string name = "";

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Added to a following car's yaw: pi while the head car runs backwards and 0 while it runs
        /// forwards. A stopped head leaves the last value in place.
        /// </summary>
        float trainflip = 0;

        /// <summary>
        /// Reads tuning values from the entity type attributes, each with a fallback, then restores
        /// throttle, lock and name from watched attributes. On the client it registers modified
        /// listeners so synced keys refresh the fields, and registers this entity as an
        /// opaque-stage renderer; the server only keeps sapi. Track nodes, progress, speed and
        /// links are restored later, in OnEntityLoaded.
        /// </summary>
        public override void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d)
        {
            base.Initialize(properties, api, InChunkIndex3d);

            // Sets habitat to air on the shared properties object passed in.
            properties.Habitat = EnumHabitat.Air;
            speed = properties.Attributes["speed"].AsDouble(0.1);

            blocksize = new Vec3i(1, 1, 1);
            blocksize.X = properties.Attributes["xsize"].AsInt(1);
            blocksize.Y = properties.Attributes["ysize"].AsInt(1);
            blocksize.Z = properties.Attributes["zsize"].AsInt(1);

            freerange = properties.Attributes["freerange"].AsBool(false);
            canfly = properties.Attributes["canfly"].AsBool(false);

            operatingCeiling = properties.Attributes["ceiling"].AsInt(200);

            linkable = properties.Attributes["linkable"].AsBool(false);

            traincaroffset = properties.Attributes["traincaroffset"].AsDouble(traincaroffset);

            frameshape = properties.Attributes["frameshape"].AsString(frameshape);

            gauge = properties.Attributes["gauge"].AsString(gauge);

            fuelsystem = GetBehavior<EntityBehaviorFueled>();

            throttle = WatchedAttributes.GetDouble("throttle");
            throttlelock = WatchedAttributes.GetBool("throttlelock");

            // At this point name is still empty, so GetName returns the base entity name, which
            // becomes the fallback when the name attribute is missing.
            Name = WatchedAttributes.GetString("name", this.GetName());

            if (api.Side == EnumAppSide.Client)
            {
                capi = api as ICoreClientAPI;

                WatchedAttributes.RegisterModifiedListener("throttle", UpdateThrottle);

                WatchedAttributes.RegisterModifiedListener("startnode", UpdateStartNode);
                WatchedAttributes.RegisterModifiedListener("endnode", UpdateEndNode);
                WatchedAttributes.RegisterModifiedListener("progress", UpdateProgress);

                // Both the shape flag written by StoreShapesFromLocation and the wheel stack
                // trigger a mesh rebuild.
                WatchedAttributes.RegisterModifiedListener("shapeupload", SetupMesh);
                WatchedAttributes.RegisterModifiedListener("wheelmeshstack", SetupMesh);

                // The lock key shares the throttle listener, which re-reads both values.
                WatchedAttributes.RegisterModifiedListener("throttlelock", UpdateThrottle);
                WatchedAttributes.RegisterModifiedListener("railschedule", UpdateSchedule);

                capi.Event.RegisterRenderer(this, EnumRenderStage.Opaque);
            }
            else
            {
                sapi = api as ICoreServerAPI;
            }

            MountAnimations = properties.Attributes["mountAnimations"].AsObject<Dictionary<string, string>>(null);
        }


        /// <summary>
        /// Server ticks drive movement; client ticks only derive visuals from synced state. Seat
        /// offsets are computed lazily on both sides, since the chiseled stacks may not be present
        /// yet when the entity is created.
        /// </summary>
        public override void OnGameTick(float dt)
        {
            base.OnGameTick(dt);

            if (seatoffsets == null)
            {
                SetSeatOffsets();
            }

            if (World.Side == EnumAppSide.Server)
            {
                if (freerange)
                {
                    DoManualControls(dt);
                }
                else
                {
                    DoRailControls(dt);
                }
            }
            else
            {
                // Client wheel spin: each tick, the distance moved since the last tick, times 100,
                // is added in degrees with the sign of Throttle. Moving 0.1 blocks with positive
                // throttle adds 10 degrees; a throttle of exactly 0 gives Sign 0 and no spin.
                if (lastclientpos == null)
                {
                    lastclientpos = Pos.XYZ;
                }
                else
                {
                    double movelen = (Pos.XYZ - lastclientpos).Length();

                    if (movelen > 0.001)
                    {
                        double rotdeg = wheelrotation * GameMath.RAD2DEG;
                        rotdeg = rotdeg + movelen * 100 * System.Math.Sign(Throttle);
                        // Wrapping keeps the angle below 360 degrees in magnitude before it is
                        // converted back to radians.
                        rotdeg = rotdeg % 360;
                        wheelrotation = rotdeg * GameMath.DEG2RAD;
                    }
                    lastclientpos = Pos.XYZ;
                }
                // A null extramesh means the body was never built or was dropped by Dispose, so it
                // is rebuilt here.
                if (extramesh == null)
                {
                    SetupMesh();
                }

                // Finds whether the local player sits in any VehicleSeat of this car. If so, the
                // camera is moved to that seat and the camera-relative translation used by
                // OnRenderFrame is fixed for this tick.
                EntityBehaviorSeatable seatable = GetBehavior<EntityBehaviorSeatable>();
                playerridingme = false;
                foreach (IMountableSeat seat in seatable.Seats)
                {
                    VehicleSeat vseat = seat as VehicleSeat;
                    if (vseat == null)
                    {
                        continue;
                    }
                    if (vseat.Passenger == null)
                    {
                        continue;
                    }
                    EntityPlayer passenger = vseat.Passenger as EntityPlayer;
                    if (passenger != null && passenger.EntityId == capi.World.Player.Entity.EntityId)
                    {
                        playerridingme = true;
                        playerinthisseat = seat;
                    }
                }

                // While the player is not riding, OnRenderFrame recomputes the translation every
                // frame.
                if (!playerridingme)
                {
                    translationtocamera = null;
                }
                else
                {
                    capi.World.Player.Entity.CameraPos = new Vec3d(playerinthisseat.SeatPosition);
                    Vec3d camPos = capi.World.Player.Entity.CameraPos;
                    translationtocamera = new Vec3d(Pos.X - camPos.X, Pos.Y - camPos.Y, Pos.Z - camPos.Z);
                }

                // Refreshes the open HUD once per client tick.
                if (trainGUI != null)
                {
                    trainGUI.Update();
                }
            }

        }



        /// <summary>
        /// Scans the blocksize grid in x, then y, then z order and records each cell whose chiseled
        /// stack is named as a seat. Those cells are then assigned as offsets to the seatable
        /// behaviour's seats in the same order, up to whichever list is shorter. For a 1 by 1 by 3
        /// car with seats in cells z 0 and z 2, seat 0 gets (0,0,0) and seat 1 gets (0,0,2); any
        /// further seats keep their previous offsets.
        /// </summary>
        protected virtual void SetSeatOffsets()
        {
            seatoffsets = null;
            cargooffsets = null;
            seatnames = null;

            for (int x = 0; x < blocksize.X; x++)
            {
                for (int y = 0; y < blocksize.Y; y++)
                {
                    for (int z = 0; z < blocksize.Z; z++)
                    {
                        ItemStack chiselIS = WatchedAttributes.GetItemstack(StackShapeKey(x, y, z));
                        if (chiselIS == null) continue;
                        if (chiselIS.Attributes.GetString("blockName", null).StartsWith("seat"))
                        {
                            if (seatoffsets == null)
                            {
                                seatoffsets = new List<Vec3f>();
                                seatnames = new List<string>();
                            }
                            seatoffsets.Add(new Vec3f(x, y, z));
                        }
                    }
                }
            }

            EntityBehaviorSeatable seats = GetBehavior<EntityBehaviorSeatable>();
            if (seatoffsets != null && seatoffsets.Count > 0 && seats != null && seats.Seats?.Count() > 0)
            {
                // Seats created through CreateSeat are VehicleSeat instances, which this cast
                // relies on.
                for (int i = 0; i < Math.Min(seatoffsets.Count, seats.Seats.Count()); i++)
                {
                    ((seats.Seats[i] as VehicleSeat)).offset = seatoffsets[i];
                }

            }
        }

        public void Dummy()
        {
        }

        /// <summary>
        /// Client listener for railschedule; any exception during deserialization leaves the local
        /// schedule null.
        /// </summary>
        public void UpdateSchedule()
        {
            byte[] data = WatchedAttributes.GetBytes("railschedule");
            try
            {
                railschedule = SerializerUtil.Deserialize<RailSchedule>(data);
            }
            catch
            {
                railschedule = null;
            }
            
        }

        /// <summary>
        /// Client listener shared by the throttle and throttlelock keys.
        /// </summary>
        public void UpdateThrottle()
        {
            throttle = WatchedAttributes.GetDouble("throttle");
            throttlelock = WatchedAttributes.GetAsBool("throttlelock");
        }

        /// <summary>
        /// Client listeners that keep the segment and progress fields equal to the server's.
        /// </summary>
        public void UpdateStartNode()
        {
            startNodePos = WatchedAttributes.GetBlockPos("startnode");
        }

        public void UpdateEndNode()
        {
            endNodePos = WatchedAttributes.GetBlockPos("endnode");
        }

        public void UpdateProgress()
        {
            progress = WatchedAttributes.GetDouble("progress");
        }


        #region FreeRangeControls

        /// <summary>
        /// Free-range movement, run on the server each tick. The first controllable seat with a
        /// passenger becomes the controller, and only a player passenger's keys are read. Forward
        /// and backward move throttle by 0.5 per second, and with neither held a throttle under
        /// 0.05 snaps to 0. Throttle times dt pushes velocity along the current yaw; then friction,
        /// a per-tick distance cap, a ground check and the operating ceiling are applied in that
        /// order before position and yaw are updated.
        /// </summary>
        public virtual void DoManualControls(float dt)
        {
            bool hasfuel = true;
            if (fuelsystem != null)
            {
                if (fuelsystem.IsFueled() == false)
                {
                    hasfuel = false;
                }
            }

            if (frVelocity == null)
            {
                frVelocity = Vec3d.Zero;
            }
            if (angVelocity == null)
            {
                angVelocity = Vec3f.Zero;
            }
            EntityBehaviorSeatable ebs = GetBehavior<EntityBehaviorSeatable>();

            // Controller is cleared every tick so it reflects current seating. A non-player
            // passenger still takes the controller slot, so no later seat can take over, but it
            // supplies no input.
            ebs.Controller = null;
            foreach (IMountableSeat seat in ebs.Seats)
            {
                VehicleSeat vseat = seat as VehicleSeat;
                if (vseat == null)
                {
                    continue;
                }
                if (vseat.Passenger == null)
                {
                    continue;
                }
                if (vseat.Config.Controllable == false)
                {
                    continue;
                }
                if (ebs.Controller != null)
                {
                    continue;
                }
                EntityControls controls = vseat.controls;
                ebs.Controller = vseat.Passenger;
                EntityPlayer passenger = vseat.Passenger as EntityPlayer;
                if (passenger == null)
                {
                    continue;

                }


                Vec3d gotmove = Vec3d.Zero;
                EntityPos pos = Pos.HorizontalAheadCopy(1);




                // Unit heading from yaw: yaw 0 points along +Z and yaw pi/2 along +X.
                Vec3d forward = new Vec3d(Math.Sin(ServerPos.Yaw), 0, Math.Cos(ServerPos.Yaw)).Normalize();
                double tdelta = 0;

                // Example: holding forward for one 0.05 second tick raises throttle by 0.025; at
                // throttle 1, the velocity gains 0.05 along the heading that tick.
                if (controls.Forward && hasfuel)
                {
                    throttle += 0.5 * dt;
                }
                else if (controls.Backward && hasfuel)
                {
                    throttle -= 0.5 * dt;
                }
                else if (Math.Abs(throttle) < 0.05)
                {
                    throttle = 0;
                }

                throttle = Math.Clamp(throttle, -1, 1);
                tdelta = dt * throttle;




                // Limits the single-tick push to frthrottlestrength. With the default of 1 and
                // throttle at most 1, this only binds when dt exceeds one second.
                tdelta = Math.Clamp(tdelta, -frthrottlestrength, frthrottlestrength);

                forward *= tdelta;
                frVelocity += forward;


                // Ctrl descends at half of frthrottlestrength per second. Jump climbs at a quarter
                // of it and burns 2 fuel units for every tick it is held.
                if (controls.CtrlKey && hasfuel)
                {
                    frVelocity.Y -= dt * frthrottlestrength * 0.5;
                }
                else if (controls.Jump && hasfuel)
                {
                    frVelocity.Y += dt * frthrottlestrength * 0.25;
                    fuelsystem?.UseFuel(2);
                }
                if (controls.Left && hasfuel)
                {
                    angVelocity.Y += dt * frturnstrength;
                }
                else if (controls.Right && hasfuel)
                {
                    angVelocity.Y -= dt * frturnstrength;
                }



                break;
            }
            // Without a controller or without fuel, vertical velocity drops by dt each tick and
            // the throttle is cleared and published. The craft therefore sinks until the ground
            // check below holds it.
            if (ebs.Controller == null || hasfuel == false)
            {
                frVelocity.Y -= dt;
                throttle = 0;
            }
            WatchedAttributes.SetDouble("throttle", throttle);

            // Friction is applied first, then the total step is capped at speed times dt, keeping
            // its direction. With speed 0.1 and dt 0.05, a craft moves at most 0.005 blocks per
            // tick.
            frVelocity *= frfriction;


            double frspeed = Math.Min(frVelocity.Length(), speed * dt);
            frVelocity.Normalize();
            frVelocity *= frspeed;




            BlockSelection blockSel = null;
            EntitySelection entitySel = null;
            // Casts a ray straight down from the craft. If the hit block is within 1 block,
            // downward velocity is removed, so the craft rests on the surface instead of sinking
            // into it.
            sapi.World.RayTraceForSelection(new Ray(new Vec3d(ServerPos), new Vec3d(0, -1, 0)), ref blockSel, ref entitySel);
            if (blockSel != null)
            {
                double dist = blockSel.Position.DistanceTo(ServerPos.AsBlockPos);
                if (dist <= 1)
                    frVelocity.Y = Math.Max(frVelocity.Y, 0);
            }



            angVelocity *= (float)frfriction;

            ServerPos.Add(frVelocity.X, frVelocity.Y, frVelocity.Z);
            // Clamps height to the ceiling. Dropping below Y 1 instead returns the craft to the
            // ceiling with all velocity cleared.
            ServerPos.Y = Math.Min(ServerPos.Y, operatingCeiling);
            ServerPos.Yaw += angVelocity.Y;

            if (ServerPos.Y < 1)
            {
                ServerPos.Y = operatingCeiling;
                frVelocity = Vec3d.Zero;
            }
        }


        #endregion


        #region RailControls
        /// <summary>
        /// Rail movement, run on the server each tick. A car without a segment first looks for a
        /// track node directly below it. A car with a front neighbour is a follower: it takes its
        /// segment and progress from that neighbour's GetTailTrackPos, zeroes its own throttle and
        /// speed, and is placed on the track curve. Only the head car reads driver input, advances
        /// along the track and burns fuel.
        /// </summary>
        public virtual void DoRailControls(float dt)
        {

            DoSounds(dt);

            //Leading car will handle throttle and steering for following cars if either exists
            if (startNodePos == null | endNodePos == null)
            {
                // On this tick the car only acquires a segment; moving starts on the next tick.
                FindNewControlNode();
            }
            else
            {
                // Builds the chain lazily; coupling changes also rebuild it.
                if (this.train == null) train = GetTrain(this);

                Vec3d oldpos = ServerPos.XYZ;

                // If we are not the head car, we will find our position based on the relative car position of the head car
                if (LinkFront != null)
                {
                    BlockPos nstart = null, nend = null;
                    double nprogress = -1;
                    (nstart, nend, nprogress) = LinkFront.GetTailTrackPos(this);

                    // A null start means the front car could not work out a place for this one, so
                    // the follower stays where it is this tick.
                    if (nstart == null)
                    {
                        return;
                    }
                    startNodePos = nstart;
                    endNodePos = nend;
                    progress = nprogress;
                    throttle = 0;
                    railspeed = 0;

                    // Persists the copied segment, so clients and reloads see the follower's own
                    // position.
                    WriteNodeData();

                    ITrackNode startnode = Api.World.BlockAccessor.GetBlockEntity(startNodePos) as ITrackNode;
                    if (startnode == null)
                    {
                        return;
                    }
                    Vec3d oldnodepos = ServerPos.XYZ;

                    // Track curve point at the copied progress, shifted by Offset and raised one
                    // block so the car stands on top of the track block. This is the same
                    // transform updatePosition uses for the head car.
                    Vec3d newnodepos = startnode.GetPosition(progress, endNodePos);
                    newnodepos += Offset;
                    newnodepos.Y += 1;


                    ServerPos.X = newnodepos.X;
                    ServerPos.Y = newnodepos.Y;
                    ServerPos.Z = newnodepos.Z;

                    // The sign of the head car's speed picks the facing; see trainflip.
                    if (train.First().TrackSpeed < 0)
                    {
                        trainflip = MathF.PI;
                    }
                    else if (train.First().TrackSpeed > 0)
                    {
                        trainflip = 0;
                    }

                    // Yaw follows the horizontal direction moved this tick, plus trainflip. It is
                    // left alone when only Y changed or nothing moved, because Atan2 of a zero
                    // vector would snap the car to a fixed heading.
                    if (oldnodepos.X != newnodepos.X || oldnodepos.Z != newnodepos.Z) ServerPos.Yaw = trainflip + MathF.Atan2((float)(newnodepos.X - oldnodepos.X), (float)(newnodepos.Z - oldnodepos.Z));
                }
                // We are the head car, we will calculate speed and move up our tracks.  Then we will tell the cars behind us where to go
                else
                {
                    // Input is read first, so updatePosition uses this tick's throttle.
                    ThrottleUpdate(dt);
                    updatePosition(dt);

                    // Costs one fuel unit per tick, only when the car really moved and the
                    // throttle is nonzero, so coasting with throttle 0 costs nothing.
                    if (oldpos.DistanceTo(ServerPos.XYZ) > 0.0001 && throttle != 0)
                    {
                        fuelsystem?.UseFuel(1);
                    }
                }

            }
        }


        /// <summary>
        /// Counts the horn cooldown down to zero, lets a player in the first controllable seat honk
        /// with the sprint key, and, when nobody is in a controllable seat, drops the throttle
        /// unless it is locked. It runs first on every rail tick, so followers also pass through
        /// it.
        /// </summary>
        protected virtual void DoSounds(float dt)
        {
            if (hornplaycounter > 0)
            {
                hornplaycounter -= dt;
                if (hornplaycounter < 0)
                    hornplaycounter = 0;
            }

            EntityBehaviorSeatable ebs = GetBehavior<EntityBehaviorSeatable>();

            ebs.Controller = null;
            foreach (IMountableSeat seat in ebs.Seats)
            {
                VehicleSeat vseat = seat as VehicleSeat;
                if (vseat == null)
                {
                    continue;
                }
                if (vseat.Passenger == null)
                {
                    continue;
                }
                if (vseat.Config.Controllable == false)
                {
                    continue;
                }
                if (ebs.Controller != null)
                {
                    continue;
                }
                EntityControls controls = vseat.controls;
                ebs.Controller = vseat.Passenger;
                EntityPlayer passenger = vseat.Passenger as EntityPlayer;
                if (passenger == null)
                {
                    continue;

                }

                if (controls.Sprint) // Honk the horn  NOTE:  Sprint is actual R
                {
                    HonkHorn();
                }

                break;
            }
            if (ebs?.Controller == null)
            {
                if (throttlelock == false)
                {
                    throttle = 0;
                }
            }
        }

        public virtual void HonkHorn()
        {
            // Only plays when the cooldown has run out. The sound is played from the server with a
            // range of 32 blocks; on the client sapi is null, so nothing is played, but the
            // cooldown is still armed.
            var canhonk = hornplaycounter == 0;
            if (canhonk)
            {
                var soundpath = new AssetLocation(hornsound);
                sapi?.World.PlaySoundAt(soundpath, this, null, false, 32);
                hornplaycounter += hornplaymintime;
            }
        }


        /// <summary>
        /// Reads the driver's keys for the head car; followers are forced to throttle 0. Forward
        /// and backward change throttle by railthrottlesensitivity per second, Jump zeroes it, Left
        /// and Right set turnrequest for the next junction, and Ctrl toggles throttlelock once per
        /// press. For example, at dt 0.05 holding forward adds 0.025 per tick, so full throttle
        /// from zero takes 40 ticks.
        /// </summary>
        public virtual void ThrottleUpdate(float dt)
        {
            if (LinkFront != null) // A rail unit with a vehicle in front shouldn't control it's own throttle
            {
                throttle = 0;
                return;
            }


            // Cleared each tick, so a turn is only requested while the key is held as the car
            // reaches the end of a segment.
            turnrequest = 0;

            EntityBehaviorSeatable ebs = GetBehavior<EntityBehaviorSeatable>();

            ebs.Controller = null;
            foreach (IMountableSeat seat in ebs.Seats)
            {
                VehicleSeat vseat = seat as VehicleSeat;
                if (vseat == null)
                {
                    continue;
                }
                if (vseat.Passenger == null)
                {
                    continue;
                }
                if (vseat.Config.Controllable == false)
                {
                    continue;
                }
                if (ebs.Controller != null)
                {
                    continue;
                }
                EntityControls controls = vseat.controls;
                ebs.Controller = vseat.Passenger;
                EntityPlayer passenger = vseat.Passenger as EntityPlayer;
                if (passenger == null)
                {
                    continue;

                }

                //Accelerate
                if (controls.Forward)
                {
                    throttle += dt * railthrottlesensitivity;
                }
                //Switch to Reverse
                else if (controls.Backward)
                {
                    throttle -= dt * railthrottlesensitivity;
                }
                //Apply constant brakes
                else if (controls.Jump)
                {
                    throttle = 0;
                }


                if (controls.Left)
                {
                    turnrequest = -1;
                }
                else if (controls.Right)
                {
                    turnrequest = 1;
                }

                // Snaps leftovers from floating-point steps to exact zero, so checks such as
                // throttle != 0 in DoRailControls and updatePosition see a stopped throttle.
                if(Math.Abs(throttle) < 0.0001)
                {
                    throttle = 0;
                }
                throttle = Math.Clamp(throttle, -1, 1);


                //Toggle Throttle Lock
                if (controls.CtrlKey && skipthrottlelock == false)
                {
                    throttlelock = !throttlelock;
                    WatchedAttributes.SetBool("throttlelock", throttlelock);
                    skipthrottlelock = true;
                }
                else if(controls.CtrlKey == false)
                {
                    skipthrottlelock = false;
                }
                // Published only while a player drives; the zeroing after the loop changes only
                // the local field.
                WatchedAttributes.SetDouble("throttle", throttle);
                break;
            }
            if (ebs?.Controller == null)
            {
                if (throttlelock == false)
                {
                    throttle = 0;
                }
            }
        }



        /// <summary>
        /// Advances the head car along its segment on the server. Each tick the throttle is added
        /// to railspeed when fueled, the slope is subtracted while the throttle is nonzero,
        /// friction is applied, tiny values snap to zero and the result is clamped. Progress then
        /// grows by railspeed divided by segment length times dt, is clamped to 0..1, and the
        /// entity is placed on the curve. Reaching 1 going forward or 0 going backward switches to
        /// the neighbouring segment.
        /// </summary>
        protected virtual void updatePosition(float dt)
        {
            // Movement is computed only on the server; clients get the result through the entity
            // position and the synced attributes.
            if (capi != null) { return; }

            bool hasfuel = true;
            if (fuelsystem != null)
            {
                hasfuel = fuelsystem.IsFueled();
            }
            if (startNodePos == null || endNodePos == null)
            {
                FindNewControlNode();
            }

            if (startNodePos == null || endNodePos == null) return;


            ITrackNode node = Api.World.BlockAccessor.GetBlockEntity(startNodePos) as ITrackNode;
            if (node == null) return;


            // The throttle is added once per tick, not scaled by dt. At a steady throttle of 1
            // with friction 0.9, railspeed settles where s = (s + 1) * 0.9, which is 9, unless the
            // cap below is lower.
            if (hasfuel)
            {
                railspeed += throttle;
            }
            // Rise over length of the segment: a segment climbing 1 block over a distance of 10
            // gives 0.1, positive uphill and negative downhill. It is only subtracted while the
            // throttle is nonzero and this is the head car.
            double slopefactor = (endNodePos.Y - startNodePos.Y) / startNodePos.DistanceTo(endNodePos);

            if (slopefactor != 0 && throttle != 0 && LinkFront == null)
            {
                railspeed -= slopefactor;
            }



            railspeed *= railfriction;

            if (Math.Abs(railspeed) < 0.0005)
            {
                railspeed = 0;
            }

            // Speed cap adjusted by the slope: with speed 0.5, the 0.1 uphill segment caps speed
            // at 0.4, while the matching downhill segment raises the cap to 0.6.
            double slowestnaturalspeed = Math.Max(0, speed - slopefactor);


            //max speed should also factor in the gravity taking us downhill
            railspeed = Math.Clamp(railspeed, -slowestnaturalspeed, slowestnaturalspeed);
            // Persisted so OnEntityLoaded restores the speed after reload.
            WatchedAttributes.SetDouble("speed", railspeed);

            if (railspeed == 0)     // Stopped
            {
                return;
            }

            // A non-positive distance is treated as a vanished node: the segment is dropped, and
            // DoRailControls searches for a new one next tick.
            float distance = node.GetDistanceTo(endNodePos);

            if (distance <= 0) // A control node is missing
            {
                startNodePos = null;
                endNodePos = null;
                progress = 0;
                WriteNodeData();
                return;
            }

            // Example: railspeed 2 on an 8 block segment at dt 0.05 adds 0.0125 progress per tick,
            // so the segment takes 80 ticks.
            double newprogress = progress + (railspeed / distance) * dt;

            if (newprogress == progress)
            {
                return;
            }



            // Clamping lets the car land exactly on 1 or 0, which is what triggers the segment
            // switch below; any overshoot distance is discarded.
            newprogress = Math.Clamp(newprogress, 0, 1);
            Vec3d oldpos = new Vec3d(ServerPos.X, ServerPos.Y, ServerPos.Z);

            Vec3d newpos = node.GetPosition(newprogress, endNodePos);
            newpos.Y += 1;
            newpos += Offset;

            double delta = (oldpos - newpos).Length();


            ServerPos.SetPos(newpos);


            progress = newprogress;
            WatchedAttributes.SetDouble("progress", progress);

            // Only the head car moving forward with non-negative throttle takes the next segment,
            // and it first asks the arrival node, endNodePos, for fuel. Arriving at progress 0
            // while going backward looks up the previous segment instead.
            if (progress == 1 && LinkFront == null && throttle >= 0)
            {
                FuelRequest();
                FindNextControlNode();
            }
            else if (progress == 0)
            {
                FindLastControlNode();
            }

            // Facing follows the direction of travel. When reversing, the vector is flipped, so
            // the car keeps its nose toward endNodePos rather than turning around.
            if (railspeed > 0)
            {
                ServerPos.Yaw = MathF.Atan2((float)(newpos.X - oldpos.X), (float)(newpos.Z - oldpos.Z));
            }
            else if (railspeed < 0)
            {
                ServerPos.Yaw = MathF.Atan2((float)(oldpos.X - newpos.X), (float)(oldpos.Z - newpos.Z));
            }

        }

        /// <summary>
        /// Tops up from the node at endNodePos. Nothing happens unless the tank is more than 100
        /// below maximum; then a tenth of the maximum is requested. With MaxFuel 1000 and 850
        /// loaded it asks for 100, and whatever the node gives is added.
        /// </summary>
        protected virtual bool FuelRequest()
        {
            if (fuelsystem == null) return false;

            if (fuelsystem.CurrentFuel >= fuelsystem.MaxFuel - 100) return false;

            int targetamt = fuelsystem.MaxFuel / 10;

            ITrackNode node = Api.World.BlockAccessor.GetBlockEntity(endNodePos) as ITrackNode;
            if (node == null) return false;

            int given = node.RequestFuel(targetamt);
            if (given == 0) return false;
            fuelsystem.AddFuel(given);
            return false;
        }

        /// <summary>
        /// Signed turn in degrees from the initial to the final heading, wrapped into -180..180,
        /// with +180 for an exact reversal. Example: initial 350 and final 10 give 20; initial 10
        /// and final 350 give -20.
        /// </summary>
        private static double GetHeadingError(double initial, double final)
        {
            double basic = final - initial;
            double abs = Math.Abs(basic);
            if (abs <= 180)
            {
                return abs == 180 ? abs : basic;
            }
            

            if (final > initial) return abs - 360;
            return 360 - abs;
        }

        /// <summary>
        /// Called when the head car reaches progress 1. The node directly below the car must share
        /// this gauge and have connections; otherwise ResetNodes takes the car off the track.
        /// Candidates are connected nodes, other than the one just left, whose signal is clear,
        /// whose gauge matches and whose heading is within 80 degrees of the entry heading. The
        /// chosen node becomes the new end, the current node becomes the new start, and progress
        /// restarts at 0.
        /// </summary>
        protected virtual bool FindNextControlNode()
        {

            bool found = true;
            ITrackNode node = World.BlockAccessor.GetBlockEntity(ServerPos.AsBlockPos.DownCopy(1)) as ITrackNode;
            if (node == null || node.Gauge != Gauge)
            {
                ResetNodes();
                return false;
            }

            if (node.ConnectedNodes.Count == 0)
            {
                ResetNodes();
                return false;
            }
            float entrydegree = BEPlatform.Heading(startNodePos, node.NodePos);

            List<BlockPos> possiblenext = new List<BlockPos>();


            double mindeg = 10000000;

            double relposve;
            // A turn request sets a target deviation of +90 degrees for left (turnrequest -1) and
            // -90 for right; without one, the straightest candidate wins. Example: candidates at
            // -30 and +40 with a left request measure 120 and 50 from +90, so +40 is picked.
            if (turnrequest == 0)
            {
                relposve = 0;
            }
            else
            {
                relposve = -90 * turnrequest; //railturnstrength
            }

            BlockPos tentative = null;

            foreach(var pos in node.ConnectedNodes)
            {
                if (pos == startNodePos) continue;
                ITrackNode test = Api.World.BlockAccessor.GetBlockEntity(pos) as ITrackNode;
                if (test == null || test.IsSignalClear() == false) continue;

                if (test.Gauge != Gauge) continue;



                float headingrad = BEPlatform.Heading(node.NodePos, pos);

                double degreediff = GetHeadingError(entrydegree * GameMath.RAD2DEG, headingrad * GameMath.RAD2DEG);


                if (Math.Abs(degreediff) <= 80)
                {
                    if (turnrequest != 0)
                    {
                        double deg = degreediff - relposve;
                        if (Math.Abs(deg) < mindeg)
                        {
                            mindeg = Math.Abs(deg);
                            tentative = pos;
                        }
                    }else if(Math.Abs(degreediff) < mindeg)
                    {
                        tentative = pos;
                        mindeg = Math.Abs(degreediff);
                    }
                    possiblenext.Add(pos);
                }
            }

            // No usable candidate stops the car but keeps its segment, so it waits at progress 1.
            // Each later tick that drives forward reaches progress 1 again and repeats the search,
            // for example after a signal clears.
            if (possiblenext == null|| possiblenext.Count == 0)   //Nodes which are connected exist but are too far away to use
            {
                railspeed = 0;
                WatchedAttributes.SetDouble("speed", railspeed);
                return false;
            }
            if(tentative == null)
            {
                tentative = possiblenext[0];
            }



            // Old start and end nodes receive ExitingNode, the old end is added to nodehistory,
            // and the chosen node receives EnteringNode.
            ITrackNode oldend = Api.World.BlockAccessor.GetBlockEntity(endNodePos) as ITrackNode;
            if(oldend != null)
            {
                oldend.ExitingNode(this);
                nodehistory.Add(oldend.NodePos);
            }

            ITrackNode oldstart = Api.World.BlockAccessor.GetBlockEntity(startNodePos) as ITrackNode;
            if(oldstart != null)
            {
                oldstart.ExitingNode(this);
            }

            ITrackNode tent = Api.World.BlockAccessor.GetBlockEntity(tentative) as ITrackNode;
            tent.EnteringNode(this);

            startNodePos = node.NodePos;
            endNodePos = tentative;

            progress = 0;
            found = true;


            // Entering a named node that does not mute trains sounds the horn, subject to the
            // usual cooldown.
            if(tent.Name != "" && tent.Name != null && tent.MuteTrains == false) HonkHorn();



            WriteNodeData();







            return found;
        }

        /// <summary>
        /// Takes the car off the track: both nodes receive ExitingNode when they still exist, and
        /// the cleared segment is persisted. GetInfoText then reports Lost until FindNewControlNode
        /// finds a node below the car.
        /// </summary>
        protected virtual void ResetNodes()
        {
            if (startNodePos != null)
            {
                ITrackNode oldstart = Api.World.BlockAccessor.GetBlockEntity(startNodePos) as ITrackNode;
                if(oldstart == null)
                {

                }
                else
                {
                    oldstart.ExitingNode(this);
                }
            }

            if(endNodePos != null)
            {
                ITrackNode oldend = Api.World.BlockAccessor.GetBlockEntity(endNodePos) as ITrackNode;
                if(oldend == null)
                {

                }
                else
                {
                    oldend.ExitingNode(this);
                }
            }

            progress = 0;
            startNodePos = null;
            endNodePos = null;
            WriteNodeData();
        }

        /// <summary>
        /// Reverse counterpart of FindNextControlNode, called when the car reaches progress 0. The
        /// entry heading runs from the end node toward the start, the node just left is excluded,
        /// and the same 80 degree and turn-request rules pick a candidate. The new segment runs
        /// from the chosen node to the current one with progress 1, so further reversing keeps
        /// lowering progress along it.
        /// </summary>
        protected virtual bool FindLastControlNode()
        {

            bool found = true;
            ITrackNode node = World.BlockAccessor.GetBlockEntity(ServerPos.AsBlockPos.DownCopy(1)) as ITrackNode;
            if (node == null || node.Gauge != Gauge)
            {
                ResetNodes();
                return false;
            }
            if (node.ConnectedNodes.Count == 0)
            {
                ResetNodes();
                return false;
            }
            float entrydegree = BEPlatform.Heading(endNodePos, startNodePos);

            List<BlockPos> possiblenext = new List<BlockPos>();


            double mindeg = 10000000;

            double relposve;
            if (turnrequest == 0)
            {
                relposve = 0;
            }
            else
            {
                relposve = -90 * turnrequest; //railturnstrength
            }

            BlockPos tentative = null;

            foreach (var pos in node.ConnectedNodes)
            {
                if (pos == endNodePos) continue;
                ITrackNode test = Api.World.BlockAccessor.GetBlockEntity(pos) as ITrackNode;
                if (test == null || test.IsSignalClear() == false) continue;

                if (test.Gauge != Gauge) continue;



                float headingrad = BEPlatform.Heading(node.NodePos, pos);

                double degreediff = GetHeadingError(entrydegree * GameMath.RAD2DEG, headingrad * GameMath.RAD2DEG);
                if (Math.Abs(degreediff) <= 80)
                {
                    if (turnrequest != 0)
                    {
                        double deg = degreediff - relposve;
                        if (Math.Abs(deg) < mindeg)
                        {
                            mindeg = Math.Abs(deg);
                            tentative = pos;
                        }
                    }
                    else if (Math.Abs(degreediff) < mindeg)
                    {
                        tentative = pos;
                        mindeg = Math.Abs(degreediff);
                    }
                    possiblenext.Add(pos);
                }
            }

            if (possiblenext == null || possiblenext.Count == 0)   //Nodes which are connected exist but are too far away to use
            {
                railspeed = 0;
                WatchedAttributes.SetDouble("speed", railspeed);
                return false;
            }
            if (tentative == null)
            {
                tentative = possiblenext[0];
            }



            ITrackNode oldend = Api.World.BlockAccessor.GetBlockEntity(endNodePos) as ITrackNode;
            if (oldend == null)
            {

            }else
            {
                oldend.ExitingNode(this);
            }

            ITrackNode oldstart = Api.World.BlockAccessor.GetBlockEntity(startNodePos) as ITrackNode;
            if (oldstart == null)
            {

            }else
            {
                oldstart.ExitingNode(this);
            }

            startNodePos = tentative;
            endNodePos = node.NodePos;

            // Entry is reported only to the new start node.
            ITrackNode newstart = Api.World.BlockAccessor.GetBlockEntity(tentative) as ITrackNode;
            if (newstart == null)
            {

            }
            else
            {
                newstart.EnteringNode(this);
            }

            progress = 1;



            found = true;

            WriteNodeData();

            return found;
        }

        /// <summary>
        /// Writes the segment and progress. A null position removes its key, so a reload restores
        /// null rather than a stale position.
        /// </summary>
        protected virtual void WriteNodeData()
        {
            if (startNodePos != null) WatchedAttributes.SetBlockPos("startnode", startNodePos);
            else if (this.WatchedAttributes.HasAttribute("startnode")) WatchedAttributes.RemoveAttribute("startnode");

            if (endNodePos != null) WatchedAttributes.SetBlockPos("endnode", endNodePos);
            else if (this.WatchedAttributes.HasAttribute("endnode")) WatchedAttributes.RemoveAttribute("endnode");

            WatchedAttributes.SetDouble("progress", progress);

        }

        /// <summary>
        /// Places the car on whatever node lies directly below it: that node becomes the start, a
        /// randomly chosen connection becomes the end, and progress is 0. It fails when there is no
        /// node, the gauge differs or the node has no connections; in the last case startNodePos
        /// stays set without an end. The early returns write nothing to the attributes, and
        /// DoRailControls calls this again next tick.
        /// </summary>
        protected virtual bool FindNewControlNode()
        {


            startNodePos = null;
            endNodePos = null;
            progress = 0;


            ITrackNode node = World.BlockAccessor.GetBlockEntity(ServerPos.AsBlockPos.DownCopy(1)) as ITrackNode;
            if (node == null)
            {
                return false;
            }
            if(node.Gauge != Gauge)
            {
                return false;
            }

            startNodePos = node.NodePos;

            if (node.ConnectedNodes.Count == 0)
            {
                return false;
            }

            // A new Random per call picks the direction; the sign of the throttle then decides
            // which way along it the car goes.
            System.Random rand = new System.Random();

            endNodePos = node.ConnectedNodes[rand.Next(node.ConnectedNodes.Count)];

            progress = 0;
            WriteNodeData();

            return true;
        }
        #endregion


        /// <summary>
        /// Current position in track
        /// </summary>
        public double TrackPos { get => progress; set { progress = value; WatchedAttributes.SetDouble("progress", progress); } }
        /// <summary>
        /// Current speed on track
        /// </summary>
        public double TrackSpeed  { get => railspeed; set { railspeed = value; WatchedAttributes.SetDouble("speed", railspeed); } }


        /// <summary>
        /// Asks this car, the one in front, where foruser, coupled behind it, should be. The target
        /// lies traincaroffset blocks back along the track, expressed as a fraction of this
        /// segment's length. If that stays inside the segment, the same nodes are returned;
        /// otherwise the leftover distance is measured back from the end of foruser's own current
        /// segment. A (null, null, -1) result means no place was found, and the follower skips its
        /// tick.
        /// </summary>
        public  (BlockPos?, BlockPos?, double) GetTailTrackPos(ITrackUser foruser)
        {
            if (train == null) train = GetTrain(this);

            double mytrackspeed = train.First().TrackSpeed;
            // Reverse travel where foruser is the tail of the chain gets its own handling below.
            bool backwards = mytrackspeed < 0 && train.Last() == foruser; // If we are in reverse and foruser is last in the train, we are relative to the back of the train


            if (startNodePos == null || endNodePos == null) return (null, null, -1);
            ITrackNode startnode = Api.World.BlockAccessor.GetBlockEntity(startNodePos) as ITrackNode;
            if (startnode == null) return (null, null, -1);
            double dist = startnode.GetDistanceTo(endNodePos);

            if (dist == -1) return (null, null, -1);




            // Determine length difference between linked and foruser
            double offsetlength = traincaroffset;
            // Example: on a 10 block segment, an offset of 4 is 0.4, so a car at progress 0.7 puts
            // its follower at 0.3 on the same nodes.
            double percent = offsetlength / dist;

            double newtrackpos = TrackPos - percent;

            if(newtrackpos >= 0 && newtrackpos <= 1)
            {

                return (startNodePos, endNodePos, newtrackpos);
            }
            else
            {
                // Overshoot behind the start node, in blocks: at progress 0.2 the target is -0.2,
                // which is 2 blocks on a 10 block segment.
                offsetlength = (-newtrackpos) * dist;
                if (mytrackspeed >= 0)
                {
                    if (foruser.StartNodePos == null || foruser.EndNodePos == null)
                    {
                        return (null, null, -1);
                    }
                    startnode = Api.World.BlockAccessor.GetBlockEntity(foruser.StartNodePos) as ITrackNode;
                    if (startnode == null)
                        return (null, null, -1);
                    dist = startnode.GetDistanceTo(foruser.EndNodePos);
                    if (dist == -1) return (null, null, -1);
                    // Moving forward, the follower is placed that many blocks before the end of
                    // its own segment: on a 5 block segment, 1 - 2/5 gives 0.6.
                    newtrackpos = 1 - offsetlength / dist;
                    return (foruser.StartNodePos, foruser.EndNodePos, newtrackpos);
                }
                else
                {
                    if (backwards)
                    {
                        //Find thing behind us

                        if (foruser.StartNodePos == null || foruser.EndNodePos == null)
                        {
                            return (null, null, -1);
                        }
                        var myfinalpos = Api.World.BlockAccessor.GetBlockEntity(foruser.StartNodePos) as ITrackNode;

                        // When foruser's segment starts at the same node as this car's, there is
                        // no segment behind to reuse. Another connection of that node, the first
                        // one that is not this car's end node, is used to build a segment ending
                        // at this car's start.
                        if(StartNodePos == foruser.StartNodePos) //situation where we are between nodes, and the user is on our exact startnode/endNode.  Choose a new connected node to the startnode and use that
                        {
                            BlockPos furthestpos = myfinalpos.ConnectedNodes.FirstOrDefault(x => x != EndNodePos);
                            if (furthestpos == null)
                                return (null, null, -1);
                            ITrackNode furthest = Api.World.BlockAccessor.GetBlockEntity(furthestpos) as ITrackNode;
                            if (furthest == null) return (null, null, -1);
                            dist = furthest.GetDistanceTo(StartNodePos);
                            if (dist == -1) return (furthestpos, null, -1);
                            newtrackpos = 1 - offsetlength / dist;
                            return (furthestpos, StartNodePos, newtrackpos);
                        }
                        else
                        {
                            if (myfinalpos != null)
                            {
                                dist = myfinalpos.GetDistanceTo(foruser.EndNodePos);
                                if (dist == -1) return (foruser.StartNodePos, null, -1);
                                newtrackpos = 1 - offsetlength / dist;
                                return (foruser.StartNodePos, foruser.EndNodePos, newtrackpos);
                            }
                            else
                                return (null, null, -1);
                        }

                    }
                    else
                    {
                        // Reversing, but foruser is not the tail: it gets the same placement on
                        // its own segment as in the forward case.
                        if (foruser.StartNodePos == null || foruser.EndNodePos == null)
                        {
                            return (null, null, -1);
                        }
                        startnode = Api.World.BlockAccessor.GetBlockEntity(foruser.StartNodePos) as ITrackNode;
                        if (startnode == null)
                            return (null, null, -1);
                        dist = startnode.GetDistanceTo(foruser.EndNodePos);
                        if (dist == -1) return (null,null,-1);
                        newtrackpos = 1 - offsetlength / dist;
                        return (foruser.StartNodePos, foruser.EndNodePos, newtrackpos);

                    }



                }

            }

        }

        /// <summary>
        /// Builds the coupled chain around member by walking front links to the head, then back
        /// links to the tail, giving head-first order. For cars A, B and C coupled in that order, a
        /// call on B returns A, B, C. Each walk stops after 100 steps, which bounds the loop if the
        /// links ever form a cycle.
        /// </summary>
        public static LinkedList<ITrackUser> GetTrain(ITrackUser member)
        {
            var ret = new LinkedList<ITrackUser>();
            ret.AddFirst(member);
            int count = 0;

            while (ret.First().LinkFront != null && count < 100)
            {
                ret.AddFirst(ret.First().LinkFront);
                count++;
            }
            count = 0;

            while (ret.Last().LinkBack != null && count < 100)
            {
                ret.AddLast(ret.Last().LinkBack);
                count++;
            }

            return ret;

        }

        /// <summary>
        /// Client only and rail cars only: opens the HUD when agent is the local player, closing
        /// any earlier instance first so that only one stays open.
        /// </summary>
        public void OpenTrainHUD(EntityAgent agent)
        {
            if (freerange == false && capi?.World?.Player?.Entity?.EntityId == agent.EntityId) // Only for rail cars
            {
                if (trainGUI != null)
                {
                    trainGUI?.TryClose();
                }
                trainGUI = new GUITrain(capi, this);
                trainGUI.TryOpen();
            }

        }

        public void CloseTrainHUD()
        {
            if (capi != null)
            {
                trainGUI?.TryClose();
            }

        }


        /// <summary>
        /// Replaces any open config dialog with a fresh one bound to this car.
        /// </summary>
        public void OpenTrainConfigUI()
        {
            if (trainconfigGUI != null)
            { trainconfigGUI.TryClose(); }
            trainconfigGUI = new GUITrainConfig(capi, this);
            trainconfigGUI.TryOpen();
        }

        public void CloseTrainConfigUI()
        {
            if (trainconfigGUI != null)
            { trainconfigGUI.TryClose(); }
        }





        #region Rendering

        /// <summary>
        /// Reused for each body draw, so no matrix is allocated per frame.
        /// </summary>
        public Matrixf ModelMat = new Matrixf();



        /// <summary>
        /// Entity position relative to the camera. OnGameTick sets it each tick while the local
        /// player rides; otherwise OnRenderFrame sets it each frame.
        /// </summary>
        Vec3d translationtocamera;

        bool didoneframe = false;

        /// <summary>
        /// Wheel attachment poses named wheel-0 to wheel-7, collected once the animator exists;
        /// names the shape lacks are skipped.
        /// </summary>
        List<AttachmentPointAndPose> wheelpoints = null;

        /// <summary>
        /// Mesh of the default small wheel item, used until a chiseled wheel replaces it.
        /// </summary>
        MeshData smallwheelmesh = null;

        /// <summary>
        /// Chiseled wheels are textured from the block atlas, and the default wheel from the item
        /// atlas.
        /// </summary>
        bool wheelischiseled = false;

        /// <summary>
        /// Client-side rebuild of the chiseled body. Every grid cell with a stored stack is meshed,
        /// moved to its cell, recentred on X and Z, and merged into one mesh uploaded as meshRef. A
        /// chiseled wheel stack, if present, is scaled to half size and uploaded as the wheel mesh.
        /// </summary>
        public void SetupMesh()
        {
            meshRef?.Dispose();
            extramesh = null;

            for (int x = 0; x < blocksize.X; x++)
            {
                for (int y = 0; y < blocksize.Y; y++)
                {
                    for (int z = 0; z < blocksize.Z; z++)
                    {
                        ItemStack chiselIS = WatchedAttributes.GetItemstack(StackShapeKey(x, y, z));
                        if (chiselIS == null) continue;
                        chiselIS.ResolveBlockOrItem(capi.World);
                        MeshData bm = CreateModelFromChiseledItemStack(capi, chiselIS);
                        if (bm == null) continue;
                        bm.Translate(x, y, z);
                        // Recentres the grid: with an xsize of 3, cells 0, 1 and 2 shift by -1, so
                        // they sit at -1, 0 and 1 around the entity.
                        bm.Translate(-blocksize.X / 2f + 0.5f, 0, -blocksize.Z / 2f + 0.5f);

                        if (extramesh == null)
                        {
                            extramesh = bm.Clone();
                        }
                        else
                        {
                            extramesh.AddMeshData(bm.Clone());
                        }
                    }
                }
            }
            // With no stacks, the old handle stays disposed and is not replaced; OnRenderFrame
            // checks Disposed and then draws the frame mesh instead.
            if (extramesh != null)
            {

                meshRef?.Dispose();
                meshRef = capi.Render.UploadMesh(extramesh);
                MarkShapeModified();
            }

            ItemStack wheelIS = WatchedAttributes.GetItemstack("wheelmeshstack");
            if(wheelIS != null)
            {
                MeshData wheelmesh = CreateModelFromChiseledItemStack(capi, wheelIS);
                if(wheelmesh != null)
                {
                    // Halves the wheel around the block centre, then shifts it so it is centred on
                    // X and Y with Z starting at 0.
                    wheelmesh.Scale(new Vec3f(0.5f, 0.5f, 0.5f), 0.5f, 0.5f, 0.5f);
                    wheelmesh.Translate(-0.5f, -0.5f, -0.25f);
                    wheelmeshRef?.Dispose();
                    wheelmeshRef = capi.Render.UploadMesh(wheelmesh);
                    wheelischiseled = true;
                }
            }
        }

        /// <summary>
        /// On the client this asks the server to clear with a CLEARSHAPE packet, drops the local
        /// meshes and goes back to the default wheel. On the server, every cell key and the wheel
        /// stack are removed from the watched attributes.
        /// </summary>
        public virtual void ClearShapes()
        {
            if (capi != null)
            {
                capi.Network.SendEntityPacket(EntityId, (int)enPackets.CLEARSHAPE, null);
                extramesh = null;
                meshRef?.Dispose();

                wheelmeshRef?.Dispose();
                smallwheelmesh = null;
                wheelischiseled = false;
                StashWheelMesh();
                return;
            }

            for (int x = 0; x < blocksize.X; x++)
            {
                for (int y = 0; y < blocksize.Y; y++)
                {
                    for (int z = 0; z < blocksize.Z; z++)
                    {
                        WatchedAttributes.RemoveAttribute(StackShapeKey(x, y, z));
                    }
                }
            }

            WatchedAttributes.RemoveAttribute("wheelmeshstack");

            MarkShapeModified();
        }



        /// <summary>
        /// Tessellates the frame item once, when the client is ready, keeping both the data and the
        /// uploaded handle; base tessellation still runs for the entity's own shape.
        /// </summary>
        public override void OnTesselation(ref Shape entityShape, string shapePathForLogging)
        {
            if (defaultMeshRef is null && capi != null)
            {
                capi.Tesselator.TesselateItem(capi.World.GetItem(new AssetLocation(frameshape)), out defaultMeshData);
                defaultMeshRef = capi.Render.UploadMesh(defaultMeshData);
            }
            base.OnTesselation(ref entityShape, shapePathForLogging);
        }


        /// <summary>
        /// Attribute key of one grid cell; cell (1, 0, 2) maps to rendershapestack-x1y0z2. Every
        /// writer and reader of cell stacks goes through this function.
        /// </summary>
        public static string StackShapeKey(int x, int y, int z)
        {
            return "rendershapestack-x" + x + "y" + y + "z" + z;
        }


        /// <summary>
        /// Draws the body and wheels each opaque frame. Until a wheel mesh exists, a frame only
        /// stashes the default wheel and draws nothing. The body uses the chiseled mesh when it is
        /// live, otherwise the frame mesh turned a further quarter turn; either is moved to the
        /// camera-relative position, rotated by yaw and shifted by half a block. Wheels are then
        /// drawn once per attachment point.
        /// </summary>
        public virtual void OnRenderFrame(float dt, EnumRenderStage stage)
        {
            if (capi == null) return;

            if (wheelpoints == null && capi != null && AnimManager?.Animator != null)
            {
                wheelpoints = new List<AttachmentPointAndPose>();
                for (int i = 0; i < 8; i++)
                {
                    var pose = AnimManager?.Animator?.GetAttachmentPointPose("wheel-" + i);
                    if (pose != null)
                    {
                        wheelpoints.Add(pose);
                    }
                }
            }

            if (wheelmeshRef is null)
            {
                StashWheelMesh();
            }
            else
            {
                if (meshRef is null && wheelmeshRef == null && defaultMeshRef is null) { return; }

                IRenderAPI rapi = capi.Render;
                Vec3d camPos = capi.World.Player.Entity.CameraPos;

                if (!playerridingme)
                {
                    translationtocamera = new Vec3d(Pos.X - camPos.X, Pos.Y - camPos.Y, Pos.Z - camPos.Z);
                }


                IStandardShaderProgram prog = null;
                if (meshRef != null && meshRef.Disposed == false)
                {
                    prog = rapi.PreparedStandardShader(Pos.AsBlockPos.X, Pos.AsBlockPos.Y, Pos.AsBlockPos.Z, null);
                    prog.Tex2D = capi.BlockTextureAtlas.AtlasTextures[0].TextureId;


                    prog.ModelMatrix = ModelMat
                            .Identity()
                     .Translate(translationtocamera.X, translationtocamera.Y, translationtocamera.Z)
                    .RotateY(SidedPos.Yaw)
                    .Translate(-0.5, 0, -0.5)

                    .Values;

                    prog.ViewMatrix = rapi.CameraMatrixOriginf;
                    prog.ProjectionMatrix = rapi.CurrentProjectionMatrix;
                    rapi.RenderMesh(meshRef);
                    prog.Stop();
                }
                else if (defaultMeshRef != null && defaultMeshRef.Disposed == false)
                {
                    prog = rapi.PreparedStandardShader(Pos.AsBlockPos.X, Pos.AsBlockPos.Y, Pos.AsBlockPos.Z,null);
                    prog.Tex2D = capi.ItemTextureAtlas.AtlasTextures[0].TextureId;

                    prog.ModelMatrix = ModelMat
                            .Identity()
                     .Translate(translationtocamera.X, translationtocamera.Y, translationtocamera.Z)
                     .RotateY(SidedPos.Yaw + GameMath.PIHALF)
                    .Translate(-0.5, 0, -0.5)

                    .Values;

                    prog.ViewMatrix = rapi.CameraMatrixOriginf;
                    prog.ProjectionMatrix = rapi.CurrentProjectionMatrix;
                    rapi.RenderMesh(defaultMeshRef);
                    prog.Stop();
                }
                

                if (wheelmeshRef != null && wheelmeshRef.Disposed == false && wheelpoints != null && wheelpoints.Count > 0)
                {
                    prog = rapi.PreparedStandardShader(Pos.AsBlockPos.X, Pos.AsBlockPos.Y, Pos.AsBlockPos.Z, null);
                    if (wheelischiseled)
                    {
                        prog.Tex2D = capi.BlockTextureAtlas.AtlasTextures[0].TextureId;
                    }else
                    {
                        prog.Tex2D = capi.ItemTextureAtlas.AtlasTextures[0].TextureId;
                    }
                    
                    foreach (var ap in wheelpoints)
                    {
                        Matrixf wheelmatrix = new Matrixf();
                        // The animation matrix is read as float triples; the fifth triple,
                        // elements 12 to 14, is used as the wheel centre.
                        Vec3f[] poses = ArrayConvert.ToVec3fs(ap.AnimModelMatrix);



                        Vec3f center = poses[4];
                        // Wheel points rotated more than 90 degrees around Y get a small nudge and
                        // spin with the negated wheel angle, without the point's own Z rotation.
                        prog.ModelMatrix = wheelmatrix
                                .Identity()
                                .Translate(translationtocamera.X, translationtocamera.Y, translationtocamera.Z)

                                .RotateY(SidedPos.Yaw)
                                .RotateY(GameMath.PIHALF)
                                .Translate(center.X - 0.5f + (Math.Abs(ap.AttachPoint.RotationY) > 90 ? 0.02f : 0), center.Y+ (Math.Abs(ap.AttachPoint.RotationY) > 90 ? 0.0125f : 0), center.Z-0.5f)
                                .RotateX((float)ap.AttachPoint.RotationX * GameMath.DEG2RAD)
                                .RotateY((float)ap.AttachPoint.RotationY * GameMath.DEG2RAD)
                                .RotateZ((float)(Math.Abs(ap.AttachPoint.RotationY) > 90 ? -wheelrotation : wheelrotation + ap.AttachPoint.RotationZ * GameMath.DEG2RAD))
                            .Values;
                        prog.ViewMatrix = rapi.CameraMatrixOriginf;
                        prog.ProjectionMatrix = rapi.CurrentProjectionMatrix;
                        rapi.RenderMesh(wheelmeshRef);
                    }
                    prog.Stop();
                }
            }
        }


        /// <summary>
        /// Supplies the default wheel: the small wheel item is tessellated and uploaded when no
        /// wheel mesh is loaded yet.
        /// </summary>
        protected virtual void StashWheelMesh()
        {
            ItemStack wheelIS = new ItemStack(capi.World.GetItem(new AssetLocation("rustandrailroads2:smallwheel")), 1);
            DummyInventory Inventory = new DummyInventory(capi, 1);
            ItemSlot Slot = Inventory[0];
            Slot.Itemstack = wheelIS;
            if (wheelIS == null || Slot is ItemSlotSkill)
                return;

            if(smallwheelmesh == null || wheelmeshRef == null)
            {
                capi.Tesselator.TesselateItem(wheelIS.Item, out smallwheelmesh);
                wheelmeshRef = capi.Render.UploadMesh(smallwheelmesh);
            }
        }


        #endregion


        /// <summary>
        /// Copies a built layout into the car. For each cell of the blocksize grid, offset from
        /// pos, the first drop stack of a chiseled block is stored under that cell's key, and every
        /// other cell has its key removed. Setting shapeupload afterwards notifies clients through
        /// the SetupMesh listener, and seatoffsets is reset so the next tick recomputes seats from
        /// the new stacks.
        /// </summary>
        private void StoreShapesFromLocation(BlockPos pos)
        {
            //Have to go through manually in case BP was placed by unofficial method 
            seatoffsets = null;
            for (int x = 0; x < blocksize.X; x++)
            {
                for (int y = 0; y < blocksize.Y; y++)
                {
                    for (int z = 0; z < blocksize.Z; z++)
                    {
                        BlockPos targetPos = pos.Copy();
                        targetPos.X += x;
                        targetPos.Y += y;
                        targetPos.Z += z;

                        string stackkey = StackShapeKey(x, y, z);



                        BlockEntityChisel be = Api.World.BlockAccessor.GetBlockEntity(targetPos) as BlockEntityChisel;
                        if (be == null)
                        {
                            WatchedAttributes.RemoveAttribute(StackShapeKey(x, y, z));
                            continue;
                        }

                        ItemStack[] dropStacks = be.Block.GetDrops(Api.World, targetPos, null);
                        if (dropStacks == null || dropStacks.Length == 0)
                        {

                            WatchedAttributes.RemoveAttribute(StackShapeKey(x, y, z));
                            continue;
                        }

                        WatchedAttributes.SetItemstack(stackkey, dropStacks[0]);
                    }
                }
            }



            WatchedAttributes.SetBool("shapeupload", true);
        }



        /// <summary>
        /// Builds a mesh from a chiseled stack's attributes: the material ids and the packed cuboid
        /// list, stored either as an int or a long array. When the first material's block sets
        /// chiselShapeFromCollisionBox, its collision boxes are added as extra cuboids converted
        /// from block units to sixteenths, so a box from 0 to 0.5 becomes 0 to 8. Every vertex
        /// colour byte is then set to 255.
        /// </summary>
        public static MeshData CreateModelFromChiseledItemStack(ICoreClientAPI capi, ItemStack forStack)
        {
            ITreeAttribute tree = forStack.Attributes;
            if (tree == null) tree = new TreeAttribute();

            int[] materialIds = BlockEntityMicroBlock.MaterialIdsFromAttributes(tree, capi.World);
            var Cuboids = (tree["cuboids"] as IntArrayAttribute)?.AsUint
             ?? (tree["cuboids"] as LongArrayAttribute)?.AsUint;
            var cuboids = Cuboids == null ? new List<uint>() : new List<uint>(Cuboids);
            // Indexing materialIds[0] requires at least one material in the stack.
            var firstblock = capi.World.Blocks[materialIds[0]];
            bool shapeFromCollisionBoxes = firstblock.Attributes?.IsTrue("chiselShapeFromCollisionBox") ?? false;
            uint[] extraCuboids = null;

            // To achieve predictable behaviour for vanilla clutter blocks, which are all made from wood and stone
            if (shapeFromCollisionBoxes)
            {
                var boxes = firstblock.CollisionBoxes;
                extraCuboids = new uint[boxes.Length];
                for (int i = 0; i < boxes.Length; i++)
                {
                    var box = boxes[i];
                    var extraCuboid = BlockEntityMicroBlock.ToUint(
                        (int)(16 * box.X1), (int)(16 * box.Y1), (int)(16 * box.Z1),
                        (int)(16 * box.X2), (int)(16 * box.Y2), (int)(16 * box.Z2),
                        0
                    );
                    extraCuboids[i] = extraCuboid;
                }
            }

            MeshData mesh = BlockEntityMicroBlock.CreateMesh(capi, cuboids, materialIds, extraCuboids:extraCuboids);

            mesh.Rgba.Fill((byte)255);
            return mesh;
        }


        /// <summary>
        /// Going inactive releases GPU resources and the renderer through Dispose, which keeps
        /// track node occupancy unless the entity despawned. Becoming active registers the renderer
        /// again and re-uploads the frame mesh from the kept data; OnGameTick rebuilds the chiseled
        /// body, because Dispose cleared extramesh.
        /// </summary>
        public override void OnStateChanged(EnumEntityState beforeState)
        {
            base.OnStateChanged(beforeState);

            if (State == EnumEntityState.Inactive)
            {
                Dispose();
            }
            else if (State == EnumEntityState.Active)
            {
                capi?.Event.RegisterRenderer(this, EnumRenderStage.Opaque);
                if (capi != null && defaultMeshRef == null && defaultMeshData != null)
                {
                    defaultMeshRef = capi.Render.UploadMesh(defaultMeshData);
                }
            }
        }

        /// <summary>
        /// Track nodes are told the car left only on despawn, so a car that is merely inactive
        /// still occupies its segment. All mesh handles are released and nulled, and the renderer
        /// is unregistered.
        /// </summary>
        public void Dispose()
        {
            if (endNodePos != null && State == EnumEntityState.Despawned)
            {
                ITrackNode oldend = Api.World.BlockAccessor.GetBlockEntity(endNodePos) as ITrackNode;
                if (oldend == null)
                {

                }
                else
                {
                    oldend.ExitingNode(this);
                }
            }

            if (startNodePos != null && State == EnumEntityState.Despawned)
            {
                ITrackNode oldstart = Api.World.BlockAccessor.GetBlockEntity(startNodePos) as ITrackNode;
                if (oldstart == null)
                {

                }
                else
                {
                    oldstart.ExitingNode(this);
                }
            }

            meshRef?.Dispose();
            meshRef = null;
            wheelmeshRef?.Dispose();
            wheelmeshRef = null;
            defaultMeshRef?.Dispose();
            defaultMeshRef = null;
            extramesh = null;
            capi?.Event.UnregisterRenderer(this, EnumRenderStage.Opaque);
        }

        /// <summary>
        /// Every seat is a VehicleSeat, which the seat loops and SetSeatOffsets cast to.
        /// </summary>
        public IMountableSeat CreateSeat(IMountable mountable, string seatId, SeatConfig config)
        {
            return new VehicleSeat(mountable, seatId, config);
        }

        public override void Die(EnumDespawnReason reason = EnumDespawnReason.Death, DamageSource damageSourceForDeath = null)
        {
            capi?.Event.UnregisterRenderer(this, EnumRenderStage.Opaque);
            base.Die(reason, damageSourceForDeath);
        }

        /// <summary>
        /// Closes any client dialogs before Dispose, so none outlives the entity.
        /// </summary>
        public override void OnEntityDespawn(EntityDespawnData despawn)
        {
            if (capi != null)
            {
                CloseTrainConfigUI();

                CloseTrainHUD();
                
            }
            Dispose();
            base.OnEntityDespawn(despawn);
        }

        /// <summary>
        /// Restores track, speed and coupling state from watched attributes; link ids default to -1
        /// when never set. The client also builds its meshes right away.
        /// </summary>
        public override void OnEntityLoaded()
        {

            base.OnEntityLoaded();

            startNodePos = WatchedAttributes.GetBlockPos("startnode");
            endNodePos = WatchedAttributes.GetBlockPos("endnode");
            throttle = WatchedAttributes.GetDouble("throttle");
            progress = WatchedAttributes.GetDouble("progress");
            railspeed = WatchedAttributes.GetDouble("speed");
            frontcarEntityID = WatchedAttributes.GetLong("frontcarEntityID", -1);
            backcarEntityID = WatchedAttributes.GetLong("backcarEntityID", -1);

            if (capi != null)
            {
                SetupMesh();
            }
        }

        /// <summary>
        /// Mount changes mark the shape as modified, so the entity is re-tessellated.
        /// </summary>
        public void DidUnnmount(EntityAgent entityAgent)
        {
            MarkShapeModified();
        }

        public void DidMount(EntityAgent entityAgent)
        {
            MarkShapeModified();
        }

        private bool AllowPickup()
        {
            return Properties.Attributes?["rightClickPickup"].AsBool(false) ?? false;
        }

        /// <summary>
        /// Empty means no seat is mounted and any rideable accessory inventory holds nothing.
        /// </summary>
        private bool IsEmpty()
        {
            var seats = GetBehavior<EntityBehaviorSeatable>();
            var rideableAccessories = GetBehavior<EntityBehaviorRideableAccessories>();
            return !seats.AnyMounted() && (rideableAccessories == null || rideableAccessories.Inventory.Empty);
        }

        /// <summary>
        /// Shift-interaction picks the car up. The server gives the matching rustandrailroads2
        /// creature item, dropping it at the car if the inventory is full, and logs the pickup; the
        /// entity then dies on whichever side runs this.
        /// </summary>
        private bool tryPickup(EntityAgent byEntity, EnumInteractMode mode)
        {
            if (byEntity.Controls.ShiftKey)
            {
                if (sapi != null)
                {
                    string path = "rustandrailroads2:creature-" + Code.SecondCodePart();
                    ItemStack itemStack = new ItemStack(World.GetItem(new AssetLocation(path)));

                    if (!byEntity.TryGiveItemStack(itemStack))
                    {
                        World.SpawnItemEntity(itemStack, ServerPos.XYZ, null);
                    }

                    Api.World.Logger.Audit("{0} Picked up 1x{1} at {2}.",
                        byEntity.GetName(),
                        itemStack.Collectible.Code,
                        Pos
                    );
                }
                Die();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Handles interaction in a fixed order. An engineer wrench goes to DoEngineerWrench, a
        /// blueprint holding a stored location copies that layout, and a chiseled block named wheel
        /// sets the wheel stack; otherwise a hit seat selection box mounts the player. Anything not
        /// consumed there may pick the car up, and finally the entity behaviours receive the
        /// interaction until one prevents subsequent handling.
        /// </summary>
        public override void OnInteract(EntityAgent byEntity, ItemSlot itemslot, Vec3d hitPosition, EnumInteractMode mode)
        {

            if (itemslot?.Itemstack?.Item is ItemEngineerWrench)
            {
                DoEngineerWrench(byEntity, itemslot, hitPosition, mode);
                return;
            }



            EntityBehaviorCustomSelectionBoxes cbehavior = GetBehavior<EntityBehaviorCustomSelectionBoxes>();


            if (itemslot != null && itemslot.Itemstack != null && itemslot.Itemstack.Item != null && itemslot.Itemstack.Item is ItemBlueprint)
            {
                BlockPos pos = itemslot.Itemstack.Attributes.GetBlockPos(ItemBlueprint.railtoollocationKey);

                if (pos != null)
                {
                    StoreShapesFromLocation(pos);
                    return;
                }
            }
            else if (itemslot?.Itemstack?.Block is BlockChisel)
            {
                if (itemslot.Itemstack.Attributes.GetString("blockName", null).StartsWith("wheel"))
                {
                    WatchedAttributes.SetItemstack("wheelmeshstack", itemslot.Itemstack);
                    if (capi != null)
                    {
                        SetupMesh();
                    }
                    return;
                }
            }
            else if (cbehavior != null)
            {
                // Index of the selection box under the player, used directly as the seat index;
                // negative means no box was hit.
                int hitseat = cbehavior.GetHitIndex(byEntity);

                EntityBehaviorSeatable sbe = GetBehavior<EntityBehaviorSeatable>();
                if (hitseat >= 0 && sbe.Seats?.Length > hitseat)
                {
                    bool mounted = byEntity.TryMount(sbe.Seats[hitseat]);
                    if (mounted)
                    {
                        return;
                    }
                }
            }
            // Pickup happens only when the type allows it and nothing is aboard; in survival mode
            // the server also drops the carried fuel.
            if (mode == EnumInteractMode.Interact && AllowPickup() && IsEmpty())
            {
                if (tryPickup(byEntity, mode))
                {
                    var fueledEvent = GetBehavior<EntityBehaviorFueled>();
                    if (sapi != null && (byEntity as EntityPlayer).Player.WorldData.CurrentGameMode == EnumGameMode.Survival)
                    {
                        fueledEvent?.DropFuel(sapi);
                    }
                    return;
                }
            }

            EnumHandling handling = EnumHandling.PassThrough;

            foreach (EntityBehavior behavior in SidedProperties.Behaviors)
            {
                behavior.OnInteract(byEntity, itemslot, hitPosition, mode, ref handling);
                if (handling == EnumHandling.PreventSubsequent)
                {
                    break;
                }
            }
        }



        /// <summary>
        /// No interaction hints are shown for this entity.
        /// </summary>
        public override WorldInteraction[] GetInteractionHelp(IClientWorldAccessor world, EntitySelection es, IClientPlayer player)
        {
            return new WorldInteraction[]
            {
                
            };
        }

        /// <summary>
        /// Info panel text: the dimensions, then the segment's start node in player-local
        /// coordinates or Lost when off track. It also shows the throttle as a truncated percentage
        /// (0.456 shows 45%), fuel divided by 100, and the entity ids of this car and its
        /// neighbours.
        /// </summary>
        public override string GetInfoText()
        {
            StringBuilder infotext = new StringBuilder();
            if (blocksize != null)
            {
                string blocksits = $"Dimensions: {BlockSize.X} wide, {BlockSize.Y} tall, and {BlockSize.Z} long";
                infotext.AppendLine(blocksits);
            }

            if (startNodePos != null){
                
                infotext.AppendLine("Destination: " + startNodePos.ToLocalPosition(Api)?.ToString());
            }
            else
            {
                infotext.AppendLine("Lost");
            }


            string thrl = "";
            if (throttlelock)
            {
                thrl = "(locked)";
            }
            infotext.AppendLine("Throttle: " + ((int)(throttle * 100)).ToString()+ "% " + thrl);
            if (fuelsystem != null)
            {
                infotext.AppendLine($"Fuel: {fuelsystem.CurrentFuel / 100}/{fuelsystem.MaxFuel / 100}");
            }
            
            infotext.AppendLine($"Me:{EntityId},Front:{frontcarEntityID}, Back:{backcarEntityID}");
            return infotext.ToString();
        }

        public Entity UserEntity => this;

        /// <summary>
        /// On the client the name is set locally and sent as a NAME packet. The server's handler
        /// calls this again on its side, which stores the name in the name attribute for syncing
        /// and reload.
        /// </summary>
        public void ChangeName(string newname)
        {
            if (capi != null)
            {
                name = newname;

                byte[] namestrbytes = SerializerUtil.Serialize(newname);
                capi.Network.SendEntityPacket(EntityId, (int)enPackets.NAME, namestrbytes);
                return;
            }
            else
            {
                name = newname;
                WatchedAttributes.SetString("name", name);
                return;
            }
        }

        /// <summary>
        /// Applies client requests on the server by packet id: rename, clear shapes, decouple, or
        /// set a schedule. A schedule payload that fails to deserialize clears the schedule, and
        /// the packet is then passed on to the base entity as well.
        /// </summary>
        public override void OnReceivedClientPacket(IServerPlayer player, int packetid, byte[] data)
        {
            if (packetid == (int)enPackets.NAME)
            {
                string newname = SerializerUtil.Deserialize<string>(data);
                ChangeName(newname);
            }else if(packetid == (int)enPackets.CLEARSHAPE)
            {
                ClearShapes();
            }else if(packetid == (int)enPackets.DECOUPLE)
            {
                DecoupleAll();
            }else if(packetid == (int)enPackets.SETSCHEDULE)
            {
                // Clear
                if(data == null)
                {
                    ClearSchedule();
                }
                try
                {
                    RailSchedule newschedule = SerializerUtil.Deserialize<RailSchedule>(data);
                    SetRailSchedule(newschedule);
                }catch
                {
                    ClearSchedule();
                }
            }
            base.OnReceivedClientPacket(player, packetid, data);
        }

        /// <summary>
        /// Any non-empty name overrides the type name.
        /// </summary>
        public override string GetName()
        {
            if (name != "")
            {
                return name;
            }
            return base.GetName();
        }

        public void ClearRailSchedule()
        {
            
        }

        public void DidUnmount(EntityAgent entityAgent)
        {
            
        }
    }




}
