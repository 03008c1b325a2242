/*
 * Groups several arrow marks into one mark that passes drawing, clearing, deselection and hit
 * testing on to each member in list order. The list is created by the first AddArrow, and the
 * group counts as created only when every member does.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using USMeasures;

namespace FenvoDex.wirelessusg3.USArrowMeasures
{
	public class USArrowGroup : USArrow
	{
		public List<USArrow> ArrowList { get; set; }

		public void AddArrow(USMark annotate)
		{
			if (ArrowList == null)
			{
				ArrowList = new List<USArrow>();
			}
			// The check runs before adding, so the list can reach 11 arrows; marks that are not
			// arrows are ignored.
			if (ArrowList.Count > 10)
			{
				return;
			}
			if (annotate != null && annotate is USArrow arrow)
			{
				ArrowList.Add(arrow);
			}
		}

		public void RemoveArrow(USMark annotate, Canvas canvas)
		{
			if (annotate == null)
			{
				return;
			}
			if (ArrowList == null)
			{
				return;
			}
			if ((annotate is USArrow))
			{
				// Matches by reference and removes only the first match, clearing it from the
				// canvas.
				for (int i = 0; i < ArrowList.Count; i++)
				{
					USArrow arrow = this.ArrowList[i];
					if (arrow == annotate)
					{
						ArrowList.RemoveAt(i);
						arrow.Clear(canvas);
						return;
					}
				}
			}
		}

		public override void Clear(Canvas canvas)
		{
			if (ArrowList != null)
			{
				foreach (USArrow arrow in ArrowList)
				{
					arrow.Clear(canvas);
				}
				ArrowList.Clear();
			}
		}

		public int ArrowCount()
		{
			if (ArrowList != null)
			{
				return ArrowList.Count;
			}
			return 0;
		}

		public override void Draw(Canvas canvas, object obj = null)
		{
			CurrentMeasureCanvas = canvas;
			if (ArrowList != null)
			{
				for (int i = 0; i < ArrowList.Count; i++)
				{
					USArrow arrow = this.ArrowList[i];
					arrow.CurrentMeasureCanvas = canvas;
					arrow.Draw(canvas, null);
				}
			}
		}

		public override USMark HitTest(Point point)
		{
			USArrow result = null;
			if (ArrowList != null)
			{
				for (int i = 0; i < ArrowList.Count; i++)
				{
					USArrow arrow = this.ArrowList[i];
					// Every member still gets HitTest after a hit, so each updates its own
					// selection; the first hit in list order is returned.
					if (result == null)
					{
						result = (USArrow)arrow.HitTest(point);
					}
					else
					{
						arrow.HitTest(point);
					}
				}
			}
			return result;
		}

		public override void Deselect()
		{
			if (ArrowList != null)
			{
				for (int i = 0; i < ArrowList.Count; i++)
				{
					ArrowList[i].Deselect();
				}
			}
		}

		public override bool IsCreateYet()
		{
			// An unset or empty list counts as created.
			if (ArrowList != null)
			{
				for (int i = 0; i < ArrowList.Count; i++)
				{
					if (!ArrowList[i].IsCreateYet())
					{
						return false;
					}
				}
			}
			return true;
		}

		public override void SetPosition(double pxX, double pxY)
		{
		}
	}
}
