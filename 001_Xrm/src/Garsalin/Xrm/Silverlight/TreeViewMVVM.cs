/*
 * Adds a bindable SelectedItem dependency property to TreeView. Selection changes made in the tree
 * are copied into it, and a new value set through it expands the tree down to that item and
 * selects it.
 */
namespace Garsalin.Xrm.Silverlight
{
    using System.Windows;
    using System.Windows.Controls;

    public class TreeViewMVVM : TreeView
    {
        /// <summary>
        /// Makes sure UpdateLayout is forced only on the first call to SelectAndExpandToItem.
        /// </summary>
        private bool _hasExpanded;

        public TreeViewMVVM()
        {
            this.SelectedItemChanged += this.TreeViewMVVM_SelectedItemChanged;
        }

        private void TreeViewMVVM_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            this.SelectedItem = e.NewValue;
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(TreeViewMVVM), new PropertyMetadata(SelectedItemProperty_Changed));

        private static void SelectedItemProperty_Changed(DependencyObject dependencyObject,
                                                   DependencyPropertyChangedEventArgs e)
        {
            TreeViewMVVM treeView = dependencyObject as TreeViewMVVM;
            // Compared by reference, so assigning the same object again does nothing.
            if (treeView != null && e.NewValue != e.OldValue)
            {
                treeView.SelectAndExpandToItem(e.NewValue);
            }
        }

        /// <summary>
        /// Select an item and expand the tree down to it
        /// </summary>
        /// <param name="item">The item to select</param>
        public void SelectAndExpandToItem(object item)
        {
            // select the new selected item
            if (!this._hasExpanded)
            {
                this.UpdateLayout();
                this._hasExpanded = true;
            }

            // For a new item, this assignment fires the property callback, which re-enters this
            // method once. The inner call finds the value unchanged, so it just expands the path
            // and selects the item.
            this.SelectedItem = item;

            // expand the selected path to the item
            this.ExpandSelectedPath();

            // select the item
            this.SelectItem(item);
        }
    }
}
