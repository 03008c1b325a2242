using TorriLin.OldUSKit;

namespace FenvoDex
{
    public partial class USPWViewer
    {
        /// <summary>
        /// Shows a PW frame: what every PW viewer shows (ShowPWFrame), the gate overlay with the
        /// velocity scale (DrawContainerLine) and the PRF and gate labels.
        /// Before the viewer has a size the frame is kept and USViewer_Loaded shows it.
        /// </summary>
        public override void SetRawImage(EVRELIORawImage rawImage)
        {
            if (!ReadyToShow(rawImage, CanvasImage))
            {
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
            ShowPWFrame(pw, pw.rawPW, pw.BaseLineIndex, pw.RawHeader.AdaptFocus, PWDsc, ref oldScale, ref oldFocuses);
            DrawContainerLine(pw);
            PWLabel.Content = "PRF: " + (pw.rawPW.PRF / 1000.0) + "K";
            VolumeLabel.Content = "SV: " + pw.rawPW.sampleVolume;
        }
    }
}
