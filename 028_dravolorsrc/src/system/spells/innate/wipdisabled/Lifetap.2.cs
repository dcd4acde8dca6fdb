/*
 * Innate tier-0 spell that trades health, and sometimes temporal stability, for mana. Start and
 * step do nothing, so all the work happens in OnCastStop. There, a stability gate runs when the
 * world tracks stability, then a mana refill is sized from the player's max mana, an effect packet
 * is sent, and the caster takes injury damage.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using dravolor.src.system.enums.spells;
using dravolor.src.system.effects;
using dravolor.src.system.interfaces;
using dravolor.src.system.entities;

namespace dravolor.src.system.spells.innate.wipdisabled
{
    public class Lifetap : SpellBase
    {
        public Lifetap() : base(ESpellNames.lifetap.ToString())
        {
            Tier = 0;
            Acquired = ESpellAcquired.innate.ToString();
            // The sound path uses School as it stands when this constructor runs, giving
            // castcomplete- plus the lowercased school plus .ogg.
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");
        }

        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return false; //done
        }
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer)
            {

                EntityPlayer player = byEntity as EntityPlayer;

                // The gate runs only when the world config has temporalStability on and the player
                // carries the attribute. Otherwise the cast goes straight to the mana refill.
                if (player.Api.World.Config.HasAttribute("temporalStability") && player.Api.World.Config.GetBool("temporalStability", false) == true)
                {
                    if (player.WatchedAttributes.HasAttribute("temporalStability"))
                    {
                        // The threshold is inclusive: 0.50 passes and triggers a 0.20 drain, while
                        // 0.49 sends the failure message and returns before any mana, effect or
                        // damage.
                        if (player.WatchedAttributes.GetDouble("temporalStability", 0) >= 0.50)
                        {
                            // Only the client sends the drain packet, but the threshold check and
                            // early return run on either side.
                            if (player.World.Side.IsClient())
                            {
                                RMHelpers.SendPacketPlayerTemporalStabilityDrained(player.World, 0.20);
                            }
                        }
                        else
                        {
                            PlayerMessageSpellFailed(byEntity as EntityPlayer, "-stabilityistoolowrequiresover50percenttocast");
                            return;
                        }
                    }
                }

                if (player.World.Side.IsClient())
                {
                    // The refill is max mana times Stats, truncated by the int cast: 101 max mana
                    // with Stats 0.5 gives 50.
                    RMHelpers.SendPacketPlayerManaReplenished(player.World, (int)(player.WatchedAttributes.GetInt("entitybehavior-resource-totalmaxmana_rm", 0) * Stats));
                }

                // This packet is sent on whichever side runs the method, unlike the two
                // client-only packets.
                RMHelpers.SendPacketSpellEffectEntityPos(player.World, player.Pos, player.EntityId, 6, School, player.PlayerUID);

                // The inherited Damage value is applied to the caster as an injury with an unknown
                // source.
                player.ReceiveDamage(new DamageSource
                {
                    Source = EnumDamageSource.Unknown,
                    Type = EnumDamageType.Injury
                }, Damage);
            }

        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }

    }
}
