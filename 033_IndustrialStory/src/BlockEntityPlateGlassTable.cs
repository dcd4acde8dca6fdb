/*
 * Holds one batch of molten glass poured in from a glassmelt source, lets a player roll it flat
 * with an empty-handed interaction, then hands over a finished pane item. ReceiveGlass fills the
 * table up to a units cost taken from the plate-glass recipe registry on the server. OnGameTick
 * advances rolling and cools the melt, and OnPlayerInteract either starts rolling or collects the
 * pane. All state lives in fields that ToTreeAttributes and FromTreeAttributes sync; on the
 * client, FromTreeAttributes also adds or drops the renderer and starts or stops the animation to
 * match.
 */
using System;
using System.Text;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using GlassMaking.Blocks;

namespace IndustrialStory
{
    /// <summary>
    /// The table moves through four states: empty, then filled (molten, not rolled), then rolling,
    /// then ready (rolled), and back to empty when the pane is collected.
    /// </summary>
    public class BlockEntityPlateGlassTable : BlockEntity, ITemperatureSensitive, IGlassmeltSink
    {
        public AssetLocation GlassCode;
        public int FillLevel;
        private float _temperature = 0;
        public float RollingProgress = 0;
        public bool IsRolling = false;
        public bool HasBeenRolled = false;
        
        /// <summary>
        /// Progress grows by dt divided by this value, so rolling takes about four seconds, roughly
        /// 80 ticks at the 50 ms tick interval.
        /// </summary>
        private const float RollingDurationSeconds = 4f;
        /// <summary>
        /// Degrees lost per second of tick time. For example, cooling from 1100 down to the 20
        /// floor takes (1100 - 20) / 5 = 216 seconds.
        /// </summary>
        private const float CoolRate = 5f;

        private PlateGlassTableRenderer? renderer;
        private ICoreClientAPI? capi;
        /// <summary>
        /// Stays at 100 until the server reads the recipe in ReceiveGlass. The client receives it
        /// through the "unitsCost" tree attribute.
        /// </summary>
        private int _unitsCost = 100; // cached client-side from server sync

        public float Temperature => _temperature;

        private BlockEntityAnimationUtil? animUtil => GetBehavior<BEBehaviorAnimatable>()?.animUtil;

        /// <summary>
        /// A glass code with zero fill still counts as empty, so it gets no renderer and shows no
        /// info.
        /// </summary>
        public bool IsEmpty => GlassCode == null || FillLevel == 0;
        public bool IsFilled => !IsEmpty && !HasBeenRolled && !IsRolling;
        public bool IsReady => HasBeenRolled && !IsRolling;
        
        /// <summary>
        /// With the fallback melting point of 1100, glass counts as liquid above 880 degrees and as
        /// hardened below 330.
        /// </summary>
        public bool IsGlassLiquid => GlassCode != null && _temperature > 0.8f * (GetMeltingPoint());
        public bool IsHot => _temperature >= 200f;
        public bool IsHardened => _temperature < 0.3f * (GetMeltingPoint());

        private float GetMeltingPoint()
        {
            // Falls back to 1100 when no glass is set, when Api is not yet assigned, or when the
            // glassmaking mod has no info for this code.
            if (GlassCode == null) return 1100f;
            var glassMod = Api?.ModLoader.GetModSystem<GlassMaking.GlassMakingMod>();
            return glassMod?.GetGlassTypeInfo(GlassCode)?.MeltingPoint ?? 1100f;
        }

        public float MeshAngle
        {
            get
            {
                // Uses the same facing-to-angle mapping as the animator rotation in Initialize,
                // given here in radians (east is 3π/2).
                string facing = Block.LastCodePart();
                return facing switch
                {
                    "east" => GameMath.PIHALF * 3.0f,
                    "south" => GameMath.PI,
                    "west" => GameMath.PIHALF,
                    _ => 0f
                };
            }
        }

        public override void Initialize(ICoreAPI api)
        {
            base.Initialize(api);

            capi = api as ICoreClientAPI;

            // The shape, the animator and the renderer are set up on the client only.
            if (capi != null)
            {
                var shape = Shape.TryGet(api, new AssetLocation("industrialstory", "shapes/block/glassplaterollingtable.json"));
                string facing = Block.LastCodePart();
                float slewDeg = facing switch
                {
                    "east" => 270f,
                    "south" => 180f,
                    "west" => 90f,
                    _ => 0f
                };
                animUtil?.InitializeAnimator("plateglassrollingtable", shape, null, new Vec3f(0, slewDeg, 0));

                // A table that already holds glass when it loads gets its renderer straight away.
                if (!IsEmpty)
                {
                    RegisterRenderer();
                }
            }

            // Runs on both sides, so rolling progress and cooling advance on the client as well as
            // on the server.
            RegisterGameTickListener(OnGameTick, 50);
        }

        private void RegisterRenderer()
        {
            // This guard keeps at most one renderer registered, no matter how many times it is
            // called.
            if (capi == null || renderer != null) return;
            renderer = new PlateGlassTableRenderer(this, capi);
            capi.Event.RegisterRenderer(renderer, EnumRenderStage.Opaque, "plateglassrenderer");
            renderer.Update();
        }

        private void UnregisterRenderer()
        {
            if (renderer == null) return;
            renderer.Dispose();
            renderer = null;
        }

        private void SyncAnimationState()
        {
            if (capi == null) return;

            if (IsRolling)
            {
                animUtil?.StartAnimation(rollingAnimMeta);
            }
            else
            {
                // Stops the animation by the code "anim1", which must match the code in
                // rollingAnimMeta.
                animUtil?.StopAnimation("anim1");
            }
        }

        private void OnGameTick(float dt)
        {
            // Progress rolling animation
            if (IsRolling && !IsEmpty)
            {
                // Example: one 0.05 s tick adds 0.0125. When the value reaches 1 it is clamped,
                // and the table switches from rolling to rolled.
                RollingProgress += dt / RollingDurationSeconds;
                if (RollingProgress >= 1f)
                {
                    RollingProgress = 1f;
                    IsRolling = false;
                    HasBeenRolled = true;
                    SyncAnimationState();
                    MarkDirty(true);
                }
            }

            // Natural cooling
            if (GlassCode != null && _temperature > 20f)
            {
                // The temperature never drops below 20. Only the server marks the table dirty
                // here, so clients receive the updated temperature through the sync.
                _temperature = Math.Max(20f, _temperature - dt * CoolRate);
                if (Api.Side == EnumAppSide.Server)
                    MarkDirty();
            }

            renderer?.Update();
        }

        // IGlassmeltSink implementation
        bool IGlassmeltSink.IsLiquid => GlassCode == null || IsGlassLiquid;

        /// <summary>
        /// An empty table on the client accepts any code, because only the server checks the
        /// registry. Once filled, the table accepts only the same code, and only while it is below
        /// the units cost and still liquid.
        /// </summary>
        public bool CanReceiveGlass(AssetLocation code, int amount)
        {
            if (GlassCode == null)
            {
                if (Api.Side == EnumAppSide.Client) return true;
                var glassRegistry = GetRecipeRegistry();
                if (glassRegistry == null || glassRegistry.Recipes.Count == 0)
                {
                    Api.Logger.Warning("[PlateGlass] CanReceiveGlass: no recipes loaded on server side");
                    return false;
                }
                return glassRegistry.GetRecipeForGlass(code) != null;
            }
            return code.Equals(GlassCode) && FillLevel < _unitsCost && IsGlassLiquid;
        }

        public void ReceiveGlass(EntityAgent byEntity, AssetLocation code, ref int amount, float temperature)
        {
            if (GlassCode == null)
            {
                // On the server, resolve unitsCost from registry
                if (Api.Side == EnumAppSide.Server)
                {
                    // If no recipe exists for the glass, the method returns before GlassCode is
                    // set, so the table stays empty.
                    var recipe = GetRecipeRegistry()?.GetRecipeForGlass(code);
                    if (recipe == null) return;
                    _unitsCost = recipe.UnitsCost;
                }
                GlassCode = code.Clone();
                FillLevel = 0;
            }

            _temperature = temperature;
            // The client accepts one unit less than the server. For example, with a cost of 100, a
            // fill of 0 and 150 poured, the client accepts 99 and the server accepts 100.
            int accepted = Api.Side == EnumAppSide.Client
                ? Math.Min(amount, _unitsCost - 1 - FillLevel)
                : Math.Min(amount, _unitsCost - FillLevel);

            if (accepted <= 0) return;

            FillLevel += accepted;
            // Because amount is passed by ref, the caller is left holding whatever the table did
            // not take.
            amount -= accepted;
            if (capi != null)
                RegisterRenderer();
            MarkDirty(true);
        }

        public void OnPourOver()
        {
            MarkDirty(true);
        }

        public bool OnPlayerInteract(IPlayer byPlayer, BlockSelection blockSel)
        {
            var heldStack = byPlayer.InventoryManager.ActiveHotbarSlot?.Itemstack;

            // Both actions need an empty hand. Holding anything, or any other state, returns
            // false.
            if (heldStack == null && IsFilled)
            {
                StartRolling(byPlayer);
                return true;
            }

            if (heldStack == null && IsReady)
            {
                return TryCollectPane(byPlayer);
            }

            return false;
        }

        private void StartRolling(IPlayer byPlayer)
        {
            // Rolling starts with no temperature check, so hardened glass can still be rolled.
            IsRolling = true;
            RollingProgress = 0f;
            SyncAnimationState();

            Api.World.PlaySoundAt(
                new AssetLocation("sounds/effect/squish1"),
                Pos, 0.5f, byPlayer, true);

            MarkDirty(true);
        }

        private bool TryCollectPane(IPlayer byPlayer)
        {
            // The client reports the click as handled and leaves creating the item and resetting
            // the table to the server.
            if (Api.Side == EnumAppSide.Client)
                return true;

            if (GlassCode == null) return false;
            var registry = GetRecipeRegistry();
            if (registry == null) return false;
            var recipe = registry.GetRecipeForGlass(GlassCode);
            if (recipe == null) return false;

            var paneStack = recipe.ResolveOutput(Api.World, GlassCode);
            if (paneStack == null) return false;

            // Set temperature before giving
            paneStack.Collectible.SetTemperature(Api.World, paneStack, _temperature, true);

            // If the player's inventory cannot take the pane, it is dropped as an item entity
            // above the table.
            if (!byPlayer.InventoryManager.TryGiveItemstack(paneStack))
            {
                Api.World.SpawnItemEntity(paneStack, Pos.ToVec3d().Add(0.5, 0.75, 0.5));
            }

            Api.World.PlaySoundAt(
                new AssetLocation("sounds/block/glass"),
                Pos, -0.5f, byPlayer, false);

            // Resets to the empty state. _unitsCost is left as it is until the next fill reads a
            // recipe.
            GlassCode = null;
            FillLevel = 0;
            _temperature = 0;
            RollingProgress = 0;
            HasBeenRolled = false;
            IsRolling = false;

            UnregisterRenderer();
            MarkDirty(true);
            return true;
        }

        private PlateGlassRecipeRegistry? GetRecipeRegistry()
        {
            // Returns null when the mod system or its registry is unavailable, and every caller
            // treats null as failure.
            return Api.ModLoader.GetModSystem<IndustrialStoryModSystem>()?.PlateGlassRegistry;
        }

        public void CoolNow(float amountRel, OnStackToCool onStackToCoolCallback)
        {
            // Cools by amountRel × 30 degrees, clamped at 20. The extinguish sound plays only when
            // the temperature was above 120.
            if (GlassCode == null) return;

            if (_temperature > 120)
            {
                Api.World.PlaySoundAt(
                    new AssetLocation("sounds/effect/extinguish"),
                    Pos, -0.5f, null, false, 16f);
            }

            _temperature = Math.Max(20f, _temperature - amountRel * 30f);
            MarkDirty(true);
        }

        /// <summary>
        /// This one static instance is shared by every table. Its code "anim1" is the one
        /// SyncAnimationState stops.
        /// </summary>
        private static readonly AnimationMetaData rollingAnimMeta = new()
        {
            Animation = "anim1", Code = "anim1",
            AnimationSpeed = 1f, EaseInSpeed = 10f, EaseOutSpeed = 10f
        };

        public override void ToTreeAttributes(ITreeAttribute tree)
        {
            base.ToTreeAttributes(tree);
            // A null code is stored as an empty string, which FromTreeAttributes turns back into
            // null.
            tree.SetString("glassCode", GlassCode?.ToString() ?? "");
            tree.SetInt("fillLevel", FillLevel);
            tree.SetInt("unitsCost", _unitsCost);
            tree.SetFloat("temperature", _temperature);
            tree.SetFloat("rollingProgress", RollingProgress);
            tree.SetBool("isRolling", IsRolling);
            tree.SetBool("hasBeenRolled", HasBeenRolled);
        }

        public override void FromTreeAttributes(ITreeAttribute tree, IWorldAccessor worldForResolving)
        {
            base.FromTreeAttributes(tree, worldForResolving);
            var glassStr = tree.GetString("glassCode", "");
            GlassCode = string.IsNullOrEmpty(glassStr) ? null : new AssetLocation(glassStr);
            FillLevel = tree.GetInt("fillLevel");
            // Defaults to 100 when the attribute is missing.
            _unitsCost = tree.GetInt("unitsCost", 100);
            _temperature = tree.GetFloat("temperature");
            RollingProgress = tree.GetFloat("rollingProgress");
            IsRolling = tree.GetBool("isRolling");
            HasBeenRolled = tree.GetBool("hasBeenRolled");

            // Api can still be null when this runs before Initialize, in which case Initialize
            // sets up the renderer and the animator instead.
            if (Api?.Side == EnumAppSide.Client)
            {
                if (!IsEmpty && renderer == null)
                {
                    RegisterRenderer();
                }
                else if (IsEmpty && renderer != null)
                {
                    UnregisterRenderer();
                }
                renderer?.Update();
                SyncAnimationState();
            }
        }

        public override void GetBlockInfo(IPlayer forPlayer, StringBuilder dsc)
        {
            if (IsEmpty)
            {
                dsc.AppendLine(Lang.Get("Empty"));
                return;
            }

            string glassName = GlassCode?.Path ?? "glass";
            // Since cooling stops at 20, fully cooled glass always reads as "Cold".
            string tempStr = _temperature < 21 ? Lang.Get("Cold") : Lang.Get("{0}°C", (int)_temperature);

            if (IsRolling)
            {
                // Example: a progress of 0.5 is shown as 50%.
                dsc.AppendLine(Lang.Get("Rolling {0}... ({1}%)", glassName, (int)(RollingProgress * 100)));
                return;
            }

            if (!HasBeenRolled)
            {
                dsc.AppendLine(Lang.Get("Molten {0} ({1})", glassName, tempStr));
                dsc.AppendLine(Lang.Get("Right-click to roll"));
                return;
            }

            dsc.AppendLine(Lang.Get("Glass pane ({0})", tempStr));
        }

        public override void OnBlockRemoved()
        {
            base.OnBlockRemoved();
            // Disposing the renderer stops it from drawing for a block that no longer exists.
            UnregisterRenderer();
        }

        public override void OnBlockUnloaded()
        {
            base.OnBlockUnloaded();
            // The renderer is released on chunk unload as well. Initialize registers it again if
            // the table still holds glass when it reloads.
            UnregisterRenderer();
        }
    }
}
