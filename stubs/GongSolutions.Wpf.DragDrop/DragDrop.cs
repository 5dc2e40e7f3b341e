// Stand-in for gong-wpf-dragdrop: drag and drop between ItemsControls (the channel panel's two
// DataGrids). The attached properties make a control a drag source, a drop target and name the
// drop handler; only the members the program uses are here. A drag carries the selected item,
// or a List<object> of the selected items.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);
        void Drop(IDropInfo dropInfo);
    }

    public interface IDragInfo
    {
        object VisualSource { get; }
    }

    public interface IDropInfo
    {
        object Data { get; }
        IDragInfo DragInfo { get; }
        UIElement VisualTarget { get; }
        int UnfilteredInsertIndex { get; }
        Type DropTargetAdorner { get; set; }
        DragDropEffects Effects { get; set; }
    }

    public class DragInfo : IDragInfo
    {
        public object VisualSource { get; set; }
        public object Data { get; set; }
    }

    public class DropInfo : IDropInfo
    {
        public object Data { get; set; }
        public IDragInfo DragInfo { get; set; }
        public UIElement VisualTarget { get; set; }
        public int UnfilteredInsertIndex { get; set; }
        public Type DropTargetAdorner { get; set; }
        public DragDropEffects Effects { get; set; }
    }

    public static class DropTargetAdorners
    {
        public static Type Insert
        {
            get { return typeof(DropTargetInsertionAdorner); }
        }
    }

    /// <summary>
    /// A line across the target where the dropped items will be inserted.
    /// </summary>
    public class DropTargetInsertionAdorner : Adorner
    {
        private readonly double y;

        public DropTargetInsertionAdorner(UIElement adornedElement, double y) : base(adornedElement)
        {
            this.y = y;
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawLine(new Pen(Brushes.Gray, 2), new Point(0, y), new Point(AdornedElement.RenderSize.Width, y));
        }
    }

    /// <summary>
    /// Inserts the dragged items into the target's list at the insert index, moving them when
    /// source and target are the same list.
    /// </summary>
    public class DefaultDropHandler : IDropTarget
    {
        /// <summary>
        /// This stub accepts every drag as a move with an insertion line. The library's default
        /// handler first checks that the dragged data can go into the target list.
        /// </summary>
        public void DragOver(IDropInfo dropInfo)
        {
            dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
            dropInfo.Effects = DragDropEffects.Move;
        }

        public void Drop(IDropInfo dropInfo)
        {
            ItemsControl target = dropInfo.VisualTarget as ItemsControl;
            IList list = target != null ? target.ItemsSource as IList : null;
            if (list == null)
            {
                return;
            }
            List<object> items = dropInfo.Data is List<object> ? (List<object>)dropInfo.Data : new List<object> { dropInfo.Data };
            int index = Math.Min(dropInfo.UnfilteredInsertIndex, list.Count);
            foreach (object item in items.Where(item => item != null))
            {
                // Only items already in the target list are removed before inserting. On a move,
                // the library's default handler also removes the items from the source list. Here,
                // a drop between two different lists leaves them in the source list as well.
                int oldIndex = list.IndexOf(item);
                if (oldIndex >= 0)
                {
                    list.RemoveAt(oldIndex);
                    if (oldIndex < index)
                    {
                        index--;
                    }
                }
                list.Insert(index++, item);
            }
        }
    }

    public static class DragDrop
    {
        public static readonly IDropTarget DefaultDropHandlerM = new DefaultDropHandler();

        private static DragInfo currentDrag;
        private static Point dragStart;
        private static bool pressedInTextBox;
        private static object pressedItem;
        private static List<object> pressedSelection;
        private static Adorner adorner;

        public static readonly DependencyProperty IsDragSourceProperty =
            DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty =
            DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDropTargetChanged));

        public static readonly DependencyProperty DropHandlerProperty =
            DependencyProperty.RegisterAttached("DropHandler", typeof(IDropTarget), typeof(DragDrop));

        public static bool GetIsDragSource(UIElement target) { return (bool)target.GetValue(IsDragSourceProperty); }
        public static void SetIsDragSource(UIElement target, bool value) { target.SetValue(IsDragSourceProperty, value); }
        public static bool GetIsDropTarget(UIElement target) { return (bool)target.GetValue(IsDropTargetProperty); }
        public static void SetIsDropTarget(UIElement target, bool value) { target.SetValue(IsDropTargetProperty, value); }
        public static IDropTarget GetDropHandler(UIElement target) { return (IDropTarget)target.GetValue(DropHandlerProperty); }
        public static void SetDropHandler(UIElement target, IDropTarget value) { target.SetValue(DropHandlerProperty, value); }

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)d;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += OnDragSourceMouseDown;
                element.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(OnDragSourceMouseDownDone), true);
                element.PreviewMouseLeftButtonUp += OnDragSourceMouseUp;
                element.PreviewMouseMove += OnDragSourceMouseMove;
            }
        }

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)d;
            if ((bool)e.NewValue)
            {
                element.AllowDrop = true;
                element.PreviewDragOver += OnDropTargetDragOver;
                element.PreviewDragLeave += (s, args) => RemoveAdorner();
                element.PreviewDrop += OnDropTargetDrop;
            }
        }

        /// <summary>
        /// A press inside a text box selects text and starts no drag. A plain press on one of
        /// several selected rows keeps the selection, so that all of them can be dragged.
        /// </summary>
        private static void OnDragSourceMouseDown(object sender, MouseButtonEventArgs e)
        {
            MultiSelector source = sender as MultiSelector;
            dragStart = e.GetPosition((IInputElement)sender);
            pressedItem = null;
            pressedSelection = null;
            pressedInTextBox = false;
            for (DependencyObject d = e.OriginalSource as DependencyObject; d != null && d != sender; d = d is Visual ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d))
            {
                pressedInTextBox |= d is TextBoxBase;
            }
            DependencyObject container = source != null ? ItemsControl.ContainerFromElement(source, e.OriginalSource as DependencyObject) : null;
            object item = container != null ? source.ItemContainerGenerator.ItemFromContainer(container) : null;
            if (!pressedInTextBox && item != null && source.SelectedItems.Count > 1 && source.SelectedItems.Contains(item) && Keyboard.Modifiers == ModifierKeys.None)
            {
                pressedItem = item;
                pressedSelection = source.SelectedItems.Cast<object>().ToList();
                e.Handled = true;
            }
        }

        /// <summary>
        /// A DataGrid cell selects its row on a press even when the press is handled, so the kept
        /// selection is put back after it.
        /// </summary>
        private static void OnDragSourceMouseDownDone(object sender, MouseButtonEventArgs e)
        {
            MultiSelector source = sender as MultiSelector;
            if (source != null && pressedSelection != null)
            {
                foreach (object item in pressedSelection.Where(item => !source.SelectedItems.Contains(item)))
                {
                    source.SelectedItems.Add(item);
                }
            }
        }

        /// <summary>
        /// Released without a drag: the selection narrows to the pressed row, as a plain click does.
        /// </summary>
        private static void OnDragSourceMouseUp(object sender, MouseButtonEventArgs e)
        {
            MultiSelector source = sender as MultiSelector;
            if (source != null && pressedItem != null)
            {
                source.UnselectAll();
                source.SelectedItem = pressedItem;
            }
            pressedItem = null;
            pressedSelection = null;
        }

        private static void OnDragSourceMouseMove(object sender, MouseEventArgs e)
        {
            MultiSelector source = sender as MultiSelector;
            Vector moved = e.GetPosition(source) - dragStart;
            if (source == null || e.LeftButton != MouseButtonState.Pressed || currentDrag != null || pressedInTextBox
                || (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance)
                || ItemsControl.ContainerFromElement(source, e.OriginalSource as DependencyObject) == null)
            {
                return;
            }
            List<object> selected = pressedSelection ?? source.SelectedItems.Cast<object>().ToList();
            if (selected.Count == 0)
            {
                return;
            }
            currentDrag = new DragInfo { VisualSource = source, Data = selected.Count == 1 ? selected[0] : selected };
            try
            {
                System.Windows.DragDrop.DoDragDrop(source, new DataObject(typeof(DragInfo), currentDrag), DragDropEffects.Move);
            }
            finally
            {
                currentDrag = null;
                pressedItem = null;
                pressedSelection = null;
                RemoveAdorner();
            }
        }

        private static DropInfo MakeDropInfo(UIElement target, DragEventArgs e)
        {
            ItemsControl itemsControl = target as ItemsControl;
            int index = itemsControl != null ? itemsControl.Items.Count : 0;
            FrameworkElement container = itemsControl != null ? ItemsControl.ContainerFromElement(itemsControl, e.OriginalSource as DependencyObject) as FrameworkElement : null;
            if (container != null)
            {
                index = itemsControl.ItemContainerGenerator.IndexFromContainer(container);
                if (e.GetPosition(container).Y > container.ActualHeight / 2)
                {
                    index++;
                }
            }
            return new DropInfo { Data = currentDrag.Data, DragInfo = currentDrag, VisualTarget = target, UnfilteredInsertIndex = index, Effects = DragDropEffects.None };
        }

        private static void OnDropTargetDragOver(object sender, DragEventArgs e)
        {
            UIElement target = (UIElement)sender;
            IDropTarget handler = GetDropHandler(target) ?? DefaultDropHandlerM;
            RemoveAdorner();
            e.Effects = DragDropEffects.None;
            if (currentDrag != null)
            {
                DropInfo dropInfo = MakeDropInfo(target, e);
                handler.DragOver(dropInfo);
                e.Effects = dropInfo.Effects;
                if (dropInfo.DropTargetAdorner == DropTargetAdorners.Insert && dropInfo.Effects != DragDropEffects.None)
                {
                    ShowInsertionLine(target, dropInfo.UnfilteredInsertIndex);
                }
            }
            e.Handled = true;
        }

        private static void OnDropTargetDrop(object sender, DragEventArgs e)
        {
            UIElement target = (UIElement)sender;
            IDropTarget handler = GetDropHandler(target) ?? DefaultDropHandlerM;
            RemoveAdorner();
            if (currentDrag != null)
            {
                handler.Drop(MakeDropInfo(target, e));
            }
            e.Handled = true;
        }

        private static void ShowInsertionLine(UIElement target, int index)
        {
            ItemsControl itemsControl = target as ItemsControl;
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(target);
            if (itemsControl == null || layer == null)
            {
                return;
            }
            double y = 0;
            FrameworkElement container = itemsControl.ItemContainerGenerator.ContainerFromIndex(Math.Max(index - 1, 0)) as FrameworkElement;
            if (container != null)
            {
                y = container.TranslatePoint(new Point(0, index > 0 ? container.ActualHeight : 0), target).Y;
            }
            adorner = new DropTargetInsertionAdorner(target, y);
            layer.Add(adorner);
        }

        private static void RemoveAdorner()
        {
            if (adorner != null)
            {
                AdornerLayer layer = AdornerLayer.GetAdornerLayer(adorner.AdornedElement);
                if (layer != null)
                {
                    layer.Remove(adorner);
                }
                adorner = null;
            }
        }
    }
}
