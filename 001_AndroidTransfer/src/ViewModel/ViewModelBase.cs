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
