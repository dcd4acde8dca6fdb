/*
 * Protobuf packet contracts for the trait dialog. The server asks the client to open the dialog,
 * the client may request a catalog, the server replies with traits, groups and rule flags, and the
 * client sends back its chosen traits, skin parts, class and gear. The ProtoMember numbers
 * identify fields on the wire, so both sides must agree on them and existing numbers cannot be
 * reused for other fields.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;

namespace DynamicClassesModSystem
{
    // Server -> Client: ask the client to open the dialog
    [ProtoContract]
    public class OpenTraitsDialogPacket
    {
        /// <summary>
        /// IsRequired forces the value onto the wire even when it is false; otherwise a false could
        /// be omitted and the receiver would keep the initializer's true.
        /// </summary>
        [ProtoMember(1, IsRequired = true)] public bool TraitsOnly = true;
        [ProtoMember(2)] public bool SkinOnly;
    }

    // Client -> Server: send selected trait codes
    [ProtoContract]
    public class TraitsSelectPacket
    {
        /// <summary>
        /// Empty defaults mean a freshly constructed packet has no null collections or strings.
        /// </summary>
        [ProtoMember(1)] public string[] Traits = Array.Empty<string>();
        [ProtoMember(2)] public Dictionary<string, string> Skin = new();
        [ProtoMember(3)] public string ClassCode = "";
        [ProtoMember(4)] public bool SkinOnly;
        [ProtoMember(5)] public string GearCode  = "";
    }

// Client → Server: request for a traits catalog
    [ProtoContract]
    public class RequestTraitsCatalogPacket { }

    // Server → Client: traits catalog for picking
    [ProtoContract]
    public class TraitsCatalogPacket
    {
        [ProtoMember(1)] public TraitDto[] Traits = Array.Empty<TraitDto>();
        [ProtoMember(2)] public bool BlockOppositeOnSameAttribute;
        /// <summary>
        /// Values 6 and 7 continue the numbering, so new catalog fields have to take 8 onward.
        /// </summary>
        [ProtoMember(3)] public int StartingPoints;
        [ProtoMember(4)] public TraitGroupDto[] Groups = Array.Empty<TraitGroupDto>();
        [ProtoMember(5)] public bool BlockSameGroupIncompat;

        [ProtoMember(6)] public int SameGroupPosPointsPenality;   
        [ProtoMember(7)] public int SameGroupNegPointsPenality;   
    }

    [ProtoContract]
    public class TraitGroupDto
    {
        [ProtoMember(1)] public string Title = "";
        [ProtoMember(2)] public string[] Codes = Array.Empty<string>();
        [ProtoMember(3)] public string Description = "";
        [ProtoMember(4)] public int MaxChoices; 
    }

    [ProtoContract]
    public class TraitDto
    {
        /// <summary>
        /// Each trait travels with its code, display text, point value, numeric attributes and the
        /// codes it is incompatible with.
        /// </summary>
        [ProtoMember(1)] public string Code = "";
        [ProtoMember(2)] public string Title = "";
        [ProtoMember(3)] public string Description = "";
        [ProtoMember(4)] public int Points;
        [ProtoMember(5)] public int TypeOrd;
        [ProtoMember(6)] public Dictionary<string, double> Attrs = new();
        [ProtoMember(7)] public string[] IncompatCodes = Array.Empty<string>();
    }
}
