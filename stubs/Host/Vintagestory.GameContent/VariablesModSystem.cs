// Stand-in for the host game's API.
using System.Collections.Generic;
using ProtoBuf;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;

namespace Vintagestory.GameContent
{
    /// <summary>Named string variables of one scope.</summary>
    [ProtoContract]
    public class EntityVariables
    {
        [ProtoMember(1)]
        public Dictionary<string, string> Variables = new Dictionary<string, string>();

        /// <summary>The value, or null when it was never set.</summary>
        public string this[string key]
        {
            get => key != null && Variables.TryGetValue(key, out var v) ? v : null;
            set => Variables[key] = value;
        }
    }

    /// <summary>The global, per-player and per-group variables; the server sends them to the clients on channel "variable".</summary>
    [ProtoContract]
    public class VariableData
    {
        [ProtoMember(1)]
        public EntityVariables GlobalVariables = new EntityVariables();
        [ProtoMember(2)]
        public Dictionary<string, EntityVariables> PlayerVariables = new Dictionary<string, EntityVariables>();
        [ProtoMember(3)]
        public Dictionary<string, EntityVariables> GroupVariables = new Dictionary<string, EntityVariables>();
    }

    /// <summary>
    /// Keeps the variables that dialogues and activities read and set. Entity scope is kept in the entity's watched
    /// "variables" tree; global, player (by player uid) and group (by the entity's "groupCode") scope in VarData.
    /// </summary>
    public class VariablesModSystem : ModSystem
    {
        public VariableData VarData = new VariableData();

        public override void Start(ICoreAPI api)
        {
            api.Network.RegisterChannel("variable").RegisterMessageType<VariableData>();
        }

        public override void StartClientSide(ICoreClientAPI api)
        {
            api.Network.GetChannel("variable").SetMessageHandler<VariableData>(data => VarData = data);
        }

        public string GetVariable(EnumActivityVariableScope scope, string name, Entity callingEntity = null)
            => Scope(scope, callingEntity, false)?[name];

        public void SetVariable(Entity callingEntity, EnumActivityVariableScope scope, string name, string value)
        {
            var vars = Scope(scope, callingEntity, true);
            if (vars != null) vars[name] = value;
            if ((scope == EnumActivityVariableScope.Entity || scope == EnumActivityVariableScope.ActivityEntity) && callingEntity != null)
            {
                var tree = callingEntity.WatchedAttributes.GetOrAddTreeAttribute("variables");
                tree.SetString(name, value);
                callingEntity.WatchedAttributes.MarkPathDirty("variables");
            }
        }

        public void SetPlayerVariable(string playerUid, string name, string value)
        {
            if (!VarData.PlayerVariables.TryGetValue(playerUid, out var vars)) VarData.PlayerVariables[playerUid] = vars = new EntityVariables();
            vars[name] = value;
        }

        EntityVariables Scope(EnumActivityVariableScope scope, Entity entity, bool create)
        {
            switch (scope)
            {
                case EnumActivityVariableScope.Global:
                    return VarData.GlobalVariables;
                case EnumActivityVariableScope.Player:
                    return Keyed(VarData.PlayerVariables, (entity as EntityPlayer)?.PlayerUID, create);
                case EnumActivityVariableScope.Group:
                    return Keyed(VarData.GroupVariables, entity?.WatchedAttributes.GetString("groupCode") ?? "", create);
                default:
                    var vars = new EntityVariables();
                    if (entity?.WatchedAttributes.GetTreeAttribute("variables") is ITreeAttribute tree)
                        foreach (var kv in tree) vars[kv.Key] = (kv.Value as StringAttribute)?.value;
                    return create ? null : vars;
            }
        }

        static EntityVariables Keyed(Dictionary<string, EntityVariables> byKey, string key, bool create)
        {
            if (key == null) return null;
            if (!byKey.TryGetValue(key, out var vars) && create) byKey[key] = vars = new EntityVariables();
            return vars;
        }
    }
}
