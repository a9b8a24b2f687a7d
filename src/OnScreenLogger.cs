#region Using Statements
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
#endregion

namespace Aphelion
{
    /// <summary>
    /// Keeps the last lines of the game's log and writes each to the console.
    /// </summary>
    public class OnScreenLogger
    {
        const int MaxLines = 10;
        static readonly OnScreenLogger logger = new OnScreenLogger();
        readonly Queue<KeyValuePair<string, Color>> lines = new Queue<KeyValuePair<string, Color>>();

        public static OnScreenLogger Logger
        {
            get { return logger; }
        }

        /// <summary>
        /// The last lines logged, oldest first, with their colours.
        /// </summary>
        public KeyValuePair<string, Color>[] Lines
        {
            get { lock (lines) { return lines.ToArray(); } }
        }

        public void Log(string message)
        {
            Log(message, Color.White);
        }

        public void Log(string message, Color color)
        {
            lock (lines)
            {
                lines.Enqueue(new KeyValuePair<string, Color>(message, color));
                if (lines.Count > MaxLines)
                {
                    lines.Dequeue();
                }
            }
            Console.WriteLine(message);
        }
    }
}
