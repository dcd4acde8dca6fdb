/*
 * Defines the mod's resource items. ItemCreatureRM spawns an entity at the clicked block, building
 * the entity type from the item's own code parts. The other items add localized tooltips keyed on
 * the first code part; several show text or act only when the holder's watched bool
 * "entitybehavior-player-ismagicunlocked_rm" is true. Crafting or picking up Abysium or Arcanus
 * sends an achievement unlock through RMHelpers. Crystallized memories is a hold-to-use item:
 * start requires sneaking, step keeps the use alive for 5 seconds, then it grants mana-level exp
 * and removes one item from the right hand.
 */
using System;
using System.Linq;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using System.Numerics;
using dravolor.src.common.entity;
using dravolor.src.system;
using dravolor.src.system.enums;

namespace dravolor.src.common.item.resource
{
    #region ItemCreature
    /// <summary>
    /// Places a creature, like a spawn egg. The entity type comes from the item code, and a few
    /// path patterns mark the spawn as a summoned creature or bind it to its placer.
    /// </summary>
    public class ItemCreatureRM : Item
    {
        public static string NAME { get; } = "ItemCreatureRM";
        public ItemCreatureRM() { }
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }
        /// <summary>
        /// Does nothing unless a block is targeted, and nothing if the player lacks build/break
        /// access to that position under land claims.
        /// </summary>
        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection? blockSel, EntitySelection? entitySel, bool firstEvent, ref EnumHandHandling handHandling)
        {
            if (blockSel == null)
            {
                return;
            }

            IPlayer byPlayer = byEntity.World.PlayerByUid((byEntity as EntityPlayer).PlayerUID);
            if (!byEntity.World.Claims.TryAccess(byPlayer, blockSel.Position, EnumBlockAccessFlags.BuildOrBreak))
            {
                return;
            }
            // Only non-creative players use up one item. This happens before the entity type is
            // resolved.
            if (!(byEntity is EntityPlayer) || byPlayer.WorldData.CurrentGameMode != EnumGameMode.Creative)
            {
                slot.TakeOut(1);
                slot.MarkDirty();
            }

            Random r = new Random();
            int rInt = r.Next(0, 2);
            // Drops the first four characters of the first code part and joins the rest with the
            // second and third parts. For example, code parts "abcdwolf", "male" and "adult" give
            // "wolf-male-adult" in the item's domain.
            var eType = new AssetLocation(Code.Domain, FirstCodePart(0).Substring(4) + "-" + FirstCodePart(1) + "-" + FirstCodePart(2));
            EntityProperties entityType = byEntity.World.GetEntityType(eType);
            // An unknown type is logged, and on the client it is also shown as an in-game error.
            // The method returns without spawning.
            if (entityType == null)
            {
                byEntity.World.Logger.Error("ItemCreature: No such entity - {0}", eType);
                if (api.World.Side == EnumAppSide.Client)
                {
                    (api as ICoreClientAPI).TriggerIngameError(this, "nosuchentity", string.Format("No such entity loaded - '{0}'.", eType));
                }
                return;
            }
            Entity entity = byEntity.World.ClassRegistry.CreateEntity(entityType);
            if (entity != null)
            {
                // Spawns in the neighbouring block on the clicked face unless the selection is
                // already offset, centred on X and Z by +0.5. For example, the top face of block
                // (10,64,20) gives (10.5, 65, 20.5).
                entity.Pos.X = blockSel.Position.X + (double)((!blockSel.DidOffset ? blockSel.Face.Normali.X : 0) + 0.5f);
                entity.Pos.Y = blockSel.Position.Y + (double)(!blockSel.DidOffset ? blockSel.Face.Normali.Y : 0);
                entity.Pos.Z = blockSel.Position.Z + (double)((!blockSel.DidOffset ? blockSel.Face.Normali.Z : 0) + 0.5f);
                // Random facing in the range 0 to 2π radians.
                entity.Pos.Yaw = (float)byEntity.World.Rand.NextDouble() * ((float)Math.PI * 2f);
                entity.Pos.SetFrom(entity.Pos);
                // Starts the fall-tracking position at the spawn point, so the entity's fall is
                // measured from there.
                entity.PositionBeforeFalling.Set(entity.Pos.X, entity.Pos.Y, entity.Pos.Z);
                entity.Attributes.SetString("origin", "playerplaced");
                // Set is summoned creature for controls of this entity type
                if (Code.Path.Contains("elementalsentry-"))
                {
                    ((EntitySentryRM)entity).IsSummonedCreature = true;
                }
                // The cast requires any item whose path contains "elementaldrone-" to spawn an
                // EntityDroneRM. The sentry check above has the same requirement for
                // EntitySentryRM.
                if (Code.Path.Contains("elementaldrone-"))
                {
                    ((EntityDroneRM)entity).IsSummonedCreature = true;
                }
                // Drone Summoner Look for JSON property to determine if should setting summoner for bond
                if (Attributes?.IsTrue("setGuardedEntityAttribute") == true)
                {
                    // Stores the placer's entity id in a watched attribute, and the UID as well
                    // for players, so the spawned entity can find who it guards.
                    entity.WatchedAttributes.SetLong("guardedEntityId", (byEntity).EntityId);
                    if (byEntity is EntityPlayer guardedPlayer)
                    {
                        entity.WatchedAttributes.SetString("guardedPlayerUid", guardedPlayer.PlayerUID);
                    }
                }
                byEntity.World.SpawnEntity(entity);
                // Set only after a successful spawn, so the default interaction is suppressed only
                // then.
                handHandling = EnumHandHandling.PreventDefaultAction;
            }
        }
    }
    #endregion
    #region ItemAbysium
    /// <summary>
    /// Abysium resource: a tooltip, an eat action gated behind unlocked magic plus Ctrl+Shift, and
    /// an achievement on crafting or pickup.
    /// </summary>
    public class ItemAbysiumRM : Item
    {
        public static string NAME { get; } = "ItemAbysiumRM";
        /// <summary>
        /// Watched-attribute key for the player's magic-unlocked flag, also used by the other items
        /// here.
        /// </summary>
        protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";
        public ItemAbysiumRM() { }
        /// <summary>
        /// The lore line is added only on the client. The " " entry and the base info are added on
        /// both sides.
        /// </summary>
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            string codePart1 = inSlot.Itemstack.Collectible.FirstCodePart(0);
            if (api.World.Side.IsClient())
            {
                dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + codePart1 + "-1"));
            }
            dsc.AppendLine(Lang.Get(" "));
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }
        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            // True when the attribute is missing or set to false, so only an explicit true unlocks
            // the item.
            if (!byEntity.WatchedAttributes.HasAttribute(this.IsMagicUnlockedTextOnly) || byEntity.WatchedAttributes.HasAttribute(this.IsMagicUnlockedTextOnly) && byEntity.WatchedAttributes.GetBool(this.IsMagicUnlockedTextOnly, false) == false)
            {
                RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisisbeyondyourcomprehension");
            }
            else if (byEntity.Controls.CtrlKey == true && byEntity.Controls.ShiftKey == true)
            {
                // Consume the item through its behaviors, or eat it if none handled it
                EnumHandHandling behaviorHandHandling = EnumHandHandling.NotHandled;
                // Follows the base item pattern. Any behavior that does not pass through sets the
                // handling. PreventSubsequent returns at once, so nothing is eaten.
                bool handledByBehavior = false;
                foreach (CollectibleBehavior behavior in CollectibleBehaviors)
                {
                    EnumHandling behaviorHandling = EnumHandling.PassThrough;
                    behavior.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref behaviorHandHandling, ref behaviorHandling);
                    if (behaviorHandling != EnumHandling.PassThrough)
                    {
                        handling = behaviorHandHandling;
                        handledByBehavior = true;
                    }
                    if (behaviorHandling == EnumHandling.PreventSubsequent)
                    {
                        return;
                    }
                }
                if (!handledByBehavior)
                {
                    // Eating runs only when no behavior claimed the interaction. The handling it
                    // produces is copied out.
                    tryEatBegin(slot, byEntity, ref behaviorHandHandling, "eat", 1);
                    handling = behaviorHandHandling;
                }
            }
            else
            {
                // Unlocked, but without both Ctrl and Shift: the normal item interaction runs.
                base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);
            }
        }

        /// <summary>
        /// Crafting triggers the "achievementnetherite" unlock packet. The method returns false
        /// without touching the slots.
        /// </summary>
        public override bool ConsumeCraftingIngredients(ItemSlot[] slots, ItemSlot outputSlot, IRecipeBase matchingRecipe)
        {
            RMHelpers.SendPacketPlayerMagicalAchievementUnlock(api.World, EAchievementTriggers.achievementnetherite.ToString(), true);
            return false;
        }
        /// <summary>
        /// Picking the stack up sends the same achievement from the server side for the collecting
        /// entity.
        /// </summary>
        public override void OnCollected(ItemStack stack, Vintagestory.API.Common.Entities.Entity entity)
        {
            RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(api.World, entity, EAchievementTriggers.achievementnetherite.ToString(), true);
        }
    }
    #endregion
    #region Artifacts
    #region School of The Weave
    /// <summary>
    /// Arcanus artifact. Same pattern as Abysium, but it has no interaction and uses the
    /// craft-arcanus achievement.
    /// </summary>
    public class ItemArcanusRM : Item
    {
        public static string NAME { get; } = "ItemArcanusRM";
        public ItemArcanusRM() { }
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            string codePart1 = inSlot.Itemstack.Collectible.FirstCodePart(0);
            // On the client, the tooltip shows either the lore line or the "beyond your
            // comprehension" text, depending on the local player's unlocked flag.
            if (api.World.Side.IsClient())
            {
                var capi = api as ICoreClientAPI;
                if (capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm") &&
                    capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false) == true)
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + codePart1 + "-1"));
                }
                else
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                }
            }
            dsc.AppendLine(Lang.Get(" "));
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }
        public override bool ConsumeCraftingIngredients(ItemSlot[] slots, ItemSlot outputSlot, IRecipeBase matchingRecipe)
        {
            RMHelpers.SendPacketPlayerMagicalAchievementUnlock(api.World, EAchievementTriggers.achievementcraftarcanus.ToString(), true);
            return false;
        }
        public override void OnCollected(ItemStack stack, Vintagestory.API.Common.Entities.Entity entity)
        {
            RMHelpers.SendFromServerPlayerMagicalAchievementUnlock(api.World, entity, EAchievementTriggers.achievementcraftarcanus.ToString(), true);
        }
    }
    /// <summary>
    /// Artifact core. Its tooltip line is added on every side with no unlock check.
    /// </summary>
    public class ItemArtifactCoreRM : Item
    {
        public static string NAME { get; } = "ItemArtifactCoreRM";
        public ItemArtifactCoreRM() { }
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            string codePart1 = inSlot.Itemstack.Collectible.FirstCodePart(0);
            dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + codePart1 + "-1"));
            dsc.AppendLine(Lang.Get(" "));
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }
    }
    /// <summary>
    /// Consumable that adds experience toward the next max-mana level after a 5-second sneaking
    /// use.
    /// </summary>
    public class ItemCrystallizedMemoriesRM : Item
    {
        public static string NAME { get; } = "ItemCrystallizedMemoriesRM";
        protected string IsMagicUnlockedTextOnly { get; } = "entitybehavior-player-ismagicunlocked_rm";
        /// <summary>
        /// Watched-attribute key holding the exp needed for the next max-mana level. Reads default
        /// to 20 when it is missing.
        /// </summary>
        protected string MaxExpToNextMaxManaLevelTextOnly { get; } = "entitybehavior-resource-maxexptonextmaxmanalevel_rm";
        public dravolor.src.common.particle.ParticleSystemRM ParticlesRM;
        public SimpleParticleProperties particlesHeld;
        /// <summary>
        /// Assigned in OnLoaded. It is null on the server, so it is only dereferenced under
        /// client-side checks.
        /// </summary>
        private ICoreClientAPI capi { get; set; }
        /// <summary>
        /// When the config locks magic to one class, the "characterClass" watched attribute must
        /// equal this value.
        /// </summary>
        private string RustMageClassName = "rustmage";
        private string WACharacterClassStringName = "characterClass";
        //
        public ItemCrystallizedMemoriesRM() { }
        /// <summary>
        /// Builds the particle helpers once per item load. ParticlesRM drives the use-step effect,
        /// and particlesHeld is a reusable template that SpawnParticles reconfigures.
        /// </summary>
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);

            capi = api as ICoreClientAPI;

            // Instances like RMParticleSystem

            this.ParticlesRM = new dravolor.src.common.particle.ParticleSystemRM();
            this.ParticlesRM.InitEntityParticles();

            EnumParticleModel eModel;
            int rColor = 130;
            int gColor = 130;
            int bColor = 130;
            int alpha = 220;
            // Grey (130,130,130) cube particles at alpha 220, with velocities in ±0.1 on each
            // axis.
            this.particlesHeld = new SimpleParticleProperties(1f, 1f, ColorUtil.ToRgba(alpha, rColor, gColor, bColor), new Vec3d(), new Vec3d(), new Vec3f(-0.1f, -0.1f, -0.1f), new Vec3f(0.1f, 0.1f, 0.1f), 1.5f, 0.0f, 0.5f, 0.75f, eModel = EnumParticleModel.Cube);
            this.particlesHeld.SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.6f);
            this.particlesHeld.AddPos.Set(0.10000000149011612, 0.10000000149011612, 0.10000000149011612);
            this.particlesHeld.addLifeLength = 0.5f;
            this.particlesHeld.RandomVelocityChange = true;

        }
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            string codePart1 = inSlot.Itemstack.Collectible.FirstCodePart(0);
            if (api.World.Side.IsClient())
            {
                var capi = api as ICoreClientAPI;
                if (capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm"))
                {
                    if (capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm", false) == true)
                    {
                        // Passes the configured exp fraction as a whole percentage. For example,
                        // 0.25 becomes 25. Locked or unknown players get no lore line.
                        dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + codePart1 + "-1", (int)(DravoLor.config.ITEMCRYSTALLIZEDMEMORY_BASE_EXPGAIN * 100f)));
                    }
                }
            }
            dsc.AppendLine(Lang.Get(" "));
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }
        /// <summary>
        /// The sneak + right-click hint appears only on the client and only when the unlocked flag
        /// is true. Every other case returns an empty array.
        /// </summary>
        public override WorldInteraction[] GetHeldInteractionHelp(ItemSlot inSlot)
        {
            if (api.World.Side.IsClient())
            {
                if (capi.World.Player.Entity.WatchedAttributes.HasAttribute(this.IsMagicUnlockedTextOnly) == false)
                {
                    return [];
                }
                else if (capi.World.Player.Entity.WatchedAttributes.HasAttribute(this.IsMagicUnlockedTextOnly) == true &&
                capi.World.Player.Entity.WatchedAttributes.GetBool(this.IsMagicUnlockedTextOnly, false) == false)
                {
                    return [];
                }
                else
                {
                    return [
                    new WorldInteraction()
                        {
                            ActionLangCode = "dravolor:heldinteraction-world-consumeforexp",
                            HotKeyCode = "sneak",
                            MouseButton = EnumMouseButton.Right
                        }
                    ];
                }
            }
            else { return []; }
        }
        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection? blockSel, EntitySelection? entitySel, bool firstEvent, ref EnumHandHandling handHandling)
        {
            
            // Later events in the same press are ignored.
            if (!firstEvent) { return; }

            if (byEntity == null)
            {
                return;
            }

            // Locked holders get the message and then fall back to the default interaction.
            if (!byEntity.WatchedAttributes.HasAttribute(this.IsMagicUnlockedTextOnly) || byEntity.WatchedAttributes.HasAttribute(this.IsMagicUnlockedTextOnly) && byEntity.WatchedAttributes.GetBool(this.IsMagicUnlockedTextOnly, false) == false)
            {
                RMHelpers.SendPacketPlayerMessage(byEntity.World, "msg-world-thisisbeyondyourcomprehension");
                base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handHandling);
                return;
            }
            else
            {
                if (byEntity is EntityPlayer)
                {
                    EntityPlayer entityPlayer = byEntity as EntityPlayer;
                    if (entityPlayer.WatchedAttributes.HasAttribute(this.IsMagicUnlockedTextOnly) && entityPlayer.WatchedAttributes.GetBool(this.IsMagicUnlockedTextOnly, false) == true)
                    {
                        // With sneak held, PreventDefault claims the interaction, so the engine
                        // goes on to call OnHeldInteractStep. Without sneak, the holder is told to
                        // sneak and nothing is claimed.
                        if (entityPlayer.Controls.Sneak == true)
                        {
                            handHandling = EnumHandHandling.PreventDefault;
                        }
                        else
                        {
                            RMHelpers.SendPacketPlayerMessage(entityPlayer.World, "msg-world-sneaktouse");
                            handHandling = EnumHandHandling.NotHandled;
                        }                    
                        return;
                    }
                }
            }
            // Reached by unlocked entities that are not players, which never start the timed use.
            handHandling = EnumHandHandling.NotHandled;
        }
        /// <summary>
        /// Returning true keeps the use going. Returning false ends it, either after consumption or
        /// when a rule is broken.
        /// </summary>
        public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            if (byEntity == null) return false;
            if (byEntity is EntityPlayer)
            {
                EntityPlayer eP = (EntityPlayer)byEntity;
                var equipedSlot = byEntity.LeftHandItemSlot?.Itemstack?.Collectible;
                // Moving or jumping at any point interrupts the use.
                if (eP.Controls.TriesToMove || eP.Controls.Jump)
                {
                    SendServerToPlayerMessage(eP, "msg-world-useinterrupted");
                    return false;
                }
                else if (eP.WatchedAttributes.HasAttribute(this.IsMagicUnlockedTextOnly) && eP.WatchedAttributes.GetBool(this.IsMagicUnlockedTextOnly, false) == true)
                {
                    // Releasing sneak during the use also ends it.
                    if (eP.Controls.Sneak == false)
                    {
                        SendServerToPlayerMessage(eP, "msg-world-staysneakingtouse");
                        return false;
                    }

                    if (eP.World.Side == EnumAppSide.Client)
                    {
                        // Particles are spawned only on the client, on every step call.
                        this.ParticlesRM.SpawnParticleItemUseStep(byEntity.World, byEntity, true, 4);
                    }

                    if (eP.WatchedAttributes.HasAttribute(this.IsMagicUnlockedTextOnly) && eP.WatchedAttributes.GetBool(this.IsMagicUnlockedTextOnly, false) == true)
                    {
                        // The first 5 seconds of holding just keep the use alive.
                        if (secondsUsed < 5f) {
                            return true;
                        }
                        else
                        {
                            // Nothing is granted unless the current-exp attribute already exists.
                            // The use still ends, and the item is kept.
                            if (eP.WatchedAttributes.HasAttribute("entitybehavior-resource-currentexptonextmaxmanalevel_rm"))
                            {
                                if (DravoLor.config.LOCK_ALL_MAGIC_TO_RUSTMAGE_ONLY == true)
                                {
                                    if (eP.WatchedAttributes.HasAttribute(WACharacterClassStringName))
                                    {
                                        // A missing class reads as "commoner", so it never matches
                                        // the required class.
                                        if (eP.WatchedAttributes.GetString(WACharacterClassStringName, "commoner").Equals(RustMageClassName))
                                        {
                                            float maxEXPtoNextLevel = eP.WatchedAttributes.GetFloat(MaxExpToNextMaxManaLevelTextOnly, 20f);
                                            // The gain is a fraction of the requirement. For
                                            // example, 20 needed × 0.25 adds 5 exp to the current
                                            // value.
                                            float addedExp = maxEXPtoNextLevel * DravoLor.config.ITEMCRYSTALLIZEDMEMORY_BASE_EXPGAIN;
                                            eP.WatchedAttributes.SetFloat("entitybehavior-resource-currentexptonextmaxmanalevel_rm", eP.WatchedAttributes.GetFloat("entitybehavior-resource-currentexptonextmaxmanalevel_rm", 0f) + addedExp);
                                            // Marking the path dirty makes the changed watched
                                            // attribute sync.
                                            eP.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentexptonextmaxmanalevel_rm");
                                            // One item is removed from the right-hand slot, not
                                            // from the slot argument.
                                            byEntity.RightHandItemSlot.TakeOut(1);
                                            byEntity.RightHandItemSlot.MarkDirty();
                                        }
                                    }
                                }
                                else
                                {
                                    float maxEXPtoNextLevel = eP.WatchedAttributes.GetFloat(MaxExpToNextMaxManaLevelTextOnly, 20f);
                                    float addedExp = maxEXPtoNextLevel * DravoLor.config.ITEMCRYSTALLIZEDMEMORY_BASE_EXPGAIN;
                                    eP.WatchedAttributes.SetFloat("entitybehavior-resource-currentexptonextmaxmanalevel_rm", eP.WatchedAttributes.GetFloat("entitybehavior-resource-currentexptonextmaxmanalevel_rm", 0f) + addedExp);
                                    eP.WatchedAttributes.MarkPathDirty("entitybehavior-resource-currentexptonextmaxmanalevel_rm");
                                    byEntity.RightHandItemSlot.TakeOut(1);
                                    byEntity.RightHandItemSlot.MarkDirty();
                                }
                            }
                        }
                    }
                }             
            }
            // Also reached by non-player entities and by players whose unlocked flag is false.
            return false;
        }
        /// <summary>
        /// Always allows cancellation for a non-null entity.
        /// </summary>
        public override bool OnHeldInteractCancel(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, EnumItemUseCancelReason cancelReason)
        {
            if (byEntity == null) return false;
            if (byEntity is EntityPlayer)
            {
                EntityPlayer entityPlayer = (EntityPlayer)byEntity;
            }
            return true;
        }
        /// <summary>
        /// Returns without doing anything on either side. No effect is applied when the use stops.
        /// </summary>
        public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            if (byEntity == null) return;
            if (byEntity.World.Side.IsClient()) return;
        }
        /// <summary>
        /// Empty override, so this item does nothing while idle in a GUI.
        /// </summary>
        public override void InGuiIdle(IWorldAccessor world, ItemStack stack)
        {
        }

        // Currently not in use
        private void SpawnParticles(IWorldAccessor world, Vec3d pos, bool final)
        {
            // Non-final calls spawn only about 20% of the time, when the random roll is above 0.8.
            if (!final && world.Rand.NextDouble() <= 0.8) return;
            // Each colour channel is randomized in 130–254 and alpha in 30–79. These values
            // overwrite the shared particlesHeld template.
            int rColor = 130 + api.World.Rand.Next(125);           
            int gColor = 130 + api.World.Rand.Next(125);;           
            int bColor = 130 + api.World.Rand.Next(125);
            int alpha = 30 + api.World.Rand.Next(50);            
            int gravityModifier = 110 + world.Rand.Next(15);            
            int distanceModifier = 100 + world.Rand.Next(50);
            particlesHeld.VertexFlags = 100;
            particlesHeld.MinPos = pos;
            particlesHeld.MinSize = 0.2f;
            EnumParticleModel eModel;
            particlesHeld.ParticleModel = eModel = EnumParticleModel.Quad;
            particlesHeld.OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -150f);
            // The RGBA value is byte-reversed before it is assigned as the particle colour.
            particlesHeld.Color = ColorUtil.ReverseColorBytes(ColorUtil.ToRgba(alpha, rColor, gColor, bColor));
            world.SpawnParticles(particlesHeld);
        }
        /// <summary>
        /// Sends a localized "dravolor:" chat notification only on the server. The client-side
        /// calls made during OnHeldInteractStep send nothing.
        /// </summary>
        private void SendServerToPlayerMessage(EntityPlayer byEntityIn, string messageIn)
        {
            if (byEntityIn.World.Side == EnumAppSide.Server)
            {
                IServerPlayer sPlayer = byEntityIn.World.PlayerByUid(byEntityIn.PlayerUID) as IServerPlayer;
                sPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:" + messageIn), EnumChatType.Notification);
            }
        }
    }
    #endregion
    #endregion
}
