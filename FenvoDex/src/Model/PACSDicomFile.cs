/*
 * Bindable model for one listed file, holding a short and a full file name plus a selection flag.
 * Each setter stores a new value only when it differs from the current one and then raises
 * PropertyChanged. A change of IsSelected also pushes the new state to the optional SelectAction
 * callback.
 */
using System;
using System.ComponentModel;

namespace FenvoDex.Model
{
    public class PACSDicomFile : INotifyPropertyChanged
    {
        private string filename;
        public string Filename
        {
            get
            {
                return filename;
            }
            set
            {
                // The comparison is ordinal, so names that differ only in case count as a change,
                // while null set over null raises nothing.
                if (!string.Equals(filename, value, StringComparison.Ordinal))
                {
                    filename = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Filename)));
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs(nameof(Filename)));
                    }
                }
            }
        }

        private string fullFilename;
        public string FullFilename
        {
            get
            {
                return fullFilename;
            }
            set
            {
                if (!string.Equals(fullFilename, value, StringComparison.Ordinal))
                {
                    fullFilename = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(FullFilename)));
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs(nameof(FullFilename)));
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
                    // The callback runs after the field is updated, so a callback that reads
                    // IsSelected sees the new value; the bool widens to bool? and is never null
                    // here.
                    SelectAction?.Invoke(isSelected);
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs(nameof(IsSelected)));
                    }
                }
            }
        }
        /// <summary>
        /// This is a public field, not an event: assigning it replaces any earlier callback, and it
        /// may be left null, in which case nothing is called.
        /// </summary>
        public Action<bool?> SelectAction;


        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            this.PropertyChanged?.Invoke(this, eventArgs);
        }
    }
}
