/*
 * Carves tunnels through each newly generated chunk column so its separate underground air pockets
 * join one network that continues into neighbouring columns. For a column it caps carving at ten
 * blocks below the terrain heightmap, marks dry air under that cap, flood-fills the air into
 * components, and places one node per height band at a hashed spot. It then carves backbone arms
 * from nodes to column edges, shafts between bands in some columns, and a link from each component
 * to its nearest node. All randomness comes from Hash01 keyed by the world seed, so neighbouring
 * columns compute matching edge points independently.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Server;

namespace AllCavesAreConnected;

/// <summary>
/// After construction only bandHeights and read-only settings live on the instance; every
/// per-column buffer is created inside OnChunkColumnGeneration, so calls for different columns
/// share no mutable state.
/// </summary>
internal sealed class ConnectedCavesWorldGen
{
    private readonly ICoreServerAPI api;
    private readonly ConnectedCavesConfig config;
    /// <summary>
    /// When set, the band step may drop to 18, and north-south spines and vertical shafts repeat
    /// every 3 and 2 columns instead of every 4 and 3.
    /// </summary>
    private readonly bool syreraEnabled;
    private readonly int worldSeed;
    private readonly int worldHeight;
    private readonly int chunkSize;
    private readonly int bandStep;
    private readonly int rowSpinePeriod;
    private readonly int shaftPeriod;
    /// <summary>
    /// Cave-air detection and all carving stop this many blocks below the terrain heightmap, so the
    /// surface layer is left untouched.
    /// </summary>
    private readonly int surfaceBuffer = 10;
    /// <summary>
    /// Cap on each reservoir of ordinary and wall voxel samples kept per air component.
    /// </summary>
    private readonly int maxSamplePoints = 24;
    /// <summary>
    /// Base Y of each band in ascending order; filled once by BuildBandHeights and never empty
    /// afterwards.
    /// </summary>
    private readonly System.Collections.Generic.List<int> bandHeights = new();

    public ConnectedCavesWorldGen(ICoreServerAPI api, ConnectedCavesConfig config, bool syreraEnabled)
    {
        this.api = api;
        this.config = config;
        this.syreraEnabled = syreraEnabled;

        // The seed feeds every hash, so carving is reproducible for a world; MapSizeY bounds every
        // vertical loop, and ChunkSize is used both as the column width and as each vertical
        // chunk's height.
        worldSeed = api.WorldManager.Seed;
        worldHeight = api.WorldManager.MapSizeY;
        chunkSize = api.WorldManager.ChunkSize;
        // Band spacing follows the connect distance minus 16 and is clamped to 24..48, or 18..48
        // when the Syrera flag is set. Example: a distance of 40 gives a step of 24.
        bandStep = Math.Clamp(config.MaxDistanceToConnect - 16, syreraEnabled ? 18 : 24, 48);
        // A north-south spine for each band runs through every rowSpinePeriod-th line of columns;
        // see ShouldActivateNorthSouthPair.
        rowSpinePeriod = syreraEnabled ? 3 : 4;
        // Columns whose X and Z are both multiples of this get a shaft joining all bands; see
        // ShouldCarveVerticalShaft.
        shaftPeriod = syreraEnabled ? 2 : 3;
        // Reads bandStep and worldHeight, so it has to run after both are assigned.
        BuildBandHeights();
    }

    /// <summary>
    /// Reports the derived band count, band step, shaft period and Syrera flag once, so the layout
    /// chosen for this world shows in the server log.
    /// </summary>
    public void LogStartup()
    {
        api.Logger.Log(
            EnumLogType.Notification,
            "[AllCavesAreConnected] Ready. Bands={0}, BandStep={1}, VerticalShaftPeriod={2}, Syrera={3}.",
            bandHeights.Count,
            bandStep,
            shaftPeriod,
            syreraEnabled);
    }

    /// <summary>
    /// Handles one chunk column; its chunks array is indexed by vertical chunk from the bottom,
    /// which the y / chunkSize lookups throughout rely on.
    /// </summary>
    public void OnChunkColumnGeneration(IChunkColumnGenerateRequest request)
    {
        if (request.Chunks == null || request.Chunks.Length == 0)
        {
            return;
        }

        // The heightmap sits on the map chunk shared by the column, so any non-null chunk supplies
        // it; a column with no chunk or no map chunk is left unchanged.
        IServerChunk? firstChunk = FindFirstChunk(request.Chunks);
        if (firstChunk?.MapChunk == null)
        {
            return;
        }

        // Order matters: the air mask and components come from the column before any carving, so
        // tunnels carved below neither split nor merge them; the backbone is carved first, then
        // each component is linked to a node.
        ushort[] surfaceLimits = BuildSurfaceLimits(firstChunk.MapChunk.WorldGenTerrainHeightMap);
        byte[] caveAirMask = BuildCaveAirMask(request.Chunks, surfaceLimits);
        System.Collections.Generic.List<AirComponent> components = FindAirComponents(request.Chunks, caveAirMask);
        // One flag per vertical chunk, set whenever a carve or spike placement actually changes a
        // block in it.
        bool[] touchedChunks = new bool[request.Chunks.Length];
        BandNode[] nodes = BuildBandNodes(request.ChunkX, request.ChunkZ);

        CarveBackbone(request.Chunks, surfaceLimits, request.ChunkX, request.ChunkZ, nodes, touchedChunks);
        ConnectComponents(request.Chunks, surfaceLimits, request.ChunkX, request.ChunkZ, components, nodes, touchedChunks);

        // Only chunks with real changes are marked modified.
        for (int index = 0; index < request.Chunks.Length; index++)
        {
            if (touchedChunks[index])
            {
                request.Chunks[index]?.MarkModified();
            }
        }

        // The count logged is every component found, each of which ConnectComponents tried to
        // link.
        if (config.EnableDebugLogging && components.Count > 0)
        {
            api.Logger.Log(
                EnumLogType.Debug,
                "[AllCavesAreConnected] Column ({0}, {1}) connected {2} cave components.",
                request.ChunkX,
                request.ChunkZ,
                components.Count);
        }
    }

    /// <summary>
    /// Places bands from y = 12 upward every bandStep blocks, stopping 12 below the top, then adds
    /// one at worldHeight - 20 when the highest band is more than 8 below it. Example: height 256
    /// with step 48 gives 12, 60, 108, 156, 204, and 204 &lt; 228 adds 236; with step 24 the loop
    /// ends at 228, which is not below 228, so nothing is added. If the loop adds nothing the extra
    /// band is always added, so at least one band exists.
    /// </summary>
    private void BuildBandHeights()
    {
        int firstBand = Math.Min(worldHeight - 8, 12);
        for (int y = firstBand; y < worldHeight - 12; y += bandStep)
        {
            bandHeights.Add(y);
        }

        int secondaryBand = Math.Max(12, worldHeight - 20);
        if (bandHeights.Count == 0 || bandHeights[^1] < secondaryBand - 8)
        {
            bandHeights.Add(secondaryBand);
        }
    }

    /// <summary>
    /// Returns the lowest non-null chunk, or null when every slot is null.
    /// </summary>
    private static IServerChunk? FindFirstChunk(IServerChunk[] chunks)
    {
        foreach (IServerChunk? chunk in chunks)
        {
            if (chunk != null)
            {
                return chunk;
            }
        }

        return null;
    }

    /// <summary>
    /// Builds the per-column cap as terrain height minus surfaceBuffer, clamped to 2..worldHeight-2
    /// and indexed z * chunkSize + x. A missing, short or non-positive heightmap entry counts as
    /// worldHeight - 2, which becomes worldHeight - 12. Example: surface 110 gives 100, so blocks
    /// up to y = 100 in that column may count as cave air and may be carved.
    /// </summary>
    private ushort[] BuildSurfaceLimits(ushort[] terrainHeightMap)
    {
        ushort[] limits = new ushort[chunkSize * chunkSize];
        for (int z = 0; z < chunkSize; z++)
        {
            for (int x = 0; x < chunkSize; x++)
            {
                int columnIndex = z * chunkSize + x;
                int surfaceY = terrainHeightMap != null && terrainHeightMap.Length > columnIndex
                    ? terrainHeightMap[columnIndex]
                    : worldHeight - 2;
                if (surfaceY <= 0)
                {
                    surfaceY = worldHeight - 2;
                }

                limits[columnIndex] = (ushort)Math.Clamp(surfaceY - surfaceBuffer, 2, worldHeight - 2);
            }
        }

        return limits;
    }

    /// <summary>
    /// One node per band, index-aligned with bandHeights; positions depend only on column
    /// coordinates, band and seed, so recomputing them for a neighbour gives the same points.
    /// </summary>
    private BandNode[] BuildBandNodes(int chunkX, int chunkZ)
    {
        BandNode[] nodes = new BandNode[bandHeights.Count];
        for (int i = 0; i < bandHeights.Count; i++)
        {
            nodes[i] = new BandNode(i, CreateBandNodePoint(chunkX, chunkZ, i));
        }

        return nodes;
    }

    /// <summary>
    /// Keeps each node in the middle half of the column horizontally and within 6 blocks of its
    /// band height. Example with chunkSize 32: margin 8 and span 16 put X and Z in [8, 24), and a
    /// band at 60 yields Y in [54, 66). Salts 11, 23 and 37 keep the three axes independent.
    /// </summary>
    private TunnelPoint CreateBandNodePoint(int chunkX, int chunkZ, int bandIndex)
    {
        double margin = chunkSize * 0.25;
        double span = chunkSize - (margin * 2.0);
        double x = margin + (Hash01(chunkX, chunkZ, bandIndex, 11) * span);
        double z = margin + (Hash01(chunkX, chunkZ, bandIndex, 23) * span);
        double y = bandHeights[bandIndex] + (HashSigned(chunkX, chunkZ, bandIndex, 37) * 6.0);
        y = Math.Clamp(y, 4.0, worldHeight - 4.0);
        return new TunnelPoint(x, y, z);
    }

    /// <summary>
    /// Returns where this column's band arm crosses the given side. The hashes use the lower of the
    /// two column coordinates and a side flag (0 for east-west, 1 for north-south), and Y averages
    /// both columns' node heights, so column 4's east point and column 5's west point share Y and Z
    /// and sit 0.65 blocks either side of their common border.
    /// </summary>
    private TunnelPoint CreateBoundaryPoint(int chunkX, int chunkZ, int bandIndex, CardinalDirection direction)
    {
        bool eastWestBoundary = direction is CardinalDirection.East or CardinalDirection.West;
        int sideValue = eastWestBoundary ? 0 : 1;
        int neighborChunkX = chunkX + (direction == CardinalDirection.East ? 1 : direction == CardinalDirection.West ? -1 : 0);
        int neighborChunkZ = chunkZ + (direction == CardinalDirection.North ? 1 : direction == CardinalDirection.South ? -1 : 0);

        BandNode sourceNode = new(bandIndex, CreateBandNodePoint(chunkX, chunkZ, bandIndex));
        BandNode neighborNode = new(bandIndex, CreateBandNodePoint(neighborChunkX, neighborChunkZ, bandIndex));
        int pairChunkX = Math.Min(chunkX, neighborChunkX);
        int pairChunkZ = Math.Min(chunkZ, neighborChunkZ);
        // With chunkSize 32 this is 6, so the crossing coordinate falls in [6, 26); it is never
        // less than 2 from either corner.
        double coordinateMargin = Math.Max(2.0, (chunkSize * 0.25) - 2.0);
        double coordinateSpan = chunkSize - (coordinateMargin * 2.0);
        const double edgeOffset = 0.65;

        double coordinate = coordinateMargin + (Hash01(pairChunkX, pairChunkZ, bandIndex, sideValue, 101) * coordinateSpan);
        double y = (sourceNode.Point.Y + neighborNode.Point.Y) * 0.5
            + (HashSigned(pairChunkX, pairChunkZ, bandIndex, sideValue, 131) * 3.0);
        y = Math.Clamp(y, 4.0, worldHeight - 4.0);

        // North is the default arm, covering the fourth enum value.
        return direction switch
        {
            CardinalDirection.West => new TunnelPoint(edgeOffset, y, coordinate),
            CardinalDirection.East => new TunnelPoint(chunkSize - edgeOffset, y, coordinate),
            CardinalDirection.South => new TunnelPoint(coordinate, y, edgeOffset),
            _ => new TunnelPoint(coordinate, y, chunkSize - edgeOffset)
        };
    }

    /// <summary>
    /// For every band, carves from its node to the west and east edges, and to south and north
    /// where that band's spine passes this column; because the neighbour computes the same edge
    /// point, the arms meet into continuous rows and spines. Salt 2000 + index * 17 + 1..4 gives
    /// each arm its own wiggle. Shaft columns then link consecutive band nodes.
    /// </summary>
    private void CarveBackbone(
        IServerChunk[] chunks,
        ushort[] surfaceLimits,
        int chunkX,
        int chunkZ,
        BandNode[] nodes,
        bool[] touchedChunks)
    {
        for (int index = 0; index < nodes.Length; index++)
        {
            BandNode node = nodes[index];
            // Backbone tunnels are 2 or 3 wide whatever the configured maximum; larger widths only
            // reach component links.
            int width = Math.Max(2, Math.Min(config.MaxTunnelWidth, 3));

            // ShouldActivateEastWestPair returns true for any input, so east and west arms are
            // carved for every band in every column.
            if (ShouldActivateEastWestPair(chunkX - 1, chunkZ))
            {
                CarveOrganicTunnel(
                    chunks,
                    surfaceLimits,
                    node.Point,
                    CreateBoundaryPoint(chunkX, chunkZ, index, CardinalDirection.West),
                    width,
                    touchedChunks,
                    chunkX,
                    chunkZ,
                    2000 + (index * 17) + 1);
            }

            if (ShouldActivateEastWestPair(chunkX, chunkZ))
            {
                CarveOrganicTunnel(
                    chunks,
                    surfaceLimits,
                    node.Point,
                    CreateBoundaryPoint(chunkX, chunkZ, index, CardinalDirection.East),
                    width,
                    touchedChunks,
                    chunkX,
                    chunkZ,
                    2000 + (index * 17) + 2);
            }

            if (ShouldActivateNorthSouthPair(chunkX, index))
            {
                CarveOrganicTunnel(
                    chunks,
                    surfaceLimits,
                    node.Point,
                    CreateBoundaryPoint(chunkX, chunkZ, index, CardinalDirection.South),
                    width,
                    touchedChunks,
                    chunkX,
                    chunkZ,
                    2000 + (index * 17) + 3);
                CarveOrganicTunnel(
                    chunks,
                    surfaceLimits,
                    node.Point,
                    CreateBoundaryPoint(chunkX, chunkZ, index, CardinalDirection.North),
                    width,
                    touchedChunks,
                    chunkX,
                    chunkZ,
                    2000 + (index * 17) + 4);
            }
        }

        if (!ShouldCarveVerticalShaft(chunkX, chunkZ))
        {
            return;
        }

        // Joins node i to node i + 1 for each adjacent pair, bottom to top; with a single band
        // nothing is carved.
        for (int index = 0; index < nodes.Length - 1; index++)
        {
            CarveOrganicTunnel(
                chunks,
                surfaceLimits,
                nodes[index].Point,
                nodes[index + 1].Point,
                Math.Max(2, Math.Min(config.MaxTunnelWidth, 3)),
                touchedChunks,
                chunkX,
                chunkZ,
                7000 + (index * 29));
        }
    }

    /// <summary>
    /// Example with period 3: column (6, -3) qualifies, (6, -2) does not; PositiveMod keeps
    /// negative coordinates on the same lattice.
    /// </summary>
    private bool ShouldCarveVerticalShaft(int chunkX, int chunkZ)
    {
        return PositiveMod(chunkX, shaftPeriod) == 0 && PositiveMod(chunkZ, shaftPeriod) == 0;
    }

    private bool ShouldActivateEastWestPair(int pairChunkX, int pairChunkZ)
    {
        return true;
    }

    /// <summary>
    /// Depends only on X and band, so every column along one north-south line carves that band's
    /// arms and they chain across Z. With period 4, band 0 runs where chunkX is a multiple of 4 and
    /// band 1 where chunkX mod 4 is 3, staggering the spines between bands.
    /// </summary>
    private bool ShouldActivateNorthSouthPair(int chunkX, int bandIndex)
    {
        return PositiveMod(chunkX + bandIndex, rowSpinePeriod) == 0;
    }

    /// <summary>
    /// Marks, in a column-wide array laid out like ToFlatIndex with world Y, each block that is air
    /// without fluid, lies between y = 2 and worldHeight - 2, and is at or below its column's cap.
    /// </summary>
    private byte[] BuildCaveAirMask(IServerChunk[] chunks, ushort[] surfaceLimits)
    {
        byte[] mask = new byte[chunkSize * chunkSize * worldHeight];
        for (int y = 2; y < worldHeight - 1; y++)
        {
            for (int z = 0; z < chunkSize; z++)
            {
                for (int x = 0; x < chunkSize; x++)
                {
                    if (!IsDryAirBlock(chunks, x, y, z) || !IsUndergroundAirCandidate(chunks, surfaceLimits, x, y, z))
                    {
                        continue;
                    }

                    mask[ToFlatIndex(x, y, z)] = 1;
                }
            }
        }

        return mask;
    }

    /// <summary>
    /// Labels 6-connected regions of masked air by breadth-first search, scanning from the bottom
    /// layer up, so ids follow the position of each region's lowest first-found voxel. A voxel is
    /// marked visited when queued, not when dequeued, so it enters the queue once. Draining
    /// accumulates the count, coordinate sums for a centroid, a bounded voxel sample and a bounded
    /// sample of voxels beside a solid block.
    /// </summary>
    private System.Collections.Generic.List<AirComponent> FindAirComponents(IServerChunk[] chunks, byte[] caveAirMask)
    {
        byte[] visited = new byte[chunkSize * chunkSize * worldHeight];
        System.Collections.Generic.Queue<int> queue = new();
        System.Collections.Generic.List<AirComponent> components = new();

        for (int y = 2; y < worldHeight - 1; y++)
        {
            for (int z = 0; z < chunkSize; z++)
            {
                for (int x = 0; x < chunkSize; x++)
                {
                    int flatIndex = ToFlatIndex(x, y, z);
                    if (caveAirMask[flatIndex] == 0 || visited[flatIndex] != 0)
                    {
                        continue;
                    }

                    AirComponent component = new()
                    {
                        Id = components.Count
                    };

                    visited[flatIndex] = 1;
                    queue.Enqueue(flatIndex);

                    while (queue.Count > 0)
                    {
                        int nextIndex = queue.Dequeue();
                        VoxelPoint point = FromFlatIndex(nextIndex);
                        component.Count++;
                        component.SumX += point.X;
                        component.SumY += point.Y;
                        component.SumZ += point.Z;
                        component.TouchesColumnEdge |= point.X == 0 ||
                                                       point.X == chunkSize - 1 ||
                                                       point.Z == 0 ||
                                                       point.Z == chunkSize - 1;

                        // A voxel with a non-air face neighbour lies on the pocket's wall, which
                        // is where ChoosePortal starts a link.
                        SamplePoint(component, point);
                        if (IsBoundaryAirSample(chunks, point.X, point.Y, point.Z))
                        {
                            SampleBoundaryPoint(component, point);
                        }

                        TryVisitNeighbor(caveAirMask, visited, queue, point.X - 1, point.Y, point.Z);
                        TryVisitNeighbor(caveAirMask, visited, queue, point.X + 1, point.Y, point.Z);
                        TryVisitNeighbor(caveAirMask, visited, queue, point.X, point.Y - 1, point.Z);
                        TryVisitNeighbor(caveAirMask, visited, queue, point.X, point.Y + 1, point.Z);
                        TryVisitNeighbor(caveAirMask, visited, queue, point.X, point.Y, point.Z - 1);
                        TryVisitNeighbor(caveAirMask, visited, queue, point.X, point.Y, point.Z + 1);
                    }

                    // Chosen only after the region is fully drained, since it needs the final
                    // centroid.
                    component.Anchor = ChooseAnchor(component);
                    components.Add(component);
                }
            }
        }

        return components;
    }

    /// <summary>
    /// Bounds match the mask's scanned range, so a pocket cut by the column edge is only followed
    /// inside this column.
    /// </summary>
    private void TryVisitNeighbor(byte[] caveAirMask, byte[] visited, System.Collections.Generic.Queue<int> queue, int x, int y, int z)
    {
        if (x < 0 || x >= chunkSize || z < 0 || z >= chunkSize || y < 2 || y >= worldHeight - 1)
        {
            return;
        }

        int flatIndex = ToFlatIndex(x, y, z);
        if (caveAirMask[flatIndex] == 0 || visited[flatIndex] != 0)
        {
            return;
        }

        visited[flatIndex] = 1;
        queue.Enqueue(flatIndex);
    }

    /// <summary>
    /// Keeps the first maxSamplePoints voxels, then overwrites slot floor(h * Count) when it falls
    /// inside the list, with h a hashed value in [0, 1). Count already includes this voxel, so the
    /// 50th voxel replaces a slot with chance 24/50, spreading samples over the region without
    /// storing it all.
    /// </summary>
    private void SamplePoint(AirComponent component, VoxelPoint point)
    {
        if (component.Samples.Count < maxSamplePoints)
        {
            component.Samples.Add(point);
            return;
        }

        int replacement = (int)(Hash01(point.X, point.Y, point.Z, component.Id, component.Count) * component.Count);
        if (replacement < component.Samples.Count)
        {
            component.Samples[replacement] = point;
        }
    }

    /// <summary>
    /// Same sampling as SamplePoint, drawn against the region's total voxel count with extra salt
    /// 811, so its replacement slots differ from the ordinary samples.
    /// </summary>
    private void SampleBoundaryPoint(AirComponent component, VoxelPoint point)
    {
        if (component.BoundarySamples.Count < maxSamplePoints)
        {
            component.BoundarySamples.Add(point);
            return;
        }

        int replacement = (int)(Hash01(point.X, point.Y, point.Z, component.Id, component.Count, 811) * component.Count);
        if (replacement < component.BoundarySamples.Count)
        {
            component.BoundarySamples[replacement] = point;
        }
    }

    /// <summary>
    /// Picks the sample nearest the region's centroid, so the anchor is a real air voxel even when
    /// the centroid lies in rock, as in an L-shaped pocket. A drained region always has samples,
    /// since its first voxel is always kept.
    /// </summary>
    private VoxelPoint ChooseAnchor(AirComponent component)
    {
        if (component.Samples.Count == 0)
        {
            return new VoxelPoint();
        }

        double centerX = (double)component.SumX / component.Count;
        double centerY = (double)component.SumY / component.Count;
        double centerZ = (double)component.SumZ / component.Count;

        VoxelPoint best = component.Samples[0];
        double bestScore = double.MaxValue;
        for (int index = 0; index < component.Samples.Count; index++)
        {
            VoxelPoint point = component.Samples[index];
            double dx = point.X - centerX;
            double dy = point.Y - centerY;
            double dz = point.Z - centerZ;
            double score = (dx * dx) + (dy * dy) + (dz * dz);
            if (score < bestScore)
            {
                bestScore = score;
                best = point;
            }
        }

        return best;
    }

    /// <summary>
    /// For each component, finds the band node closest to its anchor, picks the wall voxel closest
    /// to that node as the portal, and carves from portal to node unless they are within one block.
    /// Width is at least 2 and otherwise the configured maximum, later clamped to 5 by the carvers.
    /// </summary>
    private void ConnectComponents(
        IServerChunk[] chunks,
        ushort[] surfaceLimits,
        int chunkX,
        int chunkZ,
        System.Collections.Generic.List<AirComponent> components,
        BandNode[] nodes,
        bool[] touchedChunks)
    {
        for (int index = 0; index < components.Count; index++)
        {
            AirComponent component = components[index];
            // -1 matches no band index, so every node is considered.
            BandNode nearestNode = FindNearestNode(ToTunnelPoint(component.Anchor), nodes, -1);
            VoxelPoint portal = ChoosePortal(component, nearestNode.Point);
            TunnelPoint portalPoint = ToTunnelPoint(portal);
            int connectionWidth = Math.Max(2, config.MaxTunnelWidth);
            // A squared distance of at most 1.0 means the node already sits within a block of the
            // portal, so no link is carved.
            if (DistanceSquared(portalPoint, nearestNode.Point) > 1.0)
            {
                // The short straight breach opens the pocket wall along the link direction, then
                // the curved tunnel follows; the 90000 and 10000 salt ranges keep their noise
                // apart.
                CarvePortalBreach(
                    chunks,
                    surfaceLimits,
                    portalPoint,
                    nearestNode.Point,
                    connectionWidth,
                    touchedChunks,
                    chunkX,
                    chunkZ,
                    90000 + (component.Id * 17));
                CarveOrganicTunnel(
                    chunks,
                    surfaceLimits,
                    portalPoint,
                    nearestNode.Point,
                    connectionWidth,
                    touchedChunks,
                    chunkX,
                    chunkZ,
                    10000 + (component.Id * 131));
            }
        }
    }

    /// <summary>
    /// Prefers wall voxels, falls back to ordinary samples, then to the anchor; the candidate with
    /// the smallest squared distance to the target wins, ties keeping the earlier one.
    /// </summary>
    private VoxelPoint ChoosePortal(AirComponent component, TunnelPoint target)
    {
        System.Collections.Generic.List<VoxelPoint> boundaryCandidates = component.BoundarySamples.Count > 0
            ? component.BoundarySamples
            : component.Samples;
        if (boundaryCandidates.Count == 0)
        {
            return component.Anchor;
        }

        VoxelPoint best = boundaryCandidates[0];
        double bestScore = double.MaxValue;

        for (int index = 0; index < boundaryCandidates.Count; index++)
        {
            VoxelPoint point = boundaryCandidates[index];
            double score = DistanceSquared(ToTunnelPoint(point), target);
            if (score < bestScore)
            {
                bestScore = score;
                best = point;
            }
        }

        return best;
    }

    /// <summary>
    /// Maps a block to its centre: block (3, 40, 7) becomes (3.5, 40.5, 7.5).
    /// </summary>
    private static TunnelPoint ToTunnelPoint(VoxelPoint point) => new(point.X + 0.5, point.Y + 0.5, point.Z + 0.5);

    private static double DistanceSquared(TunnelPoint a, TunnelPoint b)
    {
        double dx = a.X - b.X;
        double dy = a.Y - b.Y;
        double dz = a.Z - b.Z;
        return (dx * dx) + (dy * dy) + (dz * dz);
    }

    /// <summary>
    /// Linear scan where the first node at the minimum distance wins; callers must pass at least
    /// one node, which the non-empty band list ensures.
    /// </summary>
    private static BandNode FindNearestNode(TunnelPoint anchor, BandNode[] nodes, int excludedBandIndex)
    {
        BandNode best = nodes[0];
        double bestDistance = double.MaxValue;

        for (int index = 0; index < nodes.Length; index++)
        {
            if (nodes[index].BandIndex == excludedBandIndex)
            {
                continue;
            }

            double distance = DistanceSquared(anchor, nodes[index].Point);
            if (distance < bestDistance)
            {
                bestDistance = distance;
                best = nodes[index];
            }
        }

        return best;
    }

    /// <summary>
    /// Carves a curved tunnel by sweeping carving shapes along the line from start to end, pushed
    /// sideways and up by smooth noise that is zero at both ends. Example: a 20-block span gives
    /// max(10, ceil(47)) = 47 steps, so 48 shapes about 0.43 blocks apart on average. Width 3 or
    /// more also scatters spike decorations along the way.
    /// </summary>
    private void CarveOrganicTunnel(
        IServerChunk[] chunks,
        ushort[] surfaceLimits,
        TunnelPoint start,
        TunnelPoint end,
        int requestedWidth,
        bool[] touchedChunks,
        int chunkX,
        int chunkZ,
        int salt)
    {
        int width = Math.Clamp(requestedWidth, 1, 5);
        TunnelVector span = Subtract(end, start);
        double dist = Length(span);
        if (dist < 0.25)
        {
            return;
        }

        TunnelVector direction = Normalize(span);
        // The helper axis switches to X for near-vertical directions, since crossing with a
        // near-parallel Y axis would give almost zero and normalize to a zero vector.
        TunnelVector arbitrary = Math.Abs(direction.Y) > 0.85
            ? new TunnelVector(1, 0, 0)
            : new TunnelVector(0, 1, 0);

        // sideAxis and upAxis are unit vectors perpendicular to the direction and to each other,
        // forming the frame the wiggle offsets use.
        TunnelVector sideAxis = Normalize(Cross(direction, arbitrary));
        TunnelVector upAxis = Normalize(Cross(direction, sideAxis));

        int steps = Math.Max(10, (int)Math.Ceiling(dist * 2.35));
        var samples = new System.Collections.Generic.List<(TunnelPoint Point, double Radius)>(steps + 1);
        for (int step = 0; step <= steps; step++)
        {
            // SmoothStep packs samples closer together near both ends, where the tunnel meets a
            // node, edge point or portal.
            double t = SmoothStep(step / (double)steps);
            TunnelPoint centerline = Lerp(start, end, t);

            // sin(πt) is 0 at t = 0 and t = 1, so the tunnel starts and ends exactly at its
            // endpoints and only the middle wanders; arms from neighbouring columns meet because
            // of this.
            double sway = Math.Sin(t * Math.PI);
            // For width 3 the side wiggle reaches up to 1.65 blocks and the vertical one up to
            // 0.81, each scaled by a noise value in [-1, 1].
            double sideAmplitude = (0.9 + (width * 0.25)) * SampleCurveNoise(chunkX, chunkZ, salt, t, 1);
            double verticalAmplitude = (0.45 + (width * 0.12)) * SampleCurveNoise(chunkX, chunkZ, salt, t, 2);
            TunnelPoint center = Add(centerline, Multiply(sideAxis, sway * sideAmplitude));
            center = Add(center, Multiply(upAxis, sway * verticalAmplitude));

            // Example for width 3: base radius 1.64 times a factor in [0.70, 1.06] gives 1.15 to
            // 1.74, inside the clamp of 0.65 to 3.55.
            double baseRadius = 0.68 + ((width - 1) * 0.48);
            double localVariation = 0.88 + (0.18 * SampleCurveNoise(chunkX, chunkZ, salt, t, 3));
            double radius = Math.Clamp(baseRadius * localVariation, 0.65, width + 0.55);
            samples.Add((center, radius));

            // The per-step salt gives each shape its own edge noise.
            CarveAtPoint(chunks, surfaceLimits, center, radius, width, touchedChunks, chunkX, chunkZ, salt + (step * 13));
        }

        // Decoration needs a radius of at least 1.45, which width 2, at most about 1.23, never
        // reaches.
        if (width < 3)
        {
            return;
        }

        // Visits samples 2, 6, 10 and so on, away from both ends, decorating each with a 14%
        // hashed chance.
        for (int index = 2; index < samples.Count - 2; index += 4)
        {
            if (Hash01(chunkX, chunkZ, salt, index, 4001) > 0.14)
            {
                continue;
            }

            TryAddTunnelDecoration(
                chunks,
                surfaceLimits,
                samples[index].Point,
                samples[index].Radius,
                touchedChunks,
                salt + (index * 31));
        }
    }

    /// <summary>
    /// Carves a straight plug from 0.45 blocks behind the portal to 1.15 blocks toward the target,
    /// so the cut at the pocket wall does not depend on the curved tunnel's noise. A degenerate
    /// direction normalizes to zero, which the length check rejects.
    /// </summary>
    private void CarvePortalBreach(
        IServerChunk[] chunks,
        ushort[] surfaceLimits,
        TunnelPoint portal,
        TunnelPoint target,
        int width,
        bool[] touchedChunks,
        int chunkX,
        int chunkZ,
        int salt)
    {
        TunnelVector outward = Normalize(Subtract(target, portal));
        if (Length(outward) < 0.000001)
        {
            return;
        }

        TunnelPoint breachStart = Add(portal, Multiply(outward, -0.45));
        TunnelPoint breachEnd = Add(portal, Multiply(outward, 1.15));
        CarveStraightTunnel(chunks, surfaceLimits, breachStart, breachEnd, width, touchedChunks, chunkX, chunkZ, salt);
    }

    private void CarveStraightTunnel(
        IServerChunk[] chunks,
        ushort[] surfaceLimits,
        TunnelPoint start,
        TunnelPoint end,
        int requestedWidth,
        bool[] touchedChunks,
        int chunkX,
        int chunkZ,
        int salt)
    {
        int width = Math.Clamp(requestedWidth, 1, 5);
        double span = Length(Subtract(end, start));
        if (span < 0.05)
        {
            return;
        }

        // Four steps per block, at least three: a 1.6-block breach uses 7 steps, and width 2 gives
        // radius 1.2.
        int steps = Math.Max(3, (int)Math.Ceiling(span * 4.0));
        double radius = Math.Clamp(0.72 + ((width - 1) * 0.48), 0.8, width + 0.55);

        for (int step = 0; step <= steps; step++)
        {
            double t = step / (double)steps;
            TunnelPoint center = Lerp(start, end, t);
            CarveAtPoint(chunks, surfaceLimits, center, radius, width, touchedChunks, chunkX, chunkZ, salt + (step * 7));
        }
    }

    /// <summary>
    /// Clears one shape around center: an ellipsoid with horizontal radius radius and vertical
    /// radius sideRadius whose surface is jittered by up to 16% per block, plus a core box cleared
    /// regardless of the ellipsoid. Only blocks inside the column, at or below the cap, without
    /// fluid and not already air become air, and their chunk is flagged.
    /// </summary>
    private void CarveAtPoint(
        IServerChunk[] chunks,
        ushort[] surfaceLimits,
        TunnelPoint center,
        double radius,
        int width,
        bool[] touchedChunks,
        int chunkX,
        int chunkZ,
        int salt)
    {
        // Example: radius 1.2 with width 2 gives sideRadius 1.57, core half-width 1.06 and a core
        // from 0.82 below to 1.38 above the centre, covering two or three block centres
        // vertically.
        double sideRadius = Math.Max(1.22, (radius * 0.96) + 0.42);
        double horizontalRadiusSq = radius * radius;
        double sideRadiusSq = sideRadius * sideRadius;
        double coreRadius = Math.Max(0.55, Math.Min(radius * 0.88, radius + 0.10));
        double coreBottom = -0.82;
        double coreTop = 1.38 + (0.10 * Math.Max(0, width - 2));
        double verticalSpan = Math.Max(coreTop, sideRadius);

        // The box pads the shape by a block and clips to the column and to y 2..worldHeight-2; any
        // part of a shape past the column edge is not carved here.
        int minX = Math.Max(0, (int)Math.Floor(center.X - radius - 1.0));
        int maxX = Math.Min(chunkSize - 1, (int)Math.Ceiling(center.X + radius + 1.0));
        int minY = Math.Max(2, (int)Math.Floor(center.Y + Math.Min(coreBottom, -sideRadius) - 1.0));
        int maxY = Math.Min(worldHeight - 2, (int)Math.Ceiling(center.Y + verticalSpan + 1.0));
        int minZ = Math.Max(0, (int)Math.Floor(center.Z - radius - 1.0));
        int maxZ = Math.Min(chunkSize - 1, (int)Math.Ceiling(center.Z + radius + 1.0));

        for (int y = minY; y <= maxY; y++)
        {
            for (int z = minZ; z <= maxZ; z++)
            {
                for (int x = minX; x <= maxX; x++)
                {
                    if (!CanCarveUnderground(chunks, surfaceLimits, x, y, z))
                    {
                        continue;
                    }

                    double dx = x + 0.5 - center.X;
                    double dy = y + 0.5 - center.Y;
                    double dz = z + 0.5 - center.Z;
                    double ellipse = ((dx * dx + dz * dz) / horizontalRadiusSq) + ((dy * dy) / sideRadiusSq);
                    bool inCore = Math.Abs(dx) <= coreRadius && Math.Abs(dz) <= coreRadius && dy >= coreBottom && dy <= coreTop;
                    double edgeNoise = 0.16 * SampleBoundaryNoise(chunkX, chunkZ, x, y, z, salt);
                    if (!inCore && ellipse > 1.0 + edgeNoise)
                    {
                        continue;
                    }

                    // y / chunkSize picks the vertical chunk and y % chunkSize the layer inside
                    // it.
                    int chunkIndex = y / chunkSize;
                    IServerChunk? chunk = chunks[chunkIndex];
                    if (chunk == null)
                    {
                        continue;
                    }

                    int localIndex = ToIndex3d(x, y % chunkSize, z);
                    IChunkBlocks data = chunk.Data;
                    // Cells holding fluid are left alone, and cells already air are skipped so
                    // only real changes flag a chunk.
                    if (data.GetFluid(localIndex) != 0 || data[localIndex] == 0)
                    {
                        continue;
                    }

                    data.SetBlockAir(localIndex);
                    touchedChunks[chunkIndex] = true;
                }
            }
        }
    }

    /// <summary>
    /// Adds floor and ceiling spikes at a tunnel sample: the centre block must be carvable, with
    /// solid blocks within 4 above and 4 below that are at least 4 apart. The rock is the commonest
    /// id around the floor block, else around the ceiling block, and spikes of hashed length grow
    /// up from the floor and down from the ceiling.
    /// </summary>
    private void TryAddTunnelDecoration(
        IServerChunk[] chunks,
        ushort[] surfaceLimits,
        TunnelPoint point,
        double radius,
        bool[] touchedChunks,
        int salt)
    {
        if (radius < 1.45)
        {
            return;
        }

        // Clamping one block in from the column edge keeps the neighbour reads in
        // PickNeighborRockId inside the column.
        int x = Math.Clamp((int)Math.Round(point.X), 1, chunkSize - 2);
        int y = Math.Clamp((int)Math.Round(point.Y), 3, worldHeight - 4);
        int z = Math.Clamp((int)Math.Round(point.Z), 1, chunkSize - 2);
        if (!CanCarveUnderground(chunks, surfaceLimits, x, y, z))
        {
            return;
        }

        int ceilingY = FindSolid(chunks, x, y + 1, z, 1, 4);
        int floorY = FindSolid(chunks, x, y - 1, z, -1, 4);
        // Example: centre y = 50 with ceiling 52 and floor 47 gives a gap of 5 and proceeds;
        // ceiling 51 and floor 48 gives 3 and nothing is placed.
        if (ceilingY < 0 || floorY < 0 || (ceilingY - floorY) < 4)
        {
            return;
        }

        int rockId = PickNeighborRockId(chunks, x, floorY, z);
        if (rockId == 0)
        {
            rockId = PickNeighborRockId(chunks, x, ceilingY, z);
        }
        if (rockId == 0)
        {
            return;
        }

        // 55% chance of a floor spike, 1 block long three times in four, otherwise 2.
        if (Hash01(x, y, z, salt, 5001) < 0.55)
        {
            int length = Hash01(x, y, z, salt, 5002) < 0.75 ? 1 : 2;
            PlaceSpike(chunks, surfaceLimits, x, floorY + 1, z, 1, length, rockId, touchedChunks);
        }

        // 45% chance of a ceiling spike growing downward, 1 block long with 80% chance, otherwise
        // 2.
        if (Hash01(x, y, z, salt, 5003) < 0.45)
        {
            int length = Hash01(x, y, z, salt, 5004) < 0.8 ? 1 : 2;
            PlaceSpike(chunks, surfaceLimits, x, ceilingY - 1, z, -1, length, rockId, touchedChunks);
        }

        // Rare taller floor spike when the configured width is 4 or more; a gap of 7 gives min(3,
        // 5) = 3 blocks. It starts at the same cell as the first floor spike, so it places blocks
        // only when that cell is still air.
        if (config.MaxTunnelWidth >= 4 && (ceilingY - floorY) > 5 && Hash01(x, y, z, salt, 5005) < 0.12)
        {
            int length = Math.Min(3, ceilingY - floorY - 2);
            PlaceSpike(chunks, surfaceLimits, x, floorY + 1, z, 1, length, rockId, touchedChunks);
        }
    }

    /// <summary>
    /// Steps from startY by step until a non-air block is found, checking at most maxDistance cells
    /// and stopping below y = 1 or at the top row; returns that Y or -1.
    /// </summary>
    private int FindSolid(IServerChunk[] chunks, int x, int startY, int z, int step, int maxDistance)
    {
        for (int offset = 0; offset < maxDistance; offset++)
        {
            int y = startY + (step * offset);
            if (y < 1 || y >= worldHeight - 1)
            {
                break;
            }

            if (GetBlockId(chunks, x, y, z) != 0)
            {
                return y;
            }
        }

        return -1;
    }

    /// <summary>
    /// Fills up to length cells from startY in direction step with rockId, stopping at the first
    /// cell that is outside the carvable range, in a missing chunk, non-air or holding fluid, so a
    /// spike never replaces an existing block.
    /// </summary>
    private void PlaceSpike(
        IServerChunk[] chunks,
        ushort[] surfaceLimits,
        int x,
        int startY,
        int z,
        int step,
        int length,
        int rockId,
        bool[] touchedChunks)
    {
        for (int offset = 0; offset < length; offset++)
        {
            int y = startY + (step * offset);
            if (y < 2 || y >= worldHeight - 1 || !CanCarveUnderground(chunks, surfaceLimits, x, y, z))
            {
                return;
            }

            int chunkIndex = y / chunkSize;
            IServerChunk? chunk = chunks[chunkIndex];
            if (chunk == null)
            {
                return;
            }

            int localIndex = ToIndex3d(x, y % chunkSize, z);
            IChunkBlocks data = chunk.Data;
            if (data[localIndex] != 0 || data.GetFluid(localIndex) != 0)
            {
                return;
            }

            data[localIndex] = rockId;
            touchedChunks[chunkIndex] = true;
        }
    }

    /// <summary>
    /// Returns the id that occurs most often among the six face neighbours, ignoring air. Each id's
    /// first occurrence counts every later match, so it gets its full count, and ties go to the
    /// earlier neighbour. Example: [5, 5, 0, 7, 7, 7] returns 7.
    /// </summary>
    private int PickNeighborRockId(IServerChunk[] chunks, int x, int y, int z)
    {
        int[] candidates =
        [
            GetBlockId(chunks, x - 1, y, z),
            GetBlockId(chunks, x + 1, y, z),
            GetBlockId(chunks, x, y - 1, z),
            GetBlockId(chunks, x, y + 1, z),
            GetBlockId(chunks, x, y, z - 1),
            GetBlockId(chunks, x, y, z + 1)
        ];

        int bestId = 0;
        int bestCount = 0;
        for (int i = 0; i < candidates.Length; i++)
        {
            int candidate = candidates[i];
            if (candidate == 0)
            {
                continue;
            }

            int count = 1;
            for (int j = i + 1; j < candidates.Length; j++)
            {
                if (candidates[j] == candidate)
                {
                    count++;
                }
            }

            if (count > bestCount)
            {
                bestCount = count;
                bestId = candidate;
            }
        }

        return bestId;
    }

    /// <summary>
    /// Neighbours outside the column or world read as air, so a voxel on the column edge is not a
    /// wall sample merely for being on the edge.
    /// </summary>
    private bool IsBoundaryAirSample(IServerChunk[] chunks, int x, int y, int z)
    {
        return GetBlockId(chunks, x - 1, y, z) != 0 ||
               GetBlockId(chunks, x + 1, y, z) != 0 ||
               GetBlockId(chunks, x, y - 1, z) != 0 ||
               GetBlockId(chunks, x, y + 1, z) != 0 ||
               GetBlockId(chunks, x, y, z - 1) != 0 ||
               GetBlockId(chunks, x, y, z + 1) != 0;
    }

    /// <summary>
    /// True when y is at or below the column's cap; the caller has already bounded x, y and z.
    /// </summary>
    private bool IsUndergroundAirCandidate(IServerChunk[] chunks, ushort[] surfaceLimits, int x, int y, int z)
    {
        return y <= surfaceLimits[(z * chunkSize) + x];
    }

    /// <summary>
    /// The same cap as the mask, plus the column and y 2..worldHeight-2 bounds that every carve and
    /// spike uses.
    /// </summary>
    private bool CanCarveUnderground(IServerChunk[] chunks, ushort[] surfaceLimits, int x, int y, int z)
    {
        if (x < 0 || x >= chunkSize || z < 0 || z >= chunkSize || y < 2 || y >= worldHeight - 1)
        {
            return false;
        }

        return y <= surfaceLimits[(z * chunkSize) + x];
    }

    /// <summary>
    /// Air with no fluid inside the same bounds; a missing chunk reads as not air, so its cells
    /// never join a component.
    /// </summary>
    private bool IsDryAirBlock(IServerChunk[] chunks, int x, int y, int z)
    {
        if (x < 0 || x >= chunkSize || z < 0 || z >= chunkSize || y < 2 || y >= worldHeight - 1)
        {
            return false;
        }

        int chunkIndex = y / chunkSize;
        IServerChunk? chunk = chunks[chunkIndex];
        if (chunk == null)
        {
            return false;
        }

        int localIndex = ToIndex3d(x, y % chunkSize, z);
        IChunkBlocks data = chunk.Data;
        return data[localIndex] == 0 && data.GetFluid(localIndex) == 0;
    }

    /// <summary>
    /// Covers the full height, unlike the other checks, and returns 0 for out-of-range coordinates
    /// or a missing chunk.
    /// </summary>
    private int GetBlockId(IServerChunk[] chunks, int x, int y, int z)
    {
        if (x < 0 || x >= chunkSize || z < 0 || z >= chunkSize || y < 0 || y >= worldHeight)
        {
            return 0;
        }

        int chunkIndex = y / chunkSize;
        IServerChunk? chunk = chunks[chunkIndex];
        if (chunk == null)
        {
            return 0;
        }

        return chunk.Data[ToIndex3d(x, y % chunkSize, z)];
    }

    /// <summary>
    /// Column-wide index with world Y, laid out Y then Z then X; FromFlatIndex inverts it. Example
    /// with chunkSize 32: (3, 70, 5) gives (70 * 32 + 5) * 32 + 3 = 71843.
    /// </summary>
    private int ToFlatIndex(int x, int y, int z) => ((y * chunkSize) + z) * chunkSize + x;

    private VoxelPoint FromFlatIndex(int flatIndex)
    {
        int x = flatIndex % chunkSize;
        int layer = flatIndex / chunkSize;
        int z = layer % chunkSize;
        int y = layer / chunkSize;
        return new VoxelPoint(x, y, z);
    }

    /// <summary>
    /// Same layout inside one chunk; callers pass y % chunkSize. Example: (3, 6, 5) gives 6307.
    /// </summary>
    private int ToIndex3d(int x, int y, int z) => ((y * chunkSize) + z) * chunkSize + x;

    /// <summary>
    /// Value noise along a tunnel: t in [0, 1] spans four cells whose ends are hashed to [-1, 1)
    /// and blended with SmoothStep, so the result stays in that range and varies smoothly. The
    /// channel keeps side, vertical and radius noise of one tunnel independent.
    /// </summary>
    private double SampleCurveNoise(int chunkX, int chunkZ, int salt, double t, int channel)
    {
        double scaled = t * 4.0;
        int cell = (int)Math.Floor(scaled);
        double local = SmoothStep(scaled - cell);
        double a = HashSigned(chunkX, chunkZ, salt, channel, cell);
        double b = HashSigned(chunkX, chunkZ, salt, channel, cell + 1);
        return Lerp(a, b, local);
    }

    /// <summary>
    /// An independent value in [-1, 1) per block, so wall roughness has no spatial smoothing.
    /// </summary>
    private double SampleBoundaryNoise(int chunkX, int chunkZ, int x, int y, int z, int salt)
    {
        return HashSigned(chunkX, chunkZ, x, y, z, salt);
    }

    private static TunnelPoint Lerp(TunnelPoint a, TunnelPoint b, double t) => new(Lerp(a.X, b.X, t), Lerp(a.Y, b.Y, t), Lerp(a.Z, b.Z, t));

    private static TunnelPoint Add(TunnelPoint point, TunnelVector vector) => new(point.X + vector.X, point.Y + vector.Y, point.Z + vector.Z);

    private static TunnelVector Multiply(TunnelVector vector, double factor) => new(vector.X * factor, vector.Y * factor, vector.Z * factor);

    private static TunnelVector Subtract(TunnelPoint to, TunnelPoint from) => new(to.X - from.X, to.Y - from.Y, to.Z - from.Z);

    private static double Length(TunnelVector vector) => Math.Sqrt((vector.X * vector.X) + (vector.Y * vector.Y) + (vector.Z * vector.Z));

    /// <summary>
    /// Returns the zero vector for lengths under 1e-6 instead of dividing by nearly zero.
    /// </summary>
    private static TunnelVector Normalize(TunnelVector vector)
    {
        double length = Length(vector);
        if (length < 0.000001)
        {
            return new TunnelVector(0, 0, 0);
        }

        return new TunnelVector(vector.X / length, vector.Y / length, vector.Z / length);
    }

    private static TunnelVector Cross(TunnelVector a, TunnelVector b)
    {
        return new TunnelVector(
            (a.Y * b.Z) - (a.Z * b.Y),
            (a.Z * b.X) - (a.X * b.Z),
            (a.X * b.Y) - (a.Y * b.X));
    }

    /// <summary>
    /// 3t² - 2t³: 0 at 0, 0.5 at 0.5, 1 at 1, and flat at both ends.
    /// </summary>
    private static double SmoothStep(double t) => t * t * (3.0 - (2.0 * t));

    private static double Lerp(double a, double b, double t) => a + ((b - a) * t);

    /// <summary>
    /// C# % keeps the dividend's sign, so -1 % 4 is -1; adding the divisor yields 3.
    /// </summary>
    private static int PositiveMod(int value, int divisor)
    {
        int result = value % divisor;
        return result < 0 ? result + divisor : result;
    }

    /// <summary>
    /// Deterministic hash of the world seed and the given integers into [0, 1). Each value is
    /// combined with a multiple of its position before the multiply and SplitMix64 rounds, so the
    /// order of the values matters; negative values keep their bit pattern through the uint cast.
    /// Shifting off 11 bits leaves 53, and dividing by 2^53 gives a double below 1.
    /// </summary>
    private double Hash01(params int[] values)
    {
        ulong hash = 1469598103934665603UL;
        hash ^= (uint)worldSeed;
        hash *= 1099511628211UL;

        for (int i = 0; i < values.Length; i++)
        {
            hash ^= (uint)values[i] + ((ulong)(i + 1) * 11400714785074694791UL);
            hash *= 1099511628211UL;
            hash = SplitMix64(hash);
        }

        return (hash >> 11) * (1.0 / 9007199254740992.0);
    }

    /// <summary>
    /// Maps Hash01 linearly onto [-1, 1).
    /// </summary>
    private double HashSigned(params int[] values) => (Hash01(values) * 2.0) - 1.0;

    /// <summary>
    /// Adds a constant, then alternates xor-shifts and multiplies to spread the input bits across
    /// the output.
    /// </summary>
    private static ulong SplitMix64(ulong x)
    {
        x += 11400714819323198485UL;
        x = (x ^ (x >> 30)) * 13787848793156543929UL;
        x = (x ^ (x >> 27)) * 10723151780598845931UL;
        return x ^ (x >> 31);
    }

    /// <summary>
    /// A position in column-local block units with world Y, fractional so tunnel centres can fall
    /// between blocks.
    /// </summary>
    private readonly struct TunnelPoint
    {
        public TunnelPoint(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    /// <summary>
    /// A direction or offset between two TunnelPoints.
    /// </summary>
    private readonly struct TunnelVector
    {
        public TunnelVector(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    /// <summary>
    /// A band's node point tagged with its band index, so FindNearestNode can skip one band.
    /// </summary>
    private readonly struct BandNode
    {
        public BandNode(int bandIndex, TunnelPoint point)
        {
            BandIndex = bandIndex;
            Point = point;
        }

        public int BandIndex { get; }
        public TunnelPoint Point { get; }
    }

    /// <summary>
    /// An integer block position: column-local X and Z with world Y.
    /// </summary>
    private readonly struct VoxelPoint
    {
        public VoxelPoint(int x, int y, int z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public int X { get; }
        public int Y { get; }
        public int Z { get; }
    }

    /// <summary>
    /// Running totals for one flood-filled air region; Id is its position in the component list and
    /// feeds its sampling and tunnel salts. The sums are long so large pockets do not overflow
    /// them.
    /// </summary>
    private sealed class AirComponent
    {
        public int Id;
        public int Count;
        public bool TouchesColumnEdge;
        public long SumX;
        public long SumY;
        public long SumZ;
        public VoxelPoint Anchor;
        public readonly System.Collections.Generic.List<VoxelPoint> Samples = new();
        public readonly System.Collections.Generic.List<VoxelPoint> BoundarySamples = new();
    }

    /// <summary>
    /// Sides of the column as CreateBoundaryPoint uses them: West and East step X by -1 and +1,
    /// South and North step Z by -1 and +1.
    /// </summary>
    private enum CardinalDirection
    {
        West = 1,
        East = 2,
        South = 3,
        North = 4
    }
}
