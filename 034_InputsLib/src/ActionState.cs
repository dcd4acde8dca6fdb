/*
 * Five action input phases, each pinned to an explicit integer, 0 to 4.
 */
namespace InputsLib;

public enum ActionState
{
    Inactive = 0,
    Pressed = 1,
    Active = 2,
    Hold = 3,
    Released = 4,
}
