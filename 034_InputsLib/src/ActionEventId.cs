using Vintagestory.API.Common;

namespace InputsLib;

/// <summary>
/// An input action in one state; handlers subscribe per id, so equal ids share the same handlers.
/// </summary>
public readonly record struct ActionEventId(EnumEntityAction Action, ActionState State);
