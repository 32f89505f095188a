/*
 * Lets the user pick a .pak scene file, copies it and any same-named .png beside it into the
 * application's import folders, and records a new Scene in the import config. ImportCommand drives
 * the flow: SelectFile returns a path or null, SaveFileToPath does the copying and config work,
 * and a menu-selection event then moves the menu to the scene view. SaveFileToPath reports
 * problems as toasts and returns instead of throwing, so the command always reaches the publish
 * step once a file was chosen. Subscribers to SceneAddEvent learn of new entries only after the
 * config has been saved.
 */
using System;
using System.IO;
using NortaRix.Lib.WPF.Helpers;
using PriviRel.Core.Constants;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;
using PriviRel.Core.Event;
using Microsoft.Win32;
using PriviRel.Core.Mvvm;
using PriviRel.Core.Models;

namespace PriviRel.Modules.ImportSceneSystem.ViewModels
{
    public class ImportSceneNavigationViewModel : RegionViewModelBase
    {
        private RelayCommand m_ImportCommand;
        /// <summary>
        /// Backs the menu toggle state and is reset to false after each import attempt.
        /// </summary>
        private bool? m_IsChecked = false;

        public ImportSceneNavigationViewModel(IRegionManager regionManager, IDialogService dialogService, IEventAggregator eventAggregator, IContainerExtension container) : base(regionManager, dialogService, eventAggregator, container)
        {
        }


        #region 属性

        public bool? IsChecked
        {
            get => m_IsChecked;
            set => Set(ref m_IsChecked, value);
        }

        #endregion 属性


        #region 命令

        public RelayCommand ImportCommand
        {
            get => m_ImportCommand ?? (m_ImportCommand = new RelayCommand(() =>
            {
                string filePath = SelectFile();
                // The flag is reset before the null check, so the toggle also clears when the
                // dialog is cancelled or the path is rejected.
                IsChecked = false;
                if (string.IsNullOrEmpty(filePath))
                {
                    return;
                }
                SaveFileToPath(filePath);
                // This publishes even when the save was declined, blocked by a locked file or
                // failed, because SaveFileToPath handles those cases itself.
                EventAggregator.GetEvent<SelectMenuEvent>().Publish("SceneView");
            }));

        }

        #endregion 命令


        #region 方法

        public string SelectFile()
        {
            string filter = "*.pak";
            // The dialog filter becomes ".pak | *.pak": a display label, then the pattern.
            string filterText = $".pak | {filter}";
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Title = "选择文件",
                Multiselect = false/*是否多选*/,
                RestoreDirectory = true,
                CheckPathExists = true,
                CheckFileExists = true,
                Filter = filterText
            };
            if (openFileDialog.ShowDialog() == true)
            {
                string filePath = openFileDialog.FileName;
                // A path that LibHelper.IsDriveLetterPath rejects is handled the same way as a
                // cancelled dialog.
                if (!LibHelper.IsDriveLetterPath(filePath))
                {
                    return null;
                }
                return filePath;
            }
            return null;
        }


        /// <summary> 
        /// 将文件保存到路径 
        /// </summary> 
        private (string pakPath, string imgPath) SaveFileToPath(string sourceFilePath)
        {
            string sourcePakPath = sourceFilePath;
            string sourceImgPath;
            string imageName;
            // The name is trimmed of surrounding spaces. For "D:\s\ Lab .pak" this gives "Lab",
            // and the companion image is looked up as "D:\s\Lab.png".
            string sourceFileName = Path.GetFileNameWithoutExtension(sourceFilePath).TrimStart().TrimEnd();
            string fileDir = Path.GetDirectoryName(sourceFilePath);
            sourceImgPath = Path.Combine(fileDir, sourceFileName + ".png");
            string targetPakPath = Path.Combine(FilePaths.ThreeDImportPaksFoldPath, Path.GetFileName(sourcePakPath));
            string targetImgPath = Path.Combine(FilePaths.ThreeDImportImgFoldPath, Path.GetFileName(sourceImgPath));

            // Read-only flags are cleared on all four paths first so that the overwriting copies
            // below can succeed. Paths that do not exist are skipped.
            RemoveReadOnly(sourcePakPath);
            RemoveReadOnly(sourceImgPath);
            RemoveReadOnly(targetPakPath);
            RemoveReadOnly(targetImgPath);
            // The || checks short-circuit, so only the first locked file triggers a toast. Files
            // that do not exist count as not in use.
            if (CheckIsInUse(sourcePakPath) || CheckIsInUse(targetPakPath) || CheckIsInUse(sourceImgPath) || CheckIsInUse(targetImgPath))
            {
                return (targetPakPath, targetImgPath);
            }

            // When the pak already exists, only the pak is overwritten after confirmation. The
            // image and the config are left as they are.
            if (File.Exists(targetPakPath))
            {
                var result = ShowMsgDialog("当前保存会覆盖原有的场景，您是否继续？", "温馨提示", "确定", "取消", true);
                if (result != ButtonResult.OK)
                {
                    return (targetPakPath, targetImgPath);
                }
                try
                {
                    File.Copy(sourcePakPath, targetPakPath, true);
                }
                catch (Exception ex)
                {
                    ShowToast(ex.Message);
                }
                return (targetPakPath, targetImgPath);
            }

            try
            {
                File.Copy(sourcePakPath, targetPakPath, true);//复制pak
                // If no png sits beside the pak, the scene falls back to the image name
                // "__default.png".
                if (File.Exists(sourceImgPath))
                {
                    // An existing target image is kept, not overwritten, but its name is still
                    // used for the scene.
                    if (File.Exists(targetImgPath))
                    {
                        imageName = Path.GetFileNameWithoutExtension(sourceImgPath) + ".png";
                    }
                    else
                    {
                        File.Copy(sourceImgPath, targetImgPath, true);
                        imageName = Path.GetFileNameWithoutExtension(sourceImgPath) + ".png";
                    }
                }
                else
                {
                    imageName = "__default.png";
                }
                //写入配置信息
                ImportConfig importConfig = ImportConfig.Read();
                //如果Config中没有包含这个信息才添加到config中
                if (importConfig.ThreeDImportSceneList.Find(i => i.LevelName == sourceFileName && string.IsNullOrEmpty(i.SavPath)) == null)
                {
                    // Id and UUId are separate GUIDs, each written as 32 hex digits without
                    // hyphens.
                    var id = Guid.NewGuid().ToString().Replace("-", "");
                    var uuid = Guid.NewGuid().ToString().Replace("-", "");
                    // Image and PakPath are stored as fixed relative prefixes plus the file name,
                    // not as the absolute target paths.
                    Scene scene = new Scene()
                    {
                        Project = @"/Project/PriviRel.exe",
                        Image = @"/Image/ImportImg/" + imageName,
                        LevelName = Path.GetFileNameWithoutExtension(targetPakPath),
                        Status = 1,
                        Remarks = "导入",
                        AnotherName = Path.GetFileNameWithoutExtension(targetPakPath),
                        SavPath = "",
                        PakPath = @"/Project/PriviRel/Content/ImportPaks/" + Path.GetFileName(targetPakPath),
                        Id = id,
                        UUId = uuid,
                    };
                    importConfig.ThreeDImportSceneList.Add(scene);
                    importConfig.Save();
                    // The event is published after Save, so subscribers receive an entry that is
                    // already persisted.
                    EventAggregator.GetEvent<SceneAddEvent>().Publish(scene);
                }
            }
            catch (Exception ex)
            {
                ShowToast(ex.Message);
            }
            return (targetPakPath, targetImgPath);
        }

        /// <summary> 
        /// 移除只读文件属性 
        /// </summary> 
        private static void RemoveReadOnly(string filePath)
        {
            FileInfo fileInfo = new FileInfo(filePath);
            if (fileInfo.Exists && fileInfo.IsReadOnly)
            {
                // Only the ReadOnly bit is cleared, and all other attributes are kept.
                fileInfo.Attributes &= ~FileAttributes.ReadOnly;
            }
        }

        /// <summary> 
        /// 检查文件是否被占用 
        /// </summary> 
        private bool CheckIsInUse(string filePath)
        {
            // When a file is in use, a toast naming the path is shown before returning true.
            if (File.Exists(filePath) && LibHelper.IsFileInUse(filePath))
            {
                ShowToast($"{filePath}正在被其他进程占用中");
                return true;
            }
            return false;
        }
        #endregion 方法
    }
}
