/*
 * Wraps one NoteModel from the database layer for binding in a note list. Selection, title,
 * snippet and the date texts are read from the wrapped note and written back to it with a change
 * notice. The font colour properties come from the language resources and clear FontDecorations on
 * every read. The wrapped note must not be null, because the getters use it without a check.
 */
using System.Collections.Generic;
using SqliteDAO.Model;
using AndroidTransfer.ViewModel;
using AndroidTransfer.Utilities;
using System.Windows;


namespace AndroidTransfer.Model
{
    public class NoteItemModel: ViewModelBase
    {
        private SqliteDAO.Model.NoteModel _noteModel;
        public NoteItemModel(NoteModel noteModel)
        {

            _noteModel = noteModel;
        }

        #region 对象
       

        private string _checkBoxStyle = "AllCBStyle";

        public string CheckBoxStyle
        {
            get { return _checkBoxStyle; }
            set { _checkBoxStyle = value;
            this.OnPropertyChanged("CheckBoxStyle");
            }
        }
        

        public bool IsCheck
        {
            get { return _noteModel.IsSelected; }
            // The null check guards only the write; the notice is raised either way, and the
            // getter still needs a note.
            set { if (this._noteModel != null)
            {
                this._noteModel.IsSelected = value;
            }
                this.OnPropertyChanged("IsCheck"); 
            }
        }
        
        public string NoteTitle
        {
            // A null title reads as an empty string, so the bound text never receives null;
            // NoteSnippet does the same.
            get { if (this._noteModel.Title == null) { return "";} return this._noteModel.Title; }
            set { this._noteModel.Title = value;
            OnPropertyChanged("NoteTitle"); }
        }

        private string _noteContent = "";

        public string NoteContent
        {
            // Reads the note's Content, while the setter stores into a local field the getter
            // ignores, so only its notice has an effect. CreatDate and ModifyDate behave the same
            // way.
            get { return this._noteModel.Content; }
            set { this._noteContent = value; this.OnPropertyChanged("NoteContent"); }
        }
        public string NoteSnippet
        {
            get { if (this._noteModel.NoteSnippet == null) { return "";} return this._noteModel.NoteSnippet; }
            set { this._noteModel.NoteSnippet = value;
            OnPropertyChanged("NoteSnippet"); }
        }

        public string NoteCreateTime
        {
            get { return this._noteModel.NoteCreateTime; }
            set
            {
                this._noteModel.NoteCreateTime = value;
                this.OnPropertyChanged("NoteCreateTime");
            }
        }

        private double _creatDate;

        public double CreatDate
        {
            get { return this._noteModel.CreatDate; }
            set { this._creatDate = value; this.OnPropertyChanged("CreatDate"); }
        }


        public string NoteModifyTime
        {
            get { return this._noteModel.ModifyDateText; }
            set
            {
                this._noteModel.ModifyDateText = value;
                this.OnPropertyChanged("NoteModifyTime");
            }
        }

        private double _modifyDate;

        public double ModifyDate
        {
            get { return this._noteModel.ModifyDate; }
            set { this._modifyDate = value; this.OnPropertyChanged("ModifyDate"); }
        }







        public string NoteFontColor
        {
           // Each read sets FontDecorations to null, which raises its notice, and then returns the
           // RoutineStrFontColor resource; NoteTipsColor does the same with ExplainStrFontColor.
           get { this.FontDecorations = null; return LanguageResManager.GetResourceValue("RoutineStrFontColor"); }

        }

        public string NoteTipsColor
        {
            get { this.FontDecorations = null; return LanguageResManager.GetResourceValue("ExplainStrFontColor"); }

        }

        private TextDecorationCollection _fontDecorations;

        public TextDecorationCollection FontDecorations
        {
            get { return _fontDecorations; }
            set { _fontDecorations = value; this.OnPropertyChanged("FontDecorations"); }
        }
        #endregion

        /// <summary>
        /// Starts empty; filling or replacing it raises no notice.
        /// </summary>
        private List<NoteItemAttachmentModel> _attachmentList = new List<NoteItemAttachmentModel>();

        public List<NoteItemAttachmentModel> AttachmentList
        {
            get { return _attachmentList; }
            set { _attachmentList = value; }
        }


    }
}
