/*
 * Carries a source string, an optional chosen item and a block position as a protobuf message,
 * storing the position as three integers and rebuilding it on request.
 */
using ProtoBuf;
using Vintagestory.API.Common;

namespace Esoterica;

[ProtoContract]
public class MansusInteractPacket
{
    /// <summary>
    /// The member numbers identify fields on the wire, so sender and receiver must keep them the
    /// same.
    /// </summary>
    [ProtoMember(1)]
    public string Source { get; set; }

    [ProtoMember(2)]
    public AssetLocation ChosenItem { get; set; }

    [ProtoMember(3)]
    public int PosX { get; set; }

    [ProtoMember(4)]
    public int PosY { get; set; }

    [ProtoMember(5)]
    public int PosZ { get; set; }

    /// <summary>
    /// Lets the serializer create an empty instance before filling its members.
    /// </summary>
    public MansusInteractPacket() { }

    public MansusInteractPacket(string source)
    {
        Source = source;
    }

    public MansusInteractPacket(string source, AssetLocation chosenItem) : this(source)
    {
        ChosenItem = chosenItem;
    }

    public MansusInteractPacket(string source, AssetLocation chosenItem, Vintagestory.API.MathTools.BlockPos pos) : this(source, chosenItem)
    {
        // With a null position the coordinates stay 0, so ToBlockPos later returns 0,0,0.
        if (pos != null)
        {
            PosX = pos.X;
            PosY = pos.Y;
            PosZ = pos.Z;
        }
    }

    public static MansusInteractPacket FromBlockPos(string source, AssetLocation chosenItem, Vintagestory.API.MathTools.BlockPos pos)
    {
        return new MansusInteractPacket(source, chosenItem, pos);
    }

    public Vintagestory.API.MathTools.BlockPos ToBlockPos()
    {
        return new Vintagestory.API.MathTools.BlockPos(PosX, PosY, PosZ);
    }
}
