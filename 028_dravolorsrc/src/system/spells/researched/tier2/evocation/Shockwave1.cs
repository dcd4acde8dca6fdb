/*
 * Pushes nearby creatures away from the caster. While the cast is held, OnCastStep surrounds the
 * player with a particle sphere. On release, OnCastStop plays the launch and completion sounds and
 * collects the entities within 4 blocks. On the server, it gives up to ten damageable ones a
 * knockback heading and a velocity pointing away from the caster. Mana is then charged even if
 * nothing was in range.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier2.evocation;

/// <summary>
/// The area radius is not a config value; it is the 4 passed to AOEGetAllEntities in OnCastStop.
/// </summary>
public class Shockwave1 : SpellBase
{
    public Shockwave1() : base(ESpellNames.shockwave1.ToString())
    {
        Tier = 2;
        EssenceType = ESpellEssenceType.light.ToString();
        School = ESpellSchool.evocation.ToString();
        ManaCost = DravoLor.configSpell.SHOCKWAVE1_BASE_MANACOST;
        CastTime = DravoLor.configSpell.SHOCKWAVE1_BASE_CASTTIME;
        Duration = DravoLor.configSpell.SHOCKWAVE1_BASE_DURATION;
        Damage = DravoLor.configSpell.SHOCKWAVE1_BASE_DAMAGE;
        MoveWhileCasting = true;
        RunParticlesCasting = EParticleSpellEffects.castinglight.ToString();
        SoundAssetLocationSpellCastingSuccessful = new AssetLocation($"{ModAPI.Domain}:sounds/effects/castcomplete-{School.ToLower()}.ogg");
    }

    public override void OnCastStart(
        ItemSlot itemslot,
        EntityAgent byEntity,
        BlockSelection blockSel,
        EntitySelection entitySel,
        bool firstEvent,
        ref EnumHandHandling handling,
        bool isspellscrollIn,
        bool inprismofmagnificationIn,
        bool inprismofduplicationIn
    ) { }

    /// <summary>
    /// Draws the area effect around the caster on every step while the cast is held; it writes no
    /// game state.
    /// </summary>
    public override bool OnCastStep(
        float secondsUsed,
        ItemSlot slot,
        EntityAgent byEntity,
        BlockSelection blockSel,
        EntitySelection entitySel,
        bool isspellscrollIn,
        bool inprismofmagnificationIn,
        bool inprismofduplicationIn
    )
    {
        if (byEntity is EntityPlayer player)
        {
            //Get player entity pos
            Vec3d playerPos = player.Pos.XYZ.AddCopy(0, 0, 0);

            //Define red color
            int color_r = 150;
            int color_g = 0;
            int color_b = 0;
            int color_a = 220;

            // The sphere is rebuilt from the player's current position on each step, so it follows
            // the caster as they move.
            TrySpawnParticlesEntityCompletionSphere(player,
                                                4,
                                                false,
                                                playerPos,
                                                color_r,
                                                color_g,
                                                color_b,
                                                color_a,
                                                125,
                                                155,
                                                5,
                                                35,
                                                2.5f);
        }

        return false;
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
        bool applyAsInfiniteIn = false
    )
    {
        // Non-player casters push nothing and spend no mana.
        if (byEntity is EntityPlayer player)
        {
            // The caster is passed as the dual-call player, so they do not hear the launch sound
            // twice when this runs on both sides.
            IPlayer dualCallPlayer = player?.World.PlayerByUid(player.PlayerUID);
            player?.World.PlaySoundAt(new AssetLocation($"{ModAPI.Domain}:sounds/energyball-bounce"),
                                            player,
                                            dualCallPlayer,
                                            false,
                                            8);

            // The completion sound is issued only by the server.
            if (player.World.Side.IsServer())
            {
                player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful,
                                                        player.Pos.X,
                                                        player.Pos.Y,
                                                        player.Pos.Z,
                                                        null,
                                                        1,
                                                        16,
                                                        0.5f);
            }


            //Init maximum hits
            int maximumhits = 0;

            //Define max amount of maximuthits
            int maxhitentity = 10;

            //Get all entities within the AOE
            foreach (Entity entity in AOEGetAllEntities(player, player.Pos.XYZ, 4f))
            {
                //Ignore own player
                if (entity.EntityId == player.EntityId)
                {
                    // The caster is inside its own area and is skipped by id before the cap is
                    // checked, so it never uses up one of the ten hits.
                    continue;
                }


                //Only if maximuhits are below defined limit  
                if (maximumhits < maxhitentity)
                {
                    // The cap counts only entities that are actually pushed, and only on the
                    // server. On the client the counter stays 0, so the loop visits every entity
                    // without effect. After ten pushes, the next entity reaches the break.
                    if (player.World.Side.IsServer())
                    {


                        //if entity can be damaged
                        if (CanDamageTarget(player, entity))
                        {

                            //Calculate distance
                            double distanceentity = entity.Pos.DistanceTo(player.Pos.XYZ);

                            //Clamp distance for strength for kb
                            float distanceentityclamped = GameMath.Clamp(10f - (float)distanceentity, 0, 5);


                            //Get normalized vector
                            Vec3d normalizedPos = (player.Pos.XYZ - entity.Pos.XYZ).Normalize();
                            // Y is overwritten after normalising, so the vector is no longer unit
                            // length and the upward part of the push is fixed whatever the height
                            // difference. Example: an entity 2 blocks east of the caster gives
                            // (-1, 0, 0), which becomes (-1, 0.7, 0).
                            normalizedPos.Y = 0.7f;

                            //Multipy normalized pos with a strenght   
                            float strenght = 3;

                            //Add knockback attributes
                            entity.WatchedAttributes.SetFloat("onHurtDir", (float)Math.Atan2(-normalizedPos.X, -normalizedPos.Z));
                            // The knockback direction is stored scaled by strenght (3), e.g. (3,
                            // 2.1, 0) for the entity east of the caster. onHurtDir above is the
                            // heading from atan2 of the vector's negated X and Z.
                            entity.WatchedAttributes.SetDouble("kbdirX", -(normalizedPos.X * strenght));
                            entity.WatchedAttributes.SetDouble("kbdirY", normalizedPos.Y * strenght);
                            entity.WatchedAttributes.SetDouble("kbdirZ", -(normalizedPos.Z * strenght));

                            // X and Z are negated so the velocity points from the caster toward
                            // the entity, that is away from the caster; Y is scaled by 0.1. For
                            // the entity 2 blocks east this sets the motion to (3, 0.21, 0),
                            // replacing its previous velocity.
                            entity.Pos.Motion.Set(-(normalizedPos.X * strenght),
                                                normalizedPos.Y * strenght * 0.1f,
                                                -(normalizedPos.Z * strenght));

                            //Increment counter for maximum hits
                            maximumhits = maximumhits + 1;
                        }
                    }
                }
                else
                {
                    // Leaves the loop as soon as the cap is reached instead of scanning the
                    // remaining entities.
                    break;
                }

            }

            //Consume mana from player
            ConsumeManaForSpell(player, Id, isspellscrollIn);
        }
    }

    /// <summary>
    /// Always returns true; nothing is set up before the cast is released.
    /// </summary>
    public override bool OnCastCancel(
        float secondsUsed,
        ItemSlot slot,
        EntityAgent byEntity,
        BlockSelection blockSel,
        EntitySelection entitySel,
        EnumItemUseCancelReason cancelReason,
        bool isspellscrollIn,
        bool inprismofmagnificationIn,
        bool inprismofduplicationIn
    )
    {
        return true;
    }
}
