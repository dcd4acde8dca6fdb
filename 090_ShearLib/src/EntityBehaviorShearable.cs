/*
 * Lets an entity regrow a shearable coat over in-game hours and yield items when a player
 * interacts with it using a knife or shears. Initialize reads tuning values from the behavior's
 * JSON attributes and, on the server, creates the "shearable" watched tree. The lastShear
 * timestamp in that tree drives every other value. Quantity, regrowth rate, scratch chance and the
 * generational bonus are all derived on demand from elapsed hours and the entity's generation
 * attribute. OnInteract calls TryShear, which calls CanShear and then DoShear; DoShear pays out
 * the items, resets the timestamp, may wound the entity and wears the tool. GetInfoText turns the
 * same derived values into status lines.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Config;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;

using System.Globalization;
using System.Text;

namespace ShearLib
{
    public class EntityBehaviorShearable : EntityBehavior
    {
        /// <summary>
        /// Synced watched-attribute subtree that holds lastShear. The server creates it in
        /// Initialize, while clients fetch it lazily, so it can be null until a method re-reads it.
        /// </summary>
        private ITreeAttribute shearTree;

        private double hoursPerUnit;
        private double hoursPerUnitGenerationalReduction;
        private double hoursPerUnitMaxReduction;
        private int minQuantity;
        private int maxQuantity;
        private double dropSecondPercentage;
        private int shearsBonus;
        private AssetLocation drop;
        private AssetLocation dropSecond;
        private AssetLocation shearSound;

        private int minGen;
        private int maxGenBonus;
        private int generationalMaxGrowthBonus;
        private double generationalScratchChanceReduction;

        private double scratchChance;

        internal double HoursPerUnit
        {
            get
            {
                // Each generation above minGen shortens the regrowth time per unit, capped by
                // hoursPerUnitMaxReduction. With the defaults (24, 0.5, 20) and generation 5, the
                // reduction is 4 * 0.5 = 2, giving 22 hours per unit; the cap only takes effect
                // from generation 41.
                double targetHoursPerUnit = (Generation - minGen) * hoursPerUnitGenerationalReduction;
                double modifiedHoursPerUnit = hoursPerUnit - (targetHoursPerUnit < hoursPerUnitMaxReduction ? targetHoursPerUnit : hoursPerUnitMaxReduction);
                return modifiedHoursPerUnit;
            }
        }

        internal int GenerationalDropBonus
        {
            get
            {
                // Extra units on top of maxQuantity grow with generation but never exceed
                // maxGenBonus. With the defaults, generation 1 gives 0 and generation 2 already
                // reaches the cap of 8, raising MaxQuantity from 12 to 20.
                int maxBonus = GameMath.Min((Generation - minGen) * generationalMaxGrowthBonus, maxGenBonus);
                return maxBonus;
            }
        }

        internal double LastShearTime
        {
            get
            {
                // A missing timestamp reads as 0, so growth counts from the calendar's start and a
                // freshly spawned entity may be shearable at once.
                return shearTree.GetDouble("lastShear", 0);
            }

            set
            {
                shearTree.SetDouble("lastShear", value);
                // Marking the path dirty is what sends the new timestamp to clients; without it,
                // client info text and checks would keep showing the old growth.
                entity.WatchedAttributes.MarkPathDirty("shearable");
            }
        }
        internal double Growth => entity.World.Calendar.TotalHours - LastShearTime;
        internal int MaxQuantity => maxQuantity + GenerationalDropBonus;
        /// <summary>
        /// Nothing drops until minQuantity whole units have grown; beyond that the unit count is
        /// truncated and capped at MaxQuantity. At 22 hours per unit, 100 hours give 4.54, so 4;
        /// 500 hours give 22.7, capped to 20.
        /// </summary>
        internal int DropQuantity => Growth / HoursPerUnit >= minQuantity ? (int)GameMath.Clamp(Growth / HoursPerUnit, minQuantity, MaxQuantity) : 0;
        internal int Generation => entity.WatchedAttributes.GetInt("generation", 0);
        /// <summary>
        /// Shears add shearsBonus only when something is ready to shear, and the result may exceed
        /// MaxQuantity.
        /// </summary>
        internal int DropQuantityBonus => DropQuantity > 0 ? DropQuantity + shearsBonus : 0;
        internal double ModifiedScratchChance
        {
            get
            {
                double modifiedScratchChance = scratchChance;
                // Scratch chance falls by generationalScratchChanceReduction per generation but
                // stays at least 0.05. With the defaults, generation 4 gives 0.3 and generation 9
                // or later gives 0.05.
                modifiedScratchChance = GameMath.Max(0.05, modifiedScratchChance - generationalScratchChanceReduction * Generation);
                return modifiedScratchChance;
            }
        }

        public override void Initialize(EntityProperties properties, JsonObject attributes)
        {
            base.Initialize(properties, attributes);
            // Every tuning value comes from the behavior's JSON attributes and has a fallback used
            // when its key is absent.
            hoursPerUnit = attributes["hoursPerUnit"].AsDouble(24);
            hoursPerUnitGenerationalReduction = attributes["hoursPerUnitGenerationalReduction"].AsDouble(0.5);
            hoursPerUnitMaxReduction = attributes["hoursPerUnitMaxReduction"].AsDouble(20);
            maxGenBonus = attributes["maxGenBonus"].AsInt(8);
            generationalMaxGrowthBonus = attributes["generationalMaxGrowthBonus"].AsInt(8);
            generationalScratchChanceReduction = attributes["generationalScratchChanceReduction"].AsDouble(0.05);
            minQuantity = attributes["minQuantity"].AsInt(4);
            maxQuantity = attributes["maxQuantity"].AsInt(12);
            shearsBonus = attributes["shearsBonus"].AsInt(4);
            minGen = attributes["minGen"].AsInt(1);
            scratchChance = attributes["scratchChance"].AsDouble(0.5);
            drop = new AssetLocation(attributes["drop"].AsString("game:flaxtwine"));
            dropSecond = new AssetLocation(attributes["dropSecond"].AsString("game:flaxtwine"));
            // The share of the yield given as the second drop is held within 0 to 1.
            dropSecondPercentage = GameMath.Clamp(attributes["dropSecondPercentage"].AsDouble(0), 0, 1);
            shearSound = new AssetLocation(attributes["shearSound"].AsString(null));
            // Only the server creates the tree; clients receive it through watched-attribute sync.
            if (entity.World.Side == EnumAppSide.Client) return;
            shearTree = entity.WatchedAttributes.GetTreeAttribute("shearable");
            if (shearTree == null) entity.WatchedAttributes.SetAttribute("shearable", shearTree = new TreeAttribute());
        }

        public void ReceiveShearDamage(EntityAgent byEntity)
        {
            // Deals a single point of slashing damage, attributed to the shearer.
            entity.ReceiveDamage(new DamageSource()
            {
                Source = EnumDamageSource.Entity,
                SourceEntity = byEntity,
                Type = EnumDamageType.SlashingAttack
            }, 1);

        }

        public bool EntityWouldBeDamaged(double multiplier)
        {
            double roll = entity.World.Rand.NextDouble();

            // The 0.05 floor is applied again after the multiplier, so even a multiplier of 0
            // leaves a 5 percent chance.
            return roll < GameMath.Max(0.05, ModifiedScratchChance * multiplier);
        }


        public bool TryShear(EntityAgent byEntity, ItemSlot itemslot)
        {
            // On the client the tree arrives by sync after Initialize, so it is looked up here;
            // without it, LastShearTime would dereference null.
            if (shearTree == null) shearTree = entity.WatchedAttributes.GetTreeAttribute("shearable");
            if (shearTree == null) return false;
            bool bonused;
            if (CanShear(itemslot, out bonused))
            {
                DoShear(itemslot, byEntity, bonused);
                return true;
            }
            return false;
        }

        public bool CanShear(ItemSlot itemslot, out bool bonus)
        {
            bonus = false;
            if (!entity.Alive) return false;
            // On the server, shearing proceeds only with a ready coat and a sufficient generation.
            // A knife gives the plain yield, while shears set bonus so DoShear uses
            // DropQuantityBonus. A slot without a stack or tool matches no case.
            if (entity.Api.Side == EnumAppSide.Server && DropQuantity > 0 && !(Generation < minGen))
            {
                switch (itemslot?.Itemstack?.Collectible.Tool)
                {
                    case EnumTool.Knife:
                        return true;
                    case EnumTool.Shears:
                        bonus = true;
                        return true;
                }
            }

            ICoreClientAPI capi = entity.World.Api as ICoreClientAPI;
            // The client never approves a shear; it only explains why one would fail. It checks
            // generation, then quantity, then stress, fire or swimming, and shows the first
            // matching message.
            if (capi != null && entity.Api.Side == EnumAppSide.Client)
            {
                switch (itemslot?.Itemstack?.Collectible.Tool)
                {
                    case EnumTool.Knife:
                    case EnumTool.Shears:
                        float stressLevel = entity.WatchedAttributes.GetFloat("stressLevel", 0f);

                        if (Generation < minGen)
                        {
                            capi.TriggerIngameError(this, "nothighenoughgeneration", Lang.Get("shearlib:animaltoowildclient", minGen));
                        }
                        else if (DropQuantity == 0)
                        {
                            capi.TriggerIngameError(this, "notenoughwool", Lang.Get("shearlib:animalinsufficientwoolclient", minQuantity));
                        }
                        else if (stressLevel > 0.1 || entity.IsOnFire || entity.Swimming)
                        {
                            capi.TriggerIngameError(this, "notready", Lang.Get("shearlib:animaltoostressedclient"));
                        }
                        break;
                }
            }

            return false;
        }

        public void DoShear(ItemSlot slot, EntityAgent byEntity, bool bonused = false)
        {
            // Quantity must be read before LastShearTime is reset below, because the reset sets
            // Growth to zero and DropQuantity to 0.
            int quantity = bonused ? DropQuantityBonus : DropQuantity;
            int quantitySecond = 0;
            if (dropSecondPercentage > 0 && dropSecond != null)
            {
                // The second drop takes a truncated share of the total and the primary drop keeps
                // the rest: 20 units at 0.25 give 5 second and 15 primary.
                quantitySecond = (int)GameMath.Clamp(quantity * dropSecondPercentage, 0, quantity);
                quantity -= quantitySecond;
            }
            bool wouldBeDamaged = EntityWouldBeDamaged(1);
            if (wouldBeDamaged)
            {
                // A scratch cuts both amounts to a third, truncated: 15 and 5 become 5 and 1, and
                // any amount below 3 drops nothing.
                int reducedQuantity = (int)(quantity / 3f);
                int reducedQuantitySecond = (int)(quantitySecond / 3f);
                quantity = reducedQuantity;
                quantitySecond = reducedQuantitySecond;
            }
            if (quantity > 0)
            {
                // An unknown item code is logged and that drop is skipped, but the shear still
                // counts and the timer still resets.
                Item woolItem = entity.World.GetItem(drop);
                if (woolItem == null)
                {
                    byEntity.World.Logger.Error(Lang.Get("shearlib:dropnotfound", drop));
                }
                else
                {
                    ItemStack woolStack = new ItemStack(woolItem, quantity);
                    // Whatever does not fit in the shearer's inventory is spawned half a block
                    // above their position.
                    if (!byEntity.TryGiveItemStack(woolStack))
                    {
                        byEntity.World.SpawnItemEntity(woolStack, byEntity.Pos.XYZ.Add(0, 0.5, 0));
                    }
                }
            }
            if (quantitySecond > 0)
            {
                Item woolItem = entity.World.GetItem(dropSecond);
                if (woolItem == null)
                {
                    byEntity.World.Logger.Error(Lang.Get("shearlib:dropsecondnotfound", dropSecond));
                }
                else
                {
                    ItemStack woolStack = new ItemStack(woolItem, quantitySecond);
                    if (!byEntity.TryGiveItemStack(woolStack))
                    {
                        byEntity.World.SpawnItemEntity(woolStack, byEntity.Pos.XYZ.Add(0, 0.5, 0));
                    }
                }
            }


            // The growth clock restarts here even when a scratch reduced the yield to nothing.
            LastShearTime = entity.World.Calendar.TotalHours;
            if (wouldBeDamaged)
            {
                ReceiveShearDamage(byEntity);
            }
            byEntity.World.PlaySoundAt(shearSound, entity, null, true, 32);
            // Tool wear is applied once per shear, regardless of yield.
            slot.Itemstack.Item.DamageItem(byEntity.World, byEntity, slot);
            slot.MarkDirty();
        }


        public override void OnInteract(EntityAgent byEntity, ItemSlot itemslot, Vec3d hitPosition, EnumInteractMode mode, ref EnumHandling handled)
        {
            if (shearTree == null) shearTree = entity.WatchedAttributes.GetTreeAttribute("shearable");
            if (shearTree == null) return;
            // Only Interact mode attempts a shear; base handling runs afterward in every case,
            // whether or not shearing happened.
            if (mode == EnumInteractMode.Interact) TryShear(byEntity, itemslot);
            base.OnInteract(byEntity, itemslot, hitPosition, mode, ref handled);
        }

        public void AppendInfoText(StringBuilder infotext, string daystext, string hourstext, int hoursLeft, int secondParam)
        {
            // From 48 hours on, the time is shown as whole days by integer division, so 80 hours
            // reads as 3 days; below 48, hours are shown.
            if (hoursLeft >= 48)
            {
                infotext.AppendLine(Lang.Get(daystext, hoursLeft / 24, secondParam));
            }
            else
            {
                infotext.AppendLine(Lang.Get(hourstext, hoursLeft, secondParam));
            }
        }

        public override void GetInfoText(StringBuilder infotext)
        {
            if (!entity.Alive)
            {
                base.GetInfoText(infotext);
                return;
            }
            if (Generation < minGen)
            {
                infotext.AppendLine(Lang.Get("shearlib:insufficientgen", minGen));
                base.GetInfoText(infotext);
                return;
            }
            // The tree is re-read on each call so the text reflects the latest synced timestamp.
            shearTree = entity.WatchedAttributes.GetTreeAttribute("shearable");
            if (shearTree == null) return;
            if (DropQuantity == 0)
            {
                // This is the time remaining, rounded up to whole hours. With 22 hours per unit,
                // 4 units and 8 hours grown it shows 80.
                int hoursLeft = (int)System.Math.Ceiling(minQuantity * HoursPerUnit - Growth);
                AppendInfoText(infotext, "shearlib:daysuntilshearable", "shearlib:hoursuntilshearable", hoursLeft, 0);


                // Uses the same rounding, but counts toward the full MaxQuantity instead of the
                // minimum.
                int hoursLeftMax = (int)System.Math.Ceiling(MaxQuantity * HoursPerUnit - Growth);
                AppendInfoText(infotext, "shearlib:daysmaxwool", "shearlib:hoursmaxwool", hoursLeftMax, MaxQuantity);
            }
            else
            {
                if (MaxQuantity > DropQuantity)
                {
                    infotext.AppendLine(Lang.Get("shearlib:shearable", DropQuantity));
                    infotext.AppendLine(Lang.Get("shearlib:shearsbonus", shearsBonus));

                    // Remaining time is estimated from missing whole units only, ignoring progress
                    // toward the next unit. MaxQuantity 20 and DropQuantity 15 at 22 hours per
                    // unit gives 110 hours, shown as 4 days.
                    int modifiedQuantity = GameMath.Max(0, MaxQuantity - DropQuantity);
                    int hoursMaxLeft = (int)(modifiedQuantity * HoursPerUnit);
                    AppendInfoText(infotext, "shearlib:dayswaitmaxwool", "shearlib:hourswaitmaxwool", hoursMaxLeft, MaxQuantity);
                }
                else
                {
                    infotext.AppendLine(Lang.Get("shearlib:shearablefull", MaxQuantity));
                    infotext.AppendLine(Lang.Get("shearlib:shearsbonus", shearsBonus));

                    // When the coat is full, the figure shown is a whole regrowth cycle from zero;
                    // for example, 20 units at 22 hours each is 440 hours, shown as 18 days.
                    int hoursLeft = (int)(MaxQuantity * HoursPerUnit);
                    AppendInfoText(infotext, "shearlib:daysmaxwool", "shearlib:hoursmaxwool", hoursLeft, MaxQuantity);
                }
            }
            base.GetInfoText(infotext);
        }

        public EntityBehaviorShearable(Entity entity) : base(entity)
        {
        }

        public override string PropertyName()
        {
            // Matches the class name registered in Core and the watched-attribute key used for the
            // tree.
            return "shearable";
        }
    }
}
