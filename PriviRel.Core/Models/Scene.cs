/*
 * Scene entries for imported pak files, and the JSON config list that stores them. Each Scene
 * method reads ImportConfig afresh, changes the list and saves it back, so the config file is
 * their shared state; entries are matched by Id plus SavPath. GetImportList indexes new paks
 * through CreateFromPakFile, and UpdateOrAdd and Delete edit single entries. Run marks an entry as
 * current, links or copies its pak into the pak folder, then launches the process in the
 * background. List position matters, because CurrentId holds an index.
 */
using Newtonsoft.Json;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using PriviRel.Core.API;
using PriviRel.Core.Config;
using PriviRel.Core.Constants;
using PriviRel.Core.Helper;
using PriviRel.Core.Mvvm;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using VZUtils;

namespace PriviRel.Core.Models
{
    public class Scene : ViewModelBase
    {
        #region 路径
        //工程路径
        private string _project;
        public string Project
        {
            get { return _project; }
            set { Set(ref _project, value); }
        }
        //图片路径
        private string _image;
        public string Image
        {
            get { return _image; }
            set { Set(ref _image, value); }
        }

        //场景地图名字
        private string _levelName;
        public string LevelName
        {
            get { return _levelName; }
            set { Set(ref _levelName, value); }
        }

        //开启路径
        private int _status;
        public int Status
        {
            get
            {
                return _status;
            }
            set { Set(ref _status, value); }
        }


        //描述
        private string _remarks;
        public string Remarks
        {
            get { return _remarks; }
            set { Set(ref _remarks, value); }
        }

        //别名
        private string _anotherName = "";
        public string AnotherName
        {
            get { return _anotherName; }
            set { Set(ref _anotherName, value); }
        }

        //保存地址
        private string _savPath = "";
        public string SavPath
        {
            get { return _savPath; }
            set { Set(ref _savPath, value); }
        }

        //PakPath
        string _pakPath;
        public string PakPath
        {
            get { return _pakPath; }
            set { Set(ref _pakPath, value); }
        }
        [JsonIgnore]
        public string PakFullPath
        {
            // Stored paths begin with a slash, which is cut off here; otherwise Path.Combine would
            // treat the rooted second part as the whole result. "/Project/x.pak" becomes
            // Project/x.pak under ThreeDFoldPath. PakPath must be non-empty, because null or ""
            // makes Remove throw.
            get { return Path.Combine(FilePaths.ThreeDFoldPath, PakPath.Remove(0, 1)); }
        }

        [JsonIgnore]
        public string ImagePath
        {
            get { return Path.Combine(FilePaths.ThreeDFoldPath, Image.Remove(0, 1)); }
        }


        //ID
        private string _id = "";
        public string Id
        {
            get { return _id; }
            set { Set(ref _id, value); }
        }

        //UUId
        private string _uuid = "";
        public string UUId
        {
            get { return _uuid; }
            set { Set(ref _uuid, value); }
        }

        #endregion


        #region 方法

        /// <summary>
        /// 判断资源包文件是否存在
        /// </summary>
        /// <returns></returns>
        public bool Exist()
        {
             return FileUtil.IsFileExist(PakFullPath);
        }


        /// <summary>
        /// 删除资源,1删除list，2删除文件，由于资源包 共用，需要判断列表内还有没有，
        /// </summary>
        /// <returns></returns>
        public bool Delete()
        {
            var config = ImportConfig.Read();
            //找出列表中是否有相同的资源包名字；
            var scenelist = config.ThreeDImportSceneList.FindAll(i => i.PakFullPath == this.PakFullPath);

            // The entry to remove must match both Id and SavPath; entries that share the pak but
            // differ in either are left alone. No match returns false with nothing changed.
            var item = scenelist.Find(i=> i.Id == this.Id&& i.SavPath==this.SavPath);
            if (item==null)
            {
                return false;
            }
            config.ThreeDImportSceneList.Remove(item);
            // The config is saved before any file is touched, so a failed save returns false and
            // leaves the files in place.
            if (!config.Save())
            {
                return false;
            }
            List<string> fileLists = new List<string>();
            // A count of 1 means this entry was the only user of the pak, so the pak, its .info
            // file and its image are deleted. With two or more users the files stay and only the
            // list entry is dropped.
            if (scenelist.Count == 1)//列表中只有一个spk资源包
            {
                fileLists.Add(PakFullPath);
                fileLists.Add(PakFullPath + ".info");
                // The shared default image stays for the other scenes that show it.
                if (Path.GetFileName(ImagePath) != "__default.png")
                {
                    fileLists.Add(ImagePath);
                }
            }

            foreach (var file in fileLists)
            {
                FileUtil.DeleteFile(file);
            }
            return true;
        }


        /// <summary>
        /// 写入或添加进入工程
        /// </summary>
        /// <returns></returns>
        public bool UpdateOrAdd()
        {
            var config = ImportConfig.Read();
            // Entries are matched by Id and SavPath together, so the same Id saved under another
            // SavPath is a separate entry.
            var listres = config.ThreeDImportSceneList.Where(s => { return s.Id == Id && s.SavPath == SavPath; });
            if (listres != null && listres.Count() > 0)
            {

                int index = config.ThreeDImportSceneList.IndexOf(listres.First());

                // Replaced at the same index instead of being removed and appended. This keeps the
                // list order, so a CurrentId index stored by Run still points at this scene.
                config.ThreeDImportSceneList.RemoveAt(index);
                config.ThreeDImportSceneList.Insert(index, this);
                //重新保存文件
                return config.Save();
            }

            //新的场景信息添加
            config.ThreeDImportSceneList.Add(this);
            return config.Save();
        }

        /// <summary>
        /// 获取蓝图文件夹下的所有pak文件名字列表
        /// </summary>
        /// <returns></returns>
        public static List<Scene> GetImportList()
        {
            var config = ImportConfig.Read();

            //先查找资源包是否存在
            var paklist = Directory.GetFiles(FilePaths.ThreeDImportPaksFoldPath);

            foreach (var pakpath in paklist)
            {
                string lvName = Path.GetFileNameWithoutExtension(pakpath);
                // Only an exact lowercase ".pak" extension counts here. A pak whose base name
                // already equals some entry's LevelName is skipped.
                if (Path.GetExtension(pakpath) == ".pak" && config.ThreeDImportSceneList.Find(i => i.LevelName == lvName) == null)
                {
                    //新建的要自动建立索引
                    config.ThreeDImportSceneList.Add(CreateFromPakFile(pakpath));
                    config.Save();
                }
            }
            return config.ThreeDImportSceneList;
        }

        /// <summary>
        /// 从路径生成scene对象
        /// </summary>
        /// <param name="pakFilePath"></param>
        /// <returns></returns>
        public static Scene CreateFromPakFile(string pakFilePath)
        {
            // Returns null for a missing file, or for an extension other than .pak in any letter
            // case.
            if (!FileUtil.IsFileExist(pakFilePath))
                return null;
            if (Path.GetExtension(pakFilePath).ToLower() != ".pak")
                return null;
            //使用pak的 info 文件来创建对象
            var infoPath = pakFilePath + ".info";
            // A non-empty .info file next to the pak takes precedence: the Scene is read from its
            // JSON as stored, and none of the defaults below apply.
            if (FileUtil.IsFileExist(infoPath) && new FileInfo(infoPath).Length > 0)
            {
                return JsonUtil.ToObject<Scene>(FileUtil.ReadTextFromFile(infoPath));
            }


            FileInfo fi = new FileInfo(pakFilePath);
            string pngName = "";//图片路径

            //图片路径
            var pngpath = Path.Combine(FilePaths.ThreeDImportImgFoldPath, Path.GetFileNameWithoutExtension(fi.FullName) + ".png");
            // The image is looked up in the import image folder under the pak's base name; if it
            // is absent, the shared default image name is used.
            if (FileUtil.IsFileExist(pngpath))
            {
                pngName = Path.GetFileNameWithoutExtension(fi.FullName) + ".png";
            }
            else
            {
                pngName = "__default.png";
            }
            // For Lobby.pak with Lobby.png present, LevelName and AnotherName are "Lobby", Image
            // is "/Image/ImportImg/Lobby.png", and PakPath is the fixed import-pak prefix plus
            // "Lobby.pak". Id is a fresh GUID without dashes (32 hex characters), so each call
            // gives a new Id.
            Scene scene = new Scene
            {
                Id = Guid.NewGuid().ToString().Replace("-", ""),
                Project = "/Project/PriviRel.exe",
                Image = "/Image/ImportImg/" + pngName,
                LevelName = Path.GetFileNameWithoutExtension(fi.FullName),
                Status = 1,
                Remarks = "导入",
                AnotherName = Path.GetFileNameWithoutExtension(fi.FullName),
                SavPath = "",
                PakPath = "/Project/PriviRel/Content/ImportPaks/" + Path.GetFileName(fi.FullName)
            };
            return scene;
        }

        /// <summary>
        /// id是否在可以快速试用的列表中
        /// </summary>
        /// <returns></returns>
        public bool IsFree()
        {
            bool res = false;
            // A null or empty Id is never free; otherwise membership in the static FreeTrialIDList
            // decides.
            if (string.IsNullOrEmpty(Id))
            {
                res = false;
            }
            else
            {
                res = FreeTrialIDList.Contains(Id);
            }
            return res;
        }

        /// <summary>
        /// 运行蓝图
        /// </summary>
        /// <param name="eventAggregator"></param>
        /// <param name="aspect"></param>
        public void Run(IEventAggregator eventAggregator, int? aspect = null)
        {
            // With no aspect given, the value is read from AspectConfig.Aspect. A given value is
            // written there first, so later calls without an argument read it back.
            if (aspect == null)
            {
                aspect = AspectConfig.Aspect;
            }
            else
            {
                AspectConfig.Aspect = (int)aspect;
            }

            //倒入配置
            var config = ImportConfig.Read();

            //设置当前工程
            int index = 0;//当前蓝图的保存绝对索引
            // Looks this scene up by Id and SavPath. The index is its list position, or Count - 1
            // after it is appended when absent: with three stored entries and no match, index and
            // CurrentId become 3.
            var listres = config.ThreeDImportSceneList.Where(s => { return s.Id == Id && s.SavPath == SavPath; });
            if (listres != null && listres.Count() > 0)
            {
                index = config.ThreeDImportSceneList.IndexOf(listres.First());
                config.CurrentId = index;
                config.OpenLevelName = LevelName;
            }
            else
            {
                //新的场景信息添加
                config.ThreeDImportSceneList.Add(this);
                config.CurrentId = index = config.ThreeDImportSceneList.Count - 1;
                config.OpenLevelName = LevelName;
            }
            config.Save();

            //清理pak目录下的所有文件，
            var oldpaklist = Directory.GetFiles(FilePaths.ThreeDPaksFoldPath).OrderByDescending(x => new FileInfo(x).CreationTime);
            foreach (var pak in oldpaklist)
            {
                FileInfo fi = new FileInfo(pak);
                if (fi.Name != "PriviRel-WindowsNoEditor.pak")
                {
                    FileUtil.DeleteFile(pak);
                }
            }



            #region 拷贝当前蓝图
            string srcPak = PakFullPath;
            string destPak = Path.Combine(FilePaths.ThreeDPaksFoldPath, Path.GetFileName(PakPath));

            // Tries a file symbolic link at the destination that points to the pak under
            // ThreeDFoldPath, avoiding a copy. Windows refuses such links without the needed
            // privilege, and in that case the pak is copied over the destination instead.
            bool createres = CreateSymbolicLink(destPak, srcPak, SYMBOLIC_LINK_FLAG.File);
            Console.WriteLine(createres);
            if (!createres)
            {
                File.Copy(srcPak, destPak, true);
            }

            #endregion
            // Runs on a background task so that Run returns at once. The open count is incremented
            // through the API helper, and then ProcessHepler starts with the list index, the
            // free-trial flag and the aspect.
            Task.Factory.StartNew(() =>
            {
                //先增加当前的打开次数
                NortaRixAPIHelper.MaterialItemDataInc(Id, false);
                new ProcessHepler(this, index, IsFree(), (int)aspect, eventAggregator).StartProcess();
            });
        }




        #endregion


        #region SYMBOLIC LINK
        /// <summary>
        /// Win32 CreateSymbolicLink from kernel32. The return value is marshalled as a one-byte
        /// boolean, and SetLastError lets a failure code be read afterwards.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "CreateSymbolicLink", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CreateSymbolicLink(string lpSymlinkFileName, string lpTargetFileName, SYMBOLIC_LINK_FLAG dwFlags);

        /// <summary>
        /// Static and shared by every Scene. IsFree reads it, and it is exposed through
        /// FreeTrialIDList, which can be modified in place.
        /// </summary>
        private static HashSet<string> _freeTrialIDList = new HashSet<string>();
        /// <summary>
        /// 可选的试用ID
        /// </summary>
        public static HashSet<string> FreeTrialIDList => _freeTrialIDList;
        #endregion

    }

    /// <summary>
    /// Persisted import state: the scene list, the index of the current entry in it, and the level
    /// name last opened. Callers pair a Read with a Save around each change.
    /// </summary>
    public class ImportConfig
    {
        /// <summary>
        /// 当前文件
        /// </summary>
        public int CurrentId { get; set; }

        public string OpenLevelName { get; set; }


        /// <summary>
        /// 工程集合
        /// </summary>
        public List<Scene> ThreeDImportSceneList { get; set; }


        /// <summary>
        /// 读取储存的内容
        /// </summary>
        /// <returns></returns>
        public static ImportConfig Read()
        {
            // When the current config is missing, an old-location file is copied to the new path
            // and then read. With neither present, an empty config is returned and nothing is
            // written.
            if (!FileUtil.IsFileExist(FilePaths.ThreeDInportConfigFilePath))
            {
                if (FileUtil.IsFileExist(FilePaths.OldThreeDInportConfigFilePath))
                {
                    try
                    {
                        File.Copy(FilePaths.OldThreeDInportConfigFilePath, FilePaths.ThreeDInportConfigFilePath, true);
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }

                }
                else
                {
                    return new ImportConfig()
                    {
                        OpenLevelName = "",
                        ThreeDImportSceneList = new List<Scene>()
                    };
                }
            }

            try
            {
                var config = JsonConvert.DeserializeObject<ImportConfig>(FileUtil.ReadTextFromFile(FilePaths.ThreeDInportConfigFilePath));
                if (config.ThreeDImportSceneList == null)
                {
                    config.ThreeDImportSceneList = new List<Scene>();
                }
                else
                {
                    // Regroups the entries so that those sharing a LevelName sit together, with
                    // groups ordered by first appearance. Nothing is removed, so duplicates stay:
                    // A1, B, A2 becomes A1, A2, B.
                    config.ThreeDImportSceneList = config.ThreeDImportSceneList.GroupBy(i => i.LevelName).SelectMany(g => g).ToList();
                }

                return config;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 保存操作
        /// </summary>
        public bool Save()
        {
            // Write errors are swallowed; the result tells callers whether the config was saved.
            try
            {
                string json = JsonUtil.ToJson(this);
                FileUtil.WriteTextToFile(FilePaths.ThreeDInportConfigFilePath, json);
                return true;
            }
            catch
            {
                return false;
            }
        }


    }

}
