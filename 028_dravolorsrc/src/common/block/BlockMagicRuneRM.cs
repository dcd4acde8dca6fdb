/*
 * Builds a rune block that adds a code-based tooltip and reports a fixed colour. On the client it
 * asks for particle ticks on every position. Only variants whose code contains -temporal use those
 * ticks to spawn sparkle particles with a slightly randomised colour.
 */
using System;
using System.Linq;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using dravolor.src.common.particle;
using dravolor.src.system.enums;

namespace dravolor.src.common.block;

public class BlockMagicRuneRM : Block
{
    public static string NAME { get; } = "BlockMagicRuneRM";

    private readonly ParticleSystemRM ParticleSystem = new ParticleSystemRM();

    public BlockMagicRuneRM()
    {
    }

    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        var s1 = inSlot.Itemstack.Collectible.FirstCodePart(0);
        var s2 = inSlot.Itemstack.Collectible.FirstCodePart(1);
        // The tooltip key is built from the first two code parts, as in the generic block.
        dsc.AppendLine(Lang.Get("dravolor:tooltip-block-" + s1 + "-" + s2));
        dsc.AppendLine(Lang.Get(""));

        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }

    public override int GetColor(ICoreClientAPI capi, BlockPos pos)
    {
        var color = 0xFFFFFF;

        return color;
    }

    public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos,
        out bool isWindAffected)
    {
        var cldparticles = base.ShouldReceiveClientParticleTicks(world, player, pos, out _);
        isWindAffected = false;
        // Always asks for particle ticks and turns wind off, whatever the base call said.
        return true;
    }

    public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos,
        float windAffectednessAtPos, float secondsTicking)
    {
        // Runes without -temporal in their code path spawn nothing here and go straight on to the
        // base tick.
        if (Code.Path.Contains("-temporal"))
        {
            // Rand.Next(1) always gives 0. Blue ranges over 190 to 219 and alpha over 220 to 254,
            // so each sparkle varies slightly.
            var r = api.World.Rand.Next(1);
            var g = 255;
            var b = 190 + api.World.Rand.Next(30);
            var a = 220 + api.World.Rand.Next(35);
            ParticleSystem.SpawnParticleMagicRuneSparkle(manager, api.World, pos, r, g, b, a, 0.5f, 0);
        }

        base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
    }
}
