/*
 * Exports phone audio items into the iTunes library one at a time and records per-item skips and
 * failures in ResultDataManager. ToiTunes builds a PrimaryInfo for each item and passes
 * ExportMediaToiTunes a callback into the base CopyFileToiTunes. That callback downloads the item
 * and then calls the FileFormatConvert override here. The converter's result handler picks the
 * converted or the original file and adds it to the library. The base size fields must be updated
 * in step with the loop for progress to be right.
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
    public class AdAudioToiTunes : AdToiTunesBase
    {
        public AdAudioToiTunes(BaseHttpCommunicate mediaCommunicate) : base(mediaCommunicate)
        {

        }

        /// <summary>
        /// exportObject must be a List&lt;HttpAudioModel&gt;; any other type gives null, and
        /// nothing is exported. If CheckDataToiTunes fails, every item is recorded as failed
        /// instead.
        /// </summary>
        public override void ToiTunes(MenuItemModel menuItemModel, object exportObject)
        {
            try
            {
                exportToiTunesManager = new ExportToiTunesManager(menuItemModel);
                IList<HttpAudioModel> audios = exportObject as List<HttpAudioModel>;
                if (exportToiTunesManager.CheckDataToiTunes())
                {
                    exportToiTunesManager.TransferResultEvent += exportToiTunesManager_TransferResultEvent;
                    if (audios != null)
                    {
                        // Progress is computed as (_completeSize + a share of _currentSize) /
                        // _totalSize, so this sum must be set before the first item.
                        _totalSize = audios.Sum(t => t.size);
                        for (int i = 0; i < audios.Count; i++)
                        {
                            CheckSuspendThread();
                            // A skip marks this item and every later one as skipped, clears the
                            // flag and ends the loop. With 5 items and the skip seen at i = 2,
                            // items 2 to 4 are recorded.
                            if (IsSkip) //skip
                            {
                                IsSkip = false;
                                for (int j = i; j < audios.Count; j++)
                                {
                                    ResultDataManager.getInstence().AddSkipToCollection(audios[j].displayName);
                                }
                                break;
                            }
                            HttpAudioModel tempModel = audios[i];
                            _currentSize = tempModel.size;
                            // CopyFileToiTunes exports whatever _exportObject holds, so a
                            // one-element list limits the download to this item.
                            _exportObject = new List<HttpAudioModel> { tempModel };

                            PrimaryInfo primary = new PrimaryInfo();
                            primary.SourcePath = tempModel.url;
                            primary.Artist = tempModel.singer;
                            primary.Album = tempModel.album;

                            if (!string.IsNullOrEmpty(tempModel.displayName))
                            {
                                try
                                {
                                    // "song.mp3" gives "song"; if the call throws, the raw display
                                    // name is used.
                                    primary.Name = Path.GetFileNameWithoutExtension(tempModel.displayName);
                                }
                                catch (Exception e)
                                {
                                    primary.Name = tempModel.displayName;
                                }
                            }

                            if (!string.IsNullOrEmpty(tempModel.extension))
                            {
                                primary.Extension = tempModel.extension;
                            }
                            int result = exportToiTunesManager.ExportMediaToiTunes(primary, (Source s, Target tg) => CopyFileToiTunes(s, tg));
                            if (result != 0)
                            {
                                // -39 is the only result that stops the loop. It records this item
                                // and all later ones as skipped with the no-disk-space key. Any
                                // other nonzero result moves on to the next item.
                                if (result == -39)
                                {
                                    for (int j = i; j < audios.Count; j++)
                                    {
                                        ResultDataManager.getInstence().AddSkipToCollection(audios[j].displayName, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                                    }
                                    break;
                                }

                            }
                            // Added even after a nonzero result, so progress still advances past
                            // the item.
                            _completeSize += _currentSize;
                        }
                    }

                }
                else
                {
                    if (audios != null)
                    {
                        for (int i = 0; i < audios.Count; i++)
                        {
                            ResultDataManager.getInstence().AddFailedToCollection(audios[i].displayName, "Ex_Op_InitiTuensAppFail_ToiTunes");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogMessager.WriteInfo("Audio toiTunes:" + ex.ToString());
            }
            finally
            {
                // After these lines the instance no longer forwards communicator progress or item
                // names, so later calls on it report neither.
                exportToiTunesManager.TransferResultEvent -= exportToiTunesManager_TransferResultEvent;
                _mediaCommunicate.TransferProgressEvent -= MediaCommunicate_TransferProgressEvent;
                _mediaCommunicate.SingleTransferItemEvent -= MediaCommunicate_SingleTransferItemEvent;
            }
        }

        public override bool FileFormatConvert(Target target)
        {
            AndroidDataConverter converterData = new AndroidDataConverter(target.FullFileName, MenuItemCategory.Audio);
            converterData.AndroidConverterResultEvent += androidDataConverter_AndroidConverterResultEvent;
            converterData.AndroidConvertProcessEvent += androidDataConverter_AndroidConvertProcessEvent;
            // The handlers are removed once StartProgress returns, so only events raised before
            // then reach them. True is returned whatever the conversion outcome.
            converterData.StartProgress();
            converterData.AndroidConverterResultEvent -= androidDataConverter_AndroidConverterResultEvent;
            converterData.AndroidConvertProcessEvent -= androidDataConverter_AndroidConvertProcessEvent;
            return true;
        }

        /// <summary>
        /// The converted file replaces the source, which is deleted, only when conversion succeeded
        /// and the output exists at a different path. Otherwise the downloaded file is added as is.
        /// </summary>
        private void androidDataConverter_AndroidConverterResultEvent(bool isConvert, string sourcePath, string convertPath)
        {
            if(isConvert && File.Exists(convertPath) && !sourcePath.Equals(convertPath))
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

        /// <summary>
        /// For non-negative counts this rounds to the nearest int: 2.5 gives 3, and 2.4 gives 2.
        /// </summary>
        private void exportToiTunesManager_TransferResultEvent(double successCount)
        {
            this.successCount = (int)(successCount + 0.5);
        }
    }
}
