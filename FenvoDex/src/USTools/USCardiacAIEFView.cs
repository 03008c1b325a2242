/*
 * Collects one volume sample per frame, draws the samples as line segments on a WPF canvas, marks
 * detected peaks and valleys, and shows EDV, ESV, EF, heart rate and output in a text block.
 * AddOrUpdateVolume appends a sample and its Line for a new index, or overwrites an existing one
 * and then runs findPeak and Draw. findPeak smooths the samples and rebuilds the peak and valley
 * markers; Draw positions segments and markers and, past five samples, calls findScale and calEF.
 * droppedCount maps absolute caller indexes to list positions after trimming; Clear resets all
 * state and finish blocks further appends.
 */
using TorriLin;
using FenvoDex.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace FenvoDex.USTools
{
    partial class USCardiacAIEFView
    {
        private readonly int FIND_COUNT = 3;
        private readonly int CARDIAC_OFFSET = 10;
        /// <summary>
        /// Resets samples, markers, results and droppedCount, empties the canvas and collapses it;
        /// AddOrUpdateVolume, Draw and findPeak all return early on a non-visible canvas, so
        /// nothing is collected until the caller makes it visible again.
        /// </summary>
        public void Clear(Canvas canvas)
        {
            CurrentCanvas = canvas;
            this.finished = false;
            // Reset to 1 rather than 0 so GetLinePostionByVolumeIndex has a positive divisor;
            // apart from here it only ever grows.
            MaxVolume = 1; //curve maximum value
            Lines?.Clear();
            EDV = ESV = 0;
            volumeArr?.Clear();
            averageVolumeArr?.Clear();
            peaksIndex?.Clear();
            valleysIndex?.Clear();
            HoriTickLineList?.Clear();
            PeaksDic?.Clear();
            ValleyDic?.Clear();
            infoDic?.Clear();
            // Removes the trace lines, markers, track point and result text as well; AddControl
            // puts them back later because it checks Contains before adding.
            canvas?.Children.Clear();
            TimestampDic.Clear();
            // Back to zero so the next caller index 0 maps to list position 0 again.
            droppedCount = 0;
            if (canvas != null)
                canvas.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Lines[i] is the segment ending at volumeArr[i]; both lists are appended and trimmed
        /// together, so their counts stay equal.
        /// </summary>
        private List<double> volumeArr = new List<double>(); //ML
        private List<float> averageVolumeArr = new List<float>();
        private double _maxVolume = 1; //curve maximum value
        double MaxXoffset = 0;
        int Xoffset = 80; //start draw from Xoffset; offset from left to canvasRight
        /// <summary>
        /// Right margin: the plot width is ActualWidth minus both offsets, and Draw places
        /// ResultTextBlock at ActualWidth minus this value, to the right of the trace.
        /// </summary>
        int X2offset = 120;
        /// <summary>
        /// Subtracted from every computed Y, so the trace and the result text sit this many pixels
        /// higher than their raw position.
        /// </summary>
        int YTopOffset = 10;
        double ellipseSize = 8;
        bool NeedRedrawRuler = false;
        List<Line> Lines = new List<Line>();
        TextBlock ResultTextBlock = new TextBlock
        {
            Foreground = Brushes.Yellow
        };

        /// <summary>
        /// Number of horizontal slots; the plot width divided by it is the spacing between samples,
        /// and zero or less makes every position (0,0,0,0).
        /// </summary>
        public int ImagesCount { get; set; }
        private int CurrentIndex { get { return _currentIndex; } set => _currentIndex = value; }
        private double MaxVolume { get => _maxVolume; set => _maxVolume = value; }
        /// <summary>
        /// A single shared ellipse that DrawTrackPoint moves onto the current sample.
        /// </summary>
        Ellipse TrackPoint = new Ellipse //CardiacAI track ellipse
        {
            Width = 6,
            Height = 6,
            Fill = Brushes.Yellow
        };
        Dictionary<int, Line> HoriTickLineList = new Dictionary<int, Line>();
        /// <summary>
        /// List positions, not caller indexes, of the detected peaks; rebuilt from scratch on every
        /// findPeak run.
        /// </summary>
        List<int> peaksIndex = new List<int>();
        List<int> valleysIndex = new List<int>();
        /// <summary>
        /// Keyed by absolute caller index, so Draw adds droppedCount back to a position before
        /// looking up a time; entries are kept when samples are trimmed.
        /// </summary>
        Dictionary<int, DateTime?> TimestampDic = new Dictionary<int, DateTime?>();
        /// <summary>
        /// Number of oldest samples removed so far; caller index minus this value gives the list
        /// position.
        /// </summary>
        private int droppedCount;
        /// <summary>
        /// List position to marker ellipse; findPeak fills it, Draw positions the markers, and
        /// calEF falls back to its first key.
        /// </summary>
        Dictionary<int, Ellipse> PeaksDic = new Dictionary<int, Ellipse>();
        Dictionary<int, Ellipse> ValleyDic = new Dictionary<int, Ellipse>();
        Dictionary<int, TextBlock> infoDic = new Dictionary<int, TextBlock>();
        Line verticalLine = new Line();
        /// <summary>
        /// Volumes at the peak and valley chosen by calEF; they stay zero until calEF has found at
        /// least two peaks and two valleys.
        /// </summary>
        private double EDV, ESV;
        private Preset Preset { get => Preset.GetInstance(); }
        /// <summary>
        /// Centres TrackPoint on the end point of the sample's segment, that is, on the sample
        /// itself; z-index 100 keeps it above the lines and markers, which keep the default 0.
        /// </summary>
        private void DrawTrackPoint(Canvas canvas, int TracePointIndex)
        {
            if (canvas == null || canvas.Visibility != Visibility.Visible || TracePointIndex < 0 || TracePointIndex >= volumeArr.Count) return;
            CurrentCanvas = canvas;
            var (x1, y1, x2, y2) = GetLinePostionByVolumeIndex(canvas, volumeArr, TracePointIndex);
            Canvas.SetLeft(TrackPoint, x2 - TrackPoint.Width / 2);
            Canvas.SetTop(TrackPoint, y2 - TrackPoint.Height / 2);
            Panel.SetZIndex(TrackPoint, 100);
            AddControl(canvas, TrackPoint);
        }
        /// <summary>
        /// A hidden canvas discards the sample instead of buffering it. A position inside the list
        /// overwrites and redraws; a position past the end appends without drawing, and a negative
        /// position (an index already trimmed) is ignored. The append always goes to the next free
        /// position, so after a skipped caller index the timestamp key and the list position no
        /// longer differ by droppedCount alone.
        /// </summary>
        public void AddOrUpdateVolume(Canvas canvas, int index, double volume, DateTime? dateTime = null)
        {
            CurrentCanvas = canvas;
            if (canvas.Visibility != Visibility.Visible)
                return;
            if (volume < 0)
                volume = 0;
            // Example: after 3 trims, caller index 250 becomes list position 247.
            index -= droppedCount;
            if (index >= 0 && index < volumeArr.Count)
            {
                if (volumeArr[index] != volume)
                    this.volumeArr[index] = volume;
                CurrentIndex = index;
                DrawTrackPoint(canvas, index);
                // findPeak must run first: it rebuilds the marker dictionaries that Draw
                // positions, while the findScale call inside Draw sets the startV and endV that
                // the next findPeak uses.
                findPeak(volumeArr);
                Draw(canvas);
            }
            else
            {
                if (index >= volumeArr.Count)
                {
                    // After finish only appends are refused; overwrites at existing positions
                    // still go through the branch above.
                    if (this.finished)
                    {
                        return;
                    }
                    TimestampDic[index + droppedCount] = dateTime;
                    // MaxVolume does not shrink when the sample that set it is later trimmed, so
                    // the vertical scale never zooms back in.
                    if (MaxVolume < volume)
                        MaxVolume = volume;
                    this.volumeArr.Add(volume);
                    // The new segment keeps zero coordinates until the next Draw positions it.
                    Line line = new Line();
                    line.Stroke = Brushes.Lime;
                    line.StrokeThickness = 1;
                    Lines.Add(line);
                    // Keeps at most ImageMaxAmount samples by dropping the oldest. Positions shift
                    // by one after this; droppedCount records the shift against caller indexes.
                    if (this.volumeArr.Count() > Preset.GetInstance().ImageMaxAmount)
                    {
                        volumeArr.RemoveAt(0);
                        Lines.RemoveAt(0);
                        droppedCount++;
                    }
                    // The track point is not moved here; that waits for the next update at an
                    // existing position.
                    CurrentIndex = this.volumeArr.Count() - 1;
                }
            }
        }
        /// <summary>
        /// Maps a sample to the segment from the previous sample's point to its own. Example:
        /// ActualWidth 1000 and ImagesCount 100 give a plot width of 1000-120-80=800 and spacing 8,
        /// so position 10 has x2=10*8+80=160; ActualHeight 300, MaxVolume 120 and volume 60 give
        /// 0.4*300*0.5=60, so y2=300-60-10=230. The full MaxVolume reaches 40% of the canvas
        /// height.
        /// </summary>
        private (double x1, double y1, double x2, double y2) GetLinePostionByVolumeIndex(Canvas canvas, List<double> volumeArr, int VolumeIndex)
        {
            int index = VolumeIndex;
            // Out-of-range positions or a non-positive scale give (0,0,0,0), which Draw turns into
            // a zero-length line at the top-left corner.
            if (index >= volumeArr.Count || this.ImagesCount <= 0 || MaxVolume <= 0) return (0, 0, 0, 0);
            double canvasHeight = canvas.ActualHeight;
            double canvasWidth = canvas.ActualWidth - X2offset - Xoffset;
            double dtX1 = canvasWidth / this.ImagesCount;
            double dt = volumeArr[index];
            double Volume1Temp = dt / MaxVolume;
            double X1Temp = index - 1;
            double Y1Temp = 0;
            if (index < 1)
            {
                X1Temp = 0;
                Y1Temp = 0;
            }
            else
                Y1Temp = volumeArr[index - 1] / MaxVolume * 0.4 * canvasHeight;
            double X2Temp = index;
            double Y2Temp = 0.4 * canvasHeight * Volume1Temp;
            // The first sample has no predecessor, so its segment collapses to a single point on
            // the sample itself, overriding the zeros set above.
            if (index == 0)
            {
                X1Temp = X2Temp;
                Y1Temp = Y2Temp;
            }
            double X1 = X1Temp * dtX1 + Xoffset;
            double Y1 = canvasHeight - Y1Temp - YTopOffset;
            double X2 = X2Temp * dtX1 + Xoffset;
            double Y2 = canvasHeight - Y2Temp - YTopOffset;
            return (X1, Y1, X2, Y2);
        }
        /// <summary>
        /// Adding an element that is already in Children would throw, so each element is added only
        /// once, however often Draw runs.
        /// </summary>
        private void AddControl(Canvas canvas, UIElement uIElement)
        {
            if (canvas == null)
                return;
            if (!canvas.Children.Contains(uIElement))
                canvas.Children.Add(uIElement);
        }
        /// <summary>
        /// Rounded volume bounds set by findScale; findPeak uses (endV - startV) / 5 as its outlier
        /// tolerance, and both stay 0 until findScale first runs.
        /// </summary>
        int startV;
        int endV;
        /// <summary>
        /// Recomputes every segment and marker from the current ActualWidth and ActualHeight, so a
        /// later call also follows a canvas resize. Any exception is swallowed, leaving the result
        /// text at its previous value.
        /// </summary>
        public void Draw(Canvas canvas)
        {
            if (canvas == null || canvas.Visibility != Visibility.Visible || volumeArr == null || volumeArr.Count <= 0) return;
            try {
                CurrentCanvas = canvas;

                if (this.NeedRedrawRuler && volumeArr.Count > 0)
                    this.DrawScale(canvas);
                // Markers created by the last findPeak are put on the canvas here, not in
                // findPeak.
                foreach (var PeakPair in PeaksDic)
                    AddControl(canvas, PeakPair.Value);
                foreach (var PeakPair in ValleyDic)
                    AddControl(canvas, PeakPair.Value);
                AddControl(canvas, ResultTextBlock);
                int index = 0;
                var canvasHeight = canvas.ActualHeight;
                var canvasWidth = canvas.ActualWidth - X2offset;
                Canvas.SetLeft(ResultTextBlock, canvasWidth);
                // The result text starts at 60% of the canvas height, below the region where the
                // trace sits.
                Canvas.SetTop(ResultTextBlock, canvasHeight * 0.6 - YTopOffset);
                foreach (var line in Lines)
                {
                    var (x1, y1, x2, y2) = GetLinePostionByVolumeIndex(canvas, volumeArr, index);
                    line.X1 = x1;
                    line.Y1 = y1;
                    line.X2 = x2;
                    line.Y2 = y2;
                    line.Stroke = Brushes.Lime;
                    line.StrokeStartLineCap = PenLineCap.Round;
                    line.StrokeEndLineCap = PenLineCap.Round;
                    AddControl(canvas, line);
                    double xx = line.X2;
                    double yy = line.Y2;

                    DrawTrackPoint(canvas, CurrentIndex);

                    // A marker is centred on the end point of the segment with the same position,
                    // which is its own sample.
                    if (PeaksDic.ContainsKey(index))
                    {
                        Canvas.SetLeft(PeaksDic[index], xx - PeaksDic[index].Width / 2);
                        Canvas.SetTop(PeaksDic[index], yy - PeaksDic[index].Height / 2);
                    }
                    if (ValleyDic.ContainsKey(index))
                    {
                        Canvas.SetLeft(ValleyDic[index], xx - ValleyDic[index].Width / 2);
                        Canvas.SetTop(ValleyDic[index], yy - ValleyDic[index].Height / 2);
                    }
                    index++;
                }

                if (volumeArr.Count() > 5) //volumeArr[5] has Value
                {
                    // findScale runs before calEF here, so the bounds it sets only take effect in
                    // the following findPeak.
                    findScale();
                    calEF();
                    string str = "";
                    str = "EDV:" + this.EDV.ToString("0.0");
                    str += "\r\nESV:" + this.ESV.ToString("0.0");
                    double ef = 0;
                    // Example: EDV 120 and ESV 50 give (120-50)/120, shown as 58.3%; EDV 0 leaves
                    // EF at 0.
                    if (EDV != 0)
                        ef = (EDV - ESV) / EDV;
                    str += "\r\nEF:" + ef.ToString("0.0%");
                    // Merging in findPeak can map neighbouring candidates to the same position, so
                    // duplicates are removed before the first and last valley are taken.
                    valleysIndex = valleysIndex.Distinct().ToList();
                    double HR = -1;
                    if (valleysIndex.Count >= 2)
                    {
                        // A position without a timestamp entry throws here, and the outer catch
                        // then skips the rest of the result update.
                        var time1 = TimestampDic[valleysIndex.First() + droppedCount];
                        var time2 = TimestampDic[valleysIndex.Last() + droppedCount];
                        if (time1.HasValue && time2.HasValue)
                        {
                            var timeSpan = time2.Value.Subtract(time1.Value);
                            if (timeSpan.TotalMinutes > 0)
                            {
                                // Beats counted as valleys minus one over the minutes between the
                                // first and last valley. Example: 5 valleys spanning 3 seconds
                                // (0.05 min) give 4 / 0.05 = 80 bpm.
                                HR = (ValleyDic.Count - 1) / timeSpan.TotalMinutes;
                                str += "\r\nHR:" + HR.ToString("0.0 bpm");
                            }
                        }
                    }
                    // Without a valid heart rate the output line is left out; example: (120-50) ml
                    // * 80 bpm = 5600 ml/min.
                    if (HR > 0)
                    {
                        double CO = (EDV - ESV) * HR;
                        str += "\r\nCO:" + CO.ToString("0.0 ml/min");
                    }
                    ResultTextBlock.Text = str;
                }
            } catch (Exception)
            {

            }
        }
        /// <summary>
        /// Widens the sample range outward to multiples of 10 with one extra step. Example: min 43
        /// and max 127 give startV (43/10-1)*10 = 30 and endV (127/10+1)*10 = 130; a min below 10
        /// makes startV negative, which is clamped to 0.
        /// </summary>
        private void findScale()
        {
            if (volumeArr.Count <= 0) return;
            double minV = this.volumeArr[0];
            double maxV = this.volumeArr[0];
            for (int i = 0; i < volumeArr.Count(); i++)
            {
                double v = this.volumeArr[i];
                if (v < minV && v >= 0)
                    minV = v;
                if (v > maxV)
                    maxV = v;
            }
            startV = (int)minV / 10 - 1;
            startV *= 10;
            if (startV < 0) startV = 0;
            endV = (int)(maxV / 10) + 1;
            endV *= 10;
        }
        /// <summary>
        /// Picks the heart cycle around CurrentIndex: the last peak and valley at or before it and
        /// the first ones after it bound a window from the later left bound to the earlier right
        /// bound. The last valley key and last peak key inside that window give ESV and EDV.
        /// Example: peaks 10, 40, 70, valleys 25, 55, current 50: window 40..55, EDV from position
        /// 40, ESV from 55, and segments 41 to 55 drawn dashed yellow.
        /// </summary>
        private void calEF()
        {
            if (peaksIndex.Count() < 2 || valleysIndex.Count() < 2) return;
            var currIndex = this.CurrentIndex;
            int leftIndex = -1;
            int rightIndex = -1;
            int leftValleyIndex = -1;
            int rightValleyIndex = -1;
            // Both scans walk the lists in stored order and stop at the first entry past the
            // current position.
            foreach (var i in peaksIndex)
            {
                if (i <= currIndex)
                    leftIndex = i;
                if (i > currIndex)
                {
                    rightIndex = i;
                    break;
                }
            }
            foreach (var i in valleysIndex)
            {
                if (i <= currIndex)
                    leftValleyIndex = i;
                if (i > currIndex)
                {
                    rightValleyIndex = i;
                    break;
                }
            }
            // With no left bound at all the window starts at 0 and both right bounds take the
            // larger right value; a single missing left bound becomes 0.
            if (leftValleyIndex == -1 && leftIndex == -1)
            {
                leftIndex = leftValleyIndex = 0;
                rightIndex = rightValleyIndex = Math.Max(rightIndex, rightValleyIndex);
            }
            else if (leftValleyIndex == -1)
                leftValleyIndex = 0;
            else if (leftIndex == -1)
                leftIndex = 0;
            // With no right bound at all the window ends at the last segment and both left bounds
            // take the smaller left value; a single missing right bound becomes the last segment.
            if (rightValleyIndex == -1 && rightIndex == -1)
            {
                leftIndex = leftValleyIndex = Math.Min(leftIndex, leftValleyIndex);
                rightIndex = rightValleyIndex = Lines.Count - 1;
            }
            else if (rightValleyIndex == -1)
                rightValleyIndex = Lines.Count - 1;
            else if (rightIndex == -1)
                rightIndex = Lines.Count - 1;
            int globalMinIndex = Math.Min(rightIndex, rightValleyIndex);
            int globalMaxIndex = Math.Max(leftIndex, leftValleyIndex);
            // If no key falls inside the window, the first key of each dictionary is used; both
            // dictionaries are non-empty here because they are built from the lists checked above.
            int GlobalMinIndex = ValleyDic.First().Key;
            int GlobalMaxIndex = PeaksDic.First().Key;
            foreach (var i in ValleyDic.Keys)
            {
                if (i <= globalMinIndex && i >= globalMaxIndex)
                    GlobalMinIndex = i;
            }
            foreach (var i in PeaksDic.Keys)
            {
                if (i <= globalMinIndex && i >= globalMaxIndex)
                    GlobalMaxIndex = i;
            }
            EDV = volumeArr[GlobalMaxIndex];
            ESV = volumeArr[GlobalMinIndex];
            // Every segment is reset to solid lime first, so a highlight from an earlier window
            // does not remain once CurrentIndex moves.
            foreach (var line in Lines)
            {
                line.StrokeThickness = 2 * 1;
                line.Stroke = Brushes.Lime;
                line.StrokeDashArray = null;
            }
            // Segment i ends at sample i, so starting one past the window start covers exactly the
            // trace between the two window bounds.
            for (int i = globalMaxIndex + 1; i <= globalMinIndex; i++)
            {
                Lines[i].StrokeThickness = 2 * 1;
                Lines[i].Stroke = Brushes.Yellow;
                Lines[i].StrokeDashArray = new DoubleCollection() { 1, 1 };
            }
        }
        /// <summary>
        /// Averages each sample with up to two neighbours on each side but always divides by 5, so
        /// values near either end come out lower. Example: ten samples of 10 give 10 in the middle
        /// but (10+10+10)/5 = 6 at position 0. It reads the volumeArr field directly.
        /// </summary>
        private List<double> GaussianFilter()
        {
            List<double> newList = new List<double>();
            newList.AddRange(volumeArr);
            for (int i = 0; i < newList.Count(); i++)
            {
                double sum = volumeArr[i];
                if (i > 0)
                    sum += volumeArr[i - 1];
                if (i > 1)
                    sum += volumeArr[i - 2];
                if (i < newList.Count() - 2)
                    sum += volumeArr[i + 1];
                if (i < newList.Count() - 3)
                    sum += volumeArr[i + 2];
                sum /= 5;
                newList[i] = sum;
            }
            return newList;
        }
        /// <summary>
        /// Requires a visible CurrentCanvas and at least one sample.
        /// </summary>
        private void findPeak(List<double> volumeArr)
        {
            if (volumeArr == null || volumeArr.Count == 0 || CurrentCanvas == null || CurrentCanvas.Visibility != Visibility.Visible) return;
            List<double> newList = new List<double>();
            newList = GaussianFilter();
            peaksIndex.Clear();
            valleysIndex.Clear();
            // The first change found is a fall (a peak) when the first smoothed value is positive,
            // otherwise a rise (a valley); after that peaks and valleys alternate. Example:
            // smoothed 2, 4, 6, 5, 3, 4 give a peak at 2 and a valley at 4.
            int flag = newList[0] > 0 ? -1 : 1;
            for (int i = 0; i < newList.Count() - 1; i++)
            {
                if ((newList[i + 1] - newList[i]) * flag > 0)
                {
                    flag *= -1;
                    if (flag == 1)
                    {
                        peaksIndex.Add(i);
                    }
                    else
                    {
                        valleysIndex.Add(i);
                    }
                }
            }
            int maxGap = 8;
            List<int> peaksIndex2 = new List<int>();
            for (int i = 0; i < peaksIndex.Count(); i++)
            {
                int ind = peaksIndex[i];
                double pk = volumeArr[ind];
                int pkind = ind;
                for (int j = 1; ; j++)
                {
                    if (i + j > peaksIndex.Count() - 1)
                        break;
                    int kk = peaksIndex[i + j];
                    if (kk - ind > maxGap)
                        break;
                    double v = volumeArr[kk];
                    if (v > pk)
                    {
                        pk = v;
                        pkind = kk;
                    }
                }
                for (int j = 1; ; j++)
                {
                    if (i - j < 0)
                        break;
                    int kk = peaksIndex[i - j];
                    if (ind - kk > maxGap)
                        break;
                    double v = volumeArr[kk];
                    if (v > pk)
                    {
                        pk = v;
                        pkind = kk;
                    }
                }
                peaksIndex2.Add(pkind);
            }
            peaksIndex.Clear();
            peaksIndex.AddRange(peaksIndex2);
            double totalV = 0;
            for (int i = 0; i < peaksIndex.Count(); i++)
            {
                var v = volumeArr[peaksIndex[i]];
                totalV += v;
            }
            float cnt = peaksIndex.Count();
            // Mean of the merged peaks, taken once before any removal. Example: with startV 30 and
            // endV 130 the tolerance is 20, so a peak of 95 against a mean of 120 is dropped.
            double avg = totalV / cnt;
            for (int i = 0; i < peaksIndex.Count(); i++)
            {
                if (Math.Abs(volumeArr[peaksIndex[i]] - avg) > (endV - startV) / 5f)
                {
                    peaksIndex.RemoveAt(i);
                    // Steps back so the entry shifted into this slot by RemoveAt is also checked.
                    i--;
                    continue;
                }
            }
            peaksIndex2.Clear();
            for (int i = 0; i < peaksIndex.Count(); i++)
            {
                int index = peaksIndex[i];
                double maxV = volumeArr[index];
                for (int j = 1; j < 5; j++)
                {
                    int k = peaksIndex[i] + j;
                    if (k > volumeArr.Count() - 1)
                        break;
                    double v = volumeArr[k];
                    if (v > maxV)
                    {
                        maxV = v;
                        index = k;
                    }
                }
                for (int j = 1; j < 5; j++)
                {
                    int k = peaksIndex[i] - j;
                    if (k < 0)
                        break;
                    double v = volumeArr[k];
                    if (v > maxV)
                    {
                        maxV = v;
                        index = k;
                    }
                }
                peaksIndex2.Add(index);
            }
            peaksIndex.Clear();
            peaksIndex.AddRange(peaksIndex2);
            var newValleysIndex = new List<int>();
            for (int i = 0; i < valleysIndex.Count(); i++)
            {
                int ind = valleysIndex[i];
                double pk = volumeArr[ind];
                int pkind = ind;
                for (int j = 1; ; j++)
                {
                    if (i + j > valleysIndex.Count() - 1)
                        break;
                    int kk = valleysIndex[i + j];
                    if (kk - ind > maxGap)
                        break;
                    double v = volumeArr[kk];
                    if (v < pk)
                    {
                        pk = v;
                        pkind = kk;
                    }
                }
                for (int j = 1; ; j++)
                {
                    if (i - j < 0)
                        break;
                    int kk = valleysIndex[i - j];
                    if (ind - kk > maxGap)
                        break;
                    double v = volumeArr[kk];
                    if (v < pk)
                    {
                        pk = v;
                        pkind = kk;
                    }
                }
                newValleysIndex.Add(pkind);
            }
            valleysIndex.Clear();
            valleysIndex.AddRange(newValleysIndex);
            totalV = 0;
            for (int i = 0; i < valleysIndex.Count(); i++)
            {
                var v = volumeArr[valleysIndex[i]];
                totalV += v;
            }
            cnt = valleysIndex.Count();
            avg = totalV / cnt;
            for (int i = 0; i < valleysIndex.Count(); i++)
            {
                if (Math.Abs(volumeArr[valleysIndex[i]] - avg) > (endV - startV) / 5f)
                {
                    valleysIndex.RemoveAt(i);
                    i--;
                    continue;
                }
            }
            newValleysIndex.Clear();
            for (int i = 0; i < valleysIndex.Count(); i++)
            {
                int index = valleysIndex[i];
                double minV = volumeArr[index];
                for (int j = 1; j < 5; j++)
                {
                    int k = valleysIndex[i] + j;
                    if (k > volumeArr.Count() - 1)
                        break;
                    double v = volumeArr[k];
                    if (v < minV)
                    {
                        minV = v;
                        index = k;
                    }
                }
                for (int j = 1; j < 5; j++)
                {
                    int k = valleysIndex[i] - j;
                    if (k < 0)
                        break;
                    double v = volumeArr[k];
                    if (v < minV)
                    {
                        minV = v;
                        index = k;
                    }
                }
                newValleysIndex.Add(index);
            }
            valleysIndex.Clear();
            valleysIndex.AddRange(newValleysIndex);
            // Old markers come off the canvas and out of the dictionary before new ones are made;
            // the new ones only appear once Draw adds them.
            this.ClearEllipseFromCanvas(CurrentCanvas, PeaksDic);
            foreach (var pk in peaksIndex)
            {
                Ellipse ellipse = new Ellipse();
                ellipse.Tag = "delete";
                ellipse.Width = ellipseSize;
                ellipse.Height = ellipseSize;
                SolidColorBrush brush = new SolidColorBrush();
                // Peaks are marked in semi-transparent red, valleys in semi-transparent blue.
                brush.Color = Color.FromArgb(200, 255, 0, 0); 
                ellipse.Fill = brush;
                PeaksDic[pk] = ellipse;
            }
            ClearEllipseFromCanvas(CurrentCanvas, ValleyDic);
            foreach (var pk in valleysIndex)
            {
                Ellipse ellipse = new Ellipse();
                ellipse.Tag = "delete";
                ellipse.Width = ellipseSize;
                ellipse.Height = ellipseSize;
                SolidColorBrush brush = new SolidColorBrush();
                brush.Color = Color.FromArgb(200, 0, 0, 255);
                ellipse.Fill = brush;
                ValleyDic[pk] = ellipse;
            }
            valleysIndex = valleysIndex.Distinct().ToList();
        }
        private bool finished;
        /// <summary>
        /// Runs a final peak search over all samples and then refuses further appends; it does not
        /// redraw, so the results update on the next Draw.
        /// </summary>
        public void finish()
        {
            findPeak(volumeArr);
            this.finished = true;
        }
        /// <summary>
        /// Set to the canvas of the last call; findPeak reads it for its visibility check and for
        /// removing markers.
        /// </summary>
        private Canvas CurrentCanvas;
        private int _currentIndex;

        /// <summary>
        /// Removes each marker from the canvas if it is there, and empties the dictionary even when
        /// the canvas is null.
        /// </summary>
        private void ClearEllipseFromCanvas(Canvas canvas, Dictionary<int, Ellipse> EllipseDic)
        {
            if (canvas != null)
            {
                foreach (var peak_ in EllipseDic.Values)
                {
                    if (canvas.Children.Contains(peak_))
                        canvas.Children.Remove(peak_);
                }
            }
            EllipseDic.Clear();
        }
    }
}
