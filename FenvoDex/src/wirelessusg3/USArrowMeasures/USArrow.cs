/*
 * Base for arrow-style marks on the measurement canvas. It holds the anchor list, the display
 * scale, time scale and baseline index that subclasses set and read when turning pixels into
 * values, and anchor images in normal and selected form that are built on first use. Helpers clamp
 * Y positions to the lower or upper band of the canvas, test points against the result rectangle,
 * and look up a gestational age from a length table. Most members are virtual defaults that
 * subclasses override for their own drawing, hit testing and anchor placement.
 */
using FenvoDex;
using FenvoDex.Controls;
using FenvoDex.USMeasures;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using USMeasures;
using USModels;
using Point = System.Windows.Point;

namespace FenvoDex.wirelessusg3.USArrowMeasures
{
	public abstract class USArrow : USMark
	{
		protected List<Anchor> Anchors = new List<Anchor>();

		/// <summary>
		/// Defaults of 1 leave pixel values unchanged when a subclass multiplies by scale or
		/// divides by timeScale before any scale is set.
		/// </summary>
		protected float scale = 1;
		protected float timeScale = 1;
		protected int BaseLineIndex = 2;

		protected USArrow()
		{

		}

		public abstract void SetPosition(double pxX, double pxY);

		private ANNOTATE annotateEdit;
		public ANNOTATE AnnotateEdit
		{
			get
			{
				// Built on first read with the watermark text, a hidden close button and input
				// disabled; a value given to the setter replaces it.
				if (annotateEdit == null)
				{
					annotateEdit = new ANNOTATE(USAnnotate.WatermarkString);
					annotateEdit.btnClose.Visibility = Visibility.Hidden;
					annotateEdit.IsEnabled = false;
				}
				return annotateEdit;
			}
			set { annotateEdit = value; }
		}

		public virtual List<Anchor> GetAnchorList()
		{
			return Anchors;
		}

		protected Anchor _selectedAnchor;
		public virtual Anchor SelectedAnchor
		{
			get
			{
				return _selectedAnchor;
			}
			set
			{
				_selectedAnchor = value;
			}
		}

		private bool _isHitlabel;
		public bool IsHitlabel
		{
			get
			{
				// A non-null SelectedAnchor forces the flag true, and it stays true after the
				// anchor is cleared until the setter writes false.
				if (SelectedAnchor != null)
				{
					_isHitlabel = true;
				}
				return _isHitlabel;
			}
			set
			{
				_isHitlabel = value;
			}
		}


		/// <summary>
		/// Clamps a Y pixel to the lower band, from three fifths of the canvas height to its full
		/// height; with a height of 500, 250 becomes 300 and 600 becomes 500.
		/// </summary>
		protected float LimitBM_Bottom(float s)
		{
			float clamped = s;
			if (s <= CurrentCanvasHeight * 3 / 5)
			{
				clamped = (float)CurrentCanvasHeight * 3 / 5;
			}
			if (s > CurrentCanvasHeight)
			{
				clamped = (float)CurrentCanvasHeight;
			}
			return clamped;
		}

		/// <summary>
		/// Clamps to the upper band, from 0 to three fifths of the height; with a height of 500,
		/// 400 becomes 300 and -5 becomes 0.
		/// </summary>
		protected float LimitBM_Top(float s)
		{
			float clamped = s;
			if (s >= CurrentCanvasHeight * 3 / 5)
			{
				clamped = (float)CurrentCanvasHeight * 3 / 5;
			}
			if (s < 0)
			{
				clamped = 0;
			}
			return clamped;
		}

		protected int AnchorType { get; set; }

		protected Image _AnchorBitmap;
		protected Image AnchorBitmap
		{
			get
			{
				// SetAnchorBitmap is virtual, so an override also runs here on first read.
				if (_AnchorBitmap == null)
				{
					int num = 5;
					SetAnchorType(num);
					SetAnchorBitmap();
				}
				return _AnchorBitmap;
			}
			set
			{
				_AnchorBitmap = value;
			}
		}
		protected Image SelectedAnchorBitmap;
		public override USMark HitTest(Point point)
		{
			return null;
		}
		public virtual bool ShouldAutoComplete
		{
			get
			{
				return true;
			}
		}

		internal override MarkTypeEnum MarkType()
		{
			return MarkTypeEnum.MARK_ARROW;
		}
		public virtual void AddAnchor(Point point)
		{

		}

		public void SetAnchorType(int anchorType)
		{
			this.AnchorType = anchorType;
		}

		public int GetAnchorType()
		{
			return AnchorType;
		}

		/// <summary>
		/// Forces anchor type 5 whatever was set before, then loads the normal and selected images
		/// from USViewerTools and sizes both to the Anchor image dimensions. It writes through the
		/// AnchorBitmap setter, so the lazy getter is not entered again.
		/// </summary>
		public virtual void SetAnchorBitmap()
		{
            int anchorType = 5;
            SetAnchorType(anchorType);
            System.Windows.Media.Imaging.BitmapImage origin = new System.Windows.Media.Imaging.BitmapImage();
			origin = USViewerTools.GetAnchorBitmap(GetAnchorType(), false);
			Image _origin_image = new Image();
			_origin_image.Source = origin;
			_origin_image.Width = Anchor.anchorimageWidth;
			_origin_image.Height = Anchor.anchorimageHeight;

			System.Windows.Media.Imaging.BitmapImage select = new System.Windows.Media.Imaging.BitmapImage();
			select = USViewerTools.GetAnchorBitmap(GetAnchorType(), true);
			Image _select_image = new Image();
			_select_image.Source = select;
			_select_image.Width = Anchor.anchorimageWidth;
			_select_image.Height = Anchor.anchorimageHeight;
			AnchorBitmap = _origin_image;
			SelectedAnchorBitmap = _select_image;
		}
		public void SetResultRect(USRect rect)
		{
			resultRect = rect;
		}
		public USRect GetResultRect()
		{
			return resultRect;
		}

		public override bool IsCreateYet()
		{
			return true;
		}

		public virtual Anchor GetSelectedAnchor()
		{
			return null;
		}

		public bool IsResultSelected()
		{
			return resultSelected;
		}

		/// <summary>
		/// False whenever no result rectangle has been set.
		/// </summary>
		protected bool ResultHitTest(Point point)
		{
			bool result = false;
			if (resultRect != null)
			{
				if (resultRect.PointInRect((float)point.X, (float)point.Y))
				{

					result = true;
				}
			}
			return result;
		}
		public void SetScale(float scale)
		{
			this.scale = scale;
		}
		public void setTimeScale(float timeScale)
		{
			this.timeScale = timeScale;
		}
		public void setBaseLineIndex(int baseLineIndex)
		{
			BaseLineIndex = baseLineIndex;
		}
		public int getBaseLineIndex()
		{
			return BaseLineIndex;
		}

		protected bool resultSelected;
		protected bool isPad;
		public void SetIsPad(bool isPad)
		{
			this.isPad = isPad;
		}
		public virtual bool IsTrace()
		{
			return false;
		}
        /// <summary>
        /// Rows are {length, age}. Null gives -1, and a single row gives its age with no range
        /// check. Otherwise lengths below the first row's length or above the last row's give -1,
        /// and the row with the nearest length wins, the earlier row on ties. Example: rows
        /// {10,70},{20,80},{30,90} and 18 give differences 8, 2 and 12, so 80.
        /// </summary>
        public int CalGA(float calcLength, int[][] GAArray)
        {
            if (GAArray == null)
            {
                return -1;
            }
            if (GAArray.Length == 1)
            {
                return GAArray[0][1];
            }

            int ga_begin = GAArray[0][1];
            //再获取终止孕周date
            int ga_end = GAArray[GAArray.Length - 2][1];//跳过最后的-100


            int length = GAArray.Length;

            //超出范围
            if (calcLength < GAArray[0][0] || calcLength > GAArray[GAArray.Length - 1][0])
            {
                return -1;
            }

            float minAbs = Math.Abs(GAArray[0][0] - calcLength);
            //查询对应的孕周，可以提示更新
            int gestational_age = 0;
            for (int i = 1; i < GAArray.Length; i++)
            {
                float measureLen = GAArray[i][0];
                float minAbs2 = Math.Abs(measureLen - calcLength);
                if (minAbs2 < minAbs)
                {
                    gestational_age = i;
                    minAbs = minAbs2;
                }
            }

            return GAArray[gestational_age][1];
        }

        public virtual void Clear(Canvas canvas)
        {

        }
	}
}
