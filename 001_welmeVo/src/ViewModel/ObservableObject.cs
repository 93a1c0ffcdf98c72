using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace welmeVo.ViewModel
{
    /// <summary>
    /// Base of the view models and LocalDataManager: raises PropertyChanged by caller name or by
    /// the name given.
    /// </summary>
    public class ObservableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    public static class ObservableObjectExtensions
    {
        /// <summary>
        /// Raises PropertyChanged for the property the expression names, e.g. p => p.Surveys.
        /// </summary>
        public static void RaisePropertyChanged<T, TProp>(this T self, Expression<Func<T, TProp>> property) where T : ObservableObject
        {
            self.RaisePropertyChanged(((MemberExpression)property.Body).Member.Name);
        }
    }
}
