/*
 * Connects the simulated SL-6P through EVRELIOManager and gives NKIxlaRio identity calibration
 * arrays. It then parses magnetic frames until geomagnetic calibration reports Ready.
 * NextSensorData pulls frames off the observer's queue, skips those that are not magnetic, and
 * fails if none arrives within 5 s. The manager is stopped before the test, so the probe connects
 * fresh, and stopped again afterwards, with the observer deregistered.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IxlaRio;
using TorriLin.EVRELIOImages;
using TorriLin.EVRELIOInterfaces;
using TorriLin.OldUSKit;
using Xunit;
using static Tests.ProbeObserver;

namespace Tests
{
    /// <summary>
    /// Needle guidance through the simulated SL-6P, as the program's viewer feeds NKIxlaRio.
    /// </summary>
    [Collection("NKIxlaRio")]
    public class NeedleTests
    {
        private static List<double> NextSensorData(ProbeObserver observer)
        {
            EVRELIORawImage image;
            // Frames of other kinds are dropped. TryTake waits up to 5000 ms for each one.
            do
            {
                Assert.True(observer.Frames.TryTake(out image, 5000));
            }
            while (!(image is EVRELIOMagneticImage));
            return ((EVRELIOMagneticImage)image).MagneticSensorData;
        }

        [Fact]
        public void GeomagneticCalibrationOnTheSimulatedProbeReachesReady()
        {
            ProbeObserver observer = new ProbeObserver();
            EVRELIOManager manager = EVRELIOManager.GetInstance(observer);
            // A probe left connected earlier is dropped first, so the wait below sees the named
            // probe connect again.
            manager.StopMonitoring();
            WaitFor(() => manager.GetCurrentProbe() == null);
            manager.StartMonitoring("SL-6P", false);
            try
            {
                WaitFor(() => manager.GetCurrentProbe()?.ProbeSSID == "SL-6P 5E6F7A8B");

                // Calibration arrays of the right sizes: no hard or soft iron, two layers of 2 x 4 sensors.
                double[] positions = new double[144];
                for (int s = 0; s < 16; s++)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        positions[9 * s + 3 * i] = 11 * (s / 4 % 2);
                        positions[9 * s + 3 * i + 1] = -12 * (s % 4);
                        positions[9 * s + 3 * i + 2] = s < 8 ? 0 : -11;
                    }
                }
                // There are 12 values for each of the 16 sensors. Indexes 3, 7 and 11 of each
                // group are the matrix diagonal, so every sensor gets zero offsets and an identity
                // matrix.
                NKIxlaRio.InsideParas = Enumerable.Range(0, 192).Select(i => i % 12 == 3 || i % 12 == 7 || i % 12 == 11 ? 1.0 : 0).ToArray();
                NKIxlaRio.Positions = positions;
                // Three zero angles per sensor.
                NKIxlaRio.Rotations = new double[48];

                // The first 10 s after connecting the probe is held still with no needle near.
                NKIxlaRio needle = NKIxlaRio.GetInstance();
                needle.EnableGeomagneticFieldCalibration();
                // Stops as soon as Ready is reached. The bound allows one frame beyond
                // MaxCalibrationCount before the assert decides.
                for (int n = 0; n <= NKIxlaRio.MaxCalibrationCount && needle.CurrentNeedleState != Geomagnetic.Ready; n++)
                {
                    needle.Parse(NextSensorData(observer));
                }
                Assert.Equal(Geomagnetic.Ready, needle.CurrentNeedleState);
                // Calibration keeps exactly MaxCalibrationCount frames.
                Assert.Equal(NKIxlaRio.MaxCalibrationCount, NKIxlaRio.CalibrationSensorValuesList.Count);

                // Ready: a still frame less the recorded earth field leaves about nothing.
                needle.Parse(NextSensorData(observer));
                Assert.Equal(8, CalculateNeedleDLL.NeedleLocation.Length);
                // With the probe still, each calibrated value has to be under 1 in magnitude.
                Assert.All(CalculateNeedleDLL.CurrentCalibratedSensorParams, v => Assert.True(Math.Abs(v) < 1, v.ToString()));
            }
            finally
            {
                manager.StopMonitoring();
                WaitFor(() => manager.GetCurrentProbe() == null);
                // Deregistering stops the manager from feeding frames to this observer's queue.
                manager.DeregisteObserver(observer);
            }
        }
    }
}
