// Stands in for VZUtils (file, disk and size helpers).
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VZUtils
{
    public static class FileUtil
    {
        public static bool IsFileExist(this string path)
        {
            return File.Exists(path);
        }

        public static string ReadTextFromFile(this string path)
        {
            return File.ReadAllText(path);
        }

        public static void WriteTextToFile(string path, string text)
        {
            File.WriteAllText(path, text);
        }

        public static void WriteBytesToFile(string path, byte[] bytes)
        {
            File.WriteAllBytes(path, bytes);
        }

        public static void CreateFolderIfNotExist(string folder)
        {
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);
        }

        public static void DeleteFile(string path)
        {
            if (File.Exists(path))
                File.Delete(path);
        }

        public static void Delete(string path, bool recursive)
        {
            if (Directory.Exists(path))
                Directory.Delete(path, recursive);
            else
                DeleteFile(path);
        }

        /// <summary>
        /// True when the file cannot be opened exclusively, e.g. another process holds it.
        /// </summary>
        public static bool FileIsOpen(string path)
        {
            try
            {
                using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
                return false;
            }
            catch (IOException)
            {
                return true;
            }
        }
    }

    public class DiskInfo
    {
        /// <summary>
        /// Drive name without the trailing separator, e.g. "C:".
        /// </summary>
        public string DeviceID { get; set; }
        public long Free { get; set; }

        public static List<DiskInfo> GetAllDisks()
        {
            return DriveInfo.GetDrives().Where(d => d.IsReady)
                .Select(d => new DiskInfo { DeviceID = d.Name.TrimEnd('\\', '/'), Free = d.AvailableFreeSpace }).ToList();
        }
    }

    public static class HardwareUtil
    {
        /// <summary>
        /// E.g. 1536 with "F" gives "1.50 KB".
        /// </summary>
        public static string FormatBytes(double bytes, string format)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            int i = 0;
            while (bytes >= 1024 && i < units.Length - 1)
            {
                bytes /= 1024;
                i++;
            }
            return bytes.ToString(format) + " " + units[i];
        }
    }
}
