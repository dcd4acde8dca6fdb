/*
 * Extends the vanilla meal bowl block in two ways, rendering and eating. For rendering, stew bowls
 * that carry a visual descriptor are drawn through the EsMealMeshBuilder mod system and show a
 * servings line that uses the bowl's held name. For eating, a bite applies the warmth and
 * hunger-rate bonuses stored in the bowl's attributes. Tooltip text is produced by letting the
 * base class write its lines, then swapping the vanilla servings line for the custom one in place.
 * Rendering and mesh generation choose a descriptor the same way: rotten contents always rebuild
 * one, otherwise the stored descriptor wins. On the server, eating changes body temperature and
 * the hunger-rate stat, writes expiry timestamps into watched attributes, and schedules callbacks
 * that clear them after the latest expiry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace EternalStew;

public class BlockMealStewBonus : BlockMeal
{
    /// <summary>
    /// Resolved in OnLoaded on the client only; the render paths resolve it again lazily if it is
    /// still null, and on the server it stays null.
    /// </summary>
    private EsMealMeshBuilder mealMeshBuilder;
    /// <summary>
    /// The first three keys are read from the bowl stack (bonus amounts and duration). The later
    /// keys are written to the eating player's watched attributes. The stat and mod key pair
    /// identifies the hunger-rate modifier so it can be removed later.
    /// </summary>
    private const string WarmBonusAttrKey = "esWarmBonusC";
    private const string HungerRateBonusAttrKey = "esHungerRateBonus";
    private const string HungerRateDurationAttrKey = "esHungerRateDurationSec";
    private const string HungerRateStatKey = "hungerrate";
    private const string HungerRateModKey = "eternalstew";
    private const string WarmHudBonusAttrKey = "esStewWarmBonusC";
    private const string WarmHudExpiryAttrKey = "esStewWarmExpiryMs";
    private const string HungerHudBonusAttrKey = "esStewHungerRateBonus";
    private const string HungerHudExpiryAttrKey = "esStewHungerRateExpiryMs";
    /// <summary>
    /// Fixed lifetime of the warmth entry in watched attributes; unlike the hunger bonus, it does
    /// not come from the bowl.
    /// </summary>
    private const int WarmHudDurationSec = 30;

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        if (api.Side == EnumAppSide.Client)
        {
            mealMeshBuilder = api.ModLoader.GetModSystem<EsMealMeshBuilder>();
        }
    }

    /// <summary>
    /// Rebuilds the servings line in the same format as the recipe-based text, so it can be found
    /// verbatim in the base tooltip; returns null without a recipe or world, which makes the caller
    /// skip the swap. Amounts that round to 0.0 at one decimal print as a percentage, e.g. 0.04
    /// servings rounds to 0.0 and prints as 4%.
    /// </summary>
    private static string BuildServingsLine(IWorldAccessor world, CookingRecipe recipe, ItemStack[] stacks, float servings)
    {
        if (recipe == null || world == null)
        {
            return null;
        }

        ItemStack[] stackList = stacks ?? Array.Empty<ItemStack>();

        if (Math.Round(servings, 1) < 0.05)
        {
            return Lang.Get(
                "{1}% serving of {0}",
                StringUtil.UcFirst(recipe.GetOutputName(world, stackList)),
                Math.Round(servings * 100f, 0));
        }

        return Lang.Get("{0} serving of {1}", Math.Round(servings, 1), StringUtil.UcFirst(recipe.GetOutputName(world, stackList)));
    }

    /// <summary>
    /// Same formatting, but names the meal by the given name; a blank name yields null, which
    /// cancels the replacement.
    /// </summary>
    private static string BuildServingsLine(string mealName, float servings)
    {
        if (string.IsNullOrWhiteSpace(mealName))
        {
            return null;
        }

        mealName = StringUtil.UcFirst(mealName);
        if (Math.Round(servings, 1) < 0.05)
        {
            return Lang.Get("{1}% serving of {0}", mealName, Math.Round(servings * 100f, 0));
        }

        return Lang.Get("{0} serving of {1}", Math.Round(servings, 1), mealName);
    }

    /// <summary>
    /// Used when no recipe is known; the percent branch goes through a lang key rather than a
    /// literal pattern.
    /// </summary>
    private static string BuildVanillaFallbackServingsLine(float servings)
    {
        if (Math.Round(servings, 1) < 0.05)
        {
            return Lang.Get("meal-servingsleft-percent", Math.Round(servings * 100f, 0));
        }

        return Lang.Get("{0} servings left", Math.Round(servings, 1));
    }

    private static EsVisualDescriptor ReadVisualDescriptor(ItemStack bowl)
    {
        return EsVisualDescriptor.FromAttributes(bowl?.Attributes);
    }

    /// <summary>
    /// Only bowls whose descriptor reports renderable contents get their servings line replaced;
    /// all others get the unmodified base tooltip.
    /// </summary>
    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        ItemStack bowl = inSlot?.Itemstack;
        if (bowl == null || dsc == null || world == null)
        {
            return;
        }

        CookingRecipe recipe = GetCookingRecipe(world, bowl);
        // Null contents become an empty array, so recipe output naming never receives null.
        ItemStack[] contents = GetNonEmptyContents(world, bowl) ?? Array.Empty<ItemStack>();
        float servings = GetQuantityServings(world, bowl);
        EsVisualDescriptor visualDescriptor = ReadVisualDescriptor(bowl);

        // Computed before the base call so the exact string the base is expected to write is known
        // in advance.
        string vanillaLine = recipe == null ? BuildVanillaFallbackServingsLine(servings) : BuildServingsLine(world, recipe, contents, servings);

        if (visualDescriptor?.HasRenderableContents != true)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
            return;
        }

        string desiredLine = BuildServingsLine(GetHeldItemName(bowl), servings);
        // Remembering the length confines the search to text added by the base call, leaving
        // earlier lines in the builder untouched.
        int startLength = dsc.Length;
        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);

        // There is nothing to swap if either line is missing or the two lines already match.
        if (string.IsNullOrEmpty(vanillaLine) || string.IsNullOrEmpty(desiredLine) || vanillaLine.Equals(desiredLine, StringComparison.Ordinal))
        {
            return;
        }

        string appendedInfo = dsc.ToString(startLength, dsc.Length - startLength);
        // Ordinal match on the first occurrence only; if the base text differs from the predicted
        // line, the tooltip stays as the base wrote it.
        int idx = appendedInfo.IndexOf(vanillaLine, StringComparison.Ordinal);
        if (idx < 0)
        {
            return;
        }

        dsc.Remove(startLength + idx, vanillaLine.Length);
        dsc.Insert(startLength + idx, desiredLine);
    }

    /// <summary>
    /// Rotten contents always get a freshly built descriptor with fallback contents, so a stored
    /// descriptor never shows fresh-looking food. Otherwise the stored descriptor is used, and one
    /// is built only when none is stored. If the builder yields no mesh reference, vanilla
    /// rendering takes over.
    /// </summary>
    public override void OnBeforeRender(ICoreClientAPI capi, ItemStack itemstack, EnumItemRenderTarget target, ref ItemRenderInfo renderinfo)
    {
        if (mealMeshBuilder == null)
        {
            mealMeshBuilder = capi.ModLoader.GetModSystem<EsMealMeshBuilder>();
        }

        ItemStack[] contents = GetNonEmptyContents(capi.World, itemstack);
        EsVisualDescriptor visualDescriptor = MealMeshCache.ContentsRotten(contents)
            ? EsVisualSelector.BuildDescriptor(contents, convertRotten: true, fallbackContents: true)
            : ReadVisualDescriptor(itemstack) ?? EsVisualSelector.BuildDescriptor(contents, convertRotten: true, fallbackContents: false);

        MultiTextureMeshRef modelRef = mealMeshBuilder?.GetOrCreateMealInContainerMeshRef(this, visualDescriptor);
        if (modelRef != null)
        {
            renderinfo.ModelRef = modelRef;
            return;
        }

        base.OnBeforeRender(capi, itemstack, target, ref renderinfo);
    }

    /// <summary>
    /// Uses the same descriptor choice as OnBeforeRender to produce raw mesh data. Returns null on
    /// the server or for an empty slot, and falls back to the base mesh when the builder returns
    /// none.
    /// </summary>
    public override MeshData GenMesh(ItemSlot slot, ITextureAtlasAPI targetAtlas, BlockPos forBlockPos = null)
    {
        if (api is not ICoreClientAPI capi || slot?.Itemstack == null)
        {
            return null;
        }

        ItemStack itemstack = slot.Itemstack;
        if (mealMeshBuilder == null)
        {
            mealMeshBuilder = capi.ModLoader.GetModSystem<EsMealMeshBuilder>();
        }

        ItemStack[] contents = GetNonEmptyContents(capi.World, itemstack);
        EsVisualDescriptor visualDescriptor = MealMeshCache.ContentsRotten(contents)
            ? EsVisualSelector.BuildDescriptor(contents, convertRotten: true, fallbackContents: true)
            : ReadVisualDescriptor(itemstack) ?? EsVisualSelector.BuildDescriptor(contents, convertRotten: true, fallbackContents: false);

        MeshData generatedMesh = mealMeshBuilder?.GenMealInContainerMesh(this, visualDescriptor);
        return generatedMesh ?? base.GenMesh(slot, targetAtlas, forBlockPos);
    }

    /// <summary>
    /// Servings left are the caller's count minus what the base removed, floored at zero. For
    /// example, 1.0 remaining with 1.0 consumed gives 0 and no bonus, while 2.0 with 1.0 consumed
    /// applies it. The bonus attributes are read from the slot's stack after the base call has run.
    /// </summary>
    public override float Consume(IWorldAccessor world, IPlayer eatingPlayer, ItemSlot inSlot, ItemStack[] contentStacks, float remainingServings, bool mulwithStackSize)
    {
        float consumed = base.Consume(world, eatingPlayer, inSlot, contentStacks, remainingServings, mulwithStackSize);
        float servingsLeft = Math.Max(0f, remainingServings - consumed);

        if (servingsLeft <= 0f)
        {
            return consumed;
        }

        ApplyStewBonusesOnConsume(eatingPlayer, inSlot?.Itemstack);
        return consumed;
    }

    /// <summary>
    /// Runs only on the server, so stat changes and chat messages happen once. A bowl with no
    /// positive warmth and a hunger bonus within 0.0001 of zero does nothing.
    /// </summary>
    private void ApplyStewBonusesOnConsume(IPlayer eatingPlayer, ItemStack bowlStack)
    {
        if (api?.Side != EnumAppSide.Server)
        {
            return;
        }

        if (eatingPlayer?.Entity == null || bowlStack?.Attributes == null)
        {
            return;
        }

        ITreeAttribute attrs = bowlStack.Attributes;
        float warmBonus = attrs.GetFloat(WarmBonusAttrKey, 0f);
        float hungerBonus = attrs.GetFloat(HungerRateBonusAttrKey, 0f);
        int hungerDurationSec = attrs.GetInt(HungerRateDurationAttrKey, 0);

        if (warmBonus <= 0f && Math.Abs(hungerBonus) <= 0.0001f)
        {
            return;
        }

        EntityPlayer entity = eatingPlayer.Entity;
        if (entity == null)
        {
            return;
        }

        if (warmBonus > 0f)
        {
            EntityBehaviorBodyTemperature bodyTemp = entity.GetBehavior<EntityBehaviorBodyTemperature>();
            if (bodyTemp != null)
            {
                // Warmth is added straight to the current body temperature as a one-off change,
                // not as a timed modifier.
                bodyTemp.CurBodyTemperature += warmBonus;
            }

            ApplyWarmHudIndicator(entity, warmBonus);
        }

        // The hunger modifier needs both a non-zero bonus and a positive duration; a bonus with
        // duration 0 is not applied and is also left out of the chat message.
        if (Math.Abs(hungerBonus) > 0.0001f && hungerDurationSec > 0)
        {
            ApplyHungerRateBonus(entity, hungerBonus, hungerDurationSec);
        }

        NotifyPlayer(entity, BuildChatMessage(warmBonus, hungerBonus, hungerDurationSec));
    }

    /// <summary>
    /// Stores the bonus and an absolute wall-clock expiry in watched attributes. The delayed
    /// callback clears both only if the stored expiry has passed. So a second bowl eaten within 30
    /// seconds pushes the expiry forward, and the earlier callback leaves the newer entry in place.
    /// </summary>
    private void ApplyWarmHudIndicator(EntityPlayer entity, float warmBonus)
    {
        if (entity?.WatchedAttributes == null)
        {
            return;
        }

        ICoreServerAPI sapi = api as ICoreServerAPI;
        if (sapi == null)
        {
            return;
        }

        long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        long expiry = now + (WarmHudDurationSec * 1000L);
        entity.WatchedAttributes.SetFloat(WarmHudBonusAttrKey, warmBonus);
        entity.WatchedAttributes.SetLong(WarmHudExpiryAttrKey, expiry);

        sapi.World.RegisterCallback(_ =>
        {
            if (entity?.WatchedAttributes == null)
            {
                return;
            }

            long currentExpiry = entity.WatchedAttributes.GetLong(WarmHudExpiryAttrKey, 0L);
            if (DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() < currentExpiry)
            {
                return;
            }

            entity.WatchedAttributes.RemoveAttribute(WarmHudBonusAttrKey);
            entity.WatchedAttributes.RemoveAttribute(WarmHudExpiryAttrKey);
        }, WarmHudDurationSec * 1000);
    }

    /// <summary>
    /// Sets the hunger-rate stat under a fixed mod key, so a second bowl overwrites the value
    /// rather than stacking it. The duration is at least one second and is converted to
    /// milliseconds, e.g. 90 s gives 90000 ms. The callback removes the modifier and the expiry
    /// keys only once the latest stored expiry has passed, so an earlier timer does not cut short a
    /// later, longer bonus.
    /// </summary>
    private void ApplyHungerRateBonus(EntityPlayer entity, float hungerBonus, int durationSec)
    {
        if (entity?.Stats == null || entity.WatchedAttributes == null)
        {
            return;
        }

        ICoreServerAPI sapi = api as ICoreServerAPI;
        if (sapi == null)
        {
            return;
        }

        entity.Stats.Set(HungerRateStatKey, HungerRateModKey, hungerBonus, persistent: false);
        int durationMs = Math.Max(1, durationSec) * 1000;

        long now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        long expiry = now + durationMs;
        entity.WatchedAttributes.SetFloat(HungerHudBonusAttrKey, hungerBonus);
        entity.WatchedAttributes.SetLong(HungerHudExpiryAttrKey, expiry);

        sapi.World.RegisterCallback(_ =>
        {
            if (entity?.Stats == null || entity.WatchedAttributes == null)
            {
                return;
            }

            long currentExpiry = entity.WatchedAttributes.GetLong(HungerHudExpiryAttrKey, 0L);
            if (DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() < currentExpiry)
            {
                return;
            }

            entity.Stats.Remove(HungerRateStatKey, HungerRateModKey);
            entity.WatchedAttributes.RemoveAttribute(HungerHudBonusAttrKey);
            entity.WatchedAttributes.RemoveAttribute(HungerHudExpiryAttrKey);
        }, durationMs);
    }

    /// <summary>
    /// Builds one chat line from the same conditions used to apply the bonuses. The hunger value is
    /// shown as a percentage of the stored fraction, e.g. -0.25 prints as -25%. Returns null when
    /// nothing applies, which NotifyPlayer treats as no message.
    /// </summary>
    private string BuildChatMessage(float warmBonus, float hungerBonus, int durationSec)
    {
        List<string> parts = new List<string>();

        if (warmBonus > 0f)
        {
            parts.Add($"Warmth +{warmBonus:0.#} C");
        }

        if (Math.Abs(hungerBonus) > 0.0001f && durationSec > 0)
        {
            string duration = FormatDurationShort(durationSec);
            parts.Add($"Hunger rate {(hungerBonus * 100f):0.#}% ({duration})");
        }

        if (parts.Count == 0)
        {
            return null;
        }

        return $"Eternal Stew bonuses: {string.Join("; ", parts)}";
    }

    /// <summary>
    /// Under a minute prints seconds only; longer durations print minutes:seconds with two-digit
    /// seconds, e.g. 125 becomes 2:05.
    /// </summary>
    private static string FormatDurationShort(int durationSec)
    {
        if (durationSec <= 0)
        {
            return "0s";
        }

        if (durationSec < 60)
        {
            return $"{durationSec}s";
        }

        int minutes = durationSec / 60;
        int seconds = durationSec % 60;
        return $"{minutes}:{seconds:00}";
    }

    /// <summary>
    /// Sent only when the entity's player is a server player, into the info log chat group.
    /// </summary>
    private void NotifyPlayer(EntityPlayer eater, string message)
    {
        if (string.IsNullOrEmpty(message))
        {
            return;
        }

        IServerPlayer player = eater?.Player as IServerPlayer;
        if (player != null)
        {
            player.SendMessage(GlobalConstants.InfoLogChatGroup, message, EnumChatType.Notification);
        }
    }

}
