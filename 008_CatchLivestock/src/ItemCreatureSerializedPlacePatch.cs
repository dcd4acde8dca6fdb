/*
 * Harmony prefixes on OnHeldInteractStart of ItemCreature and ItemCreatureInventory send both to
 * one handler. When a block is targeted with a stack holding "animalSerialized", the game's own
 * placing is skipped. On the server, the entity is rebuilt from the stored bytes, its saved stats
 * are merged back, and it is spawned beside the targeted face. The stack is then used up unless
 * the player is in creative mode. A prefix returning true lets the original method run, which
 * happens for every stack without that attribute.
 */
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace CatchLivestock
{
    [HarmonyPatch]
    internal static class ItemCreatureSerializedPlacePatch
    {
        private const string AttrAnimalSerialized = "animalSerialized";
        private const string AttrClassname = "classname";
        private const string AttrCreatureCode = "creaturecode";
        private const string AttrTotalDaysCaught = "totalDaysCaught";
        private const string AttrStatsSerialized = "statsSerialized";

        [HarmonyPatch(typeof(ItemCreature), nameof(ItemCreature.OnHeldInteractStart))]
        [HarmonyPrefix]
        private static bool ItemCreature_OnHeldInteractStart_Prefix(
            ItemCreature __instance,
            ItemSlot slot,
            EntityAgent byEntity,
            BlockSelection? blockSel,
            EntitySelection? entitySel,
            bool firstEvent,
            ref EnumHandHandling handHandling)
        {
            return HandleSerializedCreaturePlace(slot, byEntity, blockSel, ref handHandling);
        }

        [HarmonyPatch(typeof(ItemCreatureInventory), nameof(ItemCreatureInventory.OnHeldInteractStart))]
        [HarmonyPrefix]
        private static bool ItemCreatureInventory_OnHeldInteractStart_Prefix(
            ItemCreatureInventory __instance,
            ItemSlot slot,
            EntityAgent byEntity,
            BlockSelection? blockSel,
            EntitySelection? entitySel,
            bool firstEvent,
            ref EnumHandHandling handHandling)
        {
            return HandleSerializedCreaturePlace(slot, byEntity, blockSel, ref handHandling);
        }

        private static bool HandleSerializedCreaturePlace(
            ItemSlot slot,
            EntityAgent byEntity,
            BlockSelection? blockSel,
            ref EnumHandHandling handHandling)
        {
            // Without a targeted block, and for non-player holders below, the original method
            // handles the interaction.
            if (blockSel == null) return true;

            ItemStack? stack = slot?.Itemstack;
            if (stack == null) return true;

            var attrs = stack.Attributes;
            if (attrs == null) return true;
            if (!attrs.HasAttribute(AttrAnimalSerialized)) return true;

            if (byEntity is not EntityPlayer player) return true;

            var world = byEntity.World;
            var worldplayer = world.PlayerByUid(player.PlayerUID);

            // In a claimed area the player cannot build in, the interaction is swallowed and
            // nothing is released.
            if (world.Claims != null && !world.Claims.TryAccess(worldplayer, blockSel.Position, EnumBlockAccessFlags.BuildOrBreak))
            {
                handHandling = EnumHandHandling.PreventDefaultAction;
                return false;
            }

            // The client only suppresses the original method. All spawning happens on the server.
            if (world.Side == EnumAppSide.Client)
            {
                handHandling = EnumHandHandling.PreventDefaultAction;
                return false;
            }

            // On failure the player gets a "nospace" error and keeps the stack.
            bool spawned = TrySpawnFromSerialized(stack, byEntity, blockSel);
            if (!spawned)
            {
                var sapi = byEntity.Api as ICoreServerAPI;
                var serverPlayer = player.Player as IServerPlayer;
                sapi?.SendIngameError(serverPlayer, "nospace", Lang.Get("Not enough space to release animal here"));
                handHandling = EnumHandHandling.PreventDefaultAction;
                return false;
            }

            // A missing world player counts as non-creative, so the stack is consumed.
            bool creative = worldplayer != null && worldplayer.WorldData.CurrentGameMode == EnumGameMode.Creative;
            if (!creative)
            {
                slot!.TakeOut(1);
                slot.MarkDirty();
            }

            handHandling = EnumHandHandling.PreventDefaultAction;
            return false;
        }

        private static bool TrySpawnFromSerialized(ItemStack stack, EntityAgent byEntity, BlockSelection blockSel)
        {
            var world = byEntity.World;

            byte[]? bytes = stack.Attributes.GetBytes(AttrAnimalSerialized);
            if (bytes == null || bytes.Length == 0) return false;

            string? classname = stack.Attributes.GetString(AttrClassname);
            string? creaturecode = stack.Attributes.GetString(AttrCreatureCode);
            if (string.IsNullOrEmpty(classname) || string.IsNullOrEmpty(creaturecode)) return false;

            // This cast holds because clients returned earlier. The remap table translates entity
            // codes saved under an older code.
            var remapper = ((IServerWorldAccessor)world);
            if (remapper.RemappedEntities.TryGetValue(creaturecode, out var rcode))
            {
                creaturecode = rcode;
            }

            // Matches the stored code against each entity type's short code, for example a plain
            // code without the default domain.
            EntityProperties? type = world.EntityTypes.FirstOrDefault(t => t.Code.ToShortString() == creaturecode);
            if (type == null) return false;

            Entity? entity = world.Api.ClassRegistry.CreateEntity(classname);
            if (entity == null) return false;

            using (var ms = new MemoryStream(bytes))
            {
                var reader = new BinaryReader(ms);
                // Restores the saved entity state from the stored bytes, applying the same remap
                // table.
                entity.FromBytes(reader, false, remapper.RemappedEntities);
            }

            // Stats are optional. Each category tree is merged into an existing tree of the same
            // key, or cloned in if absent, and non-tree entries are skipped. Any failure here is
            // ignored, so the animal is still released without restored stats.
            byte[]? statsBytes = stack.Attributes.GetBytes(AttrStatsSerialized);
            if (statsBytes != null && statsBytes.Length > 0)
            {
                try
                {
                    TreeAttribute statsTree = new TreeAttribute();
                    using (var ms = new MemoryStream(statsBytes))
                    using (var reader = new BinaryReader(ms))
                    {
                        statsTree.FromBytes(reader);
                    }

                    var current = entity.WatchedAttributes["stats"] as ITreeAttribute;
                    if (current != null)
                    {
                        foreach (var kv in statsTree)
                        {
                            if (kv.Value is not ITreeAttribute incomingTree) continue;
                            if (current.TryGetAttribute(kv.Key, out IAttribute attr) && attr is ITreeAttribute existingTree)
                            {
                                existingTree.MergeTree(incomingTree);
                            }
                            else
                            {
                                current[kv.Key] = incomingTree.Clone();
                            }
                        }
                    }
                    else
                    {
                        entity.WatchedAttributes["stats"] = statsTree;
                    }

                    // Rebuilds the live stat values from the merged "stats" tree and marks it
                    // dirty so the change is sent to clients.
                    entity.Stats.FromTreeAttributes(entity.WatchedAttributes);
                    entity.WatchedAttributes.MarkPathDirty("stats");
                }
                catch
                {
                }
            }

            // Copies taken before spawning are merged back into the spawned entity afterwards, so
            // the restored values are reapplied over whatever spawning sets.
            ITreeAttribute watched = entity.WatchedAttributes.Clone();
            ITreeAttribute attrs = entity.Attributes.Clone();

            Vec3d pos = blockSel.FullPosition;
            // The spawn box, grown by 0.1 on every side except downward, is tested at the exact
            // hit point. Any overlap with blocks fails the release.
            Cuboidf collisionBox = type.SpawnCollisionBox.OmniNotDownGrowBy(0.1f);
            if (world.CollisionTester.IsColliding(world.BlockAccessor, collisionBox, pos, false))
            {
                return false;
            }

            // Unless the selection is already offset, the face normal moves the spot into the
            // neighbouring block. X and Z are centred and Y sits on the block's floor. For
            // example, the top face of block (10,64,20) gives (10.5, 65, 20.5).
            entity.ServerPos.X = blockSel.Position.X + (blockSel.DidOffset ? 0 : blockSel.Face.Normali.X) + 0.5f;
            entity.ServerPos.Y = blockSel.Position.Y + (blockSel.DidOffset ? 0 : blockSel.Face.Normali.Y);
            entity.ServerPos.Z = blockSel.Position.Z + (blockSel.DidOffset ? 0 : blockSel.Face.Normali.Z) + 0.5f;

            // Random facing between 0 and 2π.
            entity.ServerPos.Yaw = (float)world.Rand.NextDouble() * 2f * MathF.PI;
            entity.ServerPos.Dimension = blockSel.Position.dimension;
            entity.Pos.SetFrom(entity.ServerPos);
            // Sets the fall reference to the spawn point.
            entity.PositionBeforeFalling.Set(entity.ServerPos.X, entity.ServerPos.Y, entity.ServerPos.Z);

            world.SpawnEntity(entity);

            entity.WatchedAttributes.MergeTree(watched);
            entity.Attributes.MergeTree(attrs);
            entity.Stats.FromTreeAttributes(entity.WatchedAttributes);

            try
            {
                var behaviors = entity.Properties?.Server?.Behaviors;
                if (behaviors != null)
                {
                    // Each server behavior is told to reload its state. Exceptions are ignored so
                    // one failing behavior does not undo the release.
                    foreach (EntityBehavior behavior in entity.Properties!.Server.Behaviors)
                    {
                        behavior.FromBytes(false);
                    }
                }
            }
            catch
            {
            }

            // Tags the animal as player placed, carries over the day it was caught (0 if never
            // stored), and records the current day as its release day.
            entity.Attributes.SetString("origin", "playerplaced");
            entity.Attributes.SetDouble(AttrTotalDaysCaught, stack.Attributes.GetDouble(AttrTotalDaysCaught, 0));
            entity.Attributes.SetDouble("totalDaysReleased", world.Calendar.TotalDays);

            return true;
        }
    }
}
