using System;
using USModels;

namespace ScanConversion.ScanConversionPackage
{
    /// <summary>
    /// Twelve pseudo-colour palettes for gray images. Palette 0 is plain gray; in the others each
    /// channel is level^gamma with its own gamma, so black stays black and white stays white.
    /// </summary>
    public static class SCPseudoColor
    {
        // gamma for R, G, B of each palette
        private static readonly double[,] gammas =
        {
            { 1, 1, 1 }, { 0.8, 1, 1.4 }, { 0.7, 0.9, 1.6 }, { 1.4, 1, 0.8 }, { 1.6, 1.1, 0.7 }, { 1.2, 0.8, 1.2 },
            { 1.3, 0.9, 1.3 }, { 0.8, 0.8, 1.2 }, { 1.2, 1.2, 0.8 }, { 0.9, 1.1, 1.5 }, { 1.5, 1.2, 1 }, { 1.1, 0.9, 0.9 }
        };

        private static readonly byte[][] palettes = new byte[12][];

        public static NKImageMetaBGRA convert(SCGrayImage image, int index)
        {
            if (image == null) return null;
            byte[] palette = palettes[index];
            if (palette == null)
            {
                palette = new byte[256 * 4];
                for (int v = 0; v < 256; v++)
                    for (int c = 0; c < 3; c++)
                        palette[v * 4 + 2 - c] = (byte)Math.Round(255 * Math.Pow(v / 255.0, gammas[index, c]));
                palettes[index] = palette;
            }
            var result = new NKImageMetaBGRA(new byte[image.pixels.Length * 4], image.width, image.height);
            for (int i = 0; i < image.pixels.Length; i++)
            {
                int p = image.pixels[i] * 4;
                result.Pixels[i * 4] = palette[p];
                result.Pixels[i * 4 + 1] = palette[p + 1];
                result.Pixels[i * 4 + 2] = palette[p + 2];
                result.Pixels[i * 4 + 3] = 255;
            }
            return result;
        }
    }
}
