// Stands for Panuon.UI.Silver.Calendar (outside WPF control library, not served by any registry).
// Only what the program uses: SelectedDate (bound two-way in PatientManagePage.xaml; WPF's own
// dependency property), IsSundayFirst, and the static CalendarCultureInfo that names the language
// of the month and day names for calendars created afterwards.
using System;
using System.Globalization;
using System.Windows.Markup;

namespace Panuon.UI.Silver
{
    public class Calendar : System.Windows.Controls.Calendar
    {
        /// <summary>Culture of the month and day names of every calendar created after it is set.</summary>
        public static CultureInfo CalendarCultureInfo { get; set; }

        public Calendar()
        {
            if (CalendarCultureInfo != null)
            {
                Language = XmlLanguage.GetLanguage(CalendarCultureInfo.IetfLanguageTag);
            }
        }

        /// <summary>True starts the week on Sunday, false on Monday.</summary>
        public bool IsSundayFirst
        {
            get { return FirstDayOfWeek == DayOfWeek.Sunday; }
            set { FirstDayOfWeek = value ? DayOfWeek.Sunday : DayOfWeek.Monday; }
        }
    }
}
