using System.ComponentModel;
using System.Windows;
using TorriLin.OldUSKit;

namespace FenvoDex.Model
{
    /// <summary>
    /// Display settings the viewers share: whether the patient and image information show, how
    /// opaque the information panel is, and the PW spectrum baseline.
    /// </summary>
    public class Preset : INotifyPropertyChanged
    {
        private static Preset instance;

        public static Preset GetInstance()
        {
            if (instance == null)
            {
                instance = new Preset();
            }
            return instance;
        }

        private Preset()
        {
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private Visibility patientVisible = Visibility.Visible;
        private Visibility infoVisible = Visibility.Visible;
        private double stackpanelOpacity = 1;

        public Visibility PatientVisible
        {
            get => patientVisible;
            set { patientVisible = value; RaisePropertyChanged(nameof(PatientVisible)); }
        }

        public Visibility InfoVisible
        {
            get => infoVisible;
            set { infoVisible = value; RaisePropertyChanged(nameof(InfoVisible)); }
        }

        public double StackpanelOpacity
        {
            get => stackpanelOpacity;
            set { stackpanelOpacity = value; RaisePropertyChanged(nameof(StackpanelOpacity)); }
        }

        /// <summary>
        /// The PW baseline (1 top to 4), the one the probe manager keeps.
        /// </summary>
        public int BaseLineIndex
        {
            get => EVRELIOManager.GetInstance(null).Baseline;
            set { EVRELIOManager.GetInstance(null).Baseline = value; RaisePropertyChanged(nameof(BaseLineIndex)); }
        }

        public int SelectIndex { get; set; }

        /// <summary>
        /// How many frames a cine (and the AI EF curve over it) holds.
        /// </summary>
        public int ImageMaxAmount { get; set; } = 100;
    }
}
