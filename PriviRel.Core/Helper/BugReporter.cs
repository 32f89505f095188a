/*
 * Uploads crash reports found under PriviRel\Saved\Crashes in local application data. For each
 * crash folder holding a .runtime-xml file, Report zips the folder, reads the uid and project
 * version from the crash's command line, and signs a query with Sign. It then uploads a .dmp copy
 * of the zip and deletes the zip, the copy and the folder once the server answers isok. A failure
 * on one folder keeps its files and moves on to the next.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace PriviRel.Core.Helper
{
    public class BugReporter
    {
        public const string DOMAIN_NAME = @"http://liveapi.example/Live/uploaderrinfo";

        /// <summary>
        /// Set while Report walks the folders, so a second call during that time returns at once.
        /// It is cleared when the walk ends.
        /// </summary>
        private static bool isReprot = false;

        public static void Report()
        {
            if (isReprot)
            {
                return;
            }

            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PriviRel", "Saved", "Crashes");
            if (!Directory.Exists(path))
            {
                return;
            }
            string[] dirs = Directory.GetDirectories(path);
            if (dirs.Length == 0)
            {
                return;
            }

            isReprot = true;
            foreach (var m in dirs)
            {
                try
                {
                    // The extension match is case-sensitive. Folders with no such file are skipped
                    // and left in place.
                    string runtimeXml = Directory.GetFiles(m).FirstOrDefault(s => Path.GetExtension(s).Equals(".runtime-xml"));
                    if (string.IsNullOrEmpty(runtimeXml))
                        continue;

                    // The zip goes beside the folder, so Crashes\X becomes Crashes\X.zip. A
                    // leftover zip is deleted first because ZipFile.CreateFromDirectory throws
                    // when the target exists.
                    string zipFileName = Path.Combine(Path.GetDirectoryName(m), Path.GetFileName(m) + ".zip");
                    if (File.Exists(zipFileName))
                        File.Delete(zipFileName);

                    ZipFile.CreateFromDirectory(m, zipFileName);

                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(runtimeXml);
                    // Takes the text of the first CommandLine element. If the element or its text
                    // is missing, the exception skips this folder.
                    string CommandLineValue = xmlDoc.GetElementsByTagName("CommandLine")[0].FirstChild.Value;

                    // Splitting on '-' turns "-uid=42 -ProjectVersion=1.2" into "uid=42 " and
                    // "ProjectVersion=1.2". Each value is the text after the first '=', so a value
                    // containing '-' is cut short; the uid is trimmed of the space before the next '-'.
                    var params_ = CommandLineValue.Split('-');

                    string uid = params_.FirstOrDefault(i => i.Contains("uid"))?.Split('=')[1].Trim();
                    var paramProjectVersion = params_.FirstOrDefault(i => i.Contains("ProjectVersion"));
                    //没有把新版本程序传日志过来,需要进程内获取新版本
                    string versionCode = paramProjectVersion?.Split('=')[1];
                    if (string.IsNullOrEmpty(versionCode))
                    {
                        versionCode = ArgsHelper.GetCurrProjectVersion();
                    }

                    string format;

                    string msign = Sign(versionCode, out format, uid); //签名
                    string url = $"{DOMAIN_NAME}?sign={msign}&datafrom=8&deviceid={Root.Instance.UniqueId}&logtype=breakerror&{format}";
                    using (var client = new WebClient())
                    {
                        client.Encoding = Encoding.UTF8;

                        //拷贝一份dmp
                        string targetName = Path.ChangeExtension(zipFileName, "dmp");
                        File.Copy(zipFileName, targetName, true);
                        byte[] responseData = client.UploadFile(url, targetName);

                        string str = Encoding.UTF8.GetString(responseData);
                        JObject json = JsonConvert.DeserializeObject<JObject>(str);
                        // A reply with isok false, or without isok, keeps the zip, the copy and
                        // the folder, so the crash is sent again on a later call.
                        bool b = (bool)json.GetValue("isok");
                        if (b)
                        {
                            File.Delete(zipFileName);
                            File.Delete(targetName);
                            Directory.Delete(m, true);
                        }
                    }
                }
                catch { continue; }
            }
            isReprot = false;
        }

        /// <summary>
        /// Joins the fields in a fixed order and returns them through format, so the URL carries
        /// exactly what was signed. The signature is MD5Encrypt of that text with a key parameter
        /// appended.
        /// </summary>
        private static string Sign(string versionCode, out string format, string uid)
        {
            format = "deviceType=3&platform=pclcps_nortarix&timestamp=" + BugReporter.GetCurrentTimeUnix().ToString() + "&uid=" + uid + "&versionCode=" + versionCode;
            return BugReporter.MD5Encrypt(format + "&key=" + "YOUR_SIGN_KEY");
        }

        /// <summary>
        /// Hashes the bytes of the text in Encoding.Default and writes each of the 16 hash bytes as
        /// two hex digits. The result is uppercased, giving a 32-character string.
        /// </summary>
        private static string MD5Encrypt(string strText)
        {
            MD5 md5 = MD5.Create();
            byte[] bytes = Encoding.Default.GetBytes(strText);
            byte[] array = md5.ComputeHash(bytes);
            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < array.Length; i++)
            {
                stringBuilder.Append(array[i].ToString("x2"));
            }
            return stringBuilder.ToString().ToUpper();
        }

        //获取当前时间戳
        private static long GetCurrentTimeUnix()
        {
            // Both terms are local times, so their difference is the number of seconds elapsed
            // since the Unix epoch, with the fraction dropped by the cast.
            TimeSpan time = DateTime.Now - TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            return (long)time.TotalSeconds;
        }
    }
}
