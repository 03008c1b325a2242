using System;

namespace USModels.Enhance
{
    /// <summary>
    /// The bank of directional 13x13 sharpening kernels that the enhancers index as
    /// [width slot][magnitude][direction][13x13]. Slot s is for psfWidth 10 - 2s; a higher
    /// magnitude stretches the kernel further along its direction (one of 16 over 180 degrees).
    /// Every tap is positive, so every kernel has a positive sum.
    /// </summary>
    public class PSFPool
    {
        private const int L = 13;
        private const int Slots = 3;
        private const int Magnitudes = 16;
        private const int Directions = 16;
        private static PSFPool instance;
        private readonly int[] psfs;

        public static PSFPool getInstance()
        {
            if (instance == null)
            {
                instance = new PSFPool();
            }
            return instance;
        }

        private PSFPool()
        {
            psfs = new int[Slots * Magnitudes * Directions * L * L];
            int n = L / 2;
            for (int slot = 0; slot < Slots; slot++)
            {
                double width = (10 - 2 * slot) / 4.0;
                for (int mag = 0; mag < Magnitudes; mag++)
                {
                    double along = width * (1 + mag / 5.0);
                    double across = width / (1 + mag / 10.0);
                    for (int dir = 0; dir < Directions; dir++)
                    {
                        double angle = dir * Math.PI / Directions;
                        double c = Math.Cos(angle), s = Math.Sin(angle);
                        int start = ((slot * Magnitudes + mag) * Directions + dir) * L * L;
                        for (int i = 0; i < L; i++)
                        {
                            for (int j = 0; j < L; j++)
                            {
                                double u = (i - n) * c + (j - n) * s;
                                double v = -(i - n) * s + (j - n) * c;
                                double g = Math.Exp(-0.5 * (u * u / (along * along) + v * v / (across * across)));
                                psfs[start + i * L + j] = 1 + (int)(1000 * g);
                            }
                        }
                    }
                }
            }
        }

        public int[] getPSFs()
        {
            return psfs;
        }
    }
}
