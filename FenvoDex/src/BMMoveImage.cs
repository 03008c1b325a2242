/*
 * Records a rolling history of image indices together with the time each one was added. The
 * indices and times sit in two parallel lists that Add trims to the most recent 101 entries and
 * Clear empties together.
 */
using System;
using System.Collections.Generic;

namespace FenvoDex
{
    internal class BMMoveImage
    {
        public struct CurrentImage
        {
            public int ImageIndex;
            public DateTime Time;
        }

        private List<int> imageIndex = new List<int>();
        private List<DateTime> imageTime = new List<DateTime>();
        /// <summary>
        /// Reads the same position from both lists, so the two values belong together only while
        /// the lists keep equal counts. An index outside the current range throws from the List
        /// indexer.
        /// </summary>
        public CurrentImage GetCurrentImage(int index)
        {
            CurrentImage currentImage =
                new CurrentImage()
                {
                    ImageIndex = imageIndex[index],
                    Time = imageTime[index]
                };
                return currentImage;
        }
        public void Add(int index, DateTime currentTime)
        {
            // The count only exceeds 100 at 101. Starting from 100 entries, Add grows the list to
            // 101; after that, each Add drops index 0 first, so the size stays at 101.
            if (imageIndex.Count > 100)
            {
                imageIndex.RemoveAt(0);
                imageIndex.Add(index);
            }
            else
            {
                imageIndex.Add(index);
            }
                
            if (imageTime.Count > 100)
            {
                imageTime.RemoveAt(0);
                imageTime.Add(currentTime);
            }
            else
            {
                imageTime.Add(currentTime);
            }
        }
        public void Clear()
        {
            imageIndex.Clear();
            imageTime.Clear();

        }


    }
}
