namespace VisibleOresCulled;

using System;
using Vintagestory.API.Common;
using Vintagestory.API.Client;
using HarmonyLib;

/// <summary>
/// Entry point for VisibleOresCulled.
/// On the client, builds the ore mesh caches and installs a Harmony postfix on
/// Block.OnJsonTesselation that culls ore faces buried against opaque neighbors.
/// </summary>
public class VisibleOresCulledModSystem : ModSystem {
	public override bool ShouldLoad(EnumAppSide forSide) => forSide == EnumAppSide.Client;

	public override void StartClientSide(ICoreClientAPI api) {
		base.StartClientSide(api);
		// Init runs before patching so the caches are registered even if the patch later fails;
		// without the patch they are simply unused.
		CullingPatches.Init(api);
		try {
			harmony = new Harmony(Mod.Info.ModID);
			var mOri = AccessTools.Method(typeof(Block), nameof(Block.OnJsonTesselation));
			if (mOri == null) {
				api.Logger.Error("[VisibleOresCulled] AccessTools.Method returned null for Block.OnJsonTesselation; mod will be inactive.");
				return;
			}
			var mPost = AccessTools.Method(typeof(CullingPatches), nameof(CullingPatches.OnJsonTesselation_Postfix));
			if (mPost == null) {
				api.Logger.Error("[VisibleOresCulled] AccessTools.Method returned null for CullingPatches.OnJsonTesselation_Postfix; mod will be inactive.");
				return;
			}
			// A postfix lets vanilla tesselation run first, then swaps in the cached mesh only for
			// cached ore blocks.
			harmony.Patch(mOri, postfix: new HarmonyMethod(mPost));
		} catch (Exception ex) {
			api.Logger.Error("[VisibleOresCulled] StartClientSide: failed to install Harmony patch: {0}", ex);
		}
	}

	public override void Dispose() {
		// UnpatchAll with the mod's ID removes only patches under that ID, leaving other mods'
		// patches on the same method.
		harmony?.UnpatchAll(Mod.Info.ModID);
		// Unhooks the texture event and drops cached meshes so a later client start builds fresh
		// caches.
		CullingPatches.Dispose();
		base.Dispose();
	}
	
	private Harmony? harmony;
}
