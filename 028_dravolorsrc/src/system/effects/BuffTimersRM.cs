using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using ProtoBuf;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using dravolor.src.system.effects;
using dravolor.src.system.interfaces;

namespace dravolor.src.system.effects;

[ProtoContract]
//Holds data for the dynamic buff/debuff timers.
public class BuffTimersRM : ABuffTimersRM
{
    
    /// <summary>
    /// protobuf-net needs a parameterless constructor to create instances when deserializing.
    /// </summary>
    public BuffTimersRM()
    {

    }


    /// <summary>
    /// Max duration comes before remaining time here, the reverse of the assignments below.
    /// </summary>
    public BuffTimersRM(string idIn, float maxdurationIn, float remainingtimeIn, string effectedplayeridIn)
    {
        this.Id = idIn;

        this.RemainingDuration = remainingtimeIn;
        this.MaxDuration = maxdurationIn;

        this.EffectedPlayerID = effectedplayeridIn;
    }

    /// <summary>
    /// As above, with the world time (ms) at which the buff runs out.
    /// </summary>
    public BuffTimersRM(string idIn, float maxdurationIn, float remainingtimeIn, string effectedplayeridIn, long expirationmsIn) : this(idIn, maxdurationIn, remainingtimeIn, effectedplayeridIn)
    {
        this.ExpirationTimeMilliseconds = expirationmsIn;
    }
    
}
