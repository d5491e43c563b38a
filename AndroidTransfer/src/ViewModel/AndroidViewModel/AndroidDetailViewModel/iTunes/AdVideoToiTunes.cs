/*
 * Exports phone videos into the iTunes library one at a time, following the same loop, pause,
 * skip, progress and conversion flow as the audio export. Each video's albumName is used in the
 * skip and failure records and as the library entry's artist, while the title comes from the
 * video's name. When conversion produces a different file, that file replaces the downloaded one
 * before it is added to the library.
 */
using AdHttpCommLibrary.Communicate;
using AdHttpCommLibrary.Model;
using AndroidTransfer.Export;
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel.ControlViewModel;
using ToolsHelper.ResultData;
using ToolsHelper.SysLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.iTunes
{
    public class AdVideoToiTunes : AdToiTunesBase
    {
        public AdVideoToiTunes(BaseHttpCommunicate mediaCommunicate) : base(mediaCommunicate)
        {

        }
        public override void ToiTunes(MenuItemModel menuItemModel, object exportObject)
        {
            try
            {
                exportToiTunesManager = new ExportToiTunesManager(menuItemModel);
                // Only a List<HttpVideoModel> is accepted; anything else leaves videos null, so no
                // item is processed or recorded.
                IList<HttpVideoModel> videos = exportObject as List<HttpVideoModel>;
                if (exportToiTunesManager.CheckDataToiTunes())
                {
                    exportToiTunesManager.TransferResultEvent += exportToiTunesManager_TransferResultEvent;
                    if (videos != null)
                    {
                        // Sets the denominator of the batch progress ratio that the base class
                        // computes.
                        _totalSize = videos.Sum(t => t.size);

                        for (int i = 0; i < videos.Count; i++)
                        {
                            CheckSuspendThread();
                            // The skip may be set by the user or left set by CopyFileToiTunes
                            // after the previous video. This video and all later ones are recorded
                            // as skipped under albumName, and the flag is cleared.
                            if (IsSkip) //skip
                            {
                                IsSkip = false;
                                for (int j = i; j < videos.Count; j++)
                                {
                                    ResultDataManager.getInstence().AddSkipToCollection(videos[j].albumName);

                                }
                                break;
                            }
                            HttpVideoModel tempModel = videos[i];
                            _currentSize = tempModel.size;
                            // CopyFileToiTunes exports whatever _exportObject holds, so wrapping
                            // only this video limits the download to it.
                            _exportObject = new List<HttpVideoModel> { tempModel };

                            PrimaryInfo primary = new PrimaryInfo();
                            primary.SourcePath = tempModel.url;
                            // Artist is left unset when albumName is null or empty.
                            if (!string.IsNullOrEmpty(tempModel.albumName))
                            {
                                primary.Artist = tempModel.albumName;
                            }

                            if (!string.IsNullOrEmpty(tempModel.name))
                            {
                                try
                                {
                                    // "clip.mp4" gives "clip"; if the call throws, the raw name is
                                    // kept.
                                    primary.Name = Path.GetFileNameWithoutExtension(tempModel.name);
                                }
                                catch (Exception ex) {
                                    primary.Name = tempModel.name;
                                }
                            }

                            if (!string.IsNullOrEmpty(tempModel.extension))
                            {
                                primary.Extension = tempModel.extension;
                            }
                            // The callback passed here is what ends up calling CopyFileToiTunes
                            // and then the FileFormatConvert override below.
                            int result = exportToiTunesManager.ExportMediaToiTunes(primary, (Source s, Target tg) => CopyFileToiTunes(s, tg));
                            if (result != 0)
                            {
                                // -39 ends the loop and records this video and all later ones as
                                // skipped with the no-disk-space key; any other nonzero result
                                // moves on.
                                if (result == -39)
                                {
                                    for (int j = i; j < videos.Count; j++)
                                    {
                                        ResultDataManager.getInstence().AddSkipToCollection(videos[j].albumName, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                                    }
                                    break;
                                }

                            }
                            // Added regardless of the result, so progress keeps advancing.
                            _completeSize += _currentSize;
                        }
                    }


                }
                else
                {
                    if (videos != null)
                    {
                        for (int i = 0; i < videos.Count; i++)
                        {
                            ResultDataManager.getInstence().AddFailedToCollection(videos[i].albumName, "Ex_Op_InitiTuensAppFail_ToiTunes");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Video toiTunes:" + ex.ToString());
            }
            finally
            {
                // After this, the instance stops forwarding communicator progress and item names.
                exportToiTunesManager.TransferResultEvent -= exportToiTunesManager_TransferResultEvent;
                _mediaCommunicate.TransferProgressEvent -= MediaCommunicate_TransferProgressEvent;
                _mediaCommunicate.SingleTransferItemEvent -= MediaCommunicate_SingleTransferItemEvent;
            }
        }

        public override bool FileFormatConvert(Target target)
        {
            AndroidDataConverter converterData = new AndroidDataConverter(target.FullFileName, MenuItemCategory.Videos);
            converterData.AndroidConverterResultEvent += androidDataConverter_AndroidConverterResultEvent;
            converterData.AndroidConvertProcessEvent += androidDataConverter_AndroidConvertProcessEvent;
            // The handlers are removed once StartProgress returns, so only events raised before
            // then reach them. True is returned regardless of the outcome.
            converterData.StartProgress();
            converterData.AndroidConverterResultEvent -= androidDataConverter_AndroidConverterResultEvent;
            converterData.AndroidConvertProcessEvent -= androidDataConverter_AndroidConvertProcessEvent;
            return true;
        }

        private void androidDataConverter_AndroidConverterResultEvent(bool isConvert, string sourcePath, string convertPath)
        {
            // The converted output replaces the source, which is deleted, only on success with an
            // existing file at a different path. Otherwise the downloaded file is added as is.
            if (isConvert && File.Exists(convertPath) && !sourcePath.Equals(convertPath))
            {
                File.Delete(sourcePath);
                sourcePath = convertPath;
            }
            Target target = new Target { FullFileName = sourcePath };
            exportToiTunesManager.AddFileToiTunesLib(target);
        }

        private void androidDataConverter_AndroidConvertProcessEvent(short process)
        {
            ConvertProcess(process);
        }

        private void exportToiTunesManager_TransferResultEvent(double successCount)
        {
            // Rounds to the nearest int; for example, 3.6 gives 4.
            this.successCount = (int)(successCount + 0.5);
        }
    }
}
