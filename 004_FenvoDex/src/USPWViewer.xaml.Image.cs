using FenvoDex.ExtensionMethods;
using FenvoDex.Utils;
using System.Windows.Media;
using TorriLin.OldUSKit;
using USModels;

namespace FenvoDex
{
    public partial class USPWViewer
    {
        /// <summary>
        /// Shows a PW frame: the B image with the grey bar and the depth ruler (PW focus), the
        /// spectrum, the gate overlay with the velocity scale (DrawContainerLine) and the labels.
        /// Before the viewer has a size the frame is kept and USViewer_Loaded shows it.
        /// </summary>
        public override void SetRawImage(EVRELIORawImage rawImage)
        {
            if (rawImage == null)
            {
                return;
            }
            generalImage = rawImage;
            if (CanvasImage.ActualWidth <= 0 || CanvasImage.ActualHeight <= 0)
            {
                NeedReloadImage = true;
                return;
            }
            SUSPWImage pw = rawImage as SUSPWImage;
            if (pw == null || pw.rawPW == null)
            {
                return;
            }
            PWImage = pw;
            lineCount = pw.LineCount;
            sampleCount = pw.SampleCount;
            var dsc = PWDsc;
            imageView.Source = dsc.DscImage(pw)?.ToBitmapSource();
            GrayImage.Source = dsc.GetGrayBar()?.ToBitmapSource();
            if (pw.rawPW.pwWaveData != null && pw.rawPW.pwWaveData.Length > 0)
            {
                WaveImage.Source = pw.rawPW.GetWaveBitmap(pw.BaseLineIndex);
            }
            DrawContainerLine(pw);
            // PW sound, as in the duplex viewer: on unless trace sound is on or the service is in B mode.
            if (TraceOpenSound == false && (App.usService == null || App.usService.IsBmMode == false))
            {
                PWThreadHelper.OnPWUpdate(pw.rawPW.pwWaveData);
            }
            double focus = 1000 * pw.RawHeader.AdaptFocus;
            if (oldScale != dsc.M_dbScalePixel || oldFocuses != focus)
            {
                oldScale = dsc.M_dbScalePixel;
                oldFocuses = focus;
                USScaleView.DrawScaleFocus(CanvasRuler, new double[] { focus }, dsc.M_dbScalePixel, Brushes.Lime);
            }
            timeLabel.Text = pw.TimeCap.ToString("yyyy-MM-dd HH:mm:ss");
            gainLabel.Content = string.Format("GN:{0}dB", pw.Gain);
            depthLabel.Content = string.Format("D:{0}mm", pw.GetNominalDepth());
            USParam param = pw.GetUSParam(ProbeMode.PW, pw.Harmonic);
            MILabel.Content = param.MI.ToString("0.0");
            TISLabel.Content = param.TIS.ToString("0.0");
            ENHLabel.Content = "ENH: " + pw.EnhanceLevel;
            DRLabel.Content = "DR: " + pw.DynamicRange;
            FLabel.Content = "F: " + (pw.Harmonic ? "H" : "") + pw.Frequency.ToString("0.0") + " MHz";
            PWLabel.Content = "PRF: " + (pw.rawPW.PRF / 1000.0) + "K";
            GNLabel.Content = "GN: " + pw.rawPW.gain;
            SteerLabel.Content = "Steer: " + pw.rawPW.steerDegree;
            VolumeLabel.Content = "SV: " + pw.rawPW.sampleVolume;
            AngleLabel.Content = "Angle: " + pw.rawPW.angle;
        }
    }
}
