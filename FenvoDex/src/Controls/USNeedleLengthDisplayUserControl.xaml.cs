/*
 * Shows a needle length as text and widens the needle path from one grid column to two when the
 * length exceeds 43.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace FenvoDex.Controls
{
    /// <summary>
    /// USNeedleLengthDisplayUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class USNeedleLengthDisplayUserControl : UserControl
    {
        public USNeedleLengthDisplayUserControl()
        {
            InitializeComponent();
        }

        public void SetNeedleLength(double needlelength)
        {
            // Uses "mm" as the unit when none is given.
            SetNeedleLength(needlelength, "mm");
        }

        public void SetNeedleLength(double needlelength, string unit)
        {
            // 43 or less keeps the path in column 1 only; for example 43.5 spans columns 0 and 1.
            if (needlelength <= 43)
            {
                Grid.SetColumn(NeedleBodyPath, 1);
                Grid.SetColumnSpan(NeedleBodyPath, 1);
            }
            else
            {
                Grid.SetColumn(NeedleBodyPath, 0);
                Grid.SetColumnSpan(NeedleBodyPath, 2);
            }
            // Default number format with the unit appended directly, for example "50mm".
            NeedleLengthTextBlock.Text = needlelength.ToString() + unit;
        }
    }
}
