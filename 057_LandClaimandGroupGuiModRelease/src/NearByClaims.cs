/*
 * Gathers every land claim with at least one area lying within the client's view distance
 * horizontally, then draws each of that claim's areas as a coloured cube highlight. The ids of
 * drawn highlights are recorded so that clearing can remove exactly those. Collecting must be
 * called before showing, because showing consumes and then resets the gathered list. Clearing
 * sends an empty block list for each recorded id and then forgets the ids.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.Client.NoObf;

namespace LandClaimandGroupGui.ModRelease
{
    public class NearByClaims
    {
        private ICoreClientAPI capi;
        private List<LandClaim> claimsCube = new List<LandClaim>();
        /// <summary>
        /// Highlight ids passed to HighlightBlocks, kept so ClearOtherHighlightedClaims can remove
        /// each one.
        /// </summary>
        private List<int> usedHighlightIds = new List<int>();
        /// <summary>
        /// One colour shared by every cube drawn for nearby claims.
        /// </summary>
        private int showOtherClaimsColor = ColorUtil.ToRgba(50, 0, 0, 255);

        public NearByClaims(ICoreClientAPI api)
        {
            capi = api;
        }


        public void ShowNeabyClaims()
        {
            Vintagestory.API.Common.Entities.EntityPos playerPos = capi.World.Player.Entity.Pos;
            // Ids are incremented before use, so with an empty record the first area gets 2000;
            // with three ids already recorded the next one is 2003.
            int id = usedHighlightIds.Count + 1999;

            foreach (var claimLand in claimsCube)
            {
                foreach (var claimArea in claimLand.Areas)
                {
                    List<BlockPos> blockPos = new List<BlockPos>();
                    id++;


                        //far corners of the land claim
                        blockPos.Add(new BlockPos(claimArea.MinX, claimArea.MinY, claimArea.MinZ));
                        // In Absolute mode with the Cube shape, these two corners span the whole
                        // box of the area.
                        blockPos.Add(new BlockPos(claimArea.MaxX, claimArea.MaxY, claimArea.MaxZ));

                        // HighlightBlocks takes one colour per position, so the colour is repeated
                        // to match the two corners.
                        List<int> color = Enumerable.Repeat(showOtherClaimsColor, blockPos.Count).ToList();

                        capi.World.HighlightBlocks(capi.World.Player, id, blockPos, color, EnumHighlightBlocksMode.Absolute, EnumHighlightShape.Cube);
                        blockPos.Clear();
                        usedHighlightIds.Add(id);
                }
            }
            //Clear list of all nearby claims
            claimsCube = new List<LandClaim>();
        }

        public void CreateListofCubes()
        {
            Vintagestory.API.Common.Entities.EntityPos playerPos = capi.World.Player.Entity.Pos;

            // Claims whose Areas is null or empty are skipped, since a null count compares as
            // false.
            List<LandClaim> claimsList = capi.World.Claims.All.FindAll(claim => claim.Areas?.Count > 0);

            foreach (var claimLand in claimsList)
            {
                foreach (var claimArea in claimLand.Areas)
                {
                    //If the corner of claim are within your viewing distance or the center of the claim, it is diplayed.
                    if ((DistanceFromPlayer(playerPos, claimArea.Start.ToBlockPos()) < ClientSettings.ViewDistance ||
                        DistanceFromPlayer(playerPos, claimArea.End.ToBlockPos()) < ClientSettings.ViewDistance) ||
                        DistanceFromPlayer(playerPos, claimArea.Center.ToBlockPos()) < ClientSettings.ViewDistance)
                    {
                        claimsCube.Add(claimLand);
                        // Stopping at the first area in range adds a claim only once;
                        // ShowNeabyClaims then draws all its areas, including any out of range.
                        break;
                    }
                }
            }
            claimsList = new List<LandClaim>();
        }

        /// <summary>
        /// Find the distance between the player and the block.
        /// </summary>
        /// <param name="playerPos">location of the player</param>
        /// <param name="BlockPos">location of the block</param>
        /// <returns>The horizontal distance between the player and the block.</returns>
        private static double DistanceFromPlayer(Vintagestory.API.Common.Entities.EntityPos playerPos, BlockPos BlockPos)
        {
            // Height is ignored: a player at X 0, Z 0 and a block at X 3, Z 4 are 5 apart. The
            // result is compared directly with the view distance setting.
            return Math.Sqrt(Math.Pow(playerPos.X - BlockPos.X, 2) + Math.Pow(playerPos.Z - BlockPos.Z, 2));
        }

        public void ClearOtherHighlightedClaims()
        {
            IPlayer localPlayer = capi.World.Player;
            foreach (var id in usedHighlightIds)
            {
                // An empty block list for an id replaces that highlight with nothing, removing it.
                capi.World.HighlightBlocks(localPlayer, id, new List<BlockPos>());
            }

            // Resetting the record makes the next ShowNeabyClaims start numbering at 2000 again.
            usedHighlightIds = new List<int>();
        }
    }
}
