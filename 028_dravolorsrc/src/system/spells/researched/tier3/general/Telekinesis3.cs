/*
 * Implements a spell that pulls dropped items and creatures near a targeted point to the caster.
 * While the cast is held, OnCastStep draws preview particles on any entity under the crosshair and
 * at the traced point. When the cast ends, the server gathers non-player entities within a config
 * radius of that point and moves up to a config-limited number of them onto the player's position.
 * The sound, completion particles and mana charge follow, whether or not anything was moved.
 */
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using dravolor.src.system.enums;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;

namespace dravolor.src.system.spells.researched.tier3.general
{
    // =============================
    // Class setup and constructor
    // =============================
    // The class "Telekinesis3" inherits SpellBase.
    public class Telekinesis3 : SpellBase
    {

        /// <summary>
        /// Tier, school, cost, cast time and range are set here and read from config once; the
        /// essence type is neutral, unlike the harvesting spell.
        /// </summary>
        public Telekinesis3() : base(ESpellNames.telekinesis3.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.general.ToString();
            ManaCost = DravoLor.configSpell.TELEKINESIS3_BASE_MANACOST;
            CastTime = DravoLor.configSpell.TELEKINESIS3_BASE_CASTTIME;
            Range = DravoLor.configSpell.TELEKINESIS3_BASE_RANGE;
            MoveWhileCasting = true;
            RunParticlesCasting = EParticleSpellEffects.castingneutral.ToString();
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");

        }

        /// <summary>
        /// Starting the cast does nothing; the work is split between OnCastStep and OnCastStop.
        /// </summary>
        public override void OnCastStart(
            ItemSlot itemslot,
            EntityAgent byEntity,
            BlockSelection blockSel,
            EntitySelection entitySel,
            bool firstEvent,
            ref EnumHandHandling handling,
            bool isspellscrollIn,
            bool inprismofmagnificationIn,
            bool inprismofduplicationIn)
        {
            // Nothing to see here
        }

        public override bool OnCastStep(
            float secondsUsed,
            ItemSlot slot,
            EntityAgent byEntity,
            BlockSelection blockSel,
            EntitySelection entitySel,
            bool isspellscrollIn,
            bool inprismofmagnificationIn,
            bool inprismofduplicationIn)
        {

            // keepCasting is never changed, so OnCastStep always returns false.
            bool keepCasting = false;
            // Cast is good to go
            if (byEntity as EntityPlayer is EntityPlayer playerin)
            {
                // Show destination point (ray trace)
                if (RayTraceDestinationSelectedEntityAgent(playerin, Range) != null)
                {
                    // When an entity is targeted, 10 small particles mark its position.
                    Vec3d destpos = RayTraceDestinationSelectedEntityAgent(playerin, Range).Pos.XYZ;
                    int lightradius = 150;
                    int particlestartsize = 150;
                    int particleendsize = 150;
                    int maxlife = 120;
                    TrySpawnParticlesEntitySelectionSphere(playerin, 10, false, 250, destpos, lightradius,
                        particlestartsize,
                        particleendsize,
                        maxlife,
                        55,
                        55,
                        55,
                        135,
                        .75f);
                }

                // The point preview is drawn separately, so an entity target can show both effects
                // at once.
                if (RayTraceDestination(playerin, Range) != null)
                {
                    Vec3d destpos = RayTraceDestination(playerin, Range);
                    int lightradius = 150;
                    int particlestartsize = 150;
                    int particleendsize = 150;
                    int maxlife = 120;
                    int r = 55;
                    int r2 = 55;
                    int g = 55;
                    int g2 = 35;
                    // how many of these to spawn
                    int amount = 2;
                    bool validblock = true;
                    TrySpawnParticlesEntitySelectionSphere(playerin, amount, validblock, 100, destpos, lightradius,
                        particlestartsize,
                        particleendsize,
                        maxlife,
                        r,
                        r2,
                        g,
                        g2,
                        .15f);
                }
            }


            // return false to not proceed
            return keepCasting;
        }

        public override void OnCastStop(
            float secondsUsed,
            ItemSlot slot,
            EntityAgent byEntity,
            BlockSelection blockSel,
            EntitySelection entitySel,
            bool isspellscrollIn,
            bool inprismofmagnificationIn,
            bool inprismofduplicationIn,
            float durationleftafterlogoutIn,
            bool applyAsInfiniteIn = false)
        {
            // Only players beyond here
            if (byEntity as EntityPlayer is EntityPlayer playerin)
            {
                // Get destination pos
                Vec3d destpos = RayTraceDestination(playerin, Range);
                // If server-side, then teleport!
                if (playerin.World.Side == EnumAppSide.Server)
                {
                    // Only the server moves entities; a null destination reaches ApplyItemTeleport
                    // and moves nothing.
                    ApplyItemTeleport(playerin, destpos);
                }
                if (playerin.World.Side == EnumAppSide.Server)
                {
                    // The sound plays at the caster, where the pulled entities arrive.
                    playerin.World.PlaySoundAt(
                        SoundAssetLocationSpellCastingSuccessful,
                        playerin.Pos.X,
                        playerin.Pos.Y,
                        playerin.Pos.Z,
                        null,
                        1.0f,
                        range: 16,
                        volume: 1.0f);
                }
                // Successful ray, reset
                if (RayTraceDestinationSelectedEntityAgent(playerin, Range) != null)
                {
                    // Both completion effects can fire in the same cast, one at the targeted
                    // entity and one at the targeted block.
                    Vec3d destentitypos = RayTraceDestinationSelectedEntityAgent(playerin, Range).Pos.XYZ;
                    int lightradius = 150;
                    int particlestartsize = 150;
                    int particleendsize = 150;
                    int maxlife = 120;
                    TrySpawnParticlesBlockPosCompletionSphere(playerin, 400, false, destentitypos, lightradius,
                        particlestartsize,
                        particleendsize,
                        maxlife,
                        55,
                        55,
                        55,
                        35,
                        6.75f
                        );
                }
                if (RayTraceDestinationSelectedBlockPosition(playerin, Range) != null)
                {
                    Vec3d destblockpos = RayTraceDestinationSelectedBlockPosition(playerin, Range).ToVec3d();
                    int lightradius = 150;
                    int particlestartsize = 150;
                    int particleendsize = 150;
                    int maxlife = 120;
                    TrySpawnParticlesBlockPosCompletionSphere(playerin, 400, false, destblockpos, lightradius,
                        particlestartsize,
                        particleendsize,
                        maxlife,
                        55,
                        55,
                        55,
                        35,
                        6.75f
                        );
                }
                // Deduct mana points here, account for infinite
                ConsumeManaForSpell(playerin, Id, isspellscrollIn);

            }
        }

        public override bool OnCastCancel(
            float secondsUsed,
            ItemSlot slot,
            EntityAgent byEntity,
            BlockSelection blockSel,
            EntitySelection entitySel,
            EnumItemUseCancelReason cancelReason, 
            bool isspellscrollIn,
            bool inprismofmagnificationIn,
            bool inprismofduplicationIn)
        {
            // Nothing needs to happen here - return true to proceed
            return true;
        }

        /// <summary>
        /// Moves entities found around blockSel onto the player's position, stopping once the
        /// config limit has been reached.
        /// </summary>
        protected void ApplyItemTeleport(EntityPlayer playerIn, Vec3d blockSel)
        {
            int amt = 0;
            // For example, with a limit of 5 and 8 entities found, the first 5 in the returned
            // order are moved and the loop then breaks. A limit of 0 moves nothing.
            int maxamt = DravoLor.configSpell.TELEKINESIS3_BASE_MAXENTITIES;
            //for items and entities only
            if (blockSel != null)
            {
                // Entities are handled in the order GetEntitiesAround returns them; that order
                // decides which ones are moved when more are found than the limit allows.
                foreach (Entity i in AOEGetAllEntityItems(playerIn, blockSel))
                {
                    //apply amount targetted limit here
                    if (amt < maxamt)
                    {
                        //move entity to player regardless of collision
                        i.Pos.SetPos(playerIn.Pos);
                        amt++;
                    }
                    else
                        break;
                }
            }
        }

        /// <summary>
        /// Searches with the same config reach horizontally and vertically around posIn.
        /// </summary>
        protected Entity[] AOEGetAllEntityItems(EntityAgent entityIn, Vec3d posIn)
        {
            float radius = DravoLor.configSpell.TELEKINESIS3_BASE_MAXREACH;
            // Because of the e != null term, the filter admits every non-null entity that is not a
            // player, so creatures are pulled as well as dropped items.
            return entityIn.World.GetEntitiesAround(posIn, radius, radius, (Entity e) => (e is EntityItem || e != null) && !(e is EntityPlayer));
        }
    }
}
