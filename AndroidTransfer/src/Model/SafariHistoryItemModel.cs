/*
 * Wraps one history record from the database layer for binding in a history list. Selection, title
 * and URL read and write the wrapped record with change notices, while the check-box style, text
 * decorations and last-visit time are kept on this object. The wrapped record must not be null,
 * because the getters use it without a check.
 */
using System;
using System.Windows;
using AndroidTransfer.ViewModel;
using AndroidTransfer.Utilities;

namespace AndroidTransfer.Model
{
    public class SafariHistoryItemModel : ViewModelBase
    {
       public SqliteDAO.Model.SafariHistoryModel _safariHistoryModel;


       public SafariHistoryItemModel(SqliteDAO.Model.SafariHistoryModel safariHistoryModel)
        {
            _safariHistoryModel = safariHistoryModel;
        }


       public bool IsCheck
       {
           get { return _safariHistoryModel.IsSelected; }
           // The null check guards only the write; the notice is raised either way.
           set { if (this._safariHistoryModel != null)
            {
                this._safariHistoryModel.IsSelected = value;
            }
                this.OnPropertyChanged("IsCheck"); 
            }
       }

       string _checkBoxStyle = "AllCBStyle";

       public string CheckBoxStyle
       {
           get { return _checkBoxStyle; }
           set { _checkBoxStyle = value;
           OnPropertyChanged("CheckBoxStyle");
           }
       }
       public string Title
        {
            // Null and empty titles both read as an empty string.
            get { if (String.IsNullOrEmpty(_safariHistoryModel.Title)) { return ""; } return this._safariHistoryModel.Title; }
            set { this._safariHistoryModel.Title = value;

            OnPropertyChanged("Title"); }
        }

     
        public string Url
        {
            // Reads and writes the record's redirect destination field.
            get { return _safariHistoryModel.RedirectDistinationUrl; }
            set { _safariHistoryModel.RedirectDistinationUrl = value; 
            OnPropertyChanged("Url");}
        }


       private TextDecorationCollection _fontDecorations;

        public TextDecorationCollection FontDecorations
        {
            get { return _fontDecorations; }
            set { _fontDecorations = value; this.OnPropertyChanged("FontDecorations"); }
        }

        private int _visitCount = 1;

        public int VisitCount
        {
            // Reads the record's count. The setter changes only a local field that starts at 1 and
            // is never read, so only its notice has an effect.
            get { return _safariHistoryModel.VisitCount; }
            set { _visitCount = value; OnPropertyChanged("VisitCount"); }
        }

        private DateTime _lastSafariTime;

        public DateTime LastSafariTime
        {
            get { return _lastSafariTime; }
            set { this._lastSafariTime = value; this.OnPropertyChanged("LastSafariTime"); }
        }


        private string _fileForeGround = "#000000";

        public string FileForeGround
        {
            // Always returns the RoutineStrFontColor resource; the stored colour is never read
            // back.
            get { return LanguageResManager.GetResourceValue("RoutineStrFontColor"); }
            set { this._fileForeGround = value; OnPropertyChanged("FileForeGround"); }
        }
    }
}
