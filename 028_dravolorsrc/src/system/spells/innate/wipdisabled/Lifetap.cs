/*
 * Trades the caster's health for mana when a cast finishes, with a stability check and cost when
 * the world enables temporal stability. All of the work happens in OnCastStop. The stability check
 * can end the cast before anything else happens. After that, the client sends packets for the
 * stability drain and the mana gain, and damage is applied on whichever side runs the call. Start,
 * step and cancel carry no logic.
 */
#region

using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;
using System;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Server;
using Vintagestory.Client;
using Vintagestory.Client.NoObf;
using Vintagestory.GameContent;
using Vintagestory.Server;

#endregion

namespace dravolor.src.system.spells.innate.wipdisabled
{
    public class Lifetap : SpellBase
    {
        public Lifetap() : base(ESpellNames.lifetap.ToString())
        {
            Tier = (int)EnumTierNames.none;
            Acquired = ESpellAcquired.innate.ToString();
            // The sound path is built from School as it stands when this constructor runs,
            // lowercased, so a School of "Fire" gives castcomplete-fire.ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-"+School.ToLower()+".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            // Always returns false and does no work while the cast is held.
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false)
        {
            // Only player entities are handled; any other caster leaves the method with no effect.
            if (byEntity is EntityPlayer eplayer)
            {
                // The check applies only when the world config has the key and it is true;
                // otherwise, or when the player lacks the attribute, the cast goes straight to the
                // mana and damage steps.
                if (eplayer.Api.World.Config.HasAttribute("temporalStability") && eplayer.Api.World.Config.GetBool("temporalStability"))
                {
                    if (eplayer.WatchedAttributes.HasAttribute("temporalStability"))
                    {
                        // A value of 0.5 or above lets the cast proceed (0.5 passes, 0.49 fails).
                        // Below that, the player gets a failure message and the return skips both
                        // the mana gain and the health cost.
                        if (eplayer.WatchedAttributes.GetDouble("temporalStability") >= 0.5)
                        {
                            if (eplayer.World.Side.IsClient())
                            {
                                // The 0.2 drain is sent only from the client; a server-side run of
                                // this method sends nothing here.
                                RMHelpers.SendPacketPlayerTemporalStabilityDrained(eplayer.World, 0.2);
                            }
                        }
                        else
                        {
                            PlayerMessageSpellFailed(byEntity as EntityPlayer, "-stabilityistoolowrequiresover50percenttocast");
                            return;
                        }
                    }
                }
                if (eplayer.World.Side.IsClient())
                {
                    // Mana gained is max mana times Stats, truncated to an int: 150 max mana with
                    // Stats 0.3 gives 45. A missing attribute reads as 0 and gives nothing.
                    RMHelpers.SendPacketPlayerManaReplenished(eplayer.World, (int)(eplayer.WatchedAttributes.GetInt("entitybehavior-resource-totalmaxmana_rm", 0) * Stats));
                }

                // Unlike the packets, the damage is not limited to one side, so it runs on both
                // client and server calls.
                eplayer.ReceiveDamage(new DamageSource() { Source = EnumDamageSource.Unknown, Type = EnumDamageType.Injury }, Damage);
            }
        }
        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

            return true;
        }
    }
}
