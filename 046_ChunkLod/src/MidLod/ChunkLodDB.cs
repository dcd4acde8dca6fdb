/*
 * Stores per-chunk height grids and RGB colors in two SQLite tables keyed by a chunk index, using
 * the connection and logger of the base class. Heights are packed to little-endian bytes and, when
 * that helps, Deflate-compressed behind a two-byte marker; reads reverse this through the same
 * helpers. A prepared single-row height query is built in OnOpened and reused, so GetChunkHeights
 * needs the connection opened first, while the other methods build a command on each call. Bulk
 * reads split their indices into IN lists of at most 999 values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Microsoft.Data.Sqlite;
using Vintagestory.API.Common;

namespace ChunkLod.MidLod;

public class ChunkLodDB : SQLiteDBConnection
{
    SqliteCommand getCmd;

    public ChunkLodDB(ILogger logger) : base(logger) { }

    public override void OnOpened()
    {
        base.OnOpened();
        getCmd         = sqliteConn.CreateCommand();
        getCmd.CommandText = "SELECT heights FROM chunklod_v5 WHERE position=@pos";
        getCmd.Parameters.Add("@pos", SqliteType.Integer, 1);
        getCmd.Prepare();
    }

    protected override void CreateTablesIfNotExists(SqliteConnection sqliteConn)
    {
        using (var cmd = sqliteConn.CreateCommand())
        {
            // position is INTEGER PRIMARY KEY, so no separate PK index.
            cmd.CommandText = "CREATE TABLE IF NOT EXISTS chunklod_v5 (position INTEGER PRIMARY KEY, heights BLOB)";
            cmd.ExecuteNonQuery();
            using (var cmdColor = sqliteConn.CreateCommand())
            {
                // Colors live in a separate table with its own keys, so a chunk can have heights
                // without a color, or the reverse.
                cmdColor.CommandText = "CREATE TABLE IF NOT EXISTS chunklod_color_v1 (position INTEGER PRIMARY KEY, color BLOB)";
                cmdColor.ExecuteNonQuery();
            }
        }
    }

    // Convert ushort[] heights to byte[]. Blobs of <=8 bytes are stored raw
    // to avoid DeflateStream expanding tiny data. Longer blobs are
    // Deflate-compressed with a 0xFF 0xFF prefix when that saves space.
    // FromBlob auto-detects and handles both.
    static byte[] ToBlob(ushort[] heights)
    {
        // Each height becomes two bytes, low byte first: 0x1234 is written as 0x34, 0x12.
        byte[] raw = new byte[heights.Length * 2];
        for (int i = 0; i < heights.Length; i++)
        {
            raw[i * 2]     = (byte)(heights[i]);
            raw[i * 2 + 1] = (byte)(heights[i] >> 8);
        }

        // Empty/small blobs: store raw - DeflateStream would only grow them
        if (raw.Length <= 8)
            return raw;

        // Compress with Deflate, prefix with 0xFF 0xFF as sentinel
        using (var ms = new MemoryStream(raw.Length))
        {
            ms.WriteByte(0xFF);
            ms.WriteByte(0xFF);
            // The Deflate stream must be disposed before ToArray so its final block is flushed
            // into ms; leaveOpen keeps ms usable after that.
            using (var deflate = new DeflateStream(ms, CompressionLevel.Optimal, leaveOpen: true))
            {
                deflate.Write(raw, 0, raw.Length);
            }
            var result = ms.ToArray();
            // Return compressed only if it actually saved space
            return result.Length < raw.Length ? result : raw;
        }
    }

    static ushort[] FromBlob(byte[] blob)
    {
        // raw starts as the input and is replaced only when the marker is found, so uncompressed
        // blobs are decoded directly.
        byte[] raw = blob;

        // Detect Deflate compression: compressed blobs
        // start with the 2-byte 0xFF 0xFF sentinel.
        if (blob.Length >= 3 && blob[0] == 0xFF && blob[1] == 0xFF)
        {
            // Decompress at offset 2
            using (var ms = new MemoryStream(blob, 2, blob.Length - 2))
            using (var deflate = new DeflateStream(ms, CompressionMode.Decompress))
            using (var output = new MemoryStream(blob.Length * 6))
            {
                deflate.CopyTo(output);
                raw = output.ToArray();
            }
        }

        // An odd trailing byte is dropped by the integer division; decoding mirrors ToBlob, so
        // 0x34, 0x12 yields 0x1234.
        int count = raw.Length / 2;
        ushort[] heights = new ushort[count];
        for (int i = 0; i < count; i++)
            heights[i] = (ushort)(raw[i * 2] | (raw[i * 2 + 1] << 8));
        return heights;
    }

    public ushort[]? GetChunkHeights(long chunkIdx)
    {
        // Reuses the prepared command; returns null both when no row exists and when the stored
        // blob is null or empty.
        getCmd.Parameters["@pos"].Value = chunkIdx;
        using var reader = getCmd.ExecuteReader();
        if (!reader.Read()) return null;

        var blob = reader.GetValue(0) as byte[];
        if (blob == null || blob.Length == 0)
        {
            logger.Warning("[ChunkLod] GetChunkHeights: zero/null blob for idx {0}", chunkIdx);
            return null;
        }
        return FromBlob(blob);
    }

    public void InsertChunkHeights(long chunkIdx, ushort[] heights)
    {
        var heightBlob = ToBlob(heights);

        // Only an empty heights array reaches this: it packs to a zero-byte raw blob, which is
        // logged and not written.
        if (heightBlob.Length == 0)
        {
            logger.Warning("[ChunkLod] InsertChunkHeights: zero-length blob for idx {0}!", chunkIdx);
            return;
        }

        using var cmd = sqliteConn.CreateCommand();
        // INSERT OR REPLACE overwrites any existing row for the same position, so inserting a
        // chunk again updates it.
        cmd.CommandText = "INSERT OR REPLACE INTO chunklod_v5 (position, heights) VALUES (@pos, @heights)";

        // Bind BLOB explicitly so byte[] parameters are inserted as a single binary blob.
        var p1 = cmd.CreateParameter();
        p1.ParameterName = "@pos";
        p1.SqliteType = SqliteType.Integer;
        p1.Value = chunkIdx;
        cmd.Parameters.Add(p1);

        var p2 = cmd.CreateParameter();
        p2.ParameterName = "@heights";
        p2.SqliteType = SqliteType.Blob;
        p2.Size = heightBlob.Length;
        p2.Value = heightBlob;
        cmd.Parameters.Add(p2);
        var rows = cmd.ExecuteNonQuery();

        if (rows == 0)
        {
            logger.Warning("[ChunkLod] InsertChunkHeights: 0 rows affected for idx {0}!", chunkIdx);
        }
    }

    public Dictionary<long, ushort[]> GetAllChunkHeights(IEnumerable<long> indices)
    {
        var results = new Dictionary<long, ushort[]>();
        // Indices are copied to a list so they can be counted and sliced; positions with no row
        // are simply absent from the result, and a duplicated index still matches its row only
        // once.
        var idxList = new List<long>(indices);
        if (idxList.Count == 0) return results;

        // Chunk in batches of 999
        int emptyBlobs = 0, total = 0;
        // Positions are written into the SQL text as numbers rather than bound as parameters; 2500
        // indices run as three queries of 999, 999 and 502 values.
        for (int i = 0; i < idxList.Count; i += 999)
        {
            var batch = idxList.Skip(i).Take(999);
            var inClause = string.Join(",", batch);
            using (var cmd = sqliteConn.CreateCommand())
            {
                cmd.CommandText = $"SELECT position, heights FROM chunklod_v5 WHERE position IN ({inClause})";
                using var reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                    var blob = reader.GetValue(1) as byte[];

                    // Blobs under 4 bytes are counted as empty or corrupt and left out, so a chunk
                    // with a single height (2 raw bytes) is not returned here.
                    if (blob == null || blob.Length < 4)
                    {
                        emptyBlobs++;
                    }
                    else
                    {
                        total++;
                        results[reader.GetInt64(0)] = FromBlob(blob);
                    }
                }
            }
        }
        // total counts only decoded blobs, so the logged denominator adds the skipped ones back.
        if (emptyBlobs > 0)
        {
            logger.Warning("[ChunkLod] GetAllChunkHeights: {0} zero/corrupt blobs out of {1}",
                emptyBlobs, total + emptyBlobs);
        }
        return results;
    }

    public void InsertChunkColor(long idx, byte r, byte g, byte b)
    {
        using var cmd = sqliteConn.CreateCommand();
        // Stored as a 3-byte blob in r, g, b order; it replaces any earlier color for the same
        // index.
        cmd.CommandText = "INSERT OR REPLACE INTO chunklod_color_v1 (position, color) VALUES (@pos, @color)";
        var p1 = cmd.CreateParameter();
        p1.ParameterName = "@pos"; p1.SqliteType = SqliteType.Integer; p1.Value = idx;
        cmd.Parameters.Add(p1);
        var p2 = cmd.CreateParameter();
        p2.ParameterName = "@color"; p2.SqliteType = SqliteType.Blob; p2.Size = 3;
        p2.Value = new byte[] { r, g, b };
        cmd.Parameters.Add(p2);
        cmd.ExecuteNonQuery();
    }

    public (byte r, byte g, byte b)? GetChunkColor(long idx)
    {
        using var cmd = sqliteConn.CreateCommand();
        cmd.CommandText = "SELECT color FROM chunklod_color_v1 WHERE position=@pos";
        cmd.Parameters.Add("@pos", SqliteType.Integer).Value = idx;
        using var reader = cmd.ExecuteReader();
        if (!reader.Read()) return null;
        var blob = reader.GetValue(0) as byte[];
        // Returns null for a missing row or a blob shorter than 3 bytes; any extra bytes are
        // ignored.
        if (blob == null || blob.Length < 3) return null;
        return (blob[0], blob[1], blob[2]);
    }

    public Dictionary<long, (byte r, byte g, byte b)> GetAllChunkColors(IEnumerable<long> indices)
    {
        var results = new Dictionary<long, (byte, byte, byte)>();
        var idxList = new List<long>(indices);
        if (idxList.Count == 0) return results;
        // Uses the same 999-value batching as GetAllChunkHeights, but short color blobs are
        // skipped without logging.
        for (int i = 0; i < idxList.Count; i += 999)
        {
            var batch = idxList.Skip(i).Take(999);
            var inClause = string.Join(",", batch);
            using var cmd = sqliteConn.CreateCommand();
            cmd.CommandText = $"SELECT position, color FROM chunklod_color_v1 WHERE position IN ({inClause})";
            using var reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                var blob = reader.GetValue(1) as byte[];
                if (blob != null && blob.Length >= 3)
                    results[reader.GetInt64(0)] = (blob[0], blob[1], blob[2]);
            }
        }
        return results;
    }

    public override void Close()
    {
        // Close and Dispose both release the prepared command before the base class tears down the
        // connection.
        getCmd?.Dispose();
        base.Close();
    }

    public override void Dispose()
    {
        getCmd?.Dispose();
        base.Dispose();
        GC.SuppressFinalize(this);
    }
}
