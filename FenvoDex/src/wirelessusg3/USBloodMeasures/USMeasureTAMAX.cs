/*
 * Measures time-averaged velocity and flow between two anchors on a pulsed-wave Doppler trace.
 * SetCurveData stores a copy of the trace, and Draw resamples it into a polyline across the lower
 * two fifths of the canvas and sets dashed verticals at each anchor and at their midpoint. Draw
 * then calls DrawResult. There calcTAMAX sums the polyline's offsets from the baseline between the
 * anchors and converts the sum with scales taken from the raw PW image, and calcFlow turns that
 * velocity into flow using a diameter shared by all instances.
 */
using TorriLin.OldUSKit;
using FenvoDex.USMeasures;
using FenvoDex.wirelessusg3.USArrowMeasures;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using USMeasures;
using USModels;
using Point = System.Windows.Point;

namespace FenvoDex.wirelessusg3.USBloodMeasures
{
	public class USMeasureTAMAX : USMeasure
	{
		private double PW_VELOCITY_RULLER_WIDTH;
		private double BaseLineLevels;
		public Anchor firstAnchor;
		public Anchor secondAnchor;
		protected string stringVelocity;
		/// <summary>
		/// Pixel Y of the line that calcTAMAX measures offsets from; set by Draw.
		/// </summary>
		private int BaselineActualValue;
		private Path CurvePath = new Path();
		private PathSegmentCollection CurvePathPointSegmentCollection = new PathSegmentCollection();
		private int[] curveData;
		private Line firstdashLineVertical = new Line
		{
			StrokeDashArray = new DoubleCollection { 1, 1 },
			Stroke = Brushes.Red,
			StrokeThickness = 2
		};
		private Line middledashLineVertical = new Line
		{
			StrokeDashArray = new DoubleCollection { 1, 1 },
			Stroke = Brushes.Red,
			StrokeThickness = 2
		};
		private Line seconddashLineVertical = new Line
		{
			StrokeDashArray = new DoubleCollection { 1, 1 },
			Stroke = Brushes.Red,
			StrokeThickness = 2
		};
		/// <summary>
		/// Static, so one SetDiam call sets the diameter for every instance.
		/// </summary>
		private static double diam = 0d;

		public USMeasureTAMAX(double pw_VELOCITY_RULLER_WIDTH, double baseLineLevels)
		{
			PW_VELOCITY_RULLER_WIDTH = pw_VELOCITY_RULLER_WIDTH;
			BaseLineLevels = baseLineLevels;
		}

		public override List<Anchor> GetAnchorList()
		{
			// Rebuilt on each call from the two anchor fields; an anchor not yet placed appears as
			// null.
			Anchors.Clear();
			Anchors.Add(firstAnchor);
			Anchors.Add(secondAnchor);

			return Anchors;
		}

		public void SetCurveData(int[] curve)
		{
			// A copy, so later changes to the caller's array do not alter the drawn curve.
			curveData = new int[curve.Length];
			Array.Copy(curve, curveData, curve.Length);
		}
		public int[] GetCurveData()
		{
			return curveData;
		}
		public override void SetPosition(double pxX, double pxY)
		{
			if (SelectedAnchor != null)
			{
				// Stores the position both as a fraction of the canvas size and in pixels; needs
				// CurrentMeasureCanvas from InitActiveArea or Draw.
				double dscX = pxX / CurrentMeasureCanvas.ActualWidth;
				double dscY = pxY / CurrentMeasureCanvas.ActualHeight;
				SelectedAnchor.Location.DscX = dscX;
				SelectedAnchor.Location.DscY = dscY;
				SelectedAnchor.positionX = pxX;
				SelectedAnchor.positionY = pxY;
			}
		}


        public override bool ShouldAutoComplete
        {
            get
            {
				return false;
            }
        }
		public override void InitActiveArea(Canvas canvas)
		{
			CurrentMeasureCanvas = canvas;
		}

		public override void Draw(Canvas canvas, object obj = null)
		{
			CurrentMeasureCanvas = canvas;
			//绘制曲线图
			if (firstAnchor != null && secondAnchor != null)
			{

				int drawWidth = (int)(canvas.ActualWidth - PW_VELOCITY_RULLER_WIDTH);
				int drawHeight = (int)(canvas.ActualHeight / 5d * 2d);

				double workLength = curveData.Length;

				// Baseline shift in pixels, taken from BaseLineIndex out of BaseLineLevels steps.
				// Index 0 is given the same shift as index BaseLineLevels, which is +drawHeight/2;
				// the baseline that calcTAMAX measures against moves with it.
				int drawDy = -drawHeight / 2 + (int)(drawHeight * BaseLineIndex / BaseLineLevels);
				if (BaseLineIndex == 0)
				{
					drawDy = -drawHeight / 2 + (int)(drawHeight * BaseLineLevels / BaseLineLevels);
				}
				// With height 500 (drawHeight 200), BaseLineLevels 4 and BaseLineIndex 1, drawDy
				// is -100 + 50 = -50 and the baseline is 300 + 100 - 50 = 350; a sample of 64
				// lands exactly there, since 64 / 128 × 200 - 50 + 300 = 350.
				BaselineActualValue = (int)(canvas.ActualHeight / 5 * 3 + drawHeight / 2 + drawDy);

				this.CurvePathPointSegmentCollection.Clear();

				// Produces drawWidth + 1 points. j = drawWidth would index one past the end, so
				// that index is pulled back to the last sample. With 256 samples and drawWidth
				// 512, j = 3 reads sample 1.
				for (double j = 0; j <= drawWidth; j++)
				{
					int index = (int)(workLength * (j / drawWidth));
					if (index == workLength)
					{
						index = index - 1;
					}
					double value = curveData[index] / 128.0 * drawHeight + drawDy;
					// drawWidth / drawWidth is integer division equal to 1, so each point's X
					// equals its index in the segment collection; calcTAMAX relies on this to find
					// segments by anchor pixel X.
					int drawX = (int)(drawWidth / drawWidth * j);

					double baselineactualvalue =  canvas.ActualHeight / 5 * 3;
					this.CurvePathPointSegmentCollection.Add(new LineSegment(new Point(drawX, value + baselineactualvalue), true));
				}
				try
				{
					middledashLineVertical.X1 = ((firstAnchor.positionX + secondAnchor.positionX) / 2);
					middledashLineVertical.Y1 = canvas.ActualHeight * 3 / 5;
					middledashLineVertical.X2 = ((firstAnchor.positionX + secondAnchor.positionX) / 2);
					middledashLineVertical.Y2 = canvas.ActualHeight;
				}
				catch (Exception) { }

			}

			// The Contains checks keep repeated Draw calls from adding the same element twice.
			if (!canvas.Children.Contains(this.firstdashLineVertical))
			{
				canvas.Children.Add(this.firstdashLineVertical);
			}
			if (!canvas.Children.Contains(this.middledashLineVertical))
			{
				canvas.Children.Add(this.middledashLineVertical);
			}
			if (!canvas.Children.Contains(this.seconddashLineVertical))
			{
				canvas.Children.Add(this.seconddashLineVertical);
			}


			if (firstAnchor != null)
			{
				firstAnchor.Draw(canvas,firstAnchor == SelectedAnchor);
				firstdashLineVertical.X1 = firstAnchor.positionX;
				firstdashLineVertical.Y1 = canvas.ActualHeight * 3 / 5;
				firstdashLineVertical.X2 = firstAnchor.positionX;
				firstdashLineVertical.Y2 = canvas.ActualHeight;

			}
			if (secondAnchor != null)
			{
				secondAnchor.Draw(canvas, secondAnchor == SelectedAnchor);
				seconddashLineVertical.X1 = secondAnchor.positionX;
				seconddashLineVertical.Y1 = canvas.ActualHeight * 3 / 5;
				seconddashLineVertical.X2 = secondAnchor.positionX;
				seconddashLineVertical.Y2 = canvas.ActualHeight;

			}
			//画线

			PathGeometry myPathGeometry = new PathGeometry();
			this.CurvePath.Stroke = Brushes.Lime;
			this.CurvePath.StrokeThickness = 1;
			PathFigureCollection myPathFigureCollection = new PathFigureCollection();
			// The figure starts at the first point; with no points the path gets an empty
			// geometry.
			if (this.CurvePathPointSegmentCollection.Count >= 1)
			{
				LineSegment lineSegment = this.CurvePathPointSegmentCollection[0] as LineSegment;
				PathFigure myPathFigure = new PathFigure(new Point(lineSegment.Point.X, lineSegment.Point.Y), this.CurvePathPointSegmentCollection, false);
				myPathFigureCollection.Add(myPathFigure);

				myPathGeometry.Figures = myPathFigureCollection;
			}
			this.CurvePath.Data = myPathGeometry;
			if (!canvas.Children.Contains(this.CurvePath))
			{
				canvas.Children.Add(this.CurvePath);
			}

			// Runs after the polyline and BaselineActualValue have been refreshed, because the
			// result is computed from them.
			DrawResult(canvas);
		}

		public static void SetDiam(double diameter)
		{
			diam = diameter;
		}

		/// <summary>
		/// Area is π(diam/20)² and flow is velocity × area × 60; diam 4 and velocity 10 give about
		/// 0.126 × 10 × 60 ≈ 75.4. Returns 0 until a positive diameter is set.
		/// </summary>
		private double calcFlow(double TAMea)
		{
			if (diam > 0d)
			{
				//计算面积
				double A = ((double)(diam / 20.0d)) * ((double)(diam / 20.0d)) * Math.PI;
				//计算流速 cm/s
				double TAMean_cms = TAMea ;


				double Flow_ml_h = TAMean_cms * A * 60 ;
				return Flow_ml_h;
			}
			return 0d;
		}


		/// <summary>
		/// Velocity per pixel: the limit c·PRF/(4·f0·cos angle), with f0 multiplied by 10^6, is
		/// spread over half the trace height of 0.4 × canvas height. A limit of 100 on a 500-pixel
		/// canvas gives 100 / 100 = 1 per pixel.
		/// </summary>
		private void SetScales(SUSPWExImage PWImage)
		{
			double prf = PWImage.rawPW.PRF;
			//声波的多普勒频率/
			//MHz熟悉值
			double numUnit = PWImage.rawPW.f0 * 1000000;

			//实际值
			double c = 154000;
			double cosA = Math.Cos(PWImage.rawPW.angle / 180d * Math.PI);

			double vLimit = (c * prf) / (4 * numUnit * cosA);
			double hight = CurrentCanvasHeight * 0.4;

			double scale = vLimit / (hight / 2);


			SetScale(scale);


			// Pixels per time unit: the wave data holds Length / 128 columns lasting columns /
			// wavePRF, drawn across the width less 90. The image's baseline index is copied as
			// well and takes effect at the next Draw.
			double wid = CurrentCanvasWidth - 90;
			double dataCount = PWImage.rawPW.pwWaveData.Length / 128;
			double waveWid = wid / dataCount;
			// 波形长度对应的时间单位
			double pwLen = PWImage.rawPW.wavePRF;
			//序列的时间长度
			double lenTime = dataCount / pwLen;
			//时间缩放比例
			double timeScale = wid / lenTime;

			setTimeScale(timeScale);
			setBaseLineIndex(PWImage.BaseLineIndex);
		}


		private double calcTAMAX(Canvas canvas)
		{
			double detV = 0;
			double detT = 0;
			if (firstAnchor != null && secondAnchor != null)
			{
				// The anchor X values are ordered and truncated so the loop runs left to right.
				int rangeA = firstAnchor.positionX > secondAnchor.positionX ? (int)secondAnchor.positionX : (int)firstAnchor.positionX;
				int rangeB = firstAnchor.positionX > secondAnchor.positionX ? (int)firstAnchor.positionX : (int)secondAnchor.positionX;
				// Segment i sits at X = i, so the range is used only when the collection reaches
				// past rangeB; otherwise detV stays 0 and the result is 0.
				if (CurvePathPointSegmentCollection.Count > rangeB)
				{
					//计算波速
					if (CurrentRawImage != null)
					{
						if (CurrentRawImage is SUSPWExImage pw)
						{
							SetScales(pw);
						}
					}
					for (int i = rangeA; i < rangeB; i++)
					{
						if (CurvePathPointSegmentCollection.Count > i)
						{

							LineSegment lineSegment = CurvePathPointSegmentCollection[i] as LineSegment;
							// Offsets are summed with their sign and the absolute value is taken
							// afterwards, so parts of the curve on opposite sides of the baseline
							// cancel.
							detV = detV + (lineSegment.Point.Y - BaselineActualValue);
						}
					}
					detV = Math.Abs(detV);
					double time = ((LineSegment)CurvePathPointSegmentCollection.Last()).Point.X - ((LineSegment)CurvePathPointSegmentCollection.First()).Point.X;   //在波形上的长度，X轴为时间轴
					double XCal              = canvas.ActualHeight * 2 / 5;

					//实际值需要计算
					detV = detV / this.timeScale * this.scale;
				}
				//计算时间
				detT = Math.Abs(this.secondAnchor.positionX - this.firstAnchor.positionX) / this.timeScale;
			}
			// Anchors at the same X give zero time; 1 avoids dividing by zero.
			if (detT == 0)
			{
				detT = 1;
			}
			// The time scale cancels: anchors at 100 and 150, each offset 20 and scale 0.5 give
			// (1000 × 0.5 / ts) / (50 / ts) = 10.
			double flow = detV / detT;
			return (double)flow;
		}


		public void DrawResult(Canvas canvas)
		{
			
			// The label sits at the result rectangle's top-left corner; the velocity is multiplied
			// by 0.58 before it is shown and before flow is computed from it.
			Canvas.SetLeft(measureInfo, resultRect.left);
			Canvas.SetTop(measureInfo, resultRect.top + 0);
			//计算结果
			double calcFlow_gr = calcTAMAX(canvas)* 0.58f;
			double calcFlow_ml = (double)this.calcFlow(calcFlow_gr);
			measureInfo.Content = "TAMEAN:" + calcFlow_gr.ToString("0.00") + "cm/s\r\n" + "Flow:" + calcFlow_ml.ToString("0.00") + "ml/min";
			this.Height = measureInfo.ActualHeight;
			// ActualHeight stays below 10 until the label has been laid out, so 53 is used
			// instead.
			if (this.Height < 10f)
			{
				this.Height = 53f;
			}
			Panel.SetZIndex(measureInfo, -2);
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
			try
			{
				// Reading AnchorBitmap builds the images on first use; any exception leaves the
				// label without an image.
				measureInfo.AnchorImage = this.AnchorBitmap.Source;
			}
			catch (Exception)
			{
			}
			if (!canvas.Children.Contains(measureInfo))
			{
				canvas.Children.Add(measureInfo);
			}
		}

		public override USMark HitTest(Point point)
		{
			// Checks run in order: label, second anchor, first anchor, result rectangle. A label
			// hit leaves SelectedAnchor unchanged, and the second anchor wins where both overlap.
			if (point.X > Canvas.GetLeft(measureInfo) && point.X < Canvas.GetLeft(measureInfo) + measureInfo.ActualWidth && point.Y > Canvas.GetTop(measureInfo) && point.Y < Canvas.GetTop(measureInfo) + measureInfo.ActualHeight)
			{
				IsHitlabel = true;
				return this;
			}
			this.IsHitlabel = false;
			if (secondAnchor != null)
			{
				// When this returns null, SelectedAnchor is cleared before the first anchor is
				// tried.
				SelectedAnchor = this.secondAnchor.HitTest(point);
				if (SelectedAnchor != null)
				{
					firstdashLineVertical.Stroke = Brushes.Lime;
					middledashLineVertical.Stroke = Brushes.Lime;
					seconddashLineVertical.Stroke = Brushes.Lime;
					return this;
				}
			}
			if (firstAnchor != null)
			{
				SelectedAnchor = this.firstAnchor.HitTest(point);
				if (SelectedAnchor != null)
				{
					firstdashLineVertical.Stroke = Brushes.Lime;
					middledashLineVertical.Stroke = Brushes.Lime;
					seconddashLineVertical.Stroke = Brushes.Lime;
					return this;
				}
			}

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

		public override void AddAnchor(double dscx, double dscy, string areaIndex = "0")
		{
			// Each call fills the first empty slot, and once both anchors exist further calls add
			// nothing. Both anchors are clamped to the lower band where the trace is drawn.
			if (firstAnchor == null)
			{
				firstAnchor = new Anchor(anchorType);
				firstAnchor.Location.AreaIndex = areaIndex;
				firstAnchor.Location.DscX = dscx;
				firstAnchor.Location.DscY = dscy;
				firstAnchor.Convert2ScreenPointHandler += BM_Bottom_convert2NoPixelHandler;
				firstAnchor.LimitPositioY += this.LimitBM_Bottom;
				SelectedAnchor = null;
			}
			else if (secondAnchor == null)
			{
				secondAnchor = new Anchor(anchorType);
				secondAnchor.Location.AreaIndex = areaIndex;
				secondAnchor.Location.DscX = dscx;
				secondAnchor.Location.DscY = dscy;
				secondAnchor.Convert2ScreenPointHandler += BM_Bottom_convert2NoPixelHandler;
				secondAnchor.LimitPositioY += this.LimitBM_Bottom;
				SelectedAnchor = null;
			}
			if (firstAnchor != null && secondAnchor != null)
			{
				// With both anchors placed, the selection rectangle collapses and is taken off the
				// canvas.
				ActiveMeasureRectangle.Height = 0;
				ActiveMeasureRectangle.Width = 0;

				if (CurrentMeasureCanvas != null)
				{
					if (CurrentMeasureCanvas.Children.Contains(ActiveMeasureRectangle))
					{
						CurrentMeasureCanvas.Children.Remove(ActiveMeasureRectangle);
					}
				}
			}
		}

		public override void AddAnchor(Point point, string areaIndex = "0")
		{
			if (firstAnchor == null)
			{
				firstAnchor = new Anchor(point.X, point.Y, anchorType);
				firstAnchor.LimitPositioY += this.LimitBM_Bottom;
				firstAnchor.Convert2ScreenPointHandler += BM_Bottom_convert2NoPixelHandler;
				SelectedAnchor = null;
			}
			else if (secondAnchor == null)
			{
				secondAnchor = new Anchor(point.X, point.Y, anchorType);
				secondAnchor.LimitPositioY += this.LimitBM_Bottom;
				secondAnchor.Convert2ScreenPointHandler += BM_Bottom_convert2NoPixelHandler;
				SelectedAnchor = null;
			}
		}

		public override void SetAnchorBitmap()
		{
			// The base call rebuilds the images, then each placed anchor gets the new normal
			// image.
			base.SetAnchorBitmap();
			if (firstAnchor != null)
			{
				firstAnchor.AnchorBitmap = AnchorBitmap;
			}
			if (secondAnchor != null)
			{
				secondAnchor.AnchorBitmap = AnchorBitmap;
			}
		}

		public override bool IsTrace()
		{
			return false;
		}

		public override bool IsCreateYet()
		{
			if (firstAnchor != null && secondAnchor != null)
			{
				return true;
			}
			return false;
		}

		public override void Deselect()
		{
			this.firstdashLineVertical.Stroke = Brushes.White;
			this.middledashLineVertical.Stroke = Brushes.White;
			this.seconddashLineVertical.Stroke = Brushes.White;

			IsHitlabel = false;
			SelectedAnchor = null;
			resultSelected = false;
		}

		/// <summary>
		/// Every child after index 0 is removed except Grids (the viewer's own controls).
		/// </summary>
		public override void Clear(Canvas canvas)
		{
			// Walks backwards so a removal does not shift children still to be visited; index 0
			// stays, and elements of other marks on the canvas are removed too.
			for (int i = canvas.Children.Count - 1; i >= 1; i--)
			{

				if (canvas.Children[i] is Grid)
				{

				}
				else
				{
					canvas.Children.Remove(canvas.Children[i]);
				}

			}
		}
	}
}
