using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Garsalin.Xrm.Silverlight
{
    /// <summary>
    /// Base for view models: raises PropertyChanged for a property named by an expression such as
    /// () => this.IsBusy, and tells whether it runs inside a designer.
    /// </summary>
    public abstract class ObservableObjectBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsInDesignMode
        {
            get { return DesignerProperties.IsInDesignTool; }
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            var handler = PropertyChanged;
            if (handler == null)
            {
                return;
            }

            var member = (MemberExpression)propertyExpression.Body;
            handler(this, new PropertyChangedEventArgs(member.Member.Name));
        }
    }
}
