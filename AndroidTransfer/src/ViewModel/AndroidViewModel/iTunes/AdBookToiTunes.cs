/*
 * Copies a list of Android documents into iTunes one at a time through ExportToiTunesManager,
 * updating byte progress in the base class's size fields. Skipped and failed items are recorded
 * with ResultDataManager. A skip request, or result -39 from ExportMediaToiTunes, ends the loop
 * and records the current document and every later one as skipped. If the iTunes check fails,
 * every document is recorded as failed instead. The finally block detaches the base class's
 * transfer event handlers whether or not an exception occurred.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AdHttpCommLibrary.Communicate;
using AdHttpCommLibrary.Model;
using AndroidTransfer.Export;
using AndroidTransfer.Model;
using AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.iTunes;

namespace AndroidTransfer.ViewModel.AndroidViewModel.iTunes
{
    public class AdBookToiTunes : AdToiTunesBase
    {
        public AdBookToiTunes(BaseHttpCommunicate mediaCommunicate)
            : base(mediaCommunicate)
        {
        }

        public override void ToiTunes(MenuItemModel menuItemModel, object exportObject)
        {
            try
            {
                exportToiTunesManager = new ExportToiTunesManager(menuItemModel);
                // Any exportObject that is not a List<HttpDocumentModel> gives null, so nothing is
                // transferred or recorded.
                IList<HttpDocumentModel> dataContent = exportObject as List<HttpDocumentModel>;

                //check the itunes status
                if (exportToiTunesManager.CheckDataToiTunes())
                {
                    if (dataContent != null)
                    {
                        _totalSize = dataContent.Sum(t => t.fileSize);

                        //iTunes data
                        for (int i = 0; i < dataContent.Count; i++)
                        {
                            CheckSuspendThread();
                            if (IsSkip)
                            {
                                // The flag is cleared so that the next ToiTunes call does not stop
                                // at once.
                                IsSkip = false;
                                for (int k = i; k < dataContent.Count; k++)
                                {
                                    ToolsHelper.ResultData.ResultDataManager.getInstence().AddSkipToCollection(dataContent[k].displayName);
                                }
                                break;
                            }

                            HttpDocumentModel doc = dataContent[i];
                            _currentSize = doc.fileSize;
                            // _exportObject holds only the document currently being copied.
                            this._exportObject = new List<HttpDocumentModel> { doc };

                            PrimaryInfo info = new PrimaryInfo();
                            info.SourcePath = doc.filePath;
                            info.Artist = "";
                            info.Album = "";

                            if (!string.IsNullOrEmpty(doc.displayName))
                                info.Name = doc.displayName;
                            if (!string.IsNullOrEmpty(doc.extension))
                                info.Extension = doc.extension;

                            // CopyFileToiTunes is passed in as the copy step that
                            // ExportToiTunesManager uses for this file.
                            int code = exportToiTunesManager.ExportMediaToiTunes(info, CopyFileToiTunes);
                            if (code != 0)
                            {
                                if (code == -39)
                                {
                                    // skip remaining ...
                                    for (int j = i; j < dataContent.Count; j++)
                                    {
                                        ToolsHelper.ResultData.ResultDataManager.getInstence().AddSkipToCollection(dataContent[j].displayName, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
                                    }
                                    break;
                                }
                                // ExportMediaToiTunes has already recorded any other failure; it is not counted.
                                _completeSize += _currentSize;
                                continue;
                            }

                            _completeSize += _currentSize;

                            successCount++;
                        }
                    }
                }
                else
                {
                    if (dataContent != null)
                        for (int i = 0; i < dataContent.Count; i++)
                        {
                            ToolsHelper.ResultData.ResultDataManager.getInstence().AddFailedToCollection(dataContent[i].displayName, "Ex_Op_InitiTuensAppFail_ToiTunes");
                        }
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Book toiTunes:" + ex.ToString());
            }
            finally
            {
                _mediaCommunicate.TransferProgressEvent -= MediaCommunicate_TransferProgressEvent;
                _mediaCommunicate.SingleTransferItemEvent -= MediaCommunicate_SingleTransferItemEvent;
            }
        }
    }
}
