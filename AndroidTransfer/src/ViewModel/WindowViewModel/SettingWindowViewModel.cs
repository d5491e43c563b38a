/*
 * Backs a settings window that has a General pane and a TransCoding pane, and shows one pane at a
 * time by setting their Visibility properties as opposites. Most options are groups of booleans
 * bound to radio buttons. Setting a member to true writes false into the sibling fields, and the
 * three-way groups ignore false. The constructor picks the starting pane from the device type and
 * then loads values from the SettingModel singleton, turning its string codes into booleans.
 * SaveSettingMethod turns the booleans back into the same codes and calls
 * SettingModel.SaveSettings.
 */
using AndroidTransfer.Utilities;
using ToolsHelper.Tool;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using AndroidTransfer.Model;

namespace AndroidTransfer.ViewModel.WindowViewModel
{
    /// <summary>
    /// 通用设置+ 设置界面
    /// </summary>
    public class SettingWindowViewModel : ViewModelBase
    {
        /// <summary>
        /// 通用设置Visiable
        /// </summary>
        private Visibility _isGeneralSettingVisiable;
        /// <summary>
        /// Changed only by SwitchSettingViewMethod, which sets it opposite to
        /// IsTransCodingVisiable.
        /// </summary>
        public Visibility IsGeneralSettingVisiable
        {
            get { return _isGeneralSettingVisiable; }
            set
            {
                _isGeneralSettingVisiable = value;
                this.OnPropertyChanged("IsGeneralSettingVisiable");
            }
        }
        /// <summary>
        /// 转码设置Visiable
        /// </summary>
        private Visibility _isTransCodingVisiable;
        public Visibility IsTransCodingVisiable
        {
            get { return _isTransCodingVisiable; }
            set
            {
                _isTransCodingVisiable = value;
                this.OnPropertyChanged("IsTransCodingVisiable");
            }
        }

        /// <summary>
        /// IOS选项Visiable
        /// </summary>
        private Visibility _isIOSoptionVisiable;
        /// <summary>
        /// Set only in the constructor: Visible for iOS devices and Collapsed otherwise.
        /// </summary>
        public Visibility IsIOSoptionVisiable
        {
            get { return _isIOSoptionVisiable; }
            set
            {
                _isIOSoptionVisiable = value;
                this.OnPropertyChanged("IsIOSoptionVisiable");
            }
        }

        #region 是否被选中
        /// <summary>
        /// Both checked flags are written straight to their fields in the constructor to match the
        /// starting pane.
        /// </summary>
        private bool _isGeneralRadioChecked;

        public bool IsGeneralRadioChecked
        {
            get { return _isGeneralRadioChecked; }
            set
            {
                _isGeneralRadioChecked = value;
                this.OnPropertyChanged("IsGeneralRadioChecked");
            }
        }

        private bool _isTransCodingChecked;

        public bool IsTransCodingChecked
        {
            get { return _isTransCodingChecked; }
            set
            {
                _isTransCodingChecked = value;
                this.OnPropertyChanged("IsTransCodingChecked");
            }
        }

        private bool _isExportOnlyAppToItunes;

        /// <summary>
        /// Two-option pair: setting either member, true or false, writes the opposite value into
        /// its partner's field, so exactly one is true after any set; only this property's name is
        /// raised. For example, setting this to false makes IsExportAppAndDocumentToItunes true.
        /// </summary>
        public bool IsExportOnlyAppToItunes
        {
            get { return _isExportOnlyAppToItunes; }
            set
            {
                _isExportOnlyAppToItunes = value;
                _isExportAppAndDocumentToItunes = !value;
                this.OnPropertyChanged("IsExportOnlyAppToItunes");
            }
        }

        private bool _isExportAppAndDocumentToItunes;
        public bool IsExportAppAndDocumentToItunes
        {
            get { return _isExportAppAndDocumentToItunes; }
            set
            {
                _isExportAppAndDocumentToItunes = value;
                _isExportOnlyAppToItunes = !value;
                this.OnPropertyChanged("IsExportAppAndDocumentToItunes");
            }
        }

        private bool _isExportOnlyApptoPC;
        /// <summary>
        /// Paired with IsExportAppAndDocumentToPC in the same way as the iTunes pair.
        /// </summary>
        public bool IsExportOnlyAppToPC
        {
            get { return _isExportOnlyApptoPC; }
            set
            {
                _isExportOnlyApptoPC = value;
                _isExportAppAndDocumentToPC = !value;
                this.OnPropertyChanged("IsExportOnlyAppToPC");
            }
        }

        private bool _isExportAppAndDocumentToPC;

        public bool IsExportAppAndDocumentToPC
        {
            get { return _isExportAppAndDocumentToPC; }
            set
            {
                _isExportAppAndDocumentToPC = value;
                _isExportOnlyApptoPC = !value;
                this.OnPropertyChanged("IsExportAppAndDocumentToPC");
            }
        }

        private bool _isExportOnlyAppToOtherDevice;

        /// <summary>
        /// Paired with IsExportAppAndDocumentToOtherDevice in the same way as the iTunes pair.
        /// </summary>
        public bool IsExportOnlyAppToOtherDevice
        {
            get { return _isExportOnlyAppToOtherDevice; }
            set
            {
                _isExportOnlyAppToOtherDevice = value;
                _isExportAppAndDocumentToOtherDevice = !value;
                this.OnPropertyChanged("IsExportOnlyAppToOtherDevice");
            }
        }

        private bool _isExportAppAndDocumentToOtherDevice;
        public bool IsExportAppAndDocumentToOtherDevice
        {
            get { return _isExportAppAndDocumentToOtherDevice; }
            set
            {
                _isExportAppAndDocumentToOtherDevice = value;
                _isExportOnlyAppToOtherDevice = !value;
                this.OnPropertyChanged("IsExportAppAndDocumentToOtherDevice");
            }
        }

        private bool _isImportAppDataWhenDetected;
        /// <summary>
        /// This flag and the two below stand alone: their setters touch no other field.
        /// </summary>
        public bool IsImportAppDataWhenDetected
        {
            get { return _isImportAppDataWhenDetected; }
            set
            {
                _isImportAppDataWhenDetected = value;
                this.OnPropertyChanged("IsImportAppDataWhenDetected");
            }
        }

        private bool _isUpgradeAppWhenImportTheSame;
        public bool IsUpgradeAppWhenImportTheSame
        {
            get { return _isUpgradeAppWhenImportTheSame; }
            set
            {
                _isUpgradeAppWhenImportTheSame = value;
                this.OnPropertyChanged("IsUpgradeAppWhenImportTheSame");
            }
        }

        private bool _isDowngradeAppWhenImportTheSame;
        public bool IsDowngradeAppWhenImportTheSame
        {
            get { return _isDowngradeAppWhenImportTheSame; }
            set
            {
                _isDowngradeAppWhenImportTheSame = value;
                this.OnPropertyChanged("IsDowngradeAppWhenImportTheSame");
            }
        }


        private bool _isKeepSourceDate;
        public bool IsKeepSourceDate
        {
            get { return _isKeepSourceDate; }
            set
            {
                _isKeepSourceDate = value;
                this.OnPropertyChanged("IsKeepSourceDate");
            }
        }

        private bool _isImport25secondRingTone;
        /// <summary>
        /// Three-way group with the 40-second and original-length options: a false value is ignored
        /// so that a bound control can never leave the group empty, and a true value clears both
        /// sibling fields.
        /// </summary>
        public bool IsImport25secondRingtone
        {
            get { return _isImport25secondRingTone; }
            set
            {
                if(!value)
                {
                    return;
                }
                _isImport25secondRingTone = value;
                _isImport40secondRingTone = !value;
                _isImportOriginalRingtoneLength = !value;
                this.OnPropertyChanged("IsImport40secondRingtone");
            }
        }

        private bool _isImport40secondRingTone;
        /// <summary>
        /// Same three-way rule as IsImport25secondRingtone.
        /// </summary>
        public bool IsImport40secondRingtone
        {
            get { return _isImport40secondRingTone; }
            set
            {
                if (!value)
                {
                    return;
                }
                _isImport40secondRingTone = value;
                _isImport25secondRingTone = !value;
                _isImportOriginalRingtoneLength = !value;
                this.OnPropertyChanged("IsImport40secondRingtone");
            }
        }

        private bool _isImportOriginalRingtoneLength;
        /// <summary>
        /// Same three-way rule as IsImport25secondRingtone.
        /// </summary>
        public bool IsImportOriginalRingtoneLength
        {
            get { return _isImportOriginalRingtoneLength; }
            set
            {
                if (!value)
                {
                    return;
                }
                _isImportOriginalRingtoneLength = value;
                _isImport40secondRingTone = !value;
                _isImport25secondRingTone = !value;
                this.OnPropertyChanged("IsImportOriginalRingtoneLength");
            }
        }

        private bool _isConvertImpatibleVideoToMPEG4;
        /// <summary>
        /// Three-way video group with the H246 and ignore options: false is ignored, and true
        /// clears the two sibling fields.
        /// </summary>
        public bool IsConvertImpatibleVideoToMPEG4
        {
            get { return _isConvertImpatibleVideoToMPEG4; }
            set
            {
                if(!value)
                {
                    return;
                }
                _isConvertImpatibleVideoToMPEG4 = value;
                _isConvertImpatibleVideoToH246 = !value;
                _isIgnoreVideoConvert = !value;
                this.OnPropertyChanged("IsConvertImpatibleVideoToMPEG4");
            }
        }

        private bool _isConvertImpatibleVideoToH246;
        /// <summary>
        /// Same three-way rule as IsConvertImpatibleVideoToMPEG4.
        /// </summary>
        public bool IsConvertImpatibleVideoToH246
        {
            get { return _isConvertImpatibleVideoToH246; }
            set
            {
                if(!value)
                {
                    return;
                }
                _isConvertImpatibleVideoToH246 = value;
                _isConvertImpatibleVideoToMPEG4 = !value;
                _isIgnoreVideoConvert = !value;
                this.OnPropertyChanged("IsConvertImpatibleVideoToH246");
            }
        }

        private bool _isIgnoreVideoConvert;
        /// <summary>
        /// Same three-way rule as IsConvertImpatibleVideoToMPEG4.
        /// </summary>
        public bool IsIgnoreVideoConvert
        {
            get { return _isIgnoreVideoConvert; }
            set
            {
                if(!value)
                {
                    return;
                }
                _isIgnoreVideoConvert = value;
                _isConvertImpatibleVideoToH246 = !value;
                _isConvertImpatibleVideoToMPEG4 = !value;
                this.OnPropertyChanged("IsIgnoreVideoConvert");
            }
        }


        private bool _isConvertLivePhotoToJPEG;
        /// <summary>
        /// Three-way live-photo group with the same rule; ShowSettingData and SaveSettingMethod use
        /// these fields directly and do not go through the setters.
        /// </summary>
        public bool IsConvertLivePhotoToJPEG
        {
            get { return _isConvertLivePhotoToJPEG; }
            set
            {
                if(!value)
                {
                    return;
                }
                _isConvertLivePhotoToJPEG = value;
                _isConvertLivePhotoToMOV = !value;
                _isConvertLivePhotoToGIF = !value;
                this.OnPropertyChanged("IsConvertLivePhotoToJPEG");
            }
        }

        private bool _isConvertLivePhotoToMOV;
        /// <summary>
        /// Same three-way rule as IsConvertLivePhotoToJPEG.
        /// </summary>
        public bool IsConvertLivePhotoToMOV
        {
            get { return _isConvertLivePhotoToMOV; }
            set
            {
                if(!value)
                {
                    return;
                }
                _isConvertLivePhotoToMOV = value;
                _isConvertLivePhotoToJPEG = !value;
                _isConvertLivePhotoToGIF = !value;
                this.OnPropertyChanged("IsConvertLivePhotoToMOV");
            }
        }

        private bool _isConvertLivePhotoToGIF;
        /// <summary>
        /// Same three-way rule as IsConvertLivePhotoToJPEG.
        /// </summary>
        public bool IsConvertLivePhotoToGIF
        {
            get { return _isConvertLivePhotoToGIF; }
            set
            {
                if(!value)
                {
                    return;
                }
                _isConvertLivePhotoToGIF = value;
                _isConvertLivePhotoToMOV = !value;
                _isConvertLivePhotoToJPEG = !value;
                this.OnPropertyChanged("IsConvertLivePhotoToGIF");
            }
        }


        private bool _isKeepImageOriginalSize;
        /// <summary>
        /// Two-option pair like the export pairs: false is accepted and makes
        /// IsChooseMostProperImageSize true.
        /// </summary>
        public bool IsKeepImageOriginalSize
        {
            get { return _isKeepImageOriginalSize; }
            set
            {
                _isKeepImageOriginalSize = value;
                _isChooseMostProperImageSize = !value;
                this.OnPropertyChanged("IsKeepImageOriginalSize");
            }
        }

        private bool _isChooseMostProperImageSize;
        public bool IsChooseMostProperImageSize
        {
            get { return _isChooseMostProperImageSize; }
            set
            {
                _isChooseMostProperImageSize = value;
                _isKeepImageOriginalSize = !value;
                this.OnPropertyChanged("IsChooseMostProperImageSize");
            }
        }

        private bool _isConvertImpatibleAudioToMP3;
        /// <summary>
        /// Three-way audio group with the AAC and ignore options: false is ignored, and true clears
        /// the two sibling fields.
        /// </summary>
        public bool IsConvertImpatibleAudioToMP3
        {
            get { return _isConvertImpatibleAudioToMP3; }
            set
            {
                if(!value)
                {
                    return;
                }
                _isConvertImpatibleAudioToMP3 = value;
                _isConvertImpatibleAudioToAAC = !value;
                _isIgnoreAudioConvert = !value;
                this.OnPropertyChanged("IsConvertImpatibleAudioToMP3");
            }
        }


        private bool _isConvertImpatibleAudioToAAC;
        /// <summary>
        /// Same three-way rule as IsConvertImpatibleAudioToMP3.
        /// </summary>
        public bool IsConvertImpatibleAudioToAAC
        {
            get { return _isConvertImpatibleAudioToAAC; }
            set
            {
                if(!value)
                {
                    return;
                }
                _isConvertImpatibleAudioToAAC = value;
                _isConvertImpatibleAudioToMP3 = !value;
                _isIgnoreAudioConvert = !value;
                this.OnPropertyChanged("IsConvertImpatibleAudioToAAC");
            }
        }

        private bool _isIgnoreAudioConvert;
        /// <summary>
        /// Same three-way rule as IsConvertImpatibleAudioToMP3.
        /// </summary>
        public bool IsIgnoreAudioConvert
        {
            get { return _isIgnoreAudioConvert; }
            set
            {
                if(!value)
                {
                    return;
                }
                _isIgnoreAudioConvert = value;
                _isConvertImpatibleAudioToAAC = !value;
                _isConvertImpatibleAudioToMP3 = !value;
                this.OnPropertyChanged("IsIgnoreAudioConvert");
            }
        }

        private bool _isTransVideoAndAudioWithHighQuality;
        /// <summary>
        /// The two quality flags are not linked, so both can be true together; SaveSettingMethod
        /// then stores highQuality because it tests this flag first.
        /// </summary>
        public bool IsTransVideoAndAudioWithHightQuality
        {
            get { return _isTransVideoAndAudioWithHighQuality; }
            set
            {
                _isTransVideoAndAudioWithHighQuality = value;
                this.OnPropertyChanged("IsTransVideoAndAudioWithHightQuality");
            }
        }

        private bool _isTransVideoAndAudioWithNormalQuality;
        public bool IsTransVideoAndAudioWithNormalQuality
        {
            get { return _isTransVideoAndAudioWithNormalQuality; }
            set
            {
                _isTransVideoAndAudioWithNormalQuality = value;
                this.OnPropertyChanged("IsTransVideoAndAudioWithNormalQuality");
            }
        }


        #endregion

        private ICommand _switchSettingViewComand;
        public ICommand SwitchSettingViewComand
        {
            get
            {
                // The command parameter goes straight to SwitchSettingViewMethod, so it must be
                // the string General or TransCoding.
                return new RelayCommand(param =>
                    this.SwitchSettingViewMethod(param));
            }
            set
            {
                _switchSettingViewComand = value;
            }
        }

        /// <summary>
        /// 保存设置交互
        /// </summary>
        private ICommand _saveSettingCommand;
        public ICommand SaveSettingCommand
        {
            get
            {
                // Builds a new command on each read; the parameter is ignored.
                return new RelayCommand(param =>
                    this.SaveSettingMethod());
            }
            set
            {
                _saveSettingCommand = value;
            }
        }

        /// <summary>
        /// The pane switch runs through the notifying properties, while the radio and iOS flags are
        /// written to fields; no binding can exist yet while the object is being constructed.
        /// </summary>
        public SettingWindowViewModel(bool isIOsDevice)
        {
            if(isIOsDevice)
            {
                //初始化为General设置    
                SwitchSettingViewMethod("General");
                _isIOSoptionVisiable = Visibility.Visible;
                _isGeneralRadioChecked = true;
                _isTransCodingChecked = false;
            }
            else
            {
                SwitchSettingViewMethod("TransCoding");
                _isIOSoptionVisiable = Visibility.Collapsed;
                _isGeneralRadioChecked = false;
                _isTransCodingChecked = true;
            }
            ShowSettingData();
        }

        /// <summary>
        /// Called only from the constructor, so every option field still holds false when it
        /// starts.
        /// </summary>
        private  void ShowSettingData()
        {
            SettingModel setManager = SettingModel.GetInstance();
            // Each Only setter also writes its partner, so these three lines fill all six export
            // fields.
            IsExportOnlyAppToItunes = setManager.IsExportAppOnlyToItunes; ;
            IsExportOnlyAppToPC = setManager.IsExportAppOnlyToPC;
            IsExportOnlyAppToOtherDevice = setManager.IsExportAppOnlyToOtherDevice;
            IsImportAppDataWhenDetected = setManager.IsImportAppDataWhenDetected;
            IsUpgradeAppWhenImportTheSame = setManager.IsUpgradeAppWhenImportTheSame;
            IsDowngradeAppWhenImportTheSame = setManager.IsDowngradeAppWhenImportTheSame;
            IsKeepSourceDate = setManager.IsKeepSourceDate;

            // Codes are compared exactly; a null or unmatched value leaves all three ringtone
            // options false.
            if(setManager.SetImportRingtoneLength=="25s")
            {
                IsImport25secondRingtone = true;
            }
            else if(setManager.SetImportRingtoneLength == "40s")
            {
                IsImport40secondRingtone = true;
            }
            else if(setManager.SetImportRingtoneLength== "original")
            {
                IsImportOriginalRingtoneLength = true;
            }

            // Recognised codes are h246, mpeg4 and ignore; any other value leaves all three false,
            // and SaveSettingMethod would then write ignore.
            if(setManager.SetConvertImpatibleVideoForamt =="h246")
            {
                IsConvertImpatibleVideoToH246 = true;
            }
            else if(setManager.SetConvertImpatibleVideoForamt=="mpeg4")
            {
                IsConvertImpatibleVideoToMPEG4 = true;
            }
            else if(setManager.SetConvertImpatibleVideoForamt=="ignore")
            {
                IsIgnoreVideoConvert = true;
            }

            // An unmatched code leaves both image-size options false.
            if(setManager.SetImportImageSize=="original")
            {
                IsKeepImageOriginalSize = true;
            }
            else if(setManager.SetImportImageSize == "mostProperSize")
            {
                IsChooseMostProperImageSize = true;
            }

            // Any value other than JPG or MOV, null included, selects GIF.
            if(setManager.SetLivePhotoFormat=="JPG")
            {
                _isConvertLivePhotoToJPEG = true;
            }
            else if(setManager.SetLivePhotoFormat=="MOV")
            {
                _isConvertLivePhotoToMOV = true;
            }
            else
            {
                _isConvertLivePhotoToGIF = true;
            }


            // Any value other than mp3 or aac, null included, selects ignore through the setter.
            if (setManager.SetConvertImpatibleAudioFormat=="mp3")
            {
                IsConvertImpatibleAudioToMP3 = true;
            }
            else if(setManager.SetConvertImpatibleAudioFormat=="aac")
            {
                IsConvertImpatibleAudioToAAC = true;
            }
            else
            {
                IsIgnoreAudioConvert = true;
            }

            // An unmatched code leaves both quality flags false.
            if(setManager.SetVideoAndAudioQuality=="highQuality")
            {
                IsTransVideoAndAudioWithHightQuality = true;
            }
            else if(setManager.SetVideoAndAudioQuality=="normal")
            {
                IsTransVideoAndAudioWithNormalQuality = true;
            }
        }

        /// <summary>
        /// 保存设置交互方法
        /// </summary>
        public void SaveSettingMethod()
        {
            SettingModel setManager = SettingModel.GetInstance();
            setManager.IsExportAppOnlyToItunes = IsExportOnlyAppToItunes;
            setManager.IsExportAppOnlyToPC = IsExportOnlyAppToPC;
            setManager.IsExportAppOnlyToOtherDevice = IsExportOnlyAppToOtherDevice;
            setManager.IsImportAppDataWhenDetected = IsImportAppDataWhenDetected;
            setManager.IsUpgradeAppWhenImportTheSame = IsUpgradeAppWhenImportTheSame;
            setManager.IsDowngradeAppWhenImportTheSame = IsDowngradeAppWhenImportTheSame;
            setManager.IsKeepSourceDate = IsKeepSourceDate;

            // If none of the three is true, for example after an unmatched code was loaded,
            // SetImportRingtoneLength keeps its previous value.
            if(IsImport25secondRingtone)
            {
                setManager.SetImportRingtoneLength = "25s";
            }
            else if(IsImport40secondRingtone)
            {
                setManager.SetImportRingtoneLength = "40s";
            }
            else if(IsImportOriginalRingtoneLength)
            {
                setManager.SetImportRingtoneLength = "original";
            }

            // GIF is the fallback here as well, matching the else branch in ShowSettingData.
            if(_isConvertLivePhotoToJPEG)
            {
                setManager.SetLivePhotoFormat = "JPG";
            }
            else if(_isConvertLivePhotoToMOV)
            {
                setManager.SetLivePhotoFormat = "MOV";
            }
            else
            {
                setManager.SetLivePhotoFormat = "GIF";
            }

            // Falls back to ignore, so an unrecognised stored video code is saved back as ignore.
            if(IsConvertImpatibleVideoToH246)
            {
                setManager.SetConvertImpatibleVideoForamt = "h246";
            }
            else if(IsConvertImpatibleVideoToMPEG4)
            {
                setManager.SetConvertImpatibleVideoForamt = "mpeg4";
            }
            else
            {
                setManager.SetConvertImpatibleVideoForamt = "ignore";
            }

            // The image size is written only when one option is true; after any set of the pair,
            // one of them always is.
            if(IsKeepImageOriginalSize)
            {
                setManager.SetImportImageSize = "original";
            }
            else if(IsChooseMostProperImageSize)
            {
                setManager.SetImportImageSize = "mostProperSize";
            }

            // Unlike the video group, audio has no fallback: when none is true, the stored code is
            // left unchanged.
            if(IsConvertImpatibleAudioToMP3)
            {
                setManager.SetConvertImpatibleAudioFormat = "mp3";
            }
            else if(IsConvertImpatibleAudioToAAC)
            {
                setManager.SetConvertImpatibleAudioFormat = "aac";
            }
            else if(IsIgnoreAudioConvert)
            {
                setManager.SetConvertImpatibleAudioFormat = "ignore";
            }

            // High quality is tested first and wins when both flags are true.
            if(IsTransVideoAndAudioWithHightQuality)
            {
                setManager.SetVideoAndAudioQuality = "highQuality";
            }
            else if(IsTransVideoAndAudioWithNormalQuality)
            {
                setManager.SetVideoAndAudioQuality = "normal";
            }

            // Persists the SettingModel after all the fields above are set.
            setManager.SaveSettings();
        }

        /// <summary>
        /// 选择设置菜单
        /// </summary>
        private void SwitchSettingViewMethod(object switchType)
        {
            // A parameter that is not a string throws InvalidCastException; null casts without
            // error and matches neither branch.
            string switchTypeValue = (string)switchType;
            if(switchTypeValue=="General")
            {
                // Each branch hides the other pane and shows the chosen one; any other value
                // leaves both visibilities as they are.
                IsTransCodingVisiable = Visibility.Collapsed;
                IsGeneralSettingVisiable = Visibility.Visible;
            }
            else if(switchTypeValue=="TransCoding")
            {
                IsGeneralSettingVisiable = Visibility.Collapsed;
                IsTransCodingVisiable = Visibility.Visible;
            }
        }


    }
}
