/*
 * Converts one imported media file into a category-specific format with the converter from
 * iTunesConverter.getInstence, and reports progress and outcome through two events. The
 * constructor stores the file and its menu category. StartProgress asks iTunesCheckNeedConvert
 * whether the file needs conversion. If it does, ConvertMediaFiles attaches handlers to the
 * converter, builds the target path and parameters, and starts Convert. OnConvertCompleteEvent
 * detaches those handlers and raises the result event.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using calriVioTrans.Service.Entity;
using AndroidTransfer.Utilities;
using SyncLibrary.Converter.ConvertTools;
using SyncLibrary.Converter.MediaEntity;
using SyncLibrary.CommonEnum;
using AndroidTransfer.ViewModel.ControlViewModel;

namespace AndroidTransfer.ViewModel.ControlViewModel
{
    public class AndroidDataConverter : ImportViewModelBase
    {
        #region field
        /// <summary>
        /// Raised with false and the source path as both paths when no conversion runs; otherwise
        /// raised with the converter's success flag and the target path.
        /// </summary>
        public delegate void AndroidConverterResultHanlder(bool isConvert, string sourcePath, string convertPath);
        public event AndroidConverterResultHanlder AndroidConverterResultEvent;

        /// <summary>
        /// Receives progress values forwarded unchanged from the converter's process event.
        /// </summary>
        public delegate void AndroidConvertProcessHanlder(short process);
        public event AndroidConvertProcessHanlder AndroidConvertProcessEvent;

        /// <summary>
        /// Holds exactly one path, set by the constructor; every method reads only index 0.
        /// </summary>
        private string[] _importFiles = null;
        iTunesConverter mediaConv = iTunesConverter.getInstence();
        #endregion
        #region Function

        /// <summary>
        /// The category stored here decides both the need-convert check and the output extension.
        /// </summary>
        public AndroidDataConverter(string importFile , MenuItemCategory menuType)
        {
            _importFiles =new string[]{importFile};
            menuItem = menuType;
        }


        #region Start
        public void StartProgress()
        {
            if (_importFiles == null || _importFiles.Count() == 0)
                return;
            // The flag pair given to iTunesCheckNeedConvert depends on category: audio and
            // ringtones pass (false, true), videos pass (true, false), and every other category
            // passes (true, true).
            Nodes nodeType = ConvertViewEnum();
            iTunesCheckNeedConvert converCheck = null;
            if (menuItem == MenuItemCategory.Audio || menuItem == MenuItemCategory.RingTones)
                converCheck = new iTunesCheckNeedConvert(nodeType, false, true);
            else if (menuItem == MenuItemCategory.Videos)
                converCheck = new iTunesCheckNeedConvert(nodeType, true, false);
            else
                converCheck = new iTunesCheckNeedConvert(nodeType,true,true);

            // When no conversion is needed, the else branch reports false with the source path as
            // both paths, so listeners keep the file as it is.
            if (_importFiles != null && _importFiles.Length > 0 && converCheck.NeedConvert(_importFiles[0]))
            {
                if (!ConvertMediaFiles())
                {
                    if (AndroidConverterResultEvent != null)
                        AndroidConverterResultEvent(false, _importFiles[0], _importFiles[0]);
                    return;
                }
            }
            else
            {
                if (AndroidConverterResultEvent != null)
                    AndroidConverterResultEvent(false, _importFiles[0], _importFiles[0]);
            }
        }

        #region Convert
        private bool ConvertMediaFiles()
        {
            // The handlers are attached before Convert so that progress and completion raised
            // during conversion reach this object; OnConvertCompleteEvent detaches them again.
            mediaConv.iTunesConvertCompleteEvent += new iTunesConverter.iTunesConvertCompleteHandler(OnConvertCompleteEvent);
            mediaConv.iTunesCvProcessEvent += new iTunesConverter.iTunesConvertProcessEventHandler(mediaConv_iTunesCvProcessEvent);
            CheckSuspendThread();

            string targetFileName = "";
            iTunesCreateConverParameter converParameter = new iTunesCreateConverParameter();
            String converParm = "";
            if (menuItem == MenuItemCategory.RingTones)
            {
                // The output goes beside the source with only the extension replaced:
                // C:\in\tone.mp3 becomes C:\in\tone.m4a.
                targetFileName = Path.Combine(Path.GetDirectoryName(_importFiles[0]), Path.GetFileNameWithoutExtension(_importFiles[0]) + ".m4a");
                converParm = converParameter.CreateConvertParms(_importFiles[0], true, MediaTypeEnum.Music);
            }
            else if (menuItem == MenuItemCategory.Audio)
            {
                targetFileName = "";
                string extension = Path.GetExtension(_importFiles[0]);
                // This tests whether the extension occurs inside the string ".mka". For example,
                // song.mka becomes song.mp3, while song.flac becomes song.m4a.
                if (".mka".Contains(extension))
                {
                    targetFileName = Path.Combine(Path.GetDirectoryName(_importFiles[0]), Path.GetFileNameWithoutExtension(_importFiles[0]) + ".mp3");
                }
                else
                {
                    targetFileName = Path.Combine(Path.GetDirectoryName(_importFiles[0]), Path.GetFileNameWithoutExtension(_importFiles[0]) + ".m4a");
                }

                converParm = converParameter.CreateConvertParms(_importFiles[0], false, MediaTypeEnum.Music);
            }
            else if (menuItem == MenuItemCategory.Videos)
            {
                targetFileName = Path.Combine(Path.GetDirectoryName(_importFiles[0]), Path.GetFileNameWithoutExtension(_importFiles[0]) + ".mp4");
                converParm = converParameter.CreateConvertParms(_importFiles[0], false, MediaTypeEnum.Video);
            }
            // The outcome arrives later through OnConvertCompleteEvent, not through this method's
            // return value.
            mediaConv.Convert(_importFiles[0], targetFileName, converParm);

            return true;
        }

        private void mediaConv_iTunesCvProcessEvent(short process)
        {
            if (AndroidConvertProcessEvent != null)
                AndroidConvertProcessEvent(process);
        }

        private void OnConvertCompleteEvent(bool isConvertSuccess, string targetPath)
        {
            if (mediaConv != null)
            {
                // Removing a newly created delegate works because C# delegate equality compares
                // method and target. The handler attached earlier is therefore removed, and a
                // later conversion on this converter won't call back into this object.
                mediaConv.iTunesConvertCompleteEvent -= new iTunesConverter.iTunesConvertCompleteHandler(OnConvertCompleteEvent);
                mediaConv.iTunesCvProcessEvent -= new iTunesConverter.iTunesConvertProcessEventHandler(mediaConv_iTunesCvProcessEvent);
            }

            // Listeners receive the original source path alongside the path the converter reports
            // as its output.
            if (AndroidConverterResultEvent != null)
                AndroidConverterResultEvent(isConvertSuccess, _importFiles[0], targetPath);
        }
        #endregion

        #endregion
        #endregion

    }
}
