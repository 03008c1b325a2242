/*
 * Static helpers that lay out and manage folders under the application's base directory, plus a
 * lazily loaded application icon. GeneratePatientFolder and GetVideoFolderPath both build on a
 * folder named by AppName, create each missing level in turn and return the deepest path.
 * GetVideoFolderPath checks its path with IsCorrectPath first. DeleteTempFolder gets the hidden
 * Temp folder from GetTempDirectory and removes it through the recursive DeleteDir, while CopyDir
 * is the matching recursive copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace FenvoDex
{
    /// <summary>
    /// 应用程序路径信息. 
    /// </summary>
    public class AppInfo
    {
        /// <summary>
        /// Pack URI prefix for resources in the SmartUSKit_View assembly; it ends with ';' so a
        /// "component/..." resource path can be appended directly.
        /// </summary>
        internal static string ResourceFileBasePath = "pack://application:,,,/SmartUSKit_View;";

        /// <summary>
        /// 程序名称
        /// </summary>
        public const string AppName = "WirelessUSG";
        /// <summary>
        /// Const values are compiled into each caller, so callers must be rebuilt for a change to
        /// reach them; AppName also names the root folder for patient and video data.
        /// </summary>
        public const string DicomManufacturer = "Seldedor";


        /// <summary>
        /// 网络原始数据文件的文件目录
        /// </summary>
        private string videoBasepath = "";


        /// <summary>
        /// Cached icon; null means it has not been loaded yet.
        /// </summary>
        static private ImageSource _applicationIcon = null;
        static public ImageSource ApplicationIcon
        {
            get
            {
                // The default icon is built on the first read; assigning null through the setter
                // makes the next read load the default again.
                if (_applicationIcon == null)
                {
                    _applicationIcon = new BitmapImage(
                        new Uri("pack://application:,,,/SmartUSKit_View;component/Resources/appicons/appicon.png", UriKind.RelativeOrAbsolute));
                }
                return _applicationIcon;
            }
            set { _applicationIcon = value; }
        }
        /// <summary>
        /// 获取Exe所在的path路径
        /// </summary>
        /// <returns></returns>
        static public String GetAppPath()
        {
            string path = Application.ResourceAssembly.CodeBase.ToString();
            path=path.Remove(0, 8);
            string[] AssemblyFullName = Application.ResourceAssembly.FullName.Split(',');
            // Takes the simple assembly name plus 4 more characters (".exe" or ".dll") off the
            // end, so "C:/Apps/Foo.exe" with name "Foo" loses 7 characters and becomes "C:/Apps/".
            // This assumes the file is named after the assembly and has a four-character
            // extension; the forward slashes are kept.
            path = path.Remove(path.Length-AssemblyFullName[0].Length-4, AssemblyFullName[0].Length + 4);
            return path;                
        }

        /// <summary>
        /// 创建患者影像和视频文件夹。
        /// 现在规定存放的根目录在应用程序根目录：//bin/debug/
        /// date:20160523
        /// </summary>
        /// <param name="date">日期或'recent'</param>
        /// <param name="filename">序列号</param>
        /// <returns></returns>
        static public string GeneratePatientFolder(string date, string filename)
        {
            // ApplicationBase is used with plain concatenation, so it must end with a separator
            // for AppName to form a child folder.
            string path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + AppName;
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            string child = "\\Patients";
            path += child;
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            // A null date skips the date level, giving ...\Patients\<filename>; otherwise the
            // result is ...\Patients\<date>\<filename>.
            if (date != null)
            {
                child = "\\" + date;
                path = path + child;
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                if (date == "recent")
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(path);
                    // Assigning the property replaces the whole attribute set with Hidden, and it
                    // is reapplied on every call for "recent".
                    dirInfo.Attributes = FileAttributes.Hidden;
                }
            }
            // An empty filename leaves a trailing "\" and returns the date (or Patients) folder
            // itself.
            child = "\\" + filename;
            path = path + child;
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        /// <summary>
        /// 复制文件夹（及文件夹下所有子文件夹和文件）
        /// </summary>
        /// <param name="srcPath">待复制的文件夹路径</param>
        /// <param name="aimPath">目标路径</param>
        static public void CopyDir(string srcPath, string aimPath)
        {
            // An empty aimPath fails at the index check with an exception that, like any copy
            // error, passes to the caller.
            try
            {
                // 检查目标目录是否以目录分隔字符结束如果不是则添加之
                if (aimPath[aimPath.Length - 1] != Path.DirectorySeparatorChar)
                    aimPath += Path.DirectorySeparatorChar;
                // 判断目标目录是否存在如果不存在则新建之
                if (!Directory.Exists(aimPath))
                    Directory.CreateDirectory(aimPath);

                //得到源目录的文件列表，该里面是包含文件以及目录路径的一个数组
                string[] fileList = Directory.GetFileSystemEntries(srcPath);

                //遍历所有的文件和目录
                foreach (string file in fileList)
                {
                    //先当作目录处理如果存在这个目录就递归Copy该目录下面的文件
                    if (Directory.Exists(file))
                        CopyDir(file, aimPath + Path.GetFileName(file));
                    //否则直接Copy文件
                    else
                        File.Copy(file, aimPath + Path.GetFileName(file), true);
                }
            }
            catch (Exception)
            {
                // A bare throw rethrows the exception with its original stack trace intact.
                throw;
            }
        }



        /// <summary>
        /// 获得存留在应用程序根目录下的隐藏临时文件夹Temp
        /// </summary>
        /// <returns></returns>
        static public string GetTempDirectory()
        {
            // Returns base\Temp\ with a trailing backslash, so callers can append file names
            // directly.
            string path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            string child = "Temp\\";

            path += child;

            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            DirectoryInfo dirInfo = new DirectoryInfo(path);
            // Applied on every call, overwriting any other attributes of the folder with Hidden
            // alone.
            dirInfo.Attributes = FileAttributes.Hidden;
            return path;
        }

        /// <summary>
        /// Serialises DeleteTempFolder across threads so two cleanups never walk the same tree at
        /// once.
        /// </summary>
        static Object DeleteTempFolderLock = new object();
        /// <summary>
        /// 删除无用的临时文件夹。
        /// </summary>
        static public void DeleteTempFolder()
        {
            lock (DeleteTempFolderLock)
            {
                try
                {
                    // GetTempDirectory creates the folder if it is missing, so this call itself
                    // can bring the Temp folder into being.
                    string fileRootPath = AppInfo.GetTempDirectory();

                    if (!Directory.Exists(fileRootPath)) return;

                    // Tries to remove the whole Temp tree first; the scan below runs only if the
                    // folder survived, for example because an entry could not be deleted.
                    AppInfo.DeleteDir(fileRootPath);


                    DirectoryInfo folder = new DirectoryInfo(fileRootPath);
                    if (Directory.Exists(fileRootPath))
                    {
                        // Walks two levels down; a second-level folder is kept only when it
                        // contains a file named after itself plus ".snpp" (folder X needs
                        // X\X.snpp), otherwise it is deleted.
                        var ALLFirstDirectroy = folder.GetDirectories();
                        foreach (var FirstDirectroy in ALLFirstDirectroy)
                        {
                            if (Directory.Exists(fileRootPath))
                            {
                                var ALLSecondDirectroy = FirstDirectroy.GetDirectories();
                                foreach (var SecondDirectroy in ALLSecondDirectroy)
                                {
                                    var FilePath = SecondDirectroy.FullName;

                                    var tmpsecondDirectroypath = SecondDirectroy.FullName;
                                    var secondDirectroyname = SecondDirectroy.Name + ".snpp";
                                    if (File.Exists(tmpsecondDirectroypath + "\\" + secondDirectroyname))
                                    {
                                        var temana = FirstDirectroy.Name.Split(new string[] { "_" }, StringSplitOptions.RemoveEmptyEntries).Last().Split(' ');
                                    }
                                    else
                                    {
                                        AppInfo.DeleteDir(FilePath);
                                    }
                                }
                            }


                        }

                    }
                    return;
                }
                catch (Exception)
                {
                    // All failures end the cleanup silently without reporting.
                    return;
                }
            }
        }
        /// <summary>
        /// 删除文件夹及文件夹下文件
        /// </summary>
        /// <param name="file">文件夹路径</param>
        static public void DeleteDir(string file)
        {

            try
            {
                DirectoryInfo dirinfo = new DirectoryInfo(file);
                // Normal (128) & Directory (16) evaluates to 0, and the next line then sets
                // Normal; clearing flags such as Hidden and ReadOnly lets the folder be deleted.
                dirinfo.Attributes = FileAttributes.Normal & FileAttributes.Directory;
                File.SetAttributes(file, System.IO.FileAttributes.Normal);

                //判断文件夹是否存在
                if (Directory.Exists(file))
                {
                    //去删除文件夹和子文件夹以及任何文件
                    foreach (string fl in Directory.GetFileSystemEntries(file))
                    {
                        // An entry that is not a file is taken as a subfolder and deleted
                        // recursively; a file that cannot be deleted is skipped, which leaves its
                        // folder non-empty.
                        if (File.Exists(fl))
                        {
                            //直接删除其中的文件                       
                            try
                            {
                                File.Delete(fl);
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                        else
                        {
                            //递归删除子文件夹
                            DeleteDir(fl);
                        }
                    }
                    //删除已空文件夹                
                    Directory.Delete(file);
                }
            }
            catch (Exception ex) // 异常处理
            {
                // Every error in this method, including a non-empty folder at the final delete,
                // ends here and is only written to the console.
                Console.WriteLine(ex.Message.ToString());// 异常信息
            }
        }

        /// <summary>
        /// 验证路径字符串的合法性。
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        static public bool IsCorrectPath(string path)
        {
            // Empty text is rejected at once; a null path reaches IsMatch, which throws
            // ArgumentNullException.
            if (path == string.Empty)
            {
                return false;
            }

            // Allows an optional drive prefix such as "C:\" followed by characters other than / :
            // * ? " < > | and comma; "C:\data\a" matches, "C:/data" and "a,b" do not, and
            // backslashes are accepted anywhere.
            Regex regex = new Regex(@"^([a-zA-Z]:\\)?[^\/\:\*\?\""\<\>\|\,]*$");
            return regex.IsMatch(path);

        }
        /// <summary>
        /// 获得存留在应用程序根目录下的隐藏视频文件夹WirelessUSG/videos
        /// 现在规定存放的根目录在应用程序根目录：//bin/debug/
        /// date:20160523
        /// </summary>
        /// <returns></returns>
        static public string GetVideoFolderPath(string relativePath = "")
        {
            //获取可用的影像文件夹
            string videoroot = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase,AppInfo.AppName);
            if (!Directory.Exists(videoroot)) //创建应用程序影像根目录
            {
                Directory.CreateDirectory(videoroot);
            }
            try
            {
                // A rooted relativePath makes Path.Combine return that path alone, and "" returns
                // videoroot itself.
                string retValueDirectory = Path.Combine(videoroot, relativePath);
                // A path with a forbidden character, for example "a/b" joined as
                // "...\WirelessUSG\a/b", fails the check and the root folder is returned instead.
                if (!IsCorrectPath(retValueDirectory))
                {
                    return videoroot;
                }
                if (!Directory.Exists(retValueDirectory))
                {
                    Directory.CreateDirectory(retValueDirectory);
                }
                return retValueDirectory;
            }
            catch (Exception e)
            {
                // Errors such as a null relativePath, invalid characters inside Path.Combine or a
                // failed create also fall back to the root folder.
                return videoroot;
            }

        }






    }
}
