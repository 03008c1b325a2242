/*
 * Builds a window that shows sixteen text files, Adjust1.txt to Adjust16.txt from the InsideParam
 * folder under the application base directory, one label per file in the wrap panel.
 * LoadStringFromFile turns each file into display text. ReadDataFromFile is a separate static
 * helper that parses numbers from chosen files in a directory.
 */
using System.Windows;
using System.Windows.Media.Animation;
using System;
using System.IO;
using System.Windows.Controls;
using System.Text;
using System.Collections.Generic;

namespace FenvoDex.USWindows
{
    /// <summary>
    /// WindowInside.xaml 的交互逻辑
    /// </summary>
    public partial class WindowInside : Window
    {
        /// <summary>
        /// Directory the application was started from, per the AppDomain setup; file paths below
        /// are built relative to it.
        /// </summary>
        public static string basedirectory => AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
        public WindowInside()
        {
            InitializeComponent();
            Icon = AppInfo.ApplicationIcon;

            // i runs 1 to 16 inclusive. A missing file makes FileStream throw
            // FileNotFoundException, which leaves the constructor, so the window is not created.
            for (int i = 1; i < 17; i++)
            {
                string FilePath1 = System.IO.Path.Combine(basedirectory, "InsideParam", string.Format("Adjust{0}.txt", i));
                string Longstring = LoadStringFromFile(FilePath1);
                Label label1 = new Label();

                label1.FontSize = 16;
                label1.Content = Longstring.ToString();
                mywrappanel.Children.Add(label1);
            }
        }
        /// <summary>
        /// Returns the file's lines with a comma and a line break after each, e.g. lines "1 2" and
        /// "3" give "1 2," and "3," on separate lines; an empty file gives an empty string.
        /// FileShare.ReadWrite lets it open a file another process still has open for writing.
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
        /// Reads only the files whose names are the shortest or the longest in the directory,
        /// shortest first, and returns every number found in them in that order.
        /// </summary>
        private static double[] ReadDataFromFile(string directoryPath)
        {
          
            List<double> tmplist = new List<double>();

                DirectoryInfo dir = new DirectoryInfo( directoryPath);
                System.IO.FileInfo[] files = dir.GetFiles();

                // Start values for the scan: with no files they stay 1000 and 0, no name matches
                // either, and the method returns an empty array.
                int minLength = 1000;
                int maxLength = 0;

                foreach (System.IO.FileInfo item in files)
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


                List<System.IO.FileInfo> minLengthList = new List<System.IO.FileInfo>();
                List<System.IO.FileInfo> maxLengthList = new List<System.IO.FileInfo>();

                foreach (System.IO.FileInfo item in files)
                {
                    if (item.Name.Length == minLength)
                        minLengthList.Add(item);


                    if (item.Name.Length == maxLength)
                        maxLengthList.Add(item);
                }

                // Example: names a.txt (5), bb.txt (6) and ccc.txt (7) give min 5 and max 7, so
                // a.txt is read, then ccc.txt, and bb.txt is skipped.
                minLengthList.AddRange(maxLengthList);

                foreach (System.IO.FileInfo fi in minLengthList)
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

                    // Lines were joined with commas, so lines "1,2" and "3" become "1,2,3," and
                    // split into 1, 2, 3 plus an empty piece that the whitespace check drops.
                    // double.Parse uses the current culture and throws FormatException on any
                    // other text.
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


    }







}
