using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace DarkVision;

internal class ShaderPatchManager
{
    /// <summary>
    /// The latest constructed manager, read by the Harmony hook which cannot receive an instance.
    /// </summary>
    public static ShaderPatchManager Instance { get; private set; }

    /// <summary>
    /// Appended to shader code to mark which targets were already patched, so a reload or second
    /// pass does not patch twice.
    /// </summary>
    private const string WATERMARK_PREFIX = "//DARKVISION_PATCHED:";
    private const string ASSET_PATH = "config/shaderpatches/";

    private readonly ICoreClientAPI _capi;
    private readonly HashSet<string> _warnedPatches = [];
    private readonly Dictionary<string, List<PatchGroup>> _namedTable = new(StringComparer.OrdinalIgnoreCase);
    private readonly List<ContentEntry> _contentPatches = [];
    private bool _patchFailureWarned = false;

    private struct ContentEntry
    {
        public string Contains;
        public string WatermarkKey;
        public EnumShaderType? TargetType;
        public List<PatchGroup> Groups;
    }

    public ShaderPatchManager(ICoreClientAPI capi)
    {
        _capi = capi;
        Instance = this;
    }

    /// <summary>
    /// Clears all previous state so a reload starts fresh, including the one-time failure warning
    /// and per-patch warnings.
    /// </summary>
    public void LoadAll()
    {
        _patchFailureWarned = false;
        _namedTable.Clear();
        _contentPatches.Clear();
        _warnedPatches.Clear();

        var assets = _capi.Assets.GetMany(ASSET_PATH, domain: "darkvision");

        var parsed = new List<PatchFile>();
        foreach (IAsset asset in assets)
        {
            // Only .txt assets are treated as patch files.
            if (!asset.Name.EndsWith(".txt", StringComparison.OrdinalIgnoreCase)) continue;

            string src = asset.Location.ToString();

            try
            {
                PatchFile file = PatchParser.Parse(asset.ToText(), src);
                file.SourcePath = src;

                parsed.Add(file);
            }
            catch (Exception e)
            {
                // A file that fails to parse is skipped and logged; other files still load.
                _capi.Logger.Error($"[DarkVision] Failed to parse patch file '{src}': {e.Message}");
            }
        }

        // Lower priority applies first; equal priorities fall back to ordinal path order so the
        // result does not depend on asset enumeration order.
        parsed.Sort((a, b) =>
        {
            int p = a.Priority.CompareTo(b.Priority);
            return p != 0 ? p : string.Compare(a.SourcePath, b.SourcePath, StringComparison.Ordinal);
        });

        foreach (PatchFile file in parsed)
        {
            var group = new PatchGroup
            {
                Atomic = file.Atomic,
                SourcePath = file.SourcePath,
                Patches = file.Patches,
            };

            // A file with both a target and a content key is indexed only by name.
            if (!string.IsNullOrWhiteSpace(file.Target))
            {
                if (!_namedTable.TryGetValue(file.Target, out var list))
                    _namedTable[file.Target] = list = [];
                list.Add(group);
            }
            else if (!string.IsNullOrWhiteSpace(file.TargetContains))
            {
                string key = file.TargetContains;

                // Files with the same content key and shader type share one entry and one
                // watermark, applied in sorted order.
                int existingIdx = _contentPatches.FindIndex(e => e.Contains == key && e.TargetType == file.TargetType);
                if (existingIdx >= 0)
                {
                    _contentPatches[existingIdx].Groups.Add(group);
                }
                else
                {
                    _contentPatches.Add(new ContentEntry
                    {
                        Contains = key,
                        WatermarkKey = "content:" + key + (file.TargetType.HasValue ? ":" + file.TargetType.Value.ToString() : ""),
                        TargetType = file.TargetType,
                        Groups = [group],
                    });
                }
            }
        }

        int namedCount = _namedTable.Values.Sum(l => l.Sum(g => g.Patches.Count));
        int contentCount = _contentPatches.Sum(e => e.Groups.Sum(g => g.Patches.Count));

        _capi.Logger.Notification($"[DarkVision] Loaded {namedCount + contentCount} shader patch(es): {namedCount} by name, {contentCount} by content");
    }

    public void ApplyToProgram(IShaderProgram program)
    {
        if (program == null) return;
        string passName = program.PassName;
        // Programs without a pass name are never patched, not even by content.
        if (string.IsNullOrEmpty(passName)) return;

        TryPatchByName(program.VertexShader, passName + ".vsh");
        TryPatchByName(program.FragmentShader, passName + ".fsh");

        TryPatchByContent(program.VertexShader, EnumShaderType.VertexShader);
        TryPatchByContent(program.FragmentShader, EnumShaderType.FragmentShader);
    }

    private void TryPatchByName(IShader shader, string target)
    {
        if (shader == null || shader.Code == null) return;

        if (!_namedTable.TryGetValue(target, out var groups) || groups.Count == 0) return;

        string watermark = WATERMARK_PREFIX + target;
        if (shader.Code.Contains(watermark)) return;

        // The watermark is added before the groups run, so a failing group still marks the shader
        // as handled and it is not retried.
        shader.Code += "\n" + watermark + "\n";

        foreach (PatchGroup group in groups)
        {
            ApplyGroup(shader, group);
        }
    }

    private void TryPatchByContent(IShader shader, EnumShaderType type)
    {
        if (shader == null || shader.Code == null) return;

        foreach (ContentEntry entry in _contentPatches)
        {
            if (entry.TargetType.HasValue && entry.TargetType.Value != type) continue;
            // The substring is tested against code that earlier entries may already have changed
            // in this same call.
            if (!shader.Code.Contains(entry.Contains)) continue;

            string watermark = WATERMARK_PREFIX + entry.WatermarkKey;
            if (shader.Code.Contains("\n" + watermark + "\n")) continue;
            
            shader.Code += "\n" + watermark + "\n";

            foreach (PatchGroup group in entry.Groups)
            {
                ApplyGroup(shader, group);
            }
        }
    }

    private void ApplyGroup(IShader shader, PatchGroup group)
    {
        // Atomic groups work on a copy and only write it back if every patch succeeds, so one
        // failure leaves the shader untouched.
        if (group.Atomic)
        {
            string working = shader.Code;
            foreach (PatchDef patch in group.Patches)
            {
                try
                {
                    working = Patcher.Apply(working, patch);
                }
                catch (Exception e)
                {
                    // Each patch name is warned about only once per load, even if it fails across
                    // many shaders. Patches in different files that share a name share this one
                    // warning.
                    if (_warnedPatches.Add(patch.Name))
                        _capi.Logger.Warning($"[DarkVision] Shader patch '{patch.Name}' failed: {e.Message}");

                    // Atomic failures return without calling WarnFailure, so only non-atomic
                    // failures trigger the general message.
                    return;
                }
            }
            shader.Code = working; 
        }
        else
        {
            bool anyFailed = false;
            foreach (PatchDef patch in group.Patches)
            {
                try
                {
                    // In non-atomic groups a failed patch is skipped but later patches still run
                    // on the code so far.
                    shader.Code = Patcher.Apply(shader.Code, patch);
                }
                catch (Exception e)
                {
                    if (_warnedPatches.Add(patch.Name))
                        _capi.Logger.Warning($"[DarkVision] Shader patch '{patch.Name}' failed in file '{group.SourcePath}': {e.Message}");

                    anyFailed = true;
                }
            }
            if (anyFailed) WarnFailure();
        }
    }

    /// <summary>
    /// Logged at most once per LoadAll.
    /// </summary>
    private void WarnFailure()
    {
        if (_patchFailureWarned) return;
        _patchFailureWarned = true;
        _capi.Logger.Warning("[DarkVision] One or more shader patches FAILED. Please report this along with your mod list and game version.");
    }
}
