using System.Windows.Controls;

namespace SmartUSControls.USControls
{
    /// <summary>
    /// One entry of a USComboBox: shows its header and carries the value behind it.
    /// </summary>
    public class USComboBoxItem : ComboBoxItem
    {
        public object Value { get; set; }
    }
}
