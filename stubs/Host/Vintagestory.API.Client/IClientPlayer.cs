// Stand-in for the host game's API.
using Vintagestory.API.Common;

namespace Vintagestory.API.Client
{
    public interface IClientPlayer : IPlayer
    {
        float CameraPitch { get; set; }
        float CameraYaw { get; set; }
        EntitySelection CurrentEntitySelection { get; }
        EnumCameraMode CameraMode { get; }
        void ShowChatNotification(string message);
        void TriggerFpAnimation(EnumHandInteract anim);
    }
}
