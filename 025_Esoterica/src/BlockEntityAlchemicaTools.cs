/*
 * Runs a two-input alchemy station: a block entity holds two salt stacks and one output slot, and
 * on the server it turns one salt from each input into a subsaesoterica item after a timed
 * process. A 100 ms tick listener checks the inputs each tick. While they form a valid pair it
 * adds the elapsed time, and once the timer reaches its limit it produces the result, consumes the
 * inputs, and plays a sound and particles. The pairing rule reads each salt's type from its item
 * code and picks the result from a fixed cycle of types, with knock overriding all others.
 * Progress and inventory are saved to tree attributes and pushed to clients through MarkDirty,
 * where a dialog shows them; the server opens that dialog by sending a custom packet when the
 * block is right-clicked.
 */
using System;
using Vintagestory.API.Common;
using System.Collections.Generic;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;


namespace Esoterica
{

    /// <summary>
    /// Container block entity whose three-slot inventory and progress timer are shared by the
    /// server, which does all processing, and the client, which only displays them.
    /// </summary>
    public class BlockEntityAlchemicaTools : BlockEntityOpenableContainer
    {
        /// <summary>
        /// Seconds accumulated toward the current result; reset to zero when the inputs stop
        /// qualifying, when an input slot changes, or when a result is produced, and saved with the
        /// block.
        /// </summary>
        public float alchemyTime;
        internal InventoryGeneric inventory;
        /// <summary>
        /// Only set on the client, in OnReceivedServerPacket; cleared when the dialog closes so the
        /// next open packet builds a fresh one.
        /// </summary>
        private GuiDialogAlchemicaTools clientDialog;
        

        // Chain of subversions: Lantern -> Forge -> Edge -> Winter -> Heart -> Grail -> Moth -> Lantern
        private static readonly Dictionary<string, string> subversionChain = new Dictionary<string, string>
        {
            { "lantern", "forge" },
            { "forge", "edge" },
            { "edge", "winter" },
            { "winter", "heart" },
            { "heart", "grail" },
            { "grail", "moth" },
            { "moth", "lantern" }
        };

        public override string InventoryClassName => "alchemicatools";
        public override InventoryBase Inventory => inventory;

        public virtual string DialogTitle => "Alchemica Tools";


        // Alchemy time in seconds before result is produced
        public float maxAlchemyTime=30f;

        public BlockEntityAlchemicaTools()
        {
            // [0]=Salt1, [1]=Salt2, [2]=Output
            inventory = new InventoryGeneric(3, null, null);
            // Subscribed in the constructor, before Api is assigned; while Api is null the
            // handler's client check is simply false.
            inventory.SlotModified += OnSlotModified;

            inventory[2].MaxSlotStackSize = 1;
        }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);

            // The inventory id includes the block position so each station's inventory is
            // distinct.
            inventory.LateInitialize("alchemicatools-" + Pos, api);

            // Start ticking for alchemy
            RegisterGameTickListener(OnGameTick, 100);
        }

        /// <summary>
        /// Runs every 100 ms on both sides, with dt in elapsed seconds, so with the default 30 s
        /// limit about 300 qualifying ticks produce one result. Only the server processes; clients
        /// see the outcome through MarkDirty.
        /// </summary>
        private void OnGameTick(float dt)
        {
            if (Api.Side != EnumAppSide.Server) return;

            if (CanPerformAlchemy())
            {
                alchemyTime += dt;

                // Reaching the limit produces one result and restarts from zero instead of
                // carrying over the excess, so each result takes a full cycle.
                if (alchemyTime >= maxAlchemyTime)
                {
                    Api.Logger.Debug("Alchemy complete! Creating subsaesoterica...");
                    PerformAlchemy();
                    alchemyTime = 0;
                }

                // Marked dirty on every qualifying tick so the client's progress display follows
                // the timer.
                MarkDirty(); // Update client
            }
            else if (alchemyTime > 0)
            {
                // Reset if conditions no longer met
                alchemyTime = 0;
                // Marks dirty only when there was progress to clear, so an idle station sends no
                // updates each tick.
                MarkDirty();
            }
        }

        /// <summary>
        /// Lets the timer run only when both inputs are recognised salts, their pair yields a
        /// result, and the output slot is not full.
        /// </summary>
        private bool CanPerformAlchemy()
        {
            var salt1Slot = inventory[0];
            var salt2Slot = inventory[1];
            var outputSlot = inventory[2];

            var salt1 = salt1Slot?.Itemstack;
            var salt2 = salt2Slot?.Itemstack;
            var output = outputSlot?.Itemstack;

            // A null stack makes the lifted comparison false, so empty slots pass here and are
            // rejected by the null type check below.
            if (salt1?.StackSize < 1 || salt2?.StackSize < 1)
            {
                return false;
            }

            string type1 = GetSaltType(salt1);
            string type2 = GetSaltType(salt2);

            if (type1 == null || type2 == null)
            {
                return false;
            }

            // Check if they're compatible (same type or adjacent in chain)
            string resultType = CalculateSubversion(type1, type2);

            if (resultType == null)
            {
                return false;
            }

            // Check if output slot can accept it
            if (output != null && outputSlot.GetRemainingSlotSpace(output) == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Repeats the type and result lookup instead of relying on CanPerformAlchemy. It places
        /// the result before taking any inputs, so an output that cannot accept the result leaves
        /// both salts untouched.
        /// </summary>
        private void PerformAlchemy()
        {
            var salt1 = inventory[0]?.Itemstack;
            var salt2 = inventory[1]?.Itemstack;

            string type1 = GetSaltType(salt1);
            string type2 = GetSaltType(salt2);

            string resultType = CalculateSubversion(type1, type2);

            if (resultType == null)
            {
                return;
            }

            // Create the subsaesoterica item
            ItemStack result = GetSubsaEsoterica(resultType);

            if (result == null)
            {
                return;
            }

            // Add to output
            if (inventory[2].Itemstack == null)
            {
                inventory[2].Itemstack = result;
            }
            else if (inventory[2].Itemstack.Collectible.Equals(result.Collectible))
            {
                // When the output already holds the same collectible, the result's count is added
                // onto the existing stack.
                inventory[2].Itemstack.StackSize += result.StackSize;
            }
            else
            {
                return; // Can't combine
            }

            // Consume one from each slot
            inventory[0].TakeOut(1);
            inventory[1].TakeOut(1);

            // Each touched slot is marked dirty so the changed stacks are synced.
            inventory[0].MarkDirty();
            inventory[1].MarkDirty();
            inventory[2].MarkDirty();

            // Play effects
            Api.World.PlaySoundAt(
                new AssetLocation("game:sounds/effect/water-fill"),
                Pos.X + 0.5, Pos.Y + 0.5, Pos.Z + 0.5,
                null,
                true,
                16f
            );

            // Spawn result particles
            SpawnAlchemyParticles(resultType);

            Api.Logger.Debug($"AlchemicaTools: Alchemy produced {inventory[2].Itemstack?.Item?.Code ?? (AssetLocation)"null"}");
        }

        /// <summary>
        /// Reads the salt type by stripping the 6-character "salts-" prefix, e.g.
        /// esoterica:salts-forge gives "forge"; items from another domain or without the prefix
        /// give null.
        /// </summary>
        private string GetSaltType(ItemStack stack)
        {
            if (stack?.Item == null || stack.Item.Code == null)
            {
                return null;
            }

            if (stack.Item.Code.Domain == "esoterica" &&
                stack.Item.Code.Path != null &&
                stack.Item.Code.Path.StartsWith("salts-"))
            {
                return stack.Item.Code.Path.Substring(6);
            }

            return null;
        }

        /// <summary>
        /// Knock wins over any partner. Equal types keep their type, even types absent from the
        /// chain. Otherwise the pair must be neighbours in the cycle and the later of the two is
        /// returned; ContainsKey guards the lookups for types outside the chain. Examples: lantern
        /// with forge gives forge in either order, moth with lantern gives lantern through the
        /// wrap-around entry, and forge with winter gives null.
        /// </summary>
        private string CalculateSubversion(string type1, string type2)
        {
            if (type1 == "knock" || type2 == "knock") return "knock";

            // Same type = no change
            if (type1 == type2) return type1;
            

            // Check if they're adjacent in the chain
            if (subversionChain.ContainsKey(type1) && subversionChain[type1] == type2)
            {
                return type2; // type2 is next in line
            }
            if (subversionChain.ContainsKey(type2) && subversionChain[type2] == type1)
            {
                return type1; // type1 is next in line
            }

            // Not adjacent = no alchemy
            return null;
        }

        /// <summary>
        /// Looks up esoterica:subsaesoterica-&lt;type&gt; and returns a stack of one. A missing
        /// item or any exception is logged and yields null, which stops PerformAlchemy before it
        /// consumes the inputs.
        /// </summary>
        private ItemStack GetSubsaEsoterica(string type)
        {
            try
            {
                var location = new AssetLocation("esoterica", $"subsaesoterica-{type}");
                var item = Api.World.GetItem(location);

                if (item == null)
                {
                    Api.Logger.Warning($"AlchemicaTools: Could not find item: {location}");
                    return null;
                }

                Api.Logger.Debug($"AlchemicaTools: Created {location}");
                return new ItemStack(item, 1);
            }
            catch (Exception ex)
            {
                Api.Logger.Error($"GetSubsaEsoterica crashed: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Spawns two bursts on the server: one tinted by the result type, then lighter sparkles;
        /// the negative gravity effect makes both drift upward.
        /// </summary>
        private void SpawnAlchemyParticles(string resultType)
        {
            if (Api.Side != EnumAppSide.Server)
            {
                return;
            }

            int color = GetColorForType(resultType);

            // Large burst
            Api.World.SpawnParticles(new SimpleParticleProperties
            {
                MinPos = new Vec3d(Pos.X + 0.2, Pos.Y + 0.3, Pos.Z + 0.2),
                AddPos = new Vec3d(0.6, 0.2, 0.6),
                MinVelocity = new Vec3f(-0.2f, 0.2f, -0.2f),
                AddVelocity = new Vec3f(0.4f, 0.3f, 0.4f),
                MinSize = 0.1f,
                MaxSize = 0.3f,
                GravityEffect = -0.05f,
                LifeLength = 2.5f,
                MinQuantity = 20,
                AddQuantity = 15,
                ShouldDieInLiquid = false,
                ShouldSwimOnLiquid = false,
                WithTerrainCollision = false,
                ParticleModel = EnumParticleModel.Quad,
                Color = color,
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -1f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.4f)
            });

            // Extra sparkles
            Api.World.SpawnParticles(new SimpleParticleProperties
            {
                MinPos = new Vec3d(Pos.X + 0.3, Pos.Y + 0.2, Pos.Z + 0.3),
                AddPos = new Vec3d(0.4, 0.1, 0.4),
                MinVelocity = new Vec3f(-0.1f, 0.15f, -0.1f),
                AddVelocity = new Vec3f(0.2f, 0.25f, 0.2f),
                MinSize = 0.2f,
                MaxSize = 0.5f,
                GravityEffect = -0.1f,
                LifeLength = 3f,
                MinQuantity = 10,
                AddQuantity = 8,
                ShouldDieInLiquid = false,
                ShouldSwimOnLiquid = false,
                WithTerrainCollision = false,
                ParticleModel = EnumParticleModel.Quad,
                Color = ColorUtil.ToRgba(100, 220, 220, 220),
                OpacityEvolve = EvolvingNatFloat.create(EnumTransformFunction.QUADRATIC, -1f),
                SizeEvolve = EvolvingNatFloat.create(EnumTransformFunction.LINEAR, 0.6f)
            });
        }

        /// <summary>
        /// Types not listed, which salts with other suffixes can produce through the equal-type
        /// rule, fall back to the default tint.
        /// </summary>
        private int GetColorForType(string type)
        {
            return type switch
            {
                "heart" => ColorUtil.ToRgba(255, 255, 100, 120),  // Red-pink
                "edge" => ColorUtil.ToRgba(255, 200, 200, 220),   // Silver
                "forge" => ColorUtil.ToRgba(255, 255, 140, 60),   // Orange-gold
                "grail" => ColorUtil.ToRgba(255, 255, 80, 120),   // Dark red
                "knock" => ColorUtil.ToRgba(255, 220, 180, 255),  // Purple
                "lantern" => ColorUtil.ToRgba(255, 255, 220, 100),// Gold
                "moth" => ColorUtil.ToRgba(255, 200, 200, 240),   // Light blue
                "winter" => ColorUtil.ToRgba(255, 150, 200, 255), // Cyan
                _ => ColorUtil.ToRgba(255, 200, 200, 200)         // Default
            };
        }

        /// <summary>
        /// Fires for any slot change. On the client it refreshes an open dialog, and a change to
        /// input slot 0 or 1 restarts the timer so swapped salts never inherit earlier progress;
        /// changes to the output slot leave progress alone.
        /// </summary>
        private void OnSlotModified(int slotId)
        {
            if (Api is ICoreClientAPI)
            {
                clientDialog?.Update(alchemyTime, maxAlchemyTime);
            }

            // Reset alchemy if input slots change
            if (slotId < 2)
            {
                alchemyTime = 0;
                MarkDirty();
            }
        }

        /// <summary>
        /// On the server, opens the inventory for the player and sends packet 1000 so that player's
        /// client builds the dialog; returns true on both sides.
        /// </summary>
        public override bool OnPlayerRightClick(IPlayer byPlayer, BlockSelection blockSel)
        {
            if (Api.World is IServerWorldAccessor)
            {
                (Api as ICoreServerAPI).Network.SendBlockEntityPacket(
                    (IServerPlayer)byPlayer,
                    Pos,
                    1000,
                    null
                );

                byPlayer.InventoryManager.OpenInventory(inventory);
                MarkDirty();
            }
            return true;
        }

        /// <summary>
        /// Handles packet 1000 sent by OnPlayerRightClick. A dialog that is already open is left as
        /// is, and a new dialog is seeded with the current progress.
        /// </summary>
        public override void OnReceivedServerPacket(int packetId, byte[] data)
        {
            if (packetId == 1000)
            {
                if (clientDialog == null || !clientDialog.IsOpened())
                {
                    clientDialog = new GuiDialogAlchemicaTools(DialogTitle, Inventory, Pos, Api as ICoreClientAPI);
                    clientDialog.TryOpen();
                    clientDialog.OnClosed += () => clientDialog = null;
                    clientDialog.Update(alchemyTime, maxAlchemyTime);
                }
            }
        }

        /// <summary>
        /// Ids below 1000 are inventory actions from the dialog, passed to the inventory's network
        /// handler; the chunk is marked modified so the change is saved. The close packet releases
        /// the player's hold on the inventory.
        /// </summary>
        public override void OnReceivedClientPacket(IPlayer player, int packetId, byte[] data)
        {
            if (packetId < 1000)
            {
                Inventory.InvNetworkUtil.HandleClientPacket(player, packetId, data);
                Api.World.BlockAccessor.GetChunkAtBlockPos(Pos).MarkModified();
                return;
            }

            if (packetId == (int)EnumBlockEntityPacketId.Close)
            {
                if (player.InventoryManager != null)
                {
                    player.InventoryManager.CloseInventory(Inventory);
                }
            }
        }

        /// <summary>
        /// Restores the inventory from the "inventory" subtree that ToTreeAttributes writes. Api is
        /// null when loading happens before Initialize, so the post-load step runs only once the
        /// world is available. On clients this is also how synced progress arrives, so an open
        /// dialog is refreshed.
        /// </summary>
        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldAccessor)
        {
            base.FromTreeAttributes(tree, worldAccessor);
            Inventory.FromTreeAttributes(tree.GetTreeAttribute("inventory"));

            if (Api != null)
            {
                Inventory.AfterBlocksLoaded(Api.World);
            }

            alchemyTime = tree.GetFloat("alchemyTime", 0);

            if (Api?.Side == EnumAppSide.Client && clientDialog != null)
            {
                clientDialog.Update(alchemyTime, maxAlchemyTime);
            }
        }

        /// <summary>
        /// Writes the keys FromTreeAttributes reads, the inventory subtree and the timer, so
        /// partial progress survives saves and reaches clients.
        /// </summary>
        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);

            ITreeAttribute invTree = new TreeAttribute();
            Inventory.ToTreeAttributes(invTree);
            tree["inventory"] = invTree;

            tree.SetFloat("alchemyTime", alchemyTime);
        }

        /// <summary>
        /// Closes any open dialog so it does not outlive the block; unloading below does the same.
        /// </summary>
        public override void OnBlockRemoved()
        {
            clientDialog?.TryClose();
            base.OnBlockRemoved();
            
        }

        public override void OnBlockUnloaded()
        {
            clientDialog?.TryClose();
            base.OnBlockUnloaded();
            
        }
    }

    
    
}
