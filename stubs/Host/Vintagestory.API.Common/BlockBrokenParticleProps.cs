// Stand-in for the host game's API.
using System.IO;
using Vintagestory.API.Client;
using Vintagestory.API.MathTools;

namespace Vintagestory.API.Common
{
    /// <summary>The particles of a block being broken; sent to clients as bytes (the stand-in renders no particles).</summary>
    public class BlockBrokenParticleProps : IParticlePropertiesProvider
    {
        public BlockDamage blockdamage;
        public bool boyant;

        public virtual void Init(ICoreAPI api) { }

        /// <summary>The particle colour: white unless a subclass says otherwise.</summary>
        public virtual int GetRgbaColor(ICoreClientAPI capi) => ColorUtil.WhiteArgb;

        public virtual void ToBytes(BinaryWriter writer)
        {
            writer.Write(blockdamage?.Block?.BlockId ?? 0);
            writer.Write(blockdamage?.Facing?.Index ?? 0);
            writer.Write(blockdamage?.Position?.X ?? 0); writer.Write(blockdamage?.Position?.Y ?? 0); writer.Write(blockdamage?.Position?.Z ?? 0);
            writer.Write(boyant);
        }

        public virtual void FromBytes(BinaryReader reader, IWorldAccessor resolver)
        {
            blockdamage = new BlockDamage { Block = resolver.GetBlock(reader.ReadInt32()), Facing = BlockFacing.ALLFACES[reader.ReadInt32()] };
            blockdamage.Position = new BlockPos(reader.ReadInt32(), reader.ReadInt32(), reader.ReadInt32());
            boyant = reader.ReadBoolean();
        }
    }
}
