/*
 * Sets up a transient block entity whose check interval is set to 1000 milliseconds before the
 * base initialization runs.
 */
using Vintagestory.API.Common;
using Vintagestory.GameContent;

namespace dravolor.src.common.block
{
    public class BlockEntityManatorchRM : BlockEntityTransient
    {
        /// <summary>
        /// Static string naming this block entity.
        /// </summary>
        public static string NAME { get; } = "BlockEntityManatorchRM";          //This is the name by which our magic trait Behaviors will know each other

        public BlockEntityManatorchRM() : base()
        {
        }

        public override void Initialize(ICoreAPI api)
        {
            CheckIntervalMs = 1000;

            base.Initialize(api);
        }
    }
}
