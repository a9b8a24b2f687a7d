using System;

namespace AphelionData
{
    /// <summary>
    /// Gear used only as a crafting ingredient (or, worth nothing, as a key item).
    /// </summary>
    public class CraftingMaterial : Gear
    {
    }
}
