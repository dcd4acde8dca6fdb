/*
 * Implements a consumable dust item with three held-use paths, all driven by the right-click
 * interaction callbacks. Ctrl+Shift right-click first offers the action to the item's collectible
 * behaviors and otherwise starts eating. Sneak right-click on a block either relights a mana torch
 * or, once magic is unlocked, turns a lit basic torch or a free loose stone into a mod item at a
 * mana cost. For a player without magic, holding the item while sneaking for at least five
 * seconds, standing still and below the configured temporal stability limit, unlocks magic through
 * the magic knowledge behavior and consumes one item. The player's magic-unlocked watched
 * attribute picks the path in each handler, and also picks the tooltip and the interaction hint.
 */
using dravolor.src.common.particle;
using dravolor.src.common.entitybehavior;
using dravolor.src.system;
using dravolor.src.system.enums;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace dravolor.src.common.item.resource;

public class ItemRustyDustRM : Item
{
    /// <summary>
    /// Holds the class name as text through nameof, so it follows any rename of the class.
    /// </summary>
    public static string NAME { get; } = nameof(ItemRustyDustRM);

    /// <summary>
    /// Set in OnLoaded by an as-cast, so it stays null on the server; GetHeldInteractionHelp reads
    /// it only after checking that it runs on the client.
    /// </summary>
    private ICoreClientAPI capi { get; set; }
    /// <summary>
    /// Key of the watched boolean attribute that marks magic as unlocked. GetHeldItemInfo writes
    /// the same key out literally, so changing one means changing the other.
    /// </summary>
    protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";
    /// <summary>
    /// Compared against the player's watched class string in OnHeldInteractStop when the config
    /// locks magic to this class.
    /// </summary>
    private string RustMageClassName = "rustmage";
    private string WACharacterClassStringName = "characterClass";

    /// <summary>
    /// Built in OnLoaded on both sides; only the client branch of OnHeldInteractStep spawns
    /// particles with it.
    /// </summary>
    public ParticleSystemRM ParticlesRM;


    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);
        this.capi = api as ICoreClientAPI;

        // The particle system must exist and be initialised before the first OnHeldInteractStep
        // call, which uses it on every client tick.
        this.ParticlesRM = new ParticleSystemRM();

        this.ParticlesRM.InitEntityParticles();
    }


    /// <summary>
    /// Adds the tooltip lines, depending on whether the player has unlocked magic.
    /// </summary>
    /// <param name="inSlot"></param>
    /// <param name="dsc"></param>
    /// <param name="world"></param>
    /// <param name="withDebugInfo"></param>
    public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world,
        bool withDebugInfo)
    {
        // The first code part builds a per-item lang key. For example, a first part "dust" gives
        // "dravolor:tooltip-item-dust-1", or the "-nomagic1" variant.
        var HeldItemFirstCodePart =
            inSlot.Itemstack.Collectible.FirstCodePart(0);

        // The local player's watched attributes are only read on the client, so on the server only
        // the blank line and the base info are added.
        if (Vintagestory.API.Common.EnumAppSideExtensions.IsClient(api.World.Side))
        {
            ICoreClientAPI capi = api as ICoreClientAPI;

            // Magic counts as unlocked only if the attribute exists and is true. Otherwise the
            // locked text is shown, formatted with the minimum stability config value multiplied
            // by RMStatics.ONEHUNDO.
            if (capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") &&
                capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
                dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{HeldItemFirstCodePart}-1"));
            else
                dsc.AppendLine(Lang.Get
                ($"dravolor:tooltip-item-{HeldItemFirstCodePart}-nomagic1",
                    DravoLor.config.UNLOCKMAGIC_MINIMUMSTABILITYTOACTIVATE * RMStatics.ONEHUNDO));
        }

        // Separates the item's own text from the standard info that base adds next.
        dsc.AppendLine(Lang.Get(" "));

        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }

    /// <summary>
    /// You need to code your collectable item's available interactions here;
    /// </summary>
    /// <param name="inSlot"></param>
    public override WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot)
    {
        // On the server no hint is returned, and capi would be null.
        if (api.World.Side != EnumAppSide.Client)
        {
            return new WorldInteraction[0];
        }

        // A locked player gets one hint, sneak plus right mouse, which matches the unlock path in
        // OnHeldInteractStart.
        if (!capi.World.Player.Entity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))
            return new WorldInteraction[1]
            {
                new()
                {
                    ActionLangCode = "dravolor:heldinteraction-world-unlockmagic",
                    HotKeyCode = "sneak",
                    MouseButton = EnumMouseButton.Right
                }
            };
        
        return new WorldInteraction[0];
    }

    /// <summary>
    /// Code interactions for 'holding' the respective item, stepping it, stopping it, cancelling it etc.
    /// </summary>
    /// <param name="slot"></param>
    /// <param name="byEntity"></param>
    /// <param name="blockSel"></param>
    /// <param name="entitySel"></param>
    /// <param name="firstEvent"></param>
    /// <param name="handHandling"></param>
    public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handHandling)
    {
        // Only the first event of a press is handled; repeat events leave handHandling untouched.
        if (!firstEvent) return;
        if (byEntity == null) return;

        if (byEntity is EntityPlayer)
        {
            EntityPlayer plrEntity = byEntity as EntityPlayer;

            // Ctrl+Shift is checked first, so it wins over the sneak-on-block paths when both
            // apply.
            if (byEntity.Controls.CtrlKey && byEntity.Controls.ShiftKey)
            {
                // All behaviors share one handling value, and it is copied out only when a
                // behavior does not pass through.
                EnumHandHandling bhHandHandling = EnumHandHandling.NotHandled;
                bool feel = false;
                foreach (CollectibleBehavior behavior in CollectibleBehaviors)
                {
                    EnumHandling handled = EnumHandling.PassThrough;
                    behavior.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref bhHandHandling, ref handled);
                    if (handled != EnumHandling.PassThrough)
                    {
                        handHandling = bhHandHandling;
                        feel = true;
                    }

                    // PreventSubsequent stops at once, which skips later behaviors, the eating
                    // fallback and every assignment below.
                    if (handled == EnumHandling.PreventSubsequent) return;
                }

                // Eating starts only when no behavior reacted to the interaction.
                if (!feel)
                {
                    tryEatBegin(slot, byEntity, ref bhHandHandling, "eat", RMStatics.ONE);
                    handHandling = bhHandHandling;
                }
            }

            //? BOTH CODES NEEDS Sneak RightMouseBtn!
            else if (plrEntity.Controls.Sneak && blockSel != null)
            {

                // The torch and conversion checks only run when a concrete block position is
                // targeted.
                if (blockSel.Position != null)
                {
                    BlockPos blockpos = blockSel.Position;
                    Block block = byEntity.World.BlockAccessor.GetBlock(blockpos);
                    
                    // The manatorch check comes before the magic check, so it also works for
                    // locked players. It costs one item and no mana; lantern variants are excluded
                    // by the "-lantern-" test.
                    if (block.Code.Domain.Equals("dravolor") && block.Code.Path.Contains("manatorch-") && !block.Code.Path.Contains("-lantern-"))
                    {
                        RunTryIgniteManatorch(plrEntity.World, block, blockpos);
                        // The item is taken from the slot passed in, and the return skips the
                        // unlock path below.
                        slot.TakeOut(1);
                        slot.MarkDirty();
                        return;
                    }
                    
                    else if (plrEntity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))
                    {
                        // The mana checks here guard the conversions and match the amount
                        // deducted later: the fluxcore rod needs 5 and costs 5, while
                        // the enchanted stone needs 2 and costs 2.
                        int playerCurrentMana = plrEntity.WatchedAttributes.GetInt("entitybehavior-resource-currentmana_rm");
                        // Matches a lit basic torch in the game's default domain.
                        if (block.Code.Domain.Equals(GlobalConstants.DefaultDomain) && block.Code.Path.Contains("torch-basic-lit-"))
                        {
                            if (playerCurrentMana >= 5)
                                RunTryCreateFluxcoreRod(plrEntity, block, blockpos);
                            else
                            {
                                // When the mana check fails, no mana is deducted and the item
                                // stays in the slot; the conversions never take the item either.
                                RMHelpers.SendPacketPlayerMessage(byEntity.World, $"msg-world-creationfailedinsufficientmana");
                            }
                            // Returning here keeps handHandling at the value the caller passed in.
                            return;
                        }
                        else if (block.Code.Domain.Equals(GlobalConstants.DefaultDomain) && block.Code.Path.Contains("loosestones-") && block.Code.Path.Contains("-free"))
                        {
                            if (playerCurrentMana >= 2)
                                RunTryCreateEnchantedStone(plrEntity, block, blockpos);
                            else
                            {
                                // Same failure message as the torch conversion when the player has
                                // less than 2 mana.
                                RMHelpers.SendPacketPlayerMessage(byEntity.World, $"msg-world-creationfailedinsufficientmana");
                            }
                            return;
                        }
                    }
                }
            }

            // Reached after the Ctrl+Shift branch and after a sneak on a block that matched
            // nothing. Both this block and the last line assign handHandling, so a value set by a
            // behavior above is replaced.
            if (!plrEntity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))
            {
                // Stability blocks the unlock only when the world config enables temporalStability
                // and the entity has the attribute. For example, with a minimum of 0.3, a
                // stability of 0.3 passes because the test is strictly greater, while 0.31
                // returns.
                if (byEntity.Api.World.Config.HasAttribute("temporalStability") &&
                    byEntity.Api.World.Config.GetBool("temporalStability"))
                    if (byEntity.WatchedAttributes.HasAttribute("temporalStability"))
                        if (byEntity.WatchedAttributes.GetDouble("temporalStability") >
                            DravoLor.config.UNLOCKMAGIC_MINIMUMSTABILITYTOACTIVATE)
                            return;

                // Sneaking claims the interaction for this item, and OnHeldInteractStep and
                // OnHeldInteractStop then drive the unlock.
                if (plrEntity.Controls.Sneak)
                    handHandling = EnumHandHandling.PreventDefaultAction;
                else
                {
                    RMHelpers.SendPacketPlayerMessage(byEntity.World, $"msg-world-sneaktouse");
                    
                    // Without sneaking, the player gets the hint message and the interaction is
                    // left to default handling.
                    handHandling = EnumHandHandling.NotHandled;
                }
                return;
            }
        }
        // Non-player entities, and unlocked players that matched no block path, end up here.
        handHandling = EnumHandHandling.NotHandled;
    }


    /// <summary>
    /// Keeps the unlocking interaction running while the player stays still and sneaking.
    /// </summary>
    /// <param name="secondsUsed"></param>
    /// <param name="slot"></param>
    /// <param name="byEntity"></param>
    /// <param name="blockSel"></param>
    /// <param name="entitySel"></param>
    /// <returns>
    /// True if the item interaction should continue, false if it should be stopped.
    /// </returns>
    public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
    {
        if (byEntity == null) return false;
        if (byEntity is EntityPlayer)
        {
            EntityPlayer entityPlayer = (EntityPlayer)byEntity;
            // Any movement or jump ends the hold. The message goes out only when this runs on the
            // server, because SendServerToPlayerMessage does nothing on the client.
            if (entityPlayer.Controls.TriesToMove || entityPlayer.Controls.Jump)
            {
                SendServerToPlayerMessage(entityPlayer, $"msg-world-useinterrupted");
                return false;
            }
            // A locked player who stops sneaking mid-use is stopped with a reminder.
            if (!entityPlayer.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))
            {
                if (!entityPlayer.Controls.Sneak)
                {
                    SendServerToPlayerMessage(entityPlayer, $"msg-world-staysneakingtouse");
                    return false;
                }
            }
            // The stability limit is checked again on every tick, so stability rising above the
            // minimum during the hold ends it.
            if (!entityPlayer.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))
            {
                if (byEntity.Api.World.Config.HasAttribute("temporalStability") && byEntity.Api.World.Config.GetBool("temporalStability"))
                    if (byEntity.WatchedAttributes.HasAttribute("temporalStability"))
                        if (byEntity.WatchedAttributes.GetDouble("temporalStability") >
                            DravoLor.config.UNLOCKMAGIC_MINIMUMSTABILITYTOACTIVATE)
                            return false;

                if (byEntity.World.Side == EnumAppSide.Client)
                {
                    // Particles are spawned on every client tick of a valid unlock hold.
                    ParticlesRM.SpawnParticleItemUseStep(byEntity.World,byEntity,true,(byte)EPARTICLEIDS.itemuse_runecast_rustdust_rusty); 
                }
			
                // At 4.9 seconds this returns true. From 5.0 seconds it falls through to false,
                // which ends the hold, and OnHeldInteractStop then sees secondsUsed of at least 5.
                if (secondsUsed < 5f) return true; //! A proxy timer, so the player is not locked out of using it by an out-of-sync loop timer.
            }
        }
        // Unlocked players and non-player entities return false right away, so their hold never
        // continues.
        return false;
    }


    /// <summary>
    /// Overridden from the base class Item version to not do anything at all.
    /// </summary>
    /// <param name="secondsUsed"></param>
    /// <param name="slot"></param>
    /// <param name="byEntity"></param>
    /// <param name="blockSel"></param>
    /// <param name="entitySel"></param>
    /// <param name="cancelReason"></param>
    /// <returns>
    /// Always false.
    /// </returns>
    public override bool OnHeldInteractCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason)
    {
        if (byEntity == null) return false;
        if (byEntity is EntityPlayer)
        {
            EntityPlayer entityPlayer = (EntityPlayer)byEntity;
        }
        return false;
    }


    /// <summary>
    /// Unlocks the player's magic once the item has been used long enough, and consumes one item.
    /// </summary>
    /// <param name="secondsUsed"></param>
    /// <param name="slot"></param>
    /// <param name="byEntity"></param>
    /// <param name="blockSel"></param>
    /// <param name="entitySel"></param>
    public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
    {
        if (byEntity == null) return;
        if (byEntity is EntityPlayer)
        {
            EntityPlayer entityPlayer = (EntityPlayer)byEntity;
            if (!entityPlayer.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))
            {
                // Releasing early does nothing, and no item is consumed.
                if (secondsUsed < 5f)
                    return; //! A proxy timer, so the player is not locked out of using it by an out-of-sync loop timer.

                // With the config lock on, the player needs a characterClass watched string equal
                // to "rustmage"; other classes get nothing and keep the item.
                if (DravoLor.config.LOCK_ALL_MAGIC_TO_RUSTMAGE_ONLY)
                {
                    if (entityPlayer.WatchedAttributes.HasAttribute(WACharacterClassStringName))
                    {
                        if (entityPlayer.WatchedAttributes.GetString(WACharacterClassStringName, "commoner").Equals(RustMageClassName))
                        {
                            // Without the magic knowledge behavior, nothing is unlocked and
                            // nothing is consumed.
                            if (entityPlayer.HasBehavior<EntityBehaviorMagicKnowledgeRM>())
                            {
                                entityPlayer.GetBehavior<EntityBehaviorMagicKnowledgeRM>().FirstTimeTryToUnlockMagic();
                                // One item is taken from the right-hand slot, not from the slot
                                // parameter.
                                entityPlayer.RightHandItemSlot.TakeOut(1);
                                entityPlayer.RightHandItemSlot.MarkDirty();
                            }
                        }
                    }
                }
                else
                {
                    // With the lock off, any player who has the behavior can unlock.
                    if (entityPlayer.HasBehavior<EntityBehaviorMagicKnowledgeRM>())
                    {
                        entityPlayer.GetBehavior<EntityBehaviorMagicKnowledgeRM>().FirstTimeTryToUnlockMagic();
                        entityPlayer.RightHandItemSlot.TakeOut(1);
                        entityPlayer.RightHandItemSlot.MarkDirty();
                    }
                }
            }
        }
    }


    /// <summary>
    /// Sends the achievement trigger while the item is held.
    /// </summary>
    /// <param name="slot"></param>
    /// <param name="byEntity"></param>
    public override void OnHeldIdle(ItemSlot slot, EntityAgent byEntity)
    {
        // Sends the riftbloom harvest achievement trigger on every idle call while the item is
        // held.
        RMHelpers.SendPacketPlayerMagicalAchievementUnlock(api.World, EAchievementTriggers.achievementharvestriftbloom.ToString(), true);
    }

    public override void OnCollected(ItemStack stack, Entity entity)
    {
        // Picking the item up sends the same trigger as holding it.
        RMHelpers.SendPacketPlayerMagicalAchievementUnlock(api.World, EAchievementTriggers.achievementharvestriftbloom.ToString(), true);
    }
	
    
    /// <summary>
    /// Simple server-to-client chat message helper.
    /// </summary>
    private void SendServerToPlayerMessage(EntityPlayer byEntityIn, string messageIn)
    {
        // Does nothing on the client, so calls from client-side ticks send no chat.
        if (byEntityIn.World.Side == EnumAppSide.Server)
        {
            IServerPlayer serverPlayer = byEntityIn.World.PlayerByUid(byEntityIn.PlayerUID) as IServerPlayer;
            // The message key is prefixed with the "dravolor:" lang domain before translation.
            serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get($"dravolor:{messageIn}"), EnumChatType.Notification);
        }
    }

    
    private void RunTryIgniteManatorch(IWorldAccessor worldIn, Block blockIn, BlockPos blockposIn)
    {
        // The code parts are counted from the end. For a path "manatorch-X-Y-Z", part 0 is "Z"
        // (material) and part 2 is "X" (coating), which gives "manatorch-X-lit-Z".
        string torchmaterialCode = blockIn.LastCodePart(RMStatics.ZERO);
        string torchcoatingCode = blockIn.LastCodePart(RMStatics.TWO);
        string litblockCodePath = $"manatorch-{torchcoatingCode}-lit-{torchmaterialCode}";
        
        // The lit block path goes out by packet with the dravolor domain and the target position,
        // so the block itself is not changed here.
        RMHelpers.SendPacketRefreshblockTransientState(worldIn, "dravolor:", litblockCodePath, blockposIn.X, blockposIn.Y, blockposIn.Z, 48d);
    }
    
    
    //? Basic lit torch -> Fluxcore rod;
    private void RunTryCreateFluxcoreRod(EntityPlayer playerIn, Block blockIn, BlockPos blockposIn)
    {
        // The torch is replaced with air through a packet, not through a direct block change on
        // this side.
        RMHelpers.SendPacketItemUseBlockChangeAndItemstackSpawn(playerIn.World, GlobalConstants.DefaultDomain,"air",blockposIn.X,blockposIn.Y,blockposIn.Z);
        // Adding 0.5 on each axis spawns the rod at the centre of the removed block.
        Vec3d armoiredVec3d = new Vec3d(blockposIn.X + 0.5f, blockposIn.Y + 0.5f, blockposIn.Z + 0.5f);
        Item gItem = playerIn.World.GetItem(new AssetLocation("dravolor:fluxcorerod-tier1"));
        RMHelpers.SendPacketSpawnNewItemStack(playerIn.World, "dravolor:fluxcorerod-tier1", RMStatics.ONE, armoiredVec3d, false);
        
        // Deducts RMStatics.FIVE mana and passes RMStatics.ONE as experience earned.
        ApplyPlayerLossMana(playerIn, RMStatics.FIVE, RMStatics.ONE);
    }

    //? Loose stone to Enchanted Stone;
    private void RunTryCreateEnchantedStone(EntityPlayer playerIn, Block blockIn, BlockPos blockposIn)
    {
        // The loose stone block becomes air the same way as in the fluxcore rod path.
        RMHelpers.SendPacketItemUseBlockChangeAndItemstackSpawn(playerIn.World, GlobalConstants.DefaultDomain, "air",blockposIn.X,blockposIn.Y,blockposIn.Z);
        Vec3d armoiredVec3d = new Vec3d(blockposIn.X + 0.5f, blockposIn.Y + 0.5f, blockposIn.Z + 0.5f);
        Item gItem = playerIn.World.GetItem(new AssetLocation("dravolor:enchantedstone"));
        RMHelpers.SendPacketSpawnNewItemStack(playerIn.World, "dravolor:enchantedstone", RMStatics.ONE, armoiredVec3d, false);
        
        // Deducts RMStatics.TWO mana with RMStatics.ZERO experience.
        ApplyPlayerLossMana(playerIn, RMStatics.TWO, RMStatics.ZERO);
    }
    
    
    private void ApplyPlayerLossMana(EntityPlayer playerIn, int lossamountIn, int expearnedIn)
    {
        // Only sends the packet; the mana change happens wherever the packet is handled, with no
        // further check here.
        RMHelpers.SendPacketPlayerManaConsumed(playerIn.World, lossamountIn, expearnedIn);
    }
}
