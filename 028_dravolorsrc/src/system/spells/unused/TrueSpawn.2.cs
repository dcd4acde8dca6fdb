/*
 * Declares a spell with the id "truespawn" that turns its caster to face the world origin.
 * OnCastStart does nothing, OnCastStep returns false and OnCastCancel returns true. For a player
 * caster, OnCastStop computes the yaw from the player's block position toward (0,0,0). It sets the
 * client camera yaw and the entity's head and body yaw, plays the completion sound on the server
 * and sends an effect packet carrying the player's UID. Then, for every caster, it sends a second
 * effect packet with an empty UID; for a caster that is not a player, the server also plays the
 * sound.
 */
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.helpers;
using dravolor.src.system.interfaces;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;

namespace dravolor.src.system.spells.unused
{
    public class TrueSpawn : SpellBase
    {
        public TrueSpawn() : base("truespawn")
        {
            Tier = 2;
            School = ESpellSchool.none.ToString();
            ManaCost = 12;
            CastTime = 8f;
            Duration = 60f;
            // Here no hyphen is inserted, and School is "none", so the path becomes
            // "dravolor:sounds/effects/castcompletenone.ogg".
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        /// <summary>
        /// Atan2 takes the X and Z differences from minus to. From (10,y,0) to the origin this
        /// gives Atan2(10, 0) = π/2; Y is ignored.
        /// </summary>
        public float CalcYawRadians(BlockPos fromPos, BlockPos toPos)
        {
            return (float)Math.Atan2(fromPos.X - toPos.X, fromPos.Z - toPos.Z);
        }

        /// <summary>
        /// Sums the absolute X and Z differences and ignores Y. From (3,y,-4) to the origin the
        /// result is 3 + 4 = 7.
        /// </summary>
        public int XZManhattanDistance1(BlockPos fromPos, BlockPos toPos)
        {
            return Math.Abs(fromPos.X - toPos.X) + Math.Abs(fromPos.Z - toPos.Z);
        }

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer && byEntity is EntityPlayer player)
            {
                {
                    // Only the X and Z of the target matter for the yaw, so the origin's Y and the
                    // fourth constructor argument do not change the result.
                    float yaw = CalcYawRadians(player.Pos.AsBlockPos, new BlockPos(0, 0, 0, 0));//toPos is 0,0,0; center

                    // The camera yaw can only be set on the client; there the Api casts to
                    // ICoreClientAPI, and the null check covers the case where it does not.
                    if (byEntity.World.Side.IsClient())
                    {
                        ICoreClientAPI capi = player.Api as ICoreClientAPI;
                        if (capi != null)
                        {
                            capi.World.Player.CameraYaw = yaw;
                        }
                    }

                    // Head and body yaw are set on both sides, so the entity faces the origin on
                    // the server too.
                    player.Pos.HeadYaw = yaw;
                    player.BodyYaw = yaw;
                    if (player.World.Side == EnumAppSide.Server)
                    {
                        player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f, 1f);
                    }

                    // This packet carries the player's UID. Because the send after this block runs
                    // for every caster, a player caster causes two effect packets per cast.
                    RMHelpers.SendPacketSpellEffectEntityPos(player.World, player.Pos, player.EntityId, 6, School, player.PlayerUID);
                }
            }
            // This send is outside the player check, so it runs for any EntityAgent with an empty
            // UID string.
            RMHelpers.SendPacketSpellEffectEntityPos(byEntity.World, byEntity.Pos, byEntity.EntityId, 6, School, "");

            if (byEntity.World.Side == EnumAppSide.Server && !(byEntity is EntityPlayer))
            {
                // The sound plays only on the server, here for a caster that is not a player; a
                // player caster hears it once, from the block above.
                byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, byEntity.Pos.X, byEntity.Pos.Y, byEntity.Pos.Z, null, 1f, 16f, 1f);
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool inprismofemanationIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
