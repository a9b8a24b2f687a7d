using System;

namespace AphelionData
{
    /// <summary>
    /// Equipment worn in one slot besides the weapon.
    /// </summary>
    public class Armor : Equipment
    {
        public enum ArmorSlot
        {
            Shield,
            Armor,
            Accessory,
        }

        public ArmorSlot Slot { get; set; }
    }
}
