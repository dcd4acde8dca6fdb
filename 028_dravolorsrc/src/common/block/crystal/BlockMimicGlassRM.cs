/*
 * Makes a glass block that copies the look and name of a block its owner picks, and that can be
 * phased open. Right-clicking with a block in hand stores that block and the player's UID in the
 * block entity. Sneak-clicking lets the owner clear it, and only the server writes this state. The
 * block entity's IsPhased flag and PhaseEndTime control three things: the collision boxes, the
 * glowing particles on every face and a countdown in the block info. The hover name shows the
 * copied block, and adds the real name for its sneaking owner.
 */
using dravolor.src.common.blockentity;
using dravolor.src.common.particle;

using System;
using System.Collections.Generic;
using System.Text;

using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.block.crystal;

public class BlockMimicGlassRM : Block
{
    #region Variables

    public static string NAME { get; } = "BlockMimicGlassRM";

    private readonly ParticleSystemRM ParticleSystem = new ParticleSystemRM();

    // Client References
    private ICoreClientAPI capi;
    #endregion Variables

    #region Load

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);

        ParticleSystem.InitEntityParticles();

        // capi is set only on the client; on the server it stays null.
        if (api is ICoreClientAPI) {
            capi = api as ICoreClientAPI;
        }
    }
    #endregion Load

    #region Interaction

    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        // FirstCodePart(0) is the first dash-separated segment of the code path, and it picks the
        // per-element tooltip key below.
        string Element = inSlot.Itemstack.Collectible.FirstCodePart(0);
        string Type = inSlot.Itemstack.Collectible.FirstCodePart(1);

        if (world.Side.IsClient()) {
            ICoreClientAPI capi = api as ICoreClientAPI;

            // A player without the magic-unlocked attribute gets only the cryptic line and the
            // base info, and the method returns before the element tooltip. The server skips this
            // check and adds only the blank line and the base info.
            bool IsMagicAttuned = capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false);
            if (!IsMagicAttuned) {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                dsc.AppendLine(Lang.Get(" "));

                base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
                return;
            }

            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-" + Element + "-1"));
        }

        dsc.AppendLine(Lang.Get(" "));

        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }

    #endregion Interaction

    #region BlockEntity

    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
    {
        if (blockSel == null || byPlayer == null) return false;

        BlockEntityMimicGlassRM be = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityMimicGlassRM;
        if (be == null) return false;

        // Sneak-click: clear
        if (byPlayer.Entity.Controls.Sneak) {
            // Only the server clears the glass, and only for its owner. Both sides still return
            // true, so a sneak-click is used up even when nothing changes, and a held block is
            // never applied.
            if (world.Side == EnumAppSide.Server) {
                if (be.MimicOwnerUID == byPlayer.PlayerUID)
                    be.ClearMimicBlock();
            }
            return true;
        }

        // Get active hotbar item
        ItemSlot slot = byPlayer.InventoryManager.ActiveHotbarSlot;
        // An empty hand or a non-block item falls through to the default interaction.
        if (slot == null || slot.Empty || slot.Itemstack?.Block == null) {
            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }

        Block heldBlock = slot.Itemstack.Block;

        // Do not allow placing this block inside itself
        if (heldBlock is BlockMimicGlassRM)
            return false;

        // Server-side logic is authoritative
        if (world.Side == EnumAppSide.Server) {
            // If already used by another player, reject
            if (!string.IsNullOrEmpty(be.MimicOwnerUID) && be.MimicOwnerUID != byPlayer.PlayerUID)
                return false;

            // Glass with an empty owner UID is claimed by whoever sets it first, and the owner can
            // later replace its own choice with another block.
            be.SetMimicBlock(heldBlock, byPlayer.PlayerUID);
        }

        // The client returns true without changing anything; the stored state comes from the
        // server.
        return true;
    }
    public override void OnCollected(ItemStack stack, Entity entity)
    {
    }
    /// <summary>
    /// Returns null on the server. On the client, the name depends on the block entity's stored
    /// code and on who is looking.
    /// </summary>
    public override string GetPlacedBlockName(IWorldAccessor world, BlockPos pos)
    {
        if (world.Side.IsServer()) return null;

        ICoreClientAPI capi = api as ICoreClientAPI;

        // Grab block entity
        BlockEntityMimicGlassRM be =
        world.BlockAccessor.GetBlockEntity(pos) as BlockEntityMimicGlassRM;
        if (be != null) {
            if (!string.IsNullOrWhiteSpace(be.MimicBlockCode)) {
                Block storedBlock = world.GetBlock(new AssetLocation(be.MimicBlockCode));
                // A code that resolves to no block, or to id 0, falls through to the plain glass
                // name.
                if (storedBlock != null && storedBlock.Id != 0) {
                    // For example, an owner sneaking over glass that copies granite sees the glass
                    // name with "(granite name)" after it, while every other player sees only the
                    // granite name.
                    string name = new ItemStack(storedBlock, 1).GetName();

                    // Mimic owner & sneaking
                    if (capi.World.Player.PlayerUID == be.MimicOwnerUID && capi.World.Player.Entity.Controls.Sneak) return base.GetPlacedBlockName(world, pos) + " (" + name + ")";

                    // Mimic NOT owner
                    return name + "";
                }
            }
        }

        // Fallback: use base block name
        StringBuilder nameBuilder = new StringBuilder();
        nameBuilder.Append(OnPickBlock(world, pos)?.GetName());
        foreach (BlockBehavior behavior in BlockBehaviors) behavior.GetPlacedBlockName(nameBuilder, world, pos);
        return base.GetPlacedBlockName(world, pos);
    }
    #endregion BlockEntity

    #region Particle System

    public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
    {
        // Always tick client particles for this block (pos is the block position)
        bool shouldTick = base.ShouldReceiveClientParticleTicks(world, player, pos, out bool baseWind);

        // We don't want the block affected by wind for our purposes
        isWindAffected = false;

        // Always return true so the engine treats this block as having a client particle tick.
        // You can still control conditions (nearby player, phased state, etc.) inside OnAsyncClientParticleTick.
        return true;
    }

    public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
    {
        // Do work in here - lightweight, no API calls.
        BlockEntityMimicGlassRM be = manager.BlockAccess.GetBlockEntity(pos) as BlockEntityMimicGlassRM;
        if (be != null) {
            if (be.IsPhased) {
                // The particles run only while the glass is phased, and 40 are queued on each
                // particle tick.
                for (int i = 0; i < 40; i++) {
                    // random spawn offsets (client-side RNG)
                    double px = pos.X;
                    double py = pos.Y;
                    double pz = pos.Z;

                    double b = System.Random.Shared.NextDouble();
                    double c = System.Random.Shared.NextDouble();
                    int side = System.Random.Shared.Next(6);
                    // Each particle picks one of six faces and lands on a plane 0.05 outside it,
                    // while b and c spread it across that face. For side 1 on a block at X=10, px
                    // becomes 11.05 and py and pz vary over the face.
                    switch (side) {
                        case 0:
                            px -= 0.05;
                            py += b;
                            pz += c;
                            break;   // west
                        case 1:
                            px += 1.05;
                            py += b;
                            pz += c;
                            break;   // east
                        case 2:
                            py -= 0.05;
                            px += b;
                            pz += c;
                            break;   // bottom
                        case 3:
                            py += 1.05;
                            px += b;
                            pz += c;
                            break;   // top
                        case 4:
                            pz -= 0.05;
                            px += b;
                            py += c;
                            break;   // north
                        case 5:
                            pz += 1.05;
                            px += b;
                            py += c;
                            break;   // south
                    }

                    // random color values
                    int r = System.Random.Shared.Next(106); // 0..105
                    // Adding 150 and 250 below keeps these channels at 150..255 and 250..255, so
                    // they never pass the 255 byte limit.
                    int g = System.Random.Shared.Next(6);   // 0..5

                    // random life length
                    float vx = 0.05f + (float)System.Random.Shared.NextDouble() * 0.05f;

                    // Create particle properties - do not call world.Api from here
                    SimpleParticleProperties particle = new SimpleParticleProperties(
                        1, // MinQuantity
                        1, // MaxQuantity
                        ColorUtil.ToRgba(180, 0, r + 150, g + 250), // Color ToRgba is static and thread-safe.
                        new Vec3d(px, py, pz),      // MinPos (spawn near the block)
                        new Vec3d(px, py, pz),      // MaxPos
                        new Vec3f(-0.01f, -0.01f, -0.01f), // MinVelocity
                        new Vec3f(0.01f, 0.01f, 0.01f),   // MaxVelocity
                        vx, // LifeLength
                        0f, // GravityEffect
                        0.1f, // MinSize
                        0.2f,  // MaxSize
                        EnumParticleModel.Quad // Model
                    );

                    // Glow level
                    particle.VertexFlags = 250;

                    // Queue particle
                    manager.Spawn(particle);
                }
            }
        }

        base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
    }
    #endregion Particle System

    #region Collisions

    public override Cuboidf[] GetCollisionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
    {
        BlockEntityMimicGlassRM be = blockAccessor.GetBlockEntity(pos) as BlockEntityMimicGlassRM;
        // While phased the glass returns no boxes, so entities pass through. A missing block
        // entity, or glass that isn't phased, keeps the normal boxes.
        if (be?.IsPhased == true) return null;

        return base.GetCollisionBoxes(blockAccessor, pos);
    }
    #endregion Collisions

    #region Misc

    public override string GetPlacedBlockInfo(IWorldAccessor world, BlockPos pos, IPlayer forPlayer)
    {
        // Check if this block is a phased mimic glass (save/load or live)
        BlockEntityMimicGlassRM be = world.BlockAccessor.GetBlockEntity(pos) as BlockEntityMimicGlassRM;
        if (be?.IsPhased == true) {
            // The time left is PhaseEndTime minus world.ElapsedMilliseconds, clamped at zero and
            // then rounded up. For example, 2300 ms left shows 3s, and an expired phase shows 0s.
            double secondsLeft = Math.Max(0, (be.PhaseEndTime - world.ElapsedMilliseconds) / 1000.0);
            int display = (int)Math.Ceiling(secondsLeft);

            string txt = base.GetPlacedBlockInfo(world, pos, forPlayer);
            return txt + "Reforming in: " + display + "s";
        }

        // Fallback to base behavior when not phased
        return base.GetPlacedBlockInfo(world, pos, forPlayer);
    }
    #endregion Misc
}
