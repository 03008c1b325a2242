// Stands for OnnxObjectDetection's CardiacBySession: an ONNX Runtime session over the maker's
// trained left-ventricle segmentation model, which is not in the repository and can't be had.
// In its place the mask is computed from the image given: the dark region around the image
// centre (3x3 mean at or below the Otsu threshold), cut off from thin dark bridges by an opening
// of radius 2 and with its holes filled, as the cavity a segmentation would mark.
using System;
using System.Collections.Generic;

namespace OnnxObjectDetection.SessionMode
{
    public class CardiacBySession
    {
        private const int Size = 128;
        private const int Radius = 2;
        private static CardiacBySession instance;
        private static readonly object locker = new object();

        public static CardiacBySession GetInstance()
        {
            lock (locker)
            {
                if (instance == null)
                {
                    instance = new CardiacBySession();
                }
                return instance;
            }
        }

        /// <summary>
        /// imageData: 128x128 pixels, 3 bytes each (B, G, R), row by row. Returns one value per
        /// pixel, row by row: 1 in the cavity, 0 elsewhere (all 0 when no dark region is near the centre).
        /// </summary>
        public long[] SmokeTest(byte[] imageData)
        {
            int n = Size * Size;
            int[] luma = new int[n];
            for (int i = 0; i < n; i++)
            {
                luma[i] = (imageData[3 * i] * 114 + imageData[3 * i + 1] * 587 + imageData[3 * i + 2] * 299) / 1000;
            }
            // 3x3 mean, so single bright speckles in the cavity stay dark.
            byte[] gray = new byte[n];
            int[] histogram = new int[256];
            for (int y = 0; y < Size; y++)
            {
                for (int x = 0; x < Size; x++)
                {
                    int sum = 0, count = 0;
                    for (int yy = Math.Max(0, y - 1); yy <= Math.Min(Size - 1, y + 1); yy++)
                    {
                        for (int xx = Math.Max(0, x - 1); xx <= Math.Min(Size - 1, x + 1); xx++)
                        {
                            sum += luma[yy * Size + xx];
                            count++;
                        }
                    }
                    gray[y * Size + x] = (byte)(sum / count);
                    histogram[gray[y * Size + x]]++;
                }
            }
            int threshold = OtsuThreshold(histogram, n);
            bool[] dark = new bool[n];
            for (int i = 0; i < n; i++)
            {
                dark[i] = gray[i] <= threshold;
            }
            bool[] core = Erode(dark);

            // Seed: the darkest core pixel within the central half of the image.
            int seed = -1;
            for (int y = Size / 4; y < Size * 3 / 4; y++)
            {
                for (int x = Size / 4; x < Size * 3 / 4; x++)
                {
                    int i = y * Size + x;
                    if (core[i] && (seed < 0 || gray[i] < gray[seed]))
                    {
                        seed = i;
                    }
                }
            }
            long[] mask = new long[n];
            if (seed < 0)
            {
                return mask;
            }
            bool[] region = Dilate(Fill(core, new List<int> { seed }, true));
            for (int i = 0; i < n; i++)
            {
                region[i] &= dark[i];
            }
            // Pixels not reachable from the border without crossing the region are inside it.
            List<int> border = new List<int>();
            for (int k = 0; k < Size; k++)
            {
                border.AddRange(new[] { k, (Size - 1) * Size + k, k * Size, k * Size + Size - 1 });
            }
            bool[] outside = Fill(region, border.FindAll(i => !region[i]), false);
            for (int i = 0; i < n; i++)
            {
                mask[i] = outside[i] ? 0 : 1;
            }
            return mask;
        }

        private static int OtsuThreshold(int[] histogram, int total)
        {
            double sum = 0;
            for (int t = 0; t < 256; t++)
            {
                sum += t * (double)histogram[t];
            }
            double sumBack = 0, best = -1;
            int weightBack = 0, threshold = 0;
            for (int t = 0; t < 256; t++)
            {
                weightBack += histogram[t];
                int weightFore = total - weightBack;
                if (weightBack == 0)
                {
                    continue;
                }
                if (weightFore == 0)
                {
                    break;
                }
                sumBack += t * (double)histogram[t];
                double meanBack = sumBack / weightBack;
                double meanFore = (sum - sumBack) / weightFore;
                double between = (double)weightBack * weightFore * (meanBack - meanFore) * (meanBack - meanFore);
                if (between > best)
                {
                    best = between;
                    threshold = t;
                }
            }
            return threshold;
        }

        /// <summary>
        /// The pixels 4-connected to the starts whose value in image equals value (starts included).
        /// </summary>
        private static bool[] Fill(bool[] image, List<int> starts, bool value)
        {
            bool[] result = new bool[image.Length];
            Stack<int> stack = new Stack<int>();
            foreach (int start in starts)
            {
                result[start] = true;
                stack.Push(start);
            }
            while (stack.Count > 0)
            {
                int i = stack.Pop();
                int x = i % Size, y = i / Size;
                foreach (int j in new[] { x > 0 ? i - 1 : -1, x < Size - 1 ? i + 1 : -1, y > 0 ? i - Size : -1, y < Size - 1 ? i + Size : -1 })
                {
                    if (j >= 0 && !result[j] && image[j] == value)
                    {
                        result[j] = true;
                        stack.Push(j);
                    }
                }
            }
            return result;
        }

        private static bool[] Erode(bool[] image)
        {
            return Morph(image, true);
        }

        private static bool[] Dilate(bool[] image)
        {
            return Morph(image, false);
        }

        /// <summary>
        /// Square window of radius Radius: erosion keeps a pixel whose window is all set (outside the
        /// image counts as unset), dilation sets a pixel whose window has any set.
        /// </summary>
        private static bool[] Morph(bool[] image, bool erode)
        {
            bool[] result = new bool[image.Length];
            for (int y = 0; y < Size; y++)
            {
                for (int x = 0; x < Size; x++)
                {
                    bool all = true, any = false;
                    for (int dy = -Radius; dy <= Radius; dy++)
                    {
                        for (int dx = -Radius; dx <= Radius; dx++)
                        {
                            int xx = x + dx, yy = y + dy;
                            bool v = xx >= 0 && xx < Size && yy >= 0 && yy < Size && image[yy * Size + xx];
                            all &= v;
                            any |= v;
                        }
                    }
                    result[y * Size + x] = erode ? all : any;
                }
            }
            return result;
        }
    }
}
