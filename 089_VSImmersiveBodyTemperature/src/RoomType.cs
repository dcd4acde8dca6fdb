/*
 * Names five kinds of space: Outside and four room variants.
 */
namespace VS_ImmersiveBodyTemperature;

public enum RoomType {
    Outside,
    Room,
    Cellar,
    Greenhouse,
    Shadehouse
}
