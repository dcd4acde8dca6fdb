/*
 * Teleports the caster a short random distance onto the surface, but only when the caster stands
 * at or above the rain-map height of their own column. A random X and Z are picked in a square of
 * half-width Range around the player. The new Y is the rain-map height there plus one, so the
 * player lands on top of the highest rain-blocking block. After a successful jump it starts a
 * three-second particle effect, shows a message, plays a sound from the server side and charges
 * mana. Underground it only shows a failure message and charges nothing.
 */
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using SpellBase = dravolor.src.system.abstracts.SpellBase;
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier2.incantation;
// It will teleport above ground to the random selected location (Y pos = get rain height) (Distance config)
public class ShadowStep1 : SpellBase
{
    /// <summary>
    /// Unlike the buff spells, this sets Range from config and has no duration or stats, since the
    /// effect is instant.
    /// </summary>
    public ShadowStep1() : base(ESpellNames.shadowstep1.ToString())
    {
        Tier = 2;
        EssenceType = ESpellEssenceType.dark.ToString();
        School = ESpellSchool.incantation.ToString();
        ManaCost = DravoLor.configSpell.SHADOWSTEP1_BASE_MANACOST;
        CastTime = DravoLor.configSpell.SHADOWSTEP1_BASE_CASTTIME;
        Range = DravoLor.configSpell.SHADOWSTEP1_BASE_RANGE;
        RunParticlesCasting = EParticleSpellEffects.castingdark.ToString();
        SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
    }

    public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
    }

    public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        // Return true if step processing should continue, false if it should stop.
        return false;
    }

    public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
    {
        if (byEntity is EntityPlayer entityplayer)
        {
            // Random pick at random X and Z values within Range distance.
            ICachingBlockAccessor blockAccessor = entityplayer.World.GetCachingBlockAccessor(false, false); // Used for faster block operations
            // Only the X and Z of these corners are used. Random.Next excludes its upper bound, so
            // with the player at X 100 and Range 10 the chosen x lies between 90 and 109.
            BlockPos blockposMin = entityplayer.Pos.AsBlockPos.AddCopy(-(int)Range, 0, -(int)Range);
            BlockPos blockposMax = entityplayer.Pos.AsBlockPos.AddCopy((int)Range, 0, (int)Range);
            int x = entityplayer.World.Rand.Next(blockposMin.X, blockposMax.X);
            int z = entityplayer.World.Rand.Next(blockposMin.Z, blockposMax.Z);
            // Y is 0 because only the column matters for the rain-map lookup.
            BlockPos blockposSelected = new BlockPos(x, 0, z);


            // Check that the player is not below the rain height map (must be above ground).
            if (!(entityplayer.World.BlockAccessor.GetRainMapHeightAt(entityplayer.Pos.AsBlockPos) > entityplayer.Pos.AsBlockPos.Y))
            {
                // Spawns player above ground of random selected location.
                entityplayer.TeleportToDouble(x + 0.5, entityplayer.World.BlockAccessor.GetRainMapHeightAt(blockposSelected) + 1, z + 0.5, null);


                // Activates the spells particle effect for a set duration.
                StatusEffects.StartTemporaryParticleEffect(entityplayer, Id, 3f);

                // Displays a popup ingame to the player.
                PlayerMessageGeneric(entityplayer, "msg-world-startspelleffect-shadowstep1");

                // Code that only runs on the server side. (Determined by checking client side or not).
                if (entityplayer.World.Side.IsServer())
                {
                    // Plays sound effect upon use of spell.
                    entityplayer.World.PlaySoundAt(new AssetLocation("dravolor:sounds/effects/instant-transmission.ogg"), entityplayer.Pos.X, entityplayer.Pos.Y, entityplayer.Pos.Z, null, 1f, 8f);
                }

                // Consumes mana for the spell use based on mana cost.
                ConsumeManaForSpell(entityplayer, Id, isspellscrollIn);
            }
            else
            {
                // No teleport, effect or mana cost happens on this branch.
                PlayerMessageGeneric(byEntity as EntityPlayer, "msg-world-failedmustbeaboveground");
            }
        }
    }

    public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        return true;
    }

    /// <summary>
    /// Returns the block at the entity's whole-block position raised by pointonhitboxY; with the
    /// entity at Y 64 and an offset of 2 it reads the block at Y 66. It goes through the world's
    /// live block accessor rather than a caching one.
    /// </summary>
    public Block SearchBlocksAbovePlayer(Entity parEntity, int pointonhitboxY)
    {
        Block block = parEntity.World.BlockAccessor.GetBlock(new BlockPos(parEntity.Pos.XYZInt.X, parEntity.Pos.XYZInt.Y + pointonhitboxY, parEntity.Pos.XYZInt.Z));

        return block;
    }
}
