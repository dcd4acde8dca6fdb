/*
 * Defines a spell registered under the id "familiar" with a mana cost of 12, an 8 second cast time
 * and a 60 second Duration. Its start, step and cancel hooks do nothing: step always returns false
 * and cancel always returns true. Release only performs a null-safe block check. Three private
 * helpers each act on a selected block: one swaps it for a workbench facing away from the clicked
 * face, one replaces it with a sapling of a random wood type, and one drops charcoal at the caster
 * when a firewood pile's first slot holds exactly 32.
 */
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using dravolor.src.system.abstracts;
using dravolor.src.system.enums.spells;
using Vintagestory.GameContent;

namespace dravolor.src.system.spells.innate.wipdisabled {

    public class Familiar : SpellBase
    {
        /// <summary>
        /// Costs are literals rather than config values. School is not set here, so the sound path
        /// below uses whatever School SpellBase provides.
        /// </summary>
        public Familiar() : base("familiar") { 

            Tier = 0;
            Acquired = ESpellAcquired.innate.ToString();
            ManaCost = 12;
            CastTime = 8.0f;
            Duration = 60.0f;
            
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation( "dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg" );
        }
        
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) {}

        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) {
            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn, bool applyAsInfiniteIn = false) {
                    
            // The ?. operator makes a missing selection and a missing block both fail the check;
            // the body is empty, so releasing changes nothing.
            if (blockSel?.Block != null) {


            }
        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn) {
            return true;
        }

        private void TransmuteAbilityConvertLogToWorkbench (ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel) {
        
            // Unlike OnCastStop, blockSel is dereferenced directly, so callers must pass a
            // non-null selection.
            if (blockSel.Block != null) {

                // The block code ends in the facing opposite the clicked face, so clicking a
                // block's north face picks the south-facing variant.
                Block targetblock = byEntity.Api.World.GetBlock(new AssetLocation("dravolor:magiciansworkbench-" + blockSel.Face.Opposite ));

                // SetBlock replaces whatever occupies the selected position with the workbench, by
                // block id.
                byEntity.Api.World.BlockAccessor.SetBlock(targetblock.Id, blockSel.Position);
            }
        }

        private void TransmuteAbilityConvertSaplingToRandom (ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel) {
        
            if (blockSel.Block != null) {

                // This default is always overwritten, since every reachable roll matches a case.
                string targetwoodtype = "oak";

                // Next(0,18) returns 0 to 17, so the guard below and case 18 are never reached;
                // each of the 18 wood types in cases 0 to 17 has equal odds.
                int randomwoodtypenumber = byEntity.World.Rand.Next(0,18);
                if (randomwoodtypenumber >= 18) {randomwoodtypenumber = 0;}
                switch(randomwoodtypenumber) {
                    
                    case 0 : targetwoodtype="birch"; break;
                    case 1 : targetwoodtype="oak"; break;
                    case 2 : targetwoodtype="maple"; break;
                    case 3 : targetwoodtype="pine"; break;
                    case 4 : targetwoodtype="acacia"; break;
                    case 5 : targetwoodtype="kapok"; break;
                    case 6 : targetwoodtype="baldcypress"; break;
                    case 7 : targetwoodtype="larch"; break;
                    case 8 : targetwoodtype="redwood"; break;
                    case 9 : targetwoodtype="ebony"; break;
                    case 10 : targetwoodtype="walnut"; break;
                    case 11 : targetwoodtype="purpleheart"; break;
                    case 12 : targetwoodtype="greenspirecypress"; break;
                    case 13 : targetwoodtype="greenbamboo"; break;
                    case 14 : targetwoodtype="brownbamboo"; break;
                    case 15 : targetwoodtype="greenbambooshoots"; break;
                    case 16 : targetwoodtype="brownbambooshoots"; break;
                    case 17 : targetwoodtype="crimsonkingmaple"; break;
                    case 18 : targetwoodtype="greenspirecypress"; break;
                }

                int newrand = byEntity.World.Rand.Next();

                // For example, a roll of 3 gives game:sapling-pine-free, which then replaces the
                // selected block.
                Block targetblock = byEntity.Api.World.GetBlock(new AssetLocation("game:sapling-" + targetwoodtype + "-free"));

                byEntity.Api.World.BlockAccessor.SetBlock(targetblock.Id, blockSel.Position);
            }
        }

        private void TransmuteAbilityConvertFirewoodToCharcoal (ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel) {
        
            if (blockSel.Block != null) {

                BlockEntity entity = byEntity.Api.World.BlockAccessor.GetBlockEntity(blockSel.Position);
                // Only firewood piles are handled; any other block entity, or none at all, leaves
                // the world unchanged.
                if (entity is BlockEntityFirewoodPile ) {
                    BlockEntityFirewoodPile entityfirewood = (BlockEntityFirewoodPile)entity;
                    // Requires exactly 32 items in the first inventory slot; a pile holding 31 or
                    // 33 yields nothing.
                    if (entityfirewood.inventory[0].StackSize == 32) {

                        // Six charcoal are dropped at the caster's position, not the pile's, and
                        // the pile itself is not changed by this method.
                        ItemStack stack = new ItemStack(byEntity.World.GetItem(new AssetLocation("game:charcoal")), 6);
                        byEntity.World.SpawnItemEntity(stack, byEntity.Pos.XYZ, null);

                    }
                }
            }
        }  
    }
}
