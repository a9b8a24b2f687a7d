using System;
using Microsoft.Xna.Framework.Content;

namespace AphelionData
{
    /// <summary>
    /// A weapon with up to three mods, of which ActiveMod (1 to 3; 0 for none) is in use.
    /// </summary>
    public class Weapon : Equipment
    {
        [ContentSerializer(Optional = true)]
        public Mod Mod1 { get; set; }

        [ContentSerializer(Optional = true)]
        public Mod Mod2 { get; set; }

        [ContentSerializer(Optional = true)]
        public Mod Mod3 { get; set; }

        [ContentSerializerIgnore]
        public string Mod1Name
        {
            get { return Mod1 == null ? null : Mod1.Name; }
        }

        [ContentSerializerIgnore]
        public string Mod2Name
        {
            get { return Mod2 == null ? null : Mod2.Name; }
        }

        [ContentSerializerIgnore]
        public string Mod3Name
        {
            get { return Mod3 == null ? null : Mod3.Name; }
        }

        [ContentSerializer(Optional = true)]
        public int ActiveMod { get; set; }

        /// <summary>
        /// The mod ActiveMod selects, or null.
        /// </summary>
        [ContentSerializerIgnore]
        public Mod GetActiveMod
        {
            get { return ActiveMod == 1 ? Mod1 : ActiveMod == 2 ? Mod2 : ActiveMod == 3 ? Mod3 : null; }
        }

        /// <summary>
        /// Drawn over the wielder during melee skills.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public AnimatingSprite Overlay { get; set; }

        public override void LoadCombatContent(ContentManager contentManager)
        {
            if (Overlay != null)
                Overlay.LoadContent(contentManager);
        }

        /// <summary>
        /// A copy with its own ActiveMod and overlay.
        /// </summary>
        public override object Clone()
        {
            Weapon weapon = (Weapon)base.Clone();
            weapon.Overlay = Overlay == null ? null : Overlay.Clone();
            return weapon;
        }
    }
}
