// The names that the add-on's files read from DravoLor and that no file of it declares.
namespace dravolor.src;

public partial class DravoLor
{
    // The asset domain: sounds, items, entities and lang keys are read as "dravolor:...".
    public const string MODID = "dravolor";
    public const string MOD_ID = MODID;
    public const string modid = MODID;
    public const string ModId = MODID;
    // Under the domain, as in "dravolor:sounds/effects/castcomplete-...".
    public const string MOD_SOUNDS_FOLDER = "sounds";
    // The watched attribute that holds whether a player has unlocked magic.
    public const string ENTITYBEHAVIOR_PLAYER_ISMAGICUNLOCKED = "entitybehavior-player-ismagicunlocked_rm";
}
