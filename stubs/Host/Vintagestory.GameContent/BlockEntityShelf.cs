// Stand-in for the host game's API.
using System;
using System.Text;
using Vintagestory.API.Common;
using Vintagestory.API.Config;

namespace Vintagestory.GameContent
{
    public abstract class BlockEntityShelf : BlockEntityContainer
    {
        /// <summary>
        /// The stack's transitions in short: ", fresh for 3 days", ", 40% spoiled", ", will ripen in 5 hours" ..., ending with a new line;
        /// empty when the stack does not change over time.
        /// </summary>
        public static string PerishableInfoCompact(ICoreAPI api, ItemSlot contentSlot, float ripenRate)
        {
            if (contentSlot.Empty) return "";
            // Unlike the game's version, which can begin the text with the stack's name, this stub
            // writes only the transition parts, each starting with ", ".
            var states = contentSlot.Itemstack.Collectible.UpdateAndGetTransitionStates(api.World, contentSlot);
            if (states == null) return "";
            var dsc = new StringBuilder();
            float hoursPerDay = api.World.Calendar.HoursPerDay;
            foreach (var state in states)
            {
                float rate = contentSlot.Itemstack.Collectible.GetTransitionRateMul(api.World, contentSlot, state.Props.Type);
                if (rate <= 0) continue;
                float hoursLeft = state.FreshHoursLeft / rate;
                if (state.Props.Type == EnumTransitionType.Perish)
                {
                    if (state.TransitionLevel > 0) dsc.Append(", " + Lang.Get("{0}% spoiled", (int)Math.Round(state.TransitionLevel * 100)));
                    else if (hoursLeft >= hoursPerDay) dsc.Append(", " + Lang.Get("fresh for {0} days", Math.Round(hoursLeft / hoursPerDay, 1)));
                    else dsc.Append(", " + Lang.Get("fresh for {0} hours", Math.Round(hoursLeft, 1)));
                }
                else if (state.Props.Type == EnumTransitionType.Ripen && state.TransitionLevel <= 0)
                {
                    dsc.Append(", " + Lang.Get("will ripen in {0} hours", Math.Round(hoursLeft / ripenRate, 1)));
                }
            }
            if (dsc.Length == 0) return "";
            return dsc.AppendLine().ToString();
        }
    }
}
