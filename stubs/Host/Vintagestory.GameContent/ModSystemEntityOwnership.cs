// Stand-in for the host game's API.
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace Vintagestory.GameContent
{
    /// <summary>Ownership of creatures by players: kept in the creature's watched "ownedby" tree (uid, name).</summary>
    public class ModSystemEntityOwnership : ModSystem
    {
        /// <summary>The player behind byEntity becomes the owner of toEntity.</summary>
        public void ClaimOwnership(Entity toEntity, EntityAgent byEntity)
        {
            if (byEntity is not EntityPlayer player) return;
            var tree = new TreeAttribute();
            tree.SetString("uid", player.PlayerUID);
            tree.SetString("name", player.GetName());
            toEntity.WatchedAttributes["ownedby"] = tree;
            toEntity.WatchedAttributes.MarkPathDirty("ownedby");
        }

        public void RemoveOwnership(Entity fromEntity)
        {
            fromEntity.WatchedAttributes.RemoveAttribute("ownedby");
            fromEntity.WatchedAttributes.MarkPathDirty("ownedby");
        }
    }
}
