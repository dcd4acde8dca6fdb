/*
 * Connects the xSkills Forestry skill to the logging mod by assigning four static callbacks that
 * adjust log yield, resin capacity, stick yield and bonus sapling chance. On server start it looks
 * up the forestry skill. If the skill is missing, no callback is installed, so every callback can
 * rely on _forestry being set. Each callback returns the unmodified result when the player has no
 * tier in its ability. Dispose resets all four callbacks to null.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace LoggingXSkillsCompatMod;

public class Core : ModSystem
{
    private XSkills.Forestry? _forestry;
    private ICoreServerAPI? _sapi;

    public override void StartServerSide(ICoreServerAPI api)
    {
        _sapi = api;
        _forestry = XLib.XLeveling.XLeveling.Instance(api)?.GetSkill("forestry") as XSkills.Forestry;
        if (_forestry == null)
        {
            api.Logger.Warning("[LoggingXSkillsCompat] Could not find xSkills Forestry skill — compat hooks not installed.");
            return;
        }
        LoggingMod.FellingListener.LogYieldModifier = LogYieldModifier;
        LoggingMod.FellingListener.ResinCapacityModifier = ResinCapacityModifier;
        LoggingMod.BlockTreeTrunk.StickYieldModifier = StickYieldModifier;
        LoggingMod.BlockTreeTrunk.BonusSaplingRoll = BonusSaplingRoll;
        api.Logger.Notification("[LoggingXSkillsCompat] Hooks installed.");
    }

    private int LogYieldModifier(IServerPlayer byPlayer, int baseLogCount)
    {
        var forestry = _forestry!;
        // A player without a PlayerSkillSet behavior gives a null skill and gets the base count.
        var skill = byPlayer.Entity.GetBehavior<XLib.XLeveling.PlayerSkillSet>()?[forestry.Id];
        var lumberjack = skill?[forestry.LumberjackId];
        if (lumberjack == null || lumberjack.Tier <= 0) return baseLogCount;
        // The ability value is a percentage. For example, 10 logs with a value of 20 gives 10 ×
        // 1.2 = 12. Math.Round rounds halves to even, so 2.5 becomes 2.
        float bonus = lumberjack.Ability.ValuesPerTier >= 3 ? lumberjack.SkillDependentValue(0) * 0.01f : lumberjack.Value(0, 0) * 0.01f;
        return (int)Math.Round(baseLogCount * (1f + bonus));
    }

    private float ResinCapacityModifier(IServerPlayer byPlayer, string resolvedWood, int batchLogCount, float mlPerLog, float baseResinMaxMl)
    {
        var forestry = _forestry!;
        var skill = byPlayer.Entity.GetBehavior<XLib.XLeveling.PlayerSkillSet>()?[forestry.Id];
        var resinFarmer = skill?[forestry.ResinFarmerId];
        var resinExtractor = skill?[forestry.ResinExtractor];
        float pctFarmer = resinFarmer != null && resinFarmer.Tier > 0 ? resinFarmer.Value(0, 0) * 0.01f : 0f;

        bool isFruitWood = resolvedWood is "pine" or "acacia";
        // Pine and acacia keep the caller's base maximum and are scaled by the farmer bonus only.
        if (isFruitWood) return baseResinMaxMl * (1f + pctFarmer);

        float pctExtractor = resinExtractor != null && resinExtractor.Tier > 0 ? resinExtractor.Value(0, 0) * 0.01f : 0f;
        // Other woods ignore baseResinMaxMl and rebuild the amount from the batch. For example, 4
        // logs × 50 ml is 200, then +10% farmer gives 220, then +20% extractor gives 264.
        float baseBatch = mlPerLog * batchLogCount;
        float boostedBatch = baseBatch * (1f + pctFarmer);
        return boostedBatch * (1f + pctExtractor);
    }

    private int StickYieldModifier(IPlayer byPlayer, int baseStickCount)
    {
        var forestry = _forestry!;
        var skill = byPlayer.Entity.GetBehavior<XLib.XLeveling.PlayerSkillSet>()?[forestry.Id];
        var moreLadders = skill?[forestry.MoreLaddersId];
        if (moreLadders == null || moreLadders.Tier <= 0) return baseStickCount;
        // Unlike log yield, this value is used directly as a fraction with no 0.01 scaling.
        float bonusFraction = moreLadders.SkillDependentFValue(0);
        return (int)Math.Round(baseStickCount * (1f + bonusFraction));
    }

    private bool BonusSaplingRoll(IPlayer byPlayer)
    {
        var forestry = _forestry!;
        var skill = byPlayer.Entity.GetBehavior<XLib.XLeveling.PlayerSkillSet>()?[forestry.Id];
        var afforestation = skill?[forestry.AfforestationId];
        if (afforestation == null || afforestation.Tier <= 0) return false;
        // FValue(0) acts as a probability: 0.1 gives a 10% chance, since NextDouble returns values
        // in [0, 1).
        return _sapi!.World.Rand.NextDouble() < afforestation.FValue(0);
    }

    public override void Dispose()
    {
        // Clearing the static hooks stops them referring to this instance after it is disposed.
        LoggingMod.FellingListener.LogYieldModifier = null;
        LoggingMod.FellingListener.ResinCapacityModifier = null;
        LoggingMod.BlockTreeTrunk.StickYieldModifier = null;
        LoggingMod.BlockTreeTrunk.BonusSaplingRoll = null;
    }
}
