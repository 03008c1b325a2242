/*
 * Three title-bar buttons act on a window when clicked, and a converter shows or hides a title by
 * width. Each button first runs the base click handling, then picks the application's main window,
 * and falls back to the window that hosts the button. The maximize button toggles between
 * maximized and normal, the minimize button minimizes, and the close button closes. The converter
 * maps a width to Visible or Collapsed, and it cannot convert back.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace CalroLin.Windowing {
    public sealed class WindowStateButton : Button {
        protected override void OnClick() {
            base.OnClick();

            // The main window is preferred even when this button sits in another window. The
            // button's own host window is used only when there is no running application or it has
            // no main window.
            Window window = Application.Current == null
                ? null
                : Application.Current.MainWindow;

            if (window == null) {
                window = Window.GetWindow(this);
            }

            // Windows that cannot be resized are left alone, so the button does nothing on a
            // NoResize window.
            if (window == null || window.ResizeMode == ResizeMode.NoResize) {
                return;
            }

            window.WindowState = window.WindowState == WindowState.Maximized
                ? WindowState.Normal
                : WindowState.Maximized;
        }
    }

    public sealed class WindowMinimizeButton : Button {
        protected override void OnClick() {
            base.OnClick();

            Window window = Application.Current == null
                ? null
                : Application.Current.MainWindow;

            if (window == null) {
                window = Window.GetWindow(this);
            }

            if (window != null) {
                window.WindowState = WindowState.Minimized;
            }
        }
    }

    public sealed class WindowCloseButton : Button {
        protected override void OnClick() {
            base.OnClick();

            Window window = Application.Current == null
                ? null
                : Application.Current.MainWindow;

            if (window == null) {
                window = Window.GetWindow(this);
            }

            if (window != null) {
                window.Close();
            }
        }
    }

    public sealed class CompactTitleVisibilityConverter : IValueConverter {
        public object Convert(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture
        ) {
            // Anything that is not a boxed double counts as width 0 and collapses. For example,
            // 1250.0 gives Visible, 1249.5 gives Collapsed, and a boxed int 1300 gives Collapsed.
            double width = value is double ? (double)value : 0;
            return width >= 1250
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        public object ConvertBack(
            object value,
            Type targetType,
            object parameter,
            CultureInfo culture
        ) {
            throw new NotSupportedException();
        }
    }
}
