/*
 * A pet entity bound to an owner through a watched attribute holding the owner's player UID. Each
 * tick it removes itself when that attribute is missing or the owner's server connection is not in
 * the playing state. Wisp and supporter variants get a slight upward push, emit light through
 * LightHsv and spawn colored particles on the client. The owner can toggle sit by interacting with
 * an empty hand, and the info text shows health, state and owner. Die clears the owner's
 * active-pet attributes, sends a chat notice and starts a spawn cooldown, depending on the despawn
 * reason.
 */
using System.Collections.Generic;
using System.Text;
using Cairo;
using dravolor.src.system;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.Client.NoObf;
using Vintagestory.GameContent;
using Vintagestory.ServerMods.NoObf;

namespace dravolor.src.common.entity.familiar
{
    public class EntityPetRM : EntityAgent
    {
        public static string NAME { get; } = "EntityPetRM";

        float petDurationS;
        long lastPetTotalMs;
        public Dictionary<string, float> dic = new();

        public EntityPetRM() { }

        /// <summary>
        /// A fixed density reported to the engine whatever the entity's properties say.
        /// </summary>
        public override float MaterialDensity
        {
            get { return 100; }
        }

        public override void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d)
        {
            base.Initialize(properties, api, InChunkIndex3d);
        }

        public override void OnEntitySpawn()
        {
            base.OnEntitySpawn();
            // A stored name of a single space selects the localized default built from the code
            // path, e.g. code wisp-1 gives key dravolor:item-creature-wisp-1; any other stored
            // value becomes the name tag. A missing attribute reads as "none" here and falls to
            // the second branch.
            if (WatchedAttributes.GetString("player-watchedattribute-pet-storedname_rm", "none").Equals(" "))
            {
                if (GetBehavior<EntityBehaviorNameTag>().DisplayName !=WatchedAttributes.GetString("player-watchedattribute-pet-storedname_rm"))
                {
                    GetBehavior<EntityBehaviorNameTag>().SetName(Lang.Get("dravolor:item-creature-" + Code.Path));
                }
            }
            else
            {
                if (GetBehavior<EntityBehaviorNameTag>().DisplayName != WatchedAttributes.GetString("player-watchedattribute-pet-storedname_rm"))
                {
                    GetBehavior<EntityBehaviorNameTag>().SetName(WatchedAttributes.GetString("player-watchedattribute-pet-storedname_rm"));
                }
            }
        }

        public override void OnGameTick(float dt)
        {
            // Unload as the reason lets Die clear the owner's pet attributes without the chat
            // notice or the cooldown.
            if (!WatchedAttributes.HasAttribute("entity-watchedattribute-petowner_rm"))
            {
                RMReferences.Logger("Error occurred. This pet has no owner #1!");
                Die(EnumDespawnReason.Unload);
            }
            else if (World.PlayerByUid(WatchedAttributes.GetString("entity-watchedattribute-petowner_rm", " ")) is IServerPlayer sp)
            {
                if(sp.ConnectionState != EnumClientState.Playing)
                {
                    RMReferences.Logger("Error occurred. This pet has no owner #2!");
                    Die(EnumDespawnReason.Unload);
                }
            }
            // More than 400 ms of game time since lastPetTotalMs resets petDurationS to zero.
            if (World.ElapsedMilliseconds - lastPetTotalMs > 400)
            {
                petDurationS = 0f;
            }
            base.OnGameTick(dt);
            // Variants are told apart by substrings of the entity code path.
            if (Code.Path.Contains("-wisp") || Code.Path.Contains("-supporter1-2"))
            {
                if (FeetInLiquid)
                {
                    // While the feet are in liquid, vertical motion gains 0.001 per tick.
                    Pos.Motion.Set(new Vec3d(Pos.Motion.X, Pos.Motion.Y + 0.001, Pos.Motion.Z));
                }
                Block blockbelow = World.BlockAccessor.GetBlock(new BlockPos(Pos.XYZInt.X, Pos.XYZInt.Y - 1, Pos.XYZInt.Z,0));
                // Blocks without collision boxes give no push, so the extra 0.000025 lift applies
                // only over blocks with collision boxes.
                if(blockbelow.CollisionBoxes != null)
                {
                    Pos.Motion.Set(new Vec3d(Pos.Motion.X, Pos.Motion.Y + 0.000025, Pos.Motion.Z));
                }
                // Particles are visual only, so they are spawned just on the client.
                if (World.Side.IsClient())
                {
                    Vec3d pPos = new(Pos.X, Pos.Y + 0.1f, Pos.Z);
                    Vec3d pPos2 = new(Pos.X, Pos.Y + 0.1f, Pos.Z);
                    // Alpha is 80 to 127, because the upper bound of Next is exclusive; both
                    // colors share it.
                    int particleAlpha = World.Rand.Next(80, 128);
                    int particlecolor = ColorUtil.ColorFromRgba(140, 140, 1, particleAlpha);
                    int particlecolor2 = ColorUtil.ColorFromRgba(255, 255, 255, particleAlpha);
                    // The variant checks run in sequence, so if a code matched more than one
                    // substring, the last matching check would set the colors.
                    if (Code.Path.Contains("-wisp-1"))
                    {
                        particlecolor = ColorUtil.ColorFromRgba(140, 140, 1, particleAlpha);
                        particlecolor2 = ColorUtil.ColorFromRgba(140, 140, 100, particleAlpha);
                    }
                    if (Code.Path.Contains("-wisp-2"))
                    {
                        particlecolor = ColorUtil.ColorFromRgba(140, 140, 140, particleAlpha);
                        particlecolor2 = ColorUtil.ColorFromRgba(240, 240, 240, particleAlpha);
                    }
                    if (Code.Path.Contains("-wisp-3"))
                    {
                        particlecolor = ColorUtil.ColorFromRgba(140, 1, 140, particleAlpha);
                        particlecolor2 = ColorUtil.ColorFromRgba(140, 100, 140, particleAlpha);
                    }
                    if (Code.Path.Contains("-wisp-4"))
                    {
                        particlecolor = ColorUtil.ColorFromRgba(50, 50, 250, particleAlpha);
                        particlecolor2 = ColorUtil.ColorFromRgba(100, 100, 250, particleAlpha);
                    }
                    if (Code.Path.Contains("-supporter1-2"))
                    {
                        particlecolor = ColorUtil.ColorFromRgba(0, 140, 140, particleAlpha);
                        particlecolor2 = ColorUtil.ColorFromRgba(0, 240, 240, particleAlpha);
                    }

                    // Both spawn positions are the same point 0.1 above the feet. Lifetime is 1,
                    // gravity effect is 0, and the size works out to (0.0625 + r*0.25)/2, which
                    // falls between 0.03125 and 0.15625. The second call uses the lighter color
                    // and a 0.07 quantity.
                    World.SpawnParticles(0.05f, particlecolor, pPos, pPos2, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 1, 0, (0.0625f + (float)World.Rand.NextDouble() * 0.25f) / 2);
                    World.SpawnParticles(0.07f, particlecolor2, pPos, pPos2, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 1, 0, (0.0625f + (float)World.Rand.NextDouble() * 0.25f) / 2);
                }
            }
        }

        public override void OnInteract(EntityAgent byEntity, ItemSlot itemslot, Vec3d hitPosition, EnumInteractMode mode)
        {
            // Attacks and any other non-interact modes go to the base handling unchanged.
            if (mode != EnumInteractMode.Interact)
            {
                base.OnInteract(byEntity, itemslot, hitPosition, mode);
                return;
            }
            if (byEntity is EntityPlayer)
            {
                EntityPlayer entityplayer = (EntityPlayer)byEntity;

                // A sneaking interact does nothing here; a plain interact requires an empty right
                // hand and a matching owner UID.
                if (!entityplayer.Controls.Sneak)
                {
                    if (!entityplayer.RightHandItemSlot.Empty)
                    {
                        return;
                    }
                    if (WatchedAttributes.GetString("entity-watchedattribute-petowner_rm") != entityplayer.PlayerUID)
                    {
                        return;
                    }
                    if (HasBehavior<EntityBehaviorCommandable>())
                    {
                        // The message is chosen from the state after the toggle: sitting sends the
                        // waiting message, standing sends the following message.
                        GetBehavior<EntityBehaviorCommandable>().Sit = !GetBehavior<EntityBehaviorCommandable>().Sit;
                        
                        if (!GetBehavior<EntityBehaviorCommandable>().Sit)
                        {
                            RMHelpers.SendPacketPlayerMessage(entityplayer.World, "msg-world-petisnowfollowing");
                        }
                        else
                        {
                            RMHelpers.SendPacketPlayerMessage(entityplayer.World, "msg-world-petisnowwaiting");
                        }

                    }

                }

            }
        }


 
        public override string GetInfoText()
        {
            StringBuilder stringBuilder = new StringBuilder();
            // The health line is built only on the client and only when a health tree exists.
            if (World.Side == EnumAppSide.Client)
            {
                ITreeAttribute healthTree = WatchedAttributes.GetTreeAttribute("health");
                if (healthTree != null)
                {
                    stringBuilder.AppendLine(Lang.Get("dravolor:entityinfo-health", healthTree.GetFloat("currenthealth"), healthTree.GetFloat("maxhealth")));
                }
            }
            if (HasBehavior<EntityBehaviorCommandable>())
            {
                if (GetBehavior<EntityBehaviorCommandable>().Sit)
                {
                    stringBuilder.AppendLine(Lang.Get("dravolor:entityinfo-statewaiting"));
                }
                else
                {
                    stringBuilder.AppendLine(Lang.Get("dravolor:entityinfo-statefollowing"));
                }
            }
            if (WatchedAttributes.HasAttribute("entity-watchedattribute-petowner_rm"))
                
            {
                string petplayername = Lang.Get("dravolor:owner-offline");
                // An owner who is not found shows the offline label instead of a name.
                if ( World.PlayerByUid(WatchedAttributes.GetString("entity-watchedattribute-petowner_rm")) != null)
                {   
                    petplayername = World.PlayerByUid(WatchedAttributes.GetString("entity-watchedattribute-petowner_rm")).PlayerName;
                }
                stringBuilder.AppendLine(Lang.Get("dravolor:owner-belongsto")  +Lang.Get(": {0}", petplayername));
            }
            else
            {
                stringBuilder.AppendLine(Lang.Get("dravolor:owner-belongsto") + ": " + Lang.Get("dravolor:owner-noowner" ) + "!");
            }
            stringBuilder.AppendLine(Lang.Get(" "));
            if (Api.World.Side.IsClient())
            {
                // The follow-toggle hint appears only for the local player who owns this pet.
                if (WatchedAttributes.GetString("entity-watchedattribute-petowner_rm") == (Api as ICoreClientAPI).World.Player.PlayerUID)
                {
                    stringBuilder.AppendLine(Lang.Get("dravolor:tooltip-entity-itempet-togglefollow"));
                }
            }
            stringBuilder.AppendLine(Lang.Get("dravolor:tooltip-entity-itempet-pettable"));
            stringBuilder.AppendLine(Lang.Get(" "));
            stringBuilder.AppendLine(Lang.Get("dravolor:tooltip-entity-itempet-handmustbeempty"));
            return stringBuilder.ToString();
        }



        public override byte[] LightHsv {
            get
            {
                // The bytes are hue, saturation and value. Every code containing "-wisp-" glows at
                // value 14 with hue and saturation 0. The supporter variant glows at 14 with hue
                // and saturation 4. All other codes get three zero bytes, which means no light.
                if (Code.Path.Contains("-wisp-"))
                {
                    return new byte[] { 0, 0, 14 };
                }
                else
                {
                    if (Code.Path.Contains("-supporter1-2"))
                    {
                        return new byte[] { 4, 4, 14 };
                    }
                    else
                        return new byte[3];
                }
            }
            
        }

        public bool IsCreatureBelowAir()
        {
            Block blockbelow = FindBlockUnderEntity(this, 1);
            // Block id 0 is air, so this checks that the block one below the feet is empty.
            if (blockbelow.Id == 0)
            {
                return true;
            }
            else
                return false;
        }

        public Block FindBlockUnderEntity(Entity parEntity, int blockpos)
        {
            // The position always comes from this entity's Pos; parEntity only supplies the block
            // accessor. A blockpos of 1 means the block directly under the feet.
            Block blok = parEntity.World.BlockAccessor.GetBlock(new BlockPos(Pos.XYZInt.X, Pos.XYZInt.Y - blockpos, Pos.XYZInt.Z,0));
            return blok;
        }


        public override void Die(EnumDespawnReason reason = EnumDespawnReason.Death, DamageSource? damageSourceForDeath = null)
        {
            // If the owner cannot be found, the pet simply dies through the base class with no
            // attribute or chat handling.
            IPlayer player = World.PlayerByUid(WatchedAttributes.GetString("entity-watchedattribute-petowner_rm", "none"));

            if (player == null)
            {
                base.Die(reason, damageSourceForDeath);
                return;
            }
            EntityPlayer pplayer = player.Entity;

            if (pplayer != null)
            {
                // Every reason except Expire resets the owner's active flag and stored pet id to
                // 0. MarkPathDirty makes both changes sync to clients.
                if (!reason.Equals(EnumDespawnReason.Expire))
                {
                    pplayer.WatchedAttributes.SetBool("player-watchedattributes-pet-isactive_rm", false);
                    pplayer.WatchedAttributes.MarkPathDirty("player-watchedattributes-pet-isactive_rm");
                    pplayer.WatchedAttributes.SetLong("player-watchedattributes-pet-entityid_rm", 0);
                    pplayer.WatchedAttributes.MarkPathDirty("player-watchedattributes-pet-entityid_rm");
                }

                // For a death by a mob, the owner is told the killer's name and, since the reason
                // is not Expire, gets a 300 cooldown. Expire still sends the notice but keeps the
                // attributes and skips the cooldown. Unload skips this block entirely.
                if (reason != EnumDespawnReason.Unload)
                {

                    if (World.Side == EnumAppSide.Server)
                    { 
                    IServerPlayer splayer = World.PlayerByUid(pplayer.PlayerUID) as IServerPlayer;
                        if (damageSourceForDeath != null && damageSourceForDeath.SourceEntity != null)
                        {
                                splayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:msg-world-yourpethasbeenkilledby", damageSourceForDeath.SourceEntity.GetName()),EnumChatType.Notification);
                        }
                        else
                        {
                                splayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:msg-world-yourpethasbeenkilled"), EnumChatType.Notification);
                        }
                        if (!reason.Equals(EnumDespawnReason.Expire))
                        {
                            RMHelpers.SendPacketApplyDebuffCooldownForPetSpawning(300, pplayer);
                        }
                    }

                    
                }
            }
            base.Die(reason, damageSourceForDeath);
        }

        /// <summary>
        /// An empty override, so whatever the base class does on landing never runs for this
        /// entity.
        /// </summary>
        public override void OnFallToGround(double motionY)
        {

        }

    }
}
