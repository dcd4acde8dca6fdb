/*
 * At startup on both sides, registers the boulder thrower item class and the
 * RacialEqualityAttributes behavior under the code "REAttributes", and logs a greeting on common,
 * server and client start.
 */
using BoulderThrower;
using System.IO.Compression;
using System.Security.Cryptography;
using Vintagestory.API;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;

namespace ModTemplate
{
    public class ModTemplateModSystem:ModSystem
    {
        public override void Start(ICoreAPI api)
        {
            // The registered class name is the mod id followed by ".ItemBoulderThrower", so item
            // JSON must use this prefixed name.
            api.RegisterItemClass(Mod.Info.ModID + ".ItemBoulderThrower", typeof(ItemBoulderThrower));
            Mod.Logger.Notification("Hello from template mod: " + Lang.Get("racialequality:hello"));
            api.RegisterEntityBehaviorClass("REAttributes", typeof(RacialEqualityAttributes));
        }

        public override void StartServerSide(Vintagestory.API.Server.ICoreServerAPI api)
        {
            Mod.Logger.Notification("Hello from template mod server side");
        }

        public override void StartClientSide(Vintagestory.API.Client.ICoreClientAPI api)
        {
            Mod.Logger.Notification("Hello from template mod client side");

        }
    }
}
