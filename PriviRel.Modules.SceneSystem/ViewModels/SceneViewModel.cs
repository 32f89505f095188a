/*
 * Pages the imported scenes into groups of 20. LocalScenes holds the full list from
 * Scene.GetImportList. GoToPage copies one page slice into Scenes, rebuilds PageNums for the page
 * count and, if asked, selects the matching PageNum, whose setter calls GoToPage again without
 * reselecting. Navigation, add and refresh events reload the list, and the page commands and
 * per-scene commands act on the current page.
 */
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Prism.Services.Dialogs;
using PriviRel.Core.Event;
using PriviRel.Core.Models;
using PriviRel.Core.Mvvm;
using PriviRel.Modules.SceneSystem.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace PriviRel.Modules.SceneSystem.ViewModels
{
    public class SceneViewModel : RegionViewModelBase
    {
        private const int PAGE_SIZE = 20;
        public List<Scene> LocalScenes { get; private set; } = new();
        public SceneViewModel(IRegionManager regionManager
            , IDialogService dialogService
            , IEventAggregator eventAggregator
            , IContainerExtension container)
            : base(regionManager, dialogService, eventAggregator, container)
        {
            // Both events reload the list and redraw the current page on the UI thread, with
            // updatePageNum false so the selected PageNum object is kept. A null PageNum gives
            // page 0, and Skip(-20) skips nothing, so the first page is shown.
            eventAggregator.GetEvent<SceneAddEvent>().Subscribe(s =>
            {
                UpdateLocalSceneList();
                GoToPage(PageNum?.Num ?? 0, false);
            }, ThreadOption.UIThread);

            eventAggregator.GetEvent<SceneRefreshEvent>().Subscribe(s =>
            {
                UpdateLocalSceneList();
                GoToPage(PageNum?.Num ?? 0, false);
            }, ThreadOption.UIThread);
        }

        private int m_ItemWidth = 250;

        public int ItemWidth
        {
            get { return m_ItemWidth; }
            set { SetProperty(ref m_ItemWidth, value); }
        }

        private int m_ItemHeight = 143;

        public int ItemHeight
        {
            get { return m_ItemHeight; }
            set { SetProperty(ref m_ItemHeight, value); }
        }

        private ObservableCollection<Scene> _Scenes = new();
        public ObservableCollection<Scene> Scenes => _Scenes;
        private ObservableCollection<PageNum> _PageNums = new();
        public ObservableCollection<PageNum> PageNums => _PageNums;
        /// <summary>
        /// This starts as an object outside PageNums; on navigation, GoToPage(1) swaps it for the
        /// list item with Num 1 when that page exists.
        /// </summary>
        private PageNum m_PageNum = new PageNum() { Num = 1 };
        public PageNum PageNum
        {
            get { return m_PageNum; }
            set
            {
                // A newly selected page is redrawn with updatePageNum false, so GoToPage does not
                // assign PageNum again.
                if (SetProperty(ref m_PageNum, value))
                {
                    if (value is not null)
                    {
                        GoToPage(value.Num, false);
                    }
                }
            }
        }


        private int m_Total;

        public int Total
        {
            get { return m_Total; }
            set { SetProperty(ref m_Total, value); }
        }

        private bool m_IsUseCommandFree = true;

        public bool IsUseCommandFree
        {
            get { return m_IsUseCommandFree; }
            set { SetProperty(ref m_IsUseCommandFree, value); }
        }


        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);
            UpdateLocalSceneList();
            GoToPage(1);
        }

        /// <summary>
        /// Builds the wanted pages 1..totalPage, then adds ListDiff's newList items to PageNums and
        /// removes its oldList items instead of clearing the collection.
        /// </summary>
        private void RefreshPage(int total, int totalPage)
        {
            List<PageNum> tempList = new();
            Total = total;
            for (int i = 0; i < totalPage; i++)
            {
                tempList.Add(new PageNum { Num = i + 1 });
            }
            List<PageNum> newList = new();
            List<PageNum> oldList = new();
            VZUtils.CollectionUtil.ListDiff(PageNums.ToList(), tempList, ref newList, ref oldList);
            if (newList?.Count > 0)
            {
                foreach (var item in newList)
                {
                    PageNums.Add(item);
                }
            }
            if (oldList?.Count > 0)
            {
                foreach (var item in oldList)
                {
                    PageNums.Remove(item);
                }
            }
        }

        private void GoToPage(int pageNum, bool updatePageNum = true)
        {
            Scenes.Clear();
            // Pages are 1-based: page 2 skips 20 scenes and takes the next 20, which are scenes 21
            // to 40.
            var items = LocalScenes.Skip((pageNum - 1) * PAGE_SIZE).Take(PAGE_SIZE);
            if (items != null && items.Count() > 0)
            {
                foreach (Scene item in items)
                {
                    Scenes.Add(item);
                }
            }

            // This is ceiling division: 41 scenes give 41 / 20 = 2 and remainder 1 adds a page, so
            // 3 pages; 0 scenes give 0 pages.
            var page = LocalScenes.Count / PAGE_SIZE;
            if (LocalScenes.Count % PAGE_SIZE > 0)
            {
                page++;
            }
            RefreshPage(LocalScenes.Count, page);

            // The PageNums item with this number becomes PageNum; its setter then calls GoToPage
            // once more with false, which redraws the page and stops there.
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

        /// <summary>
        /// LocalScenes is refilled in place, so the list object exposed by the property stays the
        /// same.
        /// </summary>
        private void UpdateLocalSceneList()
        {
            LocalScenes.Clear();
            var sceneList = Scene.GetImportList();
            if (sceneList?.Count > 0)
            {
                foreach (Scene item in sceneList)
                {
                    LocalScenes.Add(item);
                }
            }
        }

        private RelayCommand m_PrePageCommand;
        public RelayCommand PrePageCommand => m_PrePageCommand ??= new RelayCommand(() =>
        {
            if (PageNum is null)
            {
                return;
            }
            // From page 1, num becomes 0 and the command returns, so it never goes before the
            // first page.
            if (PageNum.Num == 0)
            {
                return;
            }
            var num = PageNum.Num;
            num--;
            if (num <= 0)
            {
                return;
            }
            GoToPage(num);
        });

        private RelayCommand m_NextPageCommand;
        public RelayCommand NextPageCommand => m_NextPageCommand ??= new RelayCommand(() =>
        {
            if (PageNum is null)
            {
                return;
            }
            if (PageNum.Num > PageNums.Count)
            {
                return;
            }
            var num = PageNum.Num;
            num++;
            // With 3 pages, page 3 gives num 4, which is more than 3, so the command returns
            // without moving.
            if (num > PageNums.Count)
            {
                return;
            }
            GoToPage(num);
        });

        private RelayCommand<Scene> m_DeleteSceneCommand;

        public RelayCommand<Scene> DeleteSceneCommand => m_DeleteSceneCommand ??= new RelayCommand<Scene>((arg) =>
        {
            if (arg is null)
            {
                return;
            }
            // After the scene's own Delete, every in-memory entry matching both Id and SavPath is
            // dropped, then the current page is redrawn.
            arg.Delete();
            LocalScenes.RemoveAll(s => s.Id == arg.Id && s.SavPath == arg.SavPath);
            GoToPage(PageNum?.Num ?? 1);
        });

        private RelayCommand<Scene> m_EditSceneCommand;

        public RelayCommand<Scene> EditSceneCommand => m_EditSceneCommand ??= new RelayCommand<Scene>((arg) =>
        {
            if (arg is null)
            {
                return;
            }
            // The scene object itself is passed, so the dialog edits it directly; SceneName and
            // ViewImage carry its current values for Save to compare against.
            var ps = new DialogParameters();
            ps.Add("Scene", arg);
            ps.Add("SceneName", arg.AnotherName);
            ps.Add("ViewImage", arg.ImagePath);
            DialogService.ShowDialog("EditSceneView", ps, result =>
            {
                if (result.Result == ButtonResult.OK)
                {
                    // Scene.Image was changed by the dialog; raising Image refreshes the tile
                    // preview.
                    arg.RaiseProperty("Image");
                }
            });
        });

        private RelayCommand<Scene> m_UseSceneCommand;

        public RelayCommand<Scene> UseSceneCommand => m_UseSceneCommand ??= new RelayCommand<Scene>((arg) =>
        {
            if (arg is null)
            {
                return;
            }

            try
            {
                // Exist is checked before Run so that a missing pak file gets its own message; any
                // exception from either call is shown as a toast with its message.
                if (!arg.Exist())
                {
                    ShowToast("场景pak文件不存在，请重新下载、导入或删除");
                    return;
                }
                arg.Run(EventAggregator);
            }
            catch (Exception ex)
            {
                ShowToast(ex.Message);
            }
        });
    }
}
