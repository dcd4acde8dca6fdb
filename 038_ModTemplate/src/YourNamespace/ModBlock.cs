// The namespace ModTemplateModSystem imports; the mod's ingot and bloom classes are the host's
// ItemIngot and ItemIronBloom, registered again under the mod's prefix.
namespace YourNamespace.ModBlock
{
}
