// Stand-in for the host game's API.
using System.Collections.Generic;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>Ownership of creatures by players: kept in the creature's watched "ownedby" tree (uid, name).</summary>
    public class ModSystemEntityOwnership : ModSystem
    {
        /// <summary>Per player uid, the owned creature of each ownership group (the entity type's "ownershipGroup" attribute, else its code path).</summary>
        public Dictionary<string, Dictionary<string, EntityOwnership>> OwnerShipsByPlayerUid = new Dictionary<string, Dictionary<string, EntityOwnership>>();

        static string GroupOf(Entity entity) => entity.Properties?.Attributes?["ownershipGroup"].AsString(null) ?? entity.Code?.Path;

        /// <summary>The player behind byEntity becomes the owner of toEntity.</summary>
        public void ClaimOwnership(Entity toEntity, EntityAgent byEntity)
        {
            if (byEntity is not EntityPlayer player) return;
            var tree = new TreeAttribute();
            tree.SetString("uid", player.PlayerUID);
            tree.SetString("name", player.GetName());
            RemoveOwnership(toEntity);
            if (!OwnerShipsByPlayerUid.TryGetValue(player.PlayerUID, out var owned)) OwnerShipsByPlayerUid[player.PlayerUID] = owned = new Dictionary<string, EntityOwnership>();
            owned[GroupOf(toEntity)] = new EntityOwnership { EntityId = toEntity.EntityId, Group = GroupOf(toEntity) };
            toEntity.WatchedAttributes["ownedby"] = tree;
            toEntity.WatchedAttributes.MarkPathDirty("ownedby");
        }

        public void RemoveOwnership(Entity fromEntity)
        {
            string uid = fromEntity.WatchedAttributes.GetTreeAttribute("ownedby")?.GetString("uid");
            if (uid != null && OwnerShipsByPlayerUid.TryGetValue(uid, out var owned) && owned.TryGetValue(GroupOf(fromEntity), out var own) && own.EntityId == fromEntity.EntityId) owned.Remove(GroupOf(fromEntity));
            fromEntity.WatchedAttributes.RemoveAttribute("ownedby");
            fromEntity.WatchedAttributes.MarkPathDirty("ownedby");
        }
    }
}
