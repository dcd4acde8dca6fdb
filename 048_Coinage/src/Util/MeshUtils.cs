/*
 * Builds coin meshes by turning coin geometry into Wavefront OBJ text, wrapping that text in an
 * in-memory asset and tesselating it with the game's ObjTesselator. CoinShapeToObj extrudes the
 * planchet outline into side walls plus triangulated bottom and top faces, optionally adding a
 * thicker rim band; CoinDesignToObj merges set cells of a 16x16 voxel map into larger boxes. Both
 * write through ObjBuilder, which works in pixel units and converts to block units on output. The
 * Tesselate methods pick the texture and render pass, and MakeMeshShiny can then adjust a finished
 * mesh's vertex flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Coinage.Database;
using Coinage.Database.Entities;
using Coinage.Extensions;
using Coinage.Util.Obj;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;
using Vintagestory.Client.NoObf;
using Vintagestory.Common;

namespace Coinage.Util {
	/// <summary>
	/// Utilities for dynamically generating the mesh data for a coin. Currently using a potentially
	/// hacky method of generating a fake OBJ asset at runtime to feed into the <see cref="ObjTesselator"/>,
	/// which is otherwise hardcoded to use partially transformed asset paths and only tesselates
	/// an *existing* shape asset as opposed to a <see cref="MeshData"/> object directly.
	/// </summary>
	internal class MeshUtils {
		/// <summary>
		/// Needs a 'metal' entry in meta.TexSource and throws ArgumentException if the lookup
		/// yields null; the shape's OBJ text is loaded into mesh with BlendNoCull as the render
		/// pass. includeRim adds the thicker band around the outline, includeCenter the flat disc
		/// faces.
		/// </summary>
		public static void TesselateCoinShape(TesselationMetaData meta, CoinShape shape, out MeshData mesh, bool includeRim = false, bool includeCenter = true) {
			var ot = new ObjTesselator();

			var src = meta.TexSource["metal"] ?? throw new ArgumentException("texure source must contain a texture for 'metal'");
			var asset = CoinShapeToFakeObjAsset(shape, includeRim, includeCenter);
			ot.Load(asset, out mesh, src, meta, (short) EnumChunkRenderPass.BlendNoCull);
		}

		/// <summary>
		/// Same flow as TesselateCoinShape but for the raised design, textured from 'metal_dark'; a
		/// design without a voxel map produces empty OBJ text.
		/// </summary>
		public static void TesselateCoinDesign(TesselationMetaData meta, CoinDesign design, out MeshData mesh) {
			var ot = new ObjTesselator();

			var src = meta.TexSource["metal_dark"] ?? throw new ArgumentException("texure source must contain a texture for 'metal_dark'");
			var asset = CoinDesignToFakeObjAsset(design);
			ot.Load(asset, out mesh, src, meta, (short) EnumChunkRenderPass.BlendNoCull);
		}

		/// <summary>
		/// The first vertex's flags serve as the template: Reflective is set, the wind-data bits
		/// are replaced with the shinyLevel value, and the result is written to every vertex, so
		/// other per-vertex flag differences are overwritten. A mesh without flags is left
		/// untouched, render passes included.
		/// </summary>
		public static void MakeMeshShiny(MeshData mesh, EnumReflectiveMode shinyLevel = EnumReflectiveMode.Medium) {
			if (mesh.FlagsCount == 0)
				return;

			var flags = new VertexFlags((int) mesh.Flags[0]) { Reflective = true }.All;
			VertexFlags.ReplaceWindData(ref flags, (int) shinyLevel);
			mesh.SetVertexFlags(flags);

			// Forces every render pass entry to BlendNoCull, the same pass the Tesselate methods
			// request.
			mesh.RenderPassesAndExtraBits.Fill((short) EnumChunkRenderPass.BlendNoCull);
		}

		/// <summary>
		/// Wraps the OBJ text as UTF-8 bytes in an Asset under a coinage 'fakepath' location so
		/// ObjTesselator can load it like a shape file; the location depends only on shape.Id, not
		/// on includeRim or includeCenter.
		/// </summary>
		internal static Asset CoinShapeToFakeObjAsset(CoinShape shape, bool includeRim, bool includeCenter)
		{
			var obj = CoinShapeToObj(shape, includeRim, includeCenter);

			return new Asset(new AssetLocation("coinage", $"fakepath/planchet-shape/{shape.Id}.obj"))
			{
				Data = Encoding.UTF8.GetBytes(obj)
			};
		}

		internal static Asset CoinDesignToFakeObjAsset(CoinDesign design) {
			var obj = CoinDesignToObj(design);

			return new Asset(new AssetLocation("coinage", $"fakepath/coin-design/{design.Id}.obj")) {
				Data = Encoding.UTF8.GetBytes(obj)
			};
		}

		/// <summary>
		/// Coordinates are pixels: the disc's bottom and top faces sit at z = 0 and z = 1, which
		/// ObjBuilder turns into -0.5 and -0.4375 in block space. Side walls are written first,
		/// then rim faces, then center faces, all into one builder.
		/// </summary>
		private static string CoinShapeToObj(CoinShape shape, bool includeRim, bool includeCenter)
		{
			// remove any collinear points that create redundant triangles, then fix the clockwise order
			var points = GeometryUtils.RemoveCollinearPointsFromPolygon((FastVec2i[]) shape.ShapePoints.Clone());
			var vecs = points.Select(p => new FastVec2f(p.X, p.Y)).ToArray();
			// rimOffsetVecs aliases vecs, so the in-place Array.Reverse below is seen through it
			// too; the rim branch later points it at the offset loop, which the center faces then
			// triangulate.
			var rimOffsetVecs = vecs;
			var n = points.Length;

			// Wall normals are derived from each edge's direction, so they depend on this
			// clockwise order.
			if (!GeometryUtils.IsClockwise(vecs))
			{
				Array.Reverse(points);
				Array.Reverse(vecs);
			}

			var objBuilder = new ObjBuilder($"{shape.Name} ({(includeRim ? "with rim" : "without rim")})");

			const float coinThickness = 14;

			// Side walls sample the one-pixel texture row from v = 7 to v = 8.
			float sideUVTopTexCoord = 7;
			float sideUVBottomTexCoord = sideUVTopTexCoord + 1;
			var faceUp = new FastVec3f(0, 0, 1);
			var faceDown = new FastVec3f(0, 0, -1);

			// coinDiscThickness works out to (14 - 2) / 16 = 0.75 and serves as the face UV scale:
			// a vertex at x = 16 maps to u = 16 * 0.75 + 2 = 14 and one at x = 0 to u = 2, a
			// 12-pixel texture span starting at pixel 2.
			const int coinOffset = 2;

			// UV scale of the coin disc faces
			float coinDiscThickness = (coinThickness - coinOffset) / 16f;

			float top = 1;
			float bottom = 0;

			// Without a rim, each outline edge becomes one wall quad from z = 0 to z = 1; u runs
			// from coinOffset to the edge length, so an edge from (4,4) to (12,4) gives u from 2
			// to 8.
			if (!includeRim)
			{
				for (var i = 0; i < n; i++)
				{
					var v0 = vecs[i];
					var v1 = vecs[(i + 1) % n];
					var deltaTextCoord = v1 - v0;

					// The edge direction (dx, dy) turned to (dy, -dx) is perpendicular to the edge
					// in the XY plane; which side it faces follows from the clockwise order set
					// above.
					var faceNormal = GeometryUtils.Normalize(new FastVec3f(deltaTextCoord.Y, -deltaTextCoord.X, 0));

					// Positions (X, Y, Z)
					var tl = new FastVec3f(v0.X, v0.Y, bottom);
					var tr = new FastVec3f(v1.X, v1.Y, bottom);
					var br = new FastVec3f(v1.X, v1.Y, top);
					var bl = new FastVec3f(v0.X, v0.Y, top);

					// 2D UVs / not affected by world rotation (since the coin is a static item)
					float sideU = coinOffset;
					var topLeftUv = new FastVec2f(sideU,
						sideUVTopTexCoord);
					var topRightUv = new FastVec2f(GeometryUtils.Distance(v0, v1), sideUVTopTexCoord);
					var bottomRightUv = new FastVec2f(GeometryUtils.Distance(v0, v1),
						sideUVBottomTexCoord);
					var bottomLeftUv = new FastVec2f(sideU,
						sideUVBottomTexCoord);

					// Create verticle and horizontal sides
					objBuilder.AddQuad(
						new ObjVertexGroup(tl, topLeftUv, faceNormal),
						new ObjVertexGroup(tr, topRightUv, faceNormal),
						new ObjVertexGroup(br, bottomRightUv, faceNormal),
						new ObjVertexGroup(bl, bottomLeftUv, faceNormal) );
				}
			}
			else
			{
				// With a rim, walls and rim faces reach 0.3 pixels past both disc faces (z from
				// -0.3 to 1.3), and the side texture row widens to v 6.7..8.3 to match.
				top += 0.3f;
				bottom -= 0.3f;
				sideUVTopTexCoord -= 0.3f;
				sideUVBottomTexCoord += 0.3f;

				FastVec2f[] innerVecs = vecs;
				// The second loop is the outline passed through GeometryUtils.Offset with -0.5,
				// then reversed so it winds opposite to the inner loop.
				var outerRimVecs = GeometryUtils.Offset(vecs, -0.5f);
				Array.Reverse(outerRimVecs);
				rimOffsetVecs = outerRimVecs;

				for (int i = 0; i < innerVecs.Length; i++)
				{
					var v0 = innerVecs[i];
					var v1 = innerVecs[(i + 1) % innerVecs.Length];
					var deltaTextCoord = v1 - v0;
					var faceNormal = GeometryUtils.Normalize(new FastVec3f(deltaTextCoord.Y, -deltaTextCoord.X, 0));

					// Positions (X, Y, Z)
					var tl = new FastVec3f(v0.X, v0.Y, bottom);
					var tr = new FastVec3f(v1.X, v1.Y, bottom);
					var br = new FastVec3f(v1.X, v1.Y, top);
					var bl = new FastVec3f(v0.X, v0.Y, top);

					// 2D UVs / not affected by world rotation (since the coin is a static item)
					float sideU = coinOffset;
					var topLeftUv = new FastVec2f(sideU,
						sideUVTopTexCoord);
					var topRightUv = new FastVec2f(GeometryUtils.Distance(v0, v1), sideUVTopTexCoord);
					var bottomRightUv = new FastVec2f(GeometryUtils.Distance(v0, v1),
						sideUVBottomTexCoord);
					var bottomLeftUv = new FastVec2f(sideU,
						sideUVBottomTexCoord);

					// Create verticle and horizontal sides
					objBuilder.AddQuad(
						new ObjVertexGroup(tl, topLeftUv, faceNormal),
						new ObjVertexGroup(tr, topRightUv, faceNormal),
						new ObjVertexGroup(br, bottomRightUv, faceNormal),
						new ObjVertexGroup(bl, bottomLeftUv, faceNormal)
					);
				}

				for (int i = 0; i < outerRimVecs.Length; i++)
				{
					var v0 = outerRimVecs[i];
					var v1 = outerRimVecs[(i + 1) % outerRimVecs.Length];
					var deltaTextCoord = v1 - v0;
					// The normal is negated relative to the inner walls; since this loop's order
					// was reversed, the two flips cancel and these normals lie on the same side of
					// the outline as the inner wall normals.
					var faceNormal = GeometryUtils.Normalize(new FastVec3f(-deltaTextCoord.Y, deltaTextCoord.X, 0));

					// Positions (X, Y, Z)
					var tl = new FastVec3f(v0.X, v0.Y, bottom);
					var tr = new FastVec3f(v1.X, v1.Y, bottom);
					var br = new FastVec3f(v1.X, v1.Y, top);
					var bl = new FastVec3f(v0.X, v0.Y, top);

					// 2D UVs / not affected by world rotation (since the coin is a static item)
					float sideU = coinOffset;
					var topLeftUv = new FastVec2f(sideU,
						sideUVTopTexCoord);
					var topRightUv = new FastVec2f(GeometryUtils.Distance(v0, v1), sideUVTopTexCoord);
					var bottomRightUv = new FastVec2f(GeometryUtils.Distance(v0, v1),
						sideUVBottomTexCoord);
					var bottomLeftUv = new FastVec2f(sideU,
						sideUVBottomTexCoord);

					// Create verticle and horizontal sides
					objBuilder.AddQuad(
						new ObjVertexGroup(tl, topLeftUv, faceNormal),
						new ObjVertexGroup(tr, topRightUv, faceNormal),
						new ObjVertexGroup(br, bottomRightUv, faceNormal),
						new ObjVertexGroup(bl, bottomLeftUv, faceNormal)
					);
				}

				// Both loops go to Triangulate together; each returned triangle is emitted as a
				// bottom face at z = bottom and a top face at z = top, with UVs using the same
				// 0.75 scale and 2-pixel offset as the center.
				var triangles = GeometryUtils.Triangulate(
					[innerVecs, outerRimVecs], 
				$"{shape.Name}-rim");
				var uvScaleFactor = coinDiscThickness;
				foreach (var triple in triangles)
				{
					// Calculate all points
					var (A, B, C) = triple;
					var a = new FastVec3f(A.X, A.Y, bottom);
					var b = new FastVec3f(B.X, B.Y, bottom);
					var c = new FastVec3f(C.X, C.Y, bottom);
					var aUV = new FastVec2f(A.X * uvScaleFactor + coinOffset, A.Y * uvScaleFactor + coinOffset);
					var bUV = new FastVec2f(B.X * uvScaleFactor + coinOffset, B.Y * uvScaleFactor + coinOffset);
					var cUV = new FastVec2f(C.X * uvScaleFactor + coinOffset, C.Y * uvScaleFactor + coinOffset);
					objBuilder.AddFace(
						new ObjVertexGroup(a, aUV, faceDown),
						new ObjVertexGroup(b, bUV, faceDown),
						new ObjVertexGroup(c, cUV, faceDown));

					
					// Calculate all points
					var aU = new FastVec3f(A.X, A.Y, top);
					var bU = new FastVec3f(B.X, B.Y, top);
					var cU = new FastVec3f(C.X, C.Y, top);
					// The top copy lists a, c, b, reversing the bottom face's winding to match its
					// opposite normal.
					objBuilder.AddFace(
						new ObjVertexGroup(aU, aUV, faceUp),
						new ObjVertexGroup(cU, cUV, faceUp),
						new ObjVertexGroup(bU, bUV, faceUp)
					);
				}
			}

			// Center faces keep z = 0 and z = 1 even with a rim, so they sit inside the thicker
			// band. The polygon is rimOffsetVecs: the plain outline without a rim, the offset
			// reversed loop with one.
			if (includeCenter)
			{
				var triangles = GeometryUtils.Triangulate(
					[rimOffsetVecs],
					shape.Name
				);
				var uvScaleFactor = coinDiscThickness;
				foreach (var triple in triangles)
				{
					// Calculate all points
					var (A, B, C) = triple;
					var a = new FastVec3f(A.X, A.Y,0);
					var b = new FastVec3f(B.X, B.Y,0);
					var c = new FastVec3f(C.X, C.Y,0);
					var aUV = new FastVec2f(A.X * uvScaleFactor + coinOffset, A.Y * uvScaleFactor + coinOffset);
					var bUV = new FastVec2f(B.X * uvScaleFactor + coinOffset, B.Y * uvScaleFactor + coinOffset);
					var cUV = new FastVec2f(C.X * uvScaleFactor + coinOffset, C.Y * uvScaleFactor + coinOffset);
					objBuilder.AddFace(
						new ObjVertexGroup(a, aUV, faceDown),
						new ObjVertexGroup(b, bUV, faceDown),
						new ObjVertexGroup(c, cUV, faceDown));

					// Calculate all points
					var aU = new FastVec3f(A.X, A.Y, 1);
					var bU = new FastVec3f(B.X, B.Y, 1);
					var cU = new FastVec3f(C.X, C.Y, 1);
					objBuilder.AddFace(
						new ObjVertexGroup(aU, aUV, faceUp),
						new ObjVertexGroup(cU, cUV, faceUp),
						new ObjVertexGroup(bU, bUV, faceUp)
					);
				}
			}

			return objBuilder.ToString();
		}

		/// <summary>
		/// Greedy meshing: scanning row by row, each set, uncovered cell seeds a 1x1 rectangle that
		/// grows a column right or a row down whenever that whole column or row is set and
		/// uncovered, until neither can. For a 3x2 block at x 4..6, y 5..6, seed (4,5) grows right
		/// to x 5, down to y 6, then right to x 6, giving one box from (4,5) to (7,7) instead of
		/// six. A null design or map yields empty text.
		/// </summary>
		private static string CoinDesignToObj(CoinDesign design) {
			var voxels = design?.VoxelMap;
			if (voxels == null)
				return string.Empty;

			var objBuilder = new ObjBuilder(design.Name);

			#region Triangular Meshing
			// Indexed by the face number in the loop below, so the order must match its switch
			// cases: 0 is -Z, 1 +X, 2 +Z, 3 -X, 4 +Y, 5 -Y.
			FastVec3f[] normals = [
				new FastVec3f(0, 0, -1),
				new FastVec3f(1, 0, 0),
				new FastVec3f(0, 0, 1),
				new FastVec3f(-1, 0, 0),
				new FastVec3f(0, 1, 0),
				new FastVec3f(0, -1, 0),
			];

			// Cells already covered by a rectangle; since the seed and every added cell must be
			// absent here, boxes never overlap.
			var visited = new HashSet<(int x, int y)>();

			// Goal: Create larger flat rectangles where possible
			for (var y = 0; y < 16; y++)
			{
				for (var x = 0; x < 16; x++)
				{
					if (visited.Contains((x, y)))
						continue;

					// Not try to build a rectangle starting from this block to be triangulated
					if (!voxels.HasBitSet(x, y)) continue;

					visited.Add((x, y));


					// This is the starting point of our rect. To find the other points (top right and bottom left)
					var minX = x;
					var minY = y;
					var toX = x + 1;
					var toY = y + 1;

					// While *either* growth direction can be built on, keep building!
					bool grew = true;
					while (grew)
					{
						grew = false;

						// Right
						if (toX < 16)
						{
							// The new column x = toX must be set and uncovered on every row the
							// rectangle already spans, minY to toY - 1; the bound check keeps toX
							// inside the 16-wide grid.
							bool allRight = Enumerable.Range(minY, toY - minY)
								.All(y => voxels.HasBitSet(toX, y) && !visited.Contains((toX, y)));
							if (allRight)
							{
								for (int j = minY; j < toY; j++)
									visited.Add((toX, j));

								toX++;
								grew = true;
							}
						}

						// Down
						if (toY < 16)
						{
							// Same test for the new row y = toY across columns minX to toX - 1,
							// using the toX that may have just grown this pass.
							bool allDown = Enumerable.Range(minX, toX - minX)
								.All(x => voxels.HasBitSet(x, toY) && !visited.Contains((x, toY)));
							if (allDown)
							{
								for (int i = minX; i < toX; i++)
									visited.Add((i, toY));

								toY++;
								grew = true;
							}
						}
					}

					// Each rectangle becomes a box 1.5 pixels thick from z = -0.25 to 1.25, about
					// -0.5156 to -0.4219 in block space, slightly past both disc faces at -0.5 and
					// -0.4375.
					const float uvscaleFactor = 3f / 4f; // 3x3 to 4x4
					const float coinThickness = 1.5f;

					var fromX = (float) minX;
					var fromY = (float) minY;
					const float fromZ = -0.25f;
					var toXf = (float) toX;
					var toYf = (float) toY;
					const float toZ = fromZ + coinThickness;

					const float areaX = 16;
					const float areaY = 16;
					// Clamp a new uv rect within the bounds of what we have been allocated + offset the start by 3 to ignore the rim
					var uvFromX = Math.Clamp(fromX, 3, areaX - 3) * uvscaleFactor;
					var uvFromY = Math.Clamp(fromY, 3, areaY - 3) * uvscaleFactor;
					var uvToX = Math.Clamp(toXf, 3, areaX - 3) * uvscaleFactor;
					var uvToY = Math.Clamp(toYf, 3, areaY - 3) * uvscaleFactor;

					// Generate the 6 sides of this rectangular prism
					for (var i = 0; i < 6; i++) {
						var normal = normals[i];

						FastVec3f v0;
						FastVec3f v1;
						FastVec3f v2;
						FastVec3f v3;
						switch (i)
						{
							case 0:
								v0 = new FastVec3f(fromX, fromY, fromZ);
								v1 = new FastVec3f(toXf, fromY, fromZ);
								v2 = new FastVec3f(toXf, toYf, fromZ);
								v3 = new FastVec3f(fromX, toYf, fromZ);
								break;
							case 1:
								v0 = new FastVec3f(toXf, fromY, fromZ);
								v1 = new FastVec3f(toXf, fromY, toZ);
								v2 = new FastVec3f(toXf, toYf, toZ);
								v3 = new FastVec3f(toXf, toYf, fromZ);
								break;
							case 2:
								v0 = new FastVec3f(toXf, fromY, toZ);
								v1 = new FastVec3f(fromX, fromY, toZ);
								v2 = new FastVec3f(fromX, toYf, toZ);
								v3 = new FastVec3f(toXf, toYf, toZ);
								break;
							case 3:
								v0 = new FastVec3f(fromX, fromY, toZ);
								v1 = new FastVec3f(fromX, fromY, fromZ);
								v2 = new FastVec3f(fromX, toYf, fromZ);
								v3 = new FastVec3f(fromX, toYf, toZ);
								break;
							case 4: // Top (not coin face)
								v0 = new FastVec3f(fromX, toYf, fromZ);
								v1 = new FastVec3f(toXf, toYf, fromZ);
								v2 = new FastVec3f(toXf, toYf, toZ);
								v3 = new FastVec3f(fromX, toYf, toZ);
								break;
							case 5: // Bottom (not coin face)
								v0 = new FastVec3f(fromX, fromY, toZ);
								v1 = new FastVec3f(toXf, fromY, toZ);
								v2 = new FastVec3f(toXf, fromY, fromZ);
								v3 = new FastVec3f(fromX, fromY, fromZ);
								break;
							default:
								throw new Exception("Invalid cube face");
						}

						// All six faces reuse this one UV rectangle, so the thin side faces sample
						// the same texture region as the flat faces.
						var uv0 = new FastVec2f(uvFromX, uvFromY);
						var uv1 = new FastVec2f(uvToX, uvFromY);
						var uv2 = new FastVec2f(uvToX, uvToY);
						var uv3 = new FastVec2f(uvFromX, uvToY);

						objBuilder.AddQuad(new ObjVertexGroup(v0, uv0, normal), new ObjVertexGroup(v1, uv1, normal), new ObjVertexGroup(v2, uv2, normal), new ObjVertexGroup(v3, uv3, normal));
					}
				}
			}
			#endregion

			return objBuilder.ToString();
		}
	}
}
