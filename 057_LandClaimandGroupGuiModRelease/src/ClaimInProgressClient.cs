/*
 * Holds two opposite corners of a claim box being drawn on the client and resizes that box from a
 * space-separated text command. The command's third word chooses grow or shrink, the fourth a
 * direction and an optional fifth the amount. Shrinking reuses the growing code with a negated
 * amount. An enum naming the GUI's screens is declared alongside.
 */
using Vintagestory.API.MathTools;

namespace LandClaimandGroupGui.ModRelease
{
    public class ClaimInProgressClient
    {
        public BlockPos StartPos;
        public BlockPos EndPos;


        public List<Cuboidi> Areas = new List<Cuboidi>();

        public void AdjustSize(string command)
        {
            if (StartPos == null || EndPos == null)
                return;

            int amount = 1;

            string[] directionOfAdjustment = command.Split(' ');
            if (directionOfAdjustment.Length >= 5)
            {
                // A fifth word that is not a number leaves amount at 0, since TryParse writes 0 on
                // failure, so the command changes nothing.
                int.TryParse(directionOfAdjustment[4], out amount);
            }

            if (directionOfAdjustment[2] == "grow")
            {
                this.Grow(directionOfAdjustment[3], amount);
            }
            else if (directionOfAdjustment[2] == "shrink")
            {
                // For a command such as "x y shrink north 2", Grow receives -2 and pulls the north
                // face inward by two blocks.
                this.Grow(directionOfAdjustment[3], -amount);
            }
        }

        private void Grow(string direction, int amount)
        {
            if (StartPos == null || EndPos == null)
                return;

            // Lower-casing makes directions case-insensitive; an unknown direction falls to
            // default and changes nothing.
            switch (direction.ToLower())
            {
                case "up":
                    // Moves whichever corner forms the requested face; with StartPos.Y 10,
                    // EndPos.Y 20 and "up" 3, EndPos.Y becomes 23. When both are equal, the else
                    // branch moves StartPos.
                    if (StartPos.Y < EndPos.Y)
                        EndPos.Y += amount;
                    else
                        StartPos.Y += amount;
                    break;

                case "down":
                    if (StartPos.Y < EndPos.Y)
                        StartPos.Y -= amount;
                    else
                        EndPos.Y -= amount;
                    break;

                case "north":
                    // North is negative Z, so the corner with the smaller Z is moved down by the
                    // amount.
                    if (StartPos.Z < EndPos.Z)
                        StartPos.Z -= amount;
                    else
                        EndPos.Z -= amount;
                    break;
                case "south":
                    if (StartPos.Z > EndPos.Z)
                        StartPos.Z += amount;
                    else
                        EndPos.Z += amount;
                    break;
                case "west":
                    // West is negative X, so the corner with the smaller X is moved down by the
                    // amount.
                    if (StartPos.X < EndPos.X)
                        StartPos.X -= amount;
                    else
                        EndPos.X -= amount;
                    break;
                case "east":
                    if (StartPos.X > EndPos.X)
                        StartPos.X += amount;
                    else
                        EndPos.X += amount;
                    break;
                default:
                    break;
            }
        }
    }

    public enum AppState
    {
        mainMenu,
        createOrAddToYourClaim,
        groupAndPLayerSettings,
        groupAndPlayerSettings2,
        manageClaims,
        groupCommands,
        renameGroup,
        helpScreen,
        confirmLandRemoval,
    }
}
