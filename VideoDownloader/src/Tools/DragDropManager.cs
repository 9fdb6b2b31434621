using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace VideoDownloader.Tools
{
    /// <summary>
    /// Lets the user reorder a list box by dragging its items: the dragged item is moved to the
    /// place of the item it is dropped on, in the list's ObservableCollection&lt;T&gt;.
    /// </summary>
    public class DragDropManager<T> where T : class
    {
        /// <summary>
        /// The full type name of T is the data format, so a drop picks up only data stored under
        /// that name.
        /// </summary>
        private static readonly string DataFormat = typeof(T).FullName;

        private ListBox _listBox;
        private Point _startPoint;
        private T _pressedItem;

        public DragDropManager(ListBox listBox)
        {
            ListBox = listBox;
        }

        public ListBox ListBox
        {
            get { return _listBox; }
            set
            {
                // Assigning the same list box again returns here, so its handlers are never
                // attached twice.
                if (_listBox == value)
                {
                    return;
                }

                // Detaches from the previous list box so that it stops reacting to drags.
                if (_listBox != null)
                {
                    _listBox.PreviewMouseLeftButtonDown -= ListBoxPreviewMouseLeftButtonDown;
                    _listBox.PreviewMouseMove -= ListBoxPreviewMouseMove;
                    _listBox.Drop -= ListBoxDrop;
                }

                _listBox = value;
                if (_listBox != null)
                {
                    _listBox.AllowDrop = true;
                    _listBox.PreviewMouseLeftButtonDown += ListBoxPreviewMouseLeftButtonDown;
                    _listBox.PreviewMouseMove += ListBoxPreviewMouseMove;
                    _listBox.Drop += ListBoxDrop;
                }
            }
        }

        private T ItemUnder(object source)
        {
            var element = source as DependencyObject;
            // VisualTreeHelper only accepts visuals, so elements such as text runs are climbed
            // through the logical tree instead.
            while (element != null && !(element is ListBoxItem))
            {
                element = element is Visual ? VisualTreeHelper.GetParent(element) : LogicalTreeHelper.GetParent(element);
            }

            // Null when the press or drop was not over an item.
            return element == null ? null : _listBox.ItemContainerGenerator.ItemFromContainer(element) as T;
        }

        private void ListBoxDrop(object sender, DragEventArgs e)
        {
            var dropped = e.Data.GetData(DataFormat) as T;
            var target = ItemUnder(e.OriginalSource);
            var items = _listBox.ItemsSource as ObservableCollection<T>;
            // Dropping an item on itself or outside any item does nothing. So does a drop when
            // ItemsSource is not an ObservableCollection<T>.
            if (dropped == null || target == null || items == null || dropped == target)
            {
                return;
            }

            int oldIndex = items.IndexOf(dropped);
            int newIndex = items.IndexOf(target);
            if (oldIndex >= 0 && newIndex >= 0)
            {
                // The dropped item takes the target's index. For [A, B, C], dragging A onto C
                // moves index 0 to 2 and gives [B, C, A]; dragging C onto A gives [C, A, B].
                items.Move(oldIndex, newIndex);
            }
        }

        private void ListBoxPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The position is taken relative to the window root, the same reference used in the
            // move handler.
            _startPoint = e.GetPosition(null);
            _pressedItem = ItemUnder(e.OriginalSource);
        }

        private void ListBoxPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed || _pressedItem == null)
            {
                return;
            }

            Vector moved = _startPoint - e.GetPosition(null);
            // A drag starts only after the pointer has moved at least the system drag distance on
            // some axis, so a plain click still selects the item.
            if (System.Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance &&
                System.Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            T item = _pressedItem;
            // Cleared before DoDragDrop, which blocks until the drop ends, so later move events
            // cannot start a second drag for the same press.
            _pressedItem = null;
            DragDrop.DoDragDrop(_listBox, new DataObject(DataFormat, item), DragDropEffects.Move);
        }
    }
}
