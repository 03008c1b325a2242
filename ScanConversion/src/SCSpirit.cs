/*
 * Scan-converts one ultrasound frame from raw (line, sample) space into a destination image.
 * SCSpirit works out the fan's size in mm from its SCScanMode, fits it into the size given by
 * setDestSize, and maps points both ways with steerDscMap and reSteerDscMap. getGrayImage and the
 * colour overlays look up each pixel's raw position in a shared MapTable cache, keyed by geometry,
 * size and steer, then sample the SCRawData through the SCGrayMap. Each image is kept per instance
 * until the image size changes, so setDestSize must be called before the getters to take effect.
 */
using System;
using System.Collections.Generic;
using USModels;

namespace ScanConversion.ScanConversionPackage
{
    /// <summary>
    /// A gray image, one byte per pixel, rows top down. SCPseudoColor turns it into colours.
    /// </summary>
    public class SCGrayImage
    {
        /// <summary>
        /// Row-major, width * height bytes: the pixel at (column, row) is at row * width + column.
        /// </summary>
        internal byte[] pixels;
        internal int width;
        internal int height;
    }

    /// <summary>
    /// The scan geometry (and, after SCStudio.convert, one frame) laid out in a destination of the
    /// size given by setDestSize. The fan is centred across the width, its top at y = 0, scaled
    /// the same both ways to fit. Raw points are (x = line, y = sample); line 0 is on the left.
    /// A convex probe's apex lies deadRadius above the probe face; a steer tilts each beam by that
    /// many degrees, positive to the right.
    /// </summary>
    public class SCSpirit
    {
        /// <summary>
        /// Has no geometry and no data: its getters return null images, zero sizes and (0, 0)
        /// points.
        /// </summary>
        public static readonly SCSpirit NULL = new SCSpirit(null, null, null);

        private readonly SCScanMode mode;
        private readonly SCGrayMap grayMap;
        private readonly SCRawData raw;
        /// <summary>
        /// halfWidth, top and fanHeight are in mm with the apex at the origin and y running down
        /// the probe axis; top is the y of the image's first row; mmpp is mm per destination unit.
        /// </summary>
        private double destWidth, destHeight, mmpp, top, halfWidth, fanHeight;
        private SCGrayImage grayImage;
        private NKImageMetaBGRA flowImage, powerImage;

        internal SCSpirit(SCScanMode mode, SCGrayMap grayMap, SCRawData raw)
        {
            this.mode = mode;
            this.grayMap = grayMap;
            this.raw = raw;
            if (mode == null) return;
            // Example: r = 10, sector 60 degrees (h = 30), 500 shown samples at 0.1 mm (sampleRate
            // 7,800,000) give depth 50, halfWidth 60 * 0.5 = 30, top 10 * cos 30 = 8.66 and
            // fanHeight 60 - 8.66 = 51.34.
            double h = mode.sectorAngle / 2, r = mode.deadRadius, depth = mode.shownSamples * mode.mmPerSample;
            halfWidth = mode.isLinear ? r * h : (r + depth) * Math.Sin(h);
            top = mode.isLinear ? 0 : r * Math.Cos(h);
            fanHeight = mode.isLinear ? depth : r + depth - top;
            // The default destination has one unit per sample of depth, so the example gives 600 x
            // 513.4.
            setDestSize(2 * halfWidth / mode.mmPerSample, fanHeight / mode.mmPerSample);
        }

        /// <summary>
        /// Sizes of 0 or less are ignored and the last size stays.
        /// </summary>
        public void setDestSize(double width, double height)
        {
            if (mode == null || width <= 0 || height <= 0) return;
            destWidth = width;
            destHeight = height;
            // The larger ratio wins so the whole fan fits. For the example fan at 300 x 300, mmpp
            // = max(60/300, 51.34/300) = 0.2, so the fan fills the width and ends near y = 256.7,
            // leaving the rest of the height empty.
            mmpp = Math.Max(2 * halfWidth / width, fanHeight / height);
        }

        public double mmPerPixel()
        {
            return mmpp;
        }

        /// <summary>
        /// Destination sizes are rounded to whole pixels, with a minimum of 1.
        /// </summary>
        private int imageWidth => Math.Max(1, (int)Math.Round(destWidth));
        private int imageHeight => Math.Max(1, (int)Math.Round(destHeight));

        public double getGrayWidth()
        {
            return mode == null ? 0 : imageWidth;
        }

        public double getGrayHeight()
        {
            return mode == null ? 0 : imageHeight;
        }

        /// <summary>
        /// Destination units per image pixel.
        /// </summary>
        public double getScaleExpand()
        {
            // Example: a destWidth of 513.4 gives a 513-pixel image and a ratio of about 1.0008.
            return mode == null ? 1 : destWidth / imageWidth;
        }

        /// <summary>
        /// The apex of the fan (for a linear probe the middle of the probe face), in destination units.
        /// </summary>
        public SCPoint getCenterPoint()
        {
            if (mode == null) return new SCPoint();
            // For a convex probe the apex lies above the image, so y is negative.
            return new SCPoint(destWidth / 2, -top / mmpp);
        }

        public SCPoint dscMap(SCPoint rawPoint, double steer)
        {
            return steerDscMap(rawPoint, steer);
        }

        public SCPoint reDscMap(SCPoint destPoint)
        {
            return reSteerDscMap(destPoint, 0);
        }

        public SCPoint steerDscMap(SCPoint rawPoint, double steer)
        {
            if (mode == null) return new SCPoint();
            double t = steer * Math.PI / 180, r = mode.deadRadius;
            double a = (rawPoint.x - (mode.lineCount - 1) / 2.0) * mode.linePitch;
            double d = rawPoint.y * mode.mmPerSample;
            double x, y;
            if (mode.isLinear)
            {
                x = r * a + d * Math.Sin(t);
                y = d * Math.Cos(t);
            }
            else
            {
                // A convex beam starts on the arc of radius r at angle a and runs in direction a +
                // t.
                x = r * Math.Sin(a) + d * Math.Sin(a + t);
                y = r * Math.Cos(a) + d * Math.Cos(a + t);
            }
            // Shifted so that the fan is centred across the width and y = top lands on row 0.
            return new SCPoint(destWidth / 2 + x / mmpp, (y - top) / mmpp);
        }

        public SCPoint reSteerDscMap(SCPoint destPoint, double steer)
        {
            if (mode == null) return new SCPoint();
            double line, sample;
            toRaw(destPoint.x, destPoint.y, steer * Math.PI / 180, out line, out sample);
            return new SCPoint(line, sample);
        }

        private void toRaw(double px, double py, double t, out double line, out double sample)
        {
            // Converts back to mm about the apex first, undoing the last step of steerDscMap.
            double x = (px - destWidth / 2) * mmpp, y = py * mmpp + top, r = mode.deadRadius, a, d;
            if (mode.isLinear)
            {
                d = y / Math.Cos(t);
                a = (x - d * Math.Sin(t)) / r;
            }
            else
            {
                // Every beam steered by t is tangent to the circle of radius r*sin(t) round the apex.
                double rho = Math.Sqrt(x * x + y * y), phi = Math.Atan2(x, y);
                // The condition rho·sin(beam − phi) = r·sin t fixes the beam angle; depth is the
                // point's distance along that beam minus the start point's, r·cos t.
                double beam = phi + Math.Asin(r * Math.Sin(t) / rho);
                a = beam - t;
                d = rho * Math.Cos(phi - beam) - r * Math.Cos(t);
            }
            // Results can fall outside the scan (negative, or past the last line or sample), so
            // callers range-check them.
            line = a / mode.linePitch + (mode.lineCount - 1) / 2.0;
            sample = d / mode.mmPerSample;
        }

        public SCGrayImage getGrayImage()
        {
            if (raw == null || raw.gray == null) return null;
            int w = imageWidth, h = imageHeight;
            var image = grayImage;
            if (image != null && image.width == w && image.height == h) return image;
            // The gray image is always looked up unsteered.
            var map = table(0);
            byte[] mapped = new byte[raw.gray.Length];
            // The gray map is applied to raw samples, so interpolation blends levels that are
            // already mapped.
            byte[] lut = grayMap != null ? grayMap.table : new SCGrayMap(null).table;
            for (int i = 0; i < mapped.Length; i++) mapped[i] = lut[raw.gray[i]];
            // raw.gray is line-major: sample s of line l is at l * sampleCount + s.
            int stride = raw.sampleCount;
            // Limits are the smaller of what the data holds and what the mode shows, so a shorter
            // frame or a usingSample limit keeps every index inside the data.
            float maxLine = Math.Min(raw.lineCount, mode.lineCount) - 1;
            float maxSample = Math.Min(raw.sampleCount, mode.shownSamples) - 1;
            byte[] pixels = new byte[w * h];
            for (int i = 0; i < pixels.Length; i++)
            {
                float l = map.line[i], s = map.sample[i];
                // Pixels outside the scan keep 0 (black); the negated test also drops the NaN that
                // toRaw gives near the apex under steer.
                if (!(l >= 0 && l <= maxLine && s >= 0 && s <= maxSample)) continue;
                int l0 = (int)l, s0 = (int)s;
                // At the last line or sample the neighbour is the sample itself, so reads stay at
                // the edge.
                int l1 = l0 < maxLine ? l0 + 1 : l0, s1 = s0 < maxSample ? s0 + 1 : s0;
                float fl = l - l0, fs = s - s0;
                float v0 = mapped[l0 * stride + s0] + (mapped[l0 * stride + s1] - mapped[l0 * stride + s0]) * fs;
                float v1 = mapped[l1 * stride + s0] + (mapped[l1 * stride + s1] - mapped[l1 * stride + s0]) * fs;
                // Bilinear: samples 10 and 20 with fs = 0.25 give 12.5 along the line, then the
                // same blend runs across lines; adding 0.5 rounds the result.
                pixels[i] = (byte)(v0 + (v1 - v0) * fl + 0.5f);
            }
            // Kept until a later call asks for another size.
            grayImage = new SCGrayImage { pixels = pixels, width = w, height = h };
            return grayImage;
        }

        /// <summary>
        /// The gray image with the signed flow in its box: toward the probe red to yellow, away blue to cyan.
        /// </summary>
        public NKImageMetaBGRA getFlowImage()
        {
            if (raw == null || raw.flow == null) return null;
            // Rebuilt only when the image size changes, since raw is fixed for this instance.
            if (flowImage == null || flowImage.Width != imageWidth || flowImage.Height != imageHeight)
                flowImage = overlay(i => raw.flow[i] == 0 ? -1 : flowColor(raw.flow[i]));
            return flowImage;
        }

        /// <summary>
        /// The gray image with the power in its box, dark red to yellow.
        /// </summary>
        public NKImageMetaBGRA getPowerImage()
        {
            if (raw == null || raw.power == null) return null;
            if (powerImage == null || powerImage.Width != imageWidth || powerImage.Height != imageHeight)
                powerImage = overlay(i => raw.power[i] == 0 ? -1 : powerColor(raw.power[i]));
            return powerImage;
        }

        private NKImageMetaBGRA overlay(Func<int, int> colorAt)
        {
            var gray = getGrayImage();
            var image = SCPseudoColor.convert(gray, 0);
            // Box data uses the frame's steer, while the gray underneath stays unsteered.
            var map = table(raw.steerDegree);
            int boxSamples = raw.sampleEnd - raw.sampleStart + 1;
            int count = raw.flow != null ? raw.flow.Length : raw.power.Length;
            for (int i = 0; i < gray.pixels.Length; i++)
            {
                // Adding 0.5 picks the nearest box cell: a pixel at lineStart - 0.4 still falls in
                // cell 0.
                float l = map.line[i] - raw.lineStart + 0.5f, s = map.sample[i] - raw.sampleStart + 0.5f;
                if (!(l >= 0 && l < raw.lineEnd - raw.lineStart + 1 && s >= 0 && s < boxSamples)) continue;
                int k = (int)l * boxSamples + (int)s;
                // Cells past the end of the data are skipped.
                if (k >= count) continue;
                int c = colorAt(k);
                // -1 means no colour: zero values leave the gray pixel showing.
                if (c < 0) continue;
                image.Pixels[i * 4] = (byte)c;
                image.Pixels[i * 4 + 1] = (byte)(c >> 8);
                image.Pixels[i * 4 + 2] = (byte)(c >> 16);
            }
            return image;
        }

        private static int flowColor(int v)
        {
            // k = min(255, 2|v|) and green = k²/510, which reaches at most 127. For example, v =
            // 60 gives red 120 and green 28, and v = -60 gives the same values in blue.
            int k = Math.Min(255, Math.Abs(v) * 2), g = k * k / 510;
            // Packed as 0xRRGGBB; callers write the low byte first, as the B, G, R order of the
            // pixel.
            return v > 0 ? (k << 16) | (g << 8) : (g << 8) | k;
        }

        private static int powerColor(int p)
        {
            // p = 0 gives red 128 with no green; p = 255 gives red 255 and green 255.
            return ((128 + p / 2) << 16) | ((p * p / 255) << 8);
        }

        public SCGrayImage getGrayBar()
        {
            var bar = new SCGrayImage { pixels = new byte[16 * 256], width = 16, height = 256 };
            // Row 0 is white, and each row is one level darker, down to black at row 255.
            for (int i = 0; i < bar.pixels.Length; i++) bar.pixels[i] = (byte)(255 - i / 16);
            return bar;
        }

        public NKImageMetaBGRA getFlowBar()
        {
            // The top row is +127 (red), row 127 is 0 (black) and the bottom row is -128 (blue).
            return colorBar(row => flowColor(127 - row));
        }

        public NKImageMetaBGRA getPowerBar()
        {
            // Runs from yellow at the top to dark red at the bottom.
            return colorBar(row => powerColor(255 - row));
        }

        private static NKImageMetaBGRA colorBar(Func<int, int> colorOfRow)
        {
            var bar = new NKImageMetaBGRA(new byte[16 * 256 * 4], 16, 256);
            for (int i = 0; i < 16 * 256; i++)
            {
                int c = colorOfRow(i / 16);
                bar.Pixels[i * 4] = (byte)c;
                bar.Pixels[i * 4 + 1] = (byte)(c >> 8);
                bar.Pixels[i * 4 + 2] = (byte)(c >> 16);
                bar.Pixels[i * 4 + 3] = 255;
            }
            return bar;
        }

        /// <summary>
        /// Raw (line, sample) of every image pixel's centre for one steer, kept for the last few
        /// geometries and sizes so that converting a frame is a table lookup.
        /// </summary>
        private class MapTable
        {
            internal SCScanMode mode;
            internal double destWidth, destHeight, steer;
            internal float[] line, sample;
        }

        /// <summary>
        /// Shared by all instances, most recent first, holding at most four tables.
        /// </summary>
        private static readonly List<MapTable> tables = new List<MapTable>();

        private MapTable table(double steer)
        {
            // The lock covers only the lookup and the insert; the table itself is built outside
            // it.
            lock (tables)
            {
                foreach (var m in tables)
                    if (m.mode.sameAs(mode) && m.destWidth == destWidth && m.destHeight == destHeight && m.steer == steer)
                        return m;
            }
            int w = imageWidth, h = imageHeight;
            var made = new MapTable
            {
                mode = mode, destWidth = destWidth, destHeight = destHeight, steer = steer,
                line = new float[w * h], sample = new float[w * h]
            };
            // Works on pixel centres: ex and ey scale image pixels back to destination units.
            double ex = destWidth / w, ey = destHeight / h, t = steer * Math.PI / 180;
            for (int j = 0; j < h; j++)
                for (int i = 0; i < w; i++)
                {
                    double line, sample;
                    toRaw((i + 0.5) * ex, (j + 0.5) * ey, t, out line, out sample);
                    made.line[j * w + i] = (float)line;
                    made.sample[j * w + i] = (float)sample;
                }
            lock (tables)
            {
                tables.Insert(0, made);
                // Drops the oldest table once there are more than four.
                if (tables.Count > 4) tables.RemoveAt(4);
            }
            return made;
        }
    }
}
