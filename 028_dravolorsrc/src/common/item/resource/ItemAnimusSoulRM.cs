/*
 * Turns a normal soul item into its charged variant by holding use for five seconds while sneaking
 * and standing still within two blocks of a live rift, after which the server swaps the stack and
 * removes the nearest rift. A charged item is used instead on a companion entity, and the server
 * consumes one only if restoring that companion's soul stability succeeds. Start, step and stop
 * each recheck the magic-unlocked attribute, and rift proximity comes from the rift mod system,
 * which keeps a client array and a server list. Tooltips hide details from locked players and add
 * summoned-item and remaining-time lines for non-normal variants.
 */
using dravolor.src.common.entity;
using dravolor.src.common.entity.companion;
using dravolor.src.common.particle;
using dravolor.src.system;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;

namespace dravolor.src.common.item.resource;

public class ItemAnimusSoulRM : Item
{
    /// <summary>
    /// Fetched in OnLoaded; while null, every rift check and rift removal returns false.
    /// </summary>
    protected ModSystemRifts? RiftSys;
    /// <summary>
    /// Shared particle template built in OnLoaded; SpawnParticles overwrites its color, position,
    /// size, model and lifetime on each call before spawning it.
    /// </summary>
    public SimpleParticleProperties particlesHeld;
    protected string IsMagicUnlockedTextOnly
    {
        get { return "entitybehavior-player-ismagicunlocked_rm"; }
    }

    /// <summary>
    /// Initialized in OnLoaded and used for the client-side particles during charging steps and at
    /// the end of a completed charge.
    /// </summary>
    private readonly ParticleSystemRM ParticleSystem = new();

    public static string NAME
    {
        get { return "ItemAnimusSoulRM"; }
    }

    public ItemAnimusSoulRM() : base() { }

    public override void OnLoaded(ICoreAPI api)
    {
        base.OnLoaded(api);

        // The rift system is resolved once per item load, so IsPlayerNearRift and
        // TryRemoveRiftNearPlayer depend on OnLoaded having run.
        RiftSys = this.api.ModLoader.GetModSystem<ModSystemRifts>();

        ParticleSystem.InitEntityParticles();

        particlesHeld = new SimpleParticleProperties(
        1f, 1f,
        ColorUtil.ToRgba(50, 220, 220, 220),
        new Vec3d(),
        new Vec3d(),
        new Vec3f(-0.1f, -0.1f, -0.1f),
        new Vec3f(0.1f, 0.1f, 0.1f),
        1.5f,
        0f,
        0.5f,
        0.75f,
        EnumParticleModel.Cube
        );
        particlesHeld.SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -0.6f);
        particlesHeld.AddPos.Set(0.1f, 0.1f, 0.1f);
        particlesHeld.addLifeLength = 0.15f;
        particlesHeld.RandomVelocityChange = false;
    }
    public override void GetHeldItemInfo(
        ItemSlot inSlot,
        StringBuilder dsc,
        IWorldAccessor world,
        bool withDebugInfo)
    {
        // The first two code parts build the tooltip key; for parts A and B the line is
        // dravolor:tooltip-item-A-B-1.
        string code = inSlot.Itemstack.Collectible.FirstCodePart(0);
        string type = inSlot.Itemstack.Collectible.FirstCodePart(1);

        if (world.Side.IsClient())
        {
            ICoreClientAPI capi = api as ICoreClientAPI;

            // On the client, a locked local player sees only the comprehension message plus the
            // base info and none of the item's own lines; outside the client this check is
            // skipped.
            if (!capi.World.Player.Entity.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))
            {

                dsc.AppendLine(Lang.Get($"dravolor:msg-world-thisisbeyondyourcomprehension"));
                dsc.AppendLine(Lang.Get(" "));
                base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
                return;
            }
        }

        dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-{code}-{type}-1"));


        // Only when in inventory and charged
        if (!inSlot.Empty && !inSlot.Itemstack.Collectible.Code.Path.Contains("-normal"))
        {
            // Any variant whose path lacks -normal, such as the charged one, also gets the
            // summoned-item line.
            dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-summoneditem"));
        }


        dsc.AppendLine(Lang.Get(" "));

        base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
    }

    public override void OnHeldInteractStart(
        ItemSlot slot,
        EntityAgent byEntity,
        BlockSelection blockSel,
        EntitySelection entitySel,
        bool firstEvent,
        ref EnumHandHandling handling)
    {
        // Later start events of the same press are declined here, so only the first event runs the
        // checks, messages and restore.
        if (!firstEvent)
        {
            handling = EnumHandHandling.NotHandled;
            return;
        }

        if (byEntity is not EntityPlayer player)
        {
            handling = EnumHandHandling.NotHandled;
            return;
        }

        if (!player.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))
        {
            RMHelpers.SendPacketPlayerMessage(player.World, "msg-world-thisisbeyondyourcomprehension");
            handling = EnumHandHandling.NotHandled;
            return;
        }

        /////////////////////////////

        bool isCharged = Code.Path.Contains("-charged");

        if (isCharged)
        {
            // Charged: only usable on a companion

            if (entitySel?.Entity is not EntityCompanionRM)
            {
                // A charged item aimed at anything other than a companion is declined and leaves
                // handling as NotHandled.
                handling = EnumHandHandling.NotHandled;
                return;
            }

            // PreventDefault is set on both sides before the server-only work, so the client also
            // suppresses default handling for this use.
            handling = EnumHandHandling.PreventDefault;

            if (player.World.Side == EnumAppSide.Server)
            {
                if (player.Player is not IServerPlayer serverPlayer)
                {
                    return;
                }

                // The item is removed only when the companion manager reports a successful
                // restore; a failed restore leaves the stack untouched.
                bool restored = CompanionManagerRM
                    .TryRestoreSoulStability(serverPlayer, entitySel.Entity);

                if (restored)
                {
                    slot.TakeOut(1);
                    slot.MarkDirty();
                }
            }
        }
        else
        {
            // Only: Animus Soul -> Needs Sneaking

            if (!player.Controls.Sneak)
            {
                // Charging requires sneaking at the start; the step method checks it again on
                // every step.
                RMHelpers.SendPacketPlayerMessage(player.World, "msg-world-sneaktouse");
                handling = EnumHandHandling.NotHandled;
                return;
            }

            // Only: Animus Soul -> Active Rifts

            if (!IsPlayerNearRift(player))
            {
                // The start check uses whichever rift collection the current side holds, so client
                // and server each decide from their own data.
                RMHelpers.SendPacketPlayerMessage(player.World, "msg-world-noriftnearby");
                handling = EnumHandHandling.NotHandled;
                return;
            }

            // PreventDefault begins the held use, after which OnHeldInteractStep drives the
            // five-second charge.
            handling = EnumHandHandling.PreventDefault;
        }
    }

    public override bool 
        OnHeldInteractStep(
            float secondsUsed, 
            ItemSlot slot, 
            EntityAgent byEntity, 
            BlockSelection blockSel, 
            EntitySelection entitySel)
    {
        // Every step repeats the start conditions, so being locked, moving, jumping, releasing
        // sneak or leaving the rift's range stops the charge; returning false ends the use.
        if (byEntity is not EntityPlayer player)
        {
            return false;
        }

        // Anti Cheat: Is Void Machinist
        if (!player.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false))
        {
            return false;
        }

        bool isCharged = Code.Path.Contains("-charged");
        if (isCharged)
        {
            // Charged items have no timed use, so steps end immediately for them.
            return false;
        }

        // Anti Cheat: Still
        if (player.Controls.TriesToMove || player.Controls.Jump)
        {
            RMUtilities.ServerToPlayerSendMessage(player, "msg-world-useinterrupted");
            return false;
        }

        // Anti Cheat: Sneak
        if (!player.Controls.Sneak)
        {
            RMUtilities.ServerToPlayerSendMessage(player, "msg-world-staysneakingtouse");
            return false;
        }

        // Anti Cheat: Lost rift
        if (!IsPlayerNearRift(player))
        {
            RMUtilities.ServerToPlayerSendMessage(player, "msg-world-useinterrupted");
            return false;
        }

        if (player.World.Side == EnumAppSide.Client)
        {
            // Charging particles are spawned only on the client, once per step while the checks
            // pass.
            ParticleSystem.SpawnParticleItemUseStep(byEntity.World, byEntity, true, 4);
        }

        // 5 Seconds - Use then Break
        if (secondsUsed < 5f)
        {
            // Below five seconds the use continues; at five seconds or more this returns false,
            // ending the use with a secondsUsed that OnHeldInteractStop accepts.
            return true;
        }

        return false;
    }

    public override bool OnHeldInteractCancel(
            float secondsUsed,
            ItemSlot slot,
            EntityAgent byEntity,
            BlockSelection blockSel,
            EntitySelection entitySel,
            EnumItemUseCancelReason cancelReason)
    {
        if (byEntity == null)
        {
            // Every path returns true, whatever the entity or cancel reason.
            return true;
        }

        if (byEntity is EntityPlayer player)
        {
            return true;
        }

        
        return true;
    }

    public override void OnHeldInteractStop(
        float secondsUsed, 
        ItemSlot slot, 
        EntityAgent byEntity, 
        BlockSelection blockSel, 
        EntitySelection entitySel)
    {
        // Stop repeats the unlock and range checks and requires at least five seconds held; for
        // example a release at 3.2 seconds returns early with no swap and no rift removed.
        if (byEntity is not EntityPlayer player) { return; }

        // Is Void Machinist
        if (!player.WatchedAttributes.GetBool(IsMagicUnlockedTextOnly, false)) { return; }

        // Not a Charging Usage
        if (secondsUsed < 5f) { return; }

        // End 'empty' usage point - do nothing
        if (!IsPlayerNearRift(player)) { return; }

        // End 'empty' usage point - do nothing
        if (slot.Empty) { return; }

        // Spawn
        Item chargedItem = player.World.GetItem(CodeWithVariant("type", "charged"));

        //No charged item found
        if (chargedItem == null) { return; }

        // Done
        /////////////////////////////

        // Final Particles - Only when charging afterwards
        if (player.World.Side == EnumAppSide.Client)
        {
            // The completion particles run on the client only after every check above has passed,
            // including finding the charged item.
            ParticleSystem.SpawnParticleItemUseStop(byEntity.World, byEntity, true, 4);
        }
        
        /////////////////////////////
        if (player.World.Side == EnumAppSide.Server)
        {
            // On the server the slot's stack is replaced by one item of the variant whose type is
            // charged and the slot is marked dirty, then the nearest live rift is removed.
            if (!slot.Empty)
            {
                if (chargedItem != null)
                {
                    // Change to Charged Type
                    slot.Itemstack = new ItemStack(chargedItem, 1);
                    slot.MarkDirty();
                }
            }

            // Remove infernal seal
            TryRemoveRiftNearPlayer(player);
        }
        /////////////////////////////        
    }

    /// <summary>
    /// Places one particle at a random point on a 0.3-radius sphere around a fixed offset from pos,
    /// with a color from one of five bands; it does nothing for items whose path lacks -charged.
    /// </summary>
    private void SpawnParticles(IWorldAccessor world, Vec3d pos, bool final)
    {
        if (!Code.Path.Contains("-charged"))
        {
            return;
        }

        // Non-final calls spawn only when NextDouble exceeds 0.8, about one call in five; final
        // calls always spawn.
        if (!final && world.Rand.NextDouble() <= 0.8)
        {
            return;
        }

        // random point on a sphere
        double radius = 0.3;
        // Uniform theta with phi = acos(2u - 1) spreads points evenly over the sphere's surface;
        // for example u = 0.5 gives phi = π/2, a point on the horizontal circle with ry = 0.
        double theta = world.Rand.NextDouble() * 2 * Math.PI;
        double phi = Math.Acos(2 * world.Rand.NextDouble() - 1);
        double rx = radius * Math.Sin(phi) * Math.Cos(theta);
        double ry = radius * Math.Cos(phi);
        double rz = radius * Math.Sin(phi) * Math.Sin(theta);

        // Fixed offset added to pos before the sphere point, so the sphere centre sits 0.3 above
        // pos and is shifted by -0.05 on x and z.
        double x = -0.05;
        double y = 0.3;
        double z = -0.05;
        
        Vec3d newPos = new Vec3d(pos.X + x + rx, pos.Y + y + ry, pos.Z + z + rz);

        // Rand.Next(5) picks one of five equally likely color bands; for example 0 gives hue 42 to
        // 46, saturation 230 to 255 and brightness 240 to 255, all at alpha 180.
        int random1 = world.Rand.Next(5);
        if (random1 == 0)
        {
            int hue = 42 + world.Rand.Next(5);      // Orange - Yellow
            int sat = 230 + world.Rand.Next(26);    // Most Saturated
            int bri = 240 + world.Rand.Next(16);    // Brighest

            particlesHeld.Color = ColorUtil.ReverseColorBytes(ColorUtil.HsvToRgba(hue, sat, bri, 180));
        }
        else if (random1 == 1)
        {
            int hue = 25 + world.Rand.Next(6);      // Light Orange to Red
            int sat = 230 + world.Rand.Next(26);    // Most Saturated
            int bri = 190 + world.Rand.Next(41);    // Brighest

            particlesHeld.Color = ColorUtil.ReverseColorBytes(ColorUtil.HsvToRgba(hue, sat, bri, 180));
        }
        else if (random1 == 2)
        {
            int hue = 32 + world.Rand.Next(7);      // Yellow
            int sat = 100 + world.Rand.Next(61);    // MOderately
            int bri = 235 + world.Rand.Next(21);    // Brighest

            particlesHeld.Color = ColorUtil.ReverseColorBytes(ColorUtil.HsvToRgba(hue, sat, bri, 180));
        }
        else if (random1 == 3)
        {
            int hue = 35 + world.Rand.Next(10);     // Light-Yellow
            int sat = 15 + world.Rand.Next(31);     // Least
            int bri = 245 + world.Rand.Next(11);    // Brightest

            particlesHeld.Color = ColorUtil.ReverseColorBytes(ColorUtil.HsvToRgba(hue, sat, bri, 180));
        }
        else
        {
            // The last band has zero hue and saturation, so only brightness varies and the
            // particle is a near-white grey.
            int bri = 240 + world.Rand.Next(16);    // Most brightest
            particlesHeld.Color = ColorUtil.ReverseColorBytes(ColorUtil.HsvToRgba(0, 0, bri, 180));
        }


        particlesHeld.MinPos = newPos;
        // Minimum size is drawn from 0.10 to 0.15 while MaxSize stays 0.15.
        particlesHeld.MinSize = 0.1f + (float)world.Rand.NextDouble() * 0.05f;
        particlesHeld.MaxSize = 0.15f;

        particlesHeld.ParticleModel = EnumParticleModel.Quad;
        particlesHeld.OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -500);

        particlesHeld.VertexFlags = 250;

        particlesHeld.MinVelocity = new Vec3f(0, 0, 0);
        particlesHeld.AddVelocity = new Vec3f(0, 0, 0);

        particlesHeld.LifeLength = 1.0f;
        particlesHeld.WindAffected = false;

        world.SpawnParticles(particlesHeld);
    }

    public override float
    AppendPerishableInfoText(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, TransitionState state, bool nowSpoiling)
    {
        // Only when in inventory and charged
        if (!inSlot.Empty && !inSlot.Itemstack.Collectible.Code.Path.Contains("-normal"))
        {
            // Only non-normal variants print timing lines; the transition rate multiplier is taken
            // for the state's own transition type.
            TransitionableProperties spoilProperties = state.Props;
            float transitionRate = GetTransitionRateMul(world, inSlot, spoilProperties.Type);

            if (inSlot.Inventory is CreativeInventoryTab)
            {
                // Creative tabs use a rate of 1 so their shown times are not scaled.
                transitionRate = 1;
            }

            float transitionLevel = state.TransitionLevel;
            // Fresh hours are divided by the rate; 12 fresh hours at rate 2 gives 6.
            float freshHoursLeft = state.FreshHoursLeft / transitionRate;

            switch (spoilProperties.Type)
            {
                case EnumTransitionType.Harden:
                    // Only the Harden transition produces text, and only when not spoiling and
                    // either the transition has started or no fresh hours remain.
                    if (!nowSpoiling && (transitionLevel > 0 || freshHoursLeft <= 0))
                    {
                        dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-summoneditemtotaltime", state.TransitionHours));
                        // Remaining time is total minus elapsed transition hours with one decimal;
                        // 24 total and 17.5 elapsed shows 6.5.
                        dsc.AppendLine(Lang.Get($"dravolor:tooltip-item-summoneditemtimeleft", (state.TransitionHours - state.TransitionedHours).ToString("0.0")));
                    }
                    break;
            }
        }

        return 0;
    }

    /// <summary>
    /// A rift counts as near when it is non-null, has positive Size and lies within 2 blocks of the
    /// player's position; the first such rift returns true.
    /// </summary>
    private bool IsPlayerNearRift(EntityPlayer? player)
    {
        if (player == null || RiftSys == null)
        {
            return false;
        }

        const double radiusLimit = 2D;

        if (player.World.Side == EnumAppSide.Client)
        {
            // The client reads the nearestRifts array held by the rift system; a null or empty
            // array means no rift.
            if (RiftSys.nearestRifts == null || RiftSys.nearestRifts.Length == 0)
            {
                return false;
            }

            for (int i = 0; i < RiftSys.nearestRifts.Length; i++)
            {
                Rift riftEntry = RiftSys.nearestRifts[i];
                if (riftEntry == null || riftEntry.Size <= 0)
                {
                    continue;
                }

                double dist = player.Pos.XYZ.DistanceTo(riftEntry.Position);
                // The bound is inclusive: a rift 2.0 away counts, one 2.1 away does not.
                if (dist <= radiusLimit)
                {
                    return true;
                }
            }

            return false;
        }

        if (player.World.Side == EnumAppSide.Server)
        {
            // The server reads its ServerRifts list with the same filter and radius.
            if (RiftSys.ServerRifts == null || RiftSys.ServerRifts.Count == 0)
            {
                return false;
            }

            for (int i = 0; i < RiftSys.ServerRifts.Count; i++)
            {
                Rift riftEntry = RiftSys.ServerRifts[i];
                if (riftEntry == null || riftEntry.Size <= 0)
                {
                    continue;
                }

                double dist = player.Pos.XYZ.DistanceTo(riftEntry.Position);
                if (dist <= radiusLimit)
                {
                    return true;
                }
            }

            return false;
        }

        return false;
    }

    /// <summary>
    /// Runs on the server only and removes at most one rift: the closest live one, provided it lies
    /// within 2 blocks.
    /// </summary>
    private bool TryRemoveRiftNearPlayer(EntityPlayer player)
    {
        if (player == null || RiftSys == null)
        {
            return false;
        }

        if (player.World.Side != EnumAppSide.Server)
        {
            return false;
        }

        if (RiftSys.ServerRifts == null || RiftSys.ServerRifts.Count == 0)
        {
            return false;
        }

        const double radiusLimit = 2D;

        Rift? target = null;
        double closest = double.MaxValue;

        for (int i = 0; i < RiftSys.ServerRifts.Count; i++)
        {
            Rift riftEntry = RiftSys.ServerRifts[i];
            if (riftEntry == null || riftEntry.Size <= 0)
            {
                continue;
            }

            double dist = player.Pos.XYZ.DistanceTo(riftEntry.Position);
            // The strict comparison keeps the earliest of equally distant rifts; null or zero-size
            // entries never become targets.
            if (dist < closest)
            {
                closest = dist;
                target = riftEntry;
            }
        }

        // If the closest live rift is, say, 2.5 away, this returns false and nothing is removed.
        if (target == null || closest > radiusLimit)
        {
            return false;
        }

        // Removal goes through riftsById by RiftId and BroadCastRifts is called afterward; true
        // reports that a rift was removed.
        RiftSys.riftsById.Remove(target.RiftId);
        RiftSys.BroadCastRifts();

        return true;
    }
}
