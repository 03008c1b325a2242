// Stands for Panuon.UI.Silver.DateTimePicker (outside WPF control library, not served by any
// registry). Only what the program uses: Text (WPF DatePicker's own text) and SelectedDateTime
// as a plain DateTime over DatePicker.SelectedDate; with no date picked it gives today. Text is
// written and read in the current culture, as the callers' DateTime.Parse reads it.
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Panuon.UI.Silver
{
    public class DateTimePicker : DatePicker
    {
        public DateTimePicker()
        {
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag);
        }

        public DateTime SelectedDateTime
        {
            get { return SelectedDate ?? DateTime.Today; }
            set { SelectedDate = value; }
        }
    }
}
