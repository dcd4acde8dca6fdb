using ProtoBuf;

namespace WallKicksWillWork;

/// <summary>
/// Every public field is serialized by protobuf, so the server can send the whole config to
/// clients. Field order and types should stay matched between client and server.
/// </summary>
[ProtoContract(ImplicitFields = ImplicitFields.AllPublic)]
public class WallKickConfig
{
    /// <summary>
    /// Игнорировать вертикальный прыжок, если позиция позволяет.
    /// </summary>
    public bool disableVertical = false;

    /// <summary>
    /// Игнорировать горизонтальный прыжок, если позиция позволяет.
    /// </summary>
    public bool disableHorizontal = false;

    /// <summary>
    /// Максимальное количество пинков до приземления.
    /// </summary>
    public int maxKicks = 1;

    /// <summary>
    /// Расстояние до стен для обнаружения касания.
    /// </summary>
    public float wallCheckOffset = 0.125f;

    /// <summary>
    /// Минимальная скорость для пинка.
    /// </summary>
    public float minKickSpeed = 0.02f;

    /// <summary>
    /// Скорость падения, при которой пинки становятся недоступны.
    /// </summary>
    public double maxFallSpeed = 0.09;

    /// <summary>
    /// Допустимая разница между направлением полёта и направлением "от стены".
    /// </summary>
    public double maxJumpAngle = 40;

    /// <summary>
    /// Множитель вертикального ускорения.
    /// </summary>
    public double verticalBoost = 1.5;

    /// <summary>
    /// Множитель горизонтального ускорения.
    /// </summary>
    public double horizontalBoost = 1.15;

    /// <summary>
    /// Множитель ускорения в углах.
    /// </summary>
    public double cornerBoost = 1.4;

    /// <summary>
    /// Множитель направления ускорения по вертикали после горизонтального пинка.
    /// </summary>
    public double upPitchMult = 1.9;

    /// <summary>
    /// Минимальный угол направления ускорения по вертикали после горизонтального пинка.
    /// </summary>
    public double minPitchAngleDeg = 15;

    /// <summary>
    /// Максимальный угол направления ускорения по вертикали после горизонтального пинка.
    /// </summary>
    public double maxPitchAngleDeg = 35;

    /// <summary>
    /// Угол направления ускорения по горизонтали относительно вертикали после горизонтального пинка.
    /// </summary>
    public double horizontalPitch = 15;

    /// <summary>
    /// Максимальное отклонение нового направления движения от горизонтального.
    /// </summary>
    public double yawAngleDiffDeg = 45;
}
