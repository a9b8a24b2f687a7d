using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace AphelionData
{
    /// <summary>
    /// A picture of a cutscene, drawn at Position (screen pixels) in order of Level; a Tile
    /// image repeats over the screen.
    /// </summary>
    public class Image
    {
        public string Name { get; set; }

        [ContentSerializer(Optional = true)]
        public int Level { get; set; }

        [ContentSerializer(Optional = true)]
        public bool Visible { get; set; }

        [ContentSerializer(Optional = true)]
        public bool Tile { get; set; }

        [ContentSerializer(Optional = true)]
        public float Alpha { get; set; } = 1f;

        [ContentSerializer(Optional = true)]
        public float Rotation { get; set; }

        [ContentSerializer(Optional = true)]
        public Vector2 Position { get; set; }

        [ContentSerializerIgnore]
        public Vector2 PreviousPosition { get; set; }

        public AnimatingSprite Sprite { get; set; }

        public Image Clone()
        {
            Image image = (Image)MemberwiseClone();
            image.Sprite = Sprite == null ? null : Sprite.Clone();
            return image;
        }
    }
}
