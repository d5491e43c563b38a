/*
 * Holds one content category for a transfer-to-device screen: its localized name and icon, its
 * file list, how many files are selected and their total size, each also kept as display text.
 * Setting IsChecked, or calling SetIsChecked, fans the state out to every file in ItemsFileList
 * and recomputes ItemsCount and ItemTotalFileSize. The ItemsCount and ItemTotalFileSize setters
 * then rebuild the dependent text properties and units. Labels come from LanguageResManager keys,
 * so a language change re-reads them through Radio_UpdateLanguageEvent.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using AndroidTransfer.Utilities;

namespace AndroidTransfer.ViewModel.ViewControlViewModel.ContentToDevice
{
    public class AddContentItemsModel : ViewModelBase
    {
        private BitmapImage _itemsImage;
        private string _itemsImageKey;
        private string _itemName;
        private string _itemNameKey;
        private int _itemsCount;
        private string _itemsCountText;
        private long _itemTotalFileSize;
        private string _itemTotalFileSizeText;
        private TextBlock _itemsCountTextBlock;
        private string _ItemsCountUnit;
        private string _sizeString;
        private string _sizeUnit;

        /// <summary>
        /// Starts checked. The setter is not run for this default, so the file list is not touched
        /// until IsChecked is assigned.
        /// </summary>
        private bool? _isChecked = true;
        /// <summary>
        /// Starts as an empty collection, so the Count reads in the IsChecked and ItemsCount
        /// setters work before any list is assigned.
        /// </summary>
        private ObservableCollection<AddContentItemsFileModel> _itemsFileList = new ObservableCollection<AddContentItemsFileModel>();
        private bool? _isAllChecked = false;
        /// <summary>
        /// One-shot flag set by SetIsChecked. It tells the IsChecked setter to check the files
        /// without adding their sizes to the total, and it is cleared at the end of every IsChecked
        /// set.
        /// </summary>
        private bool _isSet;
        private string _filesize="";
        private string _fileCountUnit = "";

        public AddContentItemsModel()
        {
            // The handler re-reads every localized label when the language changes. The singleton
            // holds only a weak reference to this model; the subscription removes itself once the
            // model has been collected.
            RadioNotification.getInstence().AddWeakUpdateLanguage(this, m => m.Radio_UpdateLanguageEvent());
        }

        /// <summary>
        /// Rebuilds the localized text from the stored keys and values rather than from the old
        /// strings, so it works whatever language was active before.
        /// </summary>
        private void Radio_UpdateLanguageEvent()
        {
            if (!string.IsNullOrEmpty(this.ItemNameKey))
            {
                this.ItemName = LanguageResManager.GetResourceValue(this.ItemNameKey);
            }
            // This path joins the count and unit with no space, while the ItemsCount setter puts a
            // space between them. Counts 0 and 1 use MSG_Item_id_1; counts of 2 or more use
            // MSG_Item_id_2.
            if (this.ItemsCount >= 0)
            {
                if (this.ItemsCount < 2)
                {
                    this.ItemsCountText = this.ItemsCount.ToString() + LanguageResManager.GetResourceValue("MSG_Item_id_1");
                }
                else
                {
                    this.ItemsCountText = this.ItemsCount.ToString() + LanguageResManager.GetResourceValue("MSG_Item_id_2");
                }
            }

            // A zero total keeps the "--" text set by the ItemTotalFileSize setter. For example,
            // 1536 bytes gives "1.50" plus a space and the MSG_Size_KB text.
            if (this.ItemTotalFileSize > 0)
            {
                string endString = "";
                this.ItemTotalFileSizeText = GetEndString(ItemTotalFileSize, ref endString) + " " + endString;
            }
        }

        public ContentEnum FilesType { get; set; }

        /// <summary>
        /// An empty key leaves the current image as it is. Otherwise the resource value must be an
        /// absolute URI string, because the Uri constructor throws on anything else.
        /// </summary>
        private void SetThemeValue()
        {
            if (!string.IsNullOrEmpty(this.ItemsImageKey))
            {
                this.ItemsImage = new BitmapImage(new Uri(LanguageResManager.GetResourceValue(this.ItemsImageKey)));
            }
        }

        public bool? IsChecked
        {
            get
            {
                return this._isChecked;
            }
            // When the value is null or the list is empty, the loop does nothing, so the count and
            // total stay as they were, but the change notification is still raised.
            set
            {
                this._isChecked = value;
                for (int i = 0; i < this.ItemsFileList.Count; i++)
                {
                    if (this.IsChecked.HasValue)
                    {
                        // This is reassigned on every pass, so each pass rebuilds the count
                        // TextBlock and its unit strings.
                        this.ItemsCount = this.ItemsFileList.Count;
                        if (this.IsChecked.Value == true)
                        {
                                // A plain set adds every file's size to the current total without
                                // clearing it first. For example, files of 100 and 300 bytes with
                                // a total of 0 give 400. Setting true twice in a row would add
                                // them again.
                                if (!_isSet)
                                {
                                    this.ItemTotalFileSize = this.ItemTotalFileSize + this.ItemsFileList[i].FileSize;
                                }
                              
                            if (!this.ItemsFileList[i].IsChecked)
                            {
                                this.ItemsFileList[i].IsChecked = true;
                            }
                        }
                        else
                        {
                            // Unchecking zeroes the count and total on the first pass; the later
                            // passes only clear each file's own flag.
                            this.ItemsCount = 0;
                            this.ItemTotalFileSize = 0;
                            if (this.ItemsFileList[i].IsChecked)
                            {
                                this.ItemsFileList[i].IsChecked = false;
                            }
                        }
                    }
                }
                _isSet = false;
                base.OnPropertyChanged("IsChecked");
            }
        }

        public ObservableCollection<AddContentItemsFileModel> ItemsFileList
        {
            get
            {
                return this._itemsFileList;
            }
            set
            {
                this._itemsFileList = value;
                base.OnPropertyChanged("ItemsFileList");
            }
        }

        public BitmapImage ItemsImage
        {
            get
            {
                return this._itemsImage;
            }
            set
            {
                this._itemsImage = value;
                base.OnPropertyChanged("ItemsImage");
            }
        }

        public string ItemName
        {
            get
            {
                return this._itemName;
            }
            set
            {
                this._itemName = value;
                base.OnPropertyChanged("ItemName");
            }
        }

        /// <summary>
        /// Every set creates a new 100-wide, right-aligned TextBlock, so anything bound to
        /// ItemsCountTextBlock gets a fresh control rather than an updated one.
        /// </summary>
        public int ItemsCount
        {
            get
            {
                return this._itemsCount;
            }
            set
            {
                this._itemsCount = value;
                this.ItemsCountTextBlock = new TextBlock();
                this.ItemsCountTextBlock.Width = 100;
                this.ItemsCountTextBlock.TextAlignment = System.Windows.TextAlignment.Right;
                // Any value below 2, including 0 and negative numbers, takes the MSG_Item_id_1
                // wording.
                if (this.ItemsCount < 2)
                {
                    this.ItemsCountUnit = " " + LanguageResManager.GetResourceValue("MSG_Item_id_1") + " ";
                    this.ItemsCountTextBlock.Text = this.ItemsCount.ToString() + this.ItemsCountUnit;
                    this.ItemsCountText = this.ItemsCount.ToString() + " " + LanguageResManager.GetResourceValue("MSG_Item_id_1");
                }
                else
                {
                    this.ItemsCountUnit = " " + LanguageResManager.GetResourceValue("MSG_Item_id_2") + " ";
                    this.ItemsCountTextBlock.Text = this.ItemsCount.ToString() + this.ItemsCountUnit;
                    this.ItemsCountText = this.ItemsCount.ToString() + " " + LanguageResManager.GetResourceValue("MSG_Item_id_2");
                }
                // FileCountUnit follows the size of the whole file list, not ItemsCount, so it can
                // differ from ItemsCountUnit after unchecking. For example, 3 files unchecked give
                // a count of 0 with the MSG_Item_id_1 unit, but FileCountUnit uses MSG_Item_id_2.
                if (this.ItemsFileList.Count < 2)
                {
                    this.FileCountUnit = " " + LanguageResManager.GetResourceValue("MSG_Item_id_1") + " ";
                }
                else
                {
                    this.FileCountUnit = " " + LanguageResManager.GetResourceValue("MSG_Item_id_2") + " ";
                }
                base.OnPropertyChanged("ItemsCount");
            }
        }

        public string ItemsCountText
        {
            get
            {
                return this._itemsCountText;
            }
            set
            {
                this._itemsCountText = value;
                base.OnPropertyChanged("ItemsCountText");
            }
        }

        public long ItemTotalFileSize
        {
            get
            {
                return this._itemTotalFileSize;
            }
            set
            {
                this._itemTotalFileSize = value;
                // A negative value re-enters this setter with 0, so the dash text and the change
                // notification run once inside that call and again when this call continues.
                if (this.ItemTotalFileSize < 0)
                {
                    this.ItemTotalFileSize = 0;
                }
                if (this.ItemTotalFileSize == 0)
                {
                    this.SizeString = "-";
                    this.SizeUnit = "-";
                    this.ItemTotalFileSizeText = "--";
                }
                else
                {
                    // GetFileSizeString fills SizeString and SizeUnit from the new total before
                    // the combined text is built.
                    GetFileSizeString();
                    this.ItemTotalFileSizeText = ToolsHelperView.GetFileSizeString(this.ItemTotalFileSize, 2, true);
                }
                base.OnPropertyChanged("ItemTotalFileSize");
            }
        }

        public string ItemTotalFileSizeText
        {
            get
            {
                return this._itemTotalFileSizeText;
            }
            set
            {
                this._itemTotalFileSizeText = value;
                base.OnPropertyChanged("ItemTotalFileSizeText");
            }
        }

        /// <summary>
        /// Assigning a key immediately resolves and loads the image, so the key must be valid for
        /// the current resources at that moment.
        /// </summary>
        public string ItemsImageKey
        {
            get { return this._itemsImageKey; }
            set
            {
                this._itemsImageKey = value;
                this.SetThemeValue();
                base.OnPropertyChanged("ItemsImageKey");
            }
        }

        public string ItemNameKey
        {
            get { return this._itemNameKey; }
            // ItemName is resolved here on every key assignment; Radio_UpdateLanguageEvent only
            // re-resolves it later when the language changes.
            set
            {
                this._itemNameKey = value;
                this.ItemName = LanguageResManager.GetResourceValue(this.ItemNameKey);
                base.OnPropertyChanged("ItemNameKey");
            }
        }

        public bool? IsAllChecked
        {
            get
            {
                return this._isAllChecked;
            }
            set
            {
                this._isAllChecked = value;
                base.OnPropertyChanged("IsAllChecked");
            }
        }

        public TextBlock ItemsCountTextBlock
        {
            get
            {
                return this._itemsCountTextBlock;
            }
            set
            {
                this._itemsCountTextBlock = value;
                base.OnPropertyChanged("ItemsCountTextBlock");
            }
        }

        public string ItemsCountUnit
        {
            get
            {
                return this._ItemsCountUnit;
            }
            set
            {
                this._ItemsCountUnit = value;
                base.OnPropertyChanged("ItemsCountUnit");
            }
        }

        public string SizeString
        {
            get
            {
                return this._sizeString;
            }
            set
            {
                this._sizeString = value;
                base.OnPropertyChanged("SizeString");
            }
        }

        public string SizeUnit
        {
            get
            {
                return this._sizeUnit;
            }
            set
            {
                this._sizeUnit = value;
                base.OnPropertyChanged("SizeUnit");
            }
        }
        public string FileSize
        {
            get
            {
                return this._filesize;
            }
            set
            {
                this._filesize = value;
                OnPropertyChanged("FileSize");
            }
        }

        public string FileCountUnit
        {
            get
            {
                return this._fileCountUnit;
            }
            set
            {
                _fileCountUnit = value;
                base.OnPropertyChanged("FileCountUnit");
            }
        }

        /// <summary>
        /// Divides by 1024 once per unit step and returns the number with two decimals; the unit
        /// label is passed back through _endString. The caller starts it as an empty string, so any
        /// path that does not assign it leaves an empty unit.
        /// </summary>
        private string GetEndString(long Size, ref string _endString)
        {
            double result;
            if (Size >= 1024)
            {
                result = (double)Size / 1024.0;

                // Only the MB and GB results are rounded here; the B and KB paths rely on the
                // "0.00" format alone.
                if (result >= 1024)
                {
                    result = result / 1024.0;
                    if (result >= 1024)
                    {
                        result = result / 1024.0;
                        if (result < 1024)
                        {
                            _endString = LanguageResManager.GetResourceValue("MSG_Size_GB");
                        }
                    }
                    else
                    {
                        _endString = LanguageResManager.GetResourceValue("MSG_Size_MB");
                    }
                    result = Math.Round(result, 2, MidpointRounding.AwayFromZero);
                }
                else
                {
                    _endString = LanguageResManager.GetResourceValue("MSG_Size_KB");
                }
            }
            else
            {
                // Sizes below 1024 are shown as whole bytes with two decimals. For example, 512
                // gives "512.00".
                result = (Size);
                _endString = LanguageResManager.GetResourceValue("MSG_Size_B");
            }

            return result.ToString("0.00");
        }

        /// <summary>
        /// Scales ItemTotalFileSize into the SizeString and SizeUnit properties. SizeUnit is padded
        /// with a space on each side. For example, 5,242,880 bytes gives 5120 KB, then 5 MB, so
        /// SizeString is "5.00" and SizeUnit is the padded MSG_Size_MB text.
        /// </summary>
        public void GetFileSizeString()
        {
            double result;
            if (ItemTotalFileSize < 1024) //Byte
            {
                result = ItemTotalFileSize;
               

                this.SizeUnit = " " + LanguageResManager.GetResourceValue("MSG_Size_B") + " ";
            }
            else
            {
                result = (double)ItemTotalFileSize / 1024.0;

                if (result >= 1024) //MB
                {
                    result = result / 1024.0;
                    if (result >= 1024) //GB
                    {
                        result = result / 1024.0;

                        // When the value is still 1024 or more after the GB step, SizeUnit keeps
                        // whatever it held before this call.
                        if (result < 1024)
                        {
                            this.SizeUnit = " " + LanguageResManager.GetResourceValue("MSG_Size_GB") + " ";
                        }
                    }
                    else
                    {
                        this.SizeUnit = " " + LanguageResManager.GetResourceValue("MSG_Size_MB") + " ";
                    }
                }
                else //KB
                {
                    this.SizeUnit = " " + LanguageResManager.GetResourceValue("MSG_Size_KB") + " ";
                }
            }
            result = Math.Round(result, 2, MidpointRounding.AwayFromZero);

            this.SizeString = result.ToString("0.00");
        }

        /// <summary>
        /// Uses the same scaling as GetFileSizeString but for any size, returning the number and
        /// padded unit as one string without changing any property. For example, 1000 gives
        /// "1000.00" followed by the padded MSG_Size_B text.
        /// </summary>
        public string GetFileSizeStringAndUnit(long totalSize)
        {
            double result;
            string unit = "";
            if (totalSize < 1024) //Byte
            {
                result = totalSize;
                unit = " " + LanguageResManager.GetResourceValue("MSG_Size_B") + " ";
            }
            else
            {
                result = (double)totalSize / 1024.0;

                if (result >= 1024) //MB
                {
                    result = result / 1024.0;
                    if (result >= 1024) //GB
                    {
                        result = result / 1024.0;

                        // When the value is still 1024 or more after the GB step, the unit stays
                        // empty and only the number is returned.
                        if (result < 1024)
                        {
                            unit = " " + LanguageResManager.GetResourceValue("MSG_Size_GB") + " ";
                        }
                    }
                    else
                    {
                        unit = " " + LanguageResManager.GetResourceValue("MSG_Size_MB") + " ";
                    }
                }
                else //KB
                {
                    unit = " " + LanguageResManager.GetResourceValue("MSG_Size_KB") + " ";
                }
            }
            result = Math.Round(result, 2, MidpointRounding.AwayFromZero);

            return result.ToString("0.00") + unit;
        }

        /// <summary>
        /// Use this instead of assigning IsChecked when the total already includes these files.
        /// True then checks every file and sets the count without adding the sizes again. False
        /// behaves like a plain assignment, because unchecking never adds anything.
        /// </summary>
        public void SetIsChecked(bool ret)
        {
            _isSet = true;
            this.IsChecked = ret;
        }
    }

}
