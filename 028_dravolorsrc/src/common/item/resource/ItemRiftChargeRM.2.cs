/*
 * An item that, when used while sneaking, creates a rift at the player's eye position on the
 * server, announces it in chat, and shows a tooltip that depends on a player attribute. OnLoaded
 * looks up the client API, a particle system, the rift mod system and a particle template that
 * SpawnParticles later adjusts and emits. Using the item passes through OnHeldInteractStart, then
 * Step, then Stop, and each one requires the sneak key. Stop passes to RunAdminToolSpawnRift,
 * which adds a Rift to the mod system's riftsById table and broadcasts it.
 */
using dravolor.src.common.particle;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;

namespace dravolor.src.common.item.resource
{
    public class ItemRiftChargeRM:Item
    {
        public static string NAME { get; } = "ItemRiftChargeRM";
        public ParticleSystemRM ParticlesRM;
        protected ModSystemRifts RiftSys;
        public SimpleParticleProperties particlesHeld;

        /// <summary>
        /// Holds null when the item is loaded on the server, because the cast uses "as".
        /// </summary>
        private ICoreClientAPI capi { get; set; }

        public ItemRiftChargeRM()
        {

        }
        public override void OnLoaded(ICoreAPI api)
        {
            base.OnLoaded(api);
            capi = api as ICoreClientAPI;
            ParticlesRM = new ParticleSystemRM();
            ParticlesRM.InitEntityParticles();
            RiftSys = api.ModLoader.GetModSystem<ModSystemRifts>();

            // The template makes one light gray particle (alpha 50) per spawn, with velocity
            // within ±0.1 on each axis, a 1.5 s base life, no gravity and a cube size of 0.5 to
            // 0.75; the position is set when it spawns.
            particlesHeld = new SimpleParticleProperties(
            1, 1,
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
            // The size shrinks quadratically over the particle's life, spawn points are spread
            // across a 0.1 cube from MinPos, and life is extended by up to 0.5 s, so particles
            // last 1.5 to 2.0 s.
            particlesHeld.AddPos.Set(0.10000000149011612d, 0.10000000149011612d, 0.10000000149011612d);
            particlesHeld.addLifeLength = 0.5f;

            particlesHeld.RandomVelocityChange = true;
        }
        public override void GetHeldItemInfo(ItemSlot inSlot, StringBuilder dsc, IWorldAccessor world, bool withDebugInfo)
        {
            string cat = inSlot.Itemstack.Collectible.FirstCodePart(0);
            string itm = inSlot.Itemstack.Collectible.FirstCodePart(1);

            // A missing attribute gives the same "beyond comprehension" line as an attribute set
            // to false; only true shows the category tooltip.
            if (capi.World.Player.Entity.WatchedAttributes.HasAttribute("entitybehavior-player-ismagicunlocked_rm"))
            {
                if (capi.World.Player.Entity.WatchedAttributes.GetBool("entitybehavior-player-ismagicunlocked_rm"))
                {
                    dsc.AppendLine(Lang.Get("dravolor:tooltip-item-" + cat + "-1"));
                }
                else
                {
                    dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
                }
            }
            else
            {
                dsc.AppendLine(Lang.Get("dravolor:msg-world-thisisbeyondyourcomprehension"));
            }

            // A separator line goes before the base class adds its own info.
            dsc.AppendLine(Lang.Get(" "));
            base.GetHeldItemInfo(inSlot, dsc, world, withDebugInfo);
        }

        //Admin spawn rift
        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {
            base.OnHeldInteractStart(slot, byEntity, blockSel, entitySel, firstEvent, ref handling);

            // Only the first event of a press is handled; setting PreventDefault while sneaking
            // stops the default interaction for this press.
            if (!firstEvent) return;

            if (!byEntity.Controls.Sneak) return;

            handling = EnumHandHandling.PreventDefault;
        }
        public override bool OnHeldInteractStep(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            // Returning false ends the interaction as soon as sneak is released.
            if (!byEntity.Controls.Sneak) return false;

            return true;
        }
        public override void OnHeldInteractStop(float secondsUsed, ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel)
        {
            // Sneak must still be held when the button is released, and only players can spawn a
            // rift.
            if (!byEntity.Controls.Sneak) return;
            if (byEntity is not EntityPlayer) return;

            EntityPlayer playerIn = byEntity as EntityPlayer;
            string cat = slot.Itemstack.Collectible.FirstCodePart(0);
            string itm = slot.Itemstack.Collectible.FirstCodePart(1);

            // Only items whose second code part is "rift" spawn anything.
            if (itm == "rift")
            {
                RunAdminToolSpawnRift(playerIn, slot);
            }
        }
        public override EnumItemStorageFlags GetStorageFlags(ItemStack itemstack)
        {
            // An item that allows backpack storage may also go into general slots when the stack
            // is an empty backpack.
            if ((StorageFlags & EnumItemStorageFlags.Backpack) > 0 && IsEmptyBackPack(itemstack))
            {
                return EnumItemStorageFlags.Backpack | EnumItemStorageFlags.General;
            }
            return StorageFlags;
        }

        public override void InGuiIdle(IWorldAccessor world, ItemStack stack)
        {
        }

        //Trying to spawn a rift
        private void RunAdminToolSpawnRift(EntityPlayer playerIn, ItemSlot slot)
        {
            string cat = slot.Itemstack.Collectible.FirstCodePart(0);
            string itm = slot.Itemstack.Collectible.FirstCodePart(1);

            // The rift is spawned and broadcast by the server only.
            if (playerIn.World.Side != EnumAppSide.Server) return;

            // Spawns a rift of size 3 with a lifetime of at least 60 hours.
            SpawnRiftAtLocation(playerIn, 3, 60);

            // Chat messages can only be sent from the server.
            IServerPlayer serverPlayer = playerIn.World.PlayerByUid(playerIn.PlayerUID) as IServerPlayer;
            serverPlayer.SendMessage(GlobalConstants.GeneralChatGroup, Lang.Get("dravolor:msg-" + cat + "-" + itm + "-riftspawned"), EnumChatType.Notification);
        }
        public void SpawnRiftAtLocation(EntityPlayer playerIn, float sizeIn, double dieIn)
        {
            // The spawn point is the entity's position plus its local eye offset, i.e. eye height.
            Vec3d pos = playerIn.Pos.XYZ.Add(playerIn.LocalEyePos);
            float size = sizeIn;

            Rift rift = new Rift()
            {
                RiftId = RiftSys.NextRiftId,
                Position = pos,
                Size = size,
                SpawnedTotalHours = api.World.Calendar.TotalHours,
                DieAtTotalHours = api.World.Calendar.TotalHours + api.World.Rand.NextDouble() + dieIn
            };

            // Indexer assignment replaces any rift already stored under the same id.
            RiftSys.riftsById[rift.RiftId] = rift;
            RiftSys.BroadCastRifts(null);
        }

        private void SpawnParticles(IWorldAccessor world, Vec3d pos, bool final)
        {

            // A final call always emits; otherwise NextDouble must exceed 0.8, which happens about
            // 20% of the time.
            if (final || world.Rand.NextDouble() > 0.8)
            {
                int grayness = (110 + world.Rand.Next(15));

                int sector = (100 + world.Rand.Next(50));


                // These assignments change the shared template, so the quad model, fade, size and
                // color remain for later spawns.
                particlesHeld.MinPos = pos;
                particlesHeld.MinSize = 0.2f;
                particlesHeld.ParticleModel = EnumParticleModel.Quad;
                particlesHeld.OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, -150);
                particlesHeld.Color = ColorUtil.ToRgba(150, 53, 20, 4);
                world.SpawnParticles(particlesHeld);
            }

        }
    }
}
