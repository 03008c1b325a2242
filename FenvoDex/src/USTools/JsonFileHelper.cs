using System.IO;
using System.Text;

namespace FenvoDex.USTools
{
    /// <summary>
    /// Reads and writes the program's JSON files (saved exams, obs/tips lists, needle presets).
    /// Writing deletes the old file and creates it anew, as USExamUSManager does for its own file.
    /// </summary>
    public static class JsonFileHelper
    {
        private static readonly object SaveFilelock = new object();

        /// <summary>
        /// withBOM: write UTF-8 with the byte order mark.
        /// </summary>
        public static void WriteNewFile(string FileName, string Message, bool withBOM)
        {
            lock (SaveFilelock)
            {
                if (File.Exists(FileName))
                {
                    File.Delete(FileName);
                }
                using (FileStream fs = File.Create(FileName))
                {
                    byte[] buffer = new UTF8Encoding(withBOM).GetPreamble();
                    fs.Write(buffer, 0, buffer.Length);
                    buffer = Encoding.UTF8.GetBytes(Message);
                    fs.Write(buffer, 0, buffer.Length);
                }
            }
        }

        public static string ReadTextFromFile(string FileName)
        {
            lock (SaveFilelock)
            {
                return File.ReadAllText(FileName, Encoding.UTF8);
            }
        }
    }
}
