using System;
using Microsoft.Xna.Framework.Content;

namespace AphelionData
{
    /// <summary>
    /// Difficulty settings of a play-through ("Normal", or a New Game Plus mode loaded from
    /// GameModes\). Saved with the game by XmlSerializer.
    /// </summary>
    public class GameMode
    {
        public string Name { get; set; }

        /// <summary>
        /// Factor on the experience a victory gives.
        /// </summary>
        public int ExpModifier { get; set; } = 1;

        /// <summary>
        /// Factor on the credits a victory gives.
        /// </summary>
        public int CreditModifier { get; set; } = 1;

        /// <summary>
        /// Level given to every random-combat monster.
        /// </summary>
        public int LevelModifier { get; set; } = 1;

        /// <summary>
        /// Factor on the damage monsters deal; read by the combat engine.
        /// </summary>
        public int DamageModifier { get; set; } = 1;

        public GameMode()
        {
        }

        public GameMode(string name, int expModifier, int creditModifier, int levelModifier, int damageModifier)
        {
            Name = name;
            ExpModifier = expModifier;
            CreditModifier = creditModifier;
            LevelModifier = levelModifier;
            DamageModifier = damageModifier;
        }
    }
}
