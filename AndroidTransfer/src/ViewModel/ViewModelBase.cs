using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace AndroidTransfer.ViewModel
{
    /// <summary>
    /// Base of the view models: raises PropertyChanged for a property named by string or by lambda.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Set by an export once its target folder is made; only then does its completion view
        /// link to the exported files.
        /// </summary>
        public bool isCreateFolderSuccess;

        private string _titleName;
        /// <summary>
        /// The name an item is listed, searched and reported under.
        /// </summary>
        public string TitleName
        {
            get { return _titleName; }
            set { _titleName = value; this.OnPropertyChanged("TitleName"); }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set { _isSelected = value; this.OnPropertyChanged("IsSelected"); }
        }

        private bool _isSearchSelected;
        /// <summary>
        /// Set on the items a search found.
        /// </summary>
        public bool IsSearchSelected
        {
            get { return _isSearchSelected; }
            set { _isSearchSelected = value; this.OnPropertyChanged("IsSearchSelected"); }
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            MemberExpression member = propertyExpression.Body as MemberExpression;
            if (member != null)
            {
                this.OnPropertyChanged(member.Member.Name);
            }
        }
    }
}
