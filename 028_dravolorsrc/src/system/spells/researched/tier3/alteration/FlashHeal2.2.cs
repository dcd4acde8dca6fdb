/*
 * A tier-3 light-essence alteration spell that heals one entity found by the ray trace within
 * Range, or heals the caster when the trace finds nothing. The constructor reads the base values
 * from the spell config. OnCastStart does nothing. Each OnCastStep draws a particle sphere on the
 * traced entity. OnCastStop applies the heal, sends the effect packet, messages the player, plays
 * the completion sound, charges mana and then draws completion particles. OnCastCancel returns
 * true and takes no other action.
 */
using dravolor.src.system;
using dravolor.src.system.effects;
using dravolor.src.system.enums;
using dravolor.src.system.enums.runeforge;
using dravolor.src.system.enums.spells;
using dravolor.src.system.enums.runeforge;
using dravolor.src.system.interfaces;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;

namespace dravolor.src.system.spells.researched.tier3.alteration
{
    public class FlashHeal2 : SpellBase
    {
        public FlashHeal2() : base(ESpellNames.flashheal2.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.alteration.ToString();
            ManaCost = DravoLor.configSpell.FLASHHEAL2_BASE_MANACOST;
            CastTime = DravoLor.configSpell.FLASHHEAL2_BASE_CASTTIME;
            Stats = DravoLor.configSpell.FLASHHEAL2_BASE_STATS;
            Range = DravoLor.configSpell.FLASHHEAL2_BASE_RANGE;
            RunParticlesCasting = EParticleSpellEffects.castinglightbuff.ToString();
            // The sound path is built from School after School is set. With School "alteration"
            // the path becomes dravolor:sounds/effects/castcomplete-alteration.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }

        /// <summary>
        /// Only player casters get visuals. Every step traces again, so the sphere follows
        /// whichever entity the trace returns at that moment.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;
                if (RayTraceDestinationSelectedEntityAgent(player, Range) != null)
                {
                    // The trace runs a second time here to read the position. The null check above
                    // applied to the earlier call.
                    Vec3d blockPos = RayTraceDestinationSelectedEntityAgent(player, Range).Pos.XYZ;
                    int rIn = 20;
                    int gIn = 210;
                    int bIn = 20;
                    int aIn = 220;
                    int randomrIn = 155;
                    int randomgIn = 25;
                    int randombIn = 155;
                    int randomaIn = 35;
                    float radiusIn = 0.75f;
                    TrySpawnParticlesEntitySelectionSphere(player, 10, false, 250f, blockPos, rIn, gIn, bIn, aIn, randomrIn, randomgIn, randombIn, randomaIn, radiusIn);
                }
            }
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                // The heal amount is computed before a target is chosen, so the same value is used
                // whether it lands on the traced entity or on the caster.
                float heal = GetModifiedStats(player, Id);
                Entity target = RayTraceDestinationSelectedEntityAgent(player, Range);

                // A traced target that is dead gets nothing: no heal, message, sound or mana cost.
                // The self-heal fallback runs only when the trace returns null.
                if (target != null)
                {                   
                    if (target.Alive)
                    {
                        // Healing goes through ReceiveDamage with the Heal damage type, which
                        // restores health by the given amount.
                        target.ReceiveDamage(new DamageSource
                        {
                            Source = EnumDamageSource.Unknown,
                            Type = EnumDamageType.Heal
                        }, heal);

                        // The effect packet is sent only for agents. A non-agent target is still
                        // healed, messaged and charged for.
                        if (target is EntityAgent)
                        {
                            RMHelpers.SendPacketSpellEffectEntityPos(target.World, target.Pos, target.EntityId, 3f, ESpellNames.flashheal2.ToString(), player.PlayerUID);
                        }
                     
                        PlayerMessageGeneric(player, "msg-world-startspelleffect-flashheal2target");

                        // Only the server plays the completion sound. It plays at the caster's
                        // position, even when the healed target stands elsewhere.
                        if (player.World.Side == EnumAppSide.Server)
                        {
                            player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16, 1f);
                        }

                        // Mana is charged only after a heal has been applied. The scroll flag is
                        // forwarded to the charging call.
                        ConsumeManaForSpell(player, Id, isspellscrollIn);
                    }
                }
                else
                {
                    // This self-heal branch mirrors the target branch but uses the self message
                    // key. The effect packet is keyed to the caster's own entity id.
                    if (player.Alive)
                    {
                        player.ReceiveDamage(new DamageSource
                        {
                            Source = EnumDamageSource.Unknown,
                            Type = EnumDamageType.Heal
                        }, heal);

                        RMHelpers.SendPacketSpellEffectEntityPos(player.World, player.Pos, player.EntityId, 3f, ESpellNames.flashheal2.ToString(), player.PlayerUID);                      
                        PlayerMessageGeneric(player, "msg-world-startspelleffect-flashheal2");

                        if (player.World.Side == EnumAppSide.Server)
                        {
                            player.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16, 1f);
                        }

                        ConsumeManaForSpell(player, Id, isspellscrollIn);
                    }
                }

                // Completion particles depend on a fresh trace. They are drawn whichever heal
                // branch ran, and also when the traced target was dead and nothing was healed.
                if (RayTraceDestinationSelectedEntityAgent(player, Range) != null)
                {
                    Vec3d blockPos = RayTraceDestinationSelectedEntityAgent(player, Range).Pos.XYZ;
                    int rIn = 20;
                    int gIn = 210;
                    int bIn = 20;
                    int aIn = 220;
                    int randomrIn = 155;
                    int randomgIn = 25;
                    int randombIn = 155;
                    int randomaIn = 35;
                    float radiusIn = 0.75f;

                    TrySpawnParticlesEntityCompletionSphere(player, 100, true, blockPos, rIn, gIn, bIn, aIn, randomrIn, randomgIn, randombIn, randomaIn, radiusIn);
                }
            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }
    }
}
