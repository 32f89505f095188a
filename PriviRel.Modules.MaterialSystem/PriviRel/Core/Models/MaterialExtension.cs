/*
 * Extension methods that carry a material from download to import. CheckDisk runs before a
 * download. CreateFileDownloadItem builds the item the download manager tracks, and that item
 * unzips into a folder named by the material Id. CopyToUE4 moves the unpacked pak and image into
 * the import folders, writes a Scene as JSON and stores it in the database. UpdateStatus works out
 * the state and progress to show. It checks for an existing scene first, then asks the download
 * manager, then reads any partial file on disk.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Prism.Events;
using NortaRix.FileDownloader;
using PriviRel.Core.Constants;
using PriviRel.Core.Downloader;
using PriviRel.Core.Event;
using VZUtils;

namespace PriviRel.Core.Models
{
    public static class MaterialExtension
    {
        /// <summary>
        /// 检查磁盘空间（担心不够用，所以预留2倍）
        /// </summary>
        /// <param name="material"></param>
        /// <param name="folder"></param>
        /// <returns></returns>
        public static void CheckDisk(this Material material, string folder)
        {
            // A zero or negative size skips the whole check.
            if (material.FileSize <= 0) return;

            long fileSize = material.FileSize;
            if (fileSize > 0)
            {
                // Takes the drive prefix of the folder, for example "D:" from "D:\Data". This
                // needs a path that starts with a drive letter and a colon.
                string deviceId = folder.Substring(0, 2);
                var disks = DiskInfo.GetAllDisks();
                if (disks.Count > 0)
                {
                    // Both sides are upper-cased, so "d:" matches "D:". If no drive matches,
                    // nothing is thrown.
                    var diskList = disks.Where(d => d.DeviceID.ToUpper() == deviceId.ToUpper());
                    // Twice the download size must be free. A 1 GB material needs at least 2 GB on
                    // its drive, or an IOException naming the drive and the required size is
                    // thrown.
                    if (
                        diskList != null
                        && diskList.Count() > 0
                        && diskList.First().Free < fileSize * 2
                    )
                    {
                        throw new IOException(
                            diskList.First().DeviceID
                                + " 磁盘空间不足"
                                + HardwareUtil.FormatBytes((double)(fileSize * 2), "F")
                        );
                    }
                }
            }
        }

        /// <summary>
        /// 确定解压后保存文件的路径
        /// 解压文件夹名称 ： Id
        /// </summary>
        /// <param name="material"></param>
        /// <returns></returns>
        public static string GetDecompressionPath(this Material material)
        {
            // Each material unpacks into its own Id-named folder under the shared unpack root,
            // which lets CopyToUE4 find the extracted files again.
            return Path.Combine(FilePaths.ThreeDUnpackFilePath, material.Id);
        }

        /// <summary>
        /// 创建对应的下载项
        /// </summary>
        /// <param name="material"></param>
        /// <returns></returns>
        public static FileDownloadItem CreateFileDownloadItem(this Material material)
        {
            // The item is built from the Id, Resource and ZIPath, and GetDownloadProgress reads
            // the same ZIPath as the local file. After download the zip is extracted into the
            // per-material folder and then deleted.
            return new FileDownloadItem(material.Id, material.Resource, material.ZIPath)
            {
                Decompression = true,
                DeleteAfterDecompress = true,
                DecompressPath = material.GetDecompressionPath(),
                ExtraData = material
            };
        }

        /// <summary>
        /// 用Scene的数据存储格式来构造1个 Scene
        /// </summary>
        /// <param name="material"></param>
        /// <returns></returns>
        public static Scene CreateScene(this Material material)
        {
            // A new 32-character id without dashes is made on every call. Two scenes built for the
            // same material therefore share Id but differ in UUId.
            var uuid = System.Guid.NewGuid().ToString().Replace("-", "");

            var imgPath = System.IO.Path.Combine(FilePaths.ThreeDImportImgFoldPath, material.PngName);
            var png = "";
            // Uses the default image name while the material's image is not yet in the import
            // image folder, for example before CopyToUE4 has copied it.
            if (File.Exists(imgPath))
            {
                png = material.PngName;
            }
            else
            {
                png = "__default.png";
            }

            // The stored paths are project-relative strings with forward slashes, not the local
            // paths used for copying. LevelName is the pak file name without its extension.
            return new Scene()
            {
                Project = "/Project/PriviRel.exe",
                Image = $@"/Image/ImportImg/{png}",

                LevelName = $@"{Path.GetFileNameWithoutExtension(material.PakName)}",

                Status = 1,
                Remarks = "导入",
                AnotherName = material.Title,
                SavPath = "",

                PakPath = $@"/Project/PriviRel/Content/ImportPaks/{material.PakName}",
                Id = material.Id,
                UUId = uuid
            };
        }

        /// <summary>
        /// 把文件拷贝到UE4的工程目录下
        /// </summary>
        /// <param name="material"></param>
        /// <returns></returns>
        public static void CopyToUE4(this Material material, IEventAggregator eventAggregator)
        {
            // Nothing happens unless the unpack root already exists. The create calls below only
            // matter for the import folders and the per-material folder.
            if (!Directory.Exists(FilePaths.ThreeDUnpackFilePath)) return;

            // 生成目录
            FileUtil.CreateFolderIfNotExist(FilePaths.ThreeDImportPaksFoldPath);
            FileUtil.CreateFolderIfNotExist(FilePaths.ThreeDImportImgFoldPath);
            FileUtil.CreateFolderIfNotExist(FilePaths.ThreeDUnpackFilePath);
            // 解压路径
            string unPackPath = material.GetDecompressionPath();
            FileUtil.CreateFolderIfNotExist(unPackPath);

            // 目标文件
            string upkNewPath = Path.Combine(FilePaths.ThreeDImportPaksFoldPath, material.PakName);
            string pngNewPath = Path.Combine(FilePaths.ThreeDImportImgFoldPath, material.PngName);
            string jsonNewPath = Path.Combine(FilePaths.ThreeDImportPaksFoldPath, material.PakInfoName);

            // 解压之后文件
            string upkUnPackPath = Path.Combine(unPackPath, material.PakName);
            string pngUnPackPath = Path.Combine(unPackPath, material.PngName);

            // 复制到 pak 文件夹
            var isCopy = false;

            // 复制文件，并删除解压之后文件夹
            if (FileUtil.IsFileExist(upkUnPackPath))
            {
                // Overwrites any earlier copy of the same pak. Only a copied pak sets isCopy,
                // which later decides whether the extracted folder is deleted.
                File.Copy(upkUnPackPath, upkNewPath, true);
                isCopy = true;
            }
            // 复制文件，并删除解压之后文件夹
            if (FileUtil.IsFileExist(pngUnPackPath))
            {
                File.Copy(pngUnPackPath, pngNewPath, true);
            }

            // The scene is built after the image copy, so it points at the real image when one was
            // unpacked and at the default image otherwise.
            var scene = material.CreateScene();
            // The scene JSON is written beside the pak under PakInfoName, whether or not a pak was
            // found.
            File.WriteAllText(jsonNewPath, JsonConvert.SerializeObject(scene));
            // 写入到 数据库
            if (scene.UpdateOrAdd())
            {
                // Subscribers hear of the scene only after the database write reports success. The
                // extracted folder is removed recursively only if the pak was copied, so when no
                // pak exists the extracted files stay.
                eventAggregator.GetEvent<SceneAddEvent>().Publish(scene);
                if (isCopy)
                {
                    FileUtil.Delete(unPackPath, true);
                }
            }
        }

        /// <summary>
        /// 更新进度条
        /// </summary>
        /// <param name="material"></param>
        /// <returns></returns>
        public static FileDownloadStatus UpdateStatus(this Material material)
        {
            // A material whose scene already exists is reported as Imported without asking the
            // download manager.
            if (material != null)
            {
                var scene = material.CreateScene();
                var hasImport = scene?.Exist();
                if (hasImport == true)
                {
                    return material.DownLoadState = FileDownloadStatus.Imported;
                }
            }

            // Otherwise the manager's status is looked up with a freshly built download item.
            var state = FileDownloadManager.GetStatus(material.CreateFileDownloadItem());
            // A Waiting item that has a partial file and a matching marker is shown as
            // Downloading, with its percentage and the byte count already on disk.
            if (state == FileDownloadStatus.Waiting)
            {
                long p = -1;
                var progress = GetDownloadProgress(material, out p);
                if (progress > 0)
                {
                    material.ProgressValue = progress;
                    material.DownloadCompleted = p;
                    material.DownLoadState = FileDownloadStatus.Downloading;
                }
                else
                {
                    material.DownLoadState = state;
                }
            }
            else
            {
                material.DownLoadState = state;
            }
            return material.DownLoadState;
        }

        /// <summary>
        /// 获得全部进度
        /// </summary>
        /// <param name="material"></param>
        /// <param name="p">进度</param>
        /// <returns>进度百分比</returns>
        static int GetDownloadProgress(Material material, out long p)
        {
            // A value of -1 in both outputs means no progress could be read. Causes are: no
            // material, an empty ZIPath, no file on disk, or no matching resume marker.
            p = -1;
            int retVal = -1;
            if (material == null) return retVal;

            string localFile = material.ZIPath;

            if (string.IsNullOrEmpty(localFile)) return retVal;

            if (!FileUtil.IsFileExist(localFile)) return retVal;

            // The marker sits next to the zip with the same name, so "a.zip" pairs with
            // "a.resumetask".
            var markerFile = Path.ChangeExtension(localFile, ".resumetask");

            if (FileUtil.IsFileExist(markerFile))
            {
                var resumeTaskMaker = ResumeTaskMarker.ReadFrom(markerFile);
                // A marker whose content length differs from the material's FileSize is ignored.
                if (resumeTaskMaker != null && resumeTaskMaker.ContentLength == material.FileSize)
                {
                    var downloaded = new FileInfo(localFile).Length;
                    p = downloaded;
                    var fileLength = resumeTaskMaker.ContentLength;
                    // The percentage is truncated. For example, 50,000,000 of 200,000,000 bytes
                    // gives 25.
                    retVal = (int)((downloaded / (double)fileLength) * 100);
                }
            }

            return retVal;
        }

        /// <summary>
        /// 是否在下载列表里
        /// </summary>
        /// <returns></returns>
        public static bool IsDownloading(this Material material)
        {
            // True when the download manager already holds an item built from this material.
            return FileDownloadManager.Exist(material.CreateFileDownloadItem());
        }
    }
}
