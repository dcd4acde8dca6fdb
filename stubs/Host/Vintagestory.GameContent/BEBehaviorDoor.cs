// Stand-in for the host game's API.
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace Vintagestory.GameContent
{
    /// <summary>A placed door's state: its turn about Y, kept with the block entity.</summary>
    public class BEBehaviorDoor : BlockEntityBehavior
    {
        public float RotateYRad;

        public BEBehaviorDoor(BlockEntity blockentity) : base(blockentity) { }

        /// <summary>The player's yaw snapped to a quarter turn, in [-π, π).</summary>
        public static float getRotateYRad(IPlayer byPlayer, BlockSelection blockSel)
        {
            float a = (float)Math.Round(GameMath.Mod(byPlayer.Entity.Pos.Yaw, GameMath.TWOPI) / GameMath.PIHALF) * GameMath.PIHALF;
            return a >= GameMath.PI - 0.001f ? a - GameMath.TWOPI : a;
        }

        /// <summary>Works out the turned boxes (the stand-in keeps none) and syncs the door on first setup.</summary>
        protected void SetupRotationsAndColSelBoxes(bool initalSetup)
        {
            if (initalSetup) Blockentity.MarkDirty(true);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessForResolve) => RotateYRad = tree.GetFloat("rotateYRad", RotateYRad);

        public override void ToTreeAttributes(ITreeAttribute tree) => tree.SetFloat("rotateYRad", RotateYRad);
    }
}
