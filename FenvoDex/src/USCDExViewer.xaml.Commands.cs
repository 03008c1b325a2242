/*
 * Switches the probe between colour (NK_MODE_BC) and PW (NK_MODE_PW) driver modes and keeps the
 * layout in step with size changes. Change2ColorMode_Click mutes the PW audio and restarts
 * ColorModeStopwatch. Change2PWMode_Click reads that stopwatch on a pool thread and returns to PW
 * only once more than 1500 ms have passed since the last colour switch, so the colour call has to
 * come first. The size handlers rerun scan conversion through CDDsc and redraw the gate, scales,
 * marks and biopsy flip for the new dimensions.
 */
using TorriLin.OldUSKit;
using FenvoDex.USViewers;
using FenvoDex.wirelessusg3;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using USModels;

namespace FenvoDex
{
    /// <summary>
    /// USCDExViewer.xaml 的交互逻辑
    /// </summary>
    /// 
    public partial class USCDExViewer : USViewer
    {
        private void Change2ColorMode_Click(object sender, RoutedEventArgs e)
        {
            // With no probe nothing changes, not even the stopwatch that Change2PWMode_Click
            // reads.
            if (OperateProbe != null)
            {
                PWAudioPlayer.GetInstance().EnablePlayer(false);
                OperateProbe?.SetDriverMode(USModels.ProbeMode.NK_MODE_BC);
                ColorModeStopwatch.Restart();
            }
        }

        private void Change2PWMode_Click(object sender, RoutedEventArgs e)
        {
            // Runs on a pool thread so the sleeps below do not block the UI; SwitchToPW sends only
            // the command refresh back through the Dispatcher.
            Task.Run(() =>
                {
                    void SwitchToPW()
                    {
                        PWAudioPlayer.GetInstance().EnablePlayer(true);
                        OperateProbe?.SetDriverMode(USModels.ProbeMode.NK_MODE_PW);
                        this.Dispatcher.Invoke(() =>
                        {
                            UpdateCommandState();
                        });
                    }

                    //等待某段时间后自动恢复到PW模式
                    if (ColorModeStopwatch.ElapsedMilliseconds > 1500)
                    {
                        SwitchToPW();
                        return;
                    }

                    // Polls 100 times at 15 ms, about 1.5 s in all, and calls SwitchToPW on every
                    // poll taken after the 1500 ms mark; if the mark is not reached during the
                    // polls, the mode stays colour.
                    int waitTime = 100;
                    int count = 0;
                    while (count < waitTime)
                    {
                        count++;
                        Thread.Sleep(15);
                        if (ColorModeStopwatch.ElapsedMilliseconds > 1500)
                        {
                            SwitchToPW();
                        }
                    }
                }
            );
        }

        private void UpdateCommandState()
        {

            // Makes WPF re-query every command's CanExecute so the buttons reflect the new mode.
            CommandManager.InvalidateRequerySuggested();
        }

        private void WaveCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Forced, because the canvas size changed even though the cached PW parameters did
            // not.
            DrawWaveTick(WaveCanvas, PWImage, true);
            MarkView?.Draw(MeasureCanvasView);
        }

        private void USViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Before the first PW frame there is nothing to re-render.
            if (PWImage == null) return;

            OldUSKit.USDSC.USDSCor dsc = CDDsc;

            // CDDsc already sizes the converter; this sets it again to whole pixels before the
            // last PW frame is converted again.
            dsc.SetDestSize((int)CanvasImage.ActualWidth, (int)CanvasImage.ActualHeight);
            dsc.DscImage(PWImage);
            USScaleView.DrawScaleFocus(CanvasRuler, new double[] { oldFocus }, dsc.M_dbScalePixel, Brushes.Lime);
            DrawContainerLine(PWImage);

            MarkView?.Draw(MeasureCanvasView);

            // Keeps the nudge buttons near the lower-right corner: at 800 px wide with a 100 px
            // grid, Left = 700 − 130 = 570.
            Canvas.SetLeft(gridMoves, this.ActualWidth * 7 / 8 - 1.3 * gridMoves.Width);
            Canvas.SetTop(gridMoves, this.ActualHeight * 7 / 8 - 1.3 * gridMoves.Height);

            WaveImage.Width = WaveCanvas.ActualWidth - NKUISizeConstants.PW_VELOCITY_RULLER_WIDTH;
        }

        private void BaseSizeCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateBiopsy();
        }
    }
}
