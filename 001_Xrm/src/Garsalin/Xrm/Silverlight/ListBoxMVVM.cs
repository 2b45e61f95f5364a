/*
 * Exposes ListBox.SelectedItems as the bindable SelectedItems2, copied into it after every
 * selection change so a view model can read the selection.
 */
using System.Collections;
using System.Windows;

namespace Garsalin.Xrm.Silverlight
{
    using System.Windows.Controls;

    public class ListBoxMVVM : ListBox
    {
        public IList SelectedItems2
        {
            get { return (IList)GetValue(SelectedItems2Property); }
            set { SetValue(SelectedItems2Property, value); }
        }

        /// <summary>
        /// The change callback is empty, so setting SelectedItems2 does not alter the list box
        /// selection.
        /// </summary>
        public static readonly DependencyProperty SelectedItems2Property =
            DependencyProperty.Register("SelectedItems2", typeof(IList), typeof(ListBoxMVVM), new PropertyMetadata((s, e) =>
            {
            }));

        public ListBoxMVVM()
        {
            this.SelectionChanged += (s, e) => { this.SelectedItems2 = this.SelectedItems; };
        }
    }
}
