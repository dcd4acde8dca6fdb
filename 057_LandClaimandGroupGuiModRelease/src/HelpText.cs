/*
 * Holds the help screen's text as one static string with font markup for headings and colours. It
 * lists the steps for creating a claim, adding segments, assigning players and groups, and the
 * meaning of group roles and join policies.
 */
namespace LandClaimandGroupGui.ModRelease
{
    internal class HelpText
    {
        /// <summary>
        /// The text is static, so callers can read it without creating an instance.
        /// </summary>
        public HelpText() { }
        /// <summary>
        /// Verbatim string: doubled quotes stand for the quotes inside the font attributes, and the
        /// tabs and line breaks are kept in the shown text exactly as written.
        /// </summary>
        public static readonly string HelpScreenText=@"<font size=""20"" color=""#ffffff"">Advanced Settings: </font>

			<font size=""16"" color=""#ffaa00"">Creating a Land Claim:</font>
				1. Set the starting location.
				2. Set the opposing location.
				3. Adjust the size using the Grow and Shrink buttons.
				4. Click Add. If successful, the claim box will turn green.
				5. Click Continue, then enter a Claim Description and Save.

			<font size=""16"" color=""#ffaa00"">Adding Another Segment:</font>
				To expand an existing land claim, repeat the same steps.
				1. One end of the new segment must touch an existing section of the claim.
				2. Click Add again.
				3. The new section will turn green if successful.
				4. Repeat if you want to add in more segments
				5. Click Continue, then enter a Claim Description and Save.

			<font size=""16"" color=""#ffaa00"">Players and Groups Settings:</font>
				Players and groups can only be added to loaded claims.
				1. Go to Manage Claims. 
				2. Press List 
				3. Take the Interger Value of the List and Input the Digit.
				4. Load the claim, 
				5. Press player and group settings. 
				6. Add your players and groups to the loaded claim.
				7. Enter a claim description.
				8. Click Save.

			<font size=""16"" color=""#ffaa00"">Creating Groups:</font>
				Groups must be created before assigning them to a land claim.
				Once created, load the claim and add the group.

			<font size=""16"" color=""#ffaa00"">Operator (Op) Status:</font>
				Players with Op (Operator) status can add or remove members from the group.

			<font size=""16"" color=""#ffaa00"">Join Policy (Invite Only or Open):</font>
				Invite Only: Players must be invited to join the group.
				Open: Anyone who knows the group name can join at any time.

			<font size=""16"" color=""#ffaa00"">Command Handbook:</font>
				For the most up to date of any claims can be found by typing .chb in the chat.
			";

    }
}
