using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace AphelionData
{
    /// <summary>
    /// A door, loaded from Maps\Doors\. Its sprite has "Open" and "Close" animations; a
    /// RequiredItem (gear name) locks it.
    /// </summary>
    public class Door : ContentObject
    {
        /// <summary>
        /// An open door closes once the party leader is farther than this from it, in tiles.
        /// </summary>
        public const float CloseDistance = 3f;

        [ContentSerializer(Optional = true)]
        public bool IsOpen { get; set; }

        [ContentSerializer(Optional = true)]
        public string RequiredItem { get; set; }

        public AnimatingSprite Sprite { get; set; }

        public void OpenDoor()
        {
            IsOpen = true;
            Sprite.PlayAnimation("Open");
        }

        public void CloseDoor()
        {
            IsOpen = false;
            Sprite.PlayAnimation("Close");
        }

        /// <summary>
        /// True once mapPosition is farther than CloseDistance from every tile of the door's entry.
        /// </summary>
        public bool DoorShouldClose(MapEntry<Door> doorEntry, Point mapPosition)
        {
            Point start = doorEntry.MapPositionRangeStart, end = doorEntry.MapPositionRangeEnd;
            int dx = Math.Max(0, Math.Max(start.X - mapPosition.X, mapPosition.X - end.X));
            int dy = Math.Max(0, Math.Max(start.Y - mapPosition.Y, mapPosition.Y - end.Y));
            return dx * dx + dy * dy > CloseDistance * CloseDistance;
        }

        public void LoadContent(ContentManager contentManager)
        {
            Sprite.LoadContent(contentManager);
            Sprite.PlayAnimation(IsOpen ? "Open" : "Close");
            Sprite.AdvanceToEnd();
        }

        /// <summary>
        /// A copy with its own state and sprite, so doors sharing an asset open separately.
        /// </summary>
        public override object Clone()
        {
            Door door = (Door)base.Clone();
            door.Sprite = Sprite.Clone();
            return door;
        }
    }
}
