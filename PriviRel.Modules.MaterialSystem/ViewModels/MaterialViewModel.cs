/*
 * Drives the material browsing page. It loads the album list once, then fetches one page of
 * materials at a time for the selected album and sort field, and rebuilds the page-number list
 * from each response. The album, sort-field and page setters all lead into GoToPageAsync, but only
 * once the init flag is set, so assigning them during initialization starts no extra loads.
 * Commands start and pause downloads and launch a material's scene while holding busy flags.
 * Download events from the dispatcher are written onto the matching Material, and a completed
 * download is imported and counted.
 */
using Newtonsoft.Json;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;
using PriviRel.Core.API;
using PriviRel.Core.Constants;
using PriviRel.Core.Downloader;
using PriviRel.Core.Helper;
using PriviRel.Core.Models;
using PriviRel.Core.Mvvm;
using PriviRel.Core.ViewModels;
using PriviRel.Modules.MaterialSystem.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VZUtils;

namespace PriviRel.Modules.MaterialSystem.ViewModels
{
    public class MaterialViewModel : RegionViewModelBase, FileDownloadEventHandler
    {
        /// <summary>
        /// Page size is sent only with album item queries; the whole-library query passes just the
        /// page number and sort field.
        /// </summary>
        private const int PAGE_SIZE = 20;

        /// <summary>
        /// initSemp lets only one Initialiazation call load at a time; init records that loading
        /// succeeded, and it also gates the selection setters below.
        /// </summary>
        Semaphore initSemp = new Semaphore(1, 1);
        bool init = false;

        int m_ItemWidth = 250;
        int m_ItemHeight = 143;

        [JsonProperty(PropertyName = "ItemWidth")]
        public int ItemWidth
        {
            get => m_ItemWidth;
            set => Set(ref m_ItemWidth, value);
        }

        [JsonProperty(PropertyName = "ItemHeight")]
        public int ItemHeight
        {
            get => m_ItemHeight;
            set => Set(ref m_ItemHeight, value);
        }

        ObservableCollection<MaterialAlbum> _Albums = new ObservableCollection<MaterialAlbum>();
        public ObservableCollection<MaterialAlbum> Albums => _Albums;


        MaterialAlbum m_SelectedAlbum;
        [JsonProperty(PropertyName = "SelectedAlbum")]
        public MaterialAlbum SelectedAlbum
        {
            get => m_SelectedAlbum;
            set
            {
                if (Set(ref m_SelectedAlbum, value))
                {
                    if (value != null && init)
                    {
                        // A new album starts from page 1, and updatePageNum selects that entry.
                        GoToPageAsync(1, true);
                    }
                }
            }
        }

        ObservableCollection<Material> _Materials = new ObservableCollection<Material>();
        public ObservableCollection<Material> Materials => _Materials;

        ObservableCollection<PageNum> _PageNums = new ObservableCollection<PageNum>();
        public ObservableCollection<PageNum> PageNums => _PageNums;

        /// <summary>
        /// Each entry carries a string field for GetMaterialListAsync and an integer type for
        /// GetMaterialItemListAsync. No entry is preselected here, so SelectedSortField has to be
        /// assigned before a page can load.
        /// </summary>
        ObservableCollection<MaterialSortField> _MaterialSortFields = new ObservableCollection<MaterialSortField>(new List<MaterialSortField>()
        {
            new MaterialSortField("默认排序","SORT",2),
            new MaterialSortField("最新上传","CREATETIME",1),
        });
        public ObservableCollection<MaterialSortField> MaterialSortFields => _MaterialSortFields;

        MaterialSortField m_SelectedSortField;
        [JsonProperty(PropertyName = "SelectedSortField")]
        public MaterialSortField SelectedSortField
        {
            get => m_SelectedSortField;
            set
            {
                if (Set(ref m_SelectedSortField, value))
                {
                    if (value != null && init)
                    {
                        // Changing the sort reloads the current page number instead of going back
                        // to page 1.
                        GoToPageAsync(PageNum.Num, true);
                    }
                }
            }
        }

        PageNum m_PageNum = new PageNum() { Num = 1 };
        [JsonProperty(PropertyName = "PageNum")]
        public PageNum PageNum
        {
            get => m_PageNum;
            set
            {
                if (Set(ref m_PageNum, value))
                {
                    if (value != null && init)
                    {
                        // updatePageNum is false because the chosen entry is already the selected
                        // one.
                        GoToPageAsync(value.Num, false);
                    }
                }
            }
        }

        int m_Total;
        public int Total
        {
            get => m_Total;
            set => Set(ref m_Total, value);
        }

        bool m_IsDownloadCommandFree = true;
        public bool IsDownloadCommandFree
        {
            get => m_IsDownloadCommandFree;
            set => Set(ref m_IsDownloadCommandFree, value);
        }

        bool m_IsUseCommandFree = true;
        public bool IsUseCommandFree
        {
            get => m_IsUseCommandFree;
            set => Set(ref m_IsUseCommandFree, value);
        }


        public MaterialViewModel(IRegionManager regionManager, IDialogService dialogService, IEventAggregator eventAggregator, IContainerExtension container) : base(regionManager, dialogService, eventAggregator, container)
        {
            // Registers with the dispatcher so that OnFileDownloadEvent is called for download
            // events; the handler itself filters out events that do not carry a Material.
            FileDownloadEventDispatcher.Instance.AddObserver(this);
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            //加载相册列表和素材列表
            Initialiazation(); //async
            UpdateAllStatus();
        }

        private void UpdateAllStatus()
        {
            if (Materials?.Count > 0)
            {
                foreach (var item in Materials)
                {
                    item.UpdateStatus();
                }
            }
        }

        /// <summary>
        /// Loads the album list and the first page once. init is checked both before and after
        /// taking initSemp, so a caller that waited for an earlier call returns without loading a
        /// second time. If the semaphore is not obtained within 3000 ms, the call gives up before
        /// changing anything and does not release it.
        /// </summary>
        public async void Initialiazation()
        {
            if (init)
            {
                return;
            }
            bool acquired = initSemp.WaitOne(3000);
            if (init || !acquired)
            {
                return;
            }
            // The all-materials album is added first so it heads the list; on failure, the catch
            // clears it along with any server albums.
            Albums.Add(MaterialAlbum.CreateAllMaterialAlbum());
            try
            {
                try
                {
                    var dataObjAlbum = await NortaRixAPIHelper.GetMaterialAlbumListAsync("CREATETIME", true);
                    if (dataObjAlbum != null)
                    {
                        if (dataObjAlbum.List?.Count > 0)
                        {
                            foreach (var album in dataObjAlbum.List)
                            {
                                Albums.Add(album);
                            }
                        }
                    }

                    // init is still false here, so the PageNum assignment inside GoToPageAsync
                    // does not start a second load.
                    await GoToPageAsync(1, true);

                    // Set only when loading succeeds; after an exception init stays false, and the
                    // next navigation tries again with an empty album list.
                    init = true;
                }
                catch (Exception ex)
                {
                    Albums.Clear();
                    ShowToast(ex.Message);
                }
            }
            finally
            {
                try
                {
                    initSemp.Release();
                }
                catch { }
            }
        }

        /// <summary>
        /// Builds the target page list 1..TotalPage, then appends the entries in listAdd and
        /// removes those in listDelete, both filled by CollectionUtil.ListDiff against the current
        /// PageNums, instead of clearing the collection. For TotalPage 3 the target is 1, 2, 3. A
        /// null response gives 0 pages and a Total of 0.
        /// </summary>
        private void RefreshPage(DataObj<Material> dataObj)
        {
            List<PageNum> pages = new List<PageNum>();
            int totalPage = dataObj?.TotalPage ?? 0;
            Total = dataObj?.TotalRows ?? 0;
            for (int i = 0; i < totalPage; i++)
            {
                pages.Add(new PageNum() { Num = i + 1 });
            }
            var listAdd = new List<PageNum>();
            var listDelete = new List<PageNum>();
            CollectionUtil.ListDiff(PageNums.ToList(), pages, ref listAdd, ref listDelete);
            if (listAdd?.Count > 0)
            {
                foreach (var item in listAdd)
                {
                    PageNums.Add(item);
                }
            }
            if (listDelete?.Count > 0)
            {
                foreach (var item in listDelete)
                {
                    PageNums.Remove(item);
                }
            }
        }

        /// <summary>
        /// Clears Materials first, so a failed request leaves the page empty. A null SelectedAlbum,
        /// or one whose Id is "-1", queries the whole library by sort field name. Any other album
        /// queries its items by album Id, with PAGE_SIZE and the sort field's integer type.
        /// SelectedSortField is read without a null check, so a null sort field ends in the catch
        /// and shows a toast.
        /// </summary>
        private async Task GoToPageAsync(int pageNum, bool updatePageNum = true)
        {
            Materials.Clear();
            bool needSearch = false;
            if (SelectedAlbum == null || SelectedAlbum.Id == "-1")
            {
                needSearch = true;
            }
            DataObj<Material> dataObj = null;
            try
            {
                if (needSearch)
                {
                    dataObj = await PriviRel.Core.API.NortaRixAPIHelper.GetMaterialListAsync(pageNum, SelectedSortField.SortField);
                }
                else
                {
                    dataObj = await PriviRel.Core.API.NortaRixAPIHelper.GetMaterialItemListAsync(SelectedAlbum.Id, 0, pageNum, PAGE_SIZE, SelectedSortField.SortFieldType);
                }
            }
            catch (Exception ex)
            {
                dataObj = null;
                ShowToast(ex.Message);
            }

            if (dataObj != null)
            {
                if (dataObj != null)
                {
                    if (dataObj.List?.Count > 0)
                    {
                        foreach (var item in dataObj.List)
                        {
                            item.UpdateStatus();

                            if (item.FreeTrial == 1)    //值为1时，该场景为<提供试用的场景,只能创建一个>
                            {
                                if (!Scene.FreeTrialIDList.Contains(item.Id))   //试用场景ID不存在 则创建一个试用场景ID 
                                {
                                    Scene.FreeTrialIDList.Add(item.Id);
                                }
                            }
                            else if (Scene.FreeTrialIDList.Contains(item.Id))   //值不是1时，非试用场景 如果ID是试用场景 则移除该试用场景ID
                            {
                                Scene.FreeTrialIDList.Remove(item.Id);
                            }

                            Materials.Add(item);
                        }
                    }
                }
            }

            // Runs even when dataObj is null, so a failed request also empties the page list and
            // sets Total to 0.
            RefreshPage(dataObj);

            // Selects the entry whose Num equals pageNum. If none matches, for example a page
            // beyond the new total, PageNum keeps its old value.
            if (updatePageNum)
            {
                foreach (var item in PageNums)
                {
                    if (item.Num == pageNum)
                    {
                        PageNum = item;
                    }
                }
            }
        }

        #region Command

        RelayCommand m_PrePageCommand;
        public RelayCommand PrePageCommand
        {
            // Stops at page 1: from page 1, preNum becomes 0 and the command returns without
            // loading.
            get => m_PrePageCommand ?? (m_PrePageCommand = new RelayCommand(async () =>
            {
                if (PageNum == null)
                {
                    return;
                }
                if (PageNum.Num == 0)
                {
                    return;
                }
                int preNum = PageNum.Num;
                preNum--;
                if (preNum <= 0)
                {
                    return;
                }

                await GoToPageAsync(preNum);
            }));
        }

        RelayCommand m_NextPageCommand;
        public RelayCommand NextPageCommand
        {
            // The upper bound is PageNums.Count: on page 3 of 3, nextNum becomes 4, which exceeds
            // the count, so nothing loads.
            get => m_NextPageCommand ?? (m_NextPageCommand = new RelayCommand(async () =>
            {
                if (PageNum == null)
                {
                    return;
                }
                if (PageNum.Num > PageNums.Count)
                {
                    return;
                }
                int nextNum = PageNum.Num;
                nextNum++;
                if (nextNum > PageNums.Count)
                {
                    return;
                }
                await GoToPageAsync(nextNum);
            }));
        }

        RelayCommand<Material> m_StartDownloadCommand;
        public RelayCommand<Material> StartDownloadCommand
        {
            // Checks run in order: a null argument, a download FileDownloadManager already has, a
            // logged-out user or a failed disk check each return before Start. The finally
            // restores IsDownloadCommandFree on every one of these returns as well as after an
            // exception.
            get => m_StartDownloadCommand ?? (m_StartDownloadCommand = new RelayCommand<Material>(arg =>
            {
                try
                {
                    IsDownloadCommandFree = false;
                    if (arg == null)
                    {
                        return;
                    }

                    if (FileDownloadManager.Exist(arg.CreateFileDownloadItem()))
                    {
                        return;
                    }

                    if (!VMLocator.UserViewModel.IsLogin)
                    {
                        // After the login dialog, the command returns without downloading, so the
                        // user has to start the download again.
                        var result = ShowMsgDialog("登录后才能进行场景下载，请先登录", "温馨提示", "登录", "取消");
                        if (result == ButtonResult.OK)
                        {
                            DialogService.ShowDialog("LoginView");
                        }
                        return;
                    }

                    try
                    {
                        // CheckDisk reports a problem by throwing; its message is shown in a
                        // dialog and the download is not started.
                        arg.CheckDisk(FilePaths.ThreeDZipFilePath);
                    }
                    catch (Exception ex)
                    {
                        ShowMsgDialog(ex.Message, "提示", "确定", "取消");
                        return;
                    }


                    FileDownloadManager.Start(arg.CreateFileDownloadItem());
                }
                catch (Exception ex)
                {
                    ShowToast(ex.Message);
                }
                finally
                {
                    IsDownloadCommandFree = true;
                }
            }));
        }

        RelayCommand m_PerformSceneCommand;
        public RelayCommand PerformSceneCommand
        {
            get => m_PerformSceneCommand ?? (m_PerformSceneCommand = new RelayCommand(() =>
            {

            }));
        }

        RelayCommand<Material> m_PauseDownloadCommand;
        public RelayCommand<Material> PauseDownloadCommand
        {
            // A null Material returns early; the finally resets the busy flag in every case.
            get => m_PauseDownloadCommand ?? (m_PauseDownloadCommand = new RelayCommand<Material>(arg =>
            {
                IsDownloadCommandFree = false;
                try
                {
                    if (arg == null)
                    {
                        return;
                    }
                    FileDownloadManager.Pause(arg.CreateFileDownloadItem());

                    IsDownloadCommandFree = true;
                }
                finally
                {
                    IsDownloadCommandFree = true;
                }
            }));
        }

        RelayCommand<Material> m_UseCommand;
        public RelayCommand<Material> UseCommand
        {
            // Launches the material's scene only when its pak file exists on disk. Errors from Run
            // are shown with the full exception text rather than only the message.
            get => m_UseCommand ?? (m_UseCommand = new RelayCommand<Material>(arg =>
            {
                IsUseCommandFree = false;
                try
                {
                    if (arg == null)
                    {
                        return;
                    }
                    var scene = arg.CreateScene();
                    if (!FileUtil.IsFileExist(scene.PakFullPath))
                    {
                        ShowToast("该场景不存在对应的Pak文件！启动程序失败！");
                        return;
                    }
                    try
                    {
                        scene.Run(EventAggregator);
                    }
                    catch (Exception ex)
                    {
                        ShowToast(ex.ToString());
                    }
                }
                finally
                {
                    IsUseCommandFree = true;
                }
            }));
        }



        #endregion

        /// <summary>
        /// Handles download events whose item carries a Material as ExtraData. When the material is
        /// on the current page, the instance held in Materials is updated so the bound item
        /// changes. A completion for an item off the page is still processed on the ExtraData
        /// instance, so the import and the download count happen whichever page is shown.
        /// </summary>
        public void OnFileDownloadEvent(FileDownloadEventMessage e)
        {
            if (e == null)
            {
                return;
            }
            var fileDownloadItem = e.Data;
            if (fileDownloadItem == null)
            {
                return;
            }

            var material = fileDownloadItem.ExtraData as Material;
            if (material == null)
            {
                return;
            }

            var type = e.type;

            // Events for items not on the current page are ignored, except completion, which still
            // imports the material; an item on the page is looked up again by Id.
            if (Materials.Contains(material))
            {
                var filterMaterials = Materials.Where(a => a.Id == material.Id);
                if (filterMaterials != null)
                {
                    if (filterMaterials.Count() > 0)
                    {
                        material = filterMaterials.First();
                    }
                }
            }
            else if (type != FileDownloadStatus.DownloadComplated)
            {
                return;
            }
            switch (type)
            {
                case FileDownloadStatus.DownloadSchedule:
                case FileDownloadStatus.DownloadPause:
                case FileDownloadStatus.DownloadCancel:
                    {
                        // i1 is taken as the progress value and d1 as the completed amount, cast
                        // to long.
                        material.ProgressValue = e.i1;
                        material.DownloadCompleted = (long)e.d1;

                        material.DownLoadState = type;
                    }
                    break;
                case FileDownloadStatus.DownloadComplated:
                    {
                        // The material is copied into UE4 before its state is set to complete, and
                        // the server download count is incremented after that.
                        material.CopyToUE4(base.EventAggregator);

                        material.DownLoadState = type;

                        //更新下载数量
                        PriviRel.Core.API.NortaRixAPIHelper.MaterialItemDataInc(material.Id, true);
                    }
                    break;
                default:
                    {
                        // Any other status only updates the download state.
                        material.DownLoadState = type;
                    }
                    break;
            }
        }

    }
}
