/*
 * Builds the lists of menu entries, as MenuItemModel objects, for a connected device.
 * CreateMenuItems turns one IPod's DeviceInfo (OS version, device type, iOS and feature flags)
 * into an iOS list in which each entry appears only when its test passes; in create-only mode no
 * test is applied. CreateAndroidMenuItems returns a fixed list of twelve entries and marks each
 * one IsAndroidItem. Both methods form every resource key and icon path with SplicingResourceName,
 * which reuses one StringBuilder held by the instance. Folders and their items are not nested: an
 * item names its folder through ParentItemCategory, and the returned order is simply the order of
 * the Add calls.
 */
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SyncLibrary;
using SyncLibrary.IPodDevice.FileSystems;

namespace AndroidTransfer.ViewModel.ViewControlViewModel
{
    /// <summary>
    /// Apart from the builder, the class keeps no state between calls. A result depends only on the
    /// arguments and on what LanguageResManager returns for each key. Every call builds new model
    /// objects, so no call shares entries with an earlier result.
    /// </summary>
    public class DeviceMenuManager
    {
        /// <summary>
        /// Every SplicingResourceName call on this instance reuses this builder, so calls on one
        /// instance must not overlap.
        /// </summary>
        StringBuilder builder;
        /// <summary>
        /// Joins prefix and suffix with nothing in between, e.g. "MenuItem_id_" and "10" give
        /// "MenuItem_id_10". Image folders are joined the same way, so any path separator must
        /// already be part of the folder value. Each call clears the shared builder first. Earlier
        /// results stay intact because ToString returns a new string.
        /// </summary>
        string SplicingResourceName(string beginString, string name)
        {
            // The builder is created on the first call and then kept. Each later call starts from
            // the same instance instead of allocating a new one per join.
            if (builder == null)
            {
                // This runs only once per instance, because the field is never set back to null.
                builder = new StringBuilder();
            }
            else
            {
                // Clear sets Length to zero but keeps the capacity already allocated. A run of
                // joins of similar length therefore reuses the same buffer.
                builder.Clear();
            }
            // Appending a null string appends nothing. If a folder resource came back null, the
            // joined path would be just the file name, for example "music.png".
            builder.Append(beginString);
            builder.Append(name);
            return builder.ToString();
        }

        /// <summary>
        /// Only an exact DeviceType match counts, and ipod.DeviceInfo must be set. This helper is
        /// called only after the create-only short-circuit.
        /// </summary>
        bool IsIPadDevice(IPod ipod)
        {
            // This reads ipod.DeviceInfo.DeviceType directly. The only caller reaches it after the
            // create-only test has already failed, so ipod and DeviceInfo are real objects at that
            // point.
            if (ipod.DeviceInfo.DeviceType == DeviceTypeEnum.iPad)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only an exact DeviceType match counts. It gates call history and voicemail.
        /// </summary>
        bool IsIPhoneDevice(IPod ipod)
        {
            // Only DeviceType is read here; IsIosDevice is not consulted. Both callers sit inside
            // blocks that have already required IsIosDevice, so each entry gated by this helper
            // needs both facts to hold.
            if (ipod.DeviceInfo.DeviceType == DeviceTypeEnum.iPhone)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds the device menu from the device's OS version, device type and feature flags. Each
        /// entry is added only when its condition holds. In create-only mode every condition
        /// passes, so the result is the complete set of entries.
        /// </summary>
        private List<MenuItemModel> CreateProMenuItems(IPod ipod, bool isOnlyCreate)
        {
            // In create-only mode the device is never read: the version is fixed at 0.0.0 and the
            // serial at an empty string, so a null ipod is accepted there. This works only because
            // every later condition begins with "isOnlyCreate ||", which short-circuits before any
            // ipod member is touched. A new check that reads ipod ahead of that term would
            // dereference it in this mode.
            Version currentDeviceSysVersion = isOnlyCreate ? new Version(0, 0, 0) : ToolsHelper.Tool.CommonTools.ConverStringToVersion(ipod.DeviceInfo.Version);

            // Every entry built below, folders included, stores this value in SerialNo. In
            // create-only mode every entry in the returned list therefore has an empty SerialNo.
            string deviceSerialNumber = isOnlyCreate ? "" : ipod.DeviceInfo.SerialNumber;
            // The numeric ids below are appended to this prefix to form resource keys, e.g. "10"
            // gives "MenuItem_id_10".
            string resourceName = "MenuItem_id_";
            // These icon folders for the menu, detail and transfer views are read once per call.
            // Each icon path is the folder followed directly by the file name.
            string menuImagePath = LanguageResManager.GetResourceValue("DeviceViewMenuDictPath");
            // Every DetailImgPath below is this folder followed by a file name. Item entries and
            // folders alike set one.
            string detailImagePath = LanguageResManager.GetResourceValue("DeviceViewDetailMenuDictPath");
            // Every TransferImgPath below starts with this folder. The five folders and the three
            // file-system items (System, jailbreak and user storage) set no transfer image, so
            // they leave this value unused.
            string transferImgPath = LanguageResManager.GetResourceValue("DeviceViewTransferMenuDictPath");
            // The order of the Add calls that follow fixes the order of the returned list. In
            // create-only mode all 45 entries are added, 5 of them folders.
            List<MenuItemModel> collection = new List<MenuItemModel>();
            // Camera Roll and Photo Library need an iOS device on 4.0.0 or later.
            if (isOnlyCreate || ipod.DeviceInfo.IsIosDevice)
            {
                // System.Version compares Major, Minor, Build and Revision in turn, and an unset
                // part counts as -1. Suppose the converted version has only two parts, so "4.0"
                // becomes Version(4,0) with Build -1. It then ranks below 4.0.0 and fails this
                // test. The same ordering applies to every three-part threshold in this method.
                if (isOnlyCreate || currentDeviceSysVersion >= new Version("4.0.0"))
                {
                        // Camera Roll leaves IsPhotos false, while every other entry whose parent
                        // is Photos, and the Photos folder itself, set it true. Its key becomes
                        // "MenuItem_id_10", and that key is built twice: once for ResourceName and
                        // once for the lookup behind MenuItemName.
                        MenuItemModel cameraRollModel = new MenuItemModel()
                        {
                            ItemType = MenuItemType.item,
                            IsPhotos = false,
                            ParentItemCategory = MenuItemCategory.Photos,
                            SerialNo = deviceSerialNumber,
                            ItemCategory = MenuItemCategory.CameraRoll,
                            ResourceName = SplicingResourceName(resourceName, "10"),
                            MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName, "10")),
                            ImgName = "Photo_cameraroll.png",
                            ImagePath = SplicingResourceName(menuImagePath, "Photo_cameraroll.png"),
                            DetailImgName = "photo_cameraroll.png",
                            DetailImgPath = SplicingResourceName(detailImagePath, "photo_cameraroll.png"),
                            TransferImgName = "Photo_camera-roll.png",
                            TransferImgPath = SplicingResourceName(transferImgPath, "Photo_camera-roll.png"),
                            ToolBtnCategory=ToolButtonCategory.Photo,
                            InitLoadItem = true,
                            IsSwitchBtn = true,
                        };
                        collection.Add(cameraRollModel);

                    // This test is strictly greater, unlike the >= test just above. A device
                    // reporting exactly 4.0.0 gets Camera Roll but not Photo Library, while 4.0.1
                    // gets both.
                    if (isOnlyCreate || currentDeviceSysVersion > new Version("4.0.0"))
                    {
                            // Photo Library uses the same file name for its menu, detail and
                            // transfer icons. The three paths differ only in the folder joined in
                            // front of that name.
                            MenuItemModel photoLibraryModel = new MenuItemModel()
                            {
                                ParentItemCategory = MenuItemCategory.Photos,         
                                ItemType = MenuItemType.item,
                                SerialNo = deviceSerialNumber,
                                IsPhotos = true,
                                ItemCategory = MenuItemCategory.PhotoLibrary,
                                ResourceName = SplicingResourceName(resourceName, "12"),
                                MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName, "12")),
                                ImgName = "photo_library.png",
                                ImagePath = SplicingResourceName(menuImagePath, "photo_library.png"),
                                DetailImgName = "photo_library.png",
                                DetailImgPath = SplicingResourceName(detailImagePath, "photo_library.png"),
                                TransferImgName = "photo_library.png",
                                TransferImgPath = SplicingResourceName(transferImgPath, "photo_library.png"),
                                ToolBtnCategory = ToolButtonCategory.Photo,
                                InitLoadItem = true,
                                IsSwitchBtn = true,
                            };
                            // Worked case: an iOS device reporting exactly 4.0.0 leaves this block
                            // with Camera Roll only. The later Photos block still adds the folder,
                            // because its own test is >= 4.0.0, but none of its stricter children,
                            // so Camera Roll is the folder's only child.
                            collection.Add(photoLibraryModel);
                    }
                }
            }
           
            // Everything in this block needs video support. Movies and Music Videos have no
            // further check; Home Video and TV Shows add their own.
            if (isOnlyCreate || ipod.DeviceInfo.IsSupportVideo)
            {
                // Movies needs nothing beyond IsSupportVideo: no iOS flag and no version. A
                // non-iOS device that supports video still gets it. Its key is "MenuItem_id_6" and
                // its tool-button group is AudioVideo.
                MenuItemModel videoModel_3 = new MenuItemModel()
                {
                    ItemType = MenuItemType.item,
                    ItemCategory = MenuItemCategory.Movies,
                    ParentItemCategory = MenuItemCategory.Videos,
                    SerialNo = deviceSerialNumber,
                    ResourceName = SplicingResourceName(resourceName, "6"),
                    MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName, "6")),
                    ImgName = "video_movies.png",
                    ImagePath = SplicingResourceName(menuImagePath, "video_movies.png"),
                    DetailImgName = "video_movies.png",
                    DetailImgPath = SplicingResourceName(detailImagePath, "video_movies.png"),
                    TransferImgName = "video_movies.png",
                    TransferImgPath = SplicingResourceName(transferImgPath, "video_movies.png"),
                    ToolBtnCategory=ToolButtonCategory.AudioVideo,
                    InitLoadItem = true,
                    IsSwitchBtn = true,
                };
                // Worked case: a non-iOS device with video support, a converted version below
                // 7.0.0 and no TV-show flag gets Movies and Music Videos from this block and
                // nothing else.
                collection.Add(videoModel_3);

                // Home Video needs 7.0.0 or later, but it is not restricted to iOS devices.
                if (isOnlyCreate || currentDeviceSysVersion >= new Version("7.0.0"))
                {
                        // Home Video's key is "MenuItem_id_50". It uses one file name,
                        // video_homevideo.png, for all three icons, with Videos as its parent.
                        MenuItemModel homeVideo_50 = new MenuItemModel()
                        {
                            ItemType = MenuItemType.item,
                            ItemCategory = MenuItemCategory.HomeVideo,
                            SerialNo = deviceSerialNumber,
                            ParentItemCategory = MenuItemCategory.Videos,
                            ResourceName = SplicingResourceName(resourceName, "50"),
                            MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName, "50")),
                            ImgName = "video_homevideo.png",
                            ImagePath = SplicingResourceName(menuImagePath, "video_homevideo.png"),
                            DetailImgName = "video_homevideo.png",
                            DetailImgPath = SplicingResourceName(detailImagePath, "video_homevideo.png"),
                            TransferImgName = "video_homevideo.png",
                            TransferImgPath = SplicingResourceName(transferImgPath, "video_homevideo.png"),
                            ToolBtnCategory=ToolButtonCategory.AudioVideo,
                            InitLoadItem = true,
                            IsSwitchBtn = true,
                        };
                        collection.Add(homeVideo_50);
                }
                // TV Shows rest on their own feature flag, inside the video-support block.
                if (isOnlyCreate || ipod.DeviceInfo.IsSupportTVShow)
                {
                        // A device with IsSupportTVShow set but IsSupportVideo clear gets no TV
                        // Shows entry, because this test runs only inside the video-support block.
                        // The key is "MenuItem_id_7".
                        MenuItemModel tvShowVideo_7 = new MenuItemModel()
                        {
                            ItemType = MenuItemType.item,
                            ParentItemCategory = MenuItemCategory.Videos,
                            ItemCategory = MenuItemCategory.TVShows,
                            SerialNo = deviceSerialNumber,
                            ResourceName = SplicingResourceName(resourceName, "7"),
                            MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName, "7")),
                            ImgName = "video_tvshow.png",
                            ImagePath = SplicingResourceName(menuImagePath, "video_tvshow.png"),
                            DetailImgName = "video_tvshow.png",
                            DetailImgPath = SplicingResourceName(detailImagePath, "video_tvshow.png"),
                            TransferImgName = "video_tvshow.png",
                            TransferImgPath = SplicingResourceName(transferImgPath, "video_tvshow.png"),
                            ToolBtnCategory=ToolButtonCategory.AudioVideo,
                            InitLoadItem = true,
                            IsSwitchBtn = true,
                        };
                        collection.Add(tvShowVideo_7);
                }

                    // Music Videos is added whenever the outer video test passes, so it always
                    // follows Movies and whichever of Home Video and TV Shows passed. Its key is
                    // "MenuItem_id_8" and its category is MusicVideos.
                    MenuItemModel voiceMemoModel_5 = new MenuItemModel()
                    {
                        ItemType = MenuItemType.item,
                        SerialNo = deviceSerialNumber,
                        ItemCategory = MenuItemCategory.MusicVideos,
                        ParentItemCategory = MenuItemCategory.Videos, 
                        ResourceName = SplicingResourceName(resourceName, "8"),
                        MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName, "8")),
                        ImgName = "video_musicvideo.png",
                        ImagePath = SplicingResourceName(menuImagePath, "video_musicvideo.png"),
                        DetailImgName = "video_musicvideo.png",
                        DetailImgPath = SplicingResourceName(detailImagePath, "video_musicvideo.png"),
                        TransferImgName = "video_musicvideo.png",
                        TransferImgPath = SplicingResourceName(transferImgPath, "video_musicvideo.png"),
                        ToolBtnCategory=ToolButtonCategory.AudioVideo,
                        InitLoadItem = true,
                        IsSwitchBtn = true,
                    };
                    collection.Add(voiceMemoModel_5);
            }
            // This is a second video-support block. The combined photo-video entry here also needs
            // an iOS device, unlike the Movies group above.
            if (isOnlyCreate || ipod.DeviceInfo.IsSupportVideo)
            {
                if (isOnlyCreate || ipod.DeviceInfo.IsIosDevice)
                {
                    // This entry sets IsPhotos true and ToolBtnCategory Photo, yet its parent is
                    // Videos. Its key is "MenuItem_id_24". A non-iOS device with video support
                    // gets the Movies group above but never this entry.
                    MenuItemModel photoVideoModel = new MenuItemModel()
                    {
                        ItemType = MenuItemType.item,
                        ItemCategory = MenuItemCategory.PhotoVideo,
                        IsPhotos = true,
                        SerialNo = deviceSerialNumber,
                        ParentItemCategory = MenuItemCategory.Videos,
                        ResourceName = SplicingResourceName(resourceName, "24"),
                        MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName, "24")),
                        ImgName = "video_photovideo.png",
                        ImagePath = SplicingResourceName(menuImagePath, "video_photovideo.png"),
                        DetailImgName = "video_photovideo.png",
                        DetailImgPath = SplicingResourceName(detailImagePath, "video_photovideo.png"),
                        TransferImgName = "video_photovideo.png",
                        TransferImgPath = SplicingResourceName(transferImgPath, "video_photovideo.png"),
                        ToolBtnCategory=ToolButtonCategory.Photo,
                        InitLoadItem = true,
                        IsSwitchBtn = true,
                    };
                    collection.Add(photoVideoModel);
                }
            }
            // Music has no condition. It appears for every device, iOS or not, as well as in
            // create-only mode.
            MenuItemModel musicModel_1 = new MenuItemModel()
            {
                ItemType = MenuItemType.item,
                ItemCategory = MenuItemCategory.Music,
                SerialNo = deviceSerialNumber,
                ResourceName =SplicingResourceName(resourceName,"1"),
                ImgName ="music.png",
                ImagePath = SplicingResourceName(menuImagePath,"music.png"),
                DetailImgName = "audio_music.png",
                DetailImgPath = SplicingResourceName(detailImagePath,"audio_music.png"),
                MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName,"1")),
                TransferImgName = "audio_music.png",
                TransferImgPath = SplicingResourceName(transferImgPath,"audio_music.png"),
                ParentItemCategory = MenuItemCategory.Audio,
                ToolBtnCategory=ToolButtonCategory.AudioVideo,
                InitLoadItem = true,
                IsSwitchBtn = true,
            };
            // For a device with no iOS flag and no video support, nothing has been added before
            // this point, so Music is the first entry in the list.
            collection.Add(musicModel_1);

            // Podcasts depend only on IsSupportiPodcast. Unlike the Audio items around it, this
            // entry sets no ParentItemCategory, so it is not tied to the Audio folder by category.
            if (isOnlyCreate || ipod.DeviceInfo.IsSupportiPodcast)
            {
                // Podcasts set MenuDetailView to PodcastsView. Music, listed just before, sets no
                // MenuDetailView.
                MenuItemModel podCastModel_15 = new MenuItemModel()
                {
                    ItemType = MenuItemType.item,
                    SerialNo = deviceSerialNumber,
                    ItemCategory = MenuItemCategory.Podcasts,
                    MenuDetailView = ControlViewEnum.PodcastsView,
                    ResourceName =SplicingResourceName(resourceName,"15"),
                    ImgName ="podcasts.png",
                    ImagePath =SplicingResourceName(menuImagePath,"podcasts.png"),
                    DetailImgName ="podcasts.png",
                    DetailImgPath =SplicingResourceName(detailImagePath,"podcasts.png"),
                    MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName,"15")),
                    TransferImgName = "podcasts.png",
                    TransferImgPath = SplicingResourceName(transferImgPath,"podcasts.png"),
                    ToolBtnCategory=ToolButtonCategory.AudioVideo,
                    InitLoadItem = true,
                    IsSwitchBtn = true,
                };
                collection.Add(podCastModel_15);
            }

            // Audiobooks are also unconditional. IsSwitchBtn is not set here, so it keeps whatever
            // default MenuItemModel gives it.
            MenuItemModel audioBookModel_3 = new MenuItemModel()
            {
                ItemType = MenuItemType.item,
                ItemCategory = MenuItemCategory.AudioBooks,
                SerialNo = deviceSerialNumber,
                MenuDetailView = ControlViewEnum.AudioBooksView,
                ParentItemCategory = MenuItemCategory.Audio,
                ResourceName =SplicingResourceName(resourceName,"3"),
                ImgName ="audiobook.png",
                ImagePath =SplicingResourceName(menuImagePath,"audiobook.png"),
                DetailImgName ="audio_audiobook.png",
                DetailImgPath =SplicingResourceName(detailImagePath,"audio_audiobook.png"),
                MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName,"3")),
                TransferImgName = "audio_book.png",
                TransferImgPath = SplicingResourceName(transferImgPath,"audio_book.png"),
                ToolBtnCategory=ToolButtonCategory.AudioVideo,
                InitLoadItem = true,
            };
            // Audiobooks use different file names for the detail and transfer icons
            // (audio_audiobook.png and audio_book.png), while the menu icon is audiobook.png. Each
            // name is joined with its own folder.
            collection.Add(audioBookModel_3);
            
            // Contacts, messages, call history and calendar appear only for iOS devices.
            if (isOnlyCreate || ipod.DeviceInfo.IsIosDevice)
            {
                // Contacts have no version test, only the surrounding iOS test. Contacts,
                // Messages, Call History and Calendar all set AnalysisClassType to 0 explicitly,
                // set no ParentItemCategory and leave IsSwitchBtn at its default.
                MenuItemModel contactModel_20 = new MenuItemModel()
                {
                    ItemType = MenuItemType.item,
                    AnalysisClassType = 0,
                    ItemCategory = MenuItemCategory.Contacts,
                    SerialNo = deviceSerialNumber,
                    MenuDetailView = ControlViewEnum.ContactsView,
                    ResourceName =SplicingResourceName(resourceName,"20"),
                    MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName,"20")),
                    ImgName ="contact.png",
                    ImagePath =SplicingResourceName(menuImagePath,"contact.png"),
                    DetailImgName ="contact.png",
                    DetailImgPath =SplicingResourceName(detailImagePath,"contact.png"),
                    TransferImgName ="contact.png",
                    TransferImgPath =SplicingResourceName(transferImgPath,"contact.png"),
                    ToolBtnCategory=ToolButtonCategory.Information,
                    InitLoadItem = true,
                };
                // Worked case for this block: an iOS device reporting DeviceType iPad on version
                // 4.3 gets Contacts and Calendar only. Messages need 5.0.0 and call history needs
                // DeviceType iPhone.
                collection.Add(contactModel_20);

                // Messages appear from 5.0.0 on.
                if (isOnlyCreate || currentDeviceSysVersion >= new Version("5.0.0"))
                {
                        // Messages use the key "MenuItem_id_19" and MenuDetailView MessageView,
                        // grouped under ToolBtnCategory Information like the rest of this block.
                        MenuItemModel messageModel_19 = new MenuItemModel()
                        {
                            ItemType = MenuItemType.item,
                            ItemCategory = MenuItemCategory.Message,
                            AnalysisClassType = 0,
                            SerialNo = deviceSerialNumber,
                            MenuDetailView = ControlViewEnum.MessageView,
                            ResourceName = SplicingResourceName(resourceName,"19"),
                            MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName,"19")),
                            ImgName = "message.png",
                            ImagePath = SplicingResourceName(menuImagePath,"message.png"),
                            DetailImgName = "message.png",
                            DetailImgPath = SplicingResourceName(detailImagePath, "message.png"),
                            TransferImgName = "message.png",
                            TransferImgPath = SplicingResourceName(transferImgPath, "message.png"),
                            ToolBtnCategory=ToolButtonCategory.Information,
                            InitLoadItem = true,
                        };
                        collection.Add(messageModel_19);
                 }

                // Call history appears only when DeviceType is exactly iPhone. iPads and other iOS
                // device types skip it.
                if (isOnlyCreate || IsIPhoneDevice(ipod))
                {
                        // The test calls IsIPhoneDevice only when isOnlyCreate is false, so
                        // DeviceInfo.DeviceType is read only for a real device. Call history uses
                        // the key "MenuItem_id_23".
                        MenuItemModel callHistoryModel_23 = new MenuItemModel()
                        {
                            ItemType = MenuItemType.item,
                            AnalysisClassType = 0,
                            SerialNo = deviceSerialNumber,
                            ItemCategory = MenuItemCategory.CallHistory,
                            ResourceName = SplicingResourceName(resourceName,"23"),
                            MenuDetailView = ControlViewEnum.CallHistoryView,
                            MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName,"23")),
                            ImgName = "callhistory.png",
                            ImagePath = SplicingResourceName(menuImagePath,"callhistory.png"),
                            DetailImgName = "callhistory.png",
                            DetailImgPath = SplicingResourceName(detailImagePath,"callhistory.png"),
                            TransferImgName = "callhistory.png",
                            TransferImgPath = SplicingResourceName(transferImgPath, "callhistory.png"),
                            ToolBtnCategory=ToolButtonCategory.Information,
                            InitLoadItem = true,
                        };
                        collection.Add(callHistoryModel_23);
                }

                    // Calendar appears for every iOS device, whatever the version or device type.
                    MenuItemModel calendarModel_22 = new MenuItemModel()
                    {
                        ItemType = MenuItemType.item,
                        AnalysisClassType = 0,
                        ItemCategory = MenuItemCategory.Calendar,
                        SerialNo = deviceSerialNumber,
                        MenuDetailView = ControlViewEnum.CalendarView,
                        ResourceName = SplicingResourceName(resourceName, "22"),
                        MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName, "22")),
                        ImgName = "calendar.png",
                        ImagePath = SplicingResourceName(menuImagePath, "calendar.png"),
                        DetailImgName = "calendar.png",
                        DetailImgPath = SplicingResourceName(detailImagePath, "calendar.png"),
                        TransferImgName = "calendar.png",
                        TransferImgPath = SplicingResourceName(transferImgPath, "calendar.png"),
                        ToolBtnCategory=ToolButtonCategory.Information,
                        InitLoadItem = true,
                    };
                    // Calendar is always the last entry this block adds, placed after Call History
                    // whenever that entry passed.
                    collection.Add(calendarModel_22);

            }

            // Books appear only for iOS devices. This entry sets IsSwitchBtn explicitly to false.
            if (isOnlyCreate || ipod.DeviceInfo.IsIosDevice)
            {
                     // Books' key is "MenuItem_id_13" and its view is BooksView. It sits in the
                     // AudioVideo tool-button group with no ParentItemCategory, so it belongs to
                     // none of the folders.
                     MenuItemModel bookModel_13 = new MenuItemModel()
                     {
                         ItemType = MenuItemType.item,
                         AnalysisClassType = 0,
                         ItemCategory = MenuItemCategory.iBooks,
                         SerialNo = deviceSerialNumber,
                         ResourceName = SplicingResourceName(resourceName, "13"),
                         MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName, "13")),
                         MenuDetailView = ControlViewEnum.BooksView,
                         ImgName = "book.png",
                         ImagePath = SplicingResourceName(menuImagePath, "book.png"),
                         DetailImgName = "books.png",
                         DetailImgPath = SplicingResourceName(detailImagePath, "books.png"),
                         TransferImgName = "book.png",
                         TransferImgPath = SplicingResourceName(transferImgPath, "book.png"),
                         ToolBtnCategory=ToolButtonCategory.AudioVideo,
                         InitLoadItem = true,
                         IsSwitchBtn=false,
                     };
                     collection.Add(bookModel_13);
            }

                // iTunes U depends only on its feature flag, not on IsIosDevice.
                if (isOnlyCreate || ipod.DeviceInfo.IsSupportiTunesU)
                {
                        // A non-iOS device that reports IsSupportiTunesU still gets this entry.
                        // Its key is "MenuItem_id_16". The detail icon name, itunesU.png, is
                        // spelled with a different case from the menu and transfer names,
                        // iTunesU.png.
                        MenuItemModel iTunesUModel_16 = new MenuItemModel()
                        {
                            ItemType = MenuItemType.item,
                            ItemCategory = MenuItemCategory.iTunesU,
                            SerialNo = deviceSerialNumber,
                            MenuDetailView = ControlViewEnum.iTunesUView,
                            ResourceName = SplicingResourceName(resourceName,"16"),
                            MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName,"16")),
                            ImgName = "iTunesU.png",
                            ImagePath = SplicingResourceName(menuImagePath,"iTunesU.png"),
                            DetailImgName = "itunesU.png",
                            DetailImgPath = SplicingResourceName(detailImagePath,"itunesU.png"),
                            TransferImgName = "iTunesU.png",
                            TransferImgPath = SplicingResourceName(transferImgPath,"iTunesU.png"),                            
                            ToolBtnCategory=ToolButtonCategory.AudioVideo,
                            InitLoadItem = true,
                            IsSwitchBtn = true,
                        };
                        collection.Add(iTunesUModel_16);
                }

                // This folder is added unconditionally. Its children point to it through
                // ParentItemCategory = Audio, not by position: Music and Audiobooks are already in
                // the list ahead of it, and ringtones and playlists follow. Grouping therefore has
                // to go by category.
                MenuItemModel audioModel = new MenuItemModel()
                {
                    ItemType = MenuItemType.folder,
                    ItemCategory = MenuItemCategory.Audio,
                    ResourceName =SplicingResourceName(resourceName,"28"),
                    MenuItemName =LanguageResManager.GetResourceValue(SplicingResourceName(resourceName,"28")),
                    SerialNo = deviceSerialNumber,
                    ImgName ="audio_folder.png",
                    ImagePath = SplicingResourceName(menuImagePath,"audio_folder.png"),
                    DetailImgName = "audio.png",
                    DetailImgPath = SplicingResourceName(detailImagePath,"audio.png"),
                    
                    IsBtnEnabled=true,
                };
                // The Audio folder sets IsBtnEnabled and no ParentItemCategory. It sets none of
                // InitLoadItem, IsSwitchBtn, ToolBtnCategory or a transfer image, which sets it
                // apart from the items filed under it.
                collection.Add(audioModel);

                // Only the major number is tested. 9.0 and 9.3 both qualify; 8.4 does not.
                if (isOnlyCreate || currentDeviceSysVersion.Major >= 9)
                {
                        // Cloud music has no IsIosDevice test, so any device whose converted
                        // version has Major 9 or more gets it. Its parent is Audio and its key is
                        // "MenuItem_id_90".
                        MenuItemModel songModel_90 = new MenuItemModel()
                        {
                            ItemType = MenuItemType.item,
                            ItemCategory = MenuItemCategory.CloudMusic,
                            SerialNo = deviceSerialNumber,
                            ResourceName = SplicingResourceName(resourceName, "90"),
                            ImgName = "cloudmusic.png",
                            ImagePath = SplicingResourceName(menuImagePath, "cloudmusic.png"),
                            DetailImgName = "audio_cloudmusic.png",
                            DetailImgPath = SplicingResourceName(detailImagePath, "audio_cloudmusic.png"),
                            MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName, "90")),
                            TransferImgName = "audio_cloudmusic.png",
                            TransferImgPath = SplicingResourceName(transferImgPath, "audio_cloudmusic.png"),
                            ParentItemCategory = MenuItemCategory.Audio,
                            ToolBtnCategory=ToolButtonCategory.AudioVideo,
                            InitLoadItem = true,
                            IsSwitchBtn = true,
                        };
                        collection.Add(songModel_90);
                }

                // Ringtones appear only when the device flags ringtone support.
                if (isOnlyCreate || ipod.DeviceInfo.IsSupportRingtone)
                {
                        // Ringtones sit under Audio with the key "MenuItem_id_2". Unlike Music,
                        // Cloud Music and Playlists, this entry does not set IsSwitchBtn.
                        MenuItemModel ringToneModel_2 = new MenuItemModel()
                        {
                            ItemType = MenuItemType.item,
                            ItemCategory = MenuItemCategory.RingTones,
                            ParentItemCategory = MenuItemCategory.Audio,
                            SerialNo = deviceSerialNumber,
                            ResourceName = SplicingResourceName(resourceName,"2"),                 
                            MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName,"2")),
                            ImgName = "ringtones.png",
                            ImagePath = SplicingResourceName(menuImagePath,"ringtones.png"),
                            DetailImgName = "audio_ringtones.png",
                            DetailImgPath = SplicingResourceName(detailImagePath,"audio_ringtones.png"),
                            TransferImgName = "audio_ringtones.png",
                            TransferImgPath = SplicingResourceName(transferImgPath,"audio_ringtones.png"),
                            ToolBtnCategory=ToolButtonCategory.AudioVideo,
                            InitLoadItem = true,
                        };
                        collection.Add(ringToneModel_2);
                  }

                // Playlists are unconditional, like Music.
                MenuItemModel playListModel_4 = new MenuItemModel()
                {
                    ItemType = MenuItemType.item,
                    ItemCategory = MenuItemCategory.Playlists,
                    SerialNo = deviceSerialNumber,
                    MenuDetailView = ControlViewEnum.PlaylistsView,
                    ParentItemCategory = MenuItemCategory.Audio,
                    ResourceName =SplicingResourceName(resourceName,"4"),
                    MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName,"4")),
                    ImgName ="playlist.png",
                    ImagePath = SplicingResourceName(menuImagePath,"playlist.png"),
                    DetailImgName = "audio_playlist.png",
                    DetailImgPath = SplicingResourceName(detailImagePath,"audio_playlist.png"),
                    TransferImgName = "audio_playlist.png",
                    TransferImgPath = SplicingResourceName(transferImgPath,"audio_playlist.png"),
                    ToolBtnCategory=ToolButtonCategory.AudioVideo,
                    InitLoadItem = true,
                    IsSwitchBtn = true,
                };

                // Playlists are the one unconditional Audio child that also sets a MenuDetailView
                // (PlaylistsView). The Audio group in any list therefore always contains Music,
                // Audiobooks and Playlists.
                collection.Add(playListModel_4);

                // Voice memos appear for iOS devices that are not iPads. In create-only mode
                // IsIPadDevice is never called.
                if (isOnlyCreate || (!IsIPadDevice(ipod) && ipod.DeviceInfo.IsIosDevice))
                {
                        // IsIPadDevice runs before IsIosDevice is read, so DeviceType is checked
                        // first. A device that reports IsIosDevice with any DeviceType other than
                        // iPad gets Voice Memos; an iPad never does. The key is "MenuItem_id_5",
                        // and IsSwitchBtn is left unset.
                        MenuItemModel voiceMemoModel_5 = new MenuItemModel()
                        {
                            ItemType = MenuItemType.item,
                            SerialNo = deviceSerialNumber,
                            ItemCategory = MenuItemCategory.VoiceMemos,
                            ParentItemCategory = MenuItemCategory.Audio,
                            ResourceName = SplicingResourceName(resourceName,"5"),
                            MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName,"5")),
                            ImgName = "voicememo.png",
                            ImagePath = SplicingResourceName(menuImagePath,"voicememo.png"),
                            DetailImgName = "audio_voicememo.png",
                            DetailImgPath = SplicingResourceName(detailImagePath,"audio_voicememo.png"),
                            TransferImgName = "audio_voicememo.png",
                            TransferImgPath = SplicingResourceName(transferImgPath,"audio_voicememo.png"),
                            ToolBtnCategory=ToolButtonCategory.AudioVideo,
                            InitLoadItem = true
                        };
                        collection.Add(voiceMemoModel_5);
                }
                
                // This is the third IsSupportVideo test in the method. Without video support, none
                // of the Videos folder, time-lapse or slow-motion entries appear, and neither do
                // the earlier Movies group or the combined photo-video entry.
                if (isOnlyCreate || ipod.DeviceInfo.IsSupportVideo)
                {
                    // The Videos folder is added only with video support. Movies, Home Video, TV
                    // Shows and Music Videos reference it but were added earlier; time-lapse and
                    // slow-motion follow it.
                    MenuItemModel videosFolderModel_33 = new MenuItemModel()
                        {
                            ItemType = MenuItemType.folder,
                            ItemCategory = MenuItemCategory.Videos,
                            ResourceName = SplicingResourceName(resourceName, "33"),
                            MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName, "33")),
                            SerialNo = deviceSerialNumber,
                            ImgName = "video_folder.png",
                            ImagePath = SplicingResourceName(menuImagePath,"video_folder.png"),
                            DetailImgName = "video.png",
                            DetailImgPath = SplicingResourceName(detailImagePath, "video.png"),
                            
                            IsBtnEnabled=true,
                        };
                    // With video support but a converted version below 7.0.0, this folder is the
                    // last entry the block adds, and its children are only the earlier video
                    // entries that passed.
                    collection.Add(videosFolderModel_33);

                    // Time-lapse and slow-motion need 7.0.0 or later. Both are marked IsPhotos
                    // even though their parent is Videos.
                    if (isOnlyCreate || currentDeviceSysVersion >= new Version("7.0.0"))
                    {
                            // Time-lapse uses the key "MenuItem_id_48" and ToolBtnCategory Photo.
                            // The other entries parented to Videos in the Movies group use
                            // AudioVideo.
                            MenuItemModel timeLapseModel = new MenuItemModel()
                            {
                                ItemType = MenuItemType.item,
                                ItemCategory = MenuItemCategory.PhotoTimeLapse,
                                IsPhotos = true,
                                SerialNo = deviceSerialNumber,
                                ParentItemCategory = MenuItemCategory.Videos,
                                ResourceName = SplicingResourceName(resourceName, "48"),
                                MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName, "48")),
                                ImgName = "video_timelapse.png",
                                ImagePath = SplicingResourceName(menuImagePath, "video_timelapse.png"),
                                DetailImgName = "video_timelapse.png",
                                DetailImgPath = SplicingResourceName(detailImagePath, "video_timelapse.png"),
                                TransferImgName = "video_timelapse.png",
                                TransferImgPath = SplicingResourceName(transferImgPath, "video_timelapse.png"),
                                ToolBtnCategory=ToolButtonCategory.Photo,
                                InitLoadItem = true,
                                IsSwitchBtn = true,
                            };
                            collection.Add(timeLapseModel);

                            // Slow-motion shares the time-lapse test and follows it directly, so
                            // the two always appear together. Its key is "MenuItem_id_51".
                            MenuItemModel slowMovie_7 = new MenuItemModel()
                            {
                                ItemType = MenuItemType.item,
                                IsPhotos = true,
                                ItemCategory = MenuItemCategory.SlowMovie,
                                SerialNo = deviceSerialNumber,
                                ParentItemCategory = MenuItemCategory.Videos,
                                ResourceName = SplicingResourceName(resourceName, "51"),
                                MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName, "51")),
                                ImgName = "video_slomo.png",
                                ImagePath = SplicingResourceName(menuImagePath, "video_slomo.png"),
                                DetailImgName = "video_slomo.png",
                                DetailImgPath = SplicingResourceName(detailImagePath, "video_slomo.png"),
                                TransferImgName = "video_slomo.png",
                                TransferImgPath = SplicingResourceName(transferImgPath, "video_slomo.png"),
                                ToolBtnCategory=ToolButtonCategory.Photo,
                                InitLoadItem = true,
                                IsSwitchBtn = true,
                            };                    
                            collection.Add(slowMovie_7);
                    }
                }

                // The Photos folder and all its children need an iOS device on 4.0.0 or later.
                // Camera Roll and Photo Library, added near the top, are also children of this
                // folder.
                if (isOnlyCreate || ipod.DeviceInfo.IsIosDevice)
                {
                    if (isOnlyCreate || currentDeviceSysVersion >= new Version("4.0.0"))
                    {
                            // This folder's test is the same as Camera Roll's: IsIosDevice and >=
                            // 4.0.0. So whenever Camera Roll is in the list, the Photos folder is
                            // too, and the other way round.
                            MenuItemModel photosFolderModel_9 = new MenuItemModel
                            {
                                ItemType = MenuItemType.folder,
                                ItemCategory = MenuItemCategory.Photos,
                                SerialNo = deviceSerialNumber,
                                ResourceName =SplicingResourceName(resourceName,"9"),
                                MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName,"9")),
                                ImgName = "photo_folder.png",
                                ImagePath = SplicingResourceName(menuImagePath,"photo_folder.png"),
                                DetailImgName = "photo.png",
                                DetailImgPath = SplicingResourceName(detailImagePath,"photo.png"),
                                IsPhotos = true,
                                
                                IsBtnEnabled=true,
                            };

                            // Worked cases for the children below: at 4.3 only Photo Stream and My
                            // Albums are added. At exactly 7.0.0 there are nine children, all but
                            // Bursts. At 7.1 all ten are added.
                            collection.Add(photosFolderModel_9);

                            // Photo Stream needs a version strictly above 4.0.0. The shared-photos
                            // entry nested inside also needs 7.0.0 or later, so in practice it
                            // starts at 7.0.0.
                            if (isOnlyCreate || currentDeviceSysVersion > new Version("4.0.0"))
                            {
                                // Photo Stream's key is "MenuItem_id_11". ImagePath and
                                // TransferImgPath both join the capitalised name Photo_stream.png,
                                // while DetailImgPath uses photo_stream.png.
                                MenuItemModel photoStreamModel = new MenuItemModel()
                                {
                                    ItemType = MenuItemType.item,
                                    ItemCategory = MenuItemCategory.PhotoStream,
                                    ParentItemCategory = MenuItemCategory.Photos,
                                    SerialNo = deviceSerialNumber,
                                    IsPhotos = true,
                                    ResourceName = SplicingResourceName(resourceName, "11"),
                                    MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName, "11")),
                                    ImgName = "Photo_stream.png",
                                    ImagePath = SplicingResourceName(menuImagePath, "Photo_stream.png"),
                                    DetailImgName = "photo_stream.png",
                                    DetailImgPath = SplicingResourceName(detailImagePath, "photo_stream.png"),
                                    TransferImgName = "photo_stream.png",
                                    TransferImgPath = SplicingResourceName(transferImgPath, "Photo_stream.png"),
                                    ToolBtnCategory=ToolButtonCategory.Photo,
                                    InitLoadItem = true,
                                    IsSwitchBtn = true,
                                };
                                collection.Add(photoStreamModel);

                                if (isOnlyCreate || currentDeviceSysVersion >= new Version("7.0.0"))
                                {
                                    // Photo Share is reached only through the Photo Stream test,
                                    // so it never appears without Photo Stream ahead of it. Its
                                    // key is "MenuItem_id_25".
                                    MenuItemModel photoShareModel = new MenuItemModel()
                                    {
                                        ItemType = MenuItemType.item,
                                        SerialNo = deviceSerialNumber,
                                        IsPhotos = true,
                                        ItemCategory = MenuItemCategory.PhotoShare,
                                        ParentItemCategory = MenuItemCategory.Photos,
                                        ResourceName = SplicingResourceName(resourceName, "25"),
                                        MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName, "25")),
                                        ImgName = "photo_share.png",
                                        ImagePath = SplicingResourceName(menuImagePath, "photo_share.png"),
                                        DetailImgName = "photo_share.png",
                                        DetailImgPath = SplicingResourceName(detailImagePath, "photo_share.png"),
                                        TransferImgName = "photo_share.png",
                                        TransferImgPath = SplicingResourceName(transferImgPath, "photo_share.png"),
                                        ToolBtnCategory=ToolButtonCategory.Photo,
                                        InitLoadItem = true,
                                        IsSwitchBtn = true,
                                    };
                                    collection.Add(photoShareModel);
                                }
                            }
                            // My Albums repeats the Photo Stream test in its own block instead of
                            // sharing it, so in the list it comes after Photo Share. At 7.0.0 the
                            // order is folder, Photo Stream, Photo Share, My Albums.
                            if (isOnlyCreate || currentDeviceSysVersion > new Version("4.0.0"))
                            {
                                     // My Albums uses the key "MenuItem_id_26" and the same file
                                     // name, photo_albums.png, for all three icons.
                                     MenuItemModel myAlbumsModel = new MenuItemModel()
                                     {
                                         ItemType = MenuItemType.item,
                                         ItemCategory = MenuItemCategory.MyAlbums,
                                         SerialNo = deviceSerialNumber,
                                         IsPhotos = true,
                                         ParentItemCategory = MenuItemCategory.Photos,
                                         ResourceName = SplicingResourceName(resourceName, "26"),
                                         MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName, "26")),
                                         ImgName = "photo_albums.png",
                                         ImagePath = SplicingResourceName(menuImagePath, "photo_albums.png"),
                                         DetailImgName = "photo_albums.png",
                                         DetailImgPath = SplicingResourceName(detailImagePath, "photo_albums.png"),
                                         TransferImgName = "photo_albums.png",
                                         TransferImgPath = SplicingResourceName(transferImgPath, "photo_albums.png"),
                                         ToolBtnCategory=ToolButtonCategory.Photo,
                                         InitLoadItem = true,
                                         IsSwitchBtn = true,
                                     };
                                     collection.Add(myAlbumsModel);
                            }
                            // This test is strictly greater, so bursts need a version above 7.0.0,
                            // such as 7.0.1 or 7.1. The neighbouring 7.0 entries already appear at
                            // exactly 7.0.0.
                            if (isOnlyCreate || currentDeviceSysVersion > new Version("7.0.0"))
                            {
                                // Bursts use the key "MenuItem_id_47". On versions above 7.0.0
                                // they sit between My Albums and Panoramas in the list.
                                MenuItemModel burstsModel = new MenuItemModel()
                                {
                                    ItemType = MenuItemType.item,
                                    ItemCategory = MenuItemCategory.PhotoBursts,
                                    IsPhotos = true,
                                    SerialNo = deviceSerialNumber,
                                    ParentItemCategory = MenuItemCategory.Photos,
                                    ResourceName = SplicingResourceName(resourceName, "47"),
                                    MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName, "47")),
                                    ImgName = "photo_bursts.png",
                                    ImagePath = SplicingResourceName(menuImagePath, "photo_bursts.png"),
                                    DetailImgName = "photo_bursts.png",
                                    DetailImgPath = SplicingResourceName(detailImagePath, "photo_bursts.png"),
                                    TransferImgName = "photo_bursts.png",
                                    TransferImgPath = SplicingResourceName(transferImgPath, "photo_bursts.png"),
                                    ToolBtnCategory=ToolButtonCategory.Photo,
                                    InitLoadItem = true,
                                    IsSwitchBtn = true,
                                };
                                collection.Add(burstsModel);
                            }

                            // Panoramas appear from 7.0.0 on, exactly at that version included.
                            if (isOnlyCreate || currentDeviceSysVersion >= new Version("7.0.0"))
                            {
                                    // Panoramas use the key "MenuItem_id_49". The >= test here
                                    // means 7.0.0 itself qualifies, which is not the case for
                                    // Bursts just above.
                                    MenuItemModel panoramasModel = new MenuItemModel()
                                    {
                                        ItemType = MenuItemType.item,
                                        SerialNo = deviceSerialNumber,
                                        IsPhotos = true,
                                        ItemCategory = MenuItemCategory.Panoramas,
                                        ParentItemCategory = MenuItemCategory.Photos,
                                        ResourceName = SplicingResourceName(resourceName, "49"),
                                        MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName, "49")),
                                        ImgName = "photo_panoramas.png",
                                        ImagePath = SplicingResourceName(menuImagePath, "photo_panoramas.png"),
                                        DetailImgName = "photo_panoramas.png",
                                        DetailImgPath = SplicingResourceName(detailImagePath, "photo_panoramas.png"),
                                        TransferImgName = "photo_panoramas.png",
                                        TransferImgPath = SplicingResourceName(transferImgPath, "photo_panoramas.png"),
                                        ToolBtnCategory=ToolButtonCategory.Photo,
                                        InitLoadItem = true,
                                        IsSwitchBtn = true,
                                    };
                                    collection.Add(panoramasModel);
                            }

                            // Live Photo, Screenshots, Selfies, Locations and Favorites each
                            // repeat their own >= 7.0.0 test. Any one of them can move to a
                            // different threshold without affecting the rest.
                            if (isOnlyCreate || currentDeviceSysVersion >= new Version("7.0.0"))
                            {
                                // Live Photo's key is "MenuItem_id_92". This entry and the four
                                // after it set MenuItemName after the icon fields; that has no
                                // effect on the values, since each join returns its own string.
                                MenuItemModel livePhotoModel_92 = new MenuItemModel
                                {
                                    ItemType = MenuItemType.item,
                                    SerialNo = deviceSerialNumber,
                                    IsPhotos = true,
                                    ItemCategory = MenuItemCategory.LivePhoto,
                                    ParentItemCategory = MenuItemCategory.Photos,
                                    ResourceName = SplicingResourceName(resourceName, "92"),
                                    ImgName = "photo_livephoto.png",
                                    ImagePath = SplicingResourceName(menuImagePath, "photo_livephoto.png"),
                                    DetailImgName = "photo_livephoto.png",
                                    DetailImgPath = SplicingResourceName(detailImagePath, "photo_livephoto.png"),
                                    MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName, "92")),
                                    TransferImgName = "photo_livephoto.png",
                                    TransferImgPath = SplicingResourceName(transferImgPath, "photo_livephoto.png"),
                                    ToolBtnCategory=ToolButtonCategory.Photo,
                                    InitLoadItem = true,
                                    IsSwitchBtn = true,
                                };
                                collection.Add(livePhotoModel_92);
                            }
                            if (isOnlyCreate || currentDeviceSysVersion >= new Version("7.0.0"))
                            {
                                // Screenshots use the key "MenuItem_id_93" and the file name
                                // photo_screenshoot.png for all three icons.
                                MenuItemModel screenshotModel_93 = new MenuItemModel
                                {
                                    ItemType = MenuItemType.item,
                                    SerialNo = deviceSerialNumber,
                                    IsPhotos = true,
                                    ItemCategory = MenuItemCategory.Screenshot,
                                    ParentItemCategory = MenuItemCategory.Photos,
                                    ResourceName = SplicingResourceName(resourceName, "93"),
                                    ImgName = "photo_screenshoot.png",
                                    ImagePath = SplicingResourceName(menuImagePath, "photo_screenshoot.png"),
                                    DetailImgName = "photo_screenshoot.png",
                                    DetailImgPath = SplicingResourceName(detailImagePath, "photo_screenshoot.png"),
                                    MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName, "93")),
                                    TransferImgName = "photo_screenshoot.png",
                                    TransferImgPath = SplicingResourceName(transferImgPath, "photo_screenshoot.png"),
                                    ToolBtnCategory=ToolButtonCategory.Photo,
                                    InitLoadItem = true,
                                    IsSwitchBtn = true,
                                };
                                collection.Add(screenshotModel_93);
                            }
                            if (isOnlyCreate || currentDeviceSysVersion >= new Version("7.0.0"))
                            {
                                // Selfies use the key "MenuItem_id_94" and the file name
                                // photo_self.png for all three icons.
                                MenuItemModel selfiesModel = new MenuItemModel
                                {
                                    ItemType = MenuItemType.item,
                                    SerialNo = deviceSerialNumber,
                                    IsPhotos = true,
                                    ItemCategory = MenuItemCategory.Selfies,
                                    ParentItemCategory = MenuItemCategory.Photos,
                                    ResourceName = SplicingResourceName(resourceName, "94"),
                                    ImgName = "photo_self.png",
                                    ImagePath = SplicingResourceName(menuImagePath, "photo_self.png"),
                                    DetailImgName = "photo_self.png",
                                    DetailImgPath = SplicingResourceName(detailImagePath, "photo_self.png"),
                                    MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName, "94")),
                                    TransferImgName = "photo_self.png",
                                    TransferImgPath = SplicingResourceName(transferImgPath, "photo_self.png"),
                                    ToolBtnCategory=ToolButtonCategory.Photo,
                                    InitLoadItem = true,
                                    IsSwitchBtn = true,
                                };
                                collection.Add(selfiesModel);
                            }
                            if (isOnlyCreate || currentDeviceSysVersion >= new Version("7.0.0"))
                            {
                                // This entry's category is Location and its key is
                                // "MenuItem_id_95". Like every Photos child after Camera Roll, it
                                // sets IsPhotos and IsSwitchBtn.
                                MenuItemModel preModel_95 = new MenuItemModel()
                                    {
                                        ItemType = MenuItemType.item,
                                        SerialNo = deviceSerialNumber,
                                        IsPhotos = true,
                                        ItemCategory = MenuItemCategory.Location,
                                        ParentItemCategory = MenuItemCategory.Photos,
                                        ResourceName = SplicingResourceName(resourceName, "95"),
                                        ImgName = "photo_location.png",
                                        ImagePath = SplicingResourceName(menuImagePath, "photo_location.png"),
                                        DetailImgName = "photo_location.png",
                                        DetailImgPath = SplicingResourceName(detailImagePath, "photo_location.png"),
                                        MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName, "95")),
                                        TransferImgName = "photo_location.png",
                                        TransferImgPath = SplicingResourceName(transferImgPath, "photo_location.png"),
                                        ToolBtnCategory=ToolButtonCategory.Photo,
                                        InitLoadItem = true,
                                        IsSwitchBtn = true,
                                    };
                                collection.Add(preModel_95);
                            }
                            if (isOnlyCreate || currentDeviceSysVersion >= new Version("7.0.0"))
                            {
                                // Favorites use the key "MenuItem_id_96" and are the last Photos
                                // child added, so they close the Photos group whenever the version
                                // reaches 7.0.0.
                                MenuItemModel favoriteModel = new MenuItemModel
                                {
                                    ItemType = MenuItemType.item,
                                    SerialNo = deviceSerialNumber,
                                    IsPhotos = true,
                                    ItemCategory = MenuItemCategory.Favorite,
                                    ParentItemCategory = MenuItemCategory.Photos,
                                    ResourceName = SplicingResourceName(resourceName, "96"),
                                    ImgName = "photo_favorite.png",
                                    ImagePath = SplicingResourceName(menuImagePath, "photo_favorite.png"),
                                    DetailImgName = "photo_favorite.png",
                                    DetailImgPath = SplicingResourceName(detailImagePath, "photo_favorite.png"),
                                    MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName, "96")),
                                    TransferImgName = "photo_favorite.png",
                                    TransferImgPath = SplicingResourceName(transferImgPath, "photo_favorite.png"),
                                    ToolBtnCategory=ToolButtonCategory.Photo,
                                    InitLoadItem = true,
                                    IsSwitchBtn = true,
                                };
                                collection.Add(favoriteModel);
                            }
                    }
                }

                // Apps appear only for iOS devices.
                if (isOnlyCreate || ipod.DeviceInfo.IsIosDevice)
                {
                        // Apps use the key "MenuItem_id_14" and the view AppsView. Like Books,
                        // they sit in the AudioVideo tool-button group with no parent folder and
                        // leave IsSwitchBtn unset.
                        MenuItemModel appModel_14 = new MenuItemModel()
                        {
                            ItemType = MenuItemType.item,
                            AnalysisClassType = 0,
                            ItemCategory = MenuItemCategory.Apps,
                            SerialNo = deviceSerialNumber,
                            MenuDetailView = ControlViewEnum.AppsView,
                            ResourceName =SplicingResourceName(resourceName,"14"),
                            MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName,"14")),
                            ImgName = "app.png",
                            ImagePath = SplicingResourceName(menuImagePath,"app.png"),
                            DetailImgName = "apps.png",
                            DetailImgPath =SplicingResourceName(detailImagePath,"apps.png"),
                            TransferImgName ="app.png",
                            TransferImgPath = SplicingResourceName(transferImgPath,"app.png"),
                            ToolBtnCategory=ToolButtonCategory.AudioVideo,
                            InitLoadItem = true
                        };
                        collection.Add(appModel_14);
                }

                // This block covers Safari, Notes, voicemail and the whole file-system group. None
                // of these appear for a non-iOS device.
                if (isOnlyCreate || ipod.DeviceInfo.IsIosDevice)
                {
                    // Unlike the Audio, Videos and Photos folders, the Safari folder is added
                    // before its two children. It sets no ToolBtnCategory, although both children
                    // use ToolButtonCategory.Safari.
                    var safariFolderModel_38 = new MenuItemModel()
                    {
                        ItemType = MenuItemType.folder,
                        ItemCategory = MenuItemCategory.Safari,
                        ResourceName = SplicingResourceName(resourceName,"38"),
                        MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName,"38")),
                        IsBtnEnabled=true,
                        SerialNo = deviceSerialNumber,
                        ImgName = "safari_folder.png",
                        ImagePath = SplicingResourceName(menuImagePath,"safari_folder.png"),
                        DetailImgName = "safari.png",
                        DetailImgPath = SplicingResourceName(detailImagePath,"safari.png")
                    };
                    collection.Add(safariFolderModel_38);

                    // Bookmarks take Safari as their parent, use the key "MenuItem_id_21" and open
                    // BookmarksView. They set AnalysisClassType to 0, while Safari History does
                    // not set it.
                    var bookMarkModel = new MenuItemModel()
                    {
                        ItemType = MenuItemType.item,
                        AnalysisClassType = 0,
                        ItemCategory = MenuItemCategory.Bookmarks,
                        SerialNo = deviceSerialNumber,
                        ResourceName = SplicingResourceName(resourceName,"21"),
                        MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName,"21")),
                        MenuDetailView = ControlViewEnum.BookmarksView,
                        ImgName = "safari_bookmark.png",
                        ImagePath = SplicingResourceName(menuImagePath,"safari_bookmark.png"),
                        DetailImgName = "safari_bookmark.png",
                        DetailImgPath = SplicingResourceName(detailImagePath,"safari_bookmark.png"),
                        TransferImgName = "safari_bookmark.png",
                        TransferImgPath = SplicingResourceName(transferImgPath,"safari_bookmark.png"),
                        ParentItemCategory = MenuItemCategory.Safari,
                        ToolBtnCategory=ToolButtonCategory.Safari,
                        InitLoadItem = true
                    };
                    collection.Add(bookMarkModel);

                    // Safari History uses the key "MenuItem_id_37" and SafariHistoryView. Together
                    // with Bookmarks it makes up the Safari folder's two children.
                    MenuItemModel safariHistoryModel_37 = new MenuItemModel()
                    {
                        ItemType = MenuItemType.item,
                        SerialNo = deviceSerialNumber,
                        ItemCategory = MenuItemCategory.SafariHistory,
                        MenuDetailView = ControlViewEnum.SafariHistoryView,
                        ResourceName = SplicingResourceName(resourceName,"37"),
                        MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName,"37")),
                        ImgName = "safari_history.png",
                        ImagePath = SplicingResourceName(menuImagePath,"safari_history.png"),
                        DetailImgName = "safari_history.png",
                        DetailImgPath = SplicingResourceName(detailImagePath,"safari_history.png"),
                        TransferImgName = "safari_history.png",
                        TransferImgPath = SplicingResourceName(transferImgPath, "safari_history.png"),
                        ParentItemCategory = MenuItemCategory.Safari,
                        ToolBtnCategory=ToolButtonCategory.Safari,
                        InitLoadItem = true
                    };
                    collection.Add(safariHistoryModel_37);

                    // Only major numbers are compared here, and new Version("11.0.0").Major is 11.
                    // So 10.3 still gets Notes, while 11.0 and anything later do not.
                    if (isOnlyCreate || currentDeviceSysVersion.Major < new Version("11.0.0").Major)
                    {
                            // Create-only mode includes Notes, whatever the major-version rule
                            // would give. The key is "MenuItem_id_17" and the view is NotesView.
                            MenuItemModel noteModel_17 = new MenuItemModel()
                            {
                                ItemType = MenuItemType.item,
                                AnalysisClassType = 0,
                                ItemCategory = MenuItemCategory.Notes,
                                SerialNo = deviceSerialNumber,
                                ResourceName =SplicingResourceName(resourceName,"17"),
                                MenuDetailView = ControlViewEnum.NotesView,
                                MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName,"17")),
                                ImgName ="note.png",
                                ImagePath = SplicingResourceName(menuImagePath,"note.png"),
                                DetailImgName = "notes.png",
                                DetailImgPath =SplicingResourceName(detailImagePath,"notes.png"),
                                TransferImgName = "note.png",
                                TransferImgPath = SplicingResourceName(transferImgPath,"note.png"),
                                ToolBtnCategory=ToolButtonCategory.Information,
                                InitLoadItem = true
                            };
                            collection.Add(noteModel_17);
                    }
                    // Voicemail appears only when DeviceType is exactly iPhone, matching the
                    // call-history rule above.
                    if (isOnlyCreate || IsIPhoneDevice(ipod))
                    {
                            // Voicemail uses the key "MenuItem_id_27" and VoiceMailView. Its
                            // detail icon file name, vocieMail.png, differs from the menu and
                            // transfer name, voicemail.png.
                            MenuItemModel voiceMailModel_27 = new MenuItemModel()
                            {
                                ItemType = MenuItemType.item,
                                AnalysisClassType = 0,
                                SerialNo = deviceSerialNumber,
                                ItemCategory = MenuItemCategory.VoiceMail,
                                ResourceName = SplicingResourceName(resourceName,"27"),
                                MenuDetailView = ControlViewEnum.VoiceMailView,
                                MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName,"27")),
                                ImgName = "voicemail.png",
                                ImagePath = SplicingResourceName(menuImagePath,"voicemail.png"),
                                DetailImgName = "vocieMail.png",
                                DetailImgPath = SplicingResourceName(detailImagePath,"vocieMail.png"),
                                TransferImgName = "voicemail.png",
                                TransferImgPath = SplicingResourceName(transferImgPath,"voicemail.png"),
                                ToolBtnCategory=ToolButtonCategory.Information,
                                InitLoadItem = true
                            };
                            collection.Add(voiceMailModel_27);
                    }
                        // The file-system folder and its System entry are added for every iOS
                        // device, with no version or feature check.
                        MenuItemModel fileSystemFolderModel_40 = new MenuItemModel()
                        {
                            ItemType = MenuItemType.folder,
                            ItemCategory = MenuItemCategory.FileSystemFolder,
                            ResourceName = SplicingResourceName(resourceName,"40"),
                            MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName,"40")),
                            IsBtnEnabled=true,
                            SerialNo = deviceSerialNumber,
                            ImgName = "system_folder.png",
                            ImagePath = SplicingResourceName(menuImagePath,"system_folder.png"),
                            DetailImgName="fileSystem.png",
                            DetailImgPath = SplicingResourceName(detailImagePath,"fileSystem.png"),
                            ToolBtnCategory=ToolButtonCategory.FileSystem
                        };
                        // This is the only folder in the iOS list that sets ToolBtnCategory, here
                        // FileSystem. Like the Safari folder, it is added before its children.
                        collection.Add(fileSystemFolderModel_40);
                        // The System entry sits under the file-system folder and is enabled for
                        // every iOS device.
                        var systemFileSystemModel_35 = new MenuItemModel()
                        {
                            ItemType = MenuItemType.item,
                            IsBtnEnabled = true,
                            SerialNo=deviceSerialNumber,
                            ItemCategory = MenuItemCategory.System,
                            ParentItemCategory=MenuItemCategory.FileSystemFolder,
                            ResourceName = SplicingResourceName(resourceName,"35"),
                            MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName,"35")),
                            ImgName = "filesystem_system.png",
                            ImagePath = SplicingResourceName(menuImagePath,"filesystem_system.png"),
                            DetailImgName = "filesystem_system.png",
                            DetailImgPath = SplicingResourceName(detailImagePath,"filesystem_system.png"),
                            ToolBtnCategory=ToolButtonCategory.FileSystem,
                            IsSwitchBtn = true,
                        };
                        // System, and the jailbreak and user-storage items after it, set no
                        // MenuDetailView, InitLoadItem or transfer image. Each of them sets
                        // IsBtnEnabled and IsSwitchBtn explicitly.
                        collection.Add(systemFileSystemModel_35);


                        // Added only when the device reports itself as jailbroken; the other
                        // file-system entries do not depend on this.
                        if (isOnlyCreate || ipod.IsJailbreaked)
                        {
                                // This is the only condition in the method that reads a member of
                                // ipod itself instead of ipod.DeviceInfo.
                                MenuItemModel JailbreakSystemModel = new MenuItemModel()
                                {
                                    ItemType = MenuItemType.item,
                                    IsBtnEnabled = true,
                                    SerialNo = deviceSerialNumber,
                                    ItemCategory = MenuItemCategory.JailbreakSystem,
                                    ParentItemCategory = MenuItemCategory.FileSystemFolder,
                                    ResourceName = SplicingResourceName(resourceName,"41"),
                                    MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName,"41")),
                                    ImgName = "filesystem_storage.png",
                                    ImagePath = SplicingResourceName(menuImagePath,"filesystem_storage.png"),
                                    DetailImgName = "filesystem_storage.png",
                                    DetailImgPath = SplicingResourceName(detailImagePath,"filesystem_storage.png"),
                                    ToolBtnCategory=ToolButtonCategory.FileSystem,
                                    IsSwitchBtn = true,
                                };
                                collection.Add(JailbreakSystemModel);
                        }

                        if (isOnlyCreate || ipod.DeviceInfo.IsIosDevice)
                        {
                            // User storage comes after the jailbreak item, so the file-system
                            // folder has three children on a device reporting IsJailbreaked and
                            // two otherwise.
                            var userStorageModel_36 = new MenuItemModel()
                            {
                                ItemType = MenuItemType.item,
                                IsBtnEnabled = true,
                                SerialNo = deviceSerialNumber,
                                ItemCategory = MenuItemCategory.UserStorage,
                                ParentItemCategory = MenuItemCategory.FileSystemFolder,
                                ResourceName = SplicingResourceName(resourceName,"41"),
                                MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceName,"41")),
                                ImgName = "filesystem_storage.png",
                                ImagePath = SplicingResourceName(menuImagePath,"filesystem_storage.png"),
                                DetailImgName = "filesystem_storage.png",
                                DetailImgPath = SplicingResourceName(detailImagePath,"filesystem_storage.png"),
                                ToolBtnCategory=ToolButtonCategory.FileSystem,
                                IsSwitchBtn = true,
                            };
                             collection.Add(userStorageModel_36);
                        }
            }
                 // Entries appear in the order of the Add calls above, so folders do not come
                 // before their children. A new list is built on every call.
                 return collection;

        }

        /// <summary>
        /// Creates the menu items.
        /// </summary>
        /// <param name="iPod">The i pod.</param>
        /// <param name="isOnlyCreate">if set to <c>true</c> [is only create].</param>
        public List<MenuItemModel> CreateMenuItems(IPod iPod, bool isOnlyCreate=false)
        {
            // With isOnlyCreate false, iPod and its DeviceInfo must be set, since version, serial
            // and feature flags are read from them. With it true, the full unfiltered list comes
            // back with empty serial numbers and iPod is not read.
            return CreateProMenuItems(iPod, isOnlyCreate);
        }

        /// <summary>
        /// Returns a fixed list that does not depend on any device. The same twelve entries come
        /// back in the same order on every call. Resource keys are the prefix plus a name, e.g.
        /// "DM_Connect_Category_Photo".
        /// </summary>
        public List<MenuItemModel> CreateAndroidMenuItems()
        {
            // Unlike the numeric iOS ids, these suffixes are words joined straight onto the
            // prefix, e.g. "Zip" gives "DM_Connect_Category_Zip".
            string resourceNameFormat = "DM_Connect_Category_";
            // The Android entries take their icon folders from resource keys different from the
            // ones the iOS menu uses.
            string menuImagePath = LanguageResManager.GetResourceValue("MoveToiOSDeviceMenuDictPath");
            // The detail and transfer folders are read here from keys different from the iOS ones;
            // every DetailImgPath and TransferImgPath in this list is joined from them.
            string detailImagePath = LanguageResManager.GetResourceValue("MoveToiOSDetailMenuDictPath");
            string transferImgPath = LanguageResManager.GetResourceValue("MoveToiOSTransferImageDictPath1");
            // The twelve Add calls below fix the order of the returned list: photos, music,
            // movies, ringtones, contacts, messages, call history, calendar, documents, apps, APK
            // and compressed files.
            List<MenuItemModel> collection = new List<MenuItemModel>();

            // This entry's category is PhotoLibrary and it sets no MenuDetailView and no AppKey.
            // Besides the transfer flags shared with other entries, it is one of three entries,
            // with contacts and calendar, that set IsToiCloudBtn.
            MenuItemModel photoNodeModel = new MenuItemModel()
            {
                ItemType = MenuItemType.item,
                ItemCategory = MenuItemCategory.PhotoLibrary,
                ResourceName = SplicingResourceName(resourceNameFormat,"Photo"),
                MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceNameFormat,"Photo")),
                ImgName = "manager_connect_photo.png",
                ImagePath = SplicingResourceName(menuImagePath,"manager_connect_photo.png"),
                DetailImgName = "android_navphoto.png",
                DetailImgPath = SplicingResourceName(detailImagePath,"android_navphoto.png"),
                TransferImgName = "manager_photo.png",
                TransferImgPath = SplicingResourceName(transferImgPath,"manager_photo.png"),
                ToolBtnCategory=ToolButtonCategory.Photo,           
                InitLoadItem = true,
                IsSwitchBtn = true,
                IsToDeviceBtn= true,
                IsImportData=true,
                IsIOSToAndroid = true,
              
                IsAllToIOSBtn=true,
                IsToiCloudBtn=true,
            };            
            collection.Add(photoNodeModel);

            // No ToolBtnCategory is set here, so music keeps the model default. It carries two app
            // keys.
            MenuItemModel musicModel = new MenuItemModel()
            {
                ItemType = MenuItemType.item,
                ItemCategory = MenuItemCategory.Music,
                ResourceName =SplicingResourceName(resourceNameFormat,"Music"), 
                ImgName ="manager_connect_music.png",
                ImagePath = SplicingResourceName(menuImagePath,"manager_connect_music.png"),
                DetailImgName ="android_navmusic.png",
                DetailImgPath =SplicingResourceName(detailImagePath,"android_navmusic.png"),
                MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceNameFormat,"Music")),
                TransferImgName ="manager_music.png",
                TransferImgPath = SplicingResourceName(transferImgPath,"manager_music.png"),
                InitLoadItem = true,
                
                IsToDeviceBtn = true,
                IsImportData=true,
                IsIOSToAndroid = true,      
                IsSwitchBtn=true,                          
                IsAllToIOSBtn=true,
                IsToiTunesBtn=true,
                CanUninstall=true,
                AppKey="com.apple.Music",
                OtherAppKey="com.apple.mobileipod"
            };
            // Music and Movies are the only two entries that set IsToiTunesBtn. Music is also the
            // only one with OtherAppKey as well as AppKey.
            collection.Add(musicModel);

            // The suffix here is "Video" while the category is Movies, giving
            // "DM_Connect_Category_Video". Keys therefore do not follow the ItemCategory names.
            MenuItemModel moviesModel = new MenuItemModel()
            {
                ItemType = MenuItemType.item,
                ItemCategory = MenuItemCategory.Movies,
                ResourceName = SplicingResourceName(resourceNameFormat,"Video"), 
                MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceNameFormat,"Video")),
                ImgName = "manager_connect_video.png",
                ImagePath = SplicingResourceName(menuImagePath,"manager_connect_video.png"),
                DetailImgName = "android_navmovies.png",
                DetailImgPath = SplicingResourceName(detailImagePath,"android_navmovies.png"),
                TransferImgName = "manager_video.png",
                TransferImgPath = SplicingResourceName(transferImgPath,"manager_video.png"),
                ToolBtnCategory=ToolButtonCategory.AudioVideo,
                InitLoadItem = true,
                
                IsToDeviceBtn = true,
                IsImportData=true,
                IsIOSToAndroid = true,      
                IsSwitchBtn=true,                          
                IsAllToIOSBtn=true,
                IsToiTunesBtn=true,
                CanUninstall=true,
                AppKey="com.apple.videos"
                
            };
            collection.Add(moviesModel);

            // Ringtones explicitly turn off the to-device, import and all-to-iOS actions; only the
            // iOS-to-Android flag is on.
            MenuItemModel ringtoneModel = new MenuItemModel()
            {
                ItemType = MenuItemType.item,
                ItemCategory = MenuItemCategory.RingTones,
                ResourceName = SplicingResourceName(resourceNameFormat,"Ringtone"), 
                MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceNameFormat,"Ringtone")),
                ImgName = "manager_connect_ringtone.png",
                ImagePath = SplicingResourceName(menuImagePath,"manager_connect_ringtone.png"),
                DetailImgName = "android_navringtone.png",
                DetailImgPath = SplicingResourceName(detailImagePath,"android_navringtone.png"),
                TransferImgName = "manager_ringtone.png",
                TransferImgPath = SplicingResourceName(transferImgPath,"manager_ringtone.png"),
                InitLoadItem = true,
                
                IsToDeviceBtn = false,
                IsImportData=false,
                IsIOSToAndroid = true,
                IsAllToIOSBtn=false,

            };
            // Of the action flags, only InitLoadItem and IsIOSToAndroid are true here. Ringtones
            // set no ToolBtnCategory, no IsSwitchBtn and no MenuDetailView.
            collection.Add(ringtoneModel);

            // Contacts are the entry with edit, create and add-data actions all enabled, besides
            // the transfer and sync flags.
            MenuItemModel contactModel = new MenuItemModel()
            {
                ItemType = MenuItemType.item,
                ItemCategory = MenuItemCategory.Contacts,
                MenuDetailView = ControlViewEnum.ContactsView,
                ResourceName =SplicingResourceName(resourceNameFormat,"Contact"),
                MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceNameFormat,"Contact")),
                ImgName = "manager_connect_connect.png",
                ImagePath = SplicingResourceName(menuImagePath,"manager_connect_connect.png"),
                DetailImgName = "android_navcontact.png",
                DetailImgPath = SplicingResourceName(detailImagePath,"android_navcontact.png"),
                TransferImgName = "manager_connect.png",
                TransferImgPath = SplicingResourceName(transferImgPath,"manager_connect.png"),
                ToolBtnCategory=ToolButtonCategory.Information,
                IsToDeviceBtn = true,
                IsImportData=true,
                IsEditObject=true,
                IsCreateNewObject=true,
                IsAddData=true,
                IsIOSToAndroid=true,
                IsAllToIOSBtn=true,
                InitLoadItem = true,
                IsToiCloudBtn=true,
                IsSyncInfo=true,
                CanUninstall=true,
                AppKey="com.apple.MobileAddressBook"
            };
            // Contacts and Calendar are the only entries that set IsEditObject, IsCreateNewObject
            // and IsSyncInfo. Contacts also has IsAddData true, while Calendar has it false.
            collection.Add(contactModel);

            // Messages turn import off and set IsCopyDB; IsAddData is off as well.
            MenuItemModel messageModel = new MenuItemModel()
            {
                ItemType = MenuItemType.item,
                ItemCategory = MenuItemCategory.Message,
                MenuDetailView =ControlViewEnum.MessageView,
                ResourceName =SplicingResourceName(resourceNameFormat,"Message"),
                MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceNameFormat,"Message")),
                ImgName = "manager_connect_message.png",
                ImagePath = SplicingResourceName(menuImagePath,"manager_connect_message.png"),
                DetailImgName = "android_navmessage.png",
                DetailImgPath = SplicingResourceName(detailImagePath,"android_navmessage.png"),
                TransferImgName = "manager_message.png",
                TransferImgPath = SplicingResourceName(transferImgPath,"manager_message.png"),
                ToolBtnCategory=ToolButtonCategory.Information,
                InitLoadItem = true,
                IsAllToIOSBtn = true,
                IsAddData = false,
                IsToDeviceBtn = true,
                IsImportData = false,
                IsIOSToAndroid = true,
                IsCopyDB = true,
            };
            // Messages and Call History are the only entries that set IsCopyDB. Neither sets
            // CanUninstall, an AppKey or IsSwitchBtn.
            collection.Add(messageModel);

            // Call history turns import off and sets IsCopyDB, like messages.
            MenuItemModel callHistoryModel = new MenuItemModel()
            {
                ItemType = MenuItemType.item,
                ItemCategory = MenuItemCategory.CallHistory,
                MenuDetailView = ControlViewEnum.CallHistoryView,
                ResourceName = SplicingResourceName(resourceNameFormat,"CallHistory"),
                MenuItemName =LanguageResManager.GetResourceValue(SplicingResourceName(resourceNameFormat,"CallHistory")),
                ImgName = "manager_connect_call.png",
                ImagePath = SplicingResourceName(menuImagePath,"manager_connect_call.png"),
                DetailImgName = "android_navcallhistory.png",
                DetailImgPath = SplicingResourceName(detailImagePath,"android_navcallhistory.png"),
                TransferImgName = "manager_call.png",
                TransferImgPath = SplicingResourceName(transferImgPath,"manager_call.png"),
                ToolBtnCategory=ToolButtonCategory.Information,
                InitLoadItem = true,
                IsAllToIOSBtn = true,
                IsToDeviceBtn = true,
                IsImportData = false,
                IsIOSToAndroid = true,
                IsCopyDB = true,
            };
            collection.Add(callHistoryModel);

            // Calendar turns import on but add-data off, while still allowing edit and create.
            MenuItemModel calendarModel = new MenuItemModel()
            {
                ItemType = MenuItemType.item,
                ItemCategory = MenuItemCategory.Calendar,
                MenuDetailView = ControlViewEnum.CalendarView,
                ResourceName = SplicingResourceName(resourceNameFormat,"Calendar"),
                MenuItemName =LanguageResManager.GetResourceValue(SplicingResourceName(resourceNameFormat,"Calendar")),
                ImgName = "manager_connect_calendar.png",
                ImagePath =SplicingResourceName(menuImagePath,"manager_connect_calendar.png"),
                DetailImgName = "android_navcalendar.png" ,
                DetailImgPath = SplicingResourceName(detailImagePath,"android_navcalendar.png"),
                TransferImgName = "manager_calendar.png",
                TransferImgPath = SplicingResourceName(transferImgPath,"manager_calendar.png"),
                ToolBtnCategory=ToolButtonCategory.Information,
                InitLoadItem = true,
                IsToiCloudBtn=true,
                IsAllToIOSBtn = true,
                IsToDeviceBtn = true,
                IsImportData = true,
                IsAddData = false,
                IsIOSToAndroid = true,
                IsEditObject=true,
                IsCreateNewObject=true,
                CanUninstall=true,
                AppKey="com.apple.mobilecal",
                IsSyncInfo=true
            };
            // Calendar pairs CanUninstall with the AppKey "com.apple.mobilecal", as Contacts does
            // with its own key.
            collection.Add(calendarModel);

            // Documents set no ToolBtnCategory and leave IsIOSToAndroid and IsAllToIOSBtn unset.
            // They turn on to-device, switch and import, and open DocumentView.
            MenuItemModel documentModel = new MenuItemModel()
            {
                ItemType = MenuItemType.item,
                ItemCategory =MenuItemCategory.Document,
                MenuDetailView = ControlViewEnum.DocumentView,
                ResourceName = SplicingResourceName(resourceNameFormat,"Document"), 
                MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceNameFormat,"Document")),
                ImgName = "manager_connect_files.png",
                ImagePath = SplicingResourceName(menuImagePath,"manager_connect_files.png"),
                DetailImgName = "android_navdocument.png",
                DetailImgPath =SplicingResourceName(detailImagePath,"android_navdocument.png"),
                TransferImgName = "manager_files.png",
                TransferImgPath = SplicingResourceName(transferImgPath,"manager_files.png"),
                InitLoadItem = true,
                IsToDeviceBtn = true,
                IsSwitchBtn=true,
                IsImportData = true,
            };
            collection.Add(documentModel);

            // Apps turn off both import and iOS-to-Android, keeping only the to-device action.
            MenuItemModel appModel = new MenuItemModel()
            {
                ItemType = MenuItemType.item,
                ItemCategory = MenuItemCategory.Apps,
                MenuDetailView = ControlViewEnum.AppsView,
                ResourceName = SplicingResourceName(resourceNameFormat,"Apps"), 
                MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceNameFormat,"Apps")),
                ImgName = "manager_connect_app.png",
                ImagePath =SplicingResourceName(menuImagePath,"manager_connect_app.png"),
                DetailImgName = "android_navapps.png",
                DetailImgPath = SplicingResourceName(detailImagePath,"android_navapps.png"),
                TransferImgName = "manager_app.png",
                TransferImgPath = SplicingResourceName(transferImgPath,"manager_app.png"),
                ToolBtnCategory=ToolButtonCategory.AudioVideo,
                InitLoadItem = true,
                IsToDeviceBtn = true,
                IsImportData = false,
                IsIOSToAndroid = false,
            };
            collection.Add(appModel);

            // This key is written out in full instead of being joined from the prefix. Changing
            // the prefix at the top would not change this entry.
            MenuItemModel apkModel = new MenuItemModel()
            {
                ItemType = MenuItemType.item,
                ItemCategory = MenuItemCategory.Apk,
                ResourceName = "DM_Connect_Category_Apk",
                MenuItemName =LanguageResManager.GetResourceValue("DM_Connect_Category_Apk"),
                ImgName = "manager_connect_apk.png",
                ImagePath = SplicingResourceName(menuImagePath,"manager_connect_apk.png"),
                DetailImgName = "android_navapk.png",
                DetailImgPath =SplicingResourceName(detailImagePath,"android_navapk.png"),
                TransferImgName = "manager_apk.png",
                TransferImgPath = SplicingResourceName(transferImgPath,"manager_apk.png"),
                InitLoadItem = true
            };
            // APK sets no MenuDetailView, no ToolBtnCategory and no action flags besides
            // InitLoadItem.
            collection.Add(apkModel);

            // Compressed files open CompressView and turn on only the to-device and import
            // actions. The key is joined from the prefix, e.g. "DM_Connect_Category_Zip".
            MenuItemModel zipModel = new MenuItemModel()
            {
                ItemType = MenuItemType.item,
                ItemCategory = MenuItemCategory.Compressed,
                MenuDetailView = ControlViewEnum.CompressView,
                ResourceName =SplicingResourceName(resourceNameFormat,"Zip"),
                MenuItemName = LanguageResManager.GetResourceValue(SplicingResourceName(resourceNameFormat,"Zip")),
                ImgName = "manager_connect_zip.png",
                ImagePath =SplicingResourceName(menuImagePath,"manager_connect_zip.png"),
                DetailImgName = "android_navcompress.png",
                DetailImgPath = SplicingResourceName(detailImagePath,"android_navcompress.png"),
                TransferImgName = "manager_zip.png",
                TransferImgPath = SplicingResourceName(transferImgPath,"manager_zip.png"),
                InitLoadItem = true,
                IsToDeviceBtn = true,
                IsImportData=true
            };
            collection.Add(zipModel);

            // Entries are marked in a single pass after the list is built. Any entry added above
            // this loop gets the flag; one appended after it would not.
            foreach(MenuItemModel item in collection)
            {
                // The loop writes to the same model objects held in the list, so the returned
                // entries carry the flag themselves; no copies are involved.
                item.IsAndroidItem = true;
            }
            // Every call builds new models and a new list, so a change a caller makes to one
            // result does not show up in a list returned by a later call.
            return collection;
        }
    }
}
