/*
 * Declares the contracts shared by signals, track nodes and vehicles on track, plus the rail
 * schedule a vehicle can carry. RailSchedule holds an ordered list of ScheduledEntry stops, a
 * current index and a countdown. Callers add entries, read the current one with GetCurrent and
 * advance it with TickSchedule. Both classes use protobuf-net with ImplicitFields.AllPublic, so
 * any public field added to them becomes part of the serialized data.
 */
using System;
using System.Collections.Generic;
using System.Security.Policy;
using ProtoBuf;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace rustandrailroads2
{
    public interface ISignaler
    {
        void AddListener(ISignalReceiver receiver);
        void RemoveListener(ISignalReceiver receiver);

        bool IsSignalClear();
    }

    public interface ISignalReceiver
    {
        void ReceiveSignal(string signal, bool state);

        /// <summary>
        /// Same signature as IBlockPosReceiver.ReceiveBlockPos, so a class implementing both
        /// interfaces can satisfy both with one method.
        /// </summary>
        void ReceiveBlockPos(BlockPos forpos);
    }

    public interface IBlockPosReceiver
    {
        void ReceiveBlockPos(BlockPos blockpos);
    }


    public interface ITrackNode
    {
        string Name { get; }

        string Gauge { get; }

        bool AddLink(BlockPos destination, bool requiresClearPath = false, bool doClearPath = false);

        bool OkayToLink(BlockPos destination, string gauge);

        void SendMeshUpdate();

        (List<int> joints, List<BlockPos> nodes) GetTrackPathTo(BlockPos destination);

        BlockPos NodePos { get; }

        List<BlockPos> ConnectedNodes { get; }

        Vec3d GetPosition(double progress, BlockPos destination);

        float GetDistanceTo(BlockPos destination);

        void RemoveNode(BlockPos removelocation);

        bool IsSignalClear();

        void SetSignal(string signal, bool state);

        void EnteringNode(ITrackUser user);

        void ExitingNode(ITrackUser user);

        void ToggleSignal(string signal);

        void WrenchHit(bool alternate = false);

        bool MuteTrains { get; }

        int RequestFuel(int amt);
    }

    public interface ITrackUser 
    {
        string Name { get; set; }

        string Gauge { get; }

        double TrackPos { get; set; }

        double TrackSpeed { get; set; }

        BlockPos StartNodePos { get; }

        BlockPos EndNodePos { get; }

        Entity UserEntity {get;}

        ITrackUser LinkFront { get; }

        ITrackUser LinkBack { get; }

        bool TryLink(ITrackUser touser);

        void DecoupleFront();

        void DecoupleBack();

        bool CoupleFront(long userid);

        void DecoupleAll();

        long ITUEntityID { get; }

        Vec3i BlockSize { get; }

        (BlockPos, BlockPos, double) GetTailTrackPos(ITrackUser foruser);

        RailSchedule RailSchedule { get; }

        void SetRailSchedule(RailSchedule newschedule);

        void ClearRailSchedule();

    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    [Serializable]
    public class RailSchedule
    {
        /// <summary>
        /// currentitem indexes this list; GetCurrent treats any index outside it as having no
        /// current entry.
        /// </summary>
        public List<ScheduledEntry> scheduledEntries = new List<ScheduledEntry>();

        public int currentitem = 0;

        public float actioncounter = 0;

        public string name;

        public bool loopable=true;

        public long assignedEntity;

        public bool AddItem(ScheduledEntry newitem)
        {
            scheduledEntries.Add(newitem);
            // Adding any entry restarts the schedule at its first entry with no pending countdown;
            // the method always returns true.
            currentitem = 0;
            actioncounter = 0;
            return true;
        }

        public ScheduledEntry GetCurrent()
        {
            if (scheduledEntries == null || scheduledEntries.Count == 0) return null;

            if (currentitem >= scheduledEntries.Count || currentitem < 0) 
            { return null; }

            return scheduledEntries[currentitem];
        }

        public bool TickSchedule(float df)
        {
            if (scheduledEntries == null || scheduledEntries.Count == 0) return false;

            // A counter at 0 goes negative on any positive df, so the tick after a reset advances
            // straight away.
            actioncounter -= df;

            if (actioncounter < 0)
            {
                currentitem++;

                // Past the last entry, a non-looping schedule returns false and leaves currentitem
                // at or beyond Count, so GetCurrent returns null. Because the counter stays
                // negative, later ticks keep incrementing the index.
                if (currentitem >= scheduledEntries.Count && !loopable)
                {
                    return false;
                }

                // Example: with 3 entries, currentitem 2, counter 0.5 and df 1, the counter
                // becomes −0.5. The index then goes to 3, wraps to 0, and the method returns true.
                if (currentitem >= scheduledEntries.Count && loopable)
                {
                    currentitem = 0;
                }

                actioncounter = 0;
                return true;
            }

            return false;
        }
    }

    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    [Serializable]
    public class ScheduledEntry
    {
        public enum enType
        {
            STATION, WAIT, WAITLOAD, WAITUNLOAD
        };

        /// <summary>
        /// A new entry defaults to a STATION stop with wait time 10 and an empty name; stopPos
        /// starts as null.
        /// </summary>
        public enType type = enType.STATION;

        public BlockPos stopPos;

        public float waittime = 10;

        public string name = "";
    }


}
