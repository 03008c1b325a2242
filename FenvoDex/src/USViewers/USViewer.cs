using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FenvoDex.ExtensionMethods;
using FenvoDex.Model;
using FenvoDex.USMainPages;
using FenvoDex.wirelessusg3;
using TorriLin.AbstractOperation;
using TorriLin.OldUSKit;
using USModels;

namespace FenvoDex.USViewers
{
    /// <summary>
    /// What a viewer shows: a saved image (Unknown), live frames, a frozen frame or a replayed one.
    /// </summary>
    public enum ViewerState
    {
        Unknown,
        Live,
        Freeze,
        Replay
    }

    /// <summary>
    /// Base of the imaging viewers: the image they show, the probe they command, the measures and
    /// annotations drawn over a frozen image, and the live state shared by all of them.
    /// </summary>
    public class USViewer : Page
    {
        public static bool IsLive { get; set; }

        /// <summary>
        /// Raised with the new live state when the probe goes live or freezes.
        /// </summary>
        public static event Action<bool> LiveStateChangedEvent;

        public static void RaiseLiveStateChanged(bool live)
        {
            IsLive = live;
            LiveStateChangedEvent?.Invoke(live);
        }

        /// <summary>
        /// The image is shown upside down (the biopsy guide's vertical flip): up and down swap.
        /// </summary>
        public static bool IsRevert
        {
            get { return Biopsy.GetInstance().VerticalRevert; }
        }

        /// <summary>
        /// Depth (mm) of the B image shown last; the biopsy positions are kept within it.
        /// </summary>
        public static double imagedepth;

        /// <summary>
        /// Whether the colour box may be resized (not only moved) by dragging.
        /// </summary>
        public static bool isSizeAdjustable;

        public static bool TraceOpenSound { get; set; }

        public IOperateProbe OperateProbe
        {
            get { return EVRELIOManager.GetInstance(null).OperateProbe; }
        }

        public EVRELIOManager USManager
        {
            get { return EVRELIOManager.GetInstance(null); }
        }

        public USPreferences Preferences
        {
            get { return USPreferences.GetInstance(); }
        }

        /// <summary>
        /// The image shown, kept for reloads and for the measures' scale.
        /// </summary>
        public EVRELIORawImage generalImage { get; set; }

        public USMarkView MarkView { get; set; } = new USMarkView();

        /// <summary>
        /// The canvas the marks are drawn on and the arrow pad that nudges the selected anchor.
        /// </summary>
        public Canvas MeasureCanvas { get; set; }

        public Grid MeasureMoveGrid { get; set; }

        /// <summary>
        /// Pixels an anchor moves per arrow press.
        /// </summary>
        public double MeasureMoveTick { get; set; } = 1;

        /// <summary>
        /// An image arrived before the viewer was laid out; the Loaded handler shows it again.
        /// </summary>
        public bool NeedReloadImage { get; set; }

        /// <summary>
        /// True: an anchor is dragged while the button is held. False: a click picks the anchor
        /// up and the next click puts it down.
        /// </summary>
        public bool PressToMoveAnchor { get; set; } = true;

        public bool AnchorMoving { get; set; }

        /// <summary>
        /// The half viewer shows the left image of the dual view.
        /// </summary>
        public bool IsleftSide { get; set; }

        /// <summary>
        /// The image is mirrored left to right: the biopsy buttons left and right swap.
        /// </summary>
        protected bool IsBiopsyR
        {
            get { return Biopsy.GetInstance().HorizontalRevert; }
        }

        protected virtual (bool found, float angle, int x1, int y1, int x2, int y2)? VesselResultParameter { get; set; }

        public virtual bool IsSupportBiopsy()
        {
            return false;
        }

        public virtual void UpdateCount(int index, int count)
        {
        }

        public virtual void UpdateState(ViewerState state)
        {
        }

        public virtual void SetRawImage(EVRELIORawImage rawImage)
        {
            generalImage = rawImage;
        }

        public virtual Task CreatMark(USMark mark)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Draws the vessel bottom found on the PW spectrum; the PW viewers draw it.
        /// </summary>
        protected virtual void AutoDrawVesselBottom(Canvas MeasureCanvasView, Image WaveImage, double widthScale, int[] peaks, int[] sds)
        {
        }

        /// <summary>
        /// A mouse move over a colour viewer's image: frozen, the marks take it (frozenMove); live,
        /// with the button held since the press, the colour box is dragged to the point over canvas.
        /// </summary>
        protected static void ColorBoxMouseMove(object sender, MouseEventArgs e, bool mouseDown, IInputElement canvas, MouseEventHandler frozenMove, Action<Point> moveBox)
        {
            if (!IsLive)
            {
                frozenMove(sender, e);
            }
            else if (mouseDown && e.LeftButton == MouseButtonState.Pressed)
            {
                moveBox(e.GetPosition(canvas));
            }
        }

        /// <summary>
        /// The live colour-box drag from down to now (canvas points, through dsc): the box the press
        /// took from the probe (lines, first sample, volume counting both ends as GetBCVolume) is
        /// moved, or while isSizeAdjustable grown about its centre, and set on the probe, which
        /// answers with the box it took (-1 for a side it kept). Null when no probe is connected or
        /// the box would be under 4 samples deep.
        /// </summary>
        protected (int lineStart, int lineEnd, int sampleStart, int sampleEnd)? DragColorBox(OldUSKit.USDSC.USDSCor dsc, Point down, Point now, int lineStart, int lineEnd, int sampleStart, int volume)
        {
            if (!OperateProbe.IsConnected)
            {
                return null;
            }
            USPoint from = dsc.ReDSCMap(down.X, down.Y), to = dsc.ReDSCMap(now.X, now.Y);
            int dx = (int)(to.X - from.X);
            int dy = (int)(to.Y - from.Y);
            if (isSizeAdjustable)
            {
                if (volume + dy < 4)
                {
                    return null;
                }
                lineStart -= dx / 2;
                lineEnd += dx / 2;
                sampleStart -= dy / 2;
                volume += dy;
            }
            else
            {
                lineStart += dx;
                lineEnd += dx;
                sampleStart = Math.Max(0, sampleStart + dy);
            }
            return OperateProbe.SetColorRectangle(lineStart, lineEnd, sampleStart, sampleStart + volume - 1, !isSizeAdjustable);
        }

        /// <summary>
        /// The start of a viewer's SetRawImage: the frame becomes generalImage. False when there is
        /// none, or before sizedBy has a size, when the frame is kept (NeedReloadImage) for the
        /// viewer's Loaded handler.
        /// </summary>
        protected bool ReadyToShow(EVRELIORawImage rawImage, FrameworkElement sizedBy)
        {
            if (rawImage == null)
            {
                return false;
            }
            generalImage = rawImage;
            if (sizedBy.ActualWidth <= 0 || sizedBy.ActualHeight <= 0)
            {
                NeedReloadImage = true;
                return false;
            }
            return true;
        }

        /// <summary>
        /// The labels of a frame that the colour and PW viewers show alike, on the elements their
        /// XAML name alike: time, gain, depth, MI and TIS in this mode, enhancement, dynamic range
        /// and frequency.
        /// </summary>
        protected void ShowImageLabels(EVRELIOEnhanceImage image, ProbeMode mode)
        {
            ((TextBlock)FindName("timeLabel")).Text = image.TimeCap.ToString("yyyy-MM-dd HH:mm:ss");
            ((Label)FindName("gainLabel")).Content = string.Format("GN:{0}dB", image.Gain);
            ((Label)FindName("depthLabel")).Content = string.Format("D:{0}mm", image.GetNominalDepth());
            USParam param = image.GetUSParam(mode, image.Harmonic);
            ((Label)FindName("MILabel")).Content = param.MI.ToString("0.0");
            ((Label)FindName("TISLabel")).Content = param.TIS.ToString("0.0");
            ((Label)FindName("ENHLabel")).Content = "ENH: " + image.EnhanceLevel;
            ((Label)FindName("DRLabel")).Content = "DR: " + image.DynamicRange;
            ((Label)FindName("FLabel")).Content = "F: " + (image.Harmonic ? "H" : "") + image.Frequency.ToString("0.0") + " MHz";
        }

        /// <summary>
        /// Shows what both PW viewers (USPWViewer, USPWExViewer) show of a PW frame, on the elements
        /// their XAML name alike: the B image with the grey bar, the spectrum, the depth ruler with
        /// the PW focus (redrawn when the scale or the focus differs from the viewer's rulerScale and
        /// rulerFocus, which then take the new values), the PW sound and the labels.
        /// </summary>
        protected void ShowPWFrame(EVRELIOEnhanceImage pw, EVRELIORawPw rawPW, int baseLineIndex, double adaptFocus, OldUSKit.USDSC.USDSCor dsc, ref double rulerScale, ref double rulerFocus)
        {
            ((Image)FindName("imageView")).Source = dsc.DscImage(pw)?.ToBitmapSource();
            ((Image)FindName("GrayImage")).Source = dsc.GetGrayBar()?.ToBitmapSource();
            if (rawPW.pwWaveData != null && rawPW.pwWaveData.Length > 0)
            {
                ((Image)FindName("WaveImage")).Source = rawPW.GetWaveBitmap(baseLineIndex);
            }
            // PW sound, as in the duplex viewer: on unless trace sound is on or the service is in B mode.
            if (TraceOpenSound == false && (App.usService == null || App.usService.IsBmMode == false))
            {
                Utils.PWThreadHelper.OnPWUpdate(rawPW.pwWaveData);
            }
            double focus = 1000 * adaptFocus;
            if (rulerScale != dsc.M_dbScalePixel || rulerFocus != focus)
            {
                rulerScale = dsc.M_dbScalePixel;
                rulerFocus = focus;
                USScaleView.DrawScaleFocus((Canvas)FindName("CanvasRuler"), new double[] { focus }, dsc.M_dbScalePixel, System.Windows.Media.Brushes.Lime);
            }
            ShowImageLabels(pw, ProbeMode.PW);
            ((Label)FindName("GNLabel")).Content = "GN: " + rawPW.gain;
            ((Label)FindName("SteerLabel")).Content = "Steer: " + rawPW.steerDegree;
            ((Label)FindName("AngleLabel")).Content = "Angle: " + rawPW.angle;
        }

        /// <summary>
        /// Puts the two time cursors of the TAMAX measure being created on the first and the last
        /// systolic peak found in the spectrum (curve column times widthScale). Peaks not found are
        /// -1; with fewer than two found the cursors are left to the user.
        /// </summary>
        protected void AutoDrawMeasureTAMAX(Canvas measureCanvas, Image waveImage, double widthScale, int[] peaks, int[] sds)
        {
            USMark measure = MarkView.CreatingMeasure;
            int[] found = peaks.Where(p => p >= 0).ToArray();
            if (measure == null || found.Length < 2)
            {
                return;
            }
            double y = waveImage.ActualHeight * 2;
            measure.AddAnchor(new Point(found.First() * widthScale, y), "0");
            measure.AddAnchor(new Point(found.Last() * widthScale, y), "0");
            FinishAutoMeasure(measureCanvas);
        }

        /// <summary>
        /// Puts the two diameter anchors of the vessel-diameter measure being created on the vessel
        /// walls across the PW gate, and gives it the vessel's angle.
        /// </summary>
        protected void AutoDrawMeasureVesselDia(Canvas measureCanvas, System.Windows.Media.Imaging.BitmapSource image, OldUSKit.USDSC.USDSCor dsc, int lineCount, int sampleStart, int sampleEnd, int sampleVolume, int linePos, int steer)
        {
            AutoDrawVesselWalls(measureCanvas, image, dsc, sampleStart, sampleVolume, linePos, steer);
        }

        /// <summary>
        /// The same for the diameter anchors of the whole-vessel measure (after its time cursors).
        /// </summary>
        protected void AutoDrawMeasureVessel(Canvas measureCanvas, System.Windows.Media.Imaging.BitmapSource image, OldUSKit.USDSC.USDSCor dsc, int lineCount, int sampleStart, int sampleEnd, int sampleVolume, int linePos, int steer)
        {
            AutoDrawVesselWalls(measureCanvas, image, dsc, sampleStart, sampleVolume, linePos, steer);
        }

        /// <summary>
        /// Walls from VFCalcCore.SetROI in the B image, in a window 10 mm each side of the gate
        /// centre (bitmap pixels = canvas pixels / GetScaleExpand). Without walls the anchors go a
        /// quarter of the window above and below the gate centre, at angle 0.
        /// </summary>
        private void AutoDrawVesselWalls(Canvas measureCanvas, System.Windows.Media.Imaging.BitmapSource image, OldUSKit.USDSC.USDSCor dsc, int sampleStart, int sampleVolume, int linePos, int steer)
        {
            USMark measure = MarkView.CreatingMeasure;
            if (measure == null || image == null)
            {
                return;
            }
            double expand = dsc.GetScaleExpand();
            USPoint centre = dsc.SteerDscMap(new USPoint(linePos, sampleStart + sampleVolume / 2.0), steer);
            int range = (int)(10 / dsc.M_dbScalePixel / expand);
            int cx = (int)(centre.X / expand), cy = (int)(centre.Y / expand);
            int left = Math.Max(0, cx - range), top = Math.Max(0, cy - range);
            int right = Math.Min(image.PixelWidth, cx + range), bottom = Math.Min(image.PixelHeight, cy + range);
            Point first = new Point(centre.X, centre.Y - range / 2.0 * expand);
            Point second = new Point(centre.X, centre.Y + range / 2.0 * expand);
            float angle = 0;
            VesselResultParameter = null;
            if (cx > left && cx < right - 1 && cy > top && cy < bottom - 1)
            {
                int w = right - left, h = bottom - top;
                byte[] pixels = new byte[w * h * 4];
                image.CopyPixels(new Int32Rect(left, top, w, h), pixels, w * 4, 0);
                byte[] roi = new byte[w * h];
                for (int i = 0; i < roi.Length; i++)
                {
                    roi[i] = pixels[i * 4];
                }
                int x1 = 0, y1 = 0, x2 = 0, y2 = 0;
                bool found = USTools.VFCalcCore.SetROI(roi, w, h, cx - left, cy - top, ref angle, ref x1, ref y1, ref x2, ref y2);
                VesselResultParameter = (found, angle, x1, y1, x2, y2);
                if (found)
                {
                    first = new Point((x1 + left) * expand, (y1 + top) * expand);
                    second = new Point((x2 + left) * expand, (y2 + top) * expand);
                }
                else
                {
                    angle = 0;
                }
            }
            measure.AddAnchor(first, "0");
            measure.AddAnchor(second, "0");
            (measure as wirelessusg3.USBloodMeasures.USMeasurePWVesselDia)?.SetVesselAngle(angle);
            (measure as wirelessusg3.USBloodMeasures.USMeasurePWVessel)?.SetVesselAngle(angle);
            FinishAutoMeasure(measureCanvas);
        }

        /// <summary>
        /// The measure being created is done once all its anchors are placed; it is drawn.
        /// </summary>
        private void FinishAutoMeasure(Canvas measureCanvas)
        {
            USMark measure = MarkView.CreatingMeasure;
            measure.Deselect();
            if (measure.IsCreateYet())
            {
                MarkView.CreatingMeasure = null;
            }
            MarkView.Draw(measureCanvas);
        }

        /// <summary>
        /// Hides the arrow pad and puts down the anchor being moved.
        /// </summary>
        public void HideMoveMeasureControls()
        {
            if (MeasureMoveGrid != null)
            {
                MeasureMoveGrid.Visibility = Visibility.Hidden;
            }
            AnchorMoving = false;
            MarkView.SelectedMeasure = null;
        }

        /// <summary>
        /// A press on a mark: without press-to-move, it picks the anchor up or puts it down.
        /// </summary>
        public void ChangeAnchorStateWhenPress()
        {
            if (PressToMoveAnchor)
            {
                return;
            }
            if (!AnchorMoving)
            {
                AnchorMoving = true;
            }
            else
            {
                HideMoveMeasureControls();
            }
        }

        /// <summary>
        /// A swipe to the left shows the next frame of the frozen cine, to the right the previous.
        /// </summary>
        public void SlideLeft()
        {
            UltrasoundPage.GetInstance().ShowCineImage(1);
        }

        public void SlideRight()
        {
            UltrasoundPage.GetInstance().ShowCineImage(-1);
        }

        /// <summary>
        /// Takes the drawn marks off the canvas; the viewer's own pads (Grids) stay.
        /// </summary>
        public void Clear(Canvas canvas)
        {
            MarkView.Clear();
            foreach (UIElement child in canvas.Children.Cast<UIElement>().Where(c => !(c is Grid)).ToList())
            {
                canvas.Children.Remove(child);
            }
            HideMoveMeasureControls();
        }

        public void RemoveAllMark()
        {
            if (MeasureCanvas != null)
            {
                MarkView.TheMarkGroup.Clear(MeasureCanvas);
            }
            MarkView.Clear();
            HideMoveMeasureControls();
        }

        /// <summary>
        /// Deletes the selected measure, annotation or arrow.
        /// </summary>
        public void RemoveSelected(Canvas canvas)
        {
            USMark mark = (USMark)MarkView.SelectedMeasure ?? (USMark)MarkView.SelectedAnnotate ?? MarkView.SelectedArrow;
            MarkView.TheMarkGroup.RemoveMark(mark, canvas);
            MarkView.SelectedAnnotate = null;
            MarkView.SelectedArrow = null;
            HideMoveMeasureControls();
        }

        /// <summary>
        /// The × of a measure's result box: deletes that measure.
        /// </summary>
        public void RemoveCurrentMeasure(object sender, RoutedEventArgs e)
        {
            USMeasure measure = (sender as TextboxDel)?.USMeasure;
            if (measure == null)
            {
                return;
            }
            if (MarkView.CreatingMeasure == measure)
            {
                MarkView.CreatingMeasure = null;
            }
            MarkView.TheMarkGroup.RemoveMark(measure, MeasureCanvas);
            HideMoveMeasureControls();
        }

        /// <summary>
        /// The × of an annotation's or arrow's text: deletes it.
        /// </summary>
        public void RemoveCurrentAnnotate(object sender, RoutedEventArgs e)
        {
            USMarkGroup group = MarkView.TheMarkGroup;
            USMark mark = (USMark)group.AnnotateGroup.AnnotateList?.FirstOrDefault(a => a.AnnotateEdit == sender)
                ?? group.ArrowGroup.ArrowList?.FirstOrDefault(a => a.AnnotateEdit == sender);
            if (mark == null)
            {
                return;
            }
            if (MarkView.CreatingAnnotate == mark)
            {
                MarkView.CreatingAnnotate = null;
            }
            MarkView.SelectedAnnotate = null;
            MarkView.SelectedArrow = null;
            group.RemoveMark(mark, MeasureCanvas);
        }
    }
}
