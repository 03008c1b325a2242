using System.Collections.Generic;
using System.Windows.Controls;
using SmartUSControls.USControlModels;

namespace SmartUSControls.USControls
{
    /// <summary>
    /// The kit's combo box: a WPF ComboBox filled from item models. Setting BindingItems replaces
    /// the items with one USComboBoxItem per model, so SelectedItem is a USComboBoxItem.
    /// </summary>
    public class USComboBox : ComboBox
    {
        private IEnumerable<USComboBoxItemModel> bindingItems;

        public IEnumerable<USComboBoxItemModel> BindingItems
        {
            get { return bindingItems; }
            set
            {
                bindingItems = value;
                Items.Clear();
                if (value == null) return;
                foreach (USComboBoxItemModel model in value)
                {
                    Items.Add(new USComboBoxItem { Content = model.Header, Value = model.Value });
                }
            }
        }
    }
}
