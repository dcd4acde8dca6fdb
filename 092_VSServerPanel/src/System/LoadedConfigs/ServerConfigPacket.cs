/*
 * Carries the server config to clients through protobuf, mirroring LoadedServerConfig field for
 * field; the member numbers identify fields on the wire, so both sides must use the same
 * numbering.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace VSServerPanel.System.LoadedConfigs;

[ProtoContract]
public class ServerConfigPacket
{
    [ProtoMember(1)]
    public string ServerName { get; init; }

    [ProtoMember(2)]
    public string[] ServerDescription { get; init; }

    [ProtoMember(3)]
    public string[] Rules { get; init; }

    [ProtoMember(4)]
    public bool DisableAllSocials { get; init; }

    [ProtoMember(5)]
    public string NoSocialsText { get; init; }


    [ProtoMember(6)]
    public Dictionary<string, string> Socials { get; init; }

    [ProtoMember(7)]
    public Dictionary<string, bool> ActiveSocials { get; init; }
}
