using System;
using Vintagestory.API.Client;

namespace Toolbelt;

/// <summary>
/// Client-side authority for Toolbelt Slot Transform sync.
///
/// Behavior:
/// - When the player is ready on the client, send the embedded (client-local) transforms to the server.
/// - After that one initial send, this renderer *stops* completely (no per-frame work).
/// </summary>
public sealed class ToolbeltTransformSyncClient : IRenderer, IDisposable
{
    /// <summary>
    /// Must match the channel name the server registers.
    /// </summary>
    private const string ChannelName = "toolbelttransforms";

    private readonly ICoreClientAPI capi;
    private readonly ToolbeltSlotTransformManager manager;
    /// <summary>
    /// Starts true so the first eligible frame sends once.
    /// </summary>
    private bool pendingSend = true;

    private IClientNetworkChannel? channel;

    private bool disposed;
    private bool stoppedAfterInitialSend;

    private uint frameCounter;
    private uint nextAllowedSendFrame;

    /// <summary>
    /// Snapshots larger than this are never sent, and sending is retried every qualifying frame.
    /// </summary>
    private const int MaxSendBytes = 65536;

    /// <summary>
    /// Implements IRenderer only to get a per-frame hook after the player is ready.
    /// </summary>
    public double RenderOrder => 1.04;
    public int RenderRange => 256;

    public ToolbeltTransformSyncClient(ICoreClientAPI capi, ToolbeltSlotTransformManager manager)
    {
        this.capi = capi;
        this.manager = manager;

        // After one successful send, we unregister entirely so there is no further ongoing send behavior.
        manager.SlotTransformChanged += OnSlotTransformChanged;
        EnsureChannel();
    }

    private void OnSlotTransformChanged(int slotIndex)
    {
        // No-op: embedded authority. We do not resend on per-slot changes.
    }

    private void EnsureChannel()
    {
        if (channel != null) return;

        var ch = capi.Network.GetChannel(ChannelName);
        if (ch == null)
        {
            ch = capi.Network.RegisterChannel(ChannelName);
        }

        // Registering the packet type is needed before SendPacket can serialize it.
        ch.RegisterMessageType<ToolbeltTransformsUpdatePacket>();
        channel = ch;
    }

    public void OnRenderFrame(float deltaTime, EnumRenderStage stage)
    {
        if (disposed) return;
        if (stoppedAfterInitialSend) return;
        // Only the Opaque stage counts, so the frame counter advances once per frame.
        if (stage != EnumRenderStage.Opaque) return;
        if (!capi.PlayerReadyFired) return;

        frameCounter++;

        if (!pendingSend) return;

        // Try opening the channel if needed.
        EnsureChannel();
        // Waits without consuming the send until the channel reports connected.
        if (channel == null || !channel.Connected) return;
        if (frameCounter < nextAllowedSendFrame) return;

        byte[] payload = ToolbeltTransformCodec.EncodeFromManager(manager);
        if (payload == null) payload = Array.Empty<byte>();
        if (payload.Length > MaxSendBytes) return;

        channel.SendPacket(new ToolbeltTransformsUpdatePacket { Data = payload });
        pendingSend = false;
        // This throttle has no effect since the renderer stops right after.
        nextAllowedSendFrame = frameCounter + 12;

        // Stop completely after the single initial send.
        StopAfterInitialSend();
    }

    private void StopAfterInitialSend()
    {
        if (stoppedAfterInitialSend) return;
        stoppedAfterInitialSend = true;

        // Unsubscribe from events to avoid any later overwrite behavior.
        try { manager.SlotTransformChanged -= OnSlotTransformChanged; } catch { }

        // Unregister the renderer so it does not run again.
        try { capi?.Event.UnregisterRenderer(this, EnumRenderStage.Opaque); } catch { }

        // Dropped so EnsureChannel would register it again if ever reached.
        channel = null;
    }

    public void Dispose()
    {
        if (disposed) return;
        disposed = true;

        try { manager.SlotTransformChanged -= OnSlotTransformChanged; } catch { }

        // If something else called Dispose explicitly, still ensure the renderer gets unregistered.
        capi?.Event.UnregisterRenderer(this, EnumRenderStage.Opaque);
        channel = null;
    }
}
