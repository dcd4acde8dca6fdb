using System;
using Vintagestory.API.Common;

namespace dravolor.src.client.dialog
{
    /// <summary>
    /// A spell icon in the casting tool's grids: a skill item with a tooltip description that draws
    /// itself through RenderHandler (code, frame time, screen x, screen y).
    /// </summary>
    public class SkillItemRM : SkillItem
    {
        public string Description;
        public Action<AssetLocation, float, double, double> RenderHandler;
    }
}
