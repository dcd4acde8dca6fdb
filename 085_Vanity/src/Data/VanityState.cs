/*
 * Stores a player's own choice of which equipment slots are shown, loaded from and saved to a
 * config file in the same way as permissions. Changes go through SetSlotVisible, which reports
 * whether anything changed. ApplyPermissionsMask turns slots the permissions forbid back to
 * visible.
 */
namespace Vanity.Data;

using ProtoBuf;
using global::System.Collections.Generic;
using Vintagestory.API.Common;

[ProtoContract(SkipConstructor = true)]
public sealed class VanityState : VanitySlotMap
{
    private VanityState() : base(true)
    {
    }

    private VanityState(ICoreAPI api, string fileName) : base(api, fileName)
    {
    }

    private VanityState(ICoreAPI api, string fileName, Dictionary<EquipmentSlot, bool> slotVisibility) : base(api, fileName, slotVisibility)
    {
    }

    public bool IsSlotVisible(EquipmentSlot slot) => !this.slotVisibility.TryGetValue(slot, out var visible) || visible;

    public bool SetSlotVisible(EquipmentSlot slot, bool visible)
    {
        // Returns false when nothing changes, so callers can skip follow-up work. An absent slot
        // already counts as visible, so setting it to true is a no-op.
        if (this.IsSlotVisible(slot) == visible) return false;

        this.slotVisibility[slot] = visible;
        return true;
    }

    public void ApplyPermissionsMask(VanityPermissions permissions)
    {
        foreach ((var slot, var visibility) in this.slotVisibility)
        {
            // A slot stays hidden only if it is both hidden and allowed. For example, Face hidden
            // with permission false becomes true, and a visible slot stays visible.
            this.slotVisibility[slot] = visibility || !permissions.CanSetSlotVisibility(slot);
        }
    }

    public static VanityState FromFile(ICoreAPI api, string fileName)
    {
        if (!FromFile(api, fileName, out var slotVisibility))
        {
            var state = new VanityState(api, fileName);
            state.Store();
            return state;
        }

        return new VanityState(api, fileName, slotVisibility!);
    }
}
