/*
 * Bindable models for one worklist entry used in data binding. PACSWorklistItem holds list-level
 * fields (a file name, a display name, a caption and a selection flag) and a set of labelled
 * values. Each labelled value is a USDicomItemDisplay that pairs a Title with a Content string.
 * Every setter stores a value only when it differs from the current one and then raises
 * PropertyChanged once through OnPropertyChanged. The labelled values start as empty instances, so
 * bindings can read Title and Content without null checks, and edits to those strings notify
 * through the nested object rather than through the owning item.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace FenvoDex.Model
{
    public class PACSWorklistItem : INotifyPropertyChanged
    {
        /// <summary>
        /// The constructor is empty, so all defaults come from the field initializers below:
        /// ScheduledProcedure starts with its literal text and every labelled field starts with its
        /// own fresh USDicomItemDisplay.
        /// </summary>
        public PACSWorklistItem()
        {

        }

        #region 属性

        /// <summary>
        /// Filename and WorklistItemName are plain strings, each announced on its own; nothing here
        /// ties them to each other or to the labelled fields.
        /// </summary>
        private string filename;
        public string Filename
        {
            get
            {
                return this.filename;
            }
            set
            {
                // string.Equals without a comparison argument is ordinal and treats two nulls as
                // equal, so setting null over null raises nothing.
                if (string.Equals(this.filename, value) == false)
                {
                    this.filename = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Filename)));
                }
            }
        }

        private string worklistItemName;
        public string WorklistItemName
        {
            get
            {
                return this.worklistItemName;
            }
            set
            {
                if (string.Equals(this.worklistItemName, value) == false)
                {
                    this.worklistItemName = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(WorklistItemName)));
                }
            }
        }

        private string explainTile;
        public string ExplainTile
        {
            get
            {
                return this.explainTile;
            }
            set
            {
                if (string.Equals(this.explainTile, value) == false)
                {
                    this.explainTile = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ExplainTile)));
                }
            }
        }

        private bool isSelected;
        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }
            set
            {
                // Only a real toggle notifies; setting the same flag again is ignored.
                if (this.isSelected != value)
                {
                    this.isSelected = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsSelected)));
                }
            }
        }
        #endregion

        #region "基本信息"

        /// <summary>
        /// This is the only string here with a non-null default; it is replaced as a whole and
        /// holds no title/content pair.
        /// </summary>
        private string scheduledProcedure = "Scheduled Procedure";
        public string ScheduledProcedure
        {
            get
            {
                return this.scheduledProcedure;
            }
            set
            {
                if (string.Equals(this.scheduledProcedure, value) == false)
                {
                    this.scheduledProcedure = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(ScheduledProcedure)));
                }
            }
        }


        /// <summary>
        /// Each labelled field starts as its own empty instance with Title and Content null, so no
        /// instance is shared between items or between properties, and editing one Content affects
        /// only that field.
        /// </summary>
        private USDicomItemDisplay accessNumber = new USDicomItemDisplay();
        public USDicomItemDisplay AccessNumber
        {
            get
            {
                return this.accessNumber;
            }
            set
            {
                // This is static object.Equals, and USDicomItemDisplay does not override Equals,
                // so it compares references. Assigning a new instance with identical Title and
                // Content still counts as a change and notifies, while assigning the same instance
                // again does nothing.
                if (Equals(this.accessNumber, value) == false)
                {
                    this.accessNumber = value;
                    // Only the replacement of the whole object is announced here; later changes to
                    // its Title or Content are raised by the nested object, not by this item.
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(AccessNumber)));
                }
            }
        }

        private USDicomItemDisplay patientName = new USDicomItemDisplay();
        public USDicomItemDisplay PatientName
        {
            get
            {
                return this.patientName;
            }
            set
            {
                // Null is accepted: object.Equals(x, null) is false for a non-null x, so clearing
                // the field notifies, and later reads return null instead of an empty pair.
                if (Equals(this.patientName, value) == false)
                {
                    this.patientName = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(PatientName)));
                }
            }
        }

        private USDicomItemDisplay patientID = new USDicomItemDisplay();
        public USDicomItemDisplay PatientID
        {
            get
            {
                return this.patientID;
            }
            set
            {
                if (Equals(this.patientID, value) == false)
                {
                    this.patientID = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(PatientID)));
                }
            }
        }

        private USDicomItemDisplay birthDate = new USDicomItemDisplay();
        public USDicomItemDisplay BirthDate
        {
            get
            {
                return this.birthDate;
            }
            set
            {
                if (Equals(this.birthDate, value) == false)
                {
                    this.birthDate = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(BirthDate)));
                }
            }
        }

        private USDicomItemDisplay sex = new USDicomItemDisplay();
        public USDicomItemDisplay Sex
        {
            get
            {
                return this.sex;
            }
            set
            {
                if (Equals(this.sex, value) == false)
                {
                    this.sex = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Sex)));
                }
            }
        }

        private USDicomItemDisplay requestingPhysician = new USDicomItemDisplay();
        public USDicomItemDisplay RequestingPhysician
        {
            get
            {
                return this.requestingPhysician;
            }
            set
            {
                if (Equals(this.requestingPhysician, value) == false)
                {
                    this.requestingPhysician = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(RequestingPhysician)));
                }
            }
        }

        /// <summary>
        /// MedicalAlerts and Allergies follow the same pattern as every other labelled field; any
        /// text shown for an empty value is left to whoever sets Content.
        /// </summary>
        private USDicomItemDisplay medicalAlerts = new USDicomItemDisplay();
        public USDicomItemDisplay MedicalAlerts
        {
            get
            {
                return this.medicalAlerts;
            }
            set
            {
                if (Equals(this.medicalAlerts, value) == false)
                {
                    this.medicalAlerts = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(MedicalAlerts)));
                }
            }
        }

        private USDicomItemDisplay allergies = new USDicomItemDisplay();
        public USDicomItemDisplay Allergies
        {
            get
            {
                return this.allergies;
            }
            set
            {
                if (Equals(this.allergies, value) == false)
                {
                    this.allergies = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Allergies)));
                }
            }
        }

        /// <summary>
        /// The identifier is stored as display text only; nothing here checks its format or
        /// uniqueness.
        /// </summary>
        private USDicomItemDisplay studyInstanceUID = new USDicomItemDisplay();
        public USDicomItemDisplay StudyInstanceUID
        {
            get
            {
                return this.studyInstanceUID;
            }
            set
            {
                if (Equals(this.studyInstanceUID, value) == false)
                {
                    this.studyInstanceUID = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(StudyInstanceUID)));
                }
            }
        }

        private USDicomItemDisplay modality = new USDicomItemDisplay();
        public USDicomItemDisplay Modality
        {
            get
            {
                return this.modality;
            }
            set
            {
                if (Equals(this.modality, value) == false)
                {
                    this.modality = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Modality)));
                }
            }
        }

        private USDicomItemDisplay performingPhysician = new USDicomItemDisplay();
        public USDicomItemDisplay PerformingPhysician
        {
            get
            {
                return this.performingPhysician;
            }
            set
            {
                if (Equals(this.performingPhysician, value) == false)
                {
                    this.performingPhysician = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(PerformingPhysician)));
                }
            }
        }

        /// <summary>
        /// The date and the time are kept as two separate display entries, each with its own text;
        /// nothing here combines or parses them.
        /// </summary>
        private USDicomItemDisplay stepStartDate = new USDicomItemDisplay();
        public USDicomItemDisplay StepStartDate
        {
            get
            {
                return this.stepStartDate;
            }
            set
            {
                if (Equals(this.stepStartDate, value) == false)
                {
                    this.stepStartDate = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(StepStartDate)));
                }
            }
        }

        private USDicomItemDisplay stepStartTime = new USDicomItemDisplay();
        public USDicomItemDisplay StepStartTime
        {
            get
            {
                return this.stepStartTime;
            }
            set
            {
                if (Equals(this.stepStartTime, value) == false)
                {
                    this.stepStartTime = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(StepStartTime)));
                }
            }
        }

        private USDicomItemDisplay stepDescription = new USDicomItemDisplay();
        public USDicomItemDisplay StepDescription
        {
            get
            {
                return this.stepDescription;
            }
            set
            {
                if (Equals(this.stepDescription, value) == false)
                {
                    this.stepDescription = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(StepDescription)));
                }
            }
        }

        private USDicomItemDisplay stepID = new USDicomItemDisplay();
        public USDicomItemDisplay StepID
        {
            get
            {
                return this.stepID;
            }
            set
            {
                if (Equals(this.stepID, value) == false)
                {
                    this.stepID = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(StepID)));
                }
            }
        }

        private USDicomItemDisplay stationName = new USDicomItemDisplay();
        public USDicomItemDisplay StationName
        {
            get
            {
                return this.stationName;
            }
            set
            {
                if (Equals(this.stationName, value) == false)
                {
                    this.stationName = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(StationName)));
                }
            }
        }

        /// <summary>
        /// The name is kept as written. Renaming it changes the string sent in PropertyChanged
        /// through nameof, so bindings that use the old path would stop updating.
        /// </summary>
        private USDicomItemDisplay bodyPartExamed = new USDicomItemDisplay();
        public USDicomItemDisplay BodyPartExamed
        {
            get
            {
                return this.bodyPartExamed;
            }
            set
            {
                if (Equals(this.bodyPartExamed, value) == false)
                {
                    this.bodyPartExamed = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(BodyPartExamed)));
                }
            }
        }
        #endregion

        #region INotifyPropertyChanged
        /// <summary>
        /// The field: target puts the attribute on the compiler-generated delegate field behind the
        /// event, so subscribers are left out if the object is binary-serialized.
        /// </summary>
        [field: NonSerialized()]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every setter in the class routes through here. The null-conditional invoke reads the
        /// delegate once, so nothing is called when no handler is subscribed.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            this.PropertyChanged?.Invoke(this, eventArgs);
        }
        #endregion
    }

    /// <summary>
    /// A label/value pair for one worklist field: Title names the field and Content carries its
    /// text. Both start null, and both notify through this object's own PropertyChanged,
    /// independently of the owning PACSWorklistItem.
    /// </summary>
    public class USDicomItemDisplay : INotifyPropertyChanged
    {
        private string title;
        public string Title
        {
            get
            {
                return this.title;
            }
            set
            {
                // The comparison is ordinal and culture-independent, so a change in case alone
                // counts as new text.
                if (string.Equals(this.title, value) == false)
                {
                    this.title = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Title)));
                }
            }
        }

        private string content;
        public string Content
        {
            get
            {
                return this.content;
            }
            set
            {
                if (string.Equals(this.content, value) == false)
                {
                    this.content = value;
                    this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Content)));
                }
            }
        }

        #region INotifyPropertyChanged
        /// <summary>
        /// The same serialization exclusion applies here as on the event of PACSWorklistItem.
        /// </summary>
        [field: NonSerialized()]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Nested changes are raised with this USDicomItemDisplay as the sender, so a handler
        /// receives the pair, not the worklist item that holds it.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            this.PropertyChanged?.Invoke(this, eventArgs);
        }
        #endregion
    }
}
