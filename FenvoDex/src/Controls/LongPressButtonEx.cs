/*
 * A button that turns a held left mouse press into repeated LongPress events and a final
 * LongPressRelease. Pressing starts one DispatcherTimer at LongPressTime, and each tick raises
 * LongPress. Lifting the button or moving the mouse off the control both stop the timer through
 * Release. A quick click still raises LongPressRelease, even when no LongPress fired.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace FenvoDex.Controls
{
    /// <summary>
    /// A button that, held down, raises LongPress after LongPressTime ms and then again every
    /// LongPressTime ms (the handler may change it) until released; release raises
    /// LongPressRelease.
    /// </summary>
    public class LongPressButtonEx : Button
    {
        public static readonly RoutedEvent LongPressEvent = EventManager.RegisterRoutedEvent(
            nameof(LongPress), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(LongPressButtonEx));

        public static readonly RoutedEvent LongPressReleaseEvent = EventManager.RegisterRoutedEvent(
            nameof(LongPressRelease), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(LongPressButtonEx));

        public event RoutedEventHandler LongPress
        {
            add { AddHandler(LongPressEvent, value); }
            remove { RemoveHandler(LongPressEvent, value); }
        }

        public event RoutedEventHandler LongPressRelease
        {
            add { AddHandler(LongPressReleaseEvent, value); }
            remove { RemoveHandler(LongPressReleaseEvent, value); }
        }

        /// <summary>
        /// Delay in milliseconds before the first LongPress and between later ones. It is read
        /// again at every press and every tick.
        /// </summary>
        public int LongPressTime { get; set; } = 500;

        private readonly DispatcherTimer timer = new DispatcherTimer();

        public LongPressButtonEx()
        {
            timer.Tick += (s, e) =>
            {
                RaiseEvent(new RoutedEventArgs(LongPressEvent, this));
                // Re-reading LongPressTime after the handler has run means a handler that changes
                // it sets the next gap. For example, 500 then 100 speeds up the repeat.
                timer.Interval = TimeSpan.FromMilliseconds(LongPressTime);
            };
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            // The interval is reset at each press, so a value left over from a previous hold does
            // not carry into the first delay.
            timer.Interval = TimeSpan.FromMilliseconds(LongPressTime);
            timer.Start();
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            Release();
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            Release();
        }

        private void Release()
        {
            // The timer runs only between a press and its first release, so LongPressRelease is
            // raised once per press. A mouse-up after the mouse has already left the control
            // raises nothing more.
            if (timer.IsEnabled)
            {
                timer.Stop();
                RaiseEvent(new RoutedEventArgs(LongPressReleaseEvent, this));
            }
        }
    }
}
