/*
 * Describes a kind of repairable fault: which item repairs it and how many are needed, which
 * effect it has and how strongly, and which other faults it can lead to. All definitions live in
 * one static list shared by every caller. The list is seeded with two entries and extended through
 * AddMaintenanceItem, which keeps ids unique.
 */
using System.Collections.Generic;
using System.Linq;

namespace rustandrailroads2
{
    public class MaintenanceItem
    {
        /// <summary>
        /// Result ids refer to other entries by their id string; for example, loosefabric lists
        /// loosepart.
        /// </summary>
        static List<MaintenanceItem> maintenanceitems = new List<MaintenanceItem>() {
            new MaintenanceItem("loosepart", "A part is loose", "game:nailsandstrips", 1, enumMaintenanceEffect.WEAR, 0f),
            new MaintenanceItem("loosefabric", "Loose piece of fabric", "game:nailsandstrips", 1, enumMaintenanceEffect.WEAR, 0f, new List<string> { "loosepart" })
        };

        public string id;
        public string description;
        public string itemcode; //What we need to repair
        public int quantityToFix; //How many do we need
        public enumMaintenanceEffect effect; //What we're affecting
        public float effectStrength; //By how much

        /// <summary>
        /// Null when the constructor gets no result list, as for loosepart.
        /// </summary>
        public List<string> resultIDs; //What can we get from this item

        public MaintenanceItem()
        {
        }

        public MaintenanceItem(string id, string description, string itemcode, int quantityToFix, enumMaintenanceEffect effect, float effectStrength, List<string> resultids = null)
        {
            this.id = id;
            this.description = description;
            this.itemcode = itemcode;
            this.quantityToFix = quantityToFix;
            this.effect = effect;
            this.effectStrength = effectStrength;
            this.resultIDs = resultids;
        }

        public static List<MaintenanceItem> MaintenanceItems
        {
            get { return maintenanceitems; }
        }

        public static void AddMaintenanceItem(MaintenanceItem maintenanceitem)
        {
            if (maintenanceitem == null)
                return;
            if (maintenanceitems == null)
                maintenanceitems = new List<MaintenanceItem>();
            // A duplicate id is ignored, so the first registration of an id wins and later ones
            // cannot replace it.
            if (maintenanceitems.FirstOrDefault(x => x.id == maintenanceitem.id, null) != null)
                return;
            maintenanceitems.Add(maintenanceitem);
        }

        /// <summary>
        /// Backed by int with NONE as 0, which is the value of an effect field that was never set.
        /// </summary>
        public enum enumMaintenanceEffect : int {
            NONE,
            WEAR,
            SPEED,
            EFFICIENCY,
            BROKEN,
        }

    }

}
