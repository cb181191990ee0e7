// Stand-in for Telerik's RadDragAndDropManager (Telerik RadControls for Silverlight,
// Telerik.Windows.Controls.DragDrop), which can't be had here. Written from its callers: the drag
// and drop handlers of MainContent_Methods.cs, their registration in MainContent.xaml.cs, and the
// AllowDrag/AllowDrop settings of ThumbnailList.xaml. A small mouse-driven drag and drop manager.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Telerik.Windows.Controls.DragDrop
{
    /// <summary>
    /// Drags elements that allow dragging onto elements that allow dropping, with the left mouse
    /// button. Pressing on an element that allows dragging and moving more than a few pixels raises
    /// DragQuery on it; once accepted, its drag cue follows the pointer and, over each element that
    /// allows dropping, DropQuery and then DropInfo (DropPossible or DropImpossible) are raised on
    /// that element, and DropInfo (DropImpossible) on the one the pointer leaves. Releasing the
    /// button over an element that accepted the drop raises DragInfo (DragComplete) on the source,
    /// then DropInfo (DropComplete) on the destination. Escape, a lost mouse capture, a refused drop
    /// or a drop on the source itself raise DropInfo (DropCancel) on the destination instead.
    /// Each event goes from the element it is raised on up the visual tree, to the handlers added
    /// with the Add...Handler methods, until one sets Handled.
    /// </summary>
    public static class RadDragAndDropManager
    {
        #region Attached properties

        public static readonly DependencyProperty AllowDragProperty =
            DependencyProperty.RegisterAttached("AllowDrag", typeof(bool), typeof(RadDragAndDropManager),
                                                new PropertyMetadata(false, OnAllowDragChanged));

        public static readonly DependencyProperty AllowDropProperty =
            DependencyProperty.RegisterAttached("AllowDrop", typeof(bool), typeof(RadDragAndDropManager),
                                                new PropertyMetadata(false));

        /// <summary>
        /// The handlers added to an element.
        /// </summary>
        static readonly DependencyProperty HandlersProperty =
            DependencyProperty.RegisterAttached("Handlers", typeof(Handlers), typeof(RadDragAndDropManager), null);

        public static bool GetAllowDrag(DependencyObject obj)
        {
            return (bool)obj.GetValue(AllowDragProperty);
        }

        public static void SetAllowDrag(DependencyObject obj, bool value)
        {
            obj.SetValue(AllowDragProperty, value);
        }

        public static bool GetAllowDrop(DependencyObject obj)
        {
            return (bool)obj.GetValue(AllowDropProperty);
        }

        public static void SetAllowDrop(DependencyObject obj, bool value)
        {
            obj.SetValue(AllowDropProperty, value);
        }

        #endregion

        #region Handlers

        class Handlers
        {
            public readonly List<EventHandler<DragDropQueryEventArgs>> DragQuery = new List<EventHandler<DragDropQueryEventArgs>>();
            public readonly List<EventHandler<DragDropEventArgs>> DragInfo = new List<EventHandler<DragDropEventArgs>>();
            public readonly List<EventHandler<DragDropQueryEventArgs>> DropQuery = new List<EventHandler<DragDropQueryEventArgs>>();
            public readonly List<EventHandler<DragDropEventArgs>> DropInfo = new List<EventHandler<DragDropEventArgs>>();
        }

        static Handlers GetHandlers(DependencyObject target)
        {
            Handlers handlers = target.GetValue(HandlersProperty) as Handlers;
            if (handlers == null)
            {
                handlers = new Handlers();
                target.SetValue(HandlersProperty, handlers);
            }

            return handlers;
        }

        /// <summary>
        /// DragQuery: raised on the source when a drag is about to start.
        /// </summary>
        public static void AddDragQueryHandler(DependencyObject target, EventHandler<DragDropQueryEventArgs> handler)
        {
            GetHandlers(target).DragQuery.Add(handler);
        }

        /// <summary>
        /// DragInfo: raised on the source when its drag completes.
        /// </summary>
        public static void AddDragInfoHandler(DependencyObject target, EventHandler<DragDropEventArgs> handler)
        {
            GetHandlers(target).DragInfo.Add(handler);
        }

        /// <summary>
        /// DropQuery: raised on the element under the pointer that allows dropping.
        /// </summary>
        public static void AddDropQueryHandler(DependencyObject target, EventHandler<DragDropQueryEventArgs> handler)
        {
            GetHandlers(target).DropQuery.Add(handler);
        }

        /// <summary>
        /// DropInfo: raised on the destination when a drop there becomes possible or impossible,
        /// completes or is cancelled.
        /// </summary>
        public static void AddDropInfoHandler(DependencyObject target, EventHandler<DragDropEventArgs> handler)
        {
            GetHandlers(target).DropInfo.Add(handler);
        }

        /// <summary>
        /// Raises an event on element and then on each of its visual ancestors, until Handled.
        /// </summary>
        static void Raise<T>(FrameworkElement element, Func<Handlers, List<EventHandler<T>>> select, T args) where T : DragDropEventArgs
        {
            for (DependencyObject d = element; d != null && !args.Handled; d = VisualTreeHelper.GetParent(d))
            {
                Handlers handlers = d.GetValue(HandlersProperty) as Handlers;
                if (handlers == null)
                {
                    continue;
                }

                foreach (EventHandler<T> handler in select(handlers).ToArray())
                {
                    if (args.Handled)
                    {
                        return;
                    }

                    handler(d, args);
                }
            }
        }

        #endregion

        /// <summary>
        /// Makes a drag cue the size of source, half transparent; the caller gives it its content.
        /// </summary>
        public static DragVisualCue GenerateVisualCue(FrameworkElement source)
        {
            return new DragVisualCue()
            {
                Width = source.ActualWidth,
                Height = source.ActualHeight,
                Opacity = 0.7,
                IsHitTestVisible = false
            };
        }

        #region Dragging

        /// <summary>
        /// How far, in pixels either way, the pointer moves with the button down before a drag starts.
        /// </summary>
        const double DragThreshold = 4;

        static readonly MouseButtonEventHandler mouseLeftButtonDownHandler = OnMouseLeftButtonDown;
        static readonly MouseButtonEventHandler mouseLeftButtonUpHandler = OnMouseLeftButtonUp;
        static readonly KeyEventHandler keyDownHandler = OnKeyDown;

        /// <summary>
        /// The element the button was pressed on, holding the mouse capture; null when no button is down.
        /// </summary>
        static FrameworkElement pressedElement;
        static Point pressPoint;
        /// <summary>
        /// Where in the pressed element the button went down, so the cue keeps that point under the pointer.
        /// </summary>
        static Point grabOffset;
        /// <summary>
        /// The running drag; null until DragQuery has accepted it.
        /// </summary>
        static DragDropOptions options;
        static Popup cuePopup;
        static bool dropPossible;

        static void OnAllowDragChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = d as UIElement;
            if (element == null)
            {
                return;
            }

            // Handled presses count too: a ListBoxItem handles the press that selects it.
            if ((bool)e.NewValue)
            {
                element.AddHandler(UIElement.MouseLeftButtonDownEvent, mouseLeftButtonDownHandler, true);
            }
            else
            {
                element.RemoveHandler(UIElement.MouseLeftButtonDownEvent, mouseLeftButtonDownHandler);
            }
        }

        static void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // An element inside that allows dragging already took this press.
            if (pressedElement != null)
            {
                return;
            }

            FrameworkElement element = sender as FrameworkElement;
            if (element == null || !element.CaptureMouse())
            {
                return;
            }

            pressedElement = element;
            pressPoint = e.GetPosition(null);
            grabOffset = e.GetPosition(element);

            element.MouseMove += OnMouseMove;
            element.AddHandler(UIElement.MouseLeftButtonUpEvent, mouseLeftButtonUpHandler, true);
            element.LostMouseCapture += OnLostMouseCapture;
            Application.Current.RootVisual.AddHandler(UIElement.KeyDownEvent, keyDownHandler, true);
        }

        static void OnMouseMove(object sender, MouseEventArgs e)
        {
            Point point = e.GetPosition(null);

            if (options == null)
            {
                if (Math.Abs(point.X - pressPoint.X) < DragThreshold && Math.Abs(point.Y - pressPoint.Y) < DragThreshold)
                {
                    return;
                }

                DragDropOptions dragOptions = new DragDropOptions() { Source = pressedElement, Status = DragStatus.DragQuery, CurrentDragPoint = point };
                DragDropQueryEventArgs query = new DragDropQueryEventArgs(dragOptions);
                Raise(pressedElement, h => h.DragQuery, query);

                if (query.QueryResult != true)
                {
                    EndPress();
                    return;
                }

                options = dragOptions;
                cuePopup = new Popup() { Child = options.DragCue as UIElement };
            }

            options.CurrentDragPoint = point;
            cuePopup.HorizontalOffset = point.X - grabOffset.X;
            cuePopup.VerticalOffset = point.Y - grabOffset.Y;
            cuePopup.IsOpen = true;

            UpdateDestination();
        }

        /// <summary>
        /// Finds the element under the pointer that allows dropping and asks it about the drop.
        /// </summary>
        static void UpdateDestination()
        {
            FrameworkElement destination = FindDropTarget(options.CurrentDragPoint);

            if (options.Destination != null && options.Destination != destination)
            {
                // The element the pointer leaves hears that a drop there is no longer possible.
                RaiseDropInfo(options, DragStatus.DropImpossible);
            }

            options.Destination = destination;
            dropPossible = false;

            if (destination == null)
            {
                return;
            }

            options.Status = DragStatus.DropDestinationQuery;
            DragDropQueryEventArgs query = new DragDropQueryEventArgs(options);
            Raise(destination, h => h.DropQuery, query);
            dropPossible = query.QueryResult == true;

            RaiseDropInfo(options, dropPossible ? DragStatus.DropPossible : DragStatus.DropImpossible);
        }

        /// <summary>
        /// The topmost element at point (root visual coordinates) that allows dropping, or null.
        /// </summary>
        static FrameworkElement FindDropTarget(Point point)
        {
            foreach (UIElement element in VisualTreeHelper.FindElementsInHostCoordinates(point, Application.Current.RootVisual))
            {
                if (GetAllowDrop(element))
                {
                    return element as FrameworkElement;
                }
            }

            return null;
        }

        static void RaiseDropInfo(DragDropOptions dragOptions, DragStatus status)
        {
            dragOptions.Status = status;
            Raise(dragOptions.Destination, h => h.DropInfo, new DragDropEventArgs(dragOptions));
        }

        static void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DragDropOptions dragOptions = options;
            bool possible = dropPossible;

            // Cleared first: the handlers below may take the source out of the visual tree, which
            // ends its mouse capture.
            EndPress();

            // The button went up without a drag: a click.
            if (dragOptions == null)
            {
                return;
            }

            // A drop on the source itself moves nothing, so it ends as a cancel.
            if (possible && dragOptions.Destination != dragOptions.Source)
            {
                dragOptions.Status = DragStatus.DragComplete;
                Raise(dragOptions.Source, h => h.DragInfo, new DragDropEventArgs(dragOptions));

                RaiseDropInfo(dragOptions, DragStatus.DropComplete);
            }
            else if (dragOptions.Destination != null)
            {
                RaiseDropInfo(dragOptions, DragStatus.DropCancel);
            }
        }

        static void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                CancelDrag();
            }
        }

        static void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            CancelDrag();
        }

        static void CancelDrag()
        {
            DragDropOptions dragOptions = options;
            EndPress();

            if (dragOptions != null && dragOptions.Destination != null)
            {
                RaiseDropInfo(dragOptions, DragStatus.DropCancel);
            }
        }

        /// <summary>
        /// Unhooks the pressed element, releases the mouse and hides the cue.
        /// </summary>
        static void EndPress()
        {
            if (pressedElement == null)
            {
                return;
            }

            pressedElement.MouseMove -= OnMouseMove;
            pressedElement.RemoveHandler(UIElement.MouseLeftButtonUpEvent, mouseLeftButtonUpHandler);
            pressedElement.LostMouseCapture -= OnLostMouseCapture;
            Application.Current.RootVisual.RemoveHandler(UIElement.KeyDownEvent, keyDownHandler);
            pressedElement.ReleaseMouseCapture();

            if (cuePopup != null)
            {
                cuePopup.IsOpen = false;
                cuePopup.Child = null;
                cuePopup = null;
            }

            pressedElement = null;
            options = null;
            dropPossible = false;
        }

        #endregion
    }
}
