// Part of the simulated NewKit probe (see NKMonitor.cs): the blood flow of the phantom and the PW
// Doppler data computed from it. The vessel crosses the image at 40 mm depth, sloping down to the
// right by 15 degrees, 4 mm in radius; blood runs along it to the right with a parabolic profile,
// its speed pulsing with a heart rate of 72 a minute (peak 600 mm/s at systole, a fifth of that in
// diastole). Colour, power and PW all read this one flow, so they pulse together.
using System;
using System.Linq;

namespace NewKit.NewKit
{
    internal static class NKDoppler
    {
        internal const double VesselZ = 40, VesselR = 4, HeartRate = 72;
        /// <summary>Peak flow speed in the vessel, mm/s.</summary>
        private const double VesselSpeed = 600;
        private static readonly double Tilt = 15 * Math.PI / 180;

        /// <summary>Distance from the vessel's axis over its radius, signed, at (x, z) mm.</summary>
        internal static double Across(double x, double z)
        {
            return ((z - VesselZ) * Math.Cos(Tilt) - x * Math.Sin(Tilt)) / VesselR;
        }

        /// <summary>Flow speed as a share of its peak at a time, seconds: systole early in each beat.</summary>
        internal static double Pulse(double seconds)
        {
            double p = seconds * HeartRate / 60 % 1;
            return 0.2 + 0.8 * Math.Exp(-Math.Pow((p - 0.15) / 0.07, 2)) + 0.15 * Math.Exp(-Math.Pow((p - 0.42) / 0.06, 2));
        }

        /// <summary>Speed (mm/s) that reaches the Nyquist limit: c * PRF / (4 f0), c = 1540 m/s, f0 in MHz.</summary>
        internal static double Nyquist(int prf, double f0)
        {
            return 1540000.0 * prf / (4 * f0 * 1e6);
        }

        /// <summary>
        /// Speed (mm/s, at peak pulse) of the blood toward the probe at a sample of a line whose
        /// beam is steered by steerDegree (positive to the right); 0 outside the vessel.
        /// </summary>
        internal static double Toward(NKBData b, double line, double sample, double steerDegree)
        {
            double a = NKFrameMaker.Theta(b, line), t = steerDegree * Math.PI / 180;
            double d = sample * b.nominalDepth / b.samplePerLine;
            double across = Across(b.deadRadius * Math.Sin(a) + d * Math.Sin(a + t), b.deadRadius * Math.Cos(a) + d * Math.Cos(a + t) - b.deadRadius);
            if (Math.Abs(across) >= 1)
                return 0;
            // The flow runs along (cos tilt, sin tilt); the beam points away from the probe along (sin, cos).
            return -VesselSpeed * (1 - across * across) * Math.Sin(a + t + Tilt);
        }
    }

    /// <summary>
    /// The PW stream of one connection. Spectrum: PRF / 8 lines a second, each 128 power bins in
    /// FFT order (bin 0 no shift, 1..63 toward the probe, 64..127 away, -64..-1), bin k at k / 64
    /// of the Nyquist speed, so faster flow wraps round (aliasing); sent 96 lines a frame (12288
    /// bytes), the lines not used filled with 0xFF, at most 96 new lines. Sound: 16-bit stereo at the PRF,
    /// flow toward the probe on the left, away on the right.
    /// </summary>
    internal class NKPWMaker
    {
        private const int Bins = 128, Scatterers = 16, FrameLines = 96;
        private readonly Random random = new Random();
        private readonly double[] phases = new double[Scatterers];
        private readonly double[] amplitudes;
        private DateTime last;
        private double lineCarry, soundCarry;

        internal NKPWMaker()
        {
            amplitudes = Enumerable.Range(0, Scatterers).Select(k => Math.Sqrt(-2 * Math.Log(1 - random.NextDouble()))).ToArray();
        }

        internal NKPWData MakePWData(NKDriver driver, NKBData b, DateTime time)
        {
            var volume = (NKPWVolumeControl)driver.controlForKey("PW_VOLUME");
            var steer = (NKPWSteerControl)driver.controlForKey("PW_STEER");
            NKPWData data = MakePWData(b, volume.line(), volume.startPoint(), volume.endPoint(), steer.steerForIndex(steer.steerIndex()),
                ((NKPWPRFControl)driver.controlForKey("PW_PRF")).prf(), ((NKPWGainControl)driver.controlForKey("PW_GAIN")).gain(),
                ((NKPWDynamicRangeControl)driver.controlForKey("PW_DYNAMIC_RANGE")).dynamicRange(), ((NKPWF0Control)driver.controlForKey("PW_F0")).F0(), time);
            data.VolumeIndex = volume.volumeIndex();
            data.volumeInMM = volume.volumeInMMForIndex(volume.volumeIndex());
            data.focuses = new[] { ((NKPWFocusControl)driver.controlForKey("PW_FOCUS")).focusDepth() };
            return data;
        }

        /// <summary>The spectrum and sound since the last call at the gate on line, samples start..end; a spectrum line every pulsesPerLine pulses.</summary>
        internal NKPWData MakePWData(NKBData b, int line, int start, int end, double steerDegree, int prf, int gain, int dynamicRange, double f0, DateTime time, int pulsesPerLine = 8)
        {
            double seconds = last == default(DateTime) ? 0.05 : Math.Min(0.2, (time - last).TotalSeconds);
            last = time;
            double now = time.TimeOfDay.TotalSeconds;

            // Shift at peak pulse, as a share of the Nyquist limit, every quarter sample of the gate.
            double nyquist = NKDoppler.Nyquist(prf, f0);
            int points = (end - start) * 4 + 1;
            double[] shares = Enumerable.Range(0, points).Select(k => NKDoppler.Toward(b, line, start + k / 4.0, steerDegree) / nyquist).ToArray();

            double lineRate = prf / (double)pulsesPerLine;
            lineCarry += seconds * lineRate;
            int lines = Math.Min(FrameLines, (int)lineCarry);
            lineCarry -= (int)lineCarry;
            byte[] wave = Enumerable.Repeat((byte)0xFF, FrameLines * Bins).ToArray();
            for (int l = 0; l < lines; l++)
            {
                double pulse = NKDoppler.Pulse(now - (lines - 1 - l) / lineRate);
                var power = new double[Bins];
                foreach (double share in shares.Where(v => v != 0))
                {
                    // Each point broadens into a Gaussian of 1.5 bins.
                    double centre = share * pulse * Bins / 2;
                    int nearest = (int)Math.Round(centre);
                    for (int d = -5; d <= 5; d++)
                        power[((nearest + d) % Bins + Bins) % Bins] += 0.3 * Math.Exp(-Math.Pow(nearest + d - centre, 2) / 4.5) / points;
                }
                for (int k = 0; k < Bins; k++)
                {
                    // Speckle of the Doppler signal and the noise floor, then gain and dynamic range.
                    double s = (power[k] + 1e-5) * -Math.Log(1 - random.NextDouble());
                    double db = 10 * Math.Log10(s) + (gain - 80) * 0.5;
                    wave[l * Bins + k] = (byte)Math.Max(0, Math.Min(254, 255 * (1 + db / dynamicRange)));
                }
            }

            soundCarry += seconds * prf;
            int sounds = (int)soundCarry;
            soundCarry -= sounds;
            double[] scatterers = Enumerable.Range(0, Scatterers).Select(k => shares[k * (points - 1) / (Scatterers - 1)]).ToArray();
            var audio = new byte[sounds * 4];
            for (int n = 0; n < sounds; n++)
            {
                double pulse = NKDoppler.Pulse(now - (sounds - 1 - n) / (double)prf);
                double left = 0, right = 0;
                for (int k = 0; k < Scatterers; k++)
                {
                    if (scatterers[k] == 0)
                        continue;
                    // A shift of share * PRF / 2 turns the phase by pi * share each pulse.
                    double share = scatterers[k] * pulse;
                    phases[k] = (phases[k] + Math.PI * share) % (2 * Math.PI);
                    double signal = amplitudes[k] * Math.Cos(phases[k]);
                    if (share - 2 * Math.Floor((share + 1) / 2) >= 0)
                        left += signal;
                    else
                        right += signal;
                }
                double volumeScale = 2500.0 * gain / 80 / Math.Sqrt(Scatterers);
                WriteSample(audio, 4 * n, left * volumeScale + (random.NextDouble() - 0.5) * gain);
                WriteSample(audio, 4 * n + 2, right * volumeScale + (random.NextDouble() - 0.5) * gain);
            }

            return new NKPWData
            {
                rawData = (byte[])wave.Clone(),
                line = line,
                sampleStart = start,
                sampleEnd = end,
                steerDegree = steerDegree,
                gain = gain,
                PRF = prf,
                f0 = f0,
                audioSampleRate = prf,
                audioData = audio,
                waveData = wave,
                waveSampleRate = (int)lineRate
            };
        }

        private static void WriteSample(byte[] audio, int at, double value)
        {
            short sample = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, value));
            audio[at] = (byte)sample;
            audio[at + 1] = (byte)(sample >> 8);
        }
    }
}
