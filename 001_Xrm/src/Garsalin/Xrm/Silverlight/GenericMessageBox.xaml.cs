using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
#if  (SILVERLIGHT && !WINDOWS_PHONE)
using System.Windows.Controls.Primitives;
#endif
namespace Garsalin.Xrm.Silverlight
{
    public enum GenericMessageBoxButton
    {
        Ok,
        OkCancel
    }

    public enum GenericMessageBoxResult
    {
        Ok,
        Cancel
    }
}
