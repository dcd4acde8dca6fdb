/*
 * Draws each active ping as a pulsing, distance-scaled cube in the world and a text label on the
 * 2D overlay. Pings are stored by sender UID, so each player has at most one marker and AddPing
 * replaces the previous one. Each frame both registered stages first move entity-attached pings
 * onto their entity; the Opaque pass then draws cubes with the mod's "ping" shader and removes
 * pings older than 10 s, and the Ortho pass builds and draws one label per ping in range. Display
 * options are copied from the client config once at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cairo;
using Vintagestory.API.Client;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Config;
using Vintagestory.API.MathTools;
using Vintagestory.API.Util;

namespace Weldaria.PingMarkers
{
public class PingsRenderer : IRenderer, IDisposable
{
    protected PingMarkersModSystem modSystem;

    protected Dictionary<string, Ping> activePings = new();

    protected bool showDistance = true;
    protected bool showName = true;
    /// <summary>
    /// Pings farther than this from the player get neither cube nor label.
    /// </summary>
    protected float maxRenderDistance;
    protected bool showTargetName;
    protected bool showTargetType = true;
    /// <summary>
    /// Decimal places in the distance text, clamped to 0–3 in the constructor.
    /// </summary>
    protected int distanceDigits;

    protected Matrixf pingModelMatrix = new Matrixf();
    protected Matrixf textModelMatrix = new Matrixf();

    private IShaderProgram pingShader;
    /// <summary>
    /// Accumulated frame time that drives the cube's pulse.
    /// </summary>
    private float gameTime;
    private MeshRef cubeMeshRef;

    protected CairoFont font;
    protected LoadedTexture textLoadedTexture;

    protected MeshRef quadMeshRef;

    protected float QuadWidth = .8f;
    protected float QuadHeight = .2f;

    public double RenderOrder => 1;
    public int RenderRange => 99999;

    /// <summary>
    /// Font size before division by the GUI scale in SetTextTexture.
    /// </summary>
    public float fontSize = 64;
    ICoreClientAPI capi;

    public PingsRenderer(ICoreClientAPI api, PingMarkersModSystem modSystem)
    {
        this.capi = api;
        this.modSystem = modSystem;
        this.maxRenderDistance = modSystem.ClientConfig.MaxRenderDistanceMeters;
        // E.g. a configured 5 becomes 3 and -1 becomes 0.
        this.distanceDigits = Math.Clamp(modSystem.ClientConfig.DistanceTextDigits, 0, 3);
        this.showDistance = modSystem.ClientConfig.ShowDistance;
        this.showName = modSystem.ClientConfig.ShowPlayerName;
        this.showTargetName = modSystem.ClientConfig.ShowPingedTargetName;
        this.showTargetType = modSystem.ClientConfig.ShowPingedTargetType;

        // The cube mesh is scaled by 0.05 around the origin before any per-ping distance scaling.
        cubeMeshRef = api.Render.UploadMesh(CubeMeshUtil.GetCube()
            .Scale(new Vec3f(0, 0, 0), 0.05f, 0.05f, 0.05f));

        LoadShader();

        // ColorUtil.ToRGBADoubles(-1) is opaque white, the colour of the label text.
        font = new CairoFont(fontSize, "Arial", ColorUtil.ToRGBADoubles(-1), default);
        font.LineHeightMultiplier = 0.9f;

        var meshData = QuadMeshUtil.GetQuad();
        meshData.Uv = new float[]
        {
            1, 1,
            0, 1,
            0, 0,
            1, 0
        };
        meshData.Rgba = new byte[16];
        meshData.Rgba.Fill((byte)255);

        quadMeshRef = api.Render.UploadMesh(meshData);

        // Registered for two stages, so OnRenderFrame runs twice per frame and branches on the
        // stage.
        api.Event.RegisterRenderer(this, EnumRenderStage.Opaque);
        api.Event.RegisterRenderer(this, EnumRenderStage.Ortho);
    }

    public void Dispose()
    {
        cubeMeshRef?.Dispose();
        textLoadedTexture?.Dispose();
        quadMeshRef?.Dispose();
    }

    public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
    {
        // No pings: both the entity-follow step and drawing are skipped.
        if (activePings?.Count == 0)
        {
            return;
        }
        // Reads the live config, unlike the display settings copied at construction; a ping whose
        // entity is not found keeps its last position.
        if (modSystem.ClientConfig.StickToEntities)
        {
            activePings.Values.Foreach(ping => {
                if (ping.EntityId.HasValue)
                {
                    Entity entity = capi.World.GetEntityById(ping.EntityId.Value);
                    if (entity != null)
                    {
                        Vec3d targetPos = entity.Pos.XYZ;
                        // Same 80% height offset as the sender's ray cast, so a followed marker
                        // stays where it was first placed on the body.
                        targetPos.Y += 0.8 * entity.CollisionBox.YSize;
                        ping.Position = targetPos;
                    }
                }
            });
        }
    	if (stage == EnumRenderStage.Opaque)
        {
            RenderPings(deltaTime);
        }
        else if (stage == EnumRenderStage.Ortho)
        {
            activePings.Values.Foreach(ping => {
                // Distance is measured from the player entity's position, not from the camera.
                double distance = capi.World.Player.Entity.Pos.XYZ.DistanceTo(ping.Position);
                if(distance > maxRenderDistance)
                    return;
                // E.g. 12.3456 with distanceDigits 1 gives "12.3 m".
                string distanceText = $"{Math.Round(distance, distanceDigits)} m";
                
                string text = "";
                if (showName)
                {
                    text += $"{ping.PlayerName} ";
                }
                
                if (ping.TargetType != EnumPingTargetType.Location)
                {
                     string targetText = "";
                     if (showTargetName && !string.IsNullOrEmpty(ping.TargetName))
                     {
                         targetText = ping.TargetName;
                     }
                     else if (showTargetType)
                     {
                         // Only the first letter of the type name is shown: "E" or "B".
                         targetText = $"{ping.TargetType}"[0].ToString();
                     }
                     
                     if (!string.IsNullOrEmpty(targetText))
                     {
                         text += $"[{targetText}] ";
                     }
                }
                
                if (showDistance)
                {
                    // Produces labels such as "Name [B] (12 m)"; with name and target tag off the
                    // distance stands alone without brackets.
                    bool hasPrefix = text.Length > 0;
                    if (hasPrefix) text += "(";
                    text += distanceText;
                    if (hasPrefix) text += ")";
                }

                // Trim drops the trailing space left when the distance is not shown.
                text = text.Trim();
                // A new label texture is generated for every ping on every Ortho frame.
                RenderPingLabel(ping.Position, text);
            });
        }
    }

    /// <summary>
    /// A newer ping from the same sender replaces the older one.
    /// </summary>
    public void AddPing(Ping ping)
    {
        string playerId = ping.PlayerUID;
        activePings[playerId] = ping;
    }

    #region Shaders

    private void LoadShader()
    {
        ShaderLoader.Load(capi, "ping", ref pingShader);
    }

    #endregion

    #region Ping Rendering

    private void RenderPings(float deltaTime)
    {
        // Reloads the shader if the engine has disposed it, so the pass never uses a disposed
        // program.
        if (pingShader.Disposed)
        {
            LoadShader();
        }

        gameTime += deltaTime;
        var rapi = capi.Render;
        // The engine's current shader is stopped here and restored at the end so its state
        // survives this pass.
        var activePingShader = rapi.CurrentActiveShader;
        activePingShader?.Stop();

        pingShader.Use();

        // Depth test off so the cube stays visible through terrain.
        rapi.GLDisableDepthTest();
        pingShader.UniformMatrix("projectionMatrix", rapi.CurrentProjectionMatrix);
        // CameraMatrixOriginf is relative to the camera, which is why each cube is translated by
        // ping position minus camera position.
        pingShader.UniformMatrix("viewMatrix", rapi.CameraMatrixOriginf);

        // Render a cube
        var camPos = capi.World.Player.Entity.CameraPos;

        activePings.Values.Foreach(ping => {
            var renderPos = ping.Position;
            float distance = (float)capi.World.Player.Entity.Pos.XYZ.DistanceTo(ping.Position);
            if(distance > maxRenderDistance)
            {
                // Out-of-range pings are still expired after 10 s even though they are not drawn.
                if (ping.CreationTime + 10000 < capi.World.ElapsedMilliseconds)
                {
                    activePings.Remove(ping.PlayerUID);
                }
                return;
            }
            // Scale grows linearly from 1 at 5 m to 10 at 100 m and is clamped outside that range,
            // e.g. 52.5 m gives 5.5; the sine adds a ±0.2 pulse driven by gameTime.
            float remappedScale = Math.Clamp(ExtensionMethods.Remap(distance, 5f, 100f, 1.0f, 10f), 1f, 10f);
            float scaleFactor = remappedScale + 0.2f*MathF.Sin(gameTime*3);
            pingModelMatrix = pingModelMatrix.Identity()
                .Translate(renderPos.X - camPos.X, renderPos.Y - camPos.Y, renderPos.Z - camPos.Z)
                .Scale(scaleFactor, scaleFactor, scaleFactor);

            pingShader.UniformMatrix("modelMatrix", pingModelMatrix.Values);
            pingShader.Uniform("color", ping.Color ?? new Vec4f(1.0f, 1.0f, 1.0f, 1.0f));

            rapi.RenderMesh(cubeMeshRef);

            // Arbitrary, remove ping after 10s
            if (ping.CreationTime + 10000 < capi.World.ElapsedMilliseconds)
            {
                activePings.Remove(ping.PlayerUID);
            }
        });

        rapi.GLEnableDepthTest();
        pingShader.Stop();

        if (activePingShader != null)
        {
            activePingShader.Use();
        }
    }

    private void RenderPingLabel(Vec3d pingPosition, string labelText)
    {
        // The label sits 0.2 above the marker.
        Vec3d textPos = new Vec3d(pingPosition.X, pingPosition.Y + 0.2, pingPosition.Z);
        SetTextTexture(labelText);
        RenderTextTexture(textPos);
    }

	public void SetTextTexture(string text)
	{
		// The previous texture is freed before each new one, so only one label texture exists at a
		// time; empty text leaves none and RenderTextTexture then draws nothing.
		textLoadedTexture?.Dispose();
		textLoadedTexture = null;
		if (text.Length > 0)
		{
			font.UnscaledFontsize = fontSize / RuntimeEnv.GUIScale;

			var stack = font.GetTextExtents(text);

            var textBackground = new TextBackground()
            {
                VerPadding = 10,
                HorPadding = 30,
                FillColor = new double[] { .41, .2, .04, .6 }
            };
			var margin = 10;
            // Both paddings and a 10 px margin are added to the measured text size; width is
            // capped at 2048 px.
            var width = (int)stack.Width + textBackground.HorPadding * 2 + margin;
            var height = (int)stack.Height + textBackground.VerPadding * 2 + margin;

			textLoadedTexture = capi.Gui.TextTexture.GenTextTexture(
				text, font, Math.Min(width, 2048), height, textBackground);
		}
	}

	private void RenderTextTexture(Vec3d worldPos)
	{
		if (this.textLoadedTexture == null) return;

		var rapi = capi.Render;
		
		// Projects the world point to frame pixels; points with negative Z are skipped, and Z
		// drives the shrink factor below.
		var screenPos = MatrixToolsd.Project(worldPos, rapi.PerspectiveProjectionMat, rapi.PerspectiveViewMat, rapi.FrameWidth, rapi.FrameHeight);
        if (screenPos.Z < 0) return; 
        
        // E.g. Z 1.25 gives 0.8, which the halving below turns into 0.7; Z 5 gives 0.2, raised to
        // the 0.3 floor, so the final scale lies between 0.3 and 0.7.
        float scaleFactor = 1f / Math.Max(1f, (float)screenPos.Z);
        
        // Cap the text scale between 0.3 and 0.8
        float dynamicScale = Math.Max(0.3f, Math.Min(0.8f, scaleFactor));
        
        // Halve the growth rate above a scale of 0.6
        if (dynamicScale > 0.6f)
        {
            dynamicScale = 0.6f + (dynamicScale - 0.6f) / 2f;
        }
        
        // Centres the label horizontally on the projected point and flips Y, since the
        // projection's Y grows upward while 2D drawing grows downward; the label's bottom edge
        // sits at the point.
        float drawX = (float)screenPos.X - (dynamicScale * textLoadedTexture.Width / 2f);
        float drawY = rapi.FrameHeight - (float)screenPos.Y - (textLoadedTexture.Height * Math.Max(0, dynamicScale));

        rapi.Render2DTexture(textLoadedTexture.TextureId, drawX, drawY, dynamicScale * textLoadedTexture.Width, dynamicScale * textLoadedTexture.Height, 20);
    }
	#endregion
}
}
