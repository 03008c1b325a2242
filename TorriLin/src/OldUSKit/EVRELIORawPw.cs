/*
 * Carries one PW capture: data, audio and wave buffers, steer, line and sample positions, gain,
 * angle, focus, PRF and f0. GenerateBy copies the values from a USRawPw and maps its focus index
 * through the color parameter table, leaving PRF and f0 for the caller to set. PrepareAudioData
 * trims the audio buffer by counting non-filler blocks. GetWaveBitmap turns pwWaveData into a
 * Bgra32 bitmap with one column per wave line, smoothed over five lines, shifted to a chosen
 * baseline and, for most baselines, blended across the baseline band.
 */
using System.IO;
using System.Windows.Media.Imaging;
using OldUSKit.OldUSKit;
using USModels;

namespace TorriLin.OldUSKit
{
    public class EVRELIORawPw
    {
        public static EVRELIORawPw GenerateBy(USRawPw rawPw, IMAGING_COLOR_PARAMETER colorParameter)
        {
            EVRELIORawPw evrelioRawPw = new EVRELIORawPw();
            evrelioRawPw.pwData = rawPw.pwData;
            evrelioRawPw.steerDegree = rawPw.steerDegree;
            evrelioRawPw.linePos = rawPw.linePos;
            evrelioRawPw.sampleStart = rawPw.sampleStart;
            evrelioRawPw.sampleEnd = rawPw.sampleEnd;
            evrelioRawPw.sampleVolume = rawPw.sampleVolume;
            evrelioRawPw.angle = rawPw.angle;
            evrelioRawPw.gain = rawPw.gain;
            // rawPw.focusPos is an index into colorParameter.focusPos; the looked-up value,
            // truncated to int, is what gets stored, so an index outside that table throws.
            evrelioRawPw.focusPos = (int)colorParameter.focusPos[rawPw.focusPos];
            evrelioRawPw.audioSampleRate = rawPw.audioSampleRate;
            evrelioRawPw.pwAudioData = rawPw.pwAudioData;
            evrelioRawPw.pwWaveData = rawPw.pwWaveData;
            evrelioRawPw.pwLineCount = rawPw.pwLineCount;
            evrelioRawPw.pwLineLength = rawPw.pwLineLength;
            // PRF and f0 are not set here and stay 0 until assigned, and SUSPWImage.GetVelocity
            // reads both.
            return evrelioRawPw;
        }

        public byte[] pwData;
        public int steerDegree;
        public int linePos;
        public int sampleStart;
        public int sampleEnd;
        public int sampleVolume { get; set; }
        public int angle;
        public int gain;
        public int focusPos;
        public int audioSampleRate;
        public byte[] pwAudioData;
        public byte[] pwWaveData;
        public int pwLineCount;
        public int pwLineLength;
        public int PRF;
        public double f0 { get; set; }
        public void PrepareAudioData(byte[] rawAudioData)
        {
            // Checks the first 16 bytes of each of eight 512-byte blocks; a block counts unless
            // all 16 are 255. The input therefore needs at least 3600 bytes.
            int samples = 0;
            for (int j = 0; j < 8; j++)
            {
                bool isAll255 = true;
                for (int i = 0; i < 16; i++)
                {
                    if (rawAudioData[j * 512 + i] != 255)
                    {
                        isAll255 = false;
                        break;
                    }
                }
                if(!isAll255)
                {
                    samples++;
                }
            }

            // Only the count matters: the first samples*512 bytes are kept as they are, so with
            // blocks 0 and 3 counting, bytes 0 to 1023 are kept; with all eight counting the
            // result is 4096 bytes, and with none it is empty.
            pwAudioData = new byte[samples*512];
            for (int i = 0; i < pwAudioData.Length; i++)
            {
                pwAudioData[i] = rawAudioData[i];
            }
        }
        public BitmapSource GetWaveBitmap(int baseLineIndex)
        {
            // 0 is treated as 4, and baseLine = 32*index - 1, so indices 1 to 4 give rows 31, 63,
            // 95 and 127.
            if (baseLineIndex == 0)
            {
                baseLineIndex = 4;
            }
            // Lookup table read as consecutive R, G, B triples, one triple per smoothed intensity
            // from 0 to 251.
            int[] colors = new int[]
                {
                    1, 1, 1, 1, 0, 0, 1, 0, 0, 2, 1, 0, 3, 1, 0, 4, 2, 1, 5, 2, 1, 6, 2, 1, 7, 2, 1, 8, 3, 2, 8
                    , 3, 2, 9, 4, 2, 10, 4, 2, 12, 5, 2, 12, 5, 2, 13, 6, 3, 14, 6, 3, 15, 7, 3, 15, 7, 3, 16,
                    7, 4, 17, 8, 4, 19, 9, 4, 20, 9, 4, 21, 10, 5, 21, 10, 5, 22, 10, 5, 23, 11, 5, 25, 12, 6
                    , 25, 12, 6, 26, 12, 6, 27, 12, 6, 28, 13, 7, 29, 14, 7, 31, 15, 7, 32, 15, 7, 33, 16, 8
                    , 33, 16, 8, 34, 17, 8, 35, 17, 8, 37, 18, 9, 38, 18, 9, 39, 19, 9, 40, 19, 9, 42, 20, 10
                    , 43, 21, 10, 44, 22, 11, 44, 22, 11, 45, 22, 11, 46, 23, 11, 48, 24, 12, 49, 24, 12
                    , 50, 25, 12, 51, 25, 12, 52, 26, 13, 53, 27, 13, 55, 28, 14, 56, 28, 14, 57, 29, 14, 58
                    , 30, 14, 60, 31, 15, 61, 31, 15, 62, 32, 15, 63, 32, 15, 65, 33, 16, 66, 34, 16, 67, 35
                    , 17, 68, 35, 17, 69, 36, 17, 70, 37, 17, 72, 38, 18, 73, 38, 18, 74, 39, 19, 75, 40, 19
                    , 77, 41, 19, 78, 41, 19, 79, 42, 20, 80, 43, 20, 81, 44, 21, 82, 44, 21, 84, 45, 21, 85, 46
                    , 21, 86, 47, 22, 88, 48, 22, 90, 49, 23, 91, 49, 23, 92, 50, 24, 93, 51, 24, 95, 52, 24, 96
                    , 53, 24, 97, 54, 25, 98, 54, 25, 99, 55, 26, 101, 56, 26, 103, 58, 27, 104, 58, 27, 105, 59
                    , 27, 106, 60, 27, 108, 61, 28, 109, 61, 28, 110, 62, 29, 112, 63, 29, 114, 65, 30, 115, 66
                    , 30, 116, 67, 30, 118, 68, 30, 120, 69, 31, 121, 70, 31, 122, 71, 32, 123, 72, 32, 125, 73
                    , 33, 126, 74, 33, 128, 75, 34, 129, 76, 34, 131, 77, 34, 132, 78, 34, 134, 79, 35, 135, 80
                    , 35, 137, 81, 36, 138, 82, 36, 140, 84, 37, 141, 85, 37, 143, 86, 38, 144, 87, 38, 146, 88
                    , 39, 147, 89, 39, 149, 90, 40, 150, 91, 40, 152, 93, 41, 153, 94, 41, 155, 95, 41, 156, 96
                    , 41, 158, 98, 42, 159, 98, 42, 161, 99, 43, 162, 100, 43, 164, 102, 44, 165, 103, 44, 167, 104
                    , 45, 168, 105, 45, 170, 107, 46, 171, 108, 46, 173, 109, 47, 174, 110, 47, 176, 112, 48, 177
                    , 113, 48, 179, 114, 49, 180, 115, 49, 182, 117, 50, 183, 118, 50, 185, 119, 50, 186, 120, 50
                    , 187, 121, 51, 189, 122, 51, 191, 124, 52, 192, 125, 52, 193, 126, 53, 195, 127, 53, 197, 129
                    , 54, 198, 130, 54, 199, 131, 55, 200, 132, 55, 202, 133, 55, 203, 134, 55, 204, 135, 56, 206
                    , 136, 56, 208, 138, 57, 209, 139, 57, 210, 140, 58, 211, 141, 58, 213, 142, 59, 214, 143, 59
                    , 215, 145, 60, 215, 146, 61, 216, 147, 63, 216, 149, 65, 217, 151, 68, 217, 152, 69, 218, 153
                    , 71, 218, 154, 73, 219, 156, 75, 219, 157, 76, 220, 158, 78, 220, 159, 80, 221, 160, 82, 221
                    , 161, 83, 222, 163, 85, 222, 164, 87, 222, 165, 89, 222, 166, 90, 223, 168, 92, 223, 169, 94
                    , 224, 170, 96, 224, 171, 97, 225, 173, 99, 225, 174, 101, 226, 175, 103, 226, 176, 105, 227
                    , 177, 107, 227, 178, 108, 228, 180, 110, 228, 181, 112, 229, 182, 114, 229, 183, 116, 229, 184
                    , 118, 229, 185, 120, 230, 187, 122, 230, 188, 123, 231, 189, 125, 231, 190, 127, 232, 192, 129
                    , 232, 192, 130, 233, 193, 131, 233, 194, 133, 233, 195, 135, 233, 196, 137, 234, 197, 139, 234
                    , 198, 141, 235, 200, 143, 235, 201, 145, 236, 202, 147, 236, 202, 148, 236, 203, 149, 236, 204
                    , 151, 237, 205, 153, 237, 206, 155, 238, 208, 157, 238, 209, 159, 239, 210, 161, 239, 210, 162
                    , 240, 211, 163, 240, 212, 165, 240, 213, 167, 240, 214, 168, 241, 215, 169, 241, 216, 171, 242
                    , 217, 173, 242, 218, 175, 243, 219, 177, 243, 219, 178, 243, 220, 179, 243, 221, 181, 244, 222
                    , 183, 244, 222, 184, 244, 223, 185, 244, 224, 187, 245, 226, 189, 245, 226, 190, 246, 227, 191
                    , 246, 228, 193, 247, 229, 196, 247, 229, 197, 247, 230, 198, 247, 231, 200, 248, 232, 202, 248
                    , 232, 203, 248, 232, 203
                };
            int lineLenth = PWGenerator.LINE_LENGTH;
            // Each wave line becomes one bitmap column, so the bitmap is frameCount wide and
            // lineLenth tall; the index arithmetic below steps by 128 bytes per line.
            int frameCount = this.pwWaveData.Length / lineLenth;
            int[] colorValues = new int[frameCount * lineLenth];
            int baseLine = 32 * baseLineIndex - 1;
            // Stops five lines early because the smoothing reads four lines ahead; the last five
            // columns stay 0, which is fully transparent in Bgra32.
            for (int line = 0; line < frameCount - 5; line++)
            {
                for (int i = 0; i < lineLenth; i++)
                {
                    int index = line * 128 + i;
                    // Weights 21, 63, 84, 63 and 21 sum to 252, so dividing by 256 keeps the
                    // result in 0..251 and inside the color table; five bytes of 200 give
                    // 50400/256 = 196.
                    int average = (21 * (this.pwWaveData[index] & 0xff)
                            + 63 * (this.pwWaveData[index + 128] & 0xff)
                            + 84 * (this.pwWaveData[index + 256] & 0xff)
                            + 63 * (this.pwWaveData[index + 384] & 0xff)
                            + 21 * (this.pwWaveData[index + 512] & 0xff)) / 256;
                    int rgb = 0;
                    // Packed as 0xAARRGGBB with alpha forced to 255; on a little-endian machine
                    // the bytes of the int lie in the B, G, R, A order Bgra32 expects.
                    rgb |= (colors[average * 3] << 16)
                        + (colors[average * 3 + 1] << 8)
                        + (colors[average * 3 + 2]);
                    rgb = rgb | unchecked((int)0xFF000000);
                    int yp = 0;
                    // Rotates sample rows around the baseline and flips them vertically: with
                    // baseLine 63, sample 64 lands on row 126, sample 63 on row 0 and sample 0 on
                    // row 63; with baseLine 127, sample i goes to row 127 - i.
                    if (i > baseLine)
                    {
                        yp = i - baseLine;
                    }
                    else
                    {
                        yp = i + 127 - baseLine;
                    }
                    int xLine = 127 - yp;
                    // Transposes into row-major order: row xLine, column line.
                    int index2 = xLine * frameCount + line;

                    colorValues[index2] = rgb;
                }
            }

            // Row of the baseline band: baseLine 127 gives 0, mapped to 64 and then 63; baseLine
            // 31 gives 95; baseLine 95 gives 31; baseLine 63 gives 64, mapped to 128 and then 127,
            // which skips the blending.
            int yLine = 127 - baseLine;
            if (yLine == 64)
            {
                yLine = 128;
            }
            if (yLine == 0)
            {
                yLine = 64;
            }
            yLine--;
            if (yLine != 127)
            {
                for (int Y = 0; Y < frameCount - 5; Y++)
                {
                    // Rewrites rows yLine-1 to yLine+2 in columns Y to Y+2, setting each channel
                    // to the mean of the pixel five rows above and the pixel five rows below; for
                    // yLine 63 that reads rows 57 to 70.
                    for (int i = -1; i < 3; i++)
                    {
                        int index1 = (yLine + i) * frameCount + Y;
                        int index2 = (yLine + i - 5) * frameCount + Y;
                        int index3 = (yLine + i + 5) * frameCount + Y;
                        int[] above = new int[3];
                        int[] below = new int[3];
                        for (int j = 0; j < 3; j++)
                        {
                            above[j] = colorValues[index2 + j];
                            below[j] = colorValues[index3 + j];
                            int a1 = ((above[j] >> 24) & 0x000000ff);
                            int r1 = ((above[j] >> 16) & 0x000000ff);
                            int g1 = ((above[j] >> 8) & 0x000000ff);
                            int b1 = ((above[j]) & 0x000000ff);
                            int a2 = ((below[j] >> 24) & 0x000000ff);
                            int r2 = ((below[j] >> 16) & 0x000000ff);
                            int g2 = ((below[j] >> 8) & 0x000000ff);
                            int b2 = ((below[j]) & 0x000000ff);
                            colorValues[index1 + j] = (((a1 + a2) / 2) << 24)
                                    | (((r1 + r2) / 2) << 16)
                                    | (((g1 + g2) / 2) << 8) | ((b1 + b2) / 2);
                        }
                    }
                }
            }

            // Stride in bytes is frameCount*4 for 32-bit pixels, for example 1200 for 300 columns;
            // the int array is passed directly as pixel data at 96 dpi.
            int pixelLenth = (frameCount * System.Windows.Media.PixelFormats.Bgra32.BitsPerPixel + 7) / 8;
            BitmapSource source = BitmapSource.Create(frameCount, lineLenth, 96, 96,
                System.Windows.Media.PixelFormats.Bgra32, null, colorValues, pixelLenth);
            return source;
        }
    }
}
