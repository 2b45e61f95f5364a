using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace Garsalin.Xrm.Silverlight
{
    public class CustomPanelDragDropTarget : PanelDragDropTarget
    {
        public CustomPanelDragDropTarget()
        {
            // Passing true still delivers presses that child elements already marked handled, so
            // the flag sees every press.
            AddHandler(MouseLeftButtonDownEvent, new MouseButtonEventHandler(HandleMouseLeftButtonDown), true);

            AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler(HandleMouseLeftButtonUp), true);

            ItemDragCompleted += new System.EventHandler<ItemDragEventArgs>(CustomPanelDragDropTarget_ItemDragCompleted);
        }

        private void CustomPanelDragDropTarget_ItemDragCompleted(object sender, ItemDragEventArgs e)
        {
            HideIndicator();
        }

        /// <summary>
        /// Static, so a press on any instance of this target counts for all of them.
        /// </summary>
        static public bool IsMouseDown { get; private set; }

        private void HandleMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            IsMouseDown = true;
        }

        private void HandleMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            IsMouseDown = false;
            HideIndicator();
        }

        private void HideIndicator()
        {
            var indicator = this.GetTemplateChild("InsertionIndicator") as Path;
            indicator.Data = null;
        }

        /// <summary>
        /// A drag may only start while the left button is held over a target. Otherwise it is
        /// cancelled and marked handled so the base class never begins it.
        /// </summary>
        protected override void OnItemDragStarting(ItemDragEventArgs eventArgs)
        {
            // If the mouse is not currently pressed during a drag, consider that a fluke and cancel it.
            if (IsMouseDown)
            {
                base.OnItemDragStarting(eventArgs);
                return;
            }

            eventArgs.Cancel = true;
            eventArgs.Handled = true;
        }

        /// <summary>
        /// Inserts the given data into the data source.
        /// </summary>
        /// <param name="itemsControl">The Panel to insert the data into.</param>
        /// <param name="index">The index where the data should be inserted.</param>
        /// <param name="data">The data to insert.</param>
        protected override void InsertItem(Panel itemsControl, int index, object data)
        {
            // Left empty, so a drop onto this target never adds the data to the panel.
            return;
        }
    }
}
