using dravolor.src.common.blockentity.station;
using dravolor.src.system;
using dravolor.src.system.enums;
using dravolor.src.system.traits;
using System.Text;
using Vintagestory.API;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;

namespace dravolor.src.common.block.station
{
    /// <summary>
    /// BlockStationMagitrixRM
    /// </summary>
    public class BlockStationMagitrixRM : BlockStationGenericRM
    {
        //=========================================================================
        //fields
        public static string NAME { get; } = "BlockStationMagitrixRM";

        //---------------------------------- unique fields -------------------------------

        /// <summary>
        /// the magic trait of the block
        /// </summary>
        public MagicalTraitsRM MeditationInsightDiscovery;

        //=========================================================================
        //constructor
        /// <summary>
        /// constructor
        /// </summary>
        public BlockStationMagitrixRM() : base()
        {

        }

        //=========================================================================
        //event handlers
        /// <summary>
        /// event called when block is loaded
        /// </summary>
        /// <param name="api"></param>
        public override void OnLoaded(ICoreAPI api)
        {
            // The base resets the same timer fields; they are set again here and the trait this
            // block grants is then created.
            base.OnLoaded(api);

            //fields
            MeditationInsightResearchTimer = 0.0;
            MeditationInsightResearchTimerSpawnParticles = false;
            // The trait is built from the enum name, so renaming that enum value changes the trait
            // that research grants.
            MeditationInsightDiscovery = new MagicalTraitsRM($"{EMagicalTraits.researchmagitrix}");
        }

        /// <summary>
        /// event called when the players mouse hovers over the block
        /// </summary>
        /// <param name="inSlot"></param>
        /// <param name="dsc"></param>
        /// <param name="world"></param>
        /// <param name="withDebugInfo"></param>
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            // Only the first part, the class, picks the tooltip key, so every variant of this
            // class shares one text.
            string blockClass = inSlot.Itemstack.Collectible.FirstCodePart(0);
            string blockType = inSlot.Itemstack.Collectible.FirstCodePart(1);

            //show tooltip text unless the player has already achieved to unlock magic
            if (capi.World.Player.Entity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && capi.World.Player.Entity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly))
            {
                dsc.AppendLine(Lang.Get($"dravolor:tooltip-block-{blockClass}-1"));
            }
            else
            {
                // Shown when the attribute is missing or false.
                dsc.AppendLine(Lang.Get($"dravolor:msg-world-thisisbeyondyourcomprehension"));
            }

            dsc.AppendLine(Lang.Get(""));
            dsc.AppendLine(Lang.Get($"dravolor:tooltip-block-ismagicstation"));
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        /// <summary>
        /// event called when the player walks into the block (ex. when walking through fluids)
        /// </summary>
        /// <param name="world"></param>
        /// <param name="entity"></param>
        /// <param name="pos"></param>
        public override void OnEntityInside(IWorldAccessor world, Entity entity, BlockPos pos)
        {
        }

        /// <summary>
        /// the player is looking at the block
        /// </summary>
        /// <param name="byPlayer"></param>
        /// <param name="blockSel"></param>
        /// <param name="firstTick"></param>
        public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
        {
            MeditationInsightResearchTimer = meditationTimersByPlayer.TryGetValue(byPlayer.PlayerUID, out double savedTimer) ? savedTimer : 0;
            MeditationInsightResearchTimerSpawnParticles = meditationParticlesByPlayer.TryGetValue(byPlayer.PlayerUID, out bool savedParticles) && savedParticles;
            //check that the player is meditating
            if (!byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-meditation-active_rm", false))
            {
                //reset timer data to zero
                MeditationInsightResearchTimer = 0.0;
                // Looking away from meditation clears progress, so research needs unbroken
                // meditation while looking at the block.
                MeditationInsightResearchTimerSpawnParticles = false;
                meditationTimersByPlayer.Remove(byPlayer.PlayerUID);
                meditationParticlesByPlayer.Remove(byPlayer.PlayerUID);
                // Returning early means non-meditating players never reach the trait check or the
                // particles.
                return;
            }

            //get data for research progress
            if (firstTick)
            {
                // The start is recorded in game hours, not real time, so the research length
                // follows the game calendar speed.
                this.MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                this.MeditationInsightResearchTimerSpawnParticles = true;
            }

            //some sort of error checking
            if(MeditationInsightResearchTimer == 0)
            {
                // Also restarts the timer when a reset left it at zero while the block is still
                // being looked at.
                this.MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                this.MeditationInsightResearchTimerSpawnParticles = true;
            }

            //check if the player already has the trait discovered
            if (!MeditationInsightDiscovery.CheckIfTraitIsKnownForWorkbenchRecipe(byPlayer, MeditationInsightDiscovery.Trait))
            {
                //spawn client particles
                if (byPlayer.Entity.World.Side.IsClient() && blockSel != null && MeditationInsightResearchTimerSpawnParticles)
                {
                    // Cleared before sending so the effect packet goes out once per start of
                    // research, not on every tick.
                    MeditationInsightResearchTimerSpawnParticles = false;
                    //spawn particles
                    RMHelpers.SendPacketSpellEffectBlockPos(byPlayer.Entity.World, blockSel.Position, 5, $"{EParticleSpellEffects.meditationinsight}");
                }

                //check if the research timer is done
                if (MeditationInsightResearchTimer + (DravoLor.config.MEDITATIONINSIGHT_RESEARCHTIME * 0.01) < byPlayer.Entity.World.Calendar.TotalHours)
                {
                    //add the trait to the player
                    MeditationInsightDiscovery.AddMagicalTraitForResearchedMaxMana(byPlayer, true, 0);
                }
            }
            meditationTimersByPlayer[byPlayer.PlayerUID] = MeditationInsightResearchTimer;
            meditationParticlesByPlayer[byPlayer.PlayerUID] = MeditationInsightResearchTimerSpawnParticles;
        }

        /// <summary>
        /// get's the color for the selection box
        /// </summary>
        /// <param name="capi"></param>
        /// <param name="pos"></param>
        /// <returns></returns>
        public override Vec4f GetSelectionColor(ICoreClientAPI capi, BlockPos pos)
        {
            return new Vec4f(0, 0, 0, 1);
        }

        /// <summary>
        /// this is always called when a block near it changes
        /// </summary>
        /// <param name="world"></param>
        /// <param name="pos"></param>
        /// <param name="neibpos"></param>
        public override void OnNeighbourBlockChange(IWorldAccessor world, BlockPos pos, BlockPos neibpos)
        {
            base.OnNeighbourBlockChange(world, pos, neibpos);
        }

        /// <summary>
        /// is called when an entitiy collides with the block - ex. walking across rocks or water collision
        /// </summary>
        /// <param name="world"></param>
        /// <param name="entity"></param>
        /// <param name="pos"></param>
        /// <param name="facing"></param>
        /// <param name="collideSpeed"></param>
        /// <param name="isImpact"></param>
        public override void OnEntityCollide(IWorldAccessor world, Entity entity, BlockPos pos, BlockFacing facing, Vec3d collideSpeed, bool isImpact)
        {
            base.OnEntityCollide(world, entity, pos, facing, collideSpeed, isImpact);
        }

        /// <summary>
        /// consumes 1 ingredient for crafting the block
        /// </summary>
        /// <param name="slots"></param>
        /// <param name="outputSlot"></param>
        /// <param name="matchingRecipe"></param>
        /// <returns></returns>
        public override bool ConsumeCraftingIngredients(ItemSlot[] slots, ItemSlot outputSlot, IRecipeBase matchingRecipe)
        {
            // Crafting this block only triggers the achievement; false reports the ingredients as
            // not consumed.
            RMHelpers.SendPacketPlayerMagicalAchievementUnlock(api.World, EAchievementTriggers.achievementspellduplication.ToString(), true); //achievement
            //signal that the crafting was not successful
            return false;
        }

        /// <summary>
        /// on inventory block collected achievement
        /// </summary>
        /// <param name="stack"></param>
        /// <param name="entity"></param>
        public override void OnCollected(ItemStack stack, Entity entity)
        {
            // This overrides the base collect handling, so picking up the block only sends the
            // achievement.
            RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(api.World, entity, EAchievementTriggers.achievementspellduplication.ToString(), true);
        }

        /// <summary>
        /// event to determine if particles should be emitted
        /// </summary>
        /// <param name="world"></param>
        /// <param name="player"></param>
        /// <param name="pos"></param>
        /// <param name="isWindAffected"></param>
        /// <returns></returns>
        public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
        {
            // Ticks are always requested, whatever the base reports.
            base.ShouldReceiveClientParticleTicks(world, player, pos, out _);
            isWindAffected = false;
            return true;
        }

        /// <summary>
        /// event to emitk the particles
        /// </summary>
        /// <param name="manager"></param>
        /// <param name="pos"></param>
        /// <param name="windAffectednessAtPos"></param>
        /// <param name="secondsTicking"></param>
        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
        }
    }
}
