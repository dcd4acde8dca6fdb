using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

namespace VS_ImmersiveBodyTemperature;

/// <summary>
/// The body temperature simulation that replaces the game's tick for one entity on one side. The
/// felt temperature is the climate's temperature plus modifiers for the room, wetness and worn
/// clothing ("warmth" attribute times condition); it is written to the "bodyTemp" tree
/// (apparentTempC, apparentTemp and the "modifiers" subtree). Outside the comfy band the body
/// temperature drifts by 5 % of the distance to the band per hour, inside it returns to normal by
/// up to 1 °C per hour; above normal + 1 °C the watched "heatstrokeEffectStrength" rises to 1 at
/// normal + 3 °C.
/// </summary>
public class BodyTemperatureManager {

    /// <summary>The comfy band before the server's offset.</summary>
    public const float ComfyLow = 12f, ComfyHigh = 26f;

    private readonly Entity _entity;
    private readonly ICachingBlockAccessor _blockAccess;
    private readonly float _normalBodyTemp;
    private double _lastUpdateHours = -1;

    public BodyTemperatureManager(Entity entity, ICachingBlockAccessor blockAccess, float normalBodyTemp) {
        _entity = entity;
        _blockAccess = blockAccess;
        _normalBodyTemp = normalBodyTemp;
    }

    public ApparentTemperature Apparent { get; private set; } = ApparentTemperature.Comfy;

    /// <summary>A closed room (no exits) is a room, below sea level a cellar; anything else is outside.</summary>
    public RoomType GetRoomType() {
        var room = _entity.Api.ModLoader.GetModSystem<RoomRegistry>()?.GetRoomForPosition(_entity.Pos.AsBlockPos);
        if (room == null || room.ExitCount > 0) return RoomType.Outside;
        return _entity.Pos.Y < _entity.World.SeaLevel ? RoomType.Cellar : RoomType.Room;
    }

    public static ApparentTemperature Classify(float apparentTempC, float comfyOffset) {
        float low = ComfyLow + comfyOffset, high = ComfyHigh + comfyOffset;
        if (apparentTempC < low - 10) return ApparentTemperature.Freezing;
        if (apparentTempC < low) return ApparentTemperature.Cold;
        if (apparentTempC > high + 8) return ApparentTemperature.Hot;
        if (apparentTempC > high) return ApparentTemperature.Warm;
        return ApparentTemperature.Comfy;
    }

    /// <summary>A freezing entity shivers.</summary>
    public void UpdateAnimations() {
        if (Apparent == ApparentTemperature.Freezing) _entity.StartAnimation("shiver");
        else _entity.StopAnimation("shiver");
    }

    public void CalculateBodyTemperature(float dt) {
        ITreeAttribute tree = _entity.GetTempTree();
        ClimateCondition climate = _entity.GetClimateCondition(_blockAccess);
        if (tree == null || climate == null) return;

        float offset = ModConfigServer.Instance.ComfyTemperatureOffset;
        float environment = climate.Temperature;
        float room = GetRoomType() switch {
            RoomType.Room => 5f,
            RoomType.Cellar => (10f - environment) * 0.5f,
            _ => 0f
        };
        float wetness = -tree.GetFloat("wetness") * 10f;
        float clothing = ClothingWarmth();
        float apparent = environment + room + wetness + clothing;

        ITreeAttribute modifiers = tree.GetTreeAttribute("modifiers");
        if (modifiers == null) tree["modifiers"] = modifiers = new TreeAttribute();
        modifiers.SetFloat("modifier-environment", environment);
        modifiers.SetFloat("modifier-room", room);
        modifiers.SetFloat("modifier-wetness", wetness);
        modifiers.SetFloat("modifier-clothing", clothing);
        Apparent = Classify(apparent, offset);
        tree.SetFloat("apparentTempC", apparent);
        tree.SetString("apparentTemp", Apparent.ToString());

        double now = _entity.World.Calendar.TotalHours;
        double hours = _lastUpdateHours < 0 ? 0 : now - _lastUpdateHours;
        _lastUpdateHours = now;

        var behavior = _entity.GetBehavior<EntityBehaviorBodyTemperature>();
        float current = behavior?.CurBodyTemperature ?? tree.GetFloat("bodytemp", _normalBodyTemp);
        float low = ComfyLow + offset, high = ComfyHigh + offset;
        if (apparent < low) current += (float)((apparent - low) * 0.05 * hours);
        else if (apparent > high) current += (float)((apparent - high) * 0.05 * hours);
        else current += GameMath.Clamp(_normalBodyTemp - current, -(float)hours, (float)hours);
        current = GameMath.Clamp(current, _normalBodyTemp - 10, _normalBodyTemp + 6);

        if (behavior != null) behavior.CurBodyTemperature = current;
        tree.SetFloat("bodytemp", current);
        _entity.WatchedAttributes.SetFloat("heatstrokeEffectStrength", GameMath.Clamp((current - _normalBodyTemp - 1) / 2f, 0, 1));
        _entity.WatchedAttributes.MarkPathDirty("bodyTemp");
    }

    private float ClothingWarmth() {
        IInventory inv = (_entity as EntityPlayer)?.Player?.InventoryManager?.GetOwnInventory("character");
        if (inv == null) return 0;
        float warmth = 0;
        foreach (ItemSlot slot in inv) {
            if (slot.Empty) continue;
            warmth += (slot.Itemstack.ItemAttributes?["warmth"].AsFloat(0) ?? 0) * slot.Itemstack.Attributes.GetFloat("condition", 1);
        }
        return warmth;
    }
}
