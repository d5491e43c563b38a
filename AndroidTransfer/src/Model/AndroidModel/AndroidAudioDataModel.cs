/*
 * Wraps one HttpAudioModel track for WPF data binding, with the track-backed properties reading
 * straight from the wrapped track on each access. The getters for title, singer and album write a
 * substitute back into the track when it holds an empty value, so later readers of the same
 * HttpAudioModel see the substituted text. A weak language-change subscription made in the
 * constructor re-raises change notifications for Singer and Album. The font colour and tooltip
 * text are built from language resources each time they are read.
 */
using AdHttpCommLibrary.Model;
using AndroidTransfer.Utilities;
using AndroidTransfer.ViewModel;
using System;
using System.Windows.Media;


namespace AndroidTransfer.Model.AndroidModel
{
    public class AndroidAudioDataModel : AndroidBaseDataModel
    {
        /// <summary>
        /// Set by the constructor. Every track-backed getter dereferences it, so a null track makes
        /// those getters throw NullReferenceException.
        /// </summary>
        private HttpAudioModel audiotrack;

        private string _id;

        private string _title;

        private string _singer;

        private string _album;

        private string _url;

        private long _size;

        private long _time;

        private string _name;

        private string _albumId;

        private string _mimetype;

        /// <summary>
        /// Each instance builds its own default artwork image from the resource URI while fields
        /// initialise, before the constructor body runs. Callers replace it through
        /// AudioArtworkImage, which notifies bindings.
        /// </summary>
        private ImageSource _audioArtworkImage = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(LanguageResManager.GetResourceValue("MediaAlbumShow")));

        private string _fileForeGround = "#000000";

        private string _songTips = "";

        private string _BindTime;

        private bool _isDownloadSuccess;

        public HttpAudioModel Audiotrack
        {
            get
            {
                return this.audiotrack;
            }
            set
            {
                this.audiotrack = value;
            }
        }

        public AndroidAudioDataModel(HttpAudioModel adtrack)
        {
            this.Audiotrack = adtrack;
            // The notification singleton holds only a weak reference to this model; the
            // subscription removes itself once the model has been collected.
            RadioNotification.getInstence().AddWeakUpdateLanguage(this, m => m.AndroidAudioDataModel_UpdateLanguageEvent());
        }

        /// <summary>
        /// Raising notifications for Singer and Album makes bindings re-read them after a language
        /// switch. The getters themselves read no resources; only the values pulled from the track
        /// come back.
        /// </summary>
        private void AndroidAudioDataModel_UpdateLanguageEvent()
        {
            base.OnPropertyChanged("Singer");
            base.OnPropertyChanged("Album");
        }

        public string Id
        {
            get
            {
                return this.Audiotrack.id;
            }
            set
            {
                this._id = value;
                base.OnPropertyChanged("Id");
            }
        }

        public string Title
        {
            get
            {
                // A null or empty title is replaced by "--" inside the wrapped track. The
                // substitution persists, so this and every later read return "--".
                if (string.IsNullOrEmpty(this.audiotrack.title))
                {
                    this.audiotrack.title = "--";
                    return this.audiotrack.title;
                }
                return this.Audiotrack.title;
            }
            set
            {
                this._title = value;
                base.OnPropertyChanged("Title");
            }
        }

        public string Singer
        {
            get
            {
                // A null or empty singer is stored back as a single space, so this getter never
                // returns null or empty text.
                if (string.IsNullOrEmpty(this.Audiotrack.singer))
                {
                    this.Audiotrack.singer = " ";
                }
                return this.Audiotrack.singer;
            }
            set
            {
                this._singer = value;
                base.OnPropertyChanged("Singer");
            }
        }

        public string Album
        {
            get
            {
                // Only null changes here. Null becomes an empty string, and an empty album is
                // rewritten to the same empty string, so the getter returns empty rather than
                // null.
                if (string.IsNullOrEmpty(this.Audiotrack.album))
                {
                    this.Audiotrack.album = "";
                }
                return this.Audiotrack.album;
            }
            set
            {
                this._album = value;
                base.OnPropertyChanged("Album");
            }
        }

        public string Url
        {
            get
            {
                return this.Audiotrack.url;
            }
            set
            {
                this._url = value;
                base.OnPropertyChanged("Url");
            }
        }

        public long Size
        {
            get
            {
                return this.Audiotrack.size;
            }
            set
            {
                this._size = value;
                base.OnPropertyChanged("Size");
            }
        }

        public long Time
        {
            get
            {
                return this.Audiotrack.time;
            }
            set
            {
                this._time = value;
                base.OnPropertyChanged("Time");
            }
        }

        public string Name
        {
            get
            {
                return this.Audiotrack.displayName;
            }
            set
            {
                this._name = value;
                base.OnPropertyChanged("Name");
            }
        }

        public string AlbumId
        {
            get
            {
                return this.Audiotrack.albumId;
            }
            set
            {
                this._albumId = value;
                base.OnPropertyChanged("AlbumId");
            }
        }

        public string Mimetype
        {
            get
            {
                return this.Audiotrack.mimetype;
            }
            set
            {
                this._mimetype = value;
                base.OnPropertyChanged("Mimetype");
            }
        }

        public byte[] ImageData { get; set; }

        /// <summary>
        /// Raises no change notification. A bound view keeps the value it first read until it reads
        /// the property again.
        /// </summary>
        public bool IsDownloadSuccess
        {
            get
            {
                return this._isDownloadSuccess;
            }
            set
            {
                this._isDownloadSuccess = value;
            }
        }

        public ImageSource AudioArtworkImage
        {
            get
            {
                return this._audioArtworkImage;
            }
            set
            {
                this._audioArtworkImage = value;
                base.OnPropertyChanged("AudioArtworkImage");
            }
        }

        public string BindTime
        {
            get
            {
                return this._BindTime;
            }
            set
            {
                this._BindTime = value;
                base.OnPropertyChanged("BindTime");
            }
        }

        /// <summary>
        /// The getter reads the current theme colour resource on every access, so raising
        /// FileForeGround is enough to refresh a binding after a theme change.
        /// </summary>
        public string FileForeGround
        {
            get
            {
                return LanguageResManager.GetResourceValue("RoutineStrFontColor");
            }
            set
            {
                _fileForeGround = value;
                OnPropertyChanged("FileForeGround");
            }
        }
        public string SongTips
        {
            get
            {
                // Three lines joined by \n: the display name, the localized size label with text
                // from ToolsHelperView.GetFileSizeString, and the localized path label with the
                // URL. The text is recomputed on each read and never notified, so a binding
                // refreshes it only when it re-reads.
                return Name + "\n" + LanguageResManager.GetResourceValue("List_Header_id_Size") + ": " + ToolsHelperView.GetFileSizeString(Size, 2, true) + "\n" + LanguageResManager.GetResourceValue("ListToolTip_path") + ": " + Url ?? "";
            }
        }
    }
}
