/*
 * Supplies atlas positions for meal shapes, taken from a container block's texture source. Rot
 * codes pass straight through, the code set by SetCurrentMapping resolves to its chosen block
 * texture name, "ceramic" and "mat" resolve to "ceramic", and every other code resolves to
 * "transparent". The mapping is mutable state, so callers set it before requesting the mapped
 * code.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;

namespace EternalStew;

/// <summary>
/// Wraps the container block's texture source and remaps requested texture codes onto it.
/// </summary>
public sealed class EsTextureSource : ITexPositionSource
{
    private readonly ICoreClientAPI capi;
    private readonly ITexPositionSource blockTextureSource;

    public string CurrentTextureCode { get; private set; }
    public string CurrentTextureName { get; private set; }

    public EsTextureSource(ICoreClientAPI capi, Block textureSourceBlock)
    {
        this.capi = capi;
        blockTextureSource = capi.Tesselator.GetTextureSource(textureSourceBlock);
    }

    public TextureAtlasPosition this[string textureCode]
    {
        get
        {
            if (textureCode == "rot-solids" || textureCode == "rot-spill")
                return blockTextureSource[textureCode];

            // Applies only when both the code and the name are non-blank, so clearing either one
            // disables the mapping.
            if (!string.IsNullOrWhiteSpace(CurrentTextureCode)
                && !string.IsNullOrWhiteSpace(CurrentTextureName)
                && textureCode == CurrentTextureCode)
            {
                return blockTextureSource[CurrentTextureName];
            }

            if (textureCode == "ceramic" || textureCode == "mat")
                return blockTextureSource["ceramic"];

            // Any code not matched above gets the block's "transparent" texture.
            return blockTextureSource["transparent"];
        }
    }

    public Size2i AtlasSize => capi.BlockTextureAtlas.Size;

    public void SetCurrentMapping(string textureCode, string textureName)
    {
        CurrentTextureCode = textureCode;
        CurrentTextureName = textureName;
    }
}
