/*
 * Shows sixteen text files at a time as labels in a wrap panel, starting with Position1.txt to
 * Position16.txt from the Position folder under the application base directory. Three button
 * handlers clear the panel and reload it from InsideParam (Adjust files), Position or Rotate,
 * giving each label a background and margin that the constructor's labels lack. Every load sets
 * the window title to each file path in turn, so afterwards it shows the path of the sixteenth
 * file. LoadStringFromFile supplies each label's text, and ReadDataFromFile is a separate static
 * number parser.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace FenvoDex.USWindows
{
    /// <summary>
    /// WindowPosition.xaml 的交互逻辑
    /// </summary>
    public partial class WindowPosition : Window
    {
        /// <summary>
        /// Application base directory from the AppDomain setup; all three folders are resolved
        /// under it.
        /// </summary>
        public static string basedirectory => AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
        public WindowPosition()
        {
            InitializeComponent();
            Icon = AppInfo.ApplicationIcon;


            // Files 1 to 16 inclusive; any missing file makes FileStream throw
            // FileNotFoundException out of the constructor.
            for (int i = 1; i < 17; i++)
            {
                string FilePath1 = System.IO.Path.Combine(basedirectory, "Position", string.Format("Position{0}.txt", i));
                string Longstring = LoadStringFromFile(FilePath1);
                Label label1 = new Label();

                label1.FontSize = 16;
                label1.Content = Longstring.ToString();
                mywrappanel.Children.Add(label1);

                this.Title = FilePath1;
            }
        }

        /// <summary>
        /// Each line is followed by a comma and a line break, so lines "5" and "6" show as "5," and
        /// "6," on two lines; an empty file yields an empty label.
        /// </summary>
        private string LoadStringFromFile(string fileFullpath)
        {
            StringBuilder stringBuilder = new StringBuilder();

            using (FileStream fileStream = new FileStream(fileFullpath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (StreamReader streamReader = new StreamReader(fileStream))
                {
                    string aLine;
                    while ((aLine = streamReader.ReadLine()) != null)
                    {

                        stringBuilder.Append(aLine);
                        stringBuilder.AppendLine(",");
                    }
                }
            }
            return stringBuilder.ToString();

        }

        /// <summary>
        /// Collects numbers from the files in the directory with the shortest and the longest
        /// names, shortest first; names of equal length are counted twice.
        /// </summary>
        private static double[] ReadDataFromFile(string directoryPath)
        {

            List<double> tmplist = new List<double>();

            DirectoryInfo dir = new DirectoryInfo(directoryPath);
            FileInfo[] files = dir.GetFiles();

            // 1000 and 0 seed the scan; with no files both survive, nothing matches and an empty
            // array is returned.
            int minLength = 1000;
            int maxLength = 0;

            foreach (FileInfo item in files)
            {
                if (item.Name.Length < minLength)
                {
                    minLength = item.Name.Length;
                }

                if (item.Name.Length > maxLength)
                {
                    maxLength = item.Name.Length;
                }
            }


            List<FileInfo> minLengthList = new List<FileInfo>();
            List<FileInfo> maxLengthList = new List<FileInfo>();

            foreach (FileInfo item in files)
            {
                if (item.Name.Length == minLength)
                    minLengthList.Add(item);


                if (item.Name.Length == maxLength)
                    maxLengthList.Add(item);
            }

            // Example: x.txt and y.txt (5 each) and zz.txt (6) give min 5 and max 6, so the read
            // order is x.txt, y.txt, zz.txt, following GetFiles order within each group.
            minLengthList.AddRange(maxLengthList);

            foreach (FileInfo fi in minLengthList)
            {
                StringBuilder stringBuilder = new StringBuilder();

                using (FileStream fileStream = new FileStream(fi.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    using (StreamReader streamReader = new StreamReader(fileStream))
                    {
                        string aLine;
                        while ((aLine = streamReader.ReadLine()) != null)
                        {

                            stringBuilder.Append(aLine);
                            stringBuilder.Append(",");
                        }
                    }
                }

                // Pieces from the comma-joined lines are parsed with double.Parse in the current
                // culture. Blank pieces, such as the one after the last comma, are skipped, and
                // other non-numeric text throws FormatException.
                var strArray = stringBuilder.ToString().Split(new Char[] { ',', '\n' });

                foreach (string s in strArray)
                {
                    if (!string.IsNullOrWhiteSpace(s))
                    {
                        tmplist.Add(double.Parse(s));
                    }
                }


            }

            return tmplist.ToArray();

        }

        private void Button_Click_Inside(object sender, RoutedEventArgs e)
        {

            // Clearing first makes each click replace the sixteen labels instead of appending
            // sixteen more.
            mywrappanel.Children.Clear();

            for (int i = 1; i < 17; i++)
            {
                string FilePath1 = System.IO.Path.Combine(basedirectory, "InsideParam", string.Format("Adjust{0}.txt", i));
                string Longstring = LoadStringFromFile(FilePath1);
                Label label1 = new Label();
                label1.Background = System.Windows.Media.Brushes.AntiqueWhite;
                 label1.Margin = new Thickness(2);
                label1.FontSize = 16;
                label1.Content = Longstring.ToString();
                mywrappanel.Children.Add(label1);

                this.Title = FilePath1;
            }
        }

        /// <summary>
        /// Same load as the constructor, from Position/PositionN.txt, but with the styled labels.
        /// </summary>
        private void Button_Click_Position(object sender, RoutedEventArgs e)
        {

            mywrappanel.Children.Clear();

            for (int i = 1; i < 17; i++)
            {
                string FilePath1 = System.IO.Path.Combine(basedirectory, "Position", string.Format("Position{0}.txt", i));
                string Longstring = LoadStringFromFile(FilePath1);
                Label label1 = new Label();
                label1.Background = System.Windows.Media.Brushes.AntiqueWhite;
                label1.Margin = new Thickness(2);

                label1.FontSize = 16;
                label1.Content = Longstring.ToString();
                mywrappanel.Children.Add(label1);

                this.Title = FilePath1;
            }
        }

        /// <summary>
        /// Loads Rotate/Rotate1.txt to Rotate16.txt the same way; a missing file throws
        /// FileNotFoundException out of the click handler.
        /// </summary>
        private void Button_Click_Rotate(object sender, RoutedEventArgs e)
        {

            mywrappanel.Children.Clear();

            for (int i = 1; i < 17; i++)
            {
                string FilePath1 = System.IO.Path.Combine(basedirectory, "Rotate", string.Format("Rotate{0}.txt", i));
                string Longstring = LoadStringFromFile(FilePath1);
                Label label1 = new Label();
                label1.Background = System.Windows.Media.Brushes.AntiqueWhite;
                label1.Margin = new Thickness(2);

                label1.FontSize = 16;
                label1.Content = Longstring.ToString();
                mywrappanel.Children.Add(label1);

                this.Title = FilePath1;
            }
        }
    }







}
