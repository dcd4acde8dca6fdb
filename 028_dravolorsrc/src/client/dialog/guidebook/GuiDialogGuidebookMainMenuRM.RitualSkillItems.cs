/*
 * Draws preview icons of chalk ritual sigil blocks for the guidebook's ritual skill entries. Each
 * method has the same callback shape, taking a frame time and an ElementBounds. Each looks up one
 * block by its asset code, wraps a one-block stack in a throwaway DummySlot, and renders it into
 * the GUI. Position and size follow the shared lineHeight field, and the tint follows the shared
 * Color field. The methods differ only in the sigil code they look up.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;


namespace dravolor.src.client.dialog.guidebook
{
    public partial class GuiDialogGuidebookMainMenuRM: GuiDialogGeneric
    {
        /// <summary>
        /// Renders the runic power 2 sigil, using its north-facing variant. It builds a new
        /// DummySlot and ItemStack on every call.
        /// </summary>
        private void DrawSkillItemRitualOfRunicPower2(float dt, ElementBounds bounds)
        {
            // The icon is offset from the bounds' render origin by half a line, plus one pixel
            // horizontally, and drawn at twice lineHeight. For example, with lineHeight 20 the
            // offsets are 11 and 10 and the size is 40. It is drawn at z 100, with shading on, no
            // rotation and no stack count.
            capi.Render.RenderItemstackToGui(
                new DummySlot(new ItemStack(capi.World.BlockAccessor.GetBlock(new AssetLocation("dravolor:ritualsigil-chalk-ritualofrunicpower2-north")), 1)),
                bounds.renderX + lineHeight / 2 + 1,
                bounds.renderY + lineHeight / 2,
                100,
                (float)lineHeight * 2,
                ColorUtil.ColorFromRgba(Color),
                shading: true, rotate: false, showStackSize: false
            );
        }

        /// <summary>
        /// Same layout as the runic power 2 icon, but it looks up the runic power 3 sigil block.
        /// </summary>
        private void DrawSkillItemRitualOfRunicPower3(float dt, ElementBounds bounds)
        {
            capi.Render.RenderItemstackToGui(
                new DummySlot(new ItemStack(capi.World.BlockAccessor.GetBlock(new AssetLocation("dravolor:ritualsigil-chalk-ritualofrunicpower3-north")), 1)),
                bounds.renderX + lineHeight / 2 + 1,
                bounds.renderY + lineHeight / 2,
                100,
                (float)lineHeight * 2,
                ColorUtil.ColorFromRgba(Color),
                shading: true, rotate: false, showStackSize: false
            );
        }

        /// <summary>
        /// Renders the north variant of the elemental infusion sigil, with the same offsets, size
        /// and tint.
        /// </summary>
        private void DrawSkillItemRitualOfElementalInfusion(float dt, ElementBounds bounds)
        {
            capi.Render.RenderItemstackToGui(
                new DummySlot(new ItemStack(capi.World.BlockAccessor.GetBlock(new AssetLocation("dravolor:ritualsigil-chalk-ritualofelementalinfusion-north")), 1)),
                bounds.renderX + lineHeight / 2 + 1,
                bounds.renderY + lineHeight / 2,
                100,
                (float)lineHeight * 2,
                ColorUtil.ColorFromRgba(Color),
                shading: true, rotate: false, showStackSize: false
            );
        }

        /// <summary>
        /// Renders the north variant of the rust ritual sigil, placed the same way as its siblings.
        /// </summary>
        private void DrawSkillItemRitualOfTheRust(float dt, ElementBounds bounds)
        {
            capi.Render.RenderItemstackToGui(
                new DummySlot(new ItemStack(capi.World.BlockAccessor.GetBlock(new AssetLocation("dravolor:ritualsigil-chalk-ritualoftherust-north")), 1)),
                bounds.renderX + lineHeight / 2 + 1,
                bounds.renderY + lineHeight / 2,
                100,
                (float)lineHeight * 2,
                ColorUtil.ColorFromRgba(Color),
                shading: true, rotate: false, showStackSize: false
            );
        }
        /// <summary>
        /// Renders the north variant of the pyrolysis sigil, with the same shared lineHeight
        /// layout.
        /// </summary>
        private void DrawSkillItemRitualOfPyrolysis(float dt, ElementBounds bounds)
        {
            capi.Render.RenderItemstackToGui(
                new DummySlot(new ItemStack(capi.World.BlockAccessor.GetBlock(new AssetLocation("dravolor:ritualsigil-chalk-ritualofpyrolysis-north")), 1)),
                bounds.renderX + lineHeight / 2 + 1,
                bounds.renderY + lineHeight / 2,
                100,
                (float)lineHeight * 2,
                ColorUtil.ColorFromRgba(Color),
                shading: true, rotate: false, showStackSize: false
            );
        }

        /// <summary>
        /// Renders the north variant of the orebringer sigil, with the same offsets and Color tint.
        /// </summary>
        private void DrawSkillItemRitualOfOrebringer(float dt, ElementBounds bounds)
        {
            capi.Render.RenderItemstackToGui(
                new DummySlot(new ItemStack(capi.World.BlockAccessor.GetBlock(new AssetLocation("dravolor:ritualsigil-chalk-ritualoforebringer-north")), 1)),
                bounds.renderX + lineHeight / 2 + 1,
                bounds.renderY + lineHeight / 2,
                100,
                (float)lineHeight * 2,
                ColorUtil.ColorFromRgba(Color),
                shading: true, rotate: false, showStackSize: false
            );
        }

        /// <summary>
        /// Looks up a block code that has a "spellritualof" prefix, unlike the rituals above, and
        /// then renders it with the same layout.
        /// </summary>
        private void DrawSkillItemRitualOfWarding(float dt, ElementBounds bounds)
        {
            capi.Render.RenderItemstackToGui(
                new DummySlot(new ItemStack(capi.World.BlockAccessor.GetBlock(new AssetLocation("dravolor:ritualsigil-chalk-spellritualofwarding-north")), 1)),
                bounds.renderX + lineHeight / 2 + 1,
                bounds.renderY + lineHeight / 2,
                100,
                (float)lineHeight * 2,
                ColorUtil.ColorFromRgba(Color),
                shading: true, rotate: false, showStackSize: false
            );
        }
        /// <summary>
        /// Also uses the "spellritualof" code prefix, here for the grace sigil, with the same
        /// drawing parameters.
        /// </summary>
        private void DrawSkillItemRitualOfGrace(float dt, ElementBounds bounds)
        {
            capi.Render.RenderItemstackToGui(
                new DummySlot(new ItemStack(capi.World.BlockAccessor.GetBlock(new AssetLocation("dravolor:ritualsigil-chalk-spellritualofgrace-north")), 1)),
                bounds.renderX + lineHeight / 2 + 1,
                bounds.renderY + lineHeight / 2,
                100,
                (float)lineHeight * 2,
                ColorUtil.ColorFromRgba(Color),
                shading: true, rotate: false, showStackSize: false
            );
        }
        /// <summary>
        /// Renders the resonance sigil, again through the "spellritualof" block code prefix and the
        /// shared layout.
        /// </summary>
        private void DrawSkillItemRitualOfResonance(float dt, ElementBounds bounds)
        {
            capi.Render.RenderItemstackToGui(
                new DummySlot(new ItemStack(capi.World.BlockAccessor.GetBlock(new AssetLocation("dravolor:ritualsigil-chalk-spellritualofresonance-north")), 1)),
                bounds.renderX + lineHeight / 2 + 1,
                bounds.renderY + lineHeight / 2,
                100,
                (float)lineHeight * 2,
                ColorUtil.ColorFromRgba(Color),
                shading: true, rotate: false, showStackSize: false
            );
        }
    }
}
