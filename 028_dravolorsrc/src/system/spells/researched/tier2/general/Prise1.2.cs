/*
 * Opens the inventories of typed containers within four blocks of the caster. OnCastStop walks the
 * 9×9×9 cube around the player's block. It skips sealed but empty containers, containers outside
 * the caster's Use claim access and those locked by reinforcement. On the server it sends each
 * remaining container's contents to the caster, opens the inventory and broadcasts the lid state.
 * Mana is taken once per cast, however many containers open.
 */
using dravolor.src.system.enums.spells;
using dravolor.src.system.interfaces;
using dravolor.src.system;

using Vintagestory.API.Common.Entities;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.API.Datastructures;
using Vintagestory.API.Util;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using dravolor.src.system.enums;

namespace dravolor.src.system.spells.researched.tier2.general
{
    public class Prise1 : SpellBase
    {


        /// <summary>
        /// Finds item entities within 2 blocks, both horizontally and vertically, of the given
        /// position; the 0.5 offset moves a block corner to the block's centre.
        /// </summary>
        protected Entity[] AOEGetAllEntityItems(EntityAgent entityIn, Vec3d posIn)
        {
            float aoerange = 2;

            Entity[] allentities = entityIn.World.GetEntitiesAround(
            posIn.AddCopy(0.5f, 0.5f, 0.5f), aoerange, aoerange, (e) => e is EntityItem);

            return allentities;

        }

        public Prise1() : base(ESpellNames.prise1.ToString())
        {

            Tier = 2; //Tier 

            #region GENERAL
            EssenceType = ESpellEssenceType.light.ToString();
            School = ESpellSchool.general.ToString();

            #endregion

            #region STATS

            ManaCost = DravoLor.configSpell.PRISE1_BASE_MANACOST;
            CastTime = DravoLor.configSpell.PRISE1_BASE_CASTTIME;
            Range = DravoLor.configSpell.PRISE1_BASE_RANGE;

            #endregion

            #region PARTICLES AND SFX VFX

            RunParticlesCasting = EParticleSpellEffects.castinglight.ToString();

            #endregion

            #region SOUNDS 

            SoundAssetLocationSpellCastingSuccessful = new AssetLocation("dravolor:sounds/effects/castcomplete-" + School.ToLower() + ".ogg");


            #endregion




        }



        public override void OnCastStart(ItemSlot itemslot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

        }

        /// <summary>
        /// Shows no preview and changes nothing during the cast; all the work happens in
        /// OnCastStop.
        /// </summary>
        public override bool OnCastStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {

            return false;
        }

        public override void OnCastStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn, float durationleftafterlogoutIn)
        {

            if (byEntity is EntityPlayer)
            {

                //declaration
                EntityPlayer player = (EntityPlayer)byEntity;

                IPlayer byPlayer = player.Player;

                //get pos
                BlockPos pos = player.Pos.AsBlockPos;

                ICachingBlockAccessor ba = player.World.GetCachingBlockAccessor(false, false);

                //get block positions
                BlockPos corner1 = pos.AddCopy(-4, -4, -4);
                // Offsets of -4 to +4 on each axis give 9 × 9 × 9 = 729 positions to walk around
                // the caster.
                BlockPos corner2 = pos.AddCopy(4, 4, 4);

                //process selected blocks
                ba.Begin();
                ba.WalkBlocks(corner1, corner2, delegate (Block block, int x, int y, int z)
                {

                    #region BLOCKENTITYGENERICTYPEDCONTAINER
                    // Only BlockEntityGenericTypedContainer entities are handled; every other
                    // block in the cube is passed over.
                    if (player.Api.World.BlockAccessor.GetBlockEntity(new BlockPos(x, y, z)) is BlockEntityGenericTypedContainer blockEntity)
                    {
                        if (blockEntity.Inventory.PutLocked && blockEntity.Inventory.Empty)
                        {
                            return; // Skip sealed but empty containers
                        }

                        BlockPos containerPos = new BlockPos(x, y, z);

                        // Skip containers the caster may not use (land claims, reinforcement locks)
                        if (player.World.Claims.TestAccess(byPlayer, containerPos, EnumBlockAccessFlags.Use) != EnumWorldAccessResponse.Granted)
                        {
                            return;
                        }

                        // The null-conditional call with == true treats a missing reinforcement
                        // mod system as unlocked.
                        if (player.Api.ModLoader.GetModSystem<ModSystemBlockReinforcement>()?.IsLockedForInteract(containerPos, byPlayer) == true)
                        {
                            return;
                        }

                        // Packets and inventory opening run only on the server, so on a client the
                        // walk does nothing.
                        if (player.Api.World is IServerWorldAccessor)
                        {
                            // Serialises the inventory together with its translated dialog title
                            // and column count. The numbers 5000 and 5001 below are packet ids
                            // passed as they stand.
                            byte[] packet2 = BlockEntityContainerOpen.ToBytes("BlockEntityInventory", Lang.Get(blockEntity.dialogTitleLangCode), (byte)blockEntity.quantityColumns, blockEntity.Inventory);


                            ((ICoreServerAPI)player.Api).Network.SendBlockEntityPacket(byPlayer as IServerPlayer, new BlockPos(x, y, z), (int)(5000), packet2);

                            // The server also opens the inventory for the player, after the
                            // contents packet has gone to the client.
                            byPlayer.InventoryManager.OpenInventory(blockEntity.Inventory);



                            // The lid flag is true when LidOpenEntityId already has entries; the
                            // packet goes to nearby players other than the caster.
                            packet2 = SerializerUtil.Serialize(new OpenContainerLidPacket(byPlayer.Entity.EntityId, blockEntity.LidOpenEntityId.Count > 0));
                            ((ICoreServerAPI)player.Api).Network.BroadcastBlockEntityPacket(new BlockPos(x, y, z), (int)(5001), packet2, byPlayer as IServerPlayer);



                        }






                    }
                    #endregion
                }
                ); //walk block




                if (byEntity.World.Side.IsServer())
                {
                    byEntity.World.PlaySoundAt(SoundAssetLocationSpellCastingSuccessful, player.Pos.X, player.Pos.Y, player.Pos.Z, null, 1f, 16f, 1f);
                }

                // Mana is taken after the walk, even when no container was opened.
                ConsumeManaForSpell(player, Id, isspellscrollIn);


            }


        }

        public override bool OnCastCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason, bool isspellscrollIn, bool inprismofmagnificationIn, bool inprismofduplicationIn)
        {
            return true;
        }

        /// <summary>
        /// Moves item entities found within 2 blocks of the selected block to the caster's
        /// position, raised by eye height. A null selection does nothing.
        /// </summary>
        protected void ApplyItemTeleport(EntityPlayer playerIn, BlockSelection blockSel)
        {

            //aoe entity items
            int currentItems = 0;
            int maxItems = 8;


            if (blockSel != null)
            {
                foreach (Entity entity1 in AOEGetAllEntityItems(playerIn, blockSel.Position.ToVec3d()))
                {

                    // With maxItems at 8, the ninth item found ends the loop, so at most eight
                    // items are moved per call.
                    if (currentItems < maxItems)
                    {
                        entity1.Pos.SetPos(playerIn.Pos.Copy().Add(0, playerIn.LocalEyePos.Y, 0));
                        currentItems++;
                    }
                    else
                    {
                        break;
                    }
                }


            }



        }
    }//Class
}//NameSpace
