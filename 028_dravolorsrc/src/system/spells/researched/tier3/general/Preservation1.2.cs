using dravolor.src.system.enums;
using dravolor.src.system.enums.spells;
using dravolor.src.system.helpers;
using dravolor.src.system.interfaces;
using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.MathTools;
using Vintagestory.Common;
using Vintagestory.GameContent;
using Vintagestory.Server;

namespace dravolor.src.system.spells.researched.tier3.general
{
    /// <summary>
    /// Spell cast on a player-selected storage container. This method only validates the target,
    /// plays the sound and charges mana; no preservation effect is applied here.
    /// </summary>
    public class Preservation1 : SpellBase
    {
        public Preservation1() : base(ESpellNames.preservation1.ToString())
        {
            Tier = 3;
            EssenceType = ESpellEssenceType.neutral.ToString();
            School = ESpellSchool.general.ToString();

            ManaCost = DravoLor.configSpell.PRESERVATION1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.PRESERVATION1_BASE_CASTTIME;
            Stats = DravoLor.configSpell.PRESERVATION1_BASE_STATS;
            Range = DravoLor.configSpell.PRESERVATION1_BASE_RANGE;

            // Config Setting Preperations
            RunParticlesCasting = EParticleSpellEffects.castingneutralbuff.ToString();

            // Config Setting To Send To Client
            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");

        }
        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
        }
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            /// * Additional Effects *
            /// This method does activate with each tick so often/much as you want based on the arguments/parameter if you are looking for detecting any / certain tick amounts or seconds used. This method is also useful if you want to spawn particles or sounds. Use it just like the OnHeldActionStart method. If you set below a spell based on how many seconds / ticks the spell has been casted. Therefore you could for example only let something activate up until 3 secondsused. After that it would not activate and is now just checking for secondsused. Meaning that the secondsused in this example variable will contine to go up as you casted beyond 3 secondsused.
            ///
            if(byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;

                if (RayTraceDestinationSelectedBlockPosition(player, Range) != null)
                {
                    Vec3d destinationblockpos = RayTraceDestinationSelectedBlockPosition(player, Range).ToVec3d();

                    // custom color
                    int color1_R = 120;
                    int color1_G = 120;
                    int color1_B = 120;
                    int color1_A = 220;

                    // Grey particles, 120,120,120 at alpha 220, with 115,115,115 as the second
                    // colour set.
                    TrySpawnParticlesBlockPosSelectionSphere(player, 10, false, destinationblockpos.AsBlockPos, color1_R, color1_G, color1_B, color1_A, 115, 115, 115, 35, 0.75f);
                }
            }

            return false;
        }
        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {
            if (byEntity is EntityPlayer)
            {
                EntityPlayer player = (EntityPlayer)byEntity;
                bool errormessage = true;


                // Unlike Ignite3, this uses the player's own block selection, so Range is not used
                // to find the target.
                if (player.BlockSelection == null)
                {
                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-noblockselected");
                    return;
                }

                ICachingBlockAccessor caverfar = player.World.GetCachingBlockAccessor(false, false);
                var start = player.BlockSelection.Position.AddCopy(0, 0, 0);
                var end = player.BlockSelection.Position.AddCopy(0, 0, 0);
                caverfar.Begin();
                // The walk covers only the selected block. The callback ignores its arguments and
                // looks up the block entity at the selection again.
                caverfar.WalkBlocks(start, end, (block, x, y, z) =>
                {
                    // Selected Block
                    if (player.World.BlockAccessor.GetBlockEntity(new BlockPos((int)player.BlockSelection.Position.X, (int)player.BlockSelection.Position.Y, (int)player.BlockSelection.Position.Z, 0)) is BlockEntityContainer)
                    {
                        errormessage = false;
                        return;
                    }

                    return;
                }, false);
                caverfar.Dispose();




                // player Destination Error
                if (errormessage)
                {
                    PlayerMessageSpellFailed(byEntity as EntityPlayer, "-wrongblockselected");
                }

                // Play Sound
                if (byEntity.World.Side.IsServer())
                {
                    byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.BlockSelection.Position.X, player.BlockSelection.Position.Y, player.BlockSelection.Position.Z, // byPlayer Blockposion Based
                        null, 1f, 16f, 1f);
                }

                // The container check is repeated so that mana is only charged for a valid target.
                // A wrong-block cast costs nothing.
                if (player.World.BlockAccessor.GetBlockEntity(new BlockPos(player.BlockSelection.Position.X, player.BlockSelection.Position.Y, player.BlockSelection.Position.Z, 0)) is BlockEntityContainer)
                {
                    ConsumeManaForSpell(player, Id, isspellscrollIn);
                }
                return;
            }
        }


        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }

    }
}
