/*
 * Holds a check that scans a raw image's bytes in fixed windows and returns true when more windows
 * fail a uniform-brightness test than three quarters of the image's line count.
 */
using TorriLin.OldUSKit;
using System;

namespace TorriLin.EVRELIOProcessers
{
    internal class ImageAnalyseProcessor
    {
        /// <summary>
        /// 探测到有些图像是相同的像素
        /// </summary>
        internal static Func<EVRELIORawImage, Boolean> SamePixelImageAction = new Func<EVRELIORawImage, Boolean>((rawimage) =>
        {
            var datas = rawimage.RawData;
            var lineCount = (float)rawimage.LineCount;
            int firstLineIndex = 384;
            int intervalIndex = 512;
            // Data of 385 bytes or fewer returns false before any window is read.
            if (datas.Length <= (firstLineIndex + 1)) return false;
            var val = datas[firstLineIndex];
            var i = 0f;
            var j = 0;
            // Windows start at 384 and step by 512, and window j ends at j*512. The first covers
            // 384 to 510 and the next 896 to 1022, reading every second byte.
            for (int currentLine = firstLineIndex; currentLine < datas.Length; currentLine += 512)
            {
                firstLineIndex = currentLine;
                j++;
                var maxCurrentIndex = j * intervalIndex;
                // The window whose end reaches the array length is skipped: with 2048 bytes only
                // three windows are checked.
                if (maxCurrentIndex >= datas.Length)
                {
                    break;
                }
                val = datas[firstLineIndex];
                for (int indexx = firstLineIndex; indexx < maxCurrentIndex; indexx = indexx + 2)
                {
                    // A window counts once when its first byte is below 200 or any sampled byte
                    // differs from it.
                    if (val < 200 || val != datas[indexx])
                    {
                        i++;
                        break;
                    }
                }
            }

            // With LineCount 128 the threshold is 96, so 97 counted windows are needed.
            if (i > lineCount * 0.75)
            {
                return true;
            }
            return false;
        });
    }
}
