using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace TorriLin.OldUSKit
{
    /// <summary>
    /// M-mode trace: the sampled line of the last frames (at most COLUMNS), oldest first. On
    /// screen the trace is COLUMNS columns wide and ends at the right edge with the newest line.
    /// </summary>
    public class USRawBM
    {
        public const int COLUMNS = 100;

        public List<USRawBMSample> bmRawLines = new List<USRawBMSample>();

        public void FlushBMSample(USRawBMSample sample)
        {
            bmRawLines.Add(sample);
            if (bmRawLines.Count > COLUMNS)
            {
                bmRawLines.RemoveAt(0);
            }
        }

        /// <summary>
        /// Number of lines held.
        /// </summary>
        public int GetbmRawLines()
        {
            return bmRawLines.Count;
        }

        /// <summary>
        /// Capture time of the line shown in column x (1 to COLUMNS, COLUMNS being the newest).
        /// Columns left of the oldest line give the oldest line's time.
        /// </summary>
        public DateTime GetTime(int x)
        {
            if (bmRawLines.Count == 0)
            {
                return DateTime.MinValue;
            }
            int index = bmRawLines.Count - 1 - (COLUMNS - x);
            index = Math.Max(0, Math.Min(bmRawLines.Count - 1, index));
            return bmRawLines[index].timeCap;
        }

        /// <summary>
        /// The trace as a grey image: COLUMNS columns, one row per sample, lines right-aligned.
        /// </summary>
        public BitmapSource CreateBitmap()
        {
            int height = 0;
            foreach (USRawBMSample sample in bmRawLines)
            {
                height = Math.Max(height, sample.sampleData.Length);
            }
            if (height == 0)
            {
                height = 1;
            }
            byte[] pixels = new byte[COLUMNS * height];
            for (int i = 0; i < bmRawLines.Count; i++)
            {
                int column = COLUMNS - bmRawLines.Count + i;
                byte[] data = bmRawLines[i].sampleData;
                for (int y = 0; y < data.Length; y++)
                {
                    pixels[y * COLUMNS + column] = data[y];
                }
            }
            return BitmapSource.Create(COLUMNS, height, 96, 96, PixelFormats.Gray8, null, pixels, COLUMNS);
        }
    }
}
