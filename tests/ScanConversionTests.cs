/*
 * Checks the scan converter that SCStudio sets up for a convex and a nearly flat linear mode. The
 * tests cover four things: dscMap and reDscMap, plain and steered, undo each other; mmPerPixel
 * matches the depth shown; a converted frame has its reflector at the pixel dscMap gives, after
 * the gray map; and the pseudo-color palettes. The shared studio is set up again before each use.
 */
using System;
using System.Linq;
using ScanConversion.ScanConversionPackage;
using USModels;
using Xunit;

namespace Tests
{
    public class ScanConversionTests
    {
        // 60 mm convex radius over 60 degrees; 38 mm wide linear array; 10 MHz gives 0.078 mm/sample.
        private static SCScanMode Convex(int usingSample = 512) =>
            SCScanModeFactory.makeScanModeWithDeadRadius(60, Math.PI / 3, 10000000, 128, 512, usingSample);
        private static SCScanMode Linear() =>
            SCScanModeFactory.makeScanModeWithDeadRadius(1000, 0.038, 10000000, 128, 512, 512);

        [Fact]
        public void DscMapAndReDscMapAreInverseForConvexAndLinear()
        {
            foreach (var mode in new[] { Convex(), Linear() })
            {
                SCSpirit spirit = SCStudio.sharedInstance().setup(mode, new SCGrayMap(null));
                spirit.setDestSize(800, 600);
                Assert.True(spirit.dscMap(new SCPoint(0, 200), 0).x < spirit.dscMap(new SCPoint(127, 200), 0).x);
                // Two corners and a fractional point each make the trip to the image and back,
                // plain and with a 10 steer, within 6 decimals.
                foreach (var raw in new[] { new SCPoint(0, 0), new SCPoint(127, 511), new SCPoint(40.5, 300.25) })
                {
                    SCPoint back = spirit.reDscMap(spirit.dscMap(raw, 0));
                    Assert.Equal(raw.x, back.x, 6);
                    Assert.Equal(raw.y, back.y, 6);
                    back = spirit.reSteerDscMap(spirit.steerDscMap(raw, 10), 10);
                    Assert.Equal(raw.x, back.x, 6);
                    Assert.Equal(raw.y, back.y, 6);
                }
            }
        }

        [Fact]
        public void MmPerPixelMatchesDepthOverDestinationHeight()
        {
            SCSpirit linear = SCStudio.sharedInstance().setup(Linear(), new SCGrayMap(null));
            linear.setDestSize(800, 400);
            // 512 × 0.078 = 39.936 mm over 400 pixels gives 0.09984 mm per pixel.
            Assert.Equal(512 * 0.078 / 400, linear.mmPerPixel(), 9);

            // Along a convex line, pixels times mmPerPixel give the depth of the samples shown.
            SCSpirit convex = SCStudio.sharedInstance().setup(Convex(400), new SCGrayMap(null));
            convex.setDestSize(800, 600);
            SCPoint skin = convex.dscMap(new SCPoint(20, 0), 0), deep = convex.dscMap(new SCPoint(20, 400), 0);
            double pixels = Math.Sqrt(Math.Pow(deep.x - skin.x, 2) + Math.Pow(deep.y - skin.y, 2));
            Assert.Equal(400 * 0.078, pixels * convex.mmPerPixel(), 6);
        }

        [Fact]
        public void EchoFrameConvertsWithReflectorAtDscMapPixelThroughGrayMap()
        {
            byte[] frame = new byte[128 * 512];
            for (int line = 39; line <= 41; line++)
                for (int sample = 298; sample <= 302; sample++)
                    frame[line * 512 + sample] = 200;
            int[] halve = new int[256];
            // Halving maps the reflector's 200 to 100.
            for (int i = 0; i < 256; i++) halve[i] = i / 2;

            SCStudio studio = SCStudio.sharedInstance();
            studio.setup(Convex(), new SCGrayMap(halve));
            SCSpirit spirit = studio.convert(SCRawDataFactory.makeGrayScaleData(frame, 128, 512));
            spirit.setDestSize(800, 600);
            NKImageMetaBGRA image = SCPseudoColor.convert(spirit.getGrayImage(), 0);

            Assert.Equal(800, image.Width);
            Assert.Equal(600, image.Height);
            SCPoint reflector = spirit.dscMap(new SCPoint(40, 300), 0);
            // The offset times 4 lands on the first byte (B) of the BGRA pixel. Palette 0 leaves
            // the gray level there.
            Assert.Equal(100, image.Pixels[((int)reflector.y * 800 + (int)reflector.x) * 4]);
            SCPoint elsewhere = spirit.dscMap(new SCPoint(90, 100), 0);
            Assert.Equal(0, image.Pixels[((int)elsewhere.y * 800 + (int)elsewhere.x) * 4]);
        }

        [Fact]
        public void PseudoColorPalettesRaiseEachChannelToItsGamma()
        {
            // mid skips 128 rows of 16 pixels at 4 bytes each.
            SCGrayImage bar = SCSpirit.NULL.getGrayBar();
            NKImageMetaBGRA gray = SCPseudoColor.convert(bar, 0), tinted = SCPseudoColor.convert(bar, 5);
            // Row 128 of the bar is level 127; palette 5's gammas are R 1.2, G 0.8, B 1.2, so
            // 255 * (127 / 255)^1.2 = 110 and 255 * (127 / 255)^0.8 = 146 (stored B, G, R).
            int mid = 128 * 16 * 4;
            // Palette 0 keeps the level in all three channels.
            Assert.Equal(new byte[] { 127, 127, 127 }, gray.Pixels.Skip(mid).Take(3));
            Assert.Equal(new byte[] { 110, 146, 110 }, tinted.Pixels.Skip(mid).Take(3));
        }
    }
}
