/*
 * Enums naming a custom message box's button sets, icon kinds and possible results.
 */
namespace WPFCustomMessageBox
{
    public enum CustomMessageBoxButton
    {
        Ok,
        OkCancel,
        YesNo,
        YesNoCancel
    }

    public enum CustomMessageBoxImage
    {
        /// <summary>
        /// Aliases share a value, so 16 can come back as any of Hand, Stop or Error when turned
        /// into a name.
        /// </summary>
        None = 0,
        Hand = 16,
        Stop = 16,
        Error = 16,
        Question = 32,
        Exclamation = 48,
        Warning = 48,
        Asterisk = 64,
        Information = 64
    }

    public enum CustomMessageBoxResult
    {
        None,
        Ok,
        Cancel,
        Yes,
        No
    }
}
