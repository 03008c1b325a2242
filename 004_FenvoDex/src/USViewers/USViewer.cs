using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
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

        protected virtual (bool discoveryPoint, float angle, int a1, int a2, int a3, int a4)? VesselResultParameter { get; set; }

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
        /// The colour box after a drag from down to now (raw line, sample): moved by the drag, or
        /// while isSizeAdjustable grown about its centre; null when that leaves it under 4
        /// samples deep. volume counts both ends, as GetBCVolume.
        /// </summary>
        protected static (int lineStart, int lineEnd, int sampleStart, int sampleEnd)? DraggedColorBox(USPoint down, USPoint now, int lineStart, int lineEnd, int sampleStart, int volume)
        {
            int dx = (int)(now.X - down.X);
            int dy = (int)(now.Y - down.Y);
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
            return (lineStart, lineEnd, sampleStart, sampleStart + volume - 1);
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
