/*
 * Draws and computes a pulsed-wave Doppler vessel measurement on a canvas split into two areas: an
 * upper image area (the top 60%) and a lower spectrum area (the bottom 40%). AddAnchor places six
 * anchors in a fixed order: two Tamax anchors bound a time range on the spectrum, two Dia anchors
 * mark the vessel diameter on the image, and two SD anchors mark the peak-systolic and
 * end-diastolic velocity levels. Dia anchors keep DSC coordinates mapped through CurrentSpirit,
 * while the other anchors keep fractions of the spectrum width and canvas height. Draw rebuilds
 * the sampled curve from the data given to SetCurveData and places the guide lines; DrawResult
 * then derives velocities, indices, diameter and flow into the measureInfo label, and the Dia
 * segment angle is raised in degrees through UpdateAngleEventHandler. InitActiveArea must run
 * before Draw or SetPosition, because both read CurrentMeasureCanvas.
 */
using TorriLin.OldUSKit;
using OldUSKit.USDSC;
using ScanConversion.ScanConversionPackage;
using FenvoDex.USMeasures;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using USModels;

namespace FenvoDex.wirelessusg3.USBloodMeasures
{
    /// <summary>
    /// Anchors, curve points and baseline state live on the instance, so one object serves one
    /// measurement on one canvas. HitTest and Deselect switch the guide lines between their
    /// selected and unselected looks.
    /// </summary>
    public class USMeasurePWVessel : USMeasure
    {
        /// <summary>
        /// Diameter 1st plot
        /// </summary>
        public Anchor DiaFirstAnchor;

        /// <summary>
        /// Diameter 2nd plot
        /// </summary>
        public Anchor DiaSecondAnchor;

        /// <summary>
        /// Tamax 1st plot
        /// </summary>
        public Anchor TamaxFirstAnchor;

        /// <summary>
        /// Tamax 2nd plot
        /// </summary>
        public Anchor TamaxSecondAnchor;

        /// <summary>
        /// S/D 1st plot
        /// </summary>
        public Anchor SDFirstAnchor;

        /// <summary>
        /// S/D 2nd plot
        /// </summary>
        public Anchor SDSecondAnchor;

        /// <summary>
        /// Pw速度尺的宽度
        /// </summary>
        private double PW_VELOCITY_RULLER_WIDTH;

        /// <summary>
        /// Pw的基线个数..
        /// </summary>
        private double BaseLineLevels;

        /// <summary>
        /// 测量线的角度
        /// </summary>
        private double angle;

        /// <summary>
        /// 血管的角度
        /// </summary>
        private double vesselAngle;

        /// <summary>
        /// BaselineActualValue 基线的实际位置..
        /// </summary>
        private int BaselineActualValue;

        /// <summary>
        /// Methods 获取当前Spirit
        /// </summary>
        public SCSpirit CurrentSpirit
        {
            // Fetches the spirit for the current raw image on every access and resizes its
            // destination to the full canvas width by 60% of its height, so DSC mapping lands in
            // the upper image area. For an 800-pixel-high canvas the destination is 480 pixels
            // high.
            get
            {
                SCSpirit spirit = USDscStudio.sharedInstance().GetSpirit(CurrentRawImage);
                spirit.setDestSize(CurrentCanvasWidth, CurrentCanvasHeight * 0.6);
                return spirit;
            }
        }

        /// <summary>
        /// Rebuilds the shared Anchors list in a fixed order: Tamax, then Dia, then SD, first
        /// before second. Anchors not yet placed are added as null, so the list always has six
        /// entries.
        /// </summary>
        public override List<Anchor> GetAnchorList()
        {
            Anchors.Clear();
            Anchors.Add(TamaxFirstAnchor);
            Anchors.Add(TamaxSecondAnchor);
            Anchors.Add(DiaFirstAnchor);
            Anchors.Add(DiaSecondAnchor);
            Anchors.Add(SDFirstAnchor);
            Anchors.Add(SDSecondAnchor);
            return Anchors;
        }

        /// <summary>
        /// Fields 当前测量的名称
        /// </summary>
        public string MeasureName = "USMeasurePWVesselDia";

        /// <summary>
        /// SD第一个参考线,横向的
        /// </summary>
        private Line SDFirstdashLineHorizontal = new Line()
        { StrokeDashArray = new DoubleCollection() { 1, 1 }, Stroke = Brushes.White, StrokeThickness = 2 };

        /// <summary>
        ///  SD第一个参考线,纵向
        /// </summary>
        private Line SDFirstdashLineVertical = new Line()
        { StrokeDashArray = new DoubleCollection() { 1, 3 }, Stroke = Brushes.White, StrokeThickness = 2 };

        /// <summary>
        ///  SD第二个参考线,横向的
        /// </summary>
        private Line SDSeconddashLineHorizontal = new Line()
        { StrokeDashArray = new DoubleCollection() { 1, 1 }, Stroke = Brushes.White, StrokeThickness = 2 };

        /// <summary>
        /// SD第二个参考线,纵向
        /// </summary>
        private Line SDSeconddashLineVertical = new Line()
        { StrokeDashArray = new DoubleCollection() { 1, 2 }, Stroke = Brushes.White, StrokeThickness = 2 };

        /// <summary>
        /// 一半的水平线长度
        /// </summary>
        private double HalfHorizontalLineLength = 100;//一半的水平线地长

        /// <summary>
        /// 曲线路径
        /// </summary>
        private Path CurvePath = new Path();//曲线路径

        /// <summary>
        /// 点集合
        /// </summary>
        private PathSegmentCollection CurvePathPointSegmentCollection = new PathSegmentCollection();

        //CurvePath2
        /// <summary>
        /// 平均曲线路径
        /// </summary>
        private Path MeanCurvePath = new Path();//曲线路径

        /// <summary>
        /// 点集合
        /// </summary>
        private PathSegmentCollection MeanCurvePathPointSegmentCollection = new PathSegmentCollection();

        /// <summary>
        /// Dia第一个参考线,横向的
        /// </summary>
        private Line DiaFirstdashLineHorizontal = new Line()
        { StrokeDashArray = new DoubleCollection() { 1, 1 }, Stroke = brush, StrokeThickness = LineThickness_Selected };

        /// <summary>
        /// Dia第一个参考线,纵向
        /// </summary>
        private Line DiaFirstdashLineVertical = new Line()
        { StrokeDashArray = new DoubleCollection() { 1, 0 }, Stroke = brush, Opacity = 0.75, StrokeThickness = LineThickness_Selected * 2 };

        /// <summary>
        /// Dia第二个参考线,横向的
        /// </summary>
        private Line DiaSeconddashLineHorizontal = new Line()
        { StrokeDashArray = new DoubleCollection() { 1, 1 }, Stroke = brush, StrokeThickness = LineThickness_Selected };

        /// <summary>
        /// BottomFirstdashLineVertical
        /// </summary>
        private Line BottomFirstdashLineVertical = new Line()
        { Stroke = Brushes.Lime, StrokeThickness = 2 };

        /// <summary>
        /// BottomSeconddashLineVertical
        /// </summary>
        private Line BottomSeconddashLineVertical = new Line()
        { Stroke = Brushes.Lime, StrokeThickness = 2 };

        /// <summary>
        /// Static, so it is already set when the instance field initializers above use it for the
        /// Dia guide lines.
        /// </summary>
        private static Brush brush = Brushes.LimeGreen;

        /// <summary>
        /// Used by the Dia line initializers and by HitTest when it emphasises the SD vertical
        /// lines.
        /// </summary>
        private static double LineThickness_Selected = 2;//被选中的线的宽度

        private static double LineThickness_Unselected = 1;//没有被选中的线的宽度

        //------------Set Class
        public USMeasurePWVessel(double pw_VELOCITY_RULLER_WIDTH, double baseLineLevels)
        {
            // Pixel width of the velocity ruler. It is subtracted from the canvas width to get the
            // spectrum width used by waveImageWidth and SetPosition.
            PW_VELOCITY_RULLER_WIDTH = pw_VELOCITY_RULLER_WIDTH;
            // Divisor that splits waveImageHeight into baseline steps in Draw.
            BaseLineLevels = baseLineLevels;
        }

        //------------Get Class

        public int waveImageWidth => (int)(CurrentMeasureCanvas.ActualWidth - PW_VELOCITY_RULLER_WIDTH);
        /// <summary>
        /// The spectrum area is the bottom two fifths of the canvas and starts three fifths down.
        /// For an 800-pixel-high canvas it is 320 pixels high and starts at y 480; the int casts
        /// drop fractions.
        /// </summary>
        public int waveImageHeight => (int)(CurrentMeasureCanvas.ActualHeight / 5 * 2);
        public int verticalOffset => (int)(CurrentMeasureCanvas.ActualHeight / 5 * 3);

        /// <summary>
        /// Fields 角度改变事件
        /// </summary>
        public UpdateAngleDelegate UpdateAngleEventHandler { get; set; }

        /// <summary>
        /// Receives the Dia segment angle in degrees at the end of each Draw call that does not
        /// return early.
        /// </summary>
        public delegate void UpdateAngleDelegate(double angle);

        public void SetVesselAngle(double radian)
        {
            vesselAngle = radian;
        }

        //--------------- Private Methods --------------------------------
        protected AnchorLocation GetAnchorLocation(double pxX, double pxY)//返回DSC坐标，这里计算很繁琐
        {
            // Converts a screen pixel back into DSC coordinates through the current spirit, whose
            // destination covers the upper 60% of the canvas. The area index is fixed to "0", the
            // only index GetScreenPoint maps back.
            AnchorLocation location = new AnchorLocation();
            SCPoint dscPoint = CurrentSpirit.reDscMap(new SCPoint(pxX, pxY));// 这里用了DSC的精确数据进行转换
            location.DscX = dscPoint.x;
            location.DscY = dscPoint.y;
            location.AreaIndex = "0";
            return location;
        }

        /// <summary>
        /// Moves the selected anchor and does nothing when no anchor is selected.
        /// </summary>
        public override void SetPosition(double pxX, double pxY)//这里设置位置.
        {
            if (SelectedAnchor == null) { return; }
            // Dia anchors sit on the image, so they store DSC coordinates through
            // GetAnchorLocation instead of fractions.
            if (SelectedAnchor == DiaFirstAnchor || SelectedAnchor == DiaSecondAnchor)
            {
                SelectedAnchor.Location = GetAnchorLocation(pxX, pxY);
                return;
            }
            // Tamax and SD anchors store fractions: x over the spectrum width (canvas width minus
            // ruler) and y over the whole canvas height. Example: canvas 1000 wide, ruler 50, pxX
            // 475 gives DscX 0.5.
            double unitX = pxX / (CurrentMeasureCanvas.ActualWidth - PW_VELOCITY_RULLER_WIDTH);
            double unitY = pxY / CurrentMeasureCanvas.ActualHeight;
            SelectedAnchor.Location.DscX = unitX;
            SelectedAnchor.Location.DscY = unitY;
        }

        /// <summary>
        /// Samples of the spectrum curve read by Draw. The field is null until SetCurveData runs,
        /// and while it is null Draw stops early.
        /// </summary>
        private int[] curveData;

        public void SetCurveData(int[] curve)
        {
            // Copies the input, so later changes to the caller's array do not alter the drawn
            // curve. A null argument throws at curve.Length.
            curveData = new int[curve.Length];
            Array.Copy(curve, curveData, curve.Length);
        }

        public int[] GetCurveData()
        {
            // Returns the internal array itself, so changes the caller makes to it show up on the
            // next Draw.
            return curveData;
        }

        /// <summary>
        /// Methods 判断是否为跟踪类型的..
        /// </summary>
        public override bool ShouldAutoComplete => false;

        //Add 当前...
        private void AddControls(Canvas canvas)
        {
            // Each visual is added only when it is absent, so Draw can call this on every redraw
            // without duplicating children. On the first add, visuals added later stack above
            // those added earlier.
            if (!canvas.Children.Contains(DiaFirstdashLineHorizontal))
            {
                canvas.Children.Add(DiaFirstdashLineHorizontal);
            }
            if (!canvas.Children.Contains(DiaFirstdashLineVertical))
            {
                canvas.Children.Add(DiaFirstdashLineVertical);
            }
            if (!canvas.Children.Contains(DiaSeconddashLineHorizontal))
            {
                canvas.Children.Add(DiaSeconddashLineHorizontal);
            }
            if (!canvas.Children.Contains(BottomSeconddashLineVertical))
            {
                canvas.Children.Add(BottomSeconddashLineVertical);
            }
            if (!canvas.Children.Contains(BottomFirstdashLineVertical))
            {
                canvas.Children.Add(BottomFirstdashLineVertical);
            }
            if (!canvas.Children.Contains(CurvePath))
            {
                canvas.Children.Add(CurvePath);
            }
            if (!canvas.Children.Contains(MeanCurvePath))
            {
                canvas.Children.Add(MeanCurvePath);
            }
            if (!canvas.Children.Contains(CurvePath))
            {
                canvas.Children.Add(CurvePath);
            }
            if (!canvas.Children.Contains(MeanCurvePath))
            {
                canvas.Children.Add(MeanCurvePath);
            }

            if (!canvas.Children.Contains(measureInfo))
            {
                canvas.Children.Add(measureInfo);
            }
            if (!canvas.Children.Contains(SDFirstdashLineHorizontal))
            {
                canvas.Children.Add(SDFirstdashLineHorizontal);
            }
            if (!canvas.Children.Contains(SDFirstdashLineVertical))
            {
                canvas.Children.Add(SDFirstdashLineVertical);
            }
            if (!canvas.Children.Contains(SDSeconddashLineHorizontal))
            {
                canvas.Children.Add(SDSeconddashLineHorizontal);
            }
            if (!canvas.Children.Contains(SDSeconddashLineVertical))
            {
                canvas.Children.Add(SDSeconddashLineVertical);
            }
        }

        //override 初始化当前活动的区域
        public override void InitActiveArea(Canvas canvas)
        {
            // Stores the canvas whose ActualWidth and ActualHeight are read by waveImageWidth,
            // waveImageHeight, verticalOffset and SetPosition. It must be set before any of those
            // run.
            CurrentMeasureCanvas = canvas;
        }

        // Draw
        public override void Draw(Canvas canvas, object obj = null)
        {
            // Each Tamax anchor gets a vertical line at its x position, from the top of the
            // spectrum area (three fifths down) to the canvas bottom.
            if (TamaxFirstAnchor != null)
            {
                TamaxFirstAnchor.Draw(canvas, TamaxFirstAnchor == SelectedAnchor);
                BottomFirstdashLineVertical.X1 = TamaxFirstAnchor.positionX;
                BottomFirstdashLineVertical.Y1 = canvas.ActualHeight * 3 / 5; ;//y1
                BottomFirstdashLineVertical.X2 = TamaxFirstAnchor.positionX;//x2
                BottomFirstdashLineVertical.Y2 = canvas.ActualHeight;//y2
            }
            if (TamaxSecondAnchor != null)
            {
                TamaxSecondAnchor.Draw(canvas, TamaxSecondAnchor == SelectedAnchor);
                BottomSeconddashLineVertical.X1 = TamaxSecondAnchor.positionX;
                BottomSeconddashLineVertical.Y1 = canvas.ActualHeight * 3 / 5;
                BottomSeconddashLineVertical.X2 = TamaxSecondAnchor.positionX;//x2
                BottomSeconddashLineVertical.Y2 = canvas.ActualHeight;
            }

            // The curve is rebuilt only once both Dia anchors exist; until then the path
            // collections keep whatever points they held.
            if (DiaFirstAnchor != null && DiaSecondAnchor != null)//曲线路径
            {
                // Without curve data Draw returns here, so for this call the SD anchors, curve
                // paths, result label, AddControls and the angle event are all skipped.
                if (curveData == null) { return; }
                // The sample count, used to stretch the samples across the spectrum width.
                double nWIDTH = curveData.Length;

                if (CurrentRawImage is SUSPWExImage peImage)
                {
                    // Refreshes the base baseline index from the PW image before the switch below
                    // reads it.
                    setBaseLineIndex(peImage.BaseLineIndex);
                }
                int tempBaseLine = BaseLineIndex;
                if (BaseLineIndex == 4) { tempBaseLine = 0; }

                BaselineActualValue = (int)(canvas.ActualHeight / 5 * 3 + waveImageHeight * tempBaseLine / BaseLineLevels);
                CurvePathPointSegmentCollection.Clear();
                MeanCurvePathPointSegmentCollection.Clear();
                double ActualBaseLine;
                // Picks the baseline's offset inside the spectrum area in quarters of its height.
                // Index 4 shares index 0's top position, and unknown indexes fall back to the
                // middle. With waveImageHeight 320, index 1 gives 80; integer math drops
                // fractions.
                switch (BaseLineIndex)
                {
                    case 0:
                        ActualBaseLine = waveImageHeight * 0 / 4;
                        break;

                    case 1:
                        ActualBaseLine = waveImageHeight * 1 / 4;
                        break;

                    case 2:
                        ActualBaseLine = waveImageHeight * 2 / 4;
                        break;

                    case 3:
                        ActualBaseLine = waveImageHeight * 3 / 4;
                        break;

                    case 4:
                        ActualBaseLine = waveImageHeight * 0 / 4;
                        break;

                    default:
                        ActualBaseLine = waveImageHeight * 2 / 4;
                        break;
                }
                // y_offset shifts the curve so that a sample of 64, which maps to half the height,
                // lands on the baseline. Example: height 320, index 1 gives ActualBaseLine 80 and
                // y_offset -80. A sample of 64 then gives pctH 160 and y = 160 + 480 - 80 = 560,
                // which is the baseline at 480 + 80.
                double y_offset = ActualBaseLine - waveImageHeight / 2;

                // Handles a first sample that would be drawn above the spectrum area, into the
                // image. If the baseline is at the top (index 0 or 4), the baseline moves to the
                // bottom of the spectrum area and the whole curve shifts down by the full height.
                // Example: height 320 and index 0 give y_offset -160; a first sample of 10 gives y
                // = 25 + 480 - 160 = 345 < 480, so ActualBaseLine becomes 320 and y_offset becomes
                // 160.
                if (curveData != null && curveData.Length > 0 && (curveData[0] / 128d * waveImageHeight + verticalOffset + y_offset < verticalOffset))
                {
                    if (BaseLineIndex == 0 || BaseLineIndex == 4)
                    {
                        ActualBaseLine = waveImageHeight * 4 / 4;
                        y_offset = ActualBaseLine - waveImageHeight / 2;
                    }
                }

                // Screen y of the baseline after any move. calcTAMAX measures curve heights from
                // this value, so it must be set here, before DrawResult runs.
                BaselineActualValue = (int)(ActualBaseLine + verticalOffset);
                // Adds one point per pixel column, from 0 to waveImageWidth inclusive. The
                // collection therefore holds waveImageWidth + 1 segments, with segment i at x = i,
                // which calcTAMAX relies on to index by pixel.
                for (double i = 0; i <= waveImageWidth; i = i + 1)//集合中的点
                {
                    // Maps column i to a sample by proportion: 950 columns over 600 samples puts
                    // column 475 at sample 300. The last column gives index nWIDTH, which is
                    // clamped to the last sample.
                    int index = (int)(nWIDTH * (i / waveImageWidth));

                    if (index == nWIDTH)
                    {
                        index--;
                    }

                    // Samples are scaled against 128, so a sample of 64 spans half the spectrum
                    // height.
                    double pctH = curveData[index] / 128d * waveImageHeight;
                    // The integer ratio is 1, so rightX equals i.
                    int rightX = (int)((waveImageWidth) / (waveImageWidth) * i);
                    CurvePathPointSegmentCollection.Add(new LineSegment(new Point(rightX, pctH + verticalOffset + y_offset), true));
                    // ActualBaseLine - y_offset is always half of waveImageHeight, so dev is the
                    // sample's distance from the baseline level in curve space.
                    double dev = ActualBaseLine - y_offset - pctH;//dev偏差值
                    // The mean curve keeps 58% of each point's distance from the baseline,
                    // matching the 0.58 factor that turns TAMAX into TAMEAN in DrawResult.
                    // Example: height 320 and pctH 60 give dev 100 and mean_y 102, so a 100-pixel
                    // distance becomes 58.
                    double mean_y = pctH + dev * (1 - 0.58);
                    MeanCurvePathPointSegmentCollection.Add(new LineSegment(new Point(rightX, mean_y + verticalOffset + y_offset), true));
                }
            }
            // Each SD anchor gets two lines: a horizontal one across the whole canvas at its
            // height, where its velocity is read, and a vertical one through the spectrum area at
            // its x position.
            if (SDFirstAnchor != null)//S/D第一个分割线
            {
                SDFirstAnchor.Draw(canvas, SDFirstAnchor == SelectedAnchor);
                SDFirstdashLineHorizontal.X1 = 0;
                SDFirstdashLineHorizontal.Y1 = SDFirstAnchor.positionY;
                SDFirstdashLineHorizontal.X2 = canvas.ActualWidth;
                SDFirstdashLineHorizontal.Y2 = SDFirstAnchor.positionY;
                SDFirstdashLineVertical.X1 = SDFirstAnchor.positionX;
                SDFirstdashLineVertical.Y1 = canvas.ActualHeight * 3 / 5;
                SDFirstdashLineVertical.X2 = SDFirstAnchor.positionX;
                SDFirstdashLineVertical.Y2 = canvas.ActualHeight;
            }

            if (SDSecondAnchor != null)//S/D第二个分割线
            {
                SDSecondAnchor.Draw(canvas, SDSecondAnchor == SelectedAnchor);
                SDSeconddashLineHorizontal.X1 = 0;
                SDSeconddashLineHorizontal.Y1 = SDSecondAnchor.positionY;
                SDSeconddashLineHorizontal.X2 = canvas.ActualWidth;
                SDSeconddashLineHorizontal.Y2 = SDSecondAnchor.positionY;
                SDSeconddashLineVertical.X1 = SDSecondAnchor.positionX;
                SDSeconddashLineVertical.Y1 = canvas.ActualHeight * 3 / 5;
                SDSeconddashLineVertical.X2 = SDSecondAnchor.positionX;
                SDSeconddashLineVertical.Y2 = canvas.ActualHeight;
            }

            // Angle in radians of the segment from the first to the second Dia anchor, computed by
            // atan2 in screen coordinates where y grows downward. With either anchor missing it
            // falls back to π/2.
            if (DiaFirstAnchor != null && DiaSecondAnchor != null)//求夹角
            {
                USPoint p1 = new USPoint(DiaFirstAnchor.positionX, DiaFirstAnchor.positionY);
                USPoint p2 = new USPoint(DiaSecondAnchor.positionX, DiaSecondAnchor.positionY);
                angle = Math.Atan2(p2.Y - p1.Y, p2.X - p1.X);
            }
            else
            {
                angle = Math.PI / 2;
            }
            if (DiaFirstAnchor != null)//第一个分割线
            {
                USPoint firstPoint = new USPoint(DiaFirstAnchor.positionX, DiaFirstAnchor.positionY);
                double x1 = firstPoint.X;
                double y1 = firstPoint.Y;
                DiaFirstAnchor.Draw(canvas, DiaFirstAnchor == SelectedAnchor);

                // Builds the ends of a 200-pixel tick centred on the anchor and at right angles to
                // the Dia segment; each end is the anchor minus 100 pixels along angle ∓ π/2.
                // Example: angle π/2 (anchors stacked vertically) gives X1 = x - 100 and X2 = x +
                // 100, with both Y equal to y, so the tick is horizontal.
                double length = HalfHorizontalLineLength * Math.Cos(angle - Math.PI / 2);
                DiaFirstdashLineHorizontal.X1 = x1 - length;
                length = HalfHorizontalLineLength * Math.Sin(angle - Math.PI / 2);
                DiaFirstdashLineHorizontal.Y1 = y1 - length;

                length = HalfHorizontalLineLength * Math.Cos(angle + Math.PI / 2);
                DiaFirstdashLineHorizontal.X2 = x1 - length;
                length = HalfHorizontalLineLength * Math.Sin(angle + Math.PI / 2);
                DiaFirstdashLineHorizontal.Y2 = y1 - length;

                // DiaFirstdashLineVertical joins the two Dia anchors. It starts here, and the
                // second anchor's block sets its end.
                DiaFirstdashLineVertical.X1 = firstPoint.X;
                DiaFirstdashLineVertical.Y1 = firstPoint.Y;

                // With only the first anchor placed, the joining line collapses to a point.
                if (DiaSecondAnchor == null)
                {
                    DiaFirstdashLineVertical.X2 = firstPoint.X;
                    DiaFirstdashLineVertical.Y2 = firstPoint.Y;
                }
            }
            if (DiaSecondAnchor != null)// 第二个分割线
            {
                USPoint secondPoint = new USPoint(DiaSecondAnchor.positionX, DiaSecondAnchor.positionY);
                double x2 = secondPoint.X;
                double y2 = secondPoint.Y;
                double length = HalfHorizontalLineLength * Math.Cos(angle - Math.PI / 2);

                DiaSecondAnchor.Draw(canvas, DiaSecondAnchor == SelectedAnchor);
                DiaSeconddashLineHorizontal.X1 = x2 - length;

                length = HalfHorizontalLineLength * Math.Sin(angle - Math.PI / 2);
                DiaSeconddashLineHorizontal.Y1 = y2 - length;

                length = HalfHorizontalLineLength * Math.Cos(angle + Math.PI / 2);
                DiaSeconddashLineHorizontal.X2 = x2 - length;
                length = HalfHorizontalLineLength * Math.Sin(angle + Math.PI / 2);
                DiaSeconddashLineHorizontal.Y2 = y2 - length;

                // Ends the joining line at the second anchor.
                DiaFirstdashLineVertical.X2 = secondPoint.X;
                DiaFirstdashLineVertical.Y2 = secondPoint.Y;
            }

            // Draw curves.
            PathGeometry myPathGeometry = new PathGeometry();

            PathGeometry myPathGeometry2 = new PathGeometry();

            // The green path draws the sampled curve and the red path draws the 58% mean curve.
            CurvePath.Stroke = Brushes.Lime;
            CurvePath.StrokeThickness = 1;
            CurvePath.StrokeLineJoin = PenLineJoin.Round;

            MeanCurvePath.Stroke = Brushes.Red;
            MeanCurvePath.StrokeThickness = 1;
            MeanCurvePath.StrokeLineJoin = PenLineJoin.Round;

            PathFigureCollection figures = new PathFigureCollection();
            // A figure is built only when points exist; otherwise the geometry stays empty and the
            // path draws nothing. The false argument leaves the figure open.
            if (CurvePathPointSegmentCollection.Count >= 1)
            {
                var firstPoint = (LineSegment)CurvePathPointSegmentCollection[0];
                PathFigure pathFigure = new PathFigure(new Point(firstPoint.Point.X, firstPoint.Point.Y), CurvePathPointSegmentCollection, false);
                figures.Add(pathFigure);
                myPathGeometry.Figures = figures;
            }

            PathFigureCollection figures2 = new PathFigureCollection();
            if (MeanCurvePathPointSegmentCollection.Count >= 1)
            {
                var firstPoint = (LineSegment)MeanCurvePathPointSegmentCollection[0];
                PathFigure pathFigure2 = new PathFigure(new Point(firstPoint.Point.X, firstPoint.Point.Y), MeanCurvePathPointSegmentCollection, false);
                figures2.Add(pathFigure2);
                myPathGeometry2.Figures = figures2;
            }

            CurvePath.Data = myPathGeometry;
            MeanCurvePath.Data = myPathGeometry2;

            // DrawResult reads BaselineActualValue and the curve points built above, so it must
            // come after the curve loop.
            DrawResult(canvas);
            AddControls(canvas);

            // Converts radians to degrees for listeners; π/2 becomes 90.
            double angleDegrees = angle / Math.PI * 180;
            UpdateAngleEventHandler?.Invoke(angleDegrees);
        }

        /// <summary>
        /// Sets the velocity scale, the time scale and the baseline index from the PW acquisition
        /// parameters.
        /// </summary>
        private void SetScales(SUSPWExImage PWImage)
        {
            double PRF = PWImage.rawPW.PRF;//pulse repetition frequency 脉冲重复频率
            double f0 = PWImage.rawPW.f0 * 1000000;//转换成MKz
            double c = 154000;//生物组织中声音的传播速度,按人体的组成成分计算
            // The raw angle is in degrees and is converted to radians for Math.Cos.
            double Cos_angle = Math.Cos(PWImage.rawPW.angle / 180.0f * Math.PI);
            //计算采样的速度最大值
            double maxV_mDopplerShift = (c * PRF) / (4 * f0 * Cos_angle);
            double height = CurrentCanvasHeight * 0.4;  //这里的波形高度应该是200,图像应该是1000,
            // Half the spectrum height spans that top speed, so scale is cm/s per pixel. A
            // 1000-pixel canvas gives 400 pixels of spectrum, and 30.8 / 200 = 0.154.
            double velocityScale = maxV_mDopplerShift / (height / 2); ///Dopple-shift
            SetScale(velocityScale);
            double pulseSize = PWImage.rawPW.pwWaveData.Length / 128;  //这里的采样点不一样..
            double windows_size = CurrentCanvasWidth - PW_VELOCITY_RULLER_WIDTH;  //Canvas的设置
            double waveFrequencyDuration = PWImage.rawPW.wavePRF;  //分度数值,当PreSet值为30时,48 ,当PreSet值为20时, 52
            // timeScale is pixels per unit of pulseSize / wavePRF. For example, 600 pulses at a
            // wavePRF of 100 give 6, and a 950-pixel spectrum then gives about 158.3.
            double pulseSizeRate = pulseSize / waveFrequencyDuration;
            double timeScale = windows_size / pulseSizeRate;
            setTimeScale(timeScale);//-----------设置坐标轴
            // Also refreshes the baseline index, so the baseline DrawResult uses for PS and ED
            // matches the image.
            setBaseLineIndex(PWImage.BaseLineIndex);
        }

        /// <summary>
        /// Returns, as a velocity, the average distance of the curve from the baseline between the
        /// two Tamax anchors. The summed pixel heights become |sum| / timeScale · scale, and
        /// dividing by aDiv = |Δx| / timeScale cancels timeScale, leaving |sum| · scale / |Δx|.
        /// Example: anchors at x 100 and 300, every column 40 pixels from the baseline, and scale
        /// 0.5 give 8000 · 0.5 / 200 = 20.
        /// </summary>
        private double calcTAMAX(Canvas canvas)
        {
            double tamax = 0;
            double aDiv = 0;
            if (TamaxFirstAnchor != null && TamaxSecondAnchor != null)
            {
                int startX = 0;
                int endX = 0;
                // Orders the two x positions so the loop runs left to right, whichever anchor is
                // further right.
                if (TamaxFirstAnchor.positionX > TamaxSecondAnchor.positionX)
                {
                    startX = (int)TamaxSecondAnchor.positionX;
                    endX = (int)TamaxFirstAnchor.positionX;
                }
                else
                {
                    endX = (int)TamaxSecondAnchor.positionX;
                    startX = (int)TamaxFirstAnchor.positionX;
                }
                // Runs only when the curve has a point at endX; otherwise tamax stays 0 and the
                // scales are not refreshed.
                if (CurvePathPointSegmentCollection.Count > endX)
                {
                    if (CurrentRawImage != null)
                    {
                        if (CurrentRawImage is SUSPWExImage PWImage)
                        {
                            SetScales(PWImage);
                        }
                    }

                    // Uses the segment index as the pixel column, which holds because Draw adds
                    // one segment per column from x = 0. Points above the baseline give negative
                    // terms, and the absolute value is taken only after the loop, so a curve that
                    // crosses the baseline partly cancels out.
                    for (int i = startX; i < endX; i++)
                    {
                        var point = (LineSegment)CurvePathPointSegmentCollection[i];
                        tamax = tamax + point.Point.Y - BaselineActualValue; //y值
                    }
                    tamax = Math.Abs(tamax);

                    tamax = tamax / timeScale * scale;//这个值转换为cm/s
                }

                aDiv = Math.Abs(TamaxSecondAnchor.positionX - TamaxFirstAnchor.positionX) / timeScale;
            }
            // Guards the division when the anchors share an x position or are missing; in those
            // cases the result is tamax itself.
            if (aDiv == 0)
            {
                aDiv = 1;
            }
            return tamax / aDiv;
        }

        /// <summary>
        /// Computes flow in ml/min from mean velocity in cm/s and diameter in mm. diam / 20 is the
        /// radius in cm, π r² is the area in cm², times velocity gives ml/s, and times 60 gives
        /// ml/min. Example: 6 mm and 20 cm/s give 0.3 cm, 0.2827 cm² and about 339.3 ml/min. A
        /// diameter of 0 or less gives 0.
        /// </summary>
        private double calcFlow(double tamean, double diam)//计算流量
        {
            if (diam > 0)
            {
                return tamean * Math.PI * (diam / 20) * (diam / 20) * 60;
            }
            return 0;
        }

        private void DrawResult(Canvas canvas)
        {
            // The label always follows resultRect, but its text is refreshed only when both Dia
            // anchors and both SD anchors exist.
            Canvas.SetLeft(measureInfo, resultRect.left);
            Canvas.SetTop(measureInfo, resultRect.top + 0);//minY
            if (DiaFirstAnchor != null && DiaSecondAnchor != null && SDFirstAnchor != null && SDSecondAnchor != null)
            {
                // Resets the converter to the current image so that M_dbScalePixel, which turns
                // pixel distance into the diameter shown in mm, belongs to this image.
                USDSCor dsc = USDSCor.GetInstance();
                dsc.ResetCurrentDSConverter(CurrentRawImage);
                double diaY = DiaSecondAnchor.positionY - DiaFirstAnchor.positionY;
                double diaX = DiaSecondAnchor.positionX - DiaFirstAnchor.positionX;
                // Straight-line pixel distance between the two Dia anchors, scaled by the
                // converter's per-pixel factor.
                double dia = Math.Sqrt(diaX * diaX + diaY * diaY) * dsc.M_dbScalePixel;
                // TAMAX sets the image's velocity scale first, so PS and ED use the same scale.
                double tamax = calcTAMAX(canvas);
                // PS and ED are the SD anchors' heights above a baseline, multiplied by the
                // velocity scale. The baseline sits at 0.6 of the canvas height plus a tenth per
                // baseline index. Example: canvas 1000 and index 2 put it at 800, so an anchor at
                // y 650 with scale 0.154 gives 23.1 cm/s.
                double diaT = (canvas.ActualHeight * (0.6f + BaseLineIndex / 10f) - SDFirstAnchor.positionY) * scale;
                double diaS = (canvas.ActualHeight * (0.6f + BaseLineIndex / 10f) - SDSecondAnchor.positionY) * scale;
                // RI is |PS - ED| / |PS|, PI is |PS - ED| / TAMAX, and S/D is PS / ED. These are
                // double divisions, so a zero PS, TAMAX or ED yields infinity or NaN in the text
                // rather than an exception.
                double ri = Math.Abs((diaT - diaS) / diaT);
                // TAMEAN is 58% of TAMAX, the same factor the red mean curve uses.
                double tamean = tamax * 0.58f;
                double flow = calcFlow(tamean, dia);
                double pi = Math.Abs((diaT - diaS) / tamax);
                measureInfo.Content = $"PS:" +
                    $"{diaT.ToString("0.0cm/s")}" +
                    $"\r\nED:" +
                    $"{diaS.ToString("0.0cm/s")}" +
                    $"\r\nTAMAX:" +
                    $"{tamax.ToString("0.0cm/s")}" +
                    $"\r\nTAMEAN:" +
                    $"{tamean.ToString("0.00cm/s")}" +
                    $"\r\nPI:" +
                    $"{pi.ToString("0.00")}" +
                    $"\r\nRI:" +
                    $"{ri.ToString("0.0")}" +
                    $"\r\nS/D:" +
                    $"{(diaT / diaS).ToString("0.0")}" +
                    $"\r\nDiam:" +
                    $"{dia.ToString("0.00mm")}" +
                    $"\r\nFlow:" +
                    $"{flow.ToString("0.00ml/min")}";
                // The measurement height follows the label's rendered height, which comes from the
                // last layout pass, not from the text just set.
                Height = measureInfo.ActualHeight;
            }

            // Places the label behind sibling elements that have a higher z-index.
            Panel.SetZIndex(measureInfo, -2);
            // A label hit by HitTest turns green and shows its close control.
            if (IsHitlabel)
            {
                measureInfo.Background = Brushes.Green;
                measureInfo.IsShowClose = true;
            }
            else
            {
                measureInfo.Background = Brushes.Transparent;
                measureInfo.IsShowClose = false;
            }
            if (AnchorBitmap != null)
            {
                measureInfo.AnchorImage = AnchorBitmap.Source;
            }
        }

        /// <summary>
        /// Methods  命中测试..-----------
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        public override USMark HitTest(Point point)
        {
            // A point inside the label selects the whole measurement without touching
            // SelectedAnchor.
            if (point.X > Canvas.GetLeft(measureInfo) && point.X < Canvas.GetLeft(measureInfo) + measureInfo.ActualWidth && point.Y > Canvas.GetTop(measureInfo) && point.Y < Canvas.GetTop(measureInfo) + measureInfo.ActualHeight)
            {
                IsHitlabel = true;
                return this;
            }
            IsHitlabel = false;

            // When the first Dia anchor's bitmap is hidden, no anchor or result test runs and the
            // measurement is not hit.
            if (DiaFirstAnchor != null && DiaFirstAnchor.AnchorBitmap.Visibility == System.Windows.Visibility.Hidden)
            {
                return null;
            }

            // Anchors are tested with the second Dia anchor first, so where anchors overlap the
            // second one wins. Each test assigns SelectedAnchor, so a miss leaves it null before
            // the next test.
            if (DiaSecondAnchor != null)
            {
                SelectedAnchor = DiaSecondAnchor.HitTest(point);
                if (SelectedAnchor != null)
                {
                    DiaSeconddashLineHorizontal.Visibility = Visibility.Visible;
                    DiaSeconddashLineHorizontal.Stroke = brush;
                    DiaFirstdashLineHorizontal.Visibility = Visibility.Visible;
                    DiaFirstdashLineVertical.Stroke = brush;
                    DiaFirstdashLineVertical.Visibility = Visibility.Visible;
                    return this;
                }
            }
            if (DiaFirstAnchor != null)
            {
                SelectedAnchor = DiaFirstAnchor.HitTest(point);
                if (SelectedAnchor != null)
                {
                    DiaFirstdashLineHorizontal.Visibility = Visibility.Visible;
                    DiaFirstdashLineHorizontal.Stroke = brush;
                    DiaFirstdashLineVertical.Stroke = brush;
                    DiaSeconddashLineHorizontal.Visibility = Visibility.Visible;
                    DiaFirstdashLineVertical.Visibility = Visibility.Visible;
                    return this;
                }
            }
            if (TamaxFirstAnchor != null)
            {
                SelectedAnchor = TamaxFirstAnchor.HitTest(point);
                if (SelectedAnchor != null)
                {
                    BottomFirstdashLineVertical.Visibility = Visibility.Visible;
                    BottomSeconddashLineVertical.Visibility = Visibility.Visible;
                    BottomSeconddashLineVertical.Visibility = Visibility.Visible;
                    return this;
                }
            }
            if (TamaxSecondAnchor != null)
            {
                SelectedAnchor = TamaxSecondAnchor.HitTest(point);
                if (SelectedAnchor != null)
                {
                    BottomFirstdashLineVertical.Visibility = Visibility.Visible;
                    BottomSeconddashLineVertical.Visibility = Visibility.Visible;
                    BottomSeconddashLineVertical.Visibility = Visibility.Visible;
                    return this;
                }
            }
            // Selecting one SD anchor hides the other anchor's horizontal line, so only the
            // selected velocity level is shown.
            if (SDFirstAnchor != null)
            {
                SelectedAnchor = SDFirstAnchor.HitTest(point);
                if (SelectedAnchor != null)
                {
                    SDFirstdashLineVertical.Stroke = brush;
                    SDFirstdashLineVertical.StrokeThickness = LineThickness_Selected;
                    SDFirstdashLineHorizontal.Stroke = brush;
                    SDFirstdashLineHorizontal.Visibility = Visibility.Visible;
                    SDSeconddashLineHorizontal.Visibility = Visibility.Hidden;
                    SDSeconddashLineHorizontal.Stroke = Brushes.Lime;
                    SDSeconddashLineVertical.Stroke = Brushes.Lime;
                    SDSeconddashLineVertical.StrokeThickness = LineThickness_Selected;
                    return this;
                }
            }
            if (SDSecondAnchor != null)
            {
                SelectedAnchor = SDSecondAnchor.HitTest(point);
                if (SelectedAnchor != null)
                {
                    SDFirstdashLineVertical.Stroke = brush;
                    SDFirstdashLineVertical.StrokeThickness = LineThickness_Selected;
                    SDFirstdashLineVertical.Visibility = Visibility.Visible;
                    SDFirstdashLineHorizontal.Visibility = Visibility.Hidden;
                    SDSeconddashLineHorizontal.Visibility = Visibility.Visible;
                    SDSeconddashLineVertical.StrokeThickness = LineThickness_Selected;
                    SDSeconddashLineVertical.Stroke = brush;
                    return this;
                }
            }

            // The result area is tested last; a miss clears both the anchor selection and the
            // result selection.
            if (ResultHitTest(point))
            {
                resultSelected = true;
                return this;
            }
            resultSelected = false;
            SelectedAnchor = null;
            resultSelected = false;
            return null;
        }

        //-------------------Add new--------------------
        /// <summary>
        /// Converts an ImageFactor to a point in ULTARamark.
        /// </summary>
        private USPoint GetScreenPoint(Anchor anchor)
        {
            // Maps an anchor's DSC location to screen pixels through CurrentSpirit when its area
            // index is "0"; other indexes return the point as USPoint() built it. The width and
            // start offsets are zero, so no shift is added.
            USPoint point;
            point = new USPoint();
            double singleImagewidth = 0;
            double singleImageSTART = 0;
            if (anchor.Location.AreaIndex == "0")
            {
                singleImagewidth = 0;

                SCPoint currentPoint = CurrentSpirit.dscMap(new SCPoint(anchor.Location.DscX, anchor.Location.DscY), 0);
                point.X = currentPoint.x;
                point.Y = currentPoint.y;
            }

            point.X = point.X + singleImagewidth;
            point.Y = point.Y + singleImageSTART;
            return point;
        }

        /// <summary>
        /// Screen-position callback used by the Dia anchors; the Tamax and SD anchors use
        /// PW_Bottom_convert2NoPixelHandler.
        /// </summary>
        private (double, double) FirstAnchor_convert2NoPixelHandler(Anchor anchor)
        {
            USPoint p = GetScreenPoint(anchor);
            return (p.X, p.Y);
        }

        /// <summary>
        /// Fills the first empty slot in the order Tamax, Dia, SD, first before second; once all
        /// six anchors exist, further calls do nothing. Selecting the new anchor lets SetPosition
        /// write its location: DSC coordinates for Dia anchors, fractions for the rest.
        /// </summary>
        public override void AddAnchor(Point point, string areaIndex = "0")
        {
            if (TamaxFirstAnchor == null)
            {
                TamaxFirstAnchor = new Anchor(point.X, point.Y, anchorType);
                SelectedAnchor = TamaxFirstAnchor;
                SetPosition(point.X, point.Y);
                // Tamax and SD anchors get the bottom limit and the bottom conversion handler; Dia
                // anchors get LimitBM_Top and FirstAnchor_convert2NoPixelHandler.
                TamaxFirstAnchor.LimitPositioY += LimitBM_Bottom;
                TamaxFirstAnchor.Convert2ScreenPointHandler += PW_Bottom_convert2NoPixelHandler;
                // Clears the selection that was made only so SetPosition would write to the new
                // anchor.
                SelectedAnchor = null;
            }
            else if (TamaxSecondAnchor == null)
            {
                TamaxSecondAnchor = new Anchor(point.X, point.Y, anchorType);
                SelectedAnchor = TamaxSecondAnchor;
                SetPosition(point.X, point.Y);
                TamaxSecondAnchor.LimitPositioY += LimitBM_Bottom;
                TamaxSecondAnchor.Convert2ScreenPointHandler += PW_Bottom_convert2NoPixelHandler;
                SelectedAnchor = null;
            }
            else if (DiaFirstAnchor == null)
            {
                DiaFirstAnchor = new Anchor(point.X, point.Y, anchorType);
                SelectedAnchor = DiaFirstAnchor;
                SetPosition(point.X, point.Y);
                DiaFirstAnchor.LimitPositioY += LimitBM_Top;
                DiaFirstAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2NoPixelHandler;
                SelectedAnchor = null;
            }
            else if (DiaSecondAnchor == null)
            {
                DiaSecondAnchor = new Anchor(point.X, point.Y, anchorType);
                SelectedAnchor = DiaSecondAnchor;
                SetPosition(point.X, point.Y);
                DiaSecondAnchor.LimitPositioY += LimitBM_Top;
                DiaSecondAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2NoPixelHandler;
                SelectedAnchor = null;
            }
            else if (SDFirstAnchor == null)
            {
                SDFirstAnchor = new Anchor(point.X, point.Y, anchorType);
                SelectedAnchor = SDFirstAnchor;
                SetPosition(point.X, point.Y);
                SDFirstAnchor.LimitPositioY += LimitBM_Bottom;
                SDFirstAnchor.Convert2ScreenPointHandler += PW_Bottom_convert2NoPixelHandler;
                SelectedAnchor = null;
            }
            else if (SDSecondAnchor == null)
            {
                SDSecondAnchor = new Anchor(point.X, point.Y, anchorType);
                SelectedAnchor = SDSecondAnchor;
                SetPosition(point.X, point.Y);
                SDSecondAnchor.LimitPositioY += LimitBM_Bottom;
                SDSecondAnchor.Convert2ScreenPointHandler += PW_Bottom_convert2NoPixelHandler;
                SelectedAnchor = null;
            }
        }

        /// <summary>
        /// Uses the same slot order, but stores the given DSC values directly without conversion
        /// and keeps the given area index. GetScreenPoint maps back only index "0".
        /// </summary>
        public override void AddAnchor(double dscx, double dscy, string areaIndex = "0")
        {
            if (TamaxFirstAnchor == null)
            {
                TamaxFirstAnchor = new Anchor(anchorType);
                TamaxFirstAnchor.Location.AreaIndex = areaIndex;
                TamaxFirstAnchor.Location.DscX = dscx;
                TamaxFirstAnchor.Location.DscY = dscy;
                TamaxFirstAnchor.LimitPositioY += LimitBM_Bottom;
                TamaxFirstAnchor.Convert2ScreenPointHandler += PW_Bottom_convert2NoPixelHandler;
                SelectedAnchor = null;
            }
            else if (TamaxSecondAnchor == null)
            {
                TamaxSecondAnchor = new Anchor(anchorType);
                TamaxSecondAnchor.Location.AreaIndex = areaIndex;
                TamaxSecondAnchor.Location.DscX = dscx;
                TamaxSecondAnchor.Location.DscY = dscy;
                TamaxSecondAnchor.LimitPositioY += LimitBM_Bottom;
                TamaxSecondAnchor.Convert2ScreenPointHandler += PW_Bottom_convert2NoPixelHandler;
                SelectedAnchor = null;
            }
            else if (DiaFirstAnchor == null)
            {
                DiaFirstAnchor = new Anchor(anchorType);
                DiaFirstAnchor.Location.AreaIndex = areaIndex;
                DiaFirstAnchor.Location.DscX = dscx;
                DiaFirstAnchor.Location.DscY = dscy;
                DiaFirstAnchor.LimitPositioY += LimitBM_Top;
                DiaFirstAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2NoPixelHandler;
                SelectedAnchor = null;
            }
            else if (DiaSecondAnchor == null)
            {
                DiaSecondAnchor = new Anchor(anchorType);
                DiaSecondAnchor.Location.AreaIndex = areaIndex;
                DiaSecondAnchor.Location.DscX = dscx;
                DiaSecondAnchor.Location.DscY = dscy;
                DiaSecondAnchor.LimitPositioY += LimitBM_Top;
                DiaSecondAnchor.Convert2ScreenPointHandler += FirstAnchor_convert2NoPixelHandler;
                SelectedAnchor = null;
            }
            else if (SDFirstAnchor == null)
            {
                SDFirstAnchor = new Anchor(anchorType);
                SDFirstAnchor.Location.AreaIndex = areaIndex;
                SDFirstAnchor.Location.DscX = dscx;
                SDFirstAnchor.Location.DscY = dscy;
                SDFirstAnchor.LimitPositioY += LimitBM_Bottom;
                SDFirstAnchor.Convert2ScreenPointHandler += PW_Bottom_convert2NoPixelHandler;
                SelectedAnchor = null;
            }
            else if (SDSecondAnchor == null)
            {
                SDSecondAnchor = new Anchor(anchorType);
                SDSecondAnchor.Location.AreaIndex = areaIndex;
                SDSecondAnchor.Location.DscX = dscx;
                SDSecondAnchor.Location.DscY = dscy;
                SDSecondAnchor.LimitPositioY += LimitBM_Bottom;
                SDSecondAnchor.Convert2ScreenPointHandler += PW_Bottom_convert2NoPixelHandler;
                SelectedAnchor = null;
            }
        }

        //-------------- Public Methods------------------

        public override void SetAnchorBitmap()
        {
            // Copies the base bitmap to every anchor placed so far; anchors added later do not
            // receive it from this call.
            base.SetAnchorBitmap();
            if (DiaFirstAnchor != null)
            {
                DiaFirstAnchor.AnchorBitmap = AnchorBitmap;
            }
            if (DiaSecondAnchor != null)
            {
                DiaSecondAnchor.AnchorBitmap = AnchorBitmap;
            }
            if (TamaxFirstAnchor != null)
            {
                TamaxFirstAnchor.AnchorBitmap = AnchorBitmap;
            }
            if (TamaxSecondAnchor != null)
            {
                TamaxSecondAnchor.AnchorBitmap = AnchorBitmap;
            }
            if (SDFirstAnchor != null)
            {
                SDFirstAnchor.AnchorBitmap = AnchorBitmap;
            }
            if (SDSecondAnchor != null)
            {
                SDSecondAnchor.AnchorBitmap = AnchorBitmap;
            }
        }

        public override bool IsTrace()
        {
            return false;
        }

        /// <summary>
        /// Determines if a measurement is still being created.
        /// </summary>
        /// <returns></returns>
        public override bool IsCreateYet()
        {
            // Returns true only once all six anchors exist, which is the state after six AddAnchor
            // calls.
            if ((DiaFirstAnchor != null && DiaSecondAnchor != null) &&
                (TamaxFirstAnchor != null && TamaxSecondAnchor != null) &&
                (SDFirstAnchor != null && SDSecondAnchor != null))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Dia测量的取消选择
        /// </summary>
        public override void Deselect()
        {
            // Keeps the Dia ticks visible, hides the SD horizontal lines and returns the SD
            // vertical lines to thin white dotted lines, undoing the selected look HitTest
            // applies.
            DiaFirstdashLineHorizontal.Visibility = Visibility.Visible;
            DiaFirstdashLineVertical.Stroke = brush;
            DiaSeconddashLineHorizontal.Visibility = Visibility.Visible;

            SDFirstdashLineHorizontal.Visibility = Visibility.Hidden;
            SDFirstdashLineVertical.Stroke = Brushes.White;
            SDFirstdashLineVertical.StrokeThickness = 1.5;
            SDFirstdashLineVertical.StrokeDashArray = new DoubleCollection() { 1, 3 };

            SDSeconddashLineHorizontal.Visibility = Visibility.Hidden;
            SDSeconddashLineVertical.Stroke = Brushes.White;
            SDSeconddashLineVertical.StrokeThickness = 1.5;
            SDSeconddashLineVertical.StrokeDashArray = new DoubleCollection() { 1, 3 };

            BottomFirstdashLineVertical.StrokeThickness = 1.5;
            BottomSeconddashLineVertical.StrokeThickness = 1.5;
            IsHitlabel = false;
            SelectedAnchor = null;
            resultSelected = false;
        }

        //Fun 清除画布上的内容..
        public override void Clear(Canvas canvas)
        {
            // Removes the child at index 1 repeatedly until at most one child remains, so every
            // child except the first is removed, not only this measurement's visuals. With four
            // children, three calls remove index 1 and children[0] stays.
            if (canvas.Children.Count > 1)
            {
                canvas.Children.Remove(canvas.Children[1]);
                Clear(canvas);//递归调用....传入对象.
            }
        }
    }
}
