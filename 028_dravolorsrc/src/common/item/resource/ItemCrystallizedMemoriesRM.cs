/*
 * Implements a consumable memory item that turns into mana experience when held with right-click
 * while sneaking. OnLoaded caches the client API and prepares particle settings. The tooltip and
 * the interaction hint appear only to players whose entitybehavior-player-ismagicunlocked_rm
 * attribute is true. OnHeldInteractStart accepts the hold only for an unlocked, sneaking player.
 * OnHeldInteractStep then keeps the hold going, spawns use particles on the client, and after five
 * seconds adds experience and removes one item. Moving, jumping or releasing sneak ends the hold
 * early with a message.
 */
using dravolor.src.common.particle;
using dravolor.src.system;
using System;
using System.Diagnostics.Eventing.Reader;
using System.Reflection.Metadata;
using System.Runtime.Serialization.Formatters;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using static HarmonyLib.Code;

namespace dravolor.src.common.item.resource
{
    public class ItemCrystallizedMemoriesRM : Item
    {
        public static string NAME { get; } = "ItemCrystallizedMemoriesRM";

        /// <summary>
        /// Watched-attribute key of the magic unlock flag. Everywhere in this class an unset key
        /// counts as locked.
        /// </summary>
        protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";
        /// <summary>
        /// Watched-attribute key for the experience needed to reach the next maximum-mana level.
        /// Each grant is calculated from this value.
        /// </summary>
        protected string MaxExpToNextMaxManaLevelTextOnly { get; } = "entitybehavior-resource-maxexptonextmaxmanalevel_rm";

        /// <summary>
        /// Client API cached in OnLoaded. It stays null on the server, so GetHeldInteractionHelp
        /// reads it only after confirming it is on the client.
        /// </summary>
        private ICoreClientAPI? capi { get; set; }

        /// <summary>
        /// Particle helper used by OnHeldInteractStep on the client. Its entity particles are set
        /// up once in OnLoaded.
        /// </summary>
        private readonly ParticleSystemRM ParticleSystem = new();
        /// <summary>
        /// Class value compared with the player's characterClass attribute when the config locks
        /// magic to a single class.
        /// </summary>
        private string RustMageClassName = "rustmage";
        private string WACharacterClassStringName = "characterClass";

        /// <summary>
        /// Shared particle settings built in OnLoaded. SpawnParticles changes this object in place,
        /// so each spawn leaves its position, model and color on it.
        /// </summary>
        public SimpleParticleProperties particlesHeld;

        public ItemCrystallizedMemoriesRM() { }

        // Overrides
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            capi = api as ICoreClientAPI;
            ParticleSystem.InitEntityParticles();
            int CO = 130;
            int COMIN = 130;
            int COMAX = 130;
            int A = 220;
            // Spawns one particle with equal color channels of 130 at alpha 220, random velocity
            // within 0.1 on each axis, 1.5 seconds of life, no gravity, size 0.5 to 0.75 and the
            // cube model. The position stays at zero until a spawn sets MinPos.
            particlesHeld = new SimpleParticleProperties(1, 1, ColorUtil.ToRgba(A, CO, COMIN, COMAX), new Vec3d(), new Vec3d(), new Vec3f(-0.1f, -0.1f, -0.1f), new Vec3f(0.1f, 0.1f, 0.1f), 1.5f, 0, 0.5f, 0.75f, EnumParticleModel.Cube);
            // Size shrinks quadratically over the particle's life. Position jitters by up to 0.1
            // per axis, life varies by up to 0.5 extra seconds, and velocity changes randomly in
            // flight.
            particlesHeld.SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.6f);
            particlesHeld.AddPos.Set(0.1f, 0.1f, 0.1f);
            particlesHeld.addLifeLength = 0.5f;
            particlesHeld.RandomVelocityChange = true;
        }

        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            string itemCodeTooltipCode = inSlot.Itemstack.Collectible.FirstCodePart();

            if (world.Side.IsClient())
            {
                ICoreClientAPI? capi = api as ICoreClientAPI;

                if (!capi!.World!.Player!.Entity!.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false))
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                    dsc.AppendLine(Lang.Get(" "));
                    base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
                    return;
                }
            }

            // The lang entry receives the configured gain as a whole percentage. A gain of 0.25
            // becomes 25, and 0.259 is truncated to 25.
            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + itemCodeTooltipCode + "-1", (int)(DravoLor.config.ITEMCRYSTALLIZEDMEMORY_BASE_EXPGAIN * 100f)));
            dsc.AppendLine(Lang.Get(" "));
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        public override WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot)
        {
            // The hint is built only on the client, where capi is set. The server always gets an
            // empty array.
            if (api.World.Side.IsClient())
            {
                // An unset flag, or one stored as false, hides the hint completely.
                if (!capi!.World!.Player!.Entity!.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) ||
                    (capi!.World!.Player!.Entity!.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly) && !capi!.World!.Player!.Entity!.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false)))
                {
                    return [];
                }
                else
                {
                    // Unlocked players see a single hint: sneak plus the right mouse button, with
                    // the consume-for-experience action text.
                    return
                    [
                        new WorldInteraction
                        {
                            ActionLangCode = "dravolor:heldinteraction-world-consumeforexp",
                            HotKeyCode = "sneak",
                            MouseButton = EnumMouseButton.Right,
                        }
                    ];
                }
            }
            else
            {
                return [];
            }
        }

        /// Called every time when the player right clicks while having the item in hands.<br/>
        /// If you want something for an item that is a weapon or a digging tool, consider overriding OnHeldAttackStart() instead.
        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handHandling)
        {
            // Only the first start event of a press is handled. Repeated events and a null entity
            // leave handHandling unchanged.
            if (!firstEvent) { return; }
            if (byEntity == null) { return; }

            bool isMagicUnlockedOnlyExists = byEntity.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly);
            bool isMagicUnlockedOnlyExistsAndFalse = isMagicUnlockedOnlyExists && !byEntity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false);

            // Locked entities get the message through RMHelpers, and then the default item
            // handling runs.
            if (!isMagicUnlockedOnlyExists || isMagicUnlockedOnlyExistsAndFalse)
            {
                RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisisbeyondyourcomprehension");
                base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handHandling);
                return;
            }
            else if (byEntity is EntityPlayer)
            {
                EntityPlayer byEntityPlayer = (EntityPlayer)byEntity;

                isMagicUnlockedOnlyExists = byEntityPlayer.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly);
                isMagicUnlockedOnlyExistsAndFalse = isMagicUnlockedOnlyExists && !byEntityPlayer.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false);

                if (!isMagicUnlockedOnlyExists || isMagicUnlockedOnlyExistsAndFalse)
                {
                    handHandling = EnumHandHandling.NotHandled;
                    return;
                }
                else
                {
                    // PreventDefault claims the interaction, so holding the button continues into
                    // OnHeldInteractStep. A player who is not sneaking is told to sneak, and the
                    // press is left unhandled.
                    if (byEntity.Controls.Sneak)
                    {
                        handHandling = EnumHandHandling.PreventDefault;
                        return;
                    }
                    else
                    {
                        RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-sneaktouse");
                        handHandling = EnumHandHandling.NotHandled;
                        return;
                    }
                }
            }
            else
            {
                // Unlocked entities that are not players never start a use.
                handHandling = EnumHandHandling.NotHandled;
                return;
            }
        }

        /// <summary>
        /// Runs on each tick of the hold. Returning true keeps it going and false ends it. Only the
        /// wait before five seconds returns true, so every other path stops the use.
        /// </summary>
        public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            if (byEntity == null) { return false; }
            if (byEntity is EntityPlayer)
            {
                EntityPlayer byEntityPlayer = (EntityPlayer)byEntity;
                ItemSlot ooslot = byEntity.LeftHandItemSlot;
                ItemStack? bbeter = ooslot?.Itemstack;
                CollectibleObject? cobj = bbeter?.Collectible;

                // Any movement input or a jump cancels the use and sends a message through
                // RMUtilities. This test comes before the unlock test, so it applies to every
                // player.
                if (byEntityPlayer!.Controls.TriesToMove || byEntityPlayer!.Controls.Jump)
                {
                    RMUtilities.ServerToPlayerSendMessage(byEntityPlayer, "msg-world-useinterrupted");
                    return false;
                }

                bool isMagicUnlockedOnlyExists = byEntityPlayer.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly);
                bool isMagicUnlockedOnlyExistsAndTrue = isMagicUnlockedOnlyExists && byEntityPlayer.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false);

                if (isMagicUnlockedOnlyExistsAndTrue)
                {
                    // Sneak must stay held for the whole use, not only when it starts.
                    if (!byEntityPlayer!.Controls.Sneak)
                    {
                        RMUtilities.ServerToPlayerSendMessage(byEntityPlayer, "msg-world-staysneakingtouse");
                        return false;
                    }

                    if (byEntityPlayer.World.Side == EnumAppSide.Client)
                    {
                        ParticleSystem.SpawnParticleItemUseStep(byEntity.World, byEntity, true, 4);
                    }

                    isMagicUnlockedOnlyExists = byEntityPlayer.WatchedAttributes.HasAttribute(IsMagicUnlockedTextOnly);
                    isMagicUnlockedOnlyExistsAndTrue = isMagicUnlockedOnlyExists && byEntityPlayer.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false);
                    
                    if (isMagicUnlockedOnlyExistsAndTrue)
                    {
                        // Before five seconds the step returns true and the hold continues. On the
                        // first step at or past five seconds the grant below runs, and the use
                        // ends.
                        if (secondsUsed < 5.0f) { return true; }

                        // Without the current-experience attribute nothing is granted or consumed,
                        // but the use still ends at five seconds.
                        bool currentExpActuallyExists = byEntityPlayer.WatchedAttributes.HasAttribute("entitybehavior-resource-currentexptonextmaxmanalevel_rm");

                        if (currentExpActuallyExists)
                        {
                            // With the config lock on, the player needs a characterClass attribute
                            // equal to rustmage. A missing attribute or any other class ends the
                            // use with no grant and no item taken.
                            if (DravoLor.config.LOCK_ALL_MAGIC_TO_RUSTMAGE_ONLY)
                            {
                                bool characterClassActuallyExists = byEntityPlayer.WatchedAttributes.HasAttribute(WACharacterClassStringName);

                                if (characterClassActuallyExists)
                                {
                                    string charClass = byEntity.WatchedAttributes.GetString(WACharacterClassStringName, "commoner");
                                    
                                    bool isRustmage = charClass.Equals(RustMageClassName);

                                    if (isRustmage)
                                    {
                                        // The grant is the experience needed for the next level
                                        // multiplied by the configured gain, assuming 20 when that
                                        // attribute is unset. For example, 20 times 0.25 adds 5.
                                        float maxEXPToNextMaxManaLevel = byEntity.WatchedAttributes.GetFloat(MaxExpToNextMaxManaLevelTextOnly, 20.0f);
                                        float maxEXPGiveAmount = maxEXPToNextMaxManaLevel * DravoLor.config.ITEMCRYSTALLIZEDMEMORY_BASE_EXPGAIN;

                                        byEntity.WatchedAttributes.SetFloat("entitybehavior-resource-currentexptonextmaxmanalevel_rm", byEntity.WatchedAttributes.GetFloat("entitybehavior-resource-currentexptonextmaxmanalevel_rm", 0.0f) + maxEXPGiveAmount);
                                        // Marking the path dirty sends the new value to clients
                                        // watching this attribute. One item is then taken from the
                                        // right-hand slot rather than from the slot argument, and
                                        // that slot is marked dirty so the stack syncs.
                                        byEntity.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentexptonextmaxmanalevel_rm");
                                        byEntityPlayer.RightHandItemSlot.TakeOut(1);
                                        byEntityPlayer.RightHandItemSlot.MarkDirty();
                                    }
                                }
                            }
                            else
                            {
                                // Same grant and consumption as the class-locked branch above, but
                                // for any class.
                                float maxEXPToNextMaxManaLevel = byEntity.WatchedAttributes.GetFloat(MaxExpToNextMaxManaLevelTextOnly, 20.0f);
                                float maxEXPGiveAmount = maxEXPToNextMaxManaLevel * DravoLor.config.ITEMCRYSTALLIZEDMEMORY_BASE_EXPGAIN;

                                byEntity.WatchedAttributes.SetFloat("entitybehavior-resource-currentexptonextmaxmanalevel_rm", byEntity.WatchedAttributes.GetFloat("entitybehavior-resource-currentexptonextmaxmanalevel_rm", 0.0f) + maxEXPGiveAmount);
                                byEntity.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentexptonextmaxmanalevel_rm");
                                byEntityPlayer.RightHandItemSlot.TakeOut(1);
                                byEntityPlayer.RightHandItemSlot.MarkDirty();
                            }
                        }
                    }
                }
            }
            // Reached after a grant, by locked players, by non-players and by every skipped case
            // above, so the hold always ends here.
            return false;
        }

        public override bool OnHeldInteractCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason)
        {
            // A null entity returns false. Every other entity returns true, letting the cancel go
            // through. No grant happens before five seconds, so nothing needs undoing.
            if (byEntity == null) { return false; }

            if (byEntity is EntityPlayer)
            {
                EntityPlayer byEntityPlayer = (EntityPlayer)byEntity;
            }
            return true;
        }

        public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            // Stopping the hold has no effect on either side. Rewards are given only inside
            // OnHeldInteractStep.
            if (byEntity == null) { return; }

            if (byEntity.World.Side.IsClient()) { return; }

            return;
        }

        public override void InGuiIdle(IWorldAccessor world, ItemStack stack)
        {
        }
        // Overrides End

        // Particle Stuff
        private void SpawnParticles(IWorldAccessor world, Vec3d pos, bool final)
        {
            // Spawns on a final call. Otherwise it spawns only when NextDouble is above 0.8, about
            // one call in five.
            if (final || world.Rand.NextDouble() > 0.8)
            {
                // Color channels are drawn from 130 to 254 and alpha from 30 to 79. The color is
                // packed, byte-reversed and written onto the shared particlesHeld together with
                // position, size, quad model and a linear fade before spawning.
                int C = 130 + api.World.Rand.Next(125);
                int Co = 130 + api.World.Rand.Next(125);
                int Com = 130 + api.World.Rand.Next(125);
                int A = 30 + api.World.Rand.Next(50);

                int b = 110 + world.Rand.Next(15);
                int f = 100 + world.Rand.Next(50);
                particlesHeld.VertexFlags = 100;
                particlesHeld.MinPos = pos;
                particlesHeld.MinSize = 0.2f;
                particlesHeld.ParticleModel = EnumParticleModel.Quad;
                particlesHeld.OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -150f);
                particlesHeld.Color = ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(A, C, Co, Com));
                world.SpawnParticles(particlesHeld);
            }
        }
    }
}
