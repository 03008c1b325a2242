/*
 * Thin static pass-throughs to System.IO.File that hold no state and need no call order; each
 * forwards its arguments unchanged, so callers only learn of failure through a false or null
 * result.
 */
using System.IO;

namespace USCommon
{
    /// <summary>
    /// Wrappers around File that swallow every exception. Failures are silent; the members that
    /// return a value give false or null.
    /// </summary>
    public static class USFile
    {
        /// <summary>
        /// File.Delete does not throw when the file is already missing, so this cannot tell a
        /// missing file from one that could not be removed.
        /// </summary>
        public static void Delete(string path)
        {
            try
            {
                File.Delete(path);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// A false result covers a missing file, a malformed path and a denied lookup alike.
        /// </summary>
        public static bool Exists(string path)
        {
            try
            {
                return File.Exists(path);
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public static void SetAttributes(string path, FileAttributes fileAttributes)
        {
            try
            {
                File.SetAttributes(path, fileAttributes);
            }
            catch (System.Exception)
            {

            }
        }

        /// <summary>
        /// With overwrite false and an existing destination, the copy does not happen and the
        /// existing file stays.
        /// </summary>
        public static void Copy(string sourceFileName, string destFileName, bool overwrite)
        {
            try
            {
                File.Copy(sourceFileName, destFileName, overwrite);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Returns null on failure, so callers must check before using the stream.
        /// </summary>
        public static FileStream Create(string path)
        {
            try
            {
                return File.Create(path);
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The caller owns the returned stream and must dispose it.
        /// </summary>
        public static FileStream OpenRead(string path)
        {
            try
            {
                return File.OpenRead(path);
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// On failure the source stays where it was.
        /// </summary>
        public static void Move(string sourceFileName, string destFileName)
        {
            try
            {
                File.Move(sourceFileName, destFileName);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// File.AppendAllText creates the file when it does not exist.
        /// </summary>
        public static void AppendAllText(string path, string contents)
        {
            try
            {
                File.AppendAllText(path, contents);
            }
            catch (System.Exception)
            {
            }
        }
    }
}
