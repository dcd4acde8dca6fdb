using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using dravolor.src.common.particle;
using dravolor.src.system.enums;
using dravolor.src.system.traits;

namespace dravolor.src.common.block;

public class BlockMoonstoneRM : Block
{
    public static string NAME { get; } = "BlockMoonstoneRM";

    public MagicalTraitsRM MeditationInsightDiscovery;
    protected double MeditationInsightResearchTimer { get; set; }
    protected bool MeditationInsightResearchTimerSpawnParticles { get; set; }
    private readonly Dictionary<string, double> meditationTimersByPlayer = new Dictionary<string, double>();
    private readonly Dictionary<string, bool> meditationParticlesByPlayer = new Dictionary<string, bool>();

    private readonly ParticleSystemRM ParticleSystem = new ParticleSystemRM();

    public BlockMoonstoneRM()
    {
    }

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);

        ParticleSystem.InitEntityParticles();

        MeditationInsightResearchTimer = 0;
        MeditationInsightResearchTimerSpawnParticles = false;

        MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchmoonstone.ToString());
    }

    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
        var s1 = inSlot.Itemstack.Collectible.FirstCodePart(0);
        var s2 = inSlot.Itemstack.Collectible.FirstCodePart(1);


        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }

    public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
    {
        MeditationInsightResearchTimer = meditationTimersByPlayer.TryGetValue(byPlayer.PlayerUID, out double savedTimer) ? savedTimer : 0;
        MeditationInsightResearchTimerSpawnParticles = meditationParticlesByPlayer.TryGetValue(byPlayer.PlayerUID, out bool savedParticles) && savedParticles;
        if (byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-meditation-active_rm") == false)
        {
            MeditationInsightResearchTimer = 0;
            MeditationInsightResearchTimerSpawnParticles = false;
        }
        else
        {
            if (firstTick == true)
            {
                MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                MeditationInsightResearchTimerSpawnParticles = true;
            }

            if (MeditationInsightResearchTimer == 0)
            {
                MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                MeditationInsightResearchTimerSpawnParticles = true;
            }

            //particle spawning code
            ParticleSystem.BlockParticlesForMeditationInsightResearch(api.World, 1, true, -40,
                                                                      blockSel.Position.ToVec3d().AddCopy(0.5f, 0.5f, 0.5f),
                                            0, //colorred
                                            180, //colorblue
                                            180, //colorgreen
                                            120, //opacity
                                            0, //glowred
                                            50, //glowblue
                                            50, //glowgreen
                                            135, //glowopacity
                                            1.5f);
            if (MeditationInsightDiscovery.CheckIfTraitIsKnownForWorkbenchRecipe(byPlayer, MeditationInsightDiscovery.Trait) == false)
            {
                if (MeditationInsightResearchTimer + (DravoLor.config.MEDITATIONINSIGHT_RESEARCHTIME * 0.01) < byPlayer.Entity.World.Calendar.TotalHours)
                {
                    MeditationInsightDiscovery.AddMagicalTraitForResearchedMaxMana(byPlayer);
                }
            }
        }
        meditationTimersByPlayer[byPlayer.PlayerUID] = MeditationInsightResearchTimer;
        meditationParticlesByPlayer[byPlayer.PlayerUID] = MeditationInsightResearchTimerSpawnParticles;
    }
}
