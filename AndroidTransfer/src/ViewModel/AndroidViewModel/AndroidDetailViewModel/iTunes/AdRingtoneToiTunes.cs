/*
 * Exports phone ringtones into the iTunes library one at a time, with the same loop, skip, pause
 * and progress handling as the audio export. Both the name and the extension come from the display
 * name, and the source is the item's data field. After conversion, the result handler renames the
 * converted file to an .m4r name before adding it to the library. It also ignores a failed delete
 * of the downloaded source.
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
    public class AdRingtoneToiTunes : AdToiTunesBase
    {
        public AdRingtoneToiTunes(BaseHttpCommunicate mediaCommunicate) : base(mediaCommunicate)
        {

        }

        public override void ToiTunes(MenuItemModel menuItemModel, object exportObject)
        {
            try
            {
                exportToiTunesManager = new ExportToiTunesManager(menuItemModel);
                // Any type other than List<HttpRingtoneModel> gives null, so the loop is skipped
                // and nothing is recorded.
                IList<HttpRingtoneModel> ringtones = exportObject as List<HttpRingtoneModel>;
                if (exportToiTunesManager.CheckDataToiTunes())
                {
                    exportToiTunesManager.TransferResultEvent += exportToiTunesManager_TransferResultEvent;
                    if (ringtones != null)
                    {
                        _totalSize = ringtones.Sum(t => t.size);

                        for (int i = 0; i < ringtones.Count; i++)
                        {
                            CheckSuspendThread();
                            // The skip may be set by the user or left set by CopyFileToiTunes
                            // after the previous item's export. Either way, this ringtone and
                            // every later one is recorded as skipped.
                            if (IsSkip) //skip
                            {
                                IsSkip = false;
                                for (int j = i; j < ringtones.Count; j++)
                                {
                                    ResultDataManager.getInstence().AddSkipToCollection(ringtones[j].displayName);
                                }
                                break;
                            }
                            HttpRingtoneModel tempModel = ringtones[i];
                            _currentSize = tempModel.size;
                            _exportObject = new List<HttpRingtoneModel> { tempModel };

                            PrimaryInfo primary = new PrimaryInfo();
                            primary.SourcePath = tempModel.data;
                            primary.Artist = tempModel.artist;
                            primary.Album = tempModel.album;

                            if (!string.IsNullOrEmpty(tempModel.displayName))
                            {
                                // There is no try/catch here: if GetFileNameWithoutExtension
                                // throws, the outer catch logs the exception and ends the whole
                                // run.
                                primary.Name = Path.GetFileNameWithoutExtension(tempModel.displayName);
                            }

                            if (!string.IsNullOrEmpty(tempModel.displayName))
                            {
                                // Path.GetExtension keeps the dot: "ring.mp3" gives Name "ring"
                                // and Extension ".mp3".
                                primary.Extension = Path.GetExtension(tempModel.displayName);
                            }
                            int result = exportToiTunesManager.ExportMediaToiTunes(primary, (Source s, Target tg) => CopyFileToiTunes(s, tg));
                            if (result != 0)
                            {
                                // Only -39 ends the loop; it marks this ringtone and all later
                                // ones as skipped with the no-disk-space key.
                                if (result == -39)
                                {
                                    for (int j = i; j < ringtones.Count; j++)
                                    {
                                        ResultDataManager.getInstence().AddSkipToCollection(ringtones[j].displayName, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                                    }
                                    break;
                                }

                            }


                            // Counted whatever the result, which keeps the progress ratio moving.
                            _completeSize += _currentSize;
                        }
                    }


                }
                else
                {
                    if (ringtones != null)
                    {
                        for (int i = 0; i < ringtones.Count; i++)
                        {
                            ResultDataManager.getInstence().AddFailedToCollection(ringtones[i].displayName, "Ex_Op_InitiTuensAppFail_ToiTunes");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logging is the only handling here; items not yet reached get no result entry.
                LogMessager.WriteInfo("Ringtone toiTunes:" + ex.ToString());
            }
            finally
            {
                // Detaching the communicator handlers ends progress and item-name forwarding for
                // this instance.
                exportToiTunesManager.TransferResultEvent -= exportToiTunesManager_TransferResultEvent;
                _mediaCommunicate.TransferProgressEvent -= MediaCommunicate_TransferProgressEvent;
                _mediaCommunicate.SingleTransferItemEvent -= MediaCommunicate_SingleTransferItemEvent;
            }
        }

        public override bool FileFormatConvert(Target target)
        {
            AndroidDataConverter converterData = new AndroidDataConverter(target.FullFileName, MenuItemCategory.RingTones);
            converterData.AndroidConverterResultEvent += androidDataConverter_AndroidConverterResultEvent;
            converterData.AndroidConvertProcessEvent += androidDataConverter_AndroidConvertProcessEvent;
            // The handlers are attached only for the span of StartProgress. The return value is
            // true regardless of the conversion outcome.
            converterData.StartProgress();
            converterData.AndroidConverterResultEvent -= androidDataConverter_AndroidConverterResultEvent;
            converterData.AndroidConvertProcessEvent -= androidDataConverter_AndroidConvertProcessEvent;
            return true;
        }

        private void androidDataConverter_AndroidConverterResultEvent(bool isConvert, string sourcePath, string convertPath)
        {
            // Only a successful conversion to a different, existing path takes this branch;
            // otherwise the downloaded file is added unchanged.
            if (isConvert && File.Exists(convertPath) && !sourcePath.Equals(convertPath))
            {
                try
                {
                    // A failed delete is ignored, so the converted file is still renamed and
                    // added.
                    File.Delete(sourcePath);
                }
                catch (Exception e) { }
                FileInfo info = new FileInfo(convertPath);
                // Keeps the same folder and base name and changes only the extension: C:\t\tone.x
                // gives C:\t\tone.m4r.
                var tempPath = Path.Combine(Path.GetDirectoryName(convertPath), Path.GetFileNameWithoutExtension(convertPath) + ".m4r");
                // convertPath was checked to exist above, so this branch runs, and the name from
                // GetAvailableFilePath replaces the plain .m4r name.
                if (File.Exists(convertPath))
                {
                    string name = Path.GetFileName(ToolsHelper.Tool.Tools.GetAvailableFilePath(Path.GetDirectoryName(convertPath), Path.GetFileNameWithoutExtension(convertPath) + ".m4r"));
                    tempPath = Path.Combine(Path.GetDirectoryName(convertPath), name);

                }
                // Renames the converted file; the library then receives the moved path, not
                // convertPath.
                info.MoveTo(tempPath);
                sourcePath = tempPath;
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
            // Rounds the manager's count to the nearest int for non-negative values.
            this.successCount = (int)(successCount + 0.5);
        }
    }
}
