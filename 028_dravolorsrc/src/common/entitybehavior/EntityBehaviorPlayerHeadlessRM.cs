/*
 * Hides the player model's head and neck while a head armour slot holds one item code. When the
 * shape is tessellated, OnTesselation calls ShouldHideHead to scan the player's inventories for
 * that item. If it is found, the shape is cloned once, the elements named Head and Neck are
 * located by a recursive search, and every resolved face of each is cleared.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Datastructures;

namespace dravolor.src.common.entitybehavior;

public class EntityBehaviorPlayerHeadlessRM : EntityBehavior
{
    public static string NAME { get; } = "EntityBehaviorPlayerHeadlessRM";

    // Variables
    private ICoreClientAPI? capi;

    // Functions
    public EntityBehaviorPlayerHeadlessRM(Entity entity) : base(entity)
    {
        // store api for client-side logic
        capi = entity.Api as ICoreClientAPI;
    }

    public override void Initialize(EntityProperties properties, JsonObject attributes)
    {
        base.Initialize(properties, attributes);
        // ensure api stored if entity was attached later
        capi = entity.Api as ICoreClientAPI;
    }

    public override string PropertyName()
    {
        return NAME;
    }

    public override void OnTesselation(ref Shape entityShape, string shapePathForLogging, ref bool shapeIsCloned, ref string[] willDeleteElements)
    {
        base.OnTesselation(ref entityShape, shapePathForLogging, ref shapeIsCloned, ref willDeleteElements);

        // premature escape
        if (ShouldHideHead() == false)
        {
            return;
        }

        // ensure shape is cloned for safety
        if (shapeIsCloned == false)
        {
            // Cloning first means the faces are nulled on a copy rather than on the shape instance
            // passed in. Setting the flag tells the caller that a copy now exists, so it is not
            // cloned again.
            entityShape = entityShape.Clone();
            shapeIsCloned = true;
        }

        // hide head and neck
        var _headEle = FindElement(entityShape.Elements, "Head");
        if (_headEle != null)
        {
            HideElementFaces(_headEle);
        }

        var _neckEle = FindElement(entityShape.Elements, "Neck");
        if (_neckEle != null)
        {
            HideElementFaces(_neckEle);
        }
    }

    /// <summary>
    /// The search is depth-first and pre-order: each element is tested before its children, and the
    /// first match in array order wins. Null arrays and null entries are skipped, and a shape
    /// without the name gives null, so nothing is hidden.
    /// </summary>
    private ShapeElement? FindElement(ShapeElement[]? elementsIn, string elementNameIn)
    {
        // invalid parameters
        if (elementsIn == null)
        {
            return null;
        }

        // loop; search for element
        foreach (var _ele in elementsIn)
        {
            if (_ele == null)
            {
                continue;
            }

            if (_ele.Name == elementNameIn)
            {
                return _ele;
            }

            // recursive call
            var _foundEle = FindElement(_ele.Children, elementNameIn);
            if (_foundEle != null)
            {
                return _foundEle;
            }
        }

        return null;
    }

    /// <summary>
    /// Each face slot is set to null and the array keeps its length. Child elements are not
    /// touched.
    /// </summary>
    private void HideElementFaces(ShapeElement? elementIn)
    {
        // invalid parameters
        if (elementIn?.FacesResolved == null)
        {
            return;
        }

        // loop; hide faces
        for (var _index = 0; _index < elementIn.FacesResolved.Length; _index++)
        {
            elementIn.FacesResolved[_index] = null;
        }
    }

    private bool ShouldHideHead()
    {
        var _entityPlayer = entity as EntityPlayer;
        // Non-player entities, and players without a player object or inventory manager, never
        // hide the head.
        if (_entityPlayer?.Player?.InventoryManager == null)
        {
            return false;
        }

        // Every inventory is scanned, and the first matching slot ends the search.
        foreach (var _inventory in _entityPlayer.Player.InventoryManager.Inventories.Values)
        {
            foreach (var _slot in _inventory)
            {
                if (_slot is not ItemSlotCharacter _characterSlot || _characterSlot.Type != EnumCharacterDressType.ArmorHead || _slot.Empty)
                {
                    continue;
                }

                // Only the path of the item code is compared, not its domain. A missing stack,
                // collectible or code becomes an empty string, which never matches.
                if ((_slot.Itemstack?.Collectible?.Code?.Path ?? "") == "holidayhead-halloween8")
                {
                    return true;
                }
            }
        }

        return false;
    }
}
