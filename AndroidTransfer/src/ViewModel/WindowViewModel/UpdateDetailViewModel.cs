/*
 * Wraps an UpdateInfo for binding in the update window. At construction it builds release-log text
 * from the entry whose Language matches the current UI culture, falling back to the en-US entry.
 * Version, ProductName, Releasedate and MinDateTime read straight through to the wrapped object,
 * and GetInfo fills UpdateUri and Releaselog. Needupdate writes back into the shared UpdateInfo,
 * so every holder of that instance sees the change.
 */
using AndroidTransfer.Model;
using AndroidTransfer.Utilities;
using System.Collections.Generic;
using System.Linq;

namespace AndroidTransfer.ViewModel.WindowViewModel
{
    public class UpdateDetailViewModel : ViewModelBase
    {
        private readonly UpdateInfo _updateInfo;

        /// <summary>
        /// Initializes a new instance of the UpdateDetailViewModel class.
        /// </summary>
        public UpdateDetailViewModel(UpdateInfo updateInfo)
        {
            // _updateInfo must be assigned before GetInfo runs, because GetInfo reads Version and
            // Releasedate, and both read this field.
            this._updateInfo = updateInfo;
            GetInfo(updateInfo.ReleaseLogList);
        }

        public string Version
        {
            get
            {
                // A null AppVersion gives an empty string, so neither callers nor the release-log
                // header ever get null from this property.
                if (this._updateInfo.AppVersion != null)
                    return this._updateInfo.AppVersion.ToString();
                return "";
            }
        }

        public string ProductName
        {
            get
            {
                return this._updateInfo.ProductName;
            }
        }

        public string Releasedate
        {
            get
            {
                return this._updateInfo.ReleaseTime;
            }
        }
        public string MinDateTime
        {
            get
            {
                return this._updateInfo.MinTime;
            }
        }
        private string _updateUri;
        public string UpdateUri
        {
            get { return _updateUri; }
            set
            {
                _updateUri = value;
                OnPropertyChanged("UpdateUri");
            }
        }

        public bool Needupdate
        {
            get
            {
                return this._updateInfo.MustUpdate;
            }
            set
            {
                // An unchanged value returns early, so no PropertyChanged is raised for it.
                if (value == this._updateInfo.MustUpdate)
                    return;
                this._updateInfo.MustUpdate = value;
                OnPropertyChanged("Needupdate");
            }
        }

        private string _releaselog;
        public string Releaselog
        {
            get { return _releaselog; }
            set
            {
                _releaselog = value;
                OnPropertyChanged("UpdateUri");
            }
        }

        private string _messageTips;
        public string MessageTips
        {
            get { return _messageTips; }
            set
            {
                _messageTips = value;
                OnPropertyChanged("MessageTips");
            }
        }

        /// <summary>
        /// Picks one ReleaseLog: the first whose Language equals LanguageResManager.Culture, else
        /// the first en-US entry, else none. On a match it sets UpdateUri from the entry's Url and
        /// builds Releaselog from a header plus the detail lines. A null or empty list, or no
        /// matching entry, leaves both properties unset.
        /// </summary>
        private void GetInfo(List<ReleaseLog> ReleaseLoglist)
        {
            if (ReleaseLoglist != null && ReleaseLoglist.Count() > 0)
            {
                var culture = LanguageResManager.Culture;
                ReleaseLog relog = null;
                if (!string.IsNullOrEmpty(culture))
                {
                    foreach (var item in ReleaseLoglist)
                    {
                        if (item.Language == culture)
                        {
                            relog = item;
                            break;
                        }
                    }
                }
                if (relog == null)
                {
                    foreach (var item in ReleaseLoglist)
                    {
                        if (item.Language == "en-US")
                        {
                            relog = item;
                            break;
                        }
                    }
                }
                if (relog != null)
                {
                    string version = LanguageResManager.GetResourceValue("UpdateWindow_id_5");
                    string releaseday = LanguageResManager.GetResourceValue("UpdateWindow_id_6");
                    // Header layout is id_5 text, version, id_6 text, release time, newline; with
                    // Version "2.1.0" the version part of the header is exactly "2.1.0".
                    string StrTemp = version + (Version) + releaseday + (Releasedate) + "\n";

                    UpdateUri = relog.Url;
                    string strcontent = "";
                    if (relog.Details != null && relog.Details.Count > 0)
                    {
                        // Details are joined with newlines and no trailing one, so ["A", "B"]
                        // becomes "A\nB".
                        for (int i = 0; i < relog.Details.Count; i++)
                        {
                            strcontent += relog.Details[i];
                            if (i < relog.Details.Count - 1)
                            {
                                strcontent += "\n";
                            }
                        }
                    }
                    // With no details, or only empty ones, Releaselog stays unset even though
                    // UpdateUri was already assigned.
                    if (!string.IsNullOrEmpty(strcontent))
                    {
                        Releaselog = StrTemp + strcontent;
                    }
                }
            }
        }
    }
}
