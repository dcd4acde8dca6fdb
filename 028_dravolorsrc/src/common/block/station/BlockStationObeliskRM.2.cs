/*
 * Defines an essence-providing station block that reacts while a player meditates and looks at it.
 * After a configured span of game hours, it grants the research trait held in
 * MeditationInsightDiscovery, and it sends one particle effect packet each time the timer starts.
 * OnLoaded builds that trait object and resets the timer fields, which OnBeingLookedAt then reads
 * and writes on every look tick. The client particle hook reads the station's block entity and
 * shows rune and processing effects from its state.
 */
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.Server;
using dravolor.src;
using dravolor.src.common.blockentity;
using dravolor.src.common.blockentity.station;
using dravolor.src.common.item.armor;
using dravolor.src.common.item.toolandweapon;
using dravolor.src.GUI;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.traits;

namespace dravolor.src.common.block.station
{
  public class BlockStationObeliskRM : BlockStationGenericRM, ITexPositionSource
  {
    public static new string NAME { get; } = "BlockStationObeliskRM";
    public MagicalTraitsRM MeditationInsightDiscovery;
    public Size2i AtlasSize { get; set; }
    ITexPositionSource tmpTextureSource;
    string curmatwoodside;
    string curmatwoodtop;
    string curmatwoodlegs;
    string curmattopcloth;
    string curmatsidecloth;
    /// <summary>
    /// Forwards texture lookups to tmpTextureSource, swapping the five slot codes for the matching
    /// curmat field. For example, "woodtop" returns tmpTextureSource[curmatwoodtop], while any
    /// other code is looked up unchanged.
    /// </summary>
    public TextureAtlasPosition this[string textureCode]
    {
      get
      {
        if (textureCode == "woodside") return tmpTextureSource[curmatwoodside];
        if (textureCode == "woodtop") return tmpTextureSource[curmatwoodtop];
        if (textureCode == "woodlegs") return tmpTextureSource[curmatwoodlegs];
        if (textureCode == "topcloth") return tmpTextureSource[curmattopcloth];
        if (textureCode == "sidecloth") return tmpTextureSource[curmatsidecloth];


        return tmpTextureSource[textureCode];
      }
    }
    public BlockStationObeliskRM() : base() { }

    public override void OnLoaded(ICoreAPI api)
    {
      base.OnLoaded(api);
      // Block stats
      IsEssenceProvider = true;

      // Zero means no running timer, which OnBeingLookedAt checks to start one.
      MeditationInsightResearchTimer = 0;
      MeditationInsightResearchTimerSpawnParticles = false;
      // Its Trait value is what OnBeingLookedAt tests for and grants.
      MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researchobelisk.ToString());
    }
    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
    {
      // The first code part picks the tooltip key, so a code path starting with "obelisk" reads
      // "dravolor:tooltip-block-obelisk-1".
      string blockType = inSlot.Itemstack.Collectible.FirstCodePart();
      // The unlocked text needs the attribute both present and true; a missing attribute and a
      // false one give the same message.
      if (capi.World.Player.Entity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly))
      {
        if (capi.World.Player.Entity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))
          dsc.AppendLine(Lang.Get("dravolor:tooltip-block-" + blockType + "-1"));
        else
          dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
      }
      else
      {
        dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
      }
      // The blank line and the essence generator note follow either branch, before the base class
      // adds its lines.
      dsc.AppendLine(Lang.Get(""));
      dsc.AppendLine(Lang.Get("dravolor:tooltip-block-isessencegenerator"));
      base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }
    public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
    {
      return base.OnBlockInteractStart(world, byPlayer, blockSel);
    }
    public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1f)
    {
      return base.GetDrops(world, pos, byPlayer, dropQuantityMultiplier);
    }
    /// <summary>
    /// Runs on each look tick. The timer only moves toward a grant while the meditation flag is
    /// set, and it is zeroed on any tick where the flag is not set.
    /// </summary>
    public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
    {
      // client side only data
      if (!byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-meditation-active_rm"))
      {
        MeditationInsightResearchTimer = 0;
        MeditationInsightResearchTimerSpawnParticles = false;
      }
      if (byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-meditation-active_rm"))
      {
        if (firstTick == true)
        {
          MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
          MeditationInsightResearchTimerSpawnParticles = true;
        }
        // Covers meditation that begins after the look started: the reset above left the timer at
        // zero, firstTick is already past, and the timer still needs a start value.
        if (MeditationInsightResearchTimer == 0)
        {
          MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
          MeditationInsightResearchTimerSpawnParticles = true;
        }
        // Once the player knows the trait, nothing more happens here, so grants and particles
        // stop.
        if (!MeditationInsightDiscovery.CheckIfTraitIsKnownForWorkbenchRecipe(byPlayer, MeditationInsightDiscovery.Trait))
        {
          // cant have custom packets in blocks, ugh
          if (byPlayer.Entity.World.Side.IsClient() && blockSel != null)
          {
            // Clearing the flag sends the effect packet once per timer start instead of on every
            // tick.
            if (MeditationInsightResearchTimerSpawnParticles)
            {
              MeditationInsightResearchTimerSpawnParticles = false;
              RMHelpers.SendPacketSpellEffectBlockPos(byPlayer.Entity.World, blockSel.Position, 5, EParticleSpellEffects.meditationinsight.ToString());
            }
          }
          // The config value is scaled by 0.01 into game hours. With
          // MEDITATIONINSIGHT_RESEARCHTIME at 50, a timer started at TotalHours 100.0 grants the
          // trait once TotalHours passes 100.5.
          if (MeditationInsightResearchTimer + (DravoLor.config.MEDITATIONINSIGHT_RESEARCHTIME * 0.01) < byPlayer.Entity.World.Calendar.TotalHours)
          {
            MeditationInsightDiscovery.AddMagicalTraitForResearchedMaxMana(byPlayer, true);
          }
        }
      }
    }


    // simple way to make blocks a different color on the eyes of the player ie: colorblindness
    public override int GetColor(ICoreClientAPI capi, BlockPos pos)
    {
      // Two fixed colour values; the second is used when colorblind mode is on in config.
      int output = 1538548;
      if (DravoLor.config.COLORBLIND_MODE)
        output = 2793983;

      return output;
    }
    public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
    {
      // Ticks are requested for every position and player and are never wind affected.
      isWindAffected = false;
      return true;
    }
    public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
    {
      // A missing or different block entity at pos skips all effects, but the base tick still
      // runs.
      BlockEntityStationObeliskRM be = manager.BlockAccess.GetBlockEntity(pos) as BlockEntityStationObeliskRM;
      if (be != null)
      {
        float scale = 0.15f;
        // A rune upgrade puts neutral nexus particles on all eight horizontal neighbours: the four
        // diagonals, then the four sides. Only the first call passes true.
        if (be.CurrentUpgradeRunes == true)
        {
          ParticlesRM.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(-1, 0, 1), true, scale, "onrequiresessenceneutral");
          ParticlesRM.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(1, 0, -1), false, scale, "onrequiresessenceneutral");
          ParticlesRM.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(-1, 0, -1), false, scale, "onrequiresessenceneutral");
          ParticlesRM.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(1, 0, 1), false, scale, "onrequiresessenceneutral");
          ParticlesRM.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(1, 0, 0), false, scale, "onrequiresessenceneutral");
          ParticlesRM.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(0, 0, 1), false, scale, "onrequiresessenceneutral");
          ParticlesRM.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(-1, 0, 0), false, scale, "onrequiresessenceneutral");
          ParticlesRM.SpawnParticleNexusOn(manager, api.World, pos.AddCopy(0, 0, -1), false, scale, "onrequiresessenceneutral");
        }
        // Processing particles appear on the obelisk itself while any processing time remains.
        if (be.EssenceProcessingTimeCurrent > 0)
        {
          ParticlesRM.SpawnParticleNexusNeutralProcessing(manager, api.World, pos, false, 0.7f);
        }
      }
      base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
    }
  }
}
