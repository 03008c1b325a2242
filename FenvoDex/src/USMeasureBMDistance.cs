/*
 * Measures the vertical distance between two anchors placed in the lower two fifths of the canvas
 * and shows it in millimetres. AddAnchor creates the first anchor and then the second; once both
 * exist, the active rectangle is collapsed and removed, and IsCreateYet reports true. Draw keeps a
 * dashed horizontal line at each anchor's height and then calls DrawResult, which converts the
 * pixel gap with calculateScale, built on the BMdscor converter. HitTest checks the label, then
 * the second and first anchors, then the result area, and highlights the matched anchor's line
 * until Deselect resets it.
 */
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

namespace FenvoDex
{
	public class USMeasureBMDistance : USMeasure
	{
		/// <summary>
		/// Returns the instance from GetInstance after setting its target size to the canvas width
		/// by 60% of the canvas height. A non-positive or NaN size skips SetDestSize and returns
		/// the instance with its earlier target size.
		/// </summary>
		public OldUSKit.USDSC.USDSCor BMdscor
		{
			get
			{
				double imagewidth = CurrentCanvasWidth;
				double imageheight = CurrentCanvasHeight * 0.6;

				OldUSKit.USDSC.USDSCor dsc = OldUSKit.USDSC.USDSCor.GetInstance();
				if (imagewidth <= 0 || imageheight <= 0)
					return dsc;

				// NaN fails every comparison, so it passes the check above and needs this separate
				// test.
				if ((Double.IsNaN(imagewidth) || Double.IsNaN(imageheight)))
					return dsc;
				dsc.SetDestSize(imagewidth, imageheight);
				return dsc;
			}
		}

		/// <summary>
		/// Fetches the converter object for the current raw image and sizes it to the full canvas
		/// on each read.
		/// </summary>
		public ScanConversion.ScanConversionPackage.SCSpirit CurrentSpirit
		{
			get
			{
				ScanConversion.ScanConversionPackage.SCSpirit spirit = OldUSKit.USDSC.USDscStudio.sharedInstance().GetSpirit(CurrentRawImage);
				spirit.setDestSize(CurrentCanvasWidth, CurrentCanvasHeight);
				return spirit;
			}
		}

		private double calculateScale()
		{
			// The middle column, LineCount / 2 with integer division, is mapped at sample 0 and at
			// SampleCount to span the full depth in converter pixels.
			USModels.USPoint TopPoint = BMdscor.DscMap(new USPoint(CurrentRawImage.LineCount / 2, 0));

			USModels.USPoint BottomPoint = BMdscor.DscMap(new USPoint(CurrentRawImage.LineCount / 2, CurrentRawImage.SampleCount));

			// Millimetres per strip pixel: full-depth pixel span over the strip height (2/5 of the
			// canvas less the 30 px time scale under it), times the converter's scale. E.g. 300 px
			// over a 200 px strip at 0.1 gives 0.15.
			return Math.Abs(BottomPoint.Y - TopPoint.Y) / (CurrentCanvasHeight / 5 * 2 - 30) * BMdscor.M_dbScalePixel;
		}
		/// <summary>
		/// Stores the selected anchor's position both as a fraction of the canvas size and in
		/// pixels: x 300 on a 600 px wide canvas gives DscX 0.5. With no anchor selected, nothing
		/// changes.
		/// </summary>
		public override void SetPosition(double pxX, double pxY)
		{
			if (SelectedAnchor != null)
			{
				var dscX = pxX / CurrentMeasureCanvas.ActualWidth;
				var dscY = pxY / CurrentMeasureCanvas.ActualHeight;

				SelectedAnchor.Location.DscX = dscX;
				SelectedAnchor.Location.DscY = dscY;

				SelectedAnchor.positionX = pxX;
				SelectedAnchor.positionY = pxY;
			}
		}

		public USMeasures.Anchor firstAnchor;
		public USMeasures.Anchor secondAnchor;

		/// <summary>
		/// Prefix for the result text, set by the constructor.
		/// </summary>
		private string Distance = "";

		/// <summary>
		/// Dashed lines drawn across the canvas at each anchor's height; they are white normally
		/// and lime while their anchor is selected.
		/// </summary>
		private Line firstdashLineHorizontal = new Line()
		{
			StrokeDashArray = new DoubleCollection() { 1, 1 },
			Stroke = Brushes.White,
			StrokeThickness = 2
		};

		private Line seconddashLineHorizontal = new Line()
		{
			StrokeDashArray = new DoubleCollection() { 1, 1 },
			Stroke = Brushes.White,
			StrokeThickness = 2
		};

		protected string stringVelocity;

		public USMeasureBMDistance(string distance)
		{
			Distance = distance;
		}

		/// <summary>
		/// Rebuilds the inherited Anchors list on each call; it always holds two entries, null for
		/// any anchor not yet placed.
		/// </summary>
		public override List<Anchor> GetAnchorList()
		{
			Anchors.Clear();
			Anchors.Add(firstAnchor);
			Anchors.Add(secondAnchor);
			return Anchors;
		}

		public override void InitActiveArea(Canvas canvas)
		{
			base.InitActiveArea(canvas);
			var x = 0d;
			// The valid area is the lower 2/5 of the canvas: a 500 px tall canvas gives y 300 and
			// height 200.
			var y = CurrentMeasureCanvas.ActualHeight * 3 / 5;
			var width = CurrentMeasureCanvas.ActualWidth;
			var height = CurrentMeasureCanvas.ActualHeight * 2 / 5;
			ValidMeasureReact = new USRect(x, y, width, height);
			// The active rectangle follows the resize only while anchors are still being placed.
			if (!IsCreateYet() && ActiveMeasureRectangle != null)
			{
				ActiveMeasureRectangle.Height = height;
				ActiveMeasureRectangle.Width = width;
				Canvas.SetTop(ActiveMeasureRectangle, y);
			}
		}

		public override void Draw(Canvas canvas, object obj = null)
		{
			CurrentMeasureCanvas = canvas;
			// Both lines are added once, even before any anchor exists, so later draws only move
			// them.
			if ((!canvas.Children.Contains(firstdashLineHorizontal)))
			{
				canvas.Children.Add(firstdashLineHorizontal);
			}
			if ((!canvas.Children.Contains(seconddashLineHorizontal)))
			{
				canvas.Children.Add(seconddashLineHorizontal);
			}
			if (firstAnchor != null)
			{
				firstAnchor.Draw(canvas, firstAnchor == SelectedAnchor);
				// Each line spans the full canvas width at its anchor's Y.
				firstdashLineHorizontal.X1 = 0;
				firstdashLineHorizontal.Y1 = firstAnchor.positionY;
				firstdashLineHorizontal.X2 = canvas.ActualWidth;
				firstdashLineHorizontal.Y2 = firstAnchor.positionY;
			}
			if (secondAnchor != null)
			{
				secondAnchor.Draw(canvas, secondAnchor == SelectedAnchor);
				seconddashLineHorizontal.X1 = 0;
				seconddashLineHorizontal.Y1 = secondAnchor.positionY;
				seconddashLineHorizontal.X2 = canvas.ActualWidth;
				seconddashLineHorizontal.Y2 = secondAnchor.positionY;
			}
			DrawResult(canvas);
		}

		public void DrawResult(Canvas canvas)
		{
			Canvas.SetLeft(measureInfo, resultRect.left);
			Canvas.SetTop(measureInfo, resultRect.top + 0);

			// The text is rebuilt only once both anchors exist; otherwise the label keeps its
			// previous content.
			if (firstAnchor != null && secondAnchor != null)
			{
				scale = calculateScale();
				// Only the vertical gap counts: anchors at Y 320 and 400 with a scale of 0.15 give
				// 80 × 0.15 = 12 mm.
				double result = Math.Abs(firstAnchor.positionY - secondAnchor.positionY) * scale;
				measureInfo.Content = Distance + ":" + FormatDouble(result) + "mm";
				this.Height = measureInfo.ActualHeight;
			}
			Panel.SetZIndex(measureInfo, -2);
			// IsHitlabel, set by HitTest, turns the label green and shows its close control.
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
			measureInfo.AnchorImage = AnchorBitmap.Source;
			if ((!canvas.Children.Contains(measureInfo)))
			{
				canvas.Children.Add(measureInfo);
			}
		}

		public override USMark HitTest(Point point)
		{
			var x = point.X;
			var y = point.Y;
			// Strict bounds, so the label's edge is not a hit; the label is checked before the
			// anchors, so it wins where they overlap.
			if (x > Canvas.GetLeft(measureInfo) && x < Canvas.GetLeft(measureInfo) + measureInfo.ActualWidth
				&& y > Canvas.GetTop(measureInfo) && y < Canvas.GetTop(measureInfo) + measureInfo.ActualHeight)
			{
				IsHitlabel = true;
				return this;
			}
			else
			{
				IsHitlabel = false;
			}

			// The second anchor is tried first. A hit makes its dashed line visible and lime until
			// Deselect restores white.
			if (secondAnchor != null)
			{
				SelectedAnchor = secondAnchor.HitTest(point);
				if (SelectedAnchor != null)
				{
					seconddashLineHorizontal.Visibility = Visibility.Visible;
					seconddashLineHorizontal.Stroke = Brushes.Lime;
					return this;
				}
			}
			if (firstAnchor != null)
			{
				SelectedAnchor = firstAnchor.HitTest(point);
				if (SelectedAnchor != null)
				{
					firstdashLineHorizontal.Visibility = Visibility.Visible;
					firstdashLineHorizontal.Stroke = Brushes.Lime;
					return this;
				}
			}

			// Outside the label and anchors, the result area can still select the measure;
			// otherwise the selection is cleared and null is returned.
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

		public override void AddAnchor(Point point, string areaIndex = "0")
		{
			// Each call fills the first empty slot; once both anchors are set, further calls
			// create nothing.
			if (firstAnchor == null)
			{
				firstAnchor = new USMeasures.Anchor(point.X, point.Y, anchorType);
				firstAnchor.Convert2ScreenPointHandler += BM_Bottom_convert2NoPixelHandler;
				firstAnchor.LimitPositioY += LimitBM_Bottom;
				SelectedAnchor = null;
			}
			else if (secondAnchor == null)
			{
				secondAnchor = new Anchor(point.X, point.Y, anchorType);
				secondAnchor.Convert2ScreenPointHandler += BM_Bottom_convert2NoPixelHandler;
				secondAnchor.LimitPositioY += LimitBM_Bottom;
				SelectedAnchor = null;
			}
			// With both anchors placed, the active rectangle is shrunk to zero and taken off the
			// canvas.
			if (firstAnchor != null && secondAnchor != null)
			{
				ActiveMeasureRectangle.Height = 0;
				ActiveMeasureRectangle.Width = 0;
				if (CurrentMeasureCanvas != null && CurrentMeasureCanvas.Children.Contains(ActiveMeasureRectangle))
				{
					CurrentMeasureCanvas.Children.Remove(ActiveMeasureRectangle);
				}
			}
		}
		/// <summary>
		/// Same filling order as the pixel overload, but the anchor gets only its fractional
		/// location and area index, with no pixel position.
		/// </summary>
		public override void AddAnchor(double dscx, double dscy, string areaIndex = "0")
		{
			if (firstAnchor == null)
			{
				firstAnchor = new USMeasures.Anchor(anchorType);
				firstAnchor.Location.AreaIndex = areaIndex;
				firstAnchor.Location.DscX = dscx;
				firstAnchor.Location.DscY = dscy;
				firstAnchor.Convert2ScreenPointHandler += BM_Bottom_convert2NoPixelHandler;
				firstAnchor.LimitPositioY += LimitBM_Bottom;
				SelectedAnchor = null;
			}
			else if (secondAnchor == null)
			{
				secondAnchor = new Anchor(anchorType);
				secondAnchor.Location.AreaIndex = areaIndex;
				secondAnchor.Location.DscX = dscx;
				secondAnchor.Location.DscY = dscy;
				secondAnchor.Convert2ScreenPointHandler += BM_Bottom_convert2NoPixelHandler;
				secondAnchor.LimitPositioY += LimitBM_Bottom;
				SelectedAnchor = null;
			}
			if (firstAnchor != null && secondAnchor != null)
			{
				ActiveMeasureRectangle.Height = 0;
				ActiveMeasureRectangle.Width = 0;
				if (CurrentMeasureCanvas != null && CurrentMeasureCanvas.Children.Contains(ActiveMeasureRectangle))
				{
					CurrentMeasureCanvas.Children.Remove(ActiveMeasureRectangle);
				}
			}
		}

		public override void SetAnchorBitmap()
		{
			base.SetAnchorBitmap();
			// Only anchors that already exist receive the bitmap; anchors added later do not get
			// it here.
			if (firstAnchor != null)
				firstAnchor.AnchorBitmap = AnchorBitmap;
			if (secondAnchor != null)
				secondAnchor.AnchorBitmap = AnchorBitmap;
		}

		public override bool IsTrace()
		{
			return false;
		}

		public override bool IsCreateYet()
		{
			// Creation is complete only once both anchors are placed.
			if (firstAnchor != null && secondAnchor != null)
			{
				return true;
			}
			return false;
		}

		public override void Deselect()
		{
			// Restores both dashed lines to white after HitTest turned one lime.
			firstdashLineHorizontal.Stroke = Brushes.White;
			seconddashLineHorizontal.Stroke = Brushes.White;
			IsHitlabel = false;
			SelectedAnchor = null;
			resultSelected = false;
		}

		public override void Clear(Canvas canvas)
		{
			// Walking backwards keeps the indices of unvisited children stable during removal;
			// index 0 is never touched.
			for (int i = canvas.Children.Count - 1; i >= 1; i--)
			{
				if (!(canvas.Children[i] is Grid))
				{
					canvas.Children.Remove(canvas.Children[i]);
				}
				// Every child after index 0 is removed except Grids (the viewer's own controls).
			}
		}
	}
}
