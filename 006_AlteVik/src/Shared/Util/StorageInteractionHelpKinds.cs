namespace AlteVik.Shared.Util;

/// <summary>
/// Which storage interactions a block shows in its help.
/// </summary>
[Flags]
public enum StorageInteractionHelpKinds
{
    None = 0,
    AddOne = 1,
    AddAll = 2,
    TakeOne = 4,
    TakeAll = 8,
    AddAndTake = AddOne | AddAll | TakeOne | TakeAll
}
