using System.Windows;

namespace FenvoDex.USWindows
{
    /// <summary>
    /// A small waiting window without a percentage: an endless bar and an optional line of text
    /// (e.g. "3/10" while uploading).
    /// </summary>
    public partial class LoadingWinNoProcess : Window
    {
        public LoadingWinNoProcess()
        {
            InitializeComponent();
        }

        public string Text
        {
            get { return InfoText.Text; }
            set { InfoText.Text = value; }
        }

        public void SetInfoVisible(Visibility visibility)
        {
            InfoText.Visibility = visibility;
        }
    }
}
