using System.Windows.Controls;

namespace SmartUSControls.USControls
{
    /// <summary>
    /// The kit's text box: a WPF TextBox; the pages filter input through PreviewTextInput.
    /// </summary>
    public class USValidationTextBox : TextBox
    {
    }
}
