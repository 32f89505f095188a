/*
 * Builds the command-line argument string passed to a launched scene process. Create reads the
 * login state, downloads the user's head image into a local folder the first time it is needed,
 * and reads the scene path and names from ProcessHepler.Current. ToFormatString then renders the
 * fields as -key=value flags. GetCurrProjectVersion prefers a Version.cfg file in the working
 * directory and otherwise uses the executing assembly's version. Create reads
 * ProcessHepler.Current.Scene, so Current must already be set when it runs; StartProcess sets it
 * just before calling Create.
 */
using PriviRel.Core.Constants;
using PriviRel.Core.ViewModels;
using System;
using System.IO;
using VZUtils;

namespace PriviRel.Core.Helper
{
	public class ArgsHelper
	{
		public string uid { get; set; }
		public int isFree { get; set; }
		public int appVersion { get; set; }
		public long parentHwnd { get; set; }
		public int currentID { get; set; }
		public string imageFile { get; set; }
		public int aspect { get; set; }
        public string savPath { get; set; }
        public string anotherName { get; set; }

        public string levelName { get; set; }

        public string ProjectVersion { get; set; }

		public string token
		{
			get
			{
                // The value is an MD5 of the current Unix time in seconds joined with a fixed
                // suffix, so it changes once a second and is computed again on every read.
                return (DateTime.Now.ToTimeStampSecond().ToString() + "1688").GetMD5();
            }
		}

		/// <summary>
		/// The constructor is private, so instances come only from Create.
		/// </summary>
		private ArgsHelper() { }

		public static ArgsHelper Create(int index,IntPtr hwnd, bool isFree,int aspect) 
		{
            string localPath = "";

            // When the user is not logged in, localPath stays empty and uid is empty, so the flags
            // carry -imageFile="" and -uid=.
            if (VMLocator.UserViewModel.IsLogin)
            {
                // The cache file name is the last segment of the image URL, so a later run with
                // the same URL finds the file and skips the download.
                string userHeadImagePath = Path.Combine(FilePaths.ThreeDAppDataFoldPath, Path.GetFileName(VMLocator.UserViewModel.User.headimgurl));

                if (!userHeadImagePath.IsFileExist())
                {
                    // DoRequestStream returns null on failure here, because catchException
                    // defaults to false. CopyTo then throws, the catch below deletes the empty
                    // file and rethrows, and Create fails.
                    using (var tempstream = HttpUtils.DoRequestStream(VMLocator.UserViewModel.User.headimgurl, null, "GET"))
                    {
                        using (var fileStream = new FileStream(userHeadImagePath, FileMode.Create, FileAccess.Write))
                        {
                            try
                            {
                                tempstream.CopyTo(fileStream);
                            }
                            catch
                            {
                                // A partial image is not kept, so the next start downloads it again.
                                fileStream.Close();
                                FileUtil.DeleteFile(userHeadImagePath);
                                throw;
                            }
                            localPath = userHeadImagePath;
                        }
                    }
                }
                else
                {
                    localPath = userHeadImagePath;
                }
            }

			// isFree is sent as 1 or 0, and appVersion is the integer value of FeatureVersionType.
			return new ArgsHelper()
			{
				currentID = index,
				parentHwnd =hwnd.ToInt64(),
				uid= VMLocator.UserViewModel.IsLogin?VMLocator.UserViewModel.User.uid:"",
				imageFile= localPath,
				appVersion = (int)VMLocator.UserViewModel.FeatureVersionType,
				isFree=isFree?1:0,
				aspect = aspect,
                ProjectVersion = GetCurrProjectVersion(),
                savPath = ProcessHepler.Current.Scene.SavPath,

                anotherName = ProcessHepler.Current.Scene.AnotherName,

                levelName = ProcessHepler.Current.Scene.LevelName,
            
            };

        }

        /// <summary>
        /// 获取当前工程版本
        /// </summary>
        /// <returns></returns>
        public static string GetCurrProjectVersion() 
        {

            Version projectVersion = null;
            // This path depends on the process working directory, not on the executable's folder.
            string versionFile = Path.Combine(Environment.CurrentDirectory, "Version.cfg");
            // A missing file or text that does not parse as a version falls through to the
            // assembly version. For example, "2.1.0" yields "2.1.0" and "abc" yields the assembly
            // version.
            if (versionFile.IsFileExist() && Version.TryParse(versionFile.ReadTextFromFile(), out Version version))
            {
                projectVersion = version;
            }

            if (projectVersion == null)
            {
                projectVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            }

            // Version.ToString prints only the components that were given, so a file holding "2.1"
            // yields "2.1".
            return projectVersion.ToString();
        }

		/// <summary>
		/// The flags always come out in this fixed order, and the result becomes
		/// StartInfo.Arguments of the scene process.
		/// </summary>
		public string ToFormatString()
		{
			// The aspect is sent as -display, and token is computed at the moment this runs. Paths
			// and names are quoted, as they may hold spaces.
			return $"-uid={uid} -isFree={isFree} -appVersion={appVersion} -parentHwnd={parentHwnd} -imageFile=\"{imageFile}\" -currentID={currentID} -token={token} -display={aspect} -savPath=\"{savPath}\" -anotherName=\"{anotherName}\" -levelName=\"{levelName}\" -ProjectVersion={ProjectVersion}";
		}
	}
}
