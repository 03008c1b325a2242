/*
 * Bindable entry for one Wi-Fi network in a list, holding its SSID, a selection flag and a
 * Visibility value for a connecting indicator. Each value is stored only on an actual change and
 * is followed by PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace FenvoDex.Model
{
    public class TeltadorWiFi : INotifyPropertyChanged
    {
        private string ssid;
        public string SSID
        {
            get
            {
                return ssid;
            }
            set
            {
                // The comparison is ordinal, so an SSID that differs only in case counts as a
                // change.
                if (!string.Equals(ssid, value, StringComparison.Ordinal))
                {
                    ssid = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(SSID)));
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs(nameof(SSID)));
                    }
                }
            }
        }

        private bool isSelected;
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSelected)));
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs(nameof(IsSelected)));
                    }
                }
            }
        }

        /// <summary>
        /// Visibility is an enum whose default is Visible (value 0), so a new entry reports Visible
        /// until it is set otherwise.
        /// </summary>
        private Visibility connecting;
        public Visibility Connecting
        {
            get
            {
                return connecting;
            }
            set
            {
                if (connecting != value)
                {
                    connecting = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Connecting)));
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs(nameof(Connecting)));
                    }
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The delegate is read once before the invoke, so nothing is called when no handler is
        /// subscribed.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            this.PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
