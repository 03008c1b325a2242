using System.ComponentModel;
using FenvoDex.Properties;

namespace FenvoDex.Model
{
    /// <summary>
    /// Single shared patient of the current exam. The viewers bind Name, UserId, Gender and Age,
    /// which show the localized label followed by the value; callers cut the label off again
    /// (Remove/Substring by the label's length) or read the plain value through the Only* ones.
    /// </summary>
    public class Patient : INotifyPropertyChanged
    {
        private static Patient instance;

        public static Patient GetInstance()
        {
            if (instance == null)
            {
                instance = new Patient();
            }
            return instance;
        }

        private Patient()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private string name = "";
        private string userId = "";
        private string age = "";
        private string gender = "";
        private string birthday = "";
        private string studyInstanceUID = "";

        public string OnlyName => name;
        public string OnlyUserID => userId;
        public string OnlyAge => age;
        public string OnlyGender => gender;

        public string Name
        {
            get => Resources.Name + name;
            set { name = value; RaisePropertyChanged(nameof(Name)); }
        }

        public string UserId
        {
            get => Resources.ID + userId;
            set { userId = value; RaisePropertyChanged(nameof(UserId)); }
        }

        /// <summary>
        /// Label, value and the year unit; DcmConverter drops the unit's last character again.
        /// </summary>
        public string Age
        {
            get => Resources.Age + age + (age == "" ? "" : "Y");
            set { age = value; RaisePropertyChanged(nameof(Age)); }
        }

        public string Gender
        {
            get => Resources.Sex + gender;
            set { gender = value; RaisePropertyChanged(nameof(Gender)); }
        }

        public string Birthday
        {
            get => birthday;
            set { birthday = value; RaisePropertyChanged(nameof(Birthday)); }
        }

        public string StudyInstanceUID
        {
            get => studyInstanceUID;
            set { studyInstanceUID = value; RaisePropertyChanged(nameof(StudyInstanceUID)); }
        }
    }
}
