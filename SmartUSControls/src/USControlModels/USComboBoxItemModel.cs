namespace SmartUSControls.USControlModels
{
    /// <summary>
    /// What a USComboBox entry shows (Header) and carries (Value).
    /// </summary>
    public class USComboBoxItemModel
    {
        public string Header { get; set; }

        public object Value { get; set; }
    }
}
