/*
 * Implements a measurement on a pulsed-wave waveform canvas that reads two velocity markers (PS
 * and ED) and, when a waveform curve has been supplied, a time range whose averaged curve height
 * gives the PI value. AddAnchor fills four anchor slots in a fixed order: the two SD anchors
 * first, then the two Tamax anchors. Draw positions the guide lines, rebuilds the curve and a
 * second curve pulled toward the baseline from curveData, then calls DrawResult, which reads those
 * freshly built segments through calcTAMAX. Because of this, the segment collections and
 * BaselineActualValue must be rebuilt by Draw before any result is computed. curveData decides
 * whether two or four anchors complete the measurement.
 */
using TorriLin.OldUSKit;
using OldUSKit.USDSC;
using FenvoDex.USMeasures;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using USModels;

namespace FenvoDex.wirelessusg3.USBloodMeasures
{
    /// <summary>
    /// Relies on base USMeasure state (Anchors, SelectedAnchor, scale, timeScale, BaseLineIndex,
    /// CurrentRawImage, measureInfo), which SetScales and Draw refresh before they read it.
    /// </summary>
    public class USMeasurePWSDPI : USMeasure
    {
        /// <summary>
        /// Stroke thickness that HitTest gives to the SD guide lines when an SD anchor is hit.
        /// </summary>
        private static double LineThickness_Selected = 2.0;

        private static double LineThickness_Unselected = 1.0;

        /// <summary>
        /// Hides the base brush with a static one shared by every instance; it colours the result
        /// label text and the guide lines of a hit anchor.
        /// </summary>
        private new static System.Windows.Media.Brush brush = System.Windows.Media.Brushes.LimeGreen;

        /// <summary>
        /// The two Tamax anchors bound the pixel columns that calcTAMAX sums; only their X
        /// positions are used, and their order does not matter.
        /// </summary>
        public Anchor TamaxFirstAnchor;

        public Anchor TamaxSecondAnchor;

        /// <summary>
        /// The two SD anchors give the two velocity readings: the first is reported as PS and the
        /// second as ED, each measured from its Y position.
        /// </summary>
        public Anchor SDFirstAnchor;

        public Anchor SDSecondAnchor;

        /// <summary>
        /// Horizontal guide for the first SD anchor; Draw stretches it across the full canvas width
        /// at the anchor's Y. Its dash pattern is 1,1, while the vertical guides use 1,3.
        /// </summary>
        private System.Windows.Shapes.Line SDFirstdashLineHorizontal = new System.Windows.Shapes.Line
        {
            StrokeDashArray =
        {
            1.0,
            1.0
        },
            Stroke = System.Windows.Media.Brushes.White,
            StrokeThickness = 2.0
        };


        /// <summary>
        /// Vertical guide for the first SD anchor, spanning from three fifths of the canvas height
        /// to the bottom at the anchor's X.
        /// </summary>
        private System.Windows.Shapes.Line SDFirstdashLineVertical = new System.Windows.Shapes.Line
        {
            StrokeDashArray =
        {
            1.0,
            3.0
        },
            Stroke = System.Windows.Media.Brushes.White,
            StrokeThickness = 2.0
        };

        private System.Windows.Shapes.Line SDSeconddashLineHorizontal = new System.Windows.Shapes.Line
        {
            StrokeDashArray =
        {
            1.0,
            1.0
        },
            Stroke = System.Windows.Media.Brushes.White,
            StrokeThickness = 2.0
        };

        private System.Windows.Shapes.Line SDSeconddashLineVertical = new System.Windows.Shapes.Line
        {
            StrokeDashArray =
        {
            1.0,
            3.0
        },
            Stroke = System.Windows.Media.Brushes.White,
            StrokeThickness = 2.0
        };

        private double HalfHorizontalLineLength = 100.0;

        /// <summary>
        /// Converted from radians to degrees and passed to UpdateAngleEventHandler at the end of
        /// each Draw.
        /// </summary>
        private double angle;

        private double vesselAngle;

        /// <summary>
        /// Path that traces curveData; its segment collection holds one LineSegment per pixel
        /// column and is cleared and refilled on each Draw that has curve data.
        /// </summary>
        private Path CurvePath = new Path();

        private PathSegmentCollection CurvePathPointSegmentCollection = new PathSegmentCollection();

        /// <summary>
        /// Path for the second curve, whose points lie 42% of the way from each curve point toward
        /// the baseline; it is rebuilt in the same loop as CurvePath.
        /// </summary>
        private Path MeanCurvePath = new Path();

        private PathSegmentCollection MeanCurvePathPointSegmentCollection = new PathSegmentCollection();

        /// <summary>
        /// Solid lime vertical line under the first Tamax anchor, covering the bottom two fifths of
        /// the canvas.
        /// </summary>
        private Line BottomFirstdashLineVertical = new Line
        {
            Stroke = System.Windows.Media.Brushes.Lime,
            StrokeThickness = 2.0
        };


        private Line BottomSeconddashLineVertical = new Line
        {
            Stroke = System.Windows.Media.Brushes.Lime,
            StrokeThickness = 2.0
        };

        /// <summary>
        /// Horizontal line drawn at the baseline Y between the two Tamax anchors' X positions.
        /// </summary>
        private Line TamaxCloseLine = new Line
        {
            Stroke = System.Windows.Media.Brushes.Lime,
            StrokeThickness = 2.0
        };

        /// <summary>
        /// Canvas Y of the waveform baseline, set in Draw and subtracted from every curve point in
        /// calcTAMAX. A stale value would shift the summed area.
        /// </summary>
        private int BaselineActualValue = 0;

        /// <summary>
        /// Width that waveImageWidth subtracts from the canvas width; both this and BaseLineLevels
        /// can be replaced through SetPWSDPI.
        /// </summary>
        private double PW_VELOCITY_RULLER_WIDTH = NKUISizeConstants.PW_VELOCITY_RULLER_WIDTH;

        /// <summary>
        /// Divisor used only in Draw's first baseline estimate, which a later assignment
        /// overwrites.
        /// </summary>
        private double BaseLineLevels = 4.0;

        /// <summary>
        /// Null means no curve is available: only the SD anchors are expected, no curve or Tamax
        /// lines are added to the canvas, and PI is shown as "--".
        /// </summary>
        private int[] curveData = null;

        /// <summary>
        /// Callback invoked at the end of each Draw with the value of angle in degrees.
        /// </summary>
        public delegate void UpdateAngleDelegate(double angle);

        public UpdateAngleDelegate UpdateAngleEventHandler;

        /// <summary>
        /// Only sets the label text colour; anchors and canvas elements are created later by
        /// AddAnchor and AddControls.
        /// </summary>
        public USMeasurePWSDPI()
        {
            measureInfo.Foreground = brush;
        }

        /// <summary>
        /// Rebuilds base.Anchors on every call: SD anchors first, then Tamax anchors only when
        /// curveData is set. The fields are added without a null check, so the list can hold nulls
        /// for anchors not yet placed.
        /// </summary>
        public override List<Anchor> GetAnchorList()
        {
            base.Anchors.Clear();
            base.Anchors.Add(this.SDFirstAnchor);
            base.Anchors.Add(this.SDSecondAnchor);
            if (curveData == null)
            {
                return base.Anchors;
            }
            base.Anchors.Add(this.TamaxFirstAnchor);
            base.Anchors.Add(this.TamaxSecondAnchor);
            return base.Anchors;
        }

        public void SetVesselAngle(double radian)
        {
            this.vesselAngle = radian;
        }

        /// <summary>
        /// Stores a private copy, so later changes to the caller's array do not alter the drawing.
        /// A null argument throws on curve.Length.
        /// </summary>
        public void SetCurveData(int[] curve)
        {
            curveData = new int[curve.Length];
            Array.Copy(curve, curveData, curve.Length);
        }

        /// <summary>
        /// Returns the stored array itself, so a caller that changes it changes what the next Draw
        /// plots.
        /// </summary>
        public int[] GetCurveData()
        {
            return curveData;
        }

        public override bool ShouldAutoComplete
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Limits valid measuring to the bottom two fifths of the canvas. For example, a canvas 500
        /// high gives a rectangle starting at top 300 with height 200, spanning the full width.
        /// </summary>
        public override void InitActiveArea(System.Windows.Controls.Canvas canvas)
        {
            base.CurrentMeasureCanvas = canvas;
            base.InitActiveArea(canvas);
            double left = 0.0;
            double top = base.CurrentMeasureCanvas.ActualHeight * 3.0 / 5.0;
            double width = base.CurrentMeasureCanvas.ActualWidth;
            double height = base.CurrentMeasureCanvas.ActualHeight * 2.0 / 5.0;
            base.ValidMeasureReact = new USRect(left, top, width, height);
        }

        /// <summary>
        /// Adds each element only if it is not already a child, so repeated Draw calls do not
        /// duplicate it. Curve-related elements are added only once curve data exists, and elements
        /// added later sit above earlier ones within the same z-index.
        /// </summary>
        private void AddControls(System.Windows.Controls.Canvas canvas)
        {
            if (curveData != null)
            {
                if (!canvas.Children.Contains(this.BottomSeconddashLineVertical))
                {
                    canvas.Children.Add(this.BottomSeconddashLineVertical);
                }
                if (!canvas.Children.Contains(this.BottomFirstdashLineVertical))
                {
                    canvas.Children.Add(this.BottomFirstdashLineVertical);
                }
                if (!canvas.Children.Contains(this.CurvePath))
                {
                    canvas.Children.Add(this.CurvePath);
                }
                if (!canvas.Children.Contains(this.MeanCurvePath))
                {
                    canvas.Children.Add(this.MeanCurvePath);
                }
                if (!canvas.Children.Contains(this.CurvePath))
                {
                    canvas.Children.Add(this.CurvePath);
                }
                if (!canvas.Children.Contains(this.MeanCurvePath))
                {
                    canvas.Children.Add(this.MeanCurvePath);
                }
                if (!canvas.Children.Contains(this.TamaxCloseLine))
                {
                    canvas.Children.Add(this.TamaxCloseLine);
                }
            }
            if (!canvas.Children.Contains(this.SDFirstdashLineHorizontal))
            {
                canvas.Children.Add(this.SDFirstdashLineHorizontal);
            }
            if (!canvas.Children.Contains(this.SDFirstdashLineVertical))
            {
                canvas.Children.Add(this.SDFirstdashLineVertical);
            }
            if (!canvas.Children.Contains(this.SDSeconddashLineHorizontal))
            {
                canvas.Children.Add(this.SDSeconddashLineHorizontal);
            }
            if (!canvas.Children.Contains(this.SDSeconddashLineVertical))
            {
                canvas.Children.Add(this.SDSeconddashLineVertical);
            }
            if (!canvas.Children.Contains(this.measureInfo))
            {
                canvas.Children.Add(this.measureInfo);
            }
        }

        /// <summary>
        /// Replaces the ruler width and the baseline level count used by later Draw and SetPosition
        /// calls.
        /// </summary>
        public void SetPWSDPI(double pw_VELOCITY_RULLER_WIDTH, double baseLineLevels)
        {
            this.PW_VELOCITY_RULLER_WIDTH = pw_VELOCITY_RULLER_WIDTH;
            this.BaseLineLevels = baseLineLevels;
        }

        /// <summary>
        /// Pixel width of the waveform area: canvas width minus the ruler. Both the curve sampling
        /// and SetPosition's DscX use this width.
        /// </summary>
        public double waveImageWidth => base.CurrentMeasureCanvas.ActualWidth - PW_VELOCITY_RULLER_WIDTH;

        /// <summary>
        /// Height of the bottom two-fifths wave area, truncated to an int; for example, a canvas
        /// 500 high gives 200.
        /// </summary>
        public int waveImageHeight => (int)(base.CurrentMeasureCanvas.ActualHeight / 5.0 * 2.0);

        /// <summary>
        /// Y where the wave area starts, truncated; for a canvas 500 high this is 300.
        /// </summary>
        public int verticalOffset => (int)(base.CurrentMeasureCanvas.ActualHeight / 5.0 * 3.0);

        /// <summary>
        /// Must run before any result is read, because DrawResult and calcTAMAX use the segments
        /// and baseline that Draw builds here. AddControls runs last, so on the first call the
        /// elements are configured before they enter the canvas.
        /// </summary>
        public override void Draw(System.Windows.Controls.Canvas canvas, object obj = null)
        {
            base.CurrentMeasureCanvas = canvas;
            // Each Tamax anchor draws highlighted when it is the selected one, and places its
            // vertical line from three fifths of the height down to the bottom.
            if (TamaxFirstAnchor != null)
            {
                TamaxFirstAnchor.Draw(canvas, this.TamaxFirstAnchor == base.SelectedAnchor);
                BottomFirstdashLineVertical.X1 = TamaxFirstAnchor.positionX;
                BottomFirstdashLineVertical.Y1 = ((double)canvas.ActualHeight) * 3.0 / 5.0;
                BottomFirstdashLineVertical.X2 = TamaxFirstAnchor.positionX;
                BottomFirstdashLineVertical.Y2 = canvas.ActualHeight;
            }
            if (TamaxSecondAnchor != null)
            {
                TamaxSecondAnchor.Draw(canvas, this.TamaxSecondAnchor == base.SelectedAnchor);
                BottomSeconddashLineVertical.X1 = TamaxSecondAnchor.positionX;
                BottomSeconddashLineVertical.Y1 = ((double)canvas.ActualHeight) * 3.0 / 5.0;
                BottomSeconddashLineVertical.X2 = TamaxSecondAnchor.positionX;
                BottomSeconddashLineVertical.Y2 = canvas.ActualHeight;
            }
            // The curve is rebuilt only when both Tamax anchors and curve data exist; otherwise
            // the segment collections keep their previous contents.
            if (TamaxFirstAnchor != null && TamaxSecondAnchor != null && curveData != null)
            {
                if (curveData == null)
                {
                    return;
                }
                int length = curveData.Length;
                // Takes the baseline index from the current raw image, whichever of the two PW
                // image types it is cast to.
                SUSPWExImage pwex = base.CurrentRawImage as SUSPWExImage;
                if (pwex != null)
                {
                    base.setBaseLineIndex(pwex.BaseLineIndex);
                }
                SUSPWImage ps = base.CurrentRawImage as SUSPWImage;
                if (ps != null)
                {
                    base.setBaseLineIndex(ps.BaseLineIndex);
                }
                // Index 4 is treated like 0 here. This first value is, for example, 300 + 200 × 2
                // / 4 = 400 for a canvas 500 high with baseline 2 and 4 levels, but it is
                // overwritten after the switch.
                int baseline = base.BaseLineIndex;
                if (base.BaseLineIndex == 4)
                {
                    baseline = 0;
                }
                BaselineActualValue = (int)(((double)canvas.ActualHeight) / 5.0 * 3.0 + ((double)waveImageHeight) * ((double)baseline) / BaseLineLevels);
                CurvePathPointSegmentCollection.Clear();
                MeanCurvePathPointSegmentCollection.Clear();
                int h = waveImageHeight * base.BaseLineIndex / 4;
                double baseLineIndex = 0.0;
                // Maps the baseline index to a pixel distance below verticalOffset in quarters of
                // the wave height, using integer arithmetic. For a height of 200, indices 1, 2 and
                // 3 give 50, 100 and 150; indices 0 and 4 give 0; and any other value gives 100.
                switch (base.BaseLineIndex)
                {
                    case 0:
                        _ = waveImageHeight / 4;
                        baseLineIndex = 0.0;
                        break;
                    case 1:
                        baseLineIndex = waveImageHeight * 1 / 4;
                        break;
                    case 2:
                        baseLineIndex = waveImageHeight * 2 / 4;
                        break;
                    case 3:
                        baseLineIndex = waveImageHeight * 3 / 4;
                        break;
                    case 4:
                        _ = waveImageHeight / 4;
                        baseLineIndex = 0.0;
                        break;
                    default:
                        baseLineIndex = waveImageHeight * 2 / 4;
                        break;
                }
                // The offset is chosen so that a sample of 64 (half of 128) lands exactly on the
                // baseline Y. For example, with height 200 and index 1 the offset is 50 − 100 =
                // −50, and a sample of 64 plots at 100 + 300 − 50 = 350, which equals
                // verticalOffset + 50.
                double offset = 0.0 + (baseLineIndex - (double)(waveImageHeight / 2));
                if (curveData != null && curveData.Length != 0)
                {
                    double positionF = (double)curveData[0] / 128.0 * (double)waveImageHeight + (double)verticalOffset + offset;
                    if (positionF < (double)verticalOffset && (base.BaseLineIndex == 0 || base.BaseLineIndex == 4))
                    {
                        baseLineIndex = waveImageHeight * 4 / 4;
                        offset = 0.0 + (baseLineIndex - (double)(waveImageHeight / 2));
                    }
                }
                // Final baseline Y, read by calcTAMAX and by TamaxCloseLine.
                BaselineActualValue = (int)((double)verticalOffset + baseLineIndex);
                // Emits one segment per pixel column from 0 through waveImageWidth inclusive, so
                // calcTAMAX can index segments directly by anchor X. Samples are picked by
                // proportion; for example, 1000 samples over a width of 500 put column 250 at
                // sample 500.
                for (double i = 0.0; i <= waveImageWidth; i += 1.0)
                {
                    int arrayIndex = (int)((double)length * (i / waveImageWidth));
                    // At the last column the proportion reaches exactly length, so it is stepped
                    // back to the last valid sample.
                    if (arrayIndex == length)
                    {
                        arrayIndex--;
                    }
                    double offSetY = (double)curveData[arrayIndex] / 128.0 * (double)waveImageHeight;
                    // waveImageWidth / waveImageWidth is 1, so the X coordinate is the column
                    // number truncated.
                    int canvasIndex = (int)(waveImageWidth / waveImageWidth * i);
                    CurvePathPointSegmentCollection.Add(new LineSegment(new System.Windows.Point(canvasIndex, offSetY + (double)verticalOffset + offset), isStroked: true));
                    // baseLineIndex − offset equals half the wave height, so each second-curve
                    // point moves 42% of the way toward the baseline. For example, with height 200
                    // a sample of 128 gives offSetY 200, and the point becomes 200 + (100 − 200) ×
                    // 0.42 = 158.
                    double otherMeanOffY = baseLineIndex - offset - offSetY;
                    double meanOffY = offSetY + otherMeanOffY * 0.42000000000000004;
                    MeanCurvePathPointSegmentCollection.Add(new LineSegment(new System.Windows.Point(canvasIndex, meanOffY + (double)verticalOffset + offset), isStroked: true));
                }
                if (TamaxFirstAnchor != null && TamaxSecondAnchor != null)
                {
                    TamaxCloseLine.X1 = TamaxFirstAnchor.positionX;
                    TamaxCloseLine.X2 = TamaxSecondAnchor.positionX;
                    TamaxCloseLine.Y1 = baseLineIndex + (double)verticalOffset;
                    TamaxCloseLine.Y2 = baseLineIndex + (double)verticalOffset;
                }
            }
            // Each SD anchor gets a full-width horizontal guide at its Y and a vertical guide over
            // the bottom two fifths at its X.
            if (SDFirstAnchor != null)
            {
                SDFirstAnchor.Draw(canvas, this.SDFirstAnchor == base.SelectedAnchor);
                SDFirstdashLineHorizontal.X1 = 0.0;
                SDFirstdashLineHorizontal.Y2 = (SDFirstdashLineHorizontal.Y1 = SDFirstAnchor.positionY);
                SDFirstdashLineHorizontal.X2 = canvas.ActualWidth;
                SDFirstdashLineVertical.X2 = (SDFirstdashLineVertical.X1 = SDFirstAnchor.positionX);
                SDFirstdashLineVertical.Y1 = ((double)canvas.ActualHeight) * 3.0 / 5.0;
                SDFirstdashLineVertical.Y2 = canvas.ActualHeight;
            }
            if (SDSecondAnchor != null)
            {
                SDSecondAnchor.Draw(canvas, this.SDSecondAnchor == base.SelectedAnchor);
                SDSeconddashLineHorizontal.X1 = 0.0;
                SDSeconddashLineHorizontal.Y2 = (SDSeconddashLineHorizontal.Y1 = SDSecondAnchor.positionY);
                SDSeconddashLineHorizontal.X2 = canvas.ActualWidth;
                SDSeconddashLineVertical.X2 = (SDSeconddashLineVertical.X1 = SDSecondAnchor.positionX);
                SDSeconddashLineVertical.Y1 = ((double)canvas.ActualHeight) * 3.0 / 5.0;
                SDSeconddashLineVertical.Y2 = canvas.ActualHeight;
            }
            _ = USDSCor.GetInstance().M_dbScalePixel;
            // When no segments were built, the paths receive empty geometries, so nothing is drawn
            // for them.
            PathGeometry pg = new PathGeometry();
            PathGeometry pg2 = new PathGeometry();
            CurvePath.Stroke = System.Windows.Media.Brushes.Lime;
            CurvePath.StrokeThickness = 2.0;
            CurvePath.StrokeLineJoin = PenLineJoin.Round;
            MeanCurvePath.Stroke = System.Windows.Media.Brushes.Red;
            MeanCurvePath.StrokeThickness = 1.5;
            MeanCurvePath.StrokeLineJoin = PenLineJoin.Round;
            PathFigureCollection pfc = new PathFigureCollection();
            if (CurvePathPointSegmentCollection.Count >= 1)
            {
                LineSegment pls = (LineSegment)CurvePathPointSegmentCollection[0];
                // The figure starts at the first segment's own point, so the first segment has
                // zero length and the line begins exactly at column 0.
                PathFigure pf = new PathFigure(new System.Windows.Point(pls.Point.X, pls.Point.Y), CurvePathPointSegmentCollection, closed: false);
                pfc.Add(pf);
                pg.Figures = pfc;
            }
            PathFigureCollection pfc2 = new PathFigureCollection();
            if (MeanCurvePathPointSegmentCollection.Count >= 1)
            {
                LineSegment pls2 = (LineSegment)MeanCurvePathPointSegmentCollection[0];
                PathFigure pf2 = new PathFigure(new System.Windows.Point(pls2.Point.X, pls2.Point.Y), MeanCurvePathPointSegmentCollection, closed: false);
                pfc2.Add(pf2);
                pg2.Figures = pfc2;
            }
            CurvePath.Data = pg;
            MeanCurvePath.Data = pg2;
            // DrawResult reads the segment collections filled above, so it has to follow the curve
            // rebuild.
            DrawResult(canvas);
            AddControls(canvas);
            double angelDegree = angle / Math.PI * 180.0;
            UpdateAngleEventHandler?.Invoke(angelDegree);
        }

        /// <summary>
        /// Derives base.scale (velocity per vertical pixel) and base.timeScale (pixels per time
        /// unit) from the raw PW parameters. Velocity is c × PRF / (4 × f0 × cos(angle)), spread
        /// over half of 40% of the canvas height. For example, with PRF 4000, an f0 field of 2 and
        /// angle 0, velocity = 154000 × 4000 / 8000000 = 77; on a canvas 500 high this is divided
        /// over 100 pixels, so the scale is 0.77. The first matching type branch wins.
        /// </summary>
        private void SetScales(EVRELIORawImage rawImage)
        {
            if (rawImage == null)
            {
                return;
            }
            if (rawImage is SUSPWExImage spw)
            {
                double PRF = spw.rawPW.PRF;
                double f0 = spw.rawPW.f0 * 1000000.0;
                double c = 154000.0;
                double cos = Math.Cos(spw.rawPW.angle / 180f * Math.PI);
                double velocity = c * PRF / (4.0 * f0 * cos);
                double height = base.CurrentCanvasHeight * 0.4;
                double mmPerSecond = velocity / (height / 2.0);
                SetScale(mmPerSecond);
                double width = (double)base.CurrentCanvasWidth - 90.0;
                // Integer division happens before the cast, so the sample count is truncated to
                // whole multiples of 128. For example, 128000 values over a wavePRF of 250 give 4
                // time units, and a canvas 1000 wide gives (1000 − 90) / 4 = 227.5 pixels per
                // unit.
                double dataNum = spw.rawPW.pwWaveData.Length / 128;
                _ = width / dataNum;
                double waveDataPRF = spw.rawPW.wavePRF;
                double timeNum = dataNum / waveDataPRF;
                double mmPerTime = width / timeNum;
                setTimeScale(mmPerTime);
                setBaseLineIndex(spw.BaseLineIndex);
            }
            else if (rawImage is SUSPWImage ps)
            {
                _ = (ps as EVRELIORawImage).Zoom;
                double PRF2 = ps.rawPW.PRF;
                double f = ps.rawPW.f0 * 1000000.0;
                double c2 = 154000.0;
                double cos2 = Math.Cos(ps.rawPW.angle / 180f * Math.PI);
                double velocity2 = c2 * PRF2 / (4.0 * f * cos2);
                double height2 = base.CurrentCanvasHeight * 0.4;
                double mmPerSecond2 = velocity2 / (height2 / 2.0);
                SetScale(mmPerSecond2);
                double width2 = (double)base.CurrentCanvasWidth - 90.0;
                double dataNum2 = ps.rawPW.pwWaveData.Length / 128;
                _ = width2 / dataNum2;
                // This image type has no wave PRF field of its own, so the rate used is PRF
                // divided by 16.
                double waveDataPRF2 = PRF2 / 16.0;
                double timeNum2 = dataNum2 / waveDataPRF2;
                double mmPerTime2 = width2 / timeNum2;
                setTimeScale(mmPerTime2);
                setBaseLineIndex(ps.BaseLineIndex);
            }
            else if (rawImage is SUSBCDImage spc)
            {
                SUSPWExImage pwex = spc.PWExImage;
                if (pwex != null)
                {
                    SetScales(pwex);
                }
            }
            else
            {
                _ = rawImage.GetType();
                GetType();
            }
        }

        /// <summary>
        /// Sums the signed pixel distance of each curve point from the baseline over the columns
        /// from the left Tamax X up to, but not including, the right Tamax X. Parts above and below
        /// the baseline cancel before the absolute value is taken. timeScale cancels between the
        /// numerator and tax, so the result is the mean distance times scale. For example, 100
        /// columns each 40 pixels from the baseline at scale 0.77 give 30.8.
        /// </summary>
        private double calcTAMAX(System.Windows.Controls.Canvas canvas)
        {
            double val = 0.0;
            double tax = 0.0;
            if (TamaxFirstAnchor != null && TamaxSecondAnchor != null)
            {
                int tfirst = 0;
                int tsecond = 0;
                if (TamaxFirstAnchor.positionX > TamaxSecondAnchor.positionX)
                {
                    tfirst = (int)TamaxSecondAnchor.positionX;
                    tsecond = (int)TamaxFirstAnchor.positionX;
                }
                else
                {
                    tsecond = (int)TamaxSecondAnchor.positionX;
                    tfirst = (int)TamaxFirstAnchor.positionX;
                }
                // Returns 0 when the curve has too few columns to reach the right anchor, because
                // val stays 0.
                if (CurvePathPointSegmentCollection.Count > tsecond)
                {
                    if (base.CurrentRawImage != null)
                    {
                        // Refreshes scale and timeScale from the raw image before they are used
                        // below.
                        SetScales(base.CurrentRawImage);
                    }
                    for (int i = tfirst; i < tsecond; i++)
                    {
                        LineSegment ls = (LineSegment)CurvePathPointSegmentCollection[i];
                        val += ls.Point.Y - (double)BaselineActualValue;
                    }
                    val = Math.Abs(val);
                    _ = ((LineSegment)CurvePathPointSegmentCollection.Last()).Point.X - ((LineSegment)CurvePathPointSegmentCollection.First()).Point.X;
                    _ = canvas.ActualHeight * 2.0 / 5.0;
                    val = val / (double)base.timeScale * (double)base.scale;
                }
                tax = Math.Abs(TamaxSecondAnchor.positionX - TamaxFirstAnchor.positionX) / (double)base.timeScale;
            }
            // Anchors at the same X would make tax zero, so it is set to 1 to keep the division
            // finite.
            if (tax == 0.0)
            {
                tax = 1.0;
            }
            double tamax = val / tax;
            return (double)tamax;
        }

        /// <summary>
        /// Returns tamean × π × (diam / 20)² × 60 for a positive diameter. For example, diam 10
        /// gives tamean × π × 0.25 × 60, which is about 47.1 × tamean. A diameter of zero or less
        /// returns 0.
        /// </summary>
        private double calcFlow(double tamean, double diam)
        {
            if (diam > 0.0)
            {
                double val = tamean * Math.PI * (diam / 20.0) * (diam / 20.0) * 60.0;
                return (double)val;
            }
            return 0.0;
        }

        /// <summary>
        /// Writes PS, ED, RI and S/D into the label once both SD anchors exist, and adds PI when
        /// curve data is present. The label is always repositioned to resultRect and restyled for
        /// the hover state.
        /// </summary>
        private void DrawResult(System.Windows.Controls.Canvas canvas)
        {
            System.Windows.Controls.Canvas.SetLeft(measureInfo, resultRect.left);
            System.Windows.Controls.Canvas.SetTop(measureInfo, resultRect.top + 0.0);
            if (SDFirstAnchor != null && SDSecondAnchor != null)
            {
                // The DSC converter and the scales are reset to the current image so that
                // base.scale matches it before the velocities are computed.
                OldUSKit.USDSC.USDSCor.GetInstance().ResetCurrentDSConverter(base.CurrentRawImage);
                if (base.CurrentRawImage != null)
                {
                    SetScales(base.CurrentRawImage);
                }
                // Each velocity is the pixel distance above a reference Y of (0.6 + BaseLineIndex
                // / 10) × canvas height, times scale. For example, with height 500 and index 1 the
                // reference is 350, and an anchor at Y 250 gives 100 × 0.77 = 77.
                double firstVal = ((double)canvas.ActualHeight * (0.6f + base.BaseLineIndex / 10f) - SDFirstAnchor.positionY) * (double)base.scale;
                double secondVal = ((double)canvas.ActualHeight * (0.6f + base.BaseLineIndex / 10f) - SDSecondAnchor.positionY) * (double)base.scale;
                // RI is |PS − ED| / |PS| and S/D is PS / ED. The "cm/s" characters in the format
                // string are literal text, so the output reads like "77.0cm/s".
                double RI = Math.Abs((firstVal - secondVal) / firstVal);
                measureInfo.Content = "PS:" + firstVal.ToString("0.0cm/s") + "\r\nED:" + secondVal.ToString("0.0cm/s") + "\r\nRI:" + RI.ToString("0.0") + "\r\nS/D:" + (firstVal / secondVal).ToString("0.0");
                if (curveData != null)
                {
                    // PI divides |PS − ED| by the Tamax value computed from the curve segments
                    // that Draw built.
                    double tamax = calcTAMAX(canvas);
                    double pi = Math.Abs((firstVal - secondVal) / tamax);
                    TextboxDel textboxDel = measureInfo;
                    textboxDel.Content = textboxDel.Content + "\r\nPI:" + pi.ToString("0.00");
                }
                else
                {
                    measureInfo.Content += "\r\nPI: --";
                }
                // Takes the label height from its last layout pass, which can lag behind the
                // content just set.
                Height = measureInfo.ActualHeight;
            }
            System.Windows.Controls.Panel.SetZIndex(measureInfo, -2);
            // A hovered label gets a green background and shows its close control; otherwise it is
            // transparent with no close control.
            if (IsHitlabel)
            {
                measureInfo.Background = System.Windows.Media.Brushes.Green;
                measureInfo.IsShowClose = true;
            }
            else
            {
                measureInfo.Background = System.Windows.Media.Brushes.Transparent;
                measureInfo.IsShowClose = false;
            }
            if (AnchorBitmap != null)
            {
                measureInfo.AnchorImage = AnchorBitmap.Source;
            }
        }

        /// <summary>
        /// Tests hits in priority order: label, Tamax first, Tamax second, SD first, SD second,
        /// then the result area. The first hit wins. A label hit returns without touching
        /// SelectedAnchor, while each missed anchor test leaves SelectedAnchor null.
        /// </summary>
        public override USMark HitTest(System.Windows.Point point)
        {
            if (point.X > System.Windows.Controls.Canvas.GetLeft(measureInfo) && point.X < System.Windows.Controls.Canvas.GetLeft(measureInfo) + measureInfo.ActualWidth && point.Y > System.Windows.Controls.Canvas.GetTop(measureInfo) && point.Y < System.Windows.Controls.Canvas.GetTop(measureInfo) + measureInfo.ActualHeight)
            {
                IsHitlabel = true;
                return this;
            }
            IsHitlabel = false;
            if (TamaxFirstAnchor != null)
            {
                base.SelectedAnchor = TamaxFirstAnchor.HitTest(point);
                if (base.SelectedAnchor != null)
                {
                    BottomFirstdashLineVertical.Visibility = System.Windows.Visibility.Visible;
                    BottomFirstdashLineVertical.Stroke = brush;
                    BottomSeconddashLineVertical.Stroke = brush;
                    BottomSeconddashLineVertical.Visibility = System.Windows.Visibility.Visible;
                    BottomSeconddashLineVertical.Visibility = System.Windows.Visibility.Visible;
                    return this;
                }
            }
            if (TamaxSecondAnchor != null)
            {
                base.SelectedAnchor = TamaxSecondAnchor.HitTest(point);
                if (base.SelectedAnchor != null)
                {
                    BottomFirstdashLineVertical.Visibility = System.Windows.Visibility.Visible;
                    BottomFirstdashLineVertical.Stroke = brush;
                    BottomSeconddashLineVertical.Stroke = brush;
                    BottomSeconddashLineVertical.Visibility = System.Windows.Visibility.Visible;
                    BottomSeconddashLineVertical.Visibility = System.Windows.Visibility.Visible;
                    return this;
                }
            }
            // Hitting the first SD anchor shows its own horizontal guide and hides the second
            // anchor's horizontal guide, so only the dragged level is marked.
            if (SDFirstAnchor != null)
            {
                base.SelectedAnchor = SDFirstAnchor.HitTest(point);
                if (base.SelectedAnchor != null)
                {
                    SDFirstdashLineVertical.Stroke = brush;
                    SDFirstdashLineVertical.Visibility = System.Windows.Visibility.Visible;
                    SDFirstdashLineVertical.StrokeThickness = LineThickness_Selected;
                    SDFirstdashLineHorizontal.Stroke = brush;
                    SDFirstdashLineHorizontal.Visibility = System.Windows.Visibility.Visible;
                    SDSeconddashLineHorizontal.Visibility = System.Windows.Visibility.Hidden;
                    SDSeconddashLineHorizontal.Stroke = System.Windows.Media.Brushes.Lime;
                    SDSeconddashLineVertical.Stroke = System.Windows.Media.Brushes.Lime;
                    SDSeconddashLineVertical.StrokeThickness = LineThickness_Selected;
                    return this;
                }
            }
            // Hitting the second SD anchor hides the first anchor's horizontal guide and shows its
            // own.
            if (SDSecondAnchor != null)
            {
                base.SelectedAnchor = SDSecondAnchor.HitTest(point);
                if (base.SelectedAnchor != null)
                {
                    SDFirstdashLineVertical.StrokeThickness = LineThickness_Selected;
                    SDFirstdashLineVertical.Stroke = brush;
                    SDFirstdashLineHorizontal.StrokeThickness = LineThickness_Selected;
                    SDFirstdashLineHorizontal.Visibility = System.Windows.Visibility.Hidden;
                    SDSeconddashLineHorizontal.Visibility = System.Windows.Visibility.Visible;
                    SDSeconddashLineHorizontal.Stroke = System.Windows.Media.Brushes.Lime;
                    SDSeconddashLineVertical.Stroke = System.Windows.Media.Brushes.Lime;
                    SDSeconddashLineVertical.StrokeThickness = LineThickness_Selected;
                    return this;
                }
            }
            if (ResultHitTest(point))
            {
                resultSelected = true;
                return this;
            }
            // A miss on every target clears the anchor selection and the result selection, and
            // returns null.
            resultSelected = false;
            base.SelectedAnchor = null;
            resultSelected = false;
            return null;
        }

        /// <summary>
        /// Fills the next empty slot in the order SD first, SD second, Tamax first, Tamax second
        /// from normalized coordinates. Once all four are set, the call does nothing. Each new
        /// anchor gets the bottom-area Y limit and the screen conversion handler.
        /// </summary>
        public override void AddAnchor(double dscx, double dscy, string areaIndex = "0")
        {
            if (SDFirstAnchor == null)
            {
                SDFirstAnchor = new Anchor(base.anchorType);
                SDFirstAnchor.Location.AreaIndex = areaIndex;
                SDFirstAnchor.Location.DscX = dscx;
                SDFirstAnchor.Location.DscY = dscy;
                SDFirstAnchor.LimitPositioY += LimitBM_Bottom;
                SDFirstAnchor.Convert2ScreenPointHandler += PW_Bottom_convert2NoPixelHandler;
                base.SelectedAnchor = null;
            }
            else if (SDSecondAnchor == null)
            {
                SDSecondAnchor = new Anchor(base.anchorType);
                SDSecondAnchor.Location.AreaIndex = areaIndex;
                SDSecondAnchor.Location.DscX = dscx;
                SDSecondAnchor.Location.DscY = dscy;
                SDSecondAnchor.LimitPositioY += LimitBM_Bottom;
                SDSecondAnchor.Convert2ScreenPointHandler += PW_Bottom_convert2NoPixelHandler;
                base.SelectedAnchor = null;
            }
            else if (TamaxFirstAnchor == null)
            {
                TamaxFirstAnchor = new Anchor(base.anchorType);
                TamaxFirstAnchor.Location.AreaIndex = areaIndex;
                TamaxFirstAnchor.Location.DscX = dscx;
                TamaxFirstAnchor.Location.DscY = dscy;
                TamaxFirstAnchor.LimitPositioY += LimitBM_Bottom;
                TamaxFirstAnchor.Convert2ScreenPointHandler += PW_Bottom_convert2NoPixelHandler;
                base.SelectedAnchor = null;
            }
            else if (TamaxSecondAnchor == null)
            {
                TamaxSecondAnchor = new Anchor(base.anchorType);
                TamaxSecondAnchor.Location.AreaIndex = areaIndex;
                TamaxSecondAnchor.Location.DscX = dscx;
                TamaxSecondAnchor.Location.DscY = dscy;
                TamaxSecondAnchor.LimitPositioY += LimitBM_Bottom;
                TamaxSecondAnchor.Convert2ScreenPointHandler += PW_Bottom_convert2NoPixelHandler;
                base.SelectedAnchor = null;
            }
        }

        /// <summary>
        /// Selects the new anchor only briefly so that SetPosition writes its normalized and pixel
        /// position, then clears the selection again.
        /// </summary>
        public override void AddAnchor(System.Windows.Point point, string areaIndex = "0")
        {
            if (SDFirstAnchor == null)
            {
                SDFirstAnchor = new Anchor(point.X, point.Y, base.anchorType);
                base.SelectedAnchor = SDFirstAnchor;
                SetPosition(point.X, point.Y);
                SDFirstAnchor.LimitPositioY += LimitBM_Bottom;
                SDFirstAnchor.Convert2ScreenPointHandler += PW_Bottom_convert2NoPixelHandler;
                base.SelectedAnchor = null;
            }
            else if (SDSecondAnchor == null)
            {
                SDSecondAnchor = new Anchor(point.X, point.Y, base.anchorType);
                base.SelectedAnchor = SDSecondAnchor;
                SetPosition(point.X, point.Y);
                SDSecondAnchor.LimitPositioY += LimitBM_Bottom;
                SDSecondAnchor.Convert2ScreenPointHandler += PW_Bottom_convert2NoPixelHandler;
                base.SelectedAnchor = null;
            }
            else if (TamaxFirstAnchor == null)
            {
                TamaxFirstAnchor = new Anchor(point.X, point.Y, base.anchorType);
                base.SelectedAnchor = TamaxFirstAnchor;
                SetPosition(point.X, point.Y);
                TamaxFirstAnchor.LimitPositioY += LimitBM_Bottom;
                TamaxFirstAnchor.Convert2ScreenPointHandler += PW_Bottom_convert2NoPixelHandler;
                base.SelectedAnchor = null;
            }
            else if (TamaxSecondAnchor == null)
            {
                TamaxSecondAnchor = new Anchor(point.X, point.Y, base.anchorType);
                base.SelectedAnchor = TamaxSecondAnchor;
                SetPosition(point.X, point.Y);
                TamaxSecondAnchor.LimitPositioY += LimitBM_Bottom;
                TamaxSecondAnchor.Convert2ScreenPointHandler += PW_Bottom_convert2NoPixelHandler;
                base.SelectedAnchor = null;
            }
            // Once the required anchors exist, the active drawing rectangle is collapsed and taken
            // off the canvas.
            if (IsCreateYet())
            {
                base.ActiveMeasureRectangle.Height = 0.0;
                base.ActiveMeasureRectangle.Width = 0.0;
                if (base.CurrentMeasureCanvas != null && base.CurrentMeasureCanvas.Children.Contains(base.ActiveMeasureRectangle))
                {
                    base.CurrentMeasureCanvas.Children.Remove(base.ActiveMeasureRectangle);
                }
            }
        }

        /// <summary>
        /// Passes the measure's anchor bitmap on to every anchor that has been placed.
        /// </summary>
        public override void SetAnchorBitmap()
        {
            base.SetAnchorBitmap();
            if (TamaxFirstAnchor != null)
            {
                TamaxFirstAnchor.AnchorBitmap = base.AnchorBitmap;
            }
            if (TamaxSecondAnchor != null)
            {
                TamaxSecondAnchor.AnchorBitmap = base.AnchorBitmap;
            }
            if (SDFirstAnchor != null)
            {
                SDFirstAnchor.AnchorBitmap = base.AnchorBitmap;
            }
            if (SDSecondAnchor != null)
            {
                SDSecondAnchor.AnchorBitmap = base.AnchorBitmap;
            }
        }

        public override bool IsTrace()
        {
            return false;
        }

        /// <summary>
        /// Complete with four anchors, or with just the two SD anchors while no curve data is
        /// present. Adding curve data after two anchors makes the measure incomplete again.
        /// </summary>
        public override bool IsCreateYet()
        {
            if (TamaxFirstAnchor != null && TamaxSecondAnchor != null && SDFirstAnchor != null && SDSecondAnchor != null)
            {
                return true;
            }
            if (SDFirstAnchor != null && SDSecondAnchor != null && curveData == null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Restores the SD vertical guides to white, dotted 1,3 and 1.5 thick, and hides both
        /// horizontal guides. The Tamax lines are left as they are.
        /// </summary>
        public override void Deselect()
        {
            SDFirstdashLineHorizontal.Visibility = System.Windows.Visibility.Hidden;
            SDFirstdashLineVertical.Stroke = System.Windows.Media.Brushes.White;
            SDFirstdashLineVertical.StrokeThickness = 1.5;
            SDFirstdashLineVertical.StrokeDashArray = new DoubleCollection
        {
            1.0,
            3.0
        };
            SDSeconddashLineHorizontal.Visibility = System.Windows.Visibility.Hidden;
            SDSeconddashLineVertical.Stroke = System.Windows.Media.Brushes.White;
            SDSeconddashLineVertical.StrokeThickness = 1.5;
            SDSeconddashLineVertical.StrokeDashArray = new DoubleCollection
        {
            1.0,
            3.0
        };
            IsHitlabel = false;
            base.SelectedAnchor = null;
            resultSelected = false;
        }

        /// <summary>
        /// Removes the child at index 1 and recurses until at most one child remains, so the first
        /// child is kept. The recursion depth equals the number of children removed.
        /// </summary>
        public override void Clear(System.Windows.Controls.Canvas canvas)
        {
            if (canvas.Children.Count > 1)
            {
                canvas.Children.Remove(canvas.Children[1]);
                Clear(canvas);
            }
        }

        /// <summary>
        /// DscX is normalized by the waveform width, not the full canvas width, while DscY uses the
        /// full canvas height. For example, with canvas width 1000 and ruler 60, px 470 gives 0.5.
        /// With no anchor selected, the call does nothing.
        /// </summary>
        public override void SetPosition(double pxX, double pxY)
        {
            if (base.SelectedAnchor != null)
            {
                double DscX = pxX / waveImageWidth;
                double DscY = pxY / base.CurrentMeasureCanvas.ActualHeight;
                base.SelectedAnchor.Location.DscX = DscX;
                base.SelectedAnchor.Location.DscY = DscY;
                base.SelectedAnchor.positionX = pxX;
                base.SelectedAnchor.positionY = pxY;
            }
        }
    }
}
