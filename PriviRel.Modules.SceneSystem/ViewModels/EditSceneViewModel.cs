/*
 * A dialog view model for renaming a scene and replacing its preview image. OnDialogOpened fills
 * SceneName, ViewImage and Scene from the caller's parameters. UploadImgCommand points ViewImage
 * at a temp copy of a picked PNG. SaveCommand compares the edited values with the Scene, copies a
 * changed image under a random name, stores changes through Scene.UpdateOrAdd and closes with OK.
 * Scene must be set before Save runs, because Save reads it without a null check.
 */
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;
using PriviRel.Core.Constants;
using PriviRel.Core.Event;
using PriviRel.Core.Models;
using PriviRel.Core.Mvvm;
using System;
using System.IO;
using System.Threading.Tasks;

namespace PriviRel.Modules.SceneSystem.ViewModels
{
    public class EditSceneViewModel : DialogViewModelBase
    {
        private string m_SceneName;

        public string SceneName
        {
            get { return m_SceneName; }
            set { SetProperty(ref m_SceneName, value); }
        }

        private string m_ViewImage;

        public string ViewImage
        {
            get { return m_ViewImage; }
            set { SetProperty(ref m_ViewImage, value); }
        }


        private Scene m_Scene;

        public Scene Scene
        {
            get { return m_Scene; }
            set { SetProperty(ref m_Scene, value); }
        }

        public override string Title { get; set; } = "编辑";

        public EditSceneViewModel(IRegionManager regionManager, IDialogService dialogService, IEventAggregator eventAggregator, IContainerExtension container)
            : base(regionManager, dialogService, eventAggregator, container)
        {

        }

        /// <summary>
        /// Only a DialogParameters instance is read; any other IDialogParameters implementation
        /// leaves all three properties unchanged.
        /// </summary>
        public override void OnDialogOpened(IDialogParameters parameters)
        {
            var ps = parameters as DialogParameters;
            if (ps is not null)
            {
                SceneName = ps.GetValue<string>("SceneName");
                ViewImage = ps.GetValue<string>("ViewImage");
                Scene = ps.GetValue<Scene>("Scene");
            }
        }

        private RelayCommand m_UploadImgCommand;
        public RelayCommand UploadImgCommand => m_UploadImgCommand ??= new RelayCommand(() =>
        {
            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = ".png | *.png";
            dlg.Multiselect = false;
            if (dlg.ShowDialog() == true)
            {
                try
                {
                    var sourceFilePath = dlg.FileName;
                    Task.Run(() =>
                    {
                        // Copies the chosen image to a temp path first, so the preview shows a
                        // copy that Save later copies again into the import folder. The empty
                        // file that names the temp path is removed.
                        var tempFile = Path.GetTempFileName();
                        // This keeps the temp file's name but takes the picked file's extension,
                        // so tmpA1.tmp becomes tmpA1.png.
                        var targetPath = Path.ChangeExtension(tempFile, Path.GetExtension(sourceFilePath));
                        File.Delete(tempFile);
                        File.Copy(sourceFilePath, targetPath, true);
                        if (File.Exists(targetPath))
                        {
                            ViewImage = targetPath;
                            return;
                        }
                        ShowToast("拷贝图片文件失败！");
                    }).ContinueWith(t => ShowToast("拷贝图片文件失败！"), TaskContinuationOptions.OnlyOnFaulted);
                }
                catch (Exception)
                {
                    // Only reached if something fails before Task.Run starts; a copy that fails
                    // inside the task is shown by the continuation.
                    ShowToast("图片格式不符合，请上传PNG格式图片");
                }
            }
        });

        private RelayCommand m_CloseCommand;
        public RelayCommand CloseCommand => m_CloseCommand ??= new RelayCommand(() =>
        {
            // Cancel makes the caller's callback skip refreshing the scene tile.
            OnRequestClose(new DialogResult(ButtonResult.Cancel));
        });

        private RelayCommand m_SaveCommand;
        public RelayCommand SaveCommand => m_SaveCommand ??= new RelayCommand(() =>
        {
            bool isChanged = false;
            // The caller passes Scene.ImagePath as ViewImage, so the two differ only after an
            // upload has replaced ViewImage.
            if (ViewImage != Scene.ImagePath)
            {
                var savePath = Scene.ImagePath;
                if (string.IsNullOrEmpty(savePath))
                {
                    // With no existing image, this placeholder path only supplies a directory for
                    // the next line; no file named "temp" is written.
                    savePath = Path.Combine(FilePaths.ThreeDImportImgFoldPath, "temp" + Path.GetExtension(ViewImage));
                }
                // The copy goes into the same directory as the current image, named by a dashless
                // GUID plus the uploaded extension, so an existing image file is not overwritten.
                var targetPath = Path.Combine(Path.GetDirectoryName(savePath), Guid.NewGuid().ToString().Replace("-", "") + Path.GetExtension(ViewImage));
                File.Copy(ViewImage, targetPath, true);
                // Scene.Image gets a leading-slash relative form, "/Image/ImportImg/" plus the new
                // file name, whichever directory the file was copied into.
                Scene.Image = "/Image/ImportImg/" + Path.GetFileName(targetPath);
                isChanged = true;
            }
            if (SceneName != Scene.AnotherName)
            {
                Scene.AnotherName = SceneName;
                isChanged = true;
            }
            // UpdateOrAdd runs only when the image or the name changed; the dialog closes with OK
            // either way.
            if (isChanged)
            {
                Scene.UpdateOrAdd();
            }
            OnRequestClose(new DialogResult(ButtonResult.OK));
        });
    }
}
