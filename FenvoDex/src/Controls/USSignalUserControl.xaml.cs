/*
 * Five-bar signal indicator plus a needle mark that appears only when calibration data of the
 * expected sizes is supplied. The constructor builds the bars short to tall, shows the first one
 * red and the rest gray, and hides the needle. UpdateRssiSignal resets every bar to gray and then
 * colors bars by level. UpdateCalibrationState sets ExistCalibration and shows or hides the
 * needle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace FenvoDex.Controls
{
    /// <summary>
    /// USSignalUserControl.xaml 的交互逻辑
    /// </summary>
    public partial class USSignalUserControl : UserControl
    {
        public USSignalUserControl()
        {
            InitializeComponent();
            for (int i = 0; i < 5; i++)
            {
                Border ractangle = new Border();
                ractangle.BorderBrush = Brushes.Gray;
                ractangle.BorderThickness = new Thickness(0);
                ractangle.Background = Brushes.Lime;
                ractangle.Margin = new Thickness(1);
                ractangle.VerticalAlignment = VerticalAlignment.Bottom;
                ractangle.Width = 4;
                // Heights 4, 8, 12, 16 and 20 for i = 0 to 4; bottom alignment makes them rise
                // like a staircase.
                ractangle.Height = ractangle.Width * (i + 1);
                this.BorderList.Add(ractangle);
            }
            foreach (Border ractangle in this.BorderList)
            {
                // Overrides the Lime background set above, so the initial state is all gray with a
                // red first bar.
                ractangle.Background = this.NoSignalGray;
            }
            this.BorderList.First().Background = this.NoSignalRed;
           

            foreach (Border ractangle in this.BorderList)
            {
                rectangleStackPanel.Children.Add(ractangle);
            }
            this.needlePath.Visibility = System.Windows.Visibility.Hidden;

            ExistCalibration = false;
        }

        /// <summary>
        /// Bars in order from shortest to tallest, so First() is the shortest bar.
        /// </summary>
        List<Border> BorderList = new List<Border>();
        Brush NoSignalGray = Brushes.Gray;
        Brush NoSignalRed = Brushes.Red;
        Brush ALittleSignalGreen = Brushes.GreenYellow;
        Brush SignalGoodLime = Brushes.Lime;
        private bool ExistCalibration
        {
            get;
            set;
        }


        /// <summary>
        /// Level 2 makes the first bar red, level 3 makes all bars except the tallest green-yellow,
        /// and any level above 3 makes all five lime. Any other level leaves every bar gray; value
        /// is not read.
        /// </summary>
        public void UpdateRssiSignal(double value,int RssiLevel)
        {

            foreach (Border ractangle in this.BorderList)
            {
                ractangle.Background = this.NoSignalGray;
            }
            

            if (RssiLevel == 2)
            {
                this.BorderList.Take(1).First().Background = this.NoSignalRed;
            }
            if (RssiLevel == 3)
            {
                // Every item is a Border, so count equals the list size and Take(count - 1) colors
                // 4 of the 5 bars.
                int count = this.BorderList.Count(t => t is Border);
                var array = this.BorderList.Take(count - 1).ToArray();
                foreach (Border ractangle in array)
                {
                    ractangle.Background = this.ALittleSignalGreen;
                }
            }
            if (RssiLevel > 3)
            {
                foreach (Border ractangle in this.BorderList)
                {
                    ractangle.Background = this.SignalGoodLime;
                }
            }
        }

        private void updateRssiSignal(double value)
        {
        }

        /// <summary>
        /// Shows the needle mark while inside (192), position (144) and rotation (48) parameters
        /// are all loaded.
        /// </summary>
        public void UpdateCalibrationState(double[] insideParas, double[] positions, double[] rotations)
        {
            // All three arrays must be non-null and have exactly these lengths; any other
            // combination hides the needle.
            ExistCalibration = insideParas != null && insideParas.Length == 192
                && positions != null && positions.Length == 144
                && rotations != null && rotations.Length == 48;
            this.needlePath.Visibility = ExistCalibration ? Visibility.Visible : Visibility.Hidden;
        }

    }
}
