/*
 * Sets up a timed neutral incantation buff whose mana cost, cast time, duration and stats come
 * from the spell config, then applies it when casting ends. While the cast is held, each step
 * ray-traces from the player over Range and, on a hit, draws two rust-coloured particle spheres at
 * that point. On stop the buff goes to the caster, or to a companion in the entity selection when
 * an earlier buff is being restored. Only a fresh cast plays the sound and spends mana. The apply
 * step works through the base class's shared dic and StatusEffects.
 */
using dravolor.src.common.entity;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using SpellBase = dravolor.src.system.abstracts.SpellBase;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier2.incantation;
public class LavaWalking1 : SpellBase
{
    /// <summary>
    /// Config values are copied once here, so a later config change only reaches spell instances
    /// built after it. The success sound path is built from the lowercased School, which gives
    /// castcomplete-incantation.ogg.
    /// </summary>
    public LavaWalking1() : base(ESpellNames.lavawalking1.ToString())
    {
        Tier = 2;
        EssenceType = ESpellEssenceType.neutral.ToString();
        School = ESpellSchool.incantation.ToString();
        ManaCost = DravoLor.configSpell.LAVAWALKING1_BASE_MANACOST;
        CastTime = DravoLor.configSpell.LAVAWALKING1_BASE_CASTTIME;
        Duration = DravoLor.configSpell.LAVAWALKING1_BASE_DURATION;
        Stats = DravoLor.configSpell.LAVAWALKING1_BASE_STATS;
        BuffType = EnumBuffType.buff;
        BuffDurationType = EnumBuffDurationType.timed;
        EffectsOtherClosePlayers = true;
        RunParticlesCasting = EParticleSpellEffects.castingneutralattackrust.ToString();
        SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
    }

    public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
    }

    public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        if (byEntity is EntityPlayer entityplayer)
        {
            // Nothing is drawn when the ray trace finds no destination; the second call repeats
            // the trace to get the point itself.
            if (RayTraceDestination(entityplayer, Range) != null)
            {
                Vec3d rayTracedDestination = RayTraceDestination(entityplayer, Range);

                // Colour channels shared by both particle calls below, so the two spheres match.
                int redIn = 85;
                int greenIn = 50;
                int blueIn = 22;
                int alphaIn = 220;

                TrySpawnParticlesEntitySelectionSphere((EntityPlayer)byEntity, 1, true, 25f, rayTracedDestination, redIn, greenIn, blueIn, alphaIn, 20, 20, 10, 35, 1.0f * 0.25f, 1.0f * 0.14f, 1.0f * 0.12f, 1.0f * 0.25f, 1.0f * 0.05f, 1.0f * -0.2f);
                TrySpawnParticlesEntitySelectionSphere(entityplayer, 3, false, 0f, rayTracedDestination, redIn, greenIn, blueIn, alphaIn, 20, 20, 10, 35, 1.0f * 0.25f, 1.0f * 0.14f, 1.0f * 0.12f, 1.0f * 0.25f, 1.0f * 0.05f, 1.0f * -0.2f);
            }
        }

        // Return true if step processing should continue, false if it should stop.
        return false;
    }

    public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
    {
        if (byEntity is EntityPlayer entityplayer)
        {
            // A restored buff goes to a companion only when one is in the entity selection; a
            // fresh cast always targets the caster.
            bool isRestoringExistingBuff = IsRestoringExistingBuff(durationleftafterlogoutIn);
            EntityAgent affectedEntity = entityplayer;
            if (isRestoringExistingBuff && entitySel?.Entity is EntityCompanionRM affectedCompanion)
            {
                affectedEntity = affectedCompanion;
            }

            // The leftover time from logout is handed over here, so a restored buff and a fresh
            // cast can end up with different lengths.
            var duration = GetEffectiveDuration(entityplayer, durationleftafterlogoutIn);
            var modifiedStats = GetModifiedStats(entityplayer, Id); // Getting modified stat data from other modifiers (like items, magic)

            // Clears the leftover null values in dic.
            dic.Clear();

            // Apply the stat changes to the player.
            ApplyChangesTypeBuff(duration, StatusEffects, dic, affectedEntity, isspellscrollIn, applyAsInfiniteIn, !isRestoringExistingBuff);

            // Code that only runs on the server side. (Determined by checking client side or not).
            if (!isRestoringExistingBuff && entityplayer.World.Side.IsServer())
            {
                // Play the sound effect for casting a spell.
                entityplayer.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, entityplayer.Pos.X, entityplayer.Pos.Y, entityplayer.Pos.Z, null, 1f, 16f);
            }

            // Restoring after logout must not charge the player again, so mana is only taken for a
            // fresh cast, and only after the buff has been applied.
            if (!isRestoringExistingBuff)
            {
                // Consumes mana for the spell use based on mana cost.
                ConsumeManaForSpell(entityplayer, Id, isspellscrollIn);
            }
        }
    }

    /// <summary>
    /// Always allows the cancel, whatever the reason given.
    /// </summary>
    public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
    {
        return true;
    }
}
