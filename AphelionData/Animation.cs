using System;
using Microsoft.Xna.Framework.Content;

namespace AphelionData
{
    /// <summary>
    /// A named run of frames of an AnimatingSprite. Frames count from 1, left to right and top
    /// to bottom; Interval is the time each frame shows, in milliseconds.
    /// </summary>
    public class Animation
    {
        public string Name { get; set; }

        public int StartingFrame { get; set; } = 1;

        public int EndingFrame { get; set; } = 1;

        [ContentSerializer(Optional = true)]
        public int Interval { get; set; } = 100;

        [ContentSerializer(Optional = true)]
        public bool IsLoop { get; set; }

        public Animation()
        {
        }

        public Animation(string name, int startingFrame, int endingFrame, int interval, bool isLoop)
        {
            Name = name;
            StartingFrame = startingFrame;
            EndingFrame = endingFrame;
            Interval = interval;
            IsLoop = isLoop;
        }
    }
}
