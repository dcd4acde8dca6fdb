/*
 * Looks up the visible sky object nearest to where the player is looking and writes its resolved
 * definition to chat as a multi-line report. The click is handled only on the client and only when
 * a calendar is present. The mod system returns the object together with the angle, in degrees,
 * between it and the view direction. BuildDump turns the object into text, adding color lines only
 * when they are set and comet orbit lines only for the comet motion model.
 */
using System.Text;
using AdAstra.Celestial;
using AdAstra.Constellations;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace AdAstra.Items;

/// <summary>
/// Player-held inspector tool. Right-click a visible sky object and the tool dumps its full resolved
/// state to chat: identity, motion model + comet params, and brightness. Read-only debug aid.
/// </summary>
public class ItemCelestialInspector : Item
{
    public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection? blockSel,
        EntitySelection? entitySel, bool firstEvent, ref EnumHandHandling handling)
    {
        // Claimed before the guards, so the click never falls back to default handling.
        handling = EnumHandHandling.PreventDefault;
        if (!firstEvent || api is not ICoreClientAPI capi || capi.World?.Calendar == null) return;

        var sys = api.ModLoader.GetModSystem<AdAstraModSystem>();
        if (sys == null) return;

        var view = byEntity.Pos.GetViewVector();
        var entityPos = byEntity.Pos;
        var (closest, angleDeg) = sys.FindNearestVisibleInDirection(
            view.X, view.Y, view.Z, entityPos.X, entityPos.Y, entityPos.Z);

        if (closest == null)
        {
            capi.World.Player.ShowChatNotification("[AdAstra] No celestial objects visible.");
            return;
        }

        // closest is a nullable value, so .Value takes the object once the null case has already
        // returned.
        capi.World.Player.ShowChatNotification(BuildDump(closest.Value, angleDeg));
    }

    internal static string BuildDump(VisibleCelestialObject obj, double angleDeg)
    {
        var def = obj.Definition;
        var sb = new StringBuilder();
        sb.AppendLine($"=== {def.Code} ===");
        sb.AppendLine($"  type={def.Type}  generated={def.Generated}  angle={angleDeg:0.00}deg");
        // A null DisplayLayer prints as "auto".
        sb.AppendLine($"  motionModel={def.MotionModel}  layer={def.DisplayLayer?.ToString() ?? "auto"}");
        sb.AppendLine($"  ra={def.RightAscensionHours:0.0000}h  dec={def.DeclinationDegrees:0.0000}deg");
        sb.AppendLine($"  magnitude={def.Magnitude:0.00}  apparentBrightness={obj.ApparentBrightness:0.00000}");
        sb.AppendLine($"  colorTemp={def.ColorTemperature:0}K  angularSize={def.AngularSize:0.0000}deg");
        sb.AppendLine($"  opacity={def.Opacity:0.00}  texture={def.TexturePath}");
        if (!string.IsNullOrEmpty(def.ColorHex))
            sb.AppendLine($"  colorHex={def.ColorHex}");
        // Only ColorRed is checked; the other three channels print as they are.
        if (def.ColorRed.HasValue)
        {
            sb.AppendLine(
                $"  colorRGBA=({def.ColorRed:0.00},{def.ColorGreen:0.00},{def.ColorBlue:0.00},{def.ColorAlpha:0.00})");
        }

        if (!string.IsNullOrEmpty(def.NameLangKey))
            sb.AppendLine($"  nameLangKey={def.NameLangKey}");

        // The comet fields print raw, without fixed decimals, except eccentricity and tail width
        // ratio.
        if (def.MotionModel == CelestialMotionModel.CometOrbital)
        {
            sb.AppendLine(
                $"  cometPeriod={def.CometOrbitalPeriodDays}d  eccentricity={def.CometEccentricity:0.000}");
            sb.AppendLine(
                $"  perihelionLon={def.CometPerihelionEclipticLongitudeDegrees}deg  perihelionDay={def.CometPerihelionDay}");
            sb.AppendLine(
                $"  peakDay={def.CometPeakDay}  visibleBefore={def.CometDaysVisibleBefore}d  visibleAfter={def.CometDaysVisibleAfter}d");
            sb.AppendLine(
                $"  maxTailLength={def.CometMaxTailLengthDegrees}deg  tailWidthRatio={def.CometTailWidthRatio:0.000}");
        }

        // TrimEnd drops the trailing newline left by the last AppendLine.
        return sb.ToString().TrimEnd();
    }
}
