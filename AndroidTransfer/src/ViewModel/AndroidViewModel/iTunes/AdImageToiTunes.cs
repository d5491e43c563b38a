/*
 * Copies a list of Android photos into iTunes one at a time, working out an album name, file name
 * and extension for each photo before ExportToiTunesManager copies it. Byte progress goes into the
 * base class's size fields, and skipped or failed photos are recorded with ResultDataManager. A
 * skip request, or result -39, ends the loop and marks the current photo and all later ones as
 * skipped. If the iTunes check fails, every photo is recorded as failed. The finally block
 * detaches the transfer event handlers in every case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AdHttpCommLibrary.Communicate;
using AdHttpCommLibrary.Model;
using AndroidTransfer.Export;
using AndroidTransfer.Model;
using AndroidTransfer.Model.AndroidModel;
using AndroidTransfer.ViewModel.AndroidViewModel.AndroidDetailViewModel.iTunes;

namespace AndroidTransfer.ViewModel.AndroidViewModel.iTunes
{
    public class AdImageToiTunes : AdToiTunesBase
    {
        public AdImageToiTunes(BaseHttpCommunicate mediaCommunicate)
            : base(mediaCommunicate)
        {
        }

        public override void ToiTunes(MenuItemModel menuItemModel, object exportObject)
        {
            try
            {
                exportToiTunesManager = new ExportToiTunesManager(menuItemModel);
                // Any exportObject that is not a List<HttpPhotoModel> gives null, so nothing is
                // transferred.
                IList<HttpPhotoModel> dataContent = exportObject as List<HttpPhotoModel>;

                //check the itunes status
                if (exportToiTunesManager.CheckDataToiTunes())
                {
                    if (dataContent != null)
                    {
                        _totalSize = dataContent.Sum(t => t.size);

                        // One ImageAlbum instance corrects the folder-based album names for every
                        // photo in this run.
                        ImageAlbum imageAlbum = new ImageAlbum();

                        //iTunes data
                        for (int i = 0; i < dataContent.Count; i++)
                        {
                            CheckSuspendThread();
                            if (IsSkip)
                            {
                                IsSkip = false;
                                for (int k = i; k < dataContent.Count; k++)
                                {
                                    ToolsHelper.ResultData.ResultDataManager.getInstence().AddSkipToCollection(dataContent[k].name);
                                }
                                break;
                            }

                            HttpPhotoModel doc = dataContent[i];
                            _currentSize = doc.size;
                            this._exportObject = new List<HttpPhotoModel> {doc};

                            PrimaryInfo info = new PrimaryInfo();
                            info.SourcePath = doc.url;

                            // Without an albumId, the album is the url's parent folder name passed
                            // through CorectAlbumName; for example, a url ending in
                            // DCIM/Camera/a.jpg gives Camera before correction. A photo with
                            // neither albumId nor url gets no album.
                            if (string.IsNullOrEmpty(doc.albumId))
                            {
                                // create album name from url parent
                                if (!string.IsNullOrEmpty(doc.url))
                                {
                                    DirectoryInfo di = new DirectoryInfo(doc.url);
                                    info.Album = imageAlbum.CorectAlbumName(di.Parent.Name);
                                }
                            }
                            else
                            {
                                // A non-empty albumId is used as the album value exactly as it
                                // stands.
                                info.Album = doc.albumId;
                            }
                            // The name is split into two parts: "a.jpg" gives Name "a" and
                            // Extension ".jpg".
                            if (!string.IsNullOrEmpty(doc.name))
                                info.Name = Path.GetFileNameWithoutExtension(doc.name);
                            if (!string.IsNullOrEmpty(doc.name))
                            {
                                info.Extension = Path.GetExtension(doc.name);
                            }

                            int code = exportToiTunesManager.ExportMediaToiTunes(info, CopyFileToiTunes);
                            if (code != 0)
                            {
                                if (code == -39)
                                {
                                    // skip remaining ...
                                    for (int j = i; j < dataContent.Count; j++)
                                    {
                                        ToolsHelper.ResultData.ResultDataManager.getInstence().AddSkipToCollection(dataContent[j].name, "Ex_Op_NoDiskSpaceSkip_ToPCiTunes");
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
                            ToolsHelper.ResultData.ResultDataManager.getInstence().AddFailedToCollection(dataContent[i].name, "Ex_Op_InitiTuensAppFail_ToiTunes");
                        }
                }
            }
            catch (Exception ex)
            {
                ToolsHelper.SysLog.LogMessager.WriteInfo("Image toiTunes:" + ex.ToString());
            }
            finally
            {
                _mediaCommunicate.TransferProgressEvent -= MediaCommunicate_TransferProgressEvent;
                _mediaCommunicate.SingleTransferItemEvent -= MediaCommunicate_SingleTransferItemEvent;
            }
        }

        /// <summary>
        /// Every target is accepted as it is, with no format conversion.
        /// </summary>
        public override bool FileFormatConvert(Target target)
        {
            return true;
        }
    }
}
