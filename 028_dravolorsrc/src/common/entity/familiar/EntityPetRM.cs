/*
 * Runs a pet entity that is bound to one owner through a player UID kept in watched attributes.
 * Each tick it kills itself with the Unloaded reason when the owner attribute is missing or the
 * owner is no longer in the Playing state. Wisp and supporter1-2 variants also get small upward
 * motion and, on the client, two tinted particle puffs. An owner who interacts with an empty hand
 * toggles the commandable Sit flag, and GetInfoText reports health, state and owner. Die clears
 * the owner's pet flags, messages the owner and applies a spawn cooldown, each depending on the
 * despawn reason.
 */
using System.Collections.Generic;
using System.Text;
using dravolor.src.system;
using dravolor.src.system.enums.spells;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.common.entity.familiar;

public class EntityPetRM : EntityAgent
{
    public EntityPetRM() : base()
    {
    }

    public Dictionary<string, float> dic = new Dictionary<string, float>();

    private float petDurationS;
    private long lastPetTotalMs;

    /// <summary>
    /// Fixed density of 100 for every pet variant.
    /// </summary>
    public override float MaterialDensity
    {
        get
        {
            return 100;
        }
    }

    public static string NAME { get; } = "EntityPetRM";

    public override void Initialize(EntityProperties properties, ICoreAPI api, long InChunkIndex3d)
    {
        base.Initialize(properties, api, InChunkIndex3d);
    }

    public override void OnEntitySpawn()
    {
        base.OnEntitySpawn();

        // A stored name equal to a single space selects the localized default name built from the
        // entity code path; any other stored value is applied as the name tag directly. Both
        // branches only call SetName when the tag differs from the stored string.
        if (WatchedAttributes.GetString("player-watchedattribute-pet-storedname_rm", "none").Equals(" "))
        {
            if (GetBehavior<EntityBehaviorNameTag>().DisplayName != WatchedAttributes.GetString("player-watchedattribute-pet-storedname_rm", null))
            {
                GetBehavior<EntityBehaviorNameTag>().SetName(Lang.Get($"dravolor:item-creature-" + Code.Path));
            }
        }
        else
        {
            if (GetBehavior<EntityBehaviorNameTag>().DisplayName != WatchedAttributes.GetString("player-watchedattribute-pet-storedname_rm", null))
            {
                GetBehavior<EntityBehaviorNameTag>().SetName(WatchedAttributes.GetString("player-watchedattribute-pet-storedname_rm", null));
            }
        }
    }

    public override void OnGameTick(float dt)
    {
        // Dying with Unloaded here clears the owner's pet flags in Die but sends no death message.
        // If PlayerByUid yields no server player, the pattern fails and the pet stays alive.
        if (!WatchedAttributes.HasAttribute("entity-watchedattribute-petowner_rm")) { RMReferences.Logger("Error occurred. This pet has no owner #1!"); this.Die(EnumDespawnReason.Unloaded); }
        else if (World.PlayerByUid(WatchedAttributes.GetString("entity-watchedattribute-petowner_rm", " ")) is IServerPlayer anyPlayer && anyPlayer.ConnectionState != EnumClientState.Playing) { RMReferences.Logger("Error occurred. This pet has no owner #2!"); this.Die(EnumDespawnReason.Unloaded); }

        // petDurationS goes back to zero whenever more than 400 ms have passed since
        // lastPetTotalMs.
        if (World.ElapsedMilliseconds - lastPetTotalMs > 400)
        {
            petDurationS = 0;
        }

        base.OnGameTick(dt);

        // Contains("-wisp") also matches every -wisp-N variant. Only these variants get the
        // buoyancy and the particles below.
        if(Code.Path.Contains("-wisp") || Code.Path.Contains("-supporter1-2"))
        {
            // Adds 0.001 to vertical motion on each tick while the feet are in liquid.
            if (FeetInLiquid)
            {
                Pos.Motion.Set(new Vec3d(Pos.Motion.X, Pos.Motion.Y + 0.001, Pos.Motion.Z));
            }

            // Reads the block one below the integer position, in the pet's own dimension. Any
            // block there with collision boxes adds a further 2.5e-05 of upward motion.
            Block floorblock = World.BlockAccessor.GetBlock(new BlockPos(Pos.XYZInt.X, Pos.XYZInt.Y - 1, Pos.XYZInt.Z, Pos.Dimension));

            if (floorblock.CollisionBoxes != null)
            {
                Pos.Motion.Set(new Vec3d(Pos.Motion.X, Pos.Motion.Y + 2.5e-05, Pos.Motion.Z));
            }
            
            if(World.Side.IsClient())
            {
                var VecBefore = new Vec3d(Pos.X, Pos.Y + 0.10000000149011612, Pos.Z);
                var Vecnow = new Vec3d(Pos.X, Pos.Y + 0.10000000149011612, Pos.Z);

                // Random.Next excludes its upper bound, so alpha ranges from 80 to 127, and both
                // particle colors share it on a given tick.
                int ColorAlpha = World.Rand.Next(80, 128);
                
                int color = ColorUtil.ColorFromRgba(140, 140, 1, ColorAlpha);
                
                int color2 = ColorUtil.ColorFromRgba(255, 255, 255, ColorAlpha);

                // These are independent ifs, so when a path matches several of them the last match
                // decides the colors. Wisp paths that match none keep the default colors above.
                if (Code.Path.Contains("-wisp-1"))
                {
                    color = ColorUtil.ColorFromRgba(140, 140, 1, ColorAlpha);
                    color2 = ColorUtil.ColorFromRgba(140, 140, 100, ColorAlpha);
                }

                if (Code.Path.Contains("-wisp-2"))
                {
                    color = ColorUtil.ColorFromRgba(140, 140, 140, ColorAlpha);
                    color2 = ColorUtil.ColorFromRgba(240, 240, 240, ColorAlpha);
                }

                if (Code.Path.Contains("-wisp-3"))
                {
                    color = ColorUtil.ColorFromRgba(140, 1, 140, ColorAlpha);
                    color2 = ColorUtil.ColorFromRgba(140, 100, 140, ColorAlpha);
                }

                if (Code.Path.Contains("-wisp-4"))
                {
                    color = ColorUtil.ColorFromRgba(50, 50, 250, ColorAlpha);
                    color2 = ColorUtil.ColorFromRgba(100, 100, 250, ColorAlpha);
                }

                if (Code.Path.Contains("-supporter1-2"))
                {
                    color = ColorUtil.ColorFromRgba(0, 140, 140, ColorAlpha);
                    color2 = ColorUtil.ColorFromRgba(0, 240, 240, ColorAlpha);
                }

                // Start and end positions are equal, so particles appear at one point and spread
                // only through the velocity range of ±0.125. Size is (0.0625 + r*0.25)/2, so r = 0
                // gives 0.03125 and r near 1 gives almost 0.15625. The first call uses quantity
                // 0.05 with color; the second uses 0.07 with color2.
                World.SpawnParticles(0.05f, color, VecBefore, Vecnow, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 1f, 0f, (0.0625f + ((float)World.Rand.NextDouble() * 0.25f)) / 2f, EnumParticleModel.Quad, null);
                World.SpawnParticles(0.07f, color2, VecBefore, Vecnow, new Vec3f(-0.125f, -0.125f, -0.125f), new Vec3f(0.125f, 0.125f, 0.125f), 1f, 0f, (0.0625f + ((float)World.Rand.NextDouble() * 0.25f)) / 2f, EnumParticleModel.Quad, null);
            }
        }
    }

    public override void OnInteract(EntityAgent byEntity, ItemSlot itemslot, Vec3d hitPosition, EnumInteractMode mode)
    {
        // Only Interact mode is handled here; attacks go to the base handler. Sneaking
        // interactions go to the else branch, which does nothing.
        if (mode != EnumInteractMode.Interact)
        {
            base.OnInteract(byEntity, itemslot, hitPosition, mode);
            return;
        }

        if (byEntity is EntityPlayer entityPlayer)
        {
            if (!entityPlayer.Controls.Sneak)
            {
                if (!entityPlayer.RightHandItemSlot.Empty) { return; }
                // Only the owner can command the pet; a missing owner attribute reads as null,
                // which never equals a player UID.
                if (WatchedAttributes.GetString("entity-watchedattribute-petowner_rm", null) != entityPlayer.PlayerUID) { return; }

                if (HasBehavior<EntityBehaviorCommandable>())
                {
                    // Sit flips on each interaction, and the message reports the new value:
                    // following when Sit is now false, waiting when it is true.
                    GetBehavior<EntityBehaviorCommandable>().Sit = !GetBehavior<EntityBehaviorCommandable>().Sit;

                    if (!GetBehavior<EntityBehaviorCommandable>().Sit)
                    {
                        RMHelpers.SendPacketPlayerMessage(entityPlayer.World, "msg-world-petisnowfollowing");
                    }
                    else
                    {
                        RMHelpers.SendPacketPlayerMessage(entityPlayer.World, "msg-world-petisnowwaiting");
                    }
                }
            }
            else
            {
            }
        }
    }

    public override string GetInfoText()
    {
        StringBuilder infotext = new StringBuilder();

        if (World.Side == EnumAppSide.Client)
        {
            // Health is read from the synced health tree only on the client; when the tree is
            // missing, the line is left out.
            ITreeAttribute healthTree = WatchedAttributes.GetTreeAttribute("health");

            if (healthTree != null)
            {
                infotext.AppendLine(Lang.Get("dravolor:entityinfo-health", healthTree.GetFloat("currenthealth", 0f), healthTree.GetFloat("maxhealth", 0f)));
            }
        }

        if (HasBehavior<EntityBehaviorCommandable>())
        {
            if (GetBehavior<EntityBehaviorCommandable>().Sit)
            {
                infotext.AppendLine(Lang.Get("dravolor:entityinfo-statewaiting"));
            }
            else
            {
                infotext.AppendLine(Lang.Get("dravolor:entityinfo-statefollowing"));
            }
        }

        if (WatchedAttributes.HasAttribute("entity-watchedattribute-petowner_rm"))
        {
            // Falls back to the offline text when the owner UID resolves to no player in this
            // world.
            string ownerstring = Lang.Get("dravolor:owner-offline");
            
            if (World.PlayerByUid(WatchedAttributes.GetString("entity-watchedattribute-petowner_rm", null)) != null)
            {
                ownerstring = World.PlayerByUid(WatchedAttributes.GetString("entity-watchedattribute-petowner_rm", null)).PlayerName;
            }
            
            infotext.AppendLine(Lang.Get("dravolor:owner-belongsto") + Lang.Get(": {0}", ownerstring));
        }
        else { infotext.AppendLine(Lang.Get("dravolor:owner-belongsto") + ": " + Lang.Get("dravolor:owner-noowner") + "!"); }

        infotext.AppendLine(Lang.Get(" "));

        if (Api.World.Side.IsClient())
        {
            // The follow-toggle hint is shown only to the owning client player; the hints below it
            // are shown to everyone.
            if (WatchedAttributes.GetString("entity-watchedattribute-petowner_rm", null) == (Api as ICoreClientAPI).World.Player.PlayerUID)
            {
                infotext.AppendLine(Lang.Get("dravolor:tooltip-entity-itempet-togglefollow"));
            }
        }

        infotext.AppendLine(Lang.Get("dravolor:tooltip-entity-itempet-pettable"));
        infotext.AppendLine(Lang.Get(" "));

        infotext.AppendLine(Lang.Get("dravolor:tooltip-entity-itempet-handmustbeempty"));

        return infotext.ToString();
    }

    public override byte[] LightHsv
    {
        get
        {
            // Wisp paths are checked first, so a path containing both -wisp- and -supporter1-2
            // gets the wisp value. Every other pet gets the last triple, and each read builds a
            // new array.
            if (Code.Path.Contains("-wisp-"))
            {
                return new byte[3]
                    {
                        0,
                        0,
                        14
                    };
            }
            else
            {
                if (Code.Path.Contains("-supporter1-2"))
                {
                    return new byte[3]
                    {
                        4,
                        4,
                        14
                    };
                }
                else
                {
                    return new byte[3]
                    {
                        0,
                        0,
                        0
                    };
                }
            }
        }
    }

    public bool IsCreatureBelowAir()
    {
        // Treats a block Id of 0 one block below the pet as the air case.
        if (FindBlockUnderEntity(this, 1).Id == 0)
        {
            return true;
        }
        return false;
    }

    public Block FindBlockUnderEntity(Entity parEntity, int blockpos)
    {
        // The column comes from this pet's own position and only the dimension is read from
        // parEntity; blockpos is how many blocks down to look.
        Block ablock = parEntity.World.BlockAccessor.GetBlock(new BlockPos(Pos.XYZInt.X, Pos.XYZInt.Y - blockpos, Pos.XYZInt.Z, parEntity.Pos.Dimension));
        return ablock;
    }

    public override void Die(EnumDespawnReason reason = EnumDespawnReason.Death, DamageSource damageSourceForDeath = null)
    {
        // When no owner UID is stored, the lookup uses a fallback string. If no player is found,
        // the pet dies through the base path with no owner updates.
        IPlayer getPlayer = World.PlayerByUid(WatchedAttributes.GetString("entity-watchedattribute-petowner_rm", "none"));

        if (getPlayer == null) { base.Die(reason, damageSourceForDeath); return; }

        EntityPlayer playerIn = getPlayer.Entity;

        if (playerIn != null)
        {
            // Every reason except Expire marks the owner as having no active pet and zeroes the
            // stored entity id; MarkPathDirty pushes each change to clients.
            if(!reason.Equals(EnumDespawnReason.Expire))
            {
                playerIn.WatchedAttributes.SetBool("player-watchedattributes-pet-isactive_rm", false);
                playerIn.WatchedAttributes.MarkPathDirty("player-watchedattributes-pet-isactive_rm");
                playerIn.WatchedAttributes.SetLong("player-watchedattributes-pet-entityid_rm", 0);
                playerIn.WatchedAttributes.MarkPathDirty("player-watchedattributes-pet-entityid_rm");
            }
            
            // Unloaded despawns, including those triggered by the owner checks in OnGameTick, skip
            // the message and the cooldown. Example: Death clears flags, messages and applies the
            // cooldown; Expire only messages; Unloaded only clears flags.
            if(reason != EnumDespawnReason.Unloaded)
            {
                if (World.Side == EnumAppSide.Server)
                {
                    IServerPlayer splayer = World.PlayerByUid(playerIn.PlayerUID) as IServerPlayer;

                    // The killer is named only when the damage source carries a source entity.
                    if (damageSourceForDeath != null && damageSourceForDeath.SourceEntity != null)
                    {
                        splayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:msg-world-yourpethasbeenkilledby", damageSourceForDeath.SourceEntity.GetName()), EnumChatType.Notification, null);
                    }
                    else
                    {
                        splayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:msg-world-yourpethasbeenkilled"), EnumChatType.Notification, null);
                    }

                    if(!reason.Equals(EnumDespawnReason.Expire))
                    {
                        // Applies the pet-spawning cooldown debuff with a value of 300 to the
                        // owner's entity.
                        RMHelpers.ApplySpecificDebuff(ESpellNames.globalcooldownforpetspawning.ToString(), 300, playerIn);
                    }
                }
            }
        }

        // base.Die runs on every path, after the owner bookkeeping above.
        base.Die(reason, damageSourceForDeath);
    }

    public override void OnFallToGround(double motionY)
    {
        // Returns without calling the base, so the base fall-to-ground handling never runs for
        // pets.
        return;
    }
}
