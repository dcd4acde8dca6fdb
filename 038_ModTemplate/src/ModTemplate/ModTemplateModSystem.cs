/*
 * Registers this mod's custom item, block, block entity, entity behavior and collectible behavior
 * classes under string codes, and logs a greeting on startup. Start runs on both client and
 * server, so every registration is visible to both sides; the side-specific start methods only
 * log.
 */
using khazaddum;
using ModTemplate.assets;
using System.Net.Mail;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.API.Util;
using Vintagestory.GameContent;
using YourNamespace;
using YourNamespace.ModBlock;


namespace ModTemplate
{
    public class ModTemplateModSystem : ModSystem
    {

        public override void Start(ICoreAPI api)
        {
            // Item and block classes here are registered under codes prefixed with the mod id,
            // while the behavior classes and ItemKingsEssence below use bare codes, so asset JSON
            // has to reference each class by exactly the form registered here.
            api.RegisterItemClass(Mod.Info.ModID + ".ItemIngot", typeof(ItemIngot));
            api.RegisterItemClass(Mod.Info.ModID + ".ItemIronBloom", typeof(ItemIronBloom));
            api.RegisterItemClass(Mod.Info.ModID + ".ItemParticles", typeof(ItemParticles));

            // The greeting text comes from the khazaddum language file via its key.
            Mod.Logger.Notification("Hello from template mod: " + Lang.Get("khazaddum:hello"));


            api.RegisterBlockClass(Mod.Info.ModID + ".BlockPumpingDevice", typeof(BlockPumpingDevice));
            api.RegisterBlockEntityClass(Mod.Info.ModID + ".BlockEntityPumpingDevice", typeof(BlockEntityPumpingDevice));

            api.RegisterEntityBehaviorClass("BEKhazaddum", typeof(EntityBehaviorKhazaddum));

            api.RegisterItemClass("ItemKingsEssence", typeof(ItemKingsEssence));

            api.RegisterCollectibleBehaviorClass(
                "BEBanerTryPlace",
                typeof(MyMod.Behaviors.BEBanerTryPlace)      
            );


        }

        public override void StartServerSide(ICoreServerAPI api)
        {
            Mod.Logger.Notification("Hello from template mod server side");



        }

        public override void StartClientSide(ICoreClientAPI api)
        {
            Mod.Logger.Notification("Hello from template mod client side");

        }
    }
}
