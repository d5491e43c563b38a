/*
 * Holds one selectable language entry for binding: a language name, a flag image path, a resource
 * file path and a selection flag. Every settable property raises a change notification except
 * ResourcePath, which only the constructor can set.
 */
namespace AndroidTransfer.ViewModel.WindowViewModel
{
    /// <summary>
    /// 语言详情类
    /// </summary>
    public class LanguageDetailViewModel : ViewModelBase
    {
        /// <summary>
        /// StationName becomes LanguageName, the value the language list matches cultures against.
        /// FlagPath becomes the flag image and ResourcePath the resource file to load.
        /// </summary>
        public LanguageDetailViewModel(string StationName, string FlagPath, string ResourcePath)
        {
            this.LanguageName = StationName;
            this.FlagImgSource = FlagPath;
            this.ResourcePath = ResourcePath;
        }

        /// <summary>
        /// Starts as "English" until the caller overwrites it; the language list sets it from the
        /// scanned folder's name.
        /// </summary>
        private string _countryName = "English";
        public string CountryName
        {
            get
            {
                return _countryName;
            }
            set
            {
                _countryName = value;
                this.OnPropertyChanged("CountryName");
            }
        }

        private string _languageName = "";
        public string LanguageName
        {
            get
            {
                return _languageName;
            }
            set
            {
                _languageName = value;
                this.OnPropertyChanged("LanguageName");
            }
        }

        private string _flagImgSource;
        public string FlagImgSource
        {
            get
            {
                return _flagImgSource;
            }
            set
            {
                _flagImgSource = value;
                this.OnPropertyChanged("FlagImgSource");
            }
        }

        public string ResourcePath { private set; get; }

        /// <summary>
        /// The language list clears the first entry that has this flag set before setting it on
        /// another entry.
        /// </summary>
        private bool _isSelected;
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                _isSelected = value;
                this.OnPropertyChanged("IsSelected");
            }
        }
    }
}
