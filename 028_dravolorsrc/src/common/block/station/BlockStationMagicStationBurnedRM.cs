using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.traits;
using System;
using System.Linq;
using System.Text;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.common.block.station
{
    /// <summary>
    /// class that handles the transmutation station block logic (essencenexus)
    /// </summary>
    public class BlockStationMagicStationBurnedRM : Block
    {
        //=========================================================================
        //fields
        public static string NAME { get; } = "BlockStationMagicStationBurnedRM";

        /// <summary>
        /// the current client api instance
        /// </summary>
        public ICoreClientAPI capi;

        //=========================================================================
        //constructor
        /// <summary>
        /// constructor
        /// </summary>
        public BlockStationMagicStationBurnedRM()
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

            // Null on the server; RunWorldInteraction reads capi, so it relies on being called on
            // the client.
            this.capi = api as ICoreClientAPI;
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
            string blockClass = inSlot.Itemstack.Collectible.FirstCodePart(0);
            string blockType = inSlot.Itemstack.Collectible.FirstCodePart(1);

            // The code parts read above are not used, so this adds nothing beyond the base
            // tooltip.
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        /// <summary>
        /// event called when the player walks into the block (ex. when walking through fluids)
        /// </summary>
        /// <param name="world"></param>
        /// <param name="entity"></param>
        /// <param name="pos"></param>
        public override void OnEntityInside(IWorldAccessor world, Entity entity, BlockPos pos)
        {
        }

        /// <summary>
        /// player is looking at the block
        /// </summary>
        /// <param name="byPlayer"></param>
        /// <param name="blockSel"></param>
        /// <param name="firstTick"></param>
        public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
        {
        }

        /// <summary>
        /// get's the color of the selection box around the block
        /// </summary>
        /// <param name="capi"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        public override Vec4f GetSelectionColor(ICoreClientAPI capi, BlockPos pos)
        {
            return new Vec4f(0, 0, 0, 1);
        }

        /// <summary>
        /// this is always called when a block near it changes
        /// </summary>
        /// <param name="world"></param>
        /// <param name="pos"></param>
        /// <param name="neibpos"></param>
        public override void OnNeighbourBlockChange(IWorldAccessor world, BlockPos pos, BlockPos neibpos)
        {
            base.OnNeighbourBlockChange(world, pos, neibpos);
        }

        /// <summary>
        /// is called when an entitiy collides with the block - ex. walking across rocks or water collision
        /// </summary>
        /// <param name="world"></param>
        /// <param name="entity"></param>
        /// <param name="pos"></param>
        /// <param name="facing"></param>
        /// <param name="collideSpeed"></param>
        /// <param name="isImpact"></param>
        public override void OnEntityCollide(IWorldAccessor world, Entity entity, BlockPos pos, BlockFacing facing, Vec3d collideSpeed, bool isImpact)
        {
            base.OnEntityCollide(world, entity, pos, facing, collideSpeed, isImpact);
        }

        /// <summary>
        /// world interaction for the magicstation (essencenexus)
        /// </summary>
        /// <param name="world"></param>
        /// <param name="selection"></param>
        /// <param name="forPlayer"></param>
        /// <returns></returns>
        public override WorldInteraction[] GetPlacedBlockInteractionHelp(IWorldAccessor world, BlockSelection selection, IPlayer forPlayer)
        {
            // Help depends on the block code and on whether the viewing client has unlocked magic,
            // not on the selection.
            return RunWorldInteraction(world);
        }

        /// <summary>
        /// builds the interaction help for a burned station, shown only once magic is unlocked
        /// </summary>
        /// <param name="world"></param>
        /// <returns></returns>
        protected WorldInteraction[] RunWorldInteraction(IWorldAccessor world)
        {
            // Only burned variants offer help; every other code gets an empty array instead of
            // null.
            if (this.Code.Path.Contains($"-burned-"))
            {
                // GetBool gives false when the attribute is missing, so players who never unlocked
                // magic see no help.
                if (capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
                {
                    // Essence nexus burned stations show the tier 3 creation hint; every other
                    // burned station gets the tier 1 hint.
                    if (this.Code.Path.Contains($"essencenexus-"))
                    {
                        return new WorldInteraction[]
                        {
                            new WorldInteraction()
                            {
                                // MouseButton None shows the line as a hint only, with no mouse
                                // action.
                                ActionLangCode = "dravolor:blockhelp-transmutation3-casttransmutationstationcreation",
                                MouseButton = EnumMouseButton.None
                            }
                        };
                    }
                    else
                    {
                        return new WorldInteraction[]
                        {
                            new WorldInteraction()
                            {
                                ActionLangCode = "dravolor:blockhelp-transmutation1-casttransmutationstationcreation",
                                MouseButton = EnumMouseButton.None
                            }
                        };
                    }
                }
                else
                {
                    // An empty array hides the help while still returning a valid result.
                    return new WorldInteraction[]
                    {
                    };
                }
            }
            else
            {
                return new WorldInteraction[]
                {
                };
            }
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
            // The base result is ignored, so particle ticks are always on and never wind affected.
            base.ShouldReceiveClientParticleTicks(world, player, pos, out _);
            isWindAffected = false;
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
