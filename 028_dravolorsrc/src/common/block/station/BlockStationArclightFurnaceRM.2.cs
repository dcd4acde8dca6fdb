/*
 * Runs the arclight furnace station block, while most of its working state lives on
 * BlockEntityStationArclightFurnaceRM at each position. Placement snaps the furnace to one of four
 * facings and stores that angle on the block entity. Single items dropped into the block fill or
 * top up the input slot. A player standing inside takes occasional fire damage while the furnace
 * is linked to a provider, and client particles are tinted by the kind of provider at
 * ConnectedEssenceProviderPos. GenMesh stores a texture source and five material codes in fields
 * that the indexer then reads while the shape is tessellated. The meditation research timer fields
 * sit on the block, not the block entity, so every placed furnace of this block type shares them.
 */
using dravolor.src.common.blockentity;
using dravolor.src.common.blockentity.station;
using dravolor.src.common.item;
using dravolor.src.common.particle;
using dravolor.src.system;
using dravolor.src.system.config;
using dravolor.src.system.enums;
using dravolor.src.system.magicalwisdom;
using dravolor.src.system.particle;
using dravolor.src.system.traits;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace dravolor.src.common.block.station
{
    /// <summary>
    /// Acts as an ITexPositionSource so the tesselator calls back into this object for each texture
    /// code during GenMesh.
    /// </summary>
    public class BlockStationArclightFurnaceRM : BlockStationGenericRM, ITexPositionSource
    {
        /// <summary>
        /// Fixed identifier string for this block class.
        /// </summary>
        public static string NAME { get; } = "BlockStationArclightFurnaceRM";

        /// <summary>
        /// Trait tracker built in OnLoaded from the researcharclightfurnace enum name.
        /// OnBeingLookedAt uses it to test whether the player already knows the trait and to grant
        /// it.
        /// </summary>
        public MagicalTraitsRM MeditationInsightDiscovery;

        /// <summary>
        /// Captured from the tesselator at the start of GenMesh. It stays null until GenMesh has
        /// run, so the indexer only works during or after a GenMesh call.
        /// </summary>
        ITexPositionSource tmpTextureSource;
        /// <summary>
        /// The five material codes passed to GenMesh. The indexer swaps the shape's texture codes
        /// material1 to material5 for these codes.
        /// </summary>
        string curmatmaterial1;
        string curmatmaterial2;
        string curmatmaterial3;
        string curmatmaterial4;
        string curmatmaterial5;

        /// <summary>
        /// Set in GenMesh from the client block texture atlas.
        /// </summary>
        public Size2i AtlasSize { get; set; }

        /// <summary>
        /// Maps placeholder texture codes onto the stored materials. For example, if
        /// curmatmaterial2 is "copper", a request for "material2" returns
        /// tmpTextureSource["copper"]. Any other code is passed on unchanged.
        /// </summary>
        public TextureAtlasPosition this[string textureCode]
        {
            get
            {
                if (textureCode == "material1") return tmpTextureSource[curmatmaterial1];
                if (textureCode == "material2") return tmpTextureSource[curmatmaterial2];
                if (textureCode == "material3") return tmpTextureSource[curmatmaterial3];
                if (textureCode == "material4") return tmpTextureSource[curmatmaterial4];
                if (textureCode == "material5") return tmpTextureSource[curmatmaterial5];

                return tmpTextureSource[textureCode];
            }
        }

        public float GetModelOffsetX = 0.06f;
        public float GetModelOffsetZ = 0.02f;
        public float GetModelOffsetY = 0.46f;

        /// <summary>
        /// Clears the research timer and particle flag, then builds the trait tracker.
        /// OnBeingLookedAt dereferences MeditationInsightDiscovery, so this must run first.
        /// </summary>
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            MeditationInsightResearchTimer = 0;
            MeditationInsightResearchTimerSpawnParticles = false;

            MeditationInsightDiscovery = new MagicalTraitsRM(EMagicalTraits.researcharclightfurnace.ToString());
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            // FirstCodePart(0) takes the first dash-separated part of the code path. A path
            // "arclightfurnace-normal" gives "arclightfurnace" and the lore key
            // "dravolor:tooltip-block-arclightfurnace-1".
            string code = inSlot.Itemstack.Collectible.FirstCodePart(0);

            // Reads the local player through the client API. The lore text appears only when the
            // unlock attribute both exists and is true; otherwise a generic refusal line is shown.
            if (capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm")
                && capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
            {
                dsc.AppendLine(Lang.Get("dravolor:tooltip-block-" + code + "-1"));
            }
            else
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
            }

            dsc.AppendLine(Lang.Get(""));
            // Every player sees the station marker line, whether or not magic is unlocked.
            dsc.AppendLine(Lang.Get("dravolor:tooltip-block-ismagicstation"));

            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        /// <summary>
        /// Hands the interaction to the furnace block entity when one exists at the clicked
        /// position, and falls back to base behaviour otherwise.
        /// </summary>
        public override bool OnBlockInteractStart(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel)
        {
            if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is BlockEntityStationArclightFurnaceRM beec)
            {
                return beec.OnInteract(byPlayer, blockSel);
            }

            return base.OnBlockInteractStart(world, byPlayer, blockSel);
        }

        public override bool DoPlaceBlock(IWorldAccessor world, IPlayer byPlayer, BlockSelection blockSel, ItemStack byItemStack)
        {
            // The base method places the block first; the block entity can only be fetched after
            // that succeeds.
            bool ok = base.DoPlaceBlock(world, byPlayer, blockSel, byItemStack);
            if (ok)
            {
                if (world.BlockAccessor.GetBlockEntity(blockSel.Position) is BlockEntityStationArclightFurnaceRM beec)
                {
                    // When the selection was offset, the position steps back across the opposite
                    // face before the hit position is added to it.
                    BlockPos pos = blockSel.DidOffset ? blockSel.Position.AddCopy(blockSel.Face.Opposite) : blockSel.Position;
                    double dx = byPlayer.Entity.Pos.X - (pos.X + blockSel.HitPosition.X);
                    double dz = (float)byPlayer.Entity.Pos.Z - (pos.Z + blockSel.HitPosition.Z);

                    // Atan2(dx, dz) gives the horizontal direction from the hit point to the
                    // player, in radians.
                    double angleHor = (float)Math.Atan2(dx, dz);

                    float deg90 = GameMath.PIHALF;
                    // Rounds to the nearest quarter turn. For example, angleHor 2.0 gives 2.0 /
                    // 1.5708 ≈ 1.27, which rounds to 1, so the angle becomes 1.5708 rad (90°).
                    float roundRad = ((int)Math.Round(angleHor / deg90)) * deg90;

                    // The angle is stored before OnBlockPlaced, so the block entity already has
                    // its facing when it handles the placed stack.
                    beec.MeshAngleRad = (float)roundRad;
                    beec.OnBlockPlaced(byItemStack);
                }
            }

            return ok;
        }

        /// <summary>
        /// Passes straight through to the base drops.
        /// </summary>
        public override ItemStack[] GetDrops(IWorldAccessor world, BlockPos pos, IPlayer byPlayer, float dropQuantityMultiplier = 1)
        {
            return base.GetDrops(world, pos, byPlayer, dropQuantityMultiplier);
        }

        /// <summary>
        /// Has two independent parts. The first damages a player standing inside; the second takes
        /// in dropped item entities.
        /// </summary>
        public override void OnEntityInside(IWorldAccessor world, Entity entity, BlockPos pos)
        {
            if (entity == null) return;

            BlockEntityStationArclightFurnaceRM beoa = world.BlockAccessor.GetBlockEntity(pos) as BlockEntityStationArclightFurnaceRM;

            if (beoa != null)
            {
                // Damage applies only while a provider link exists. Each call has a 5% chance of
                // dealing 0.5 fire damage, and only to players.
                if (beoa.ConnectedEssenceProviderPos != null)
                {
                    if (world.Rand.NextDouble() < 0.05)
                    {
                        if (entity is EntityPlayer)
                        {
                            entity.ReceiveDamage(new DamageSource
                            {
                                Source = EnumDamageSource.Block,
                                SourceBlock = this,
                                Type = EnumDamageType.Fire,
                                SourcePos = pos.ToVec3d()
                            }, 0.5f);
                        }
                    }
                }
            }

            // Only item entities carrying exactly one item are taken. A dropped stack of 5 stays
            // on the ground.
            if (entity is EntityItem)
            {
                EntityItem eitem = (EntityItem)entity;

                if (eitem.Itemstack == null || !entity.Alive) return;
                if (eitem.Itemstack.StackSize != 1) return;

                if (beoa != null)
                {
                    // An empty input slot takes the whole dropped stack through
                    // RunStartCreationProcess, which also sets the status to essenceinfusion.
                    ItemSlot slot = beoa.Inventory[beoa.SlotInput];

                    if (slot.Empty)
                    {
                        RunStartCreationProcess(world, eitem, beoa, pos, EArclightFurnacePowerStatus.essenceinfusion.ToString());
                        return;
                    }

                    // A matching item code merges into the slot. Any mismatch, or a class that is
                    // neither item nor block, leaves the entity untouched.
                    if (eitem.Itemstack.Collectible.Code == slot.Itemstack.Collectible.Code)
                    {
                        // A merge always forces the status back to essenceinfusion, even when the
                        // slot is already full.
                        if (!beoa.PowerStatus.Equals(EArclightFurnacePowerStatus.essenceinfusion.ToString())) beoa.PowerStatus = EArclightFurnacePowerStatus.essenceinfusion.ToString();

                        //itemcollectible
                        if (eitem.Itemstack.Class == EnumItemClass.Item)
                        {
                            // Tops up by one only below the item's MaxStackSize. With 63 of a max
                            // 64, the slot goes to 64; at 64 the dropped item stays where it is.
                            if (slot.Itemstack.StackSize < beoa.Inventory[beoa.SlotInput].Itemstack.Item.MaxStackSize)
                            {
                                slot.Itemstack.StackSize = beoa.Inventory[beoa.SlotInput].Itemstack.StackSize + 1;

                                beoa.Inventory.MarkSlotDirty(beoa.SlotInput);

                                // The entity is despawned only on the server, while the sound
                                // plays on whichever side runs this.
                                if (world.Side.IsServer()) { eitem.Die(EnumDespawnReason.PickedUp, null); }
                                world.PlaySoundAt(new AssetLocation("game:sounds/sizzle.ogg"), pos.X, pos.Y, pos.Z, null, false, 10, 0.15F);

                                // Marks the block entity dirty and then rebuilds its meshes so the
                                // larger stack is shown.
                                beoa.MarkDirty(true, null);
                                beoa.updateMeshes();
                            }
                        }//blockcollectible
                        else if (eitem.Itemstack.Class == EnumItemClass.Block)
                        {
                            // Block stacks check against the block's MaxStackSize instead of the
                            // item's.
                            if (slot.Itemstack.StackSize < beoa.Inventory[beoa.SlotInput].Itemstack.Block.MaxStackSize)
                            {
                                slot.Itemstack.StackSize = beoa.Inventory[beoa.SlotInput].Itemstack.StackSize + 1;

                                beoa.Inventory.MarkSlotDirty(beoa.SlotInput);

                                if (world.Side.IsServer()) { eitem.Die(EnumDespawnReason.PickedUp, null); }
                                world.PlaySoundAt(new AssetLocation("game:sounds/sizzle.ogg"), pos.X, pos.Y, pos.Z, null, false, 10, 0.15F);
                                beoa.MarkDirty(true, null);
                            }
                            else return;
                        }
                        else return;
                    }
                    else return;

                }
                else return;
            }
            else return;
        }

        /// <summary>
        /// Crafting the furnace sends the craft achievement unlock packet.
        /// </summary>
        public override void OnCreatedByCrafting(ItemSlot[] allInputslots, ItemSlot outputSlot, IRecipeBase byRecipe)
        {
            RMHelpers.SendPacketPlayerMagicalAchievementUnlock(api.World, EAchievementTriggers.achievementcraftarclightfurnace.ToString(), true);
        }

        /// <summary>
        /// Meditation Insight Research
        /// </summary>
        public override void OnBeingLookedAt(IPlayer byPlayer, BlockSelection blockSel, bool firstTick)
        {
            // Leaving meditation resets the shared timer and particle flag, so research restarts
            // from zero next time.
            if (!byPlayer.Entity.WatchedAttributes.GetBool("entitybehavior-meditation-active_rm"))
            {
                MeditationInsightResearchTimer = 0;
                MeditationInsightResearchTimerSpawnParticles = false;
                return;
            }

            if (firstTick)
            {
                // The first look tick starts the timer at the current in-game hour and arms a
                // one-time particle burst.
                MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                MeditationInsightResearchTimerSpawnParticles = true;
            }

            // Also restarts the timer when it was reset mid-look, for example after meditation
            // stopped and resumed while the block stayed in view.
            if (MeditationInsightResearchTimer == 0)
            {
                MeditationInsightResearchTimer = byPlayer.Entity.World.Calendar.TotalHours;
                MeditationInsightResearchTimerSpawnParticles = true;
            }

            // Research only runs while the player does not yet know the trait.
            if (!MeditationInsightDiscovery.CheckIfTraitIsKnownForWorkbenchRecipe(byPlayer, MeditationInsightDiscovery.Trait))
            {
                // The particle packet is sent once per timer start, from the client only. Clearing
                // the flag stops it resending on every tick.
                if (byPlayer.Entity.World.Side.IsClient() && blockSel != null & MeditationInsightResearchTimerSpawnParticles)
                {
                    MeditationInsightResearchTimerSpawnParticles = false;
                    RMHelpers.SendPacketSpellEffectBlockPos(byPlayer.Entity.World, blockSel.Position, 5f, EParticleSpellEffects.meditationinsight.ToString());
                }

                // The configured research time is scaled by 0.01 in-game hours. With a config
                // value of 100, the trait is granted once more than 1 hour has passed since the
                // timer started, and this is retried on each later tick until the trait is known.
                if (MeditationInsightResearchTimer + DravoLor.config.MEDITATIONINSIGHT_RESEARCHTIME * 0.01 < byPlayer.Entity.World.Calendar.TotalHours)
                {
                    MeditationInsightDiscovery.AddMagicalTraitForResearchedMaxMana(byPlayer, true, 0);
                }
            }
        }

        /// <summary>
        /// Picking up the furnace sends the same achievement from the server for the collecting
        /// entity.
        /// </summary>
        public override void OnCollected(ItemStack stack, Entity entity)
        {
            RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(api.World, entity, EAchievementTriggers.achievementcraftarclightfurnace.ToString(), true);
        }

        /// <summary>
        /// Only "-normal" variants whose block entity is infusing get the cyan highlight.
        /// </summary>
        public override Vec4f GetSelectionColor(ICoreClientAPI capi, BlockPos pos)
        {
            if (Code.Path.Contains("-normal"))
            {
                if (capi.World.BlockAccessor.GetBlockEntity(pos) is BlockEntityStationArclightFurnaceRM beoa)
                {
                    if (beoa.PowerStatus.Equals(EArclightFurnacePowerStatus.essenceinfusion.ToString()))
                    {
                        return new Vec4f(0, 255, 255, 1);
                    }
                }
            }

            return new Vec4f(0, 0, 0, 1);//changes nothing if not connected
        }

        /// <summary>
        /// Returns four stacked boxes when the block entity has UsableSlots, otherwise a single
        /// half-depth box. Both are turned about the block centre by the stored mesh angle.
        /// </summary>
        public override Cuboidf[] GetSelectionBoxes(IBlockAccessor blockAccessor, BlockPos pos)
        {
            BlockEntityStationArclightFurnaceRM beoa = blockAccessor.GetBlockEntity(pos) as BlockEntityStationArclightFurnaceRM;

            if (beoa != null)
            {
                if (beoa?.UsableSlots != null)
                {
                    List<Cuboidf> collisionBoxesList = new List<Cuboidf>();

                    //base 1
                    collisionBoxesList.Add(new Cuboidf(0.1875f, 0f, 0.1875f, 0.8125f, 0.6f, 0.8125f));
                    //base 2
                    collisionBoxesList.Add(new Cuboidf(0.1875f, 0.6f, 0.1875f, 0.8125f, 0.7f, 0.8125f));
                    //base 3
                    collisionBoxesList.Add(new Cuboidf(0f, 0f, 0f, 1f, 0.0625f, 1f));
                    //stick base
                    collisionBoxesList.Add(new Cuboidf(0.3125f, 0.7f, 0.3125f, 0.6875f, 0.85f, 0.6875f));

                    for (int i = 0; i < collisionBoxesList.Count; i++)
                    {
                        // RotatedCopy takes degrees, so the stored radians are converted; π/2
                        // becomes 90.
                        collisionBoxesList[i] = collisionBoxesList[i].RotatedCopy(0, beoa?.MeshAngleRad * GameMath.RAD2DEG ?? 0, 0, new Vec3d(0.5, 0.5, 0.5));
                    }


                    return collisionBoxesList.ToArray();

                }
                else
                {
                    Cuboidf[] nullBox = { new Cuboidf(0.0f, 0.0f, 0.0f, 1.0f, 1.0f, 0.5f).RotatedCopy(0, beoa?.MeshAngleRad * GameMath.RAD2DEG ?? 0, 0, new Vec3d(0.5, 0.5, 0.5)) };
                    return nullBox;
                }
            }

            // With no block entity at the position, the null-conditional falls back to 0, so this
            // box is not rotated.
            Cuboidf[] nullBox1 = { new Cuboidf(0.0f, 0.0f, 0.0f, 1.0f, 1.0f, 0.5f).RotatedCopy(0, beoa?.MeshAngleRad * GameMath.RAD2DEG ?? 0, 0, new Vec3d(0.5, 0.5, 0.5)) };
            return nullBox1;
        }

        /// <summary>
        /// Returns null when no shape can be loaded. The texture source and material codes must be
        /// set before TesselateShape, because the tesselator reads them back through the indexer.
        /// </summary>
        public MeshData GenMesh(ICoreClientAPI capi, string material1In, string material2In, string material3In, string material4In, string material5In, Shape shape = null, ITesselatorAPI tesselator = null)
        {
            if (tesselator == null)
            {
                tesselator = capi.Tesselator;
            }

            tmpTextureSource = tesselator.GetTextureSource(this);

            if (shape == null)
            {
                // With no shape passed in, loads it from the dravolor shapes folder using the
                // block's own shape path.
                shape = Vintagestory.API.Common.Shape.TryGet(capi, "dravolor:shapes/" + Shape.Base.Path + ".json");
            }

            if (shape == null) return null;

            AtlasSize = capi.BlockTextureAtlas.Size;

            curmatmaterial1 = material1In;
            curmatmaterial2 = material2In;
            curmatmaterial3 = material3In;
            curmatmaterial4 = material4In;
            curmatmaterial5 = material5In;

            // Applies the block's shape rotation to the tessellated mesh.
            tesselator.TesselateShape("blockstationarclightfurnace", shape, out MeshData modeldata, this, new Vec3f(Shape.rotateX, Shape.rotateY, Shape.rotateZ));
            return modeldata;
        }

        /// <summary>
        /// Passes straight through to the base decal handling.
        /// </summary>
        public override void GetDecal(IWorldAccessor world, BlockPos pos, ITexPositionSource decalTexSource, ref MeshData decalModelData, ref MeshData blockModelData)
        {
            base.GetDecal(world, pos, decalTexSource, ref decalModelData, ref blockModelData);
        }

        /// <summary>
        /// Asks for client particle ticks at every furnace, with no wind effect.
        /// </summary>
        public override bool ShouldReceiveClientParticleTicks(IWorldAccessor world, IPlayer player, BlockPos pos, out bool isWindAffected)
        {
            isWindAffected = false;
            return true;
        }

        /// <summary>
        /// Chooses a colour range from the provider block type; Rand.Next(25) adds 0 to 24 to each
        /// channel. An obelisk gives blue (r 30–54, g 120–144, b 230–254). A celestial prism gives
        /// grey-white (150–174 on each channel). A devouring void gives purple (r 150–174, g 0–24,
        /// b 120–144). Alpha is always 220–254.
        /// </summary>
        public override void OnAsyncClientParticleTick(IAsyncParticleManager manager, BlockPos pos, float windAffectednessAtPos, float secondsTicking)
        {
            if (manager.BlockAccess.GetBlockEntity(pos) is BlockEntityStationArclightFurnaceRM beoa)
            {
                if (beoa.ConnectedEssenceProviderPos != null)
                {
                    // Looks up the provider block through api.World.BlockAccessor, while the
                    // furnace entity comes from the particle manager's accessor.
                    if (api.World.BlockAccessor.GetBlock(new BlockPos(beoa.ConnectedEssenceProviderPos.X, beoa.ConnectedEssenceProviderPos.Y, beoa.ConnectedEssenceProviderPos.Z)) is BlockStationObeliskRM) //ELinkedEssenceProvider.obelisk
                    {
                        int r = 30 + api.World.Api.World.Rand.Next(25);
                        int g = 120 + api.World.Api.World.Rand.Next(25);
                        int b = 230 + api.World.Api.World.Rand.Next(25);
                        int a = 220 + api.World.Api.World.Rand.Next(35);

                        ParticlesRM.SpawnParticleArclightFurnaceIdle(manager, api.World, pos, r, g, b, a);

                        // Processing particles are added on top of the idle ones only while
                        // infusing with processing time above zero.
                        if (beoa.PowerStatus.Equals(EArclightFurnacePowerStatus.essenceinfusion.ToString()) && beoa.EssenceProcessingTimeCurrent > 0)
                        {
                            ParticlesRM.SpawnParticleArclightFurnaceProcessing(manager, api.World, pos, r, g, b, a);
                        }
                    }

                    if (api.World.BlockAccessor.GetBlock(new BlockPos(beoa.ConnectedEssenceProviderPos.X, beoa.ConnectedEssenceProviderPos.Y, beoa.ConnectedEssenceProviderPos.Z)) is BlockStationCelestialPrismRM) //ELinkedEssenceProvider.celestial
                    {
                        int r = 150 + api.World.Api.World.Rand.Next(25);
                        int g = 150 + api.World.Api.World.Rand.Next(25);
                        int b = 150 + api.World.Api.World.Rand.Next(25);
                        int a = 220 + api.World.Api.World.Rand.Next(35);

                        ParticlesRM.SpawnParticleArclightFurnaceIdle(manager, api.World, pos, r, g, b, a);

                        if (beoa.PowerStatus.Equals(EArclightFurnacePowerStatus.essenceinfusion.ToString()) && beoa.EssenceProcessingTimeCurrent > 0)
                        {
                            ParticlesRM.SpawnParticleArclightFurnaceProcessing(manager, api.World, pos, r, g, b, a);
                        }
                    }

                    if (api.World.BlockAccessor.GetBlock(new BlockPos(beoa.ConnectedEssenceProviderPos.X, beoa.ConnectedEssenceProviderPos.Y, beoa.ConnectedEssenceProviderPos.Z)) is BlockStationDevouringVoidRM) //ELinkedEssenceProvider.devouring
                    {
                        int r = 150 + api.World.Api.World.Rand.Next(25);
                        int g = api.World.Api.World.Rand.Next(25);
                        int b = 120 + api.World.Api.World.Rand.Next(25);
                        int a = 220 + api.World.Api.World.Rand.Next(35);

                        ParticlesRM.SpawnParticleArclightFurnaceIdle(manager, api.World, pos, r, g, b, a);

                        if (beoa.PowerStatus.Equals(EArclightFurnacePowerStatus.essenceinfusion.ToString()) && beoa.EssenceProcessingTimeCurrent > 0)
                        {
                            ParticlesRM.SpawnParticleArclightFurnaceProcessing(manager, api.World, pos, r, g, b, a);
                        }
                    }

                    // An essence nexus reuses the same three palettes, picked by the string in its
                    // block entity's CurrentLinkedEssenceProvider instead of by block type.
                    if (api.World.BlockAccessor.GetBlock(new BlockPos(beoa.ConnectedEssenceProviderPos.X, beoa.ConnectedEssenceProviderPos.Y, beoa.ConnectedEssenceProviderPos.Z)) is BlockStationEssenceNexusRM)
                    {
                        if (manager.BlockAccess.GetBlockEntity(new BlockPos(beoa.ConnectedEssenceProviderPos.X, beoa.ConnectedEssenceProviderPos.Y, beoa.ConnectedEssenceProviderPos.Z)) is BlockEntityStationEssenceNexusRM beoen)
                        {
                            if (beoen.CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.neutral.ToString()))
                            {
                                int r1 = 30 + api.World.Api.World.Rand.Next(25);
                                int g1 = 120 + api.World.Api.World.Rand.Next(25);
                                int b1 = 230 + api.World.Api.World.Rand.Next(25);
                                int a1 = 220 + api.World.Api.World.Rand.Next(35);

                                ParticlesRM.SpawnParticleArclightFurnaceIdle(manager, api.World, pos, r1, g1, b1, a1);

                                if (beoa.PowerStatus.Equals(EArclightFurnacePowerStatus.essenceinfusion.ToString()) && beoa.EssenceProcessingTimeCurrent > 0)
                                {
                                    ParticlesRM.SpawnParticleArclightFurnaceProcessing(manager, api.World, pos, r1, g1, b1, a1);
                                }
                            }

                            if (beoen.CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.light.ToString()))
                            {
                                int r1 = 150 + api.World.Api.World.Rand.Next(25);
                                int g1 = 150 + api.World.Api.World.Rand.Next(25);
                                int b1 = 150 + api.World.Api.World.Rand.Next(25);
                                int a1 = 220 + api.World.Api.World.Rand.Next(35);

                                ParticlesRM.SpawnParticleArclightFurnaceIdle(manager, api.World, pos, r1, g1, b1, a1);

                                if (beoa.PowerStatus.Equals(EArclightFurnacePowerStatus.essenceinfusion.ToString()) && beoa.EssenceProcessingTimeCurrent > 0)
                                {
                                    ParticlesRM.SpawnParticleArclightFurnaceProcessing(manager, api.World, pos, r1, g1, b1, a1);
                                }
                            }

                            if (beoen.CurrentLinkedEssenceProvider.Equals(ELinkedEssenceProvider.dark.ToString()))
                            {
                                int r1 = 150 + api.World.Api.World.Rand.Next(25);
                                int g1 = api.World.Api.World.Rand.Next(25);
                                int b1 = 120 + api.World.Api.World.Rand.Next(25);
                                int a1 = 220 + api.World.Api.World.Rand.Next(35);

                                ParticlesRM.SpawnParticleArclightFurnaceIdle(manager, api.World, pos, r1, g1, b1, a1);

                                if (beoa.PowerStatus.Equals(EArclightFurnacePowerStatus.essenceinfusion.ToString()) && beoa.EssenceProcessingTimeCurrent > 0)
                                {
                                    ParticlesRM.SpawnParticleArclightFurnaceProcessing(manager, api.World, pos, r1, g1, b1, a1);
                                }
                            }
                        }
                    }
                }
            }

            base.OnAsyncClientParticleTick(manager, pos, windAffectednessAtPos, secondsTicking);
        }

        public override void OnBeforeRender(ICoreClientAPI capi, ItemStack itemstack, EnumItemRenderTarget target, ref ItemRenderInfo renderinfo)
        {
            // Cached in ObjectCacheUtil under a fixed name, so the GUI mesh is built once per
            // client and then reused.
            Dictionary<string, MultiTextureMeshRef> meshrefs = ObjectCacheUtil.GetOrCreate(capi, "blockArclightFurnaceGuiMeshRefs", () =>
            {
                return new Dictionary<string, MultiTextureMeshRef>();
            });

            string material1 = "material1";
            string material2 = "material2";
            string material3 = "material3";
            string material4 = "material4";
            string material5 = "material5";
            // The key is always "material1-material2-material3-material4-material5", so one cached
            // mesh serves every stack.
            string key = material1 + "-" + material2 + "-" + material3 + "-" + material4 + "-" + material5;

            if (!meshrefs.TryGetValue(key, out MultiTextureMeshRef meshref))
            {
                AssetLocation shapeLocation = Shape.Base.CopyWithPathPrefixAndAppendixOnce("shapes/", ".json");
                Shape shape = Vintagestory.API.Common.Shape.TryGet(capi, shapeLocation);

                // The texture source will provide specific textures
                MeshData meshdata = GenMesh(capi, material1, material2, material3, material4, material5, shape);

                // Uploads the mesh and stores the reference in one step, so later renders skip
                // GenMesh.
                meshref = meshrefs[key] = capi.Render.UploadMultiTextureMesh(meshdata);
            }

            renderinfo.ModelRef = meshref;
            renderinfo.CullFaces = false;
        }

        /// <summary>
        /// Called from OnEntityInside only when the input slot is empty. It assigns the dropped
        /// entity's stack to the slot, removes the entity on the server, plays the sizzle and sets
        /// the given status. It then marks the block entity dirty and rebuilds its meshes so the
        /// change shows.
        /// </summary>
        private void RunStartCreationProcess(IWorldAccessor world, EntityItem ingredient, BlockEntityStationArclightFurnaceRM beoa, BlockPos pos, string powerstatusIn)
        {
            beoa.Inventory[beoa.SlotInput].Itemstack = ingredient.Itemstack;
            beoa.Inventory.MarkSlotDirty(beoa.SlotInput);

            if (world.Side.IsServer()) { ingredient.Die(EnumDespawnReason.PickedUp, null); }
            world.PlaySoundAt(new AssetLocation("game:sounds/sizzle.ogg"), pos.X, pos.Y, pos.Z, null, false, 10, 0.15F);
            beoa.PowerStatus = powerstatusIn;
            beoa.MarkDirty(true, null);
            beoa.updateMeshes();
        }

    }
}
