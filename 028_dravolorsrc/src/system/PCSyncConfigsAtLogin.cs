/*
 * Three protobuf-net message records that carry server-set numbers for runestone crystal
 * destruction, the gateway essence cost and mana infusion, one flat record per area. Each holds
 * only auto-properties, so the receiver gets exactly what the sender set, and nothing here checks
 * any range.
 */
using ProtoBuf;

namespace dravolor.src.system
{
    /// <summary>
    /// Tags come from the public property names in alphabetical order, not from declaration order.
    /// Renaming or adding a property can renumber its neighbours, so both sides must run the same
    /// build.
    /// </summary>
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSyncConfigsAtLoginSettingsMagitrix
    {
        public int MAGITRIX_RUNESTONETIER1_SMALLELEMENTALCRYSTAL_DESTRUCTION { get; set; }
        public int MAGITRIX_RUNESTONETIER1_LARGEELEMENTALCRYSTAL_DESTRUCTION { get; set; }
        public int MAGITRIX_RUNESTONETIER2_SMALLELEMENTALCRYSTAL_DESTRUCTION { get; set; }
        public int MAGITRIX_RUNESTONETIER2_LARGEELEMENTALCRYSTAL_DESTRUCTION { get; set; }
        public int MAGITRIX_RUNESTONETIER3_SMALLELEMENTALCRYSTAL_DESTRUCTION { get; set; }
        public int MAGITRIX_RUNESTONETIER3_LARGEELEMENTALCRYSTAL_DESTRUCTION { get; set; }
    }
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSyncConfigsAtLoginSettingsGateway
    {
        public float GATEWAY_ESSENCECOST_GLOBALMODIFIER { get; set; }
    }
    [ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
    public class PCSyncConfigsAtLoginSettingsManaInfusion
    {
        public int MANAINFUSION_ITEMCREATIONTIME { get; set; }
        public int MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_STICK { get; set; }
        public int MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_BAMBOO { get; set; }
        public int MANAINFUSION_ITEMCREATIONCOST_WANDTIER1_BONE { get; set; }
        public int MANAINFUSION_ITEMCREATIONCOST_WANDTIER2_WOODVARIANT { get; set; }
        public int MANAINFUSION_ITEMCREATIONCOST_WANDTIER3_METALVARIANT { get; set; }
        public int MANAINFUSION_ITEMCREATIONCOST_PRIMORDIALFRAGMENT { get; set; }
    }
}
