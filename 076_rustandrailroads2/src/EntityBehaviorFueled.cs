/*
 * Tracks a fuel reserve for an entity as an integer and mirrors it into the entity's watched
 * attribute "currentfuel". Fuel enters through AddFuel or when a player interacts while holding an
 * item whose code is in a fixed fuel table. It leaves through UseFuel, which callers invoke per
 * tick. Every change writes the attribute: on the client a listener registered in Initialize
 * copies it back into the field, and both sides reread it when the entity loads. DropFuel turns
 * the reserve into whole pellets on the server.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;

namespace rustandrailroads2
{
    public class EntityBehaviorFueled : EntityBehavior
    {
        /// <summary>
        /// Upper bound on the reserve; Initialize replaces it with the entity type's "maxfuel"
        /// attribute when the type has attributes.
        /// </summary>
        int maxfuel = 100000;
        /// <summary>
        /// Base units taken per UseFuel call before the multiplier is applied.
        /// </summary>
        int fuelpertick = 1;
        public int FuelPerTick => fuelpertick;
        public int MaxFuel => maxfuel;

        public int CurrentFuel => currentfuel;
        /// <summary>
        /// Maps item codes to the fuel units one item adds; it is filled in Initialize, and
        /// OnInteract does nothing while it is still null.
        /// </summary>
        Dictionary<string, int> fuelindex;
        int currentfuel;
        ICoreClientAPI capi;
        ICoreServerAPI sapi;

        public bool IsFueled()
        {
            // True while at least one base tick's worth remains; with fuelpertick 1, any reserve
            // of 1 or more counts.
            return currentfuel >= fuelpertick;
        }

        public bool UseFuel(float mult = 1f)
        {
            // The cost is truncated to an int, so with fuelpertick 1 and mult 2.5 the cost is 2;
            // if the reserve is below the cost, nothing is taken and false is returned.
            if (currentfuel >= (int)(fuelpertick * mult))
            {
                currentfuel -= (int)(fuelpertick * mult);
                currentfuel = Math.Max(currentfuel, 0); //Just in case
                // Writing the watched attribute is how the new value reaches clients, where the
                // listener calls UpdateFuel.
                this.entity.WatchedAttributes.SetInt("currentfuel", currentfuel);
                return true;
            }
            return false;
        }

        public void AddFuel(int qty)
        {
            currentfuel += qty;
            // The clamp keeps the reserve within 0..maxfuel, so a negative qty can drain it but
            // never below zero, and overfilling stops at the cap.
            currentfuel = Math.Clamp(currentfuel, 0, maxfuel);
            this.entity.WatchedAttributes.SetInt("currentfuel", currentfuel);
        }

        public override void Initialize(EntityProperties properties, JsonObject attributes)
        {
            base.Initialize(properties, attributes);

            fuelindex = new Dictionary<string, int>();
            fuelindex["rustandrailroads2:fuelpellet"] = 10000;
            fuelindex["game:charcoal"] = 3800;
            fuelindex["game:coke"] = 4000;
            fuelindex["game:ore-lignite"] = 2800;
            fuelindex["game:ore-bituminouscoal"] = 3000;
            fuelindex["game:ore-anthracite"] = 3200;

            if (entity.Properties.Attributes != null)
            {
                // If the key is missing, AsInt falls back to the current default of 100000.
                maxfuel = entity.Properties.Attributes["maxfuel"].AsInt(maxfuel);
            }

            // Only the client listens for attribute changes, because the server writes them.
            if (entity.Api is ICoreClientAPI)
            {
                capi = entity.Api as ICoreClientAPI;
                entity.WatchedAttributes.RegisterModifiedListener("currentfuel", UpdateFuel);
            }
            else
            {
                sapi = entity.Api as ICoreServerAPI;
            }
        }

        public void UpdateFuel()
        {
            // A missing attribute yields 0.
            currentfuel = entity.WatchedAttributes.GetInt("currentfuel", 0);
        }

        public EntityBehaviorFueled(Entity entity) : base(entity)
        {
        }

        public override void OnInteract(EntityAgent byEntity, ItemSlot itemslot, Vec3d hitPosition, EnumInteractMode mode, ref EnumHandling handled)
        {
            // Only Interact mode with a non-empty item stack (not a block) adds fuel, and only
            // while the reserve is below the cap.
            if (mode == EnumInteractMode.Interact && itemslot?.Itemstack?.Item != null && currentfuel < maxfuel && fuelindex != null && itemslot.StackSize > 0)
            {
                if (fuelindex.ContainsKey(itemslot.Itemstack.Item.Code.ToString()))
                {
                    // Item codes are looked up as "domain:path" strings to match the table keys;
                    // charcoal adds 3800, so 98000 of 100000 would reach 101800 and be capped.
                    currentfuel += fuelindex[itemslot.Itemstack.Item.Code.ToString()];
                    currentfuel = Math.Min(currentfuel, maxfuel); //Cap at maxfuel
                    // Creative players get a full reserve and keep the item; other players spend
                    // one item from the stack.
                    if (byEntity is EntityPlayer && (byEntity as EntityPlayer).Player.WorldData.CurrentGameMode == EnumGameMode.Creative)
                    {
                        currentfuel = maxfuel; //Fill it up if the player is in creative
                    }
                    else
                    {
                        itemslot.Itemstack.StackSize--;
                        if (itemslot.Itemstack.StackSize == 0)
                        {
                            // An emptied slot is cleared rather than left with a zero-size stack,
                            // and MarkDirty pushes the slot change.
                            itemslot.Itemstack = null;
                        }
                        itemslot.MarkDirty();
                    }
                    entity.WatchedAttributes.SetInt("currentfuel", currentfuel);
                    handled = EnumHandling.Handled;
                }
            }
            // The base handler runs whether or not fuel was taken, with handled already set to
            // Handled when it was.
            base.OnInteract(byEntity, itemslot, hitPosition, mode, ref handled);
            return;
        }

        public override void OnEntityLoaded()
        {
            base.OnEntityLoaded();
            // The field starts at 0, so it is restored from the stored attribute on both sides.
            currentfuel = entity.WatchedAttributes.GetInt("currentfuel", 0);
        }

        public override string PropertyName()
        {
            return "fueledentity";
        }

        public override void GetInfoText(StringBuilder infotext)
        {
            infotext.AppendLine($"Fuel: {currentfuel}/{maxfuel}");
            base.GetInfoText(infotext);
        }

        public void DropFuel(ICoreServerAPI sapi)
        {
            if (sapi == null)
                return;

            // Only whole pellets drop: 25000 units with a pellet worth 10000 gives two pellets,
            // and the other 5000 is not converted. The reserve itself is not reduced here.
            int numPellets = currentfuel / fuelindex["rustandrailroads2:fuelpellet"]; //How many fuel pellets?
            if (numPellets > 0)
            {
                DummyInventory inv = new DummyInventory(sapi, 1);
                inv[0].Itemstack = new ItemStack(sapi.World.GetItem(new AssetLocation("rustandrailroads2:fuelpellet")), numPellets);
                // Drops the single-slot inventory's contents at the entity's position.
                inv.DropAll(entity.Pos.XYZ, 0);
            }
        }
    }

}
