using System.Collections.Generic;
using TorriLin.OldUSKit;

namespace FenvoDex.USMainPages
{
    /// <summary>
    /// The last frames received while live (the oldest dropped past the capacity) and the one
    /// shown of them; once frozen, Step pages through them.
    /// </summary>
    public class USCineBuffer
    {
        private readonly List<EVRELIORawImage> images = new List<EVRELIORawImage>();
        private readonly int capacity;

        public USCineBuffer(int capacity)
        {
            this.capacity = capacity;
        }

        /// <summary>
        /// Zero-based index of the frame shown, -1 when empty.
        /// </summary>
        public int Index { get; private set; } = -1;

        public int Count
        {
            get { lock (images) { return images.Count; } }
        }

        public void Add(EVRELIORawImage image)
        {
            lock (images)
            {
                images.Add(image);
                if (images.Count > capacity)
                {
                    images.RemoveAt(0);
                }
                Index = images.Count - 1;
            }
        }

        public void Clear()
        {
            lock (images)
            {
                images.Clear();
                Index = -1;
            }
        }

        /// <summary>
        /// Moves step frames on (back when negative) and returns that frame; null, and no move,
        /// past either end.
        /// </summary>
        public EVRELIORawImage Step(int step)
        {
            lock (images)
            {
                int index = Index + step;
                if (index < 0 || index >= images.Count)
                {
                    return null;
                }
                Index = index;
                return images[index];
            }
        }
    }
}
