using dravolor.src.common.blockentity.station;
using dravolor.src.system;
using dravolor.src.system.enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.block.station
{
    /// <summary>
    /// BlockStationGatewayPedestalRM
    /// </summary>
    public class BlockStationGatewayPedestalRM : BlockStationGenericRM
    {
        //=========================================================================
        //fields
        public static string NAME { get; } = "BlockStationGatewayPedestalRM";

        //=========================================================================
        //constructor
        /// <summary>
        /// constructor
        /// </summary>
        public BlockStationGatewayPedestalRM() : base()
        {

        }

        //=========================================================================
        //event handlers
        /// <summary>
        /// event called when block is loaded
        /// </summary>
        /// <param name="api"></param>
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
        }

        /// <summary>
        /// event called when the players mouse hovers over the block
        /// </summary>
        /// <param name="inSlot"></param>
        /// <param name="dsc"></param>
        /// <param name="world"></param>
        /// <param name="withDebugInfo"></param>
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            // The code parts come from the held stack's code split on dashes, so part 0 is the
            // class and part 2 the subtype; a code with fewer parts gives no subtype and the core
            // and pedestal lines below are both skipped.
            string blockClass = inSlot.Itemstack.Collectible.FirstCodePart(0);
            string blockType = inSlot.Itemstack.Collectible.FirstCodePart(1);
            string blockSubType = inSlot.Itemstack.Collectible.FirstCodePart(2);

            //show tooltip text unless the player has already achieved to unlock magic
            if (capi.World.Player.Entity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && capi.World.Player.Entity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly))
            {
                //general
                if (blockSubType.Equals("core")) { dsc.AppendLine(Lang.Get($"dravolor:tooltip-block-{blockClass}-{blockSubType}-1")); };
                // Only the core and pedestal subtypes get a specific tooltip; any other subtype
                // shows just the shared lines that follow.
                if (blockSubType.Equals("pedestal")) { dsc.AppendLine(Lang.Get($"dravolor:tooltip-block-{blockClass}-{blockSubType}-1")); };
            }
            else
            {
                // Shown when the attribute is missing as well as when it is false, so a player
                // without the attribute still sees the locked text.
                dsc.AppendLine(Lang.Get($"dravolor:msg-world-thisisbeyondyourcomprehension"));
            }

            // The empty key appends a blank line that separates the description from the station
            // notice.
            dsc.AppendLine(Lang.Get(""));
            dsc.AppendLine(Lang.Get($"dravolor:tooltip-block-ismagicstation"));
            // Base is called last so the burned note and the engine's own info come after this
            // block's text.
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        /// <summary>
        /// event called when the player right clicks on an item
        /// </summary>
        /// <param name="world"></param>
        /// <param name="byPlayer"></param>
        /// <param name="blockSel"></param>
        /// <returns></returns>
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }

        /// <summary>
        /// event triggered when the block is placed
        /// </summary>
        /// <param name="world"></param>
        /// <param name="byPlayer"></param>
        /// <param name="blockSel"></param>
        /// <param name="byItemStack"></param>
        /// <returns></returns>
        public override bool DoPlaceBlock(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ItemStack byItemStack)
        {
            // The block entity only exists after the base placement succeeds, so the rotation can
            // only be set once result is true.
            bool result = base.DoPlaceBlock(world, byPlayer, blockSel, byItemStack);
            if (result)
            {
                //get the blockentity
                BlockEntityStationGatewayPedestalRM block = world.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityStationGatewayPedestalRM;
                if (block != null)
                {
                    //get the blocks rotation
                    BlockPos pos = blockSel.DidOffset ? blockSel.Position.AddCopy(blockSel.Face.Opposite) : blockSel.Position;
                    // The player's offset from the clicked point gives the direction the pedestal
                    // turns to face.
                    double deltaX = byPlayer.Entity.Pos.X - (pos.X + blockSel.HitPosition.X);
                    double deltaZ = (float)byPlayer.Entity.Pos.Z - (pos.Z + blockSel.HitPosition.Z);
                    // Atan2 of (x, z) measures the angle from the +Z axis, which matches the
                    // engine's Y rotation.
                    double angleHor = (float)Math.Atan2(deltaX, deltaZ);
                    float rotateYRag = GameMath.PIHALF;
                    // Snaps to the nearest quarter turn, for example an angle of 2.0 rad divided
                    // by PI/2 is about 1.27, rounds to 1, and becomes PI/2.
                    float roundRad = ((int)Math.Round(angleHor / rotateYRag)) * rotateYRag;
                    // The angle is set before OnBlockPlaced so the entity starts from the snapped
                    // facing.
                    block.MeshAngleRad = roundRad;

                    //finalize
                    block.OnBlockPlaced(byItemStack);
                }
            }
            return result;
        }

        /// <summary>
        /// get's the drops generated by the block
        /// </summary>
        /// <param name="world"></param>
        /// <param name="pos"></param>
        /// <param name="byPlayer"></param>
        /// <param name="dropQuantityMultiplier"></param>
        /// <returns></returns>
        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            return base.GetDrops(world, pos, byPlayer, dropQuantityMultiplier);
        }

        /// <summary>
        /// get's the color for the selection box
        /// </summary>
        /// <param name="capi"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        public override Vec4f GetSelectionColor(ICoreClientAPI capi, BlockPos pos)
        {
            // Only pedestal variants can show the linked color; the core always gets the default.
            if (this.Code.Path.Contains("-pedestal"))
            {
                BlockEntityStationGatewayPedestalRM block = capi.World.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationGatewayPedestalRM;
                if (block != null)
                {
                    // A set core position means the pedestal is linked, which the cyan box
                    // signals.
                    if (block.ConnectedGatewayCorePos != null)
                    {
                        return new Vec4f(0,255,255,1);
                    }
                }
            }
            // Alpha 1 with black is the default used when unlinked or when no entity is found.
            return new Vec4f(0, 0, 0, 1);
        }

        /// <summary>
        /// get's the selection boxes for the block
        /// </summary>
        /// <param name="blockAccessor"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
        {
            BlockEntityStationGatewayPedestalRM block = blockAccessor.GetBlockEntity(pos) as BlockEntityStationGatewayPedestalRM;

            // The detailed shape is used only once the entity exists with its slots; otherwise a
            // single half block box is used.
            if (block?.UsableSlots != null)
            {
                List<Cuboidf> boxes = new List<Cuboidf>();

                //add new pieces
                boxes.Add(new Cuboidf(0.2f, 0.835f, 0.0f, 0.8f, 1f, 0.5f));//outer
                boxes.Add(new Cuboidf(0.2f, 0.35f, 0.5f, 0.8f, 0.835f, 1f));//outer
                boxes.Add(new Cuboidf(0.061f, 0.1f, 0.0f, 0.94f, 0.835f, 0.5f));//inner
                boxes.Add(new Cuboidf(0, 0, 0, 1, 0.1f, 1));//bottom


                //rotate using the angle
                for (int i=0; i < boxes.Count; i++)
                {
                    // Each box turns by the stored facing around the block centre so the hit area
                    // follows the placed mesh.
                    boxes[i] = boxes[i].RotatedCopy(0, (block?.MeshAngleRad ?? 0) * GameMath.RAD2DEG, 0, new Vec3d(0.5, 0.5, 0.5));
                }

                return boxes.ToArray();
            }
            else
            {
                // The fallback box is turned the same way, with zero degrees when there is no
                // entity.
                return new Cuboidf[] { new Cuboidf(0f, 0f, 0f, 1, 1, 0.5f).RotatedCopy(0, (block?.MeshAngleRad ?? 0) * GameMath.RAD2DEG, 0, new Vec3d(0.5, 0.5, 0.5)) };
            }
        }

        /// <summary>
        /// consumes 1 ingredient for crafting the block
        /// </summary>
        /// <param name="slots"></param>
        /// <param name="outputSlot"></param>
        /// <param name="matchingRecipe"></param>
        /// <returns></returns>
        public override bool ConsumeCraftingIngredients(ItemSlot[] slots, ItemSlot outputSlot, IRecipeBase matchingRecipe)
        {
            // Crafting is turned into an achievement trigger; returning false marks the
            // ingredients as not consumed.
            RMHelpers.SendPacketPlayerMagicalAchievementUnlock(api.World, EAchievementTriggers.achievementcraftgatewaycore.ToString(), true); //achievement
            //signal that the crafting was not successful
            return false;
        }

        /// <summary>
        /// event to determine if particles should be emitted
        /// </summary>
        /// <param name="world"></param>
        /// <param name="player"></param>
        /// <param name="pos"></param>
        /// <param name="isWindAffected"></param>
        /// <returns></returns>
        public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
        {
            isWindAffected = false;
            // Always true so the client keeps calling the particle tick for this block.
            return true;
        }

        /// <summary>
        /// event to emitk the particles
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="pos"></param>
        /// <param name="windAffectednessAtPos"></param>
        /// <param name="secondsTicking"></param>
        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
        }
    }
}
