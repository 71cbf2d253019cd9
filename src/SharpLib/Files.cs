/*
 * Checks for files and deletes them. A delete that throws is written to the program trace at error
 * level instead of being passed on.
 */
using System;
using System.IO;

namespace SharpLib
{
    /// <summary>
    /// Операции с файлами
    /// </summary>
    public static class Files
    {
        public static bool IsFile(string path)
        {
            return !string.IsNullOrEmpty(path) && File.Exists(path);
        }

        /// <summary>
        /// Удаление файла; false, если удалить не удалось
        /// </summary>
        public static bool DeleteFile(string path)
        {
            try
            {
                if (IsFile(path))
                    File.Delete(path);
                // An empty path, or one that names no file, counts as deleted, so the result is
                // true.
                return true;
            }
            catch (Exception ex)
            {
                Program.TraceMod(DebugLevel.Error, "Files", "Ошибка удаления " + path + ": " + ex.Message);
                return false;
            }
        }
    }
}
