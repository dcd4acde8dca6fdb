/*
 * Harmony postfixes that extend the hacking spear. The first appends passive, directed attack and
 * excavation-marking tool modes, with icons when a client API is available, after the spear's own
 * modes. The second changes the third-person hit animation depending on the selected tool mode
 * index and on the player's aim or sneak state.
 */
using HarmonyLib;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.GameContent;
using Vintagestory.API.Client;
using Vintagestory.API.Config;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.MathTools;

namespace RepairableLocust
{
    [HarmonyPatch(typeof(ItemHackingSpear), "GetToolModes")]
    public static class Patch_HackingSpear_ToolModes
    {
        /// <summary>
        /// Loaded once on the client and shared by every later call, guarded by iconInit.
        /// </summary>
        static LoadedTexture passiveIcon;
        static LoadedTexture directedAttackIcon;
        static LoadedTexture markExcavationIcon;
        static bool iconInit;
        static void Postfix(ref SkillItem[] __result, ItemSlot slot, IClientPlayer forPlayer, BlockSelection blockSel)
        {
            if (__result == null) return;

            // If a passive mode is already in the list the result is left as it is, so repeated
            // calls do not append the modes twice.
            if (__result.Any(m => m.Code == new AssetLocation("passive"))) return;

            List<SkillItem> modes = __result.ToList();

            SkillItem toggle = new SkillItem() { Code = new AssetLocation("passive"), Name = ("Toggle Passive") };
            SkillItem directedAttack = new SkillItem() { Code = new AssetLocation("directedattack"), Name = ("Directed Attack") };
            SkillItem markExcavation = new SkillItem() { Code = new AssetLocation("markexcavation"), Name = ("Mark Excavation") };
            // Without a client API the modes are still added but without icons.
            ICoreClientAPI api = forPlayer?.Entity?.World?.Api as ICoreClientAPI;
            if (api != null)
            {
                if (!iconInit)
                {
                    passiveIcon = api.Gui.LoadSvgWithPadding(new AssetLocation("repairablelocust", "textures/icons/passivemode.svg"), 48, 48, 5, -1);    
                    directedAttackIcon = api.Gui.LoadSvgWithPadding(new AssetLocation("repairablelocust", "textures/icons/directedattack.svg"), 48, 48, 5, -1);
                    markExcavationIcon = api.Gui.LoadSvgWithPadding(new AssetLocation("repairablelocust", "textures/icons/markexcavation.svg"), 48, 48, 5, -1);
                    iconInit = true;
                }
                toggle.WithIcon(api, passiveIcon);
                directedAttack.WithIcon(api, directedAttackIcon);
                markExcavation.WithIcon(api, markExcavationIcon);
            }
            modes.Add(toggle);
            modes.Add(directedAttack);
            modes.Add(markExcavation);
            // The added modes follow the spear's own modes in this order, which decides their tool
            // mode indexes.
            __result = modes.ToArray();
        }
    }
    
    [HarmonyPatch(typeof(ItemHackingSpear), "GetHeldTpHitAnimation")]
    public static class Patch_HackingSpear_Animation
    {
        static void Postfix(ItemSlot slot, Entity byEntity, ref string __result)
        {
            EntityPlayer player = byEntity as EntityPlayer;
            if (player == null) return;

            var item = slot.Itemstack?.Collectible as ItemHackingSpear;
            if (item == null) return;

            // The selected mode index decides whether the normal hit animation is replaced by the
            // callback animation.
            int toolMode = item.GetToolMode(slot, player.Player, player.BlockSelection);

            if (toolMode == 2)
            {
                __result = "hackingspear-callback";
            }

            if (toolMode == 3)
            {
                if (player == null) return;
                // In mode 3 the normal animation stays only when a directed target is found.
                var target = HackingSpearUtility.FindDirectedTarget(player);
                if(target == null) __result = "hackingspear-callback";
            }

            if (toolMode == 4)
            {
                // Only play attack animation if sneak is no longer held
                if (player.Controls.Sneak) __result = "hackingspear-callback";
            }
        }
    }
}
