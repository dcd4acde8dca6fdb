/*
 * A protobuf-serializable record of a gateway effect. The four-argument constructor sets its id,
 * maximum duration, remaining duration and affected player's id. The empty constructor is there
 * for deserialization.
 */
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using ProtoBuf;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using dravolor.src.system.effects;
using dravolor.src.system.interfaces;

namespace dravolor.src.system.gateways;

[ProtoContract]
public class ExtraGatewayInfoRM : AExtraGatewayInfoRM
{
    
    public ExtraGatewayInfoRM()
    {

    }


    public ExtraGatewayInfoRM(string idIn, float maxdurationIn, float remainingtimeIn, string effectedplayeridIn)
    {
        this.Id = idIn;

        this.RemainingDuration = remainingtimeIn;
        this.MaxDuration = maxdurationIn;

        this.EffectedPlayerID = effectedplayeridIn;
    }
    
}
