/*
 * Builds and creates the folders the program uses under its application base: the install
 * directory, patient folders and a hidden temp folder. It also copies or deletes whole directory
 * trees. The methods are static and share no state, and each builds its paths by plain string
 * concatenation. The copy and delete methods recurse over a tree and catch exceptions rather than
 * letting them reach the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using USCommon;

namespace OldReportLoader
{
    public class AppInfo
    {
        public static string DicomManufacturer { get; } = "Seldedor";
        public const string AppName = "WirelessUSG";

        public static string GetAppPath()
        {
            string path = System.Windows.Application.ResourceAssembly.CodeBase.ToString();
            path = path.Remove(0, 8);
            string[] str = System.Windows.Application.ResourceAssembly.FullName.Split(new char[] {','});

            path = path.Remove(path.Length - str[0].Length - 4, str[0].Length + 4);

            return path;
        }

        /// <summary>
        /// Creates each missing level of ApplicationBase + "WirelessUSG\Patients\[date\]filename"
        /// and returns the full path. Date "recent" with filename "A1" ends in
        /// ...Patients\recent\A1, while a null date skips that level and gives ...Patients\A1.
        /// </summary>
        public static string GeneratePatientFolder(string date, string filename)
        {
            var path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + AppName;

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            var rootName = @"\Patients";

            path = path + rootName;

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

			if (date != null)
			{
                path = path + @"\" + date;

                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                // Each call replaces the "recent" folder's attributes with Hidden alone instead of
                // adding Hidden to them.
                if (date == "recent")
                {
                    var dirInfo = new DirectoryInfo(path);

                    dirInfo.Attributes = FileAttributes.Hidden;
                }
            }

            path = path + @"\" + filename;

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            return path;
        }

        /// <summary>
        /// Copies every file and subfolder, overwriting existing targets. Each recursive call
        /// catches its own errors, so a failing subfolder stops only that subtree, and files
        /// already copied stay in place.
        /// </summary>
        public static void CopyDir(string srcPath, string aimPath)
        {
            try
            {
                // 检查目标目录是否以目录分割符结束，如果不是则添加之
                if (aimPath[aimPath.Length - 1] != Path.DirectorySeparatorChar)
                {
                    aimPath += Path.DirectorySeparatorChar;
                }
                // 判断目标目录是否存在，如果不存在则新建之
                if (!Directory.Exists(aimPath))
                {
                    Directory.CreateDirectory(aimPath);
                }
                //得到源目录的文件列表，该里面是包含文件以及目录路径的一个数组
                string[] fileList = Directory.GetFileSystemEntries(srcPath);
                //遍历所有的文件和目录
                foreach (string file in fileList)
                {
                    //先当作目录处理如果存在这个目录就递归Copy该目录下面的文件
                    if (Directory.Exists(file))
                    {
                        CopyDir(file, aimPath + Path.GetFileName(file));
                    }
                    //否则直接Copy文件
                    else
                    {
                        USFile.Copy(file, aimPath + Path.GetFileName(file), true);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Returns ApplicationBase + "Temp\", which it creates and marks Hidden. The path is
        /// returned even if either step threw.
        /// </summary>
        public static string GetTempDirectory()
        {
            var basePath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            var rootName = @"Temp\";
            try
            {
                basePath += rootName;

                if (!Directory.Exists(basePath))
                {
                    Directory.CreateDirectory(basePath);
                }

                var dirInfo = new DirectoryInfo(basePath);

                dirInfo.Attributes = FileAttributes.Hidden;
            }
            catch (Exception)
            {

            }

            return basePath;
        }

        private static object DeleteTempFolderLock = new Object();

        /// <summary>
        /// Deletes bottom-up: files one at a time, skipping any that fail, then subfolders by
        /// recursion, then the folder itself. Directory.Delete is non-recursive here, so a skipped
        /// file leaves its folder in place and the error message goes to the console.
        /// </summary>
        public static void DeleteDir(string file)
        {
            try
            {
                DirectoryInfo dirInfo = new DirectoryInfo(file);
                dirInfo.Attributes = FileAttributes.Normal & FileAttributes.Directory;
                USFile.SetAttributes(file, FileAttributes.Normal);
                //判断是不是文件夹
                if (Directory.Exists(file))
                {
                    Directory.GetFileSystemEntries(file);
                    foreach (string fl in Directory.GetFileSystemEntries(file))
                    {
                        //判断是否文件
                        if (USFile.Exists(fl))
                        {
                            try
                            {
                                USFile.Delete(fl);//删除文件
                            }
                            catch (Exception)
                            {

                            }
                        }
                        else
                        {
                            DeleteDir(fl);//递归删除子文件夹
                        }
                    }
                    Directory.Delete(file); //删除已空文件夹
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message.ToString());
            }
        }
    }
}
