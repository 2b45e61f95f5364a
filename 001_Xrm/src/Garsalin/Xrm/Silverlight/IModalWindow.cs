/*
 * Describes a window that can be shown, closed, bound to data, and report a nullable result.
 */
using System;

namespace Garsalin.Xrm.Silverlight
{
    public interface IModalWindow
    {
        object DataContext { get; set; }
        bool? DialogResult { get; set; }
        void Close();
        event EventHandler Closed;
        void Show();
    }
}
