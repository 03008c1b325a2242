/*
 * Places one text annotation on the measurement canvas. An anchor is set from screen pixels or
 * from scan-conversion (DSC) coordinates, and the lazily created ANNOTATE text box is added to the
 * canvas and moved to the anchor's stored screen position. Hit tests enable and focus that box.
 * Coordinate conversion goes through CurrentSpirit, which is fetched again for CurrentRawImage and
 * sized to the current canvas on every read. So CurrentRawImage and CurrentMeasureCanvas must be
 * set before anchors are added or converted. IsHitlabel, written by hit testing, Select and
 * Deselect, decides on the next DrawResult whether the close button shows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TorriLin.OldUSKit;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using OldUSKit.USDSC;
using TorriLin;
using FenvoDex.Controls;

namespace FenvoDex
{
    /// <summary>
    /// 文本注释类
    /// 注意：如果需要修改注释的按钮编辑状态，请修改 这里里面的文本编辑部分。
    /// </summary>
    public class USAnnotate : USMark
    {
		/// <summary>
		/// 注释的文本内容
		/// </summary>
        protected string annotateString { get; set; } = "";
		/// <summary>
		/// 注释的锚点
		/// </summary>
        protected FenvoDex.USMeasures.Anchor rectPos;
        /// <summary>
        /// Selection latch written by HitTest, Select and Deselect; it only changes what is shown
        /// when DrawResult next runs.
        /// </summary>
        private bool IsHitlabel;

        //获取当前扫描变换器的扫描器参数结构体
        public ScanConversion.ScanConversionPackage.SCSpirit CurrentSpirit
        {
            get
            {
                // Fetched again on each read and resized to the canvas, so every conversion uses
                // the current canvas size; CurrentMeasureCanvas must already be set for the size
                // read.
                ScanConversion.ScanConversionPackage.SCSpirit sp = USDscStudio.sharedInstance().GetSpirit(CurrentRawImage);
                sp.setDestSize(CurrentCanvasWidth, CurrentCanvasHeight);
                return sp;
            }
        }
        //获取屏幕坐标点
        private USModels.USPoint GetScreenPoint(FenvoDex.USMeasures.Anchor anchor)
        {
            USModels.USPoint point = new USModels.USPoint();
            double localX = 0, localY = 0;
            // Only area "0" is mapped through the scan conversion; for any other area index the
            // point stays as constructed, and the zero offsets below add nothing.
            if (anchor.Location.AreaIndex == "0")
            {
                localX = 0;
                localY = 0;
                //根据扫描分辨率率计算坐标
                ScanConversion.ScanConversionPackage.SCPoint pointSC = CurrentSpirit.dscMap(new ScanConversion.ScanConversionPackage.SCPoint(anchor.Location.DscX, anchor.Location.DscY), 0);
                point.X = pointSC.x;
                point.Y = pointSC.y;

            }


            point.X += localX;
            point.Y += localY;

            return point;
        }
        //转换坐标    
        private System.ValueTuple<double, double> FirstAnchor_convert2NoPixelHandler(FenvoDex.USMeasures.Anchor anchor)
        {
            USModels.USPoint point = GetScreenPoint(anchor);
            return new System.ValueTuple<double, double>(point.X, point.Y);
        }
        //获取当前列坐标
        protected FenvoDex.USMeasures.AnchorLocation GetAnchorLocation(double pxX, double pxY)
        {

            FenvoDex.USMeasures.AnchorLocation anchorLocation = new FenvoDex.USMeasures.AnchorLocation();
            // Inverse of GetScreenPoint: reDscMap turns canvas pixels back into DSC coordinates,
            // and the area is fixed to "0" so the forward mapping will accept it later.
            ScanConversion.ScanConversionPackage.SCPoint dscPoint = CurrentSpirit.reDscMap(new ScanConversion.ScanConversionPackage.SCPoint(pxX, pxY));
            anchorLocation.DscX = dscPoint.x;
            anchorLocation.DscY = dscPoint.y;
            anchorLocation.AreaIndex = "0";

            return anchorLocation;
        }
		/// <summary>
		/// 在扫描图有效区域内增加注释的锚点
		/// </summary>
		/// <param name="dscX">DSC 坐标 X</param>
		/// <param name="dscY">DSC坐标 Y</param>
		/// <param name="areaIndex">ROI index</param>
        public override void AddAnchor(double dscX, double dscY, string areaIndex = "0")
        {
            rectPos = new FenvoDex.USMeasures.Anchor();
            rectPos.Location = new FenvoDex.USMeasures.AnchorLocation();
            rectPos.Location.DscX = dscX;
            rectPos.Location.DscY = dscY;
            rectPos.Convert2ScreenPointHandler += FirstAnchor_convert2NoPixelHandler;
            if (rectPos != null)
            {
                // Placing the anchor ends the interactive phase: the dashed highlight rectangle
                // from InitActiveArea is collapsed to zero size and taken off the canvas.
                ActiveMeasureRectangle.Height = 0;
                ActiveMeasureRectangle.Width = 0;
                if (CurrentMeasureCanvas != null && CurrentMeasureCanvas.Children.Contains(ActiveMeasureRectangle))
                {
                    CurrentMeasureCanvas.Children.Remove(ActiveMeasureRectangle);
                }
            }
        }

        /// <summary>
        /// Screen-point overload: keeps the click position as the anchor's screen position, which
        /// DrawResult uses to place the text box, and maps it back to DSC through GetAnchorLocation
        /// so it can be converted again later.
        /// </summary>
        public override void AddAnchor(Point screenPoint, string areaIndex = "0")
        {
            rectPos = new FenvoDex.USMeasures.Anchor();
            rectPos.positionX = screenPoint.X;
            rectPos.positionY = screenPoint.Y;
            rectPos.Location = GetAnchorLocation(screenPoint.X, screenPoint.Y);
            rectPos.Convert2ScreenPointHandler += FirstAnchor_convert2NoPixelHandler;
            if (rectPos != null)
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
        /// Gets the rect.
        /// </summary>
        /// <returns>The rect.</returns>
        public FenvoDex.USMeasures.Anchor getRect()
        {
            return rectPos;
        }
        /// <summary>
        /// Gets the string.
        /// </summary>
        /// <returns>The string.</returns>
        public string getString()
        {
            return annotateString;
        }
        /// <summary>
        /// Sets the string.
        /// </summary>
        /// <param name="str">String.</param>
        public void setString(string str)
        {
            // Writes both the visible text box and the stored field; getString reads only the
            // field, which no other member of this class writes.
            AnnotateEdit.Text = str;
            annotateString = str;
        }
		/// <summary>
		/// 命中测试
		/// </summary>
		/// <returns>命中的Point.</returns>
		/// <param name="point">Point.</param>
        public override USMark HitTest(System.Windows.Point point)
        {
            // Without an anchor nothing is tested, the box state is left as it was, and null is
            // returned.
            if (rectPos != null)
            {
                // Strict bounds against the box's Canvas position and rendered size mean a point
                // on the edge misses; if Left or Top were never set they read as NaN, so every
                // comparison fails.
                if (point.X > Canvas.GetLeft(AnnotateEdit) && point.X < Canvas.GetLeft(AnnotateEdit) + AnnotateEdit.ActualWidth
                    && point.Y > Canvas.GetTop(AnnotateEdit) && point.Y < Canvas.GetTop(AnnotateEdit) + AnnotateEdit.ActualHeight)
                {
                    // A hit makes the box editable and focused with white text, latches IsHitlabel
                    // and returns this annotation as the hit mark.
                    AnnotateEdit.SetTxtForeground(Brushes.White);
                    AnnotateEdit.Focusable = true;
                    AnnotateEdit.IsEnabled = true;
                    IsHitlabel = true;
                    AnnotateEdit.txtAnnotate.Focus();
                    return this;
                }
                else
                {
                    // A miss makes the box non-editable; the groups pass (MaxValue, MaxValue) to
                    // force this branch on purpose.
                    AnnotateEdit.IsEnabled = false;
                    AnnotateEdit.Focusable = false;
                    IsHitlabel = false;
                }
            }
            return null;
        }

		/// <summary>
		/// Deselect the item.
		/// </summary>
        public override void Deselect()
        {
            IsHitlabel = false;
        }

		/// <summary>
		/// Select
		/// </summary>
        public void Select()
        {
            IsHitlabel = true;
        }

        /// <summary>
        /// Marks the type.
        /// </summary>
        /// <returns>The type.</returns>
        internal override MarkTypeEnum MarkType()
        {
            // MARK_ANNOTATE makes USMarkGroup route this mark to its annotation group.
            return MarkTypeEnum.MARK_ANNOTATE;
        }

		/// <summary>
		/// Gets the watermark string.
		/// </summary>
		/// <value>The watermark string.</value>
        public static string WatermarkString { get; set; } = "Annotate";

		/// <summary>
		/// Gets or sets the annotate edit.
		/// </summary>
		/// <value>The annotate edit.</value>
        public ANNOTATE AnnotateEdit {
            get {
                // Created on first access with the WatermarkString current at that moment; later
                // changes to the static string do not reach an existing box.
                if (annotateEdit == null)
                {
                    //创建文本框

                    annotateEdit = new ANNOTATE(WatermarkString);
                }
                return annotateEdit;
            }
            set {
                annotateEdit = value;
            }
        }
        private ANNOTATE annotateEdit;
        #region USMeasure
        /// <summary>
        /// 是否测量完毕（存在标记）
        /// </summary>
        public override bool IsCreateYet()
        {
            // An annotation counts as created once an anchor exists, whichever AddAnchor overload
            // made it.
            if(rectPos!=null)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 绘制标记
        /// </summary>
        public override void Draw(Canvas canvas, object obj = null)
        {
            // Remembers the canvas and adds the text box only once, so repeated Draw calls just
            // reposition it.
            CurrentMeasureCanvas = canvas;
            //将label加入绘图表面
            if (!canvas.Children.Contains(AnnotateEdit))
            {
                canvas.Children.Add(AnnotateEdit);
            }
            DrawResult(canvas);
        }

        public virtual void DrawResult(Canvas canvas)
        {
            if (rectPos == null)
                return;


            // Puts the box's top-left corner at the anchor's screen position; ZIndex -2 places it
            // beneath children that keep the default index.
            Canvas.SetLeft(AnnotateEdit, rectPos.positionX);
            Canvas.SetTop(AnnotateEdit, rectPos.positionY);
            Panel.SetZIndex(AnnotateEdit, -2);
            // Close button visibility follows the hit latch, so Select and Deselect only take
            // visible effect here.
            if (IsHitlabel)
            {
                AnnotateEdit.IsShowClose = true;
            }
            else
            {
                AnnotateEdit.IsShowClose = false;
            }
        }

        public virtual void Clear(Canvas canvas)
        {
            // Removes only the text box; the anchor and text remain, so a later Draw puts the
            // annotation back.
            if (canvas.Children.Contains(AnnotateEdit))
            {
                canvas.Children.Remove(AnnotateEdit);
            }
        }
        #endregion
    }
}
