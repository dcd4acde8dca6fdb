using HarmonyLib;
using Vintagestory.Client.NoObf;

namespace DarkVision;

/// <summary>
/// Postfix on the game's shader loader, so patches see the code after it has been loaded.
/// </summary>
[HarmonyPatch(typeof(ShaderRegistry), "LoadShaderProgram")]
internal class ShaderPatchHook
{
    [HarmonyPostfix]
    public static void OnShaderProgramLoaded(ShaderProgram program)
    {
        if (program == null) return;
        // Does nothing until a ShaderPatchManager has been constructed.
        ShaderPatchManager.Instance?.ApplyToProgram(program);
    }
}
