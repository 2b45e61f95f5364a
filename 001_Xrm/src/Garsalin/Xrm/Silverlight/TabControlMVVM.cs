/*
 * Builds one TabItem per element of ItemsSourceMVVM and keeps the tabs in step with
 * collection-change events. Each tab gets fresh content and a fresh header from the two templates,
 * and the element as its DataContext. SelectedItemMVVM links the data element and the selected tab
 * both ways: the SelectionChanged handler writes it, and its property callback selects the
 * matching tab. Setting the source or either template rebuilds every tab through InitTabs.
 */
using System.Collections.Specialized;
using System.Linq;
using System.Windows;

namespace Garsalin.Xrm.Silverlight
{
    using System.Windows.Controls;

    public class TabControlMVVM : TabControl
    {
        /// <summary>
        /// Set while the handler writes SelectedItemMVVM. That write's callback can select a tab
        /// and raise SelectionChanged again, and the nested call then returns at once instead of
        /// looping.
        /// </summary>
        private bool isSetting = false;

        public TabControlMVVM()
        {
            this.SelectionChanged += this.TabControlMVVM_SelectionChanged;
        }

        private void TabControlMVVM_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isSetting)
            {
                return;
            }

            isSetting = true;
            var tabitem = this.SelectedItem as TabItem;
            if (tabitem != null)
            {
                if (this.SelectedItemMVVM != tabitem.DataContext)
                {
                    this.SelectedItemMVVM = tabitem.DataContext;
                }
            }
            else
            {
                // Reached when nothing is selected or the selected item is not a TabItem.
                this.SelectedItemMVVM = null;
            }

            isSetting = false;
        }

        public DataTemplate TabHeaderItemTemplate
        {
            get { return (DataTemplate)GetValue(TabHeaderItemTemplateProperty); }
            set { SetValue(TabHeaderItemTemplateProperty, value); }
        }

        public object SelectedItemMVVM
        {
            get => GetValue(SelectedItemMVVMProperty);
            set => SetValue(SelectedItemMVVMProperty, value);
        }

        public DataTemplate TabItemTemplate
        {
            get { return (DataTemplate)GetValue(TabItemTemplateProperty); }
            set { SetValue(TabItemTemplateProperty, value); }
        }

        public System.Collections.IEnumerable ItemsSourceMVVM
        {
            get { return (System.Collections.IEnumerable)GetValue(ItemsSourceMVVMProperty); }
            set { SetValue(ItemsSourceMVVMProperty, value); }
        }

        public static readonly DependencyProperty TabHeaderItemTemplateProperty =
            DependencyProperty.Register("TabHeaderItemTemplate", typeof(DataTemplate), typeof(TabControlMVVM), new PropertyMetadata((sender, e) =>
            {
                var tabctrl = (TabControlMVVM)sender;

                tabctrl.InitTabs();
            }));

        public static readonly DependencyProperty SelectedItemMVVMProperty =
            DependencyProperty.Register("SelectedItemMVVM", typeof(object), typeof(TabControlMVVM), new PropertyMetadata(null, (sender, e) =>
            {
                TabControlMVVM tabs = (TabControlMVVM)sender;

                // Matches by reference on DataContext, so if an element appears twice the first
                // tab wins. With no match, such as null, the selection is left as it is.
                var tab = tabs.Items.Where(t => ((TabItem)t).DataContext == tabs.SelectedItemMVVM).FirstOrDefault() as TabItem;

                if (tab != null && !tab.IsSelected)
                {
                    tab.IsSelected = true;
                }
            }));

        public static readonly DependencyProperty TabItemTemplateProperty =
            DependencyProperty.Register("TabItemTemplate", typeof(DataTemplate), typeof(TabControlMVVM), new PropertyMetadata((sender, e) =>
            {
                var tabctrl = (TabControlMVVM)sender;

                tabctrl.InitTabs();
            }));

        public static readonly DependencyProperty ItemsSourceMVVMProperty =
            DependencyProperty.Register("ItemsSourceMVVM", typeof(System.Collections.IEnumerable), typeof(TabControlMVVM), new PropertyMetadata((sender, e) =>
            {
                var tabctrl = (TabControlMVVM)sender;

                // Unsubscribing from the old collection before subscribing to the new one means
                // only the current source edits the tabs.
                var icoll = e.OldValue as INotifyCollectionChanged;
                if (icoll != null)
                {
                    icoll.CollectionChanged -= tabctrl.MyItemsSource_CollectionChanged;
                }

                tabctrl.InitTabs();

                icoll = e.NewValue as INotifyCollectionChanged;
                if (icoll != null)
                {
                    icoll.CollectionChanged += tabctrl.MyItemsSource_CollectionChanged;
                }
            }));

        /// <summary>
        /// Clears all tabs and recreates them in source order. LoadContent runs once per tab
        /// because one visual tree cannot belong to two tabs, and a null template leaves that part
        /// empty.
        /// </summary>
        internal void InitTabs()
        {
            this.Items.Clear();
            if (this.ItemsSourceMVVM != null)
            {
                foreach (var entity in this.ItemsSourceMVVM)
                {
                    var tabitem = new TabItem();
                    if (this.TabItemTemplate != null)
                    {
                        tabitem.Content = this.TabItemTemplate.LoadContent();
                    }

                    if (this.TabHeaderItemTemplate != null)
                    {
                        tabitem.Header = this.TabHeaderItemTemplate.LoadContent();
                    }

                    tabitem.DataContext = entity;

                    this.Items.Add(tabitem);
                }
            }
        }

        /// <summary>
        /// Mirrors source changes by index. Add, Remove, Replace and Reset are handled, and any
        /// other action leaves the tabs unchanged.
        /// </summary>
        private void MyItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // An index of -1 means the position is unknown, and such adds are skipped.
                // Otherwise items go in consecutively: two items added at index 3 become tabs 3
                // and 4.
                if (e.NewStartingIndex > -1)
                {
                    int index = e.NewStartingIndex;
                    foreach (var entity in e.NewItems)
                    {
                        var tabitem = new TabItem();

                        if (this.TabItemTemplate != null)
                        {
                            tabitem.Content = this.TabItemTemplate.LoadContent();
                        }

                        if (this.TabHeaderItemTemplate != null)
                        {
                            tabitem.Header = this.TabHeaderItemTemplate.LoadContent();
                        }

                        tabitem.DataContext = entity;

                        this.Items.Insert(index++, tabitem);
                    }
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                if (e.OldStartingIndex > -1)
                {
                    // Removes a single tab at the starting index, whatever the count of removed
                    // items.
                    this.Items.RemoveAt(e.OldStartingIndex);
                }
            }
            else if (e.Action == NotifyCollectionChangedAction.Replace)
            {
                // Only the first new item is used. The tab at the old index is removed, and a new
                // tab with fresh template content is inserted at the new index.
                this.Items.RemoveAt(e.OldStartingIndex);
                var tabitem = new TabItem();

                if (this.TabItemTemplate != null)
                {
                    tabitem.Content = this.TabItemTemplate.LoadContent();
                }

                if (this.TabHeaderItemTemplate != null)
                {
                    tabitem.Header = this.TabHeaderItemTemplate.LoadContent();
                }

                tabitem.DataContext = e.NewItems[0];

                this.Items.Insert(e.NewStartingIndex, tabitem);
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                // Reset rebuilds every tab from the current source.
                InitTabs();
            }
        }
    }
}
