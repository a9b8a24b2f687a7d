using System;
using Microsoft.Xna.Framework.Content;

namespace AphelionData
{
    /// <summary>
    /// A place to save. Walking within SavepointSaveRadius tiles restores the party; only the
    /// savepoint's own tile (within SavepointCollision) blocks movement.
    /// </summary>
    public class Savepoint
    {
        public static float SavepointSaveRadius { get; set; } = 2f;

        public static float SavepointCollision { get; set; } = 0.5f;

        /// <summary>
        /// Saving here ends the game and starts New Game Plus.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public bool NewGamePlus { get; set; }

        public AnimatingSprite Sprite { get; set; }

        public void LoadContent(ContentManager contentManager)
        {
            Sprite.LoadContent(contentManager);
            if (Sprite.Animations.Count > 0)
                Sprite.PlayAnimation(0);
        }
    }
}
