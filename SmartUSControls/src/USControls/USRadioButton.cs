using System.Windows.Controls;

namespace SmartUSControls.USControls
{
    /// <summary>
    /// The kit's radio button: a WPF RadioButton.
    /// </summary>
    public class USRadioButton : RadioButton
    {
    }
}
