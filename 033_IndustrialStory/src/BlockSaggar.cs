/*
 * Makes a portable pottery container block. Right-click interaction does one of three things: an
 * empty hand while sneaking picks the block up, an empty hand alone takes contents out, and a held
 * item is loaded in. The item form shows its contents in the tooltip and draws them in the GUI.
 * Those GUI meshes are built from the stack's contents array and cached per content composition in
 * the client object cache until the block unloads. Breaking the block runs its behaviours by hand,
 * drops a new stack of this block, and then passes the break to the block entity.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace IndustrialStory
{
    public class BlockSaggar : BlockContainer
    {
        // Object cache key for GUI-render baked meshes. One cached mesh per
        // (block, contents-composition) pair.
        private const string GuiMeshCacheKey = "industrialstory:saggarGuiMeshRefs";

        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            // Without a saggar block entity, the click falls through to the default container
            // handling. Every branch below relies on `be` being present.
            if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is not BlockEntitySaggar be) return base.OnBlockInteractStart(world, byPlayer, blockSel);
            if (byPlayer.InventoryManager.ActiveHotbarSlot.Empty)
            {
                if (byPlayer.Entity.Controls.ShiftKey)
                {
                    // The stack is given to the player before the block is cleared. The block is
                    // removed only if the inventory accepted it. When the inventory is full,
                    // nothing changes and the interaction reports false.
                    var stack = OnPickBlock(world, blockSel.Position);
                    if (stack != null && byPlayer.InventoryManager.TryGiveItemstack(stack))
                    {
                        world.BlockAccessor.SetBlock(0, blockSel.Position);
                        world.PlaySoundAt(Sounds.Place, blockSel.Position, 0.0, byPlayer);
                        return true;
                    }
                    return false;
                }
                else
                {
                    // Extract contents
                    return be.TryTakeItem(byPlayer);
                }
            }
            else
            {
                // Load contents
                return be.OnInteract(byPlayer, blockSel);
            }
        }

        public override string GetPlacedBlockInfo(IWorldAccessor world, BlockPos pos, IPlayer forPlayer)
        {
            // The block entity's content lines come first and the base block info is appended
            // after them. A position without a saggar entity yields only the base text.
            var sb = new StringBuilder();
            if (world.BlockAccessor.GetBlockEntity(pos) is BlockEntitySaggar be)
                be.GetContentInfo(sb);
            string baseInfo = base.GetPlacedBlockInfo(world, pos, forPlayer);
            if (!string.IsNullOrEmpty(baseInfo))
                sb.Append(baseInfo);
            return sb.ToString();
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
            // `GetContents` reads the contents array from the stack. Null means nothing is stored,
            // and then only the base tooltip is shown.
            var contents = GetContents(world, inSlot.Itemstack);
            if (contents == null) return;
            bool hit = false;
            for (int i = 0; i < contents.Length; i++)
            {
                if (contents[i] == null) continue;
                // The "Contents:" header is written lazily, only once the first non-null slot is
                // found. An array of only empty slots therefore adds nothing.
                if (!hit)
                {
                    dsc.AppendLine(Lang.Get("Contents:"));
                    hit = true;
                }
                dsc.AppendLine("  " + contents[i].StackSize + "x " + contents[i].GetName());
            }
        }

        public override ItemStack OnPickBlock(IWorldAccessor world, BlockPos pos)
        {
            {
                return base.OnPickBlock(world, pos);
            }
        }

        public override EnumItemStorageFlags GetStorageFlags(ItemStack itemstack)
        {
            // A non-empty saggar reports only the Backpack flag instead of the base flags. This
            // limits which slots accept it while it holds contents.
            if (!IsEmpty(itemstack)) return EnumItemStorageFlags.Backpack;
            return base.GetStorageFlags(itemstack);
        }

        /// <summary>
        /// Renders the Saggar in inventory/hotbar with its full pottery contents
        /// (base + shelf + items, or the bulk fill), uploaded as an item mesh.
        /// </summary>
        public override void OnBeforeRender(ICoreClientAPI capi, ItemStack itemstack, EnumItemRenderTarget target, ref ItemRenderInfo renderinfo)
        {
            if (IsEmpty(itemstack)) return;
            var contents = GetContents(capi.World, itemstack);
            if (contents == null) return;

            // One dictionary per client is shared by every saggar variant. Keys include the block
            // code, so variants do not collide.
            Dictionary<string, MultiTextureMeshRef> meshRefs = ObjectCacheUtil.GetOrCreate(capi, GuiMeshCacheKey,
                () => new Dictionary<string, MultiTextureMeshRef>());

            string cacheKey = MeshCacheKey(contents);
            if (!meshRefs.TryGetValue(cacheKey, out MultiTextureMeshRef meshref))
            {
                // The default block mesh is cloned because the contents are added into it. Adding
                // them to the tesselator's shared mesh would alter the base model everywhere.
                MeshData mesh = capi.TesselatorManager.GetDefaultBlockMesh(this).Clone();

                // Bulk contents are drawn as a single fill mesh taken from slot 0. Otherwise the
                // shelf is added only when the upper slots are occupied, and each item is placed
                // by its slot index.
                if (BlockEntitySaggar.IsBulk(contents))
                {
                    var fill = BlockEntitySaggar.GenFillMesh(capi, contents[0]);
                    if (fill != null) mesh.AddMeshData(fill);
                }
                else
                {
                    if (BlockEntitySaggar.UpperOccupied(contents))
                    {
                        var shelf = BlockEntitySaggar.GenShelfMesh(capi, this);
                        if (shelf != null) mesh.AddMeshData(shelf);
                    }
                    for (int i = 0; i < contents.Length; i++)
                    {
                        if (contents[i] == null) continue;
                        var m = BlockEntitySaggar.GenPotteryItemMesh(capi, contents[i], i);
                        if (m != null) mesh.AddMeshData(m);
                    }
                }

                // The uploaded mesh stays in the cache and is reused for every later frame with
                // the same key. Its GPU memory is released only in `OnUnloaded`.
                meshRefs[cacheKey] = meshref = capi.Render.UploadMultiTextureMesh(mesh);
            }

            renderinfo.ModelRef = meshref;
        }

        private string MeshCacheKey(ItemStack[] contents)
        {
            // The key is built from one '|'-separated field per slot, so slot positions matter.
            // For example, two slots holding 3 of item A and nothing give "<block code>|<A
            // code>x3|". Swapping the slots gives "<block code>||<A code>x3", which is a different
            // key and therefore a different mesh.
            var sb = new StringBuilder(Code.ToShortString());
            for (int i = 0; i < contents.Length; i++)
            {
                sb.Append('|');
                if (contents[i] != null)
                    sb.Append(contents[i].Collectible.Code.ToShortString()).Append('x').Append(contents[i].StackSize);
            }
            return sb.ToString();
        }

        public override void OnUnloaded(ICoreAPI api)
        {
            base.OnUnloaded(api);
            if (api is not ICoreClientAPI capi) return;

            // Every cached mesh is disposed before the cache entry is removed. This frees the GPU
            // buffers created by `UploadMultiTextureMesh`.
            if (capi.ObjectCache.TryGetValue(GuiMeshCacheKey, out object dictObj)
                && dictObj is Dictionary<string, MultiTextureMeshRef> meshRefs)
            {
                foreach (var val in meshRefs.Values) val.Dispose();
                capi.ObjectCache.Remove(GuiMeshCacheKey);
            }
        }

        public override void OnBlockBroken(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            bool preventDefault = false;
            // Behaviours are run manually because `base.OnBlockBroken` is never called.
            // PreventSubsequent aborts the whole break, including removing the block.
            // PreventDefault lets the loop finish but skips the drop and removal below.
            foreach (BlockBehavior behavior in BlockBehaviors)
            {
                EnumHandling handled = EnumHandling.PassThrough;
                behavior.OnBlockBroken(world, pos, byPlayer, dropQuantityMultiplier, ref handled);
                if (handled == EnumHandling.PreventDefault) preventDefault = true;
                if (handled == EnumHandling.PreventSubsequent) return;
            }
            if (preventDefault) return;

            // Drops are spawned only on the server, and for a null player or any non-creative
            // player. The drop is a fresh stack of this block at the block centre.
            if (world.Side == EnumAppSide.Server &&
                (byPlayer == null || byPlayer.WorldData.CurrentGameMode != EnumGameMode.Creative))
            {
                world.SpawnItemEntity(new ItemStack(this), pos.ToVec3d().Add(0.5, 0.5, 0.5));
                world.PlaySoundAt(Sounds.GetBreakSound(byPlayer), pos, -0.5, byPlayer);
            }

            // Delegate to the BlockEntity
            var be = world.BlockAccessor.GetBlockEntity(pos);
            be?.OnBlockBroken(byPlayer);

            // The block is cleared only after the block entity has handled the break.
            world.BlockAccessor.SetBlock(0, pos);
        }

        public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
        {
            return
            [
                new WorldInteraction
                {
                    // These three hints match the three branches of `OnBlockInteractStart`: load
                    // with a held item, take out with an empty hand, and pick up with an empty
                    // hand while sneaking.
                    ActionLangCode = "industrialstory:blockhelp-saggar-load",
                    MouseButton = EnumMouseButton.Right
                },
                new WorldInteraction
                {
                    ActionLangCode = "industrialstory:blockhelp-saggar-takeout",
                    MouseButton = EnumMouseButton.Right
                },
                new WorldInteraction
                {
                    ActionLangCode = "industrialstory:blockhelp-saggar-pickup",
                    MouseButton = EnumMouseButton.Right,
                    HotKeyCode = "shift"
                }
            ];
        }
    }
}
