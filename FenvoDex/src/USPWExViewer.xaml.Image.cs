using TorriLin.OldUSKit;

namespace FenvoDex
{
    public partial class USPWExViewer
    {
        /// <summary>
        /// Shows a PW frame: what every PW viewer shows (ShowPWFrame), the gate overlay with the
        /// velocity scale (DrawContainerLine) and the PRF, centre frequency and gate labels.
        /// Before the viewer has a size the frame is kept and USViewer_Loaded shows it.
        /// </summary>
        public override void SetRawImage(EVRELIORawImage rawImage)
        {
            if (!ReadyToShow(rawImage, CanvasImage))
            {
                return;
            }
            SUSPWExImage pw = rawImage as SUSPWExImage;
            if (pw == null || pw.rawPW == null)
            {
                return;
            }
            PWImage = pw;
            lineCount = pw.LineCount;
            sampleCount = pw.SampleCount;
            ShowPWFrame(pw, pw.rawPW, pw.BaseLineIndex, pw.RawHeader.AdaptFocus, PWDsc, ref oldScale, ref oldFocus);
            DrawContainerLine(pw);
            PWLabel.Content = "PW";
            BCF0Label.Content = "CF：" + pw.rawPW.f0.ToString("0.0Mhz");
            VolumeLabel.Content = "SV: " + pw.rawPW.VolumeInMM + "mm";
            PRFLabel.Content = "PRF: " + (pw.rawPW.PRF / 1000.0) + "K";
        }
    }
}
