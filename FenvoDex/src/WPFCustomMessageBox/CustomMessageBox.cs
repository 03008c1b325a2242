/*
 * Offers static Show overloads that differ only in which arguments they accept; each fills the
 * rest with no owner, an empty caption, a single Ok button, no icon, no chosen default and no
 * custom titles, then hands off to CreateWindow. CreateWindow picks a default result when none was
 * given, builds and positions a MessageBoxWindow, calls Setup, blocks on ShowDialog and returns
 * the result the window recorded.
 */
using System.Collections.Generic;
using System.Windows;
using WPFCustomMessageBox.Windows;

namespace WPFCustomMessageBox
{
    public static class CustomMessageBox
    {
        public static CustomMessageBoxResult Show(string messageBoxText) =>
            CreateWindow(null, messageBoxText, "", CustomMessageBoxButton.Ok, CustomMessageBoxImage.None, CustomMessageBoxResult.None, null);

        public static CustomMessageBoxResult Show(string messageBoxText, string caption) =>
            CreateWindow(null, messageBoxText, caption, CustomMessageBoxButton.Ok, CustomMessageBoxImage.None, CustomMessageBoxResult.None, null);

        public static CustomMessageBoxResult Show(string messageBoxText, string caption, CustomMessageBoxButton button) =>
            CreateWindow(null, messageBoxText, caption, button, CustomMessageBoxImage.None, CustomMessageBoxResult.None, null);

        public static CustomMessageBoxResult Show(string messageBoxText, string caption, CustomMessageBoxButton button, CustomMessageBoxImage icon) =>
            CreateWindow(null, messageBoxText, caption, button, icon, CustomMessageBoxResult.None, null);

        public static CustomMessageBoxResult Show(Window owner, string messageBoxText) =>
            CreateWindow(owner, messageBoxText, "", CustomMessageBoxButton.Ok, CustomMessageBoxImage.None, CustomMessageBoxResult.None, null);

        public static CustomMessageBoxResult Show(Window owner, string messageBoxText, string caption) =>
            CreateWindow(owner, messageBoxText, caption, CustomMessageBoxButton.Ok, CustomMessageBoxImage.None, CustomMessageBoxResult.None, null);

        public static CustomMessageBoxResult Show(Window owner, string messageBoxText, string caption, CustomMessageBoxButton button) =>
            CreateWindow(owner, messageBoxText, caption, button, CustomMessageBoxImage.None, CustomMessageBoxResult.None, null);

        public static CustomMessageBoxResult Show(Window owner, string messageBoxText, string caption, CustomMessageBoxButton button, CustomMessageBoxImage icon) =>
            CreateWindow(owner, messageBoxText, caption, button, icon, CustomMessageBoxResult.None, null);

        /// <summary>
        /// Only these two overloads let callers pick the default button or rename buttons;
        /// customButtonTitles maps a button's resource text to the text to show.
        /// </summary>
        public static CustomMessageBoxResult Show(string messageBoxText, string caption, CustomMessageBoxButton button, CustomMessageBoxImage icon,
            CustomMessageBoxResult defaultResult, Dictionary<string, string> customButtonTitles)
            => CreateWindow(null, messageBoxText, caption, button, icon, defaultResult, customButtonTitles);

        public static CustomMessageBoxResult Show(Window owner, string messageBoxText, string caption, CustomMessageBoxButton button, CustomMessageBoxImage icon,
            CustomMessageBoxResult defaultResult, Dictionary<string, string> customButtonTitles)
            => CreateWindow(owner, messageBoxText, caption, button, icon, defaultResult, customButtonTitles);

        private static CustomMessageBoxResult CreateWindow(Window owner, string messageBoxText, string caption,
            CustomMessageBoxButton button = CustomMessageBoxButton.Ok, CustomMessageBoxImage icon = CustomMessageBoxImage.None,
            CustomMessageBoxResult defaultResult = CustomMessageBoxResult.None, Dictionary<string, string> customButtonTitles = null)
        {
            // None means pick from the button set; for example, YesNoCancel gives Yes, so the Yes
            // button becomes the default and takes focus.
            if (defaultResult == CustomMessageBoxResult.None)
            {
                defaultResult = GetDefaultResult(button);
            }

            var msgBox = new MessageBoxWindow();

            if (owner != null)
            {
                //为指示窗口设置拥有者，并且设置窗口的打开方式为相对于拥有者的中间显示
                msgBox.Owner = owner;
                msgBox.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                // Without an owner the dialog has nothing to center on, so it is centered on the
                // screen.
                msgBox.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }

            // Setup must run before ShowDialog, since the buttons and texts are built there and
            // the window is modal once shown.
            msgBox.Setup(messageBoxText, caption, button, icon, defaultResult, customButtonTitles);
            // Blocks until the window closes; its return value is not used because every button
            // sets DialogResult to true, Cancel included.
            msgBox.ShowDialog();

            // Only button clicks and the Escape key assign MessageBoxResult; closing the window
            // any other way leaves it at its initial value.
            return msgBox.MessageBoxResult;
        }

        private static CustomMessageBoxResult GetDefaultResult(CustomMessageBoxButton buttonType)
        {
            switch (buttonType)
            {
                case CustomMessageBoxButton.OkCancel:
                // Ok stays the default even when Cancel is offered.
                case CustomMessageBoxButton.Ok:
                    return CustomMessageBoxResult.Ok;

                case CustomMessageBoxButton.YesNo:
                case CustomMessageBoxButton.YesNoCancel:
                    return CustomMessageBoxResult.Yes;
            }

            // Reached for any button value not listed above, which falls back to Ok.
            return CustomMessageBoxResult.Ok;
        }
    }
}
