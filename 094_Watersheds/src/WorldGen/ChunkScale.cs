/*
 * Selects the large or small scale of watershed chunks.
 */
namespace Watersheds.WorldGen;

public enum ChunkScale { Large, Small }
