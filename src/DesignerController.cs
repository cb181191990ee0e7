/*
 * Tracks one selected element on a design canvas and keeps a BBoxElement frame drawn around it,
 * converting between element coordinates and the scaled coordinates of the Viewbox's first child
 * Border. SetCanvas must run before anything is selected, because the frame is placed on that
 * canvas and sized through that Border's RenderTransform. Elements registered with Add become
 * selected on a mouse press or, for RichTextBox, on focus. Setting SelectedElement moves the
 * SizeChanged subscription to the new element, rebuilds or removes the frame and raises
 * SelectedElementChanged. Mouse drags, frame drags and handle drags move or resize the element and
 * raise SelectedObjectDragged.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace USHistoryFlashcards
{
    public class DesignerController : DependencyObject
    {
        public delegate void OnSelectedElementChanged(FrameworkElement elem);
        /// <summary>
        /// Raised after every selection change with the new element, which is null when the
        /// selection is cleared.
        /// </summary>
        public event OnSelectedElementChanged SelectedElementChanged;
        public delegate void OnSelectedObjectDragged();
        /// <summary>
        /// Raised after the selected element is moved or resized through the frame or a mouse drag,
        /// not when the selection itself changes.
        /// </summary>
        public event OnSelectedObjectDragged SelectedObjectDragged;
        public static readonly DependencyProperty SelectedElementProperty = DependencyProperty.Register(
            "SelectedElementProperty",
            typeof(FrameworkElement),
            typeof(DesignerController),
            new PropertyMetadata(null, SelectedElementChangedCallback));
        public FrameworkElement SelectedElement
        {
            get { return GetValue(SelectedElementProperty) as FrameworkElement; }
            set { SetValue(SelectedElementProperty, value); }
        }
        /// <summary>
        /// Runs on every change of SelectedElement, so the SizeChanged handler always follows the
        /// current element, and the frame is rebuilt or removed before listeners hear of the
        /// change.
        /// </summary>
        private static void SelectedElementChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            DesignerController controller = sender as DesignerController;
            {
                FrameworkElement oldElem = e.OldValue as FrameworkElement;
                if (oldElem != null)
                {
                    // The old element is collapsed and then made visible again, so it ends up
                    // visible.
                    oldElem.Visibility = Visibility.Collapsed;
                    oldElem.Visibility = Visibility.Visible;
                }
            }
            {
                FrameworkElement oldElem = e.OldValue as FrameworkElement;
                if (oldElem != null)
                {
                    oldElem.SizeChanged -= controller.SelectedElementSizeChanged;
                }
            }
            {
                FrameworkElement newElem = e.NewValue as FrameworkElement;
                if (newElem != null)
                {
                    // SelectedElement already holds the new value here, so this subscribes
                    // newElem.
                    controller.SelectedElement.SizeChanged += new SizeChangedEventHandler(controller.SelectedElementSizeChanged);
                }
            }

            // When the new value is null, this removes the frame.
            controller.UpdateSelectedElement();

            // changed event
            if (controller.SelectedElementChanged != null)
            {
                controller.SelectedElementChanged(e.NewValue as FrameworkElement);
            }
        }

        private Canvas board;
        private Viewbox vb;
        private BBoxElement elemBBox;

        /// <summary>
        /// Must be called before any element is selected, since UpdateSelectedElement and the drag
        /// handlers read board and vb.
        /// </summary>
        public void SetCanvas(Canvas board, Viewbox vb)
        {
            this.board = board;
            this.vb = vb;

            // Resizing the Viewbox changes its scale, so the frame is recomputed.
            this.vb.SizeChanged += new SizeChangedEventHandler(vb_SizeChanged);
        }

        void vb_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdateSelectedElement();
        }

        /// <summary>
        /// Images get a hand cursor plus the press, move and release drag handlers. A RichTextBox
        /// gets no drag handlers and is selected when it gains focus. Any other element gets the
        /// drag handlers.
        /// </summary>
        public void Add(FrameworkElement elem)
        {
            if (elem is ImageAsset)
            {
                ImageAsset ia = elem as ImageAsset;
                ia.Cursor = Cursors.Hand;

                elem.MouseLeftButtonDown += new MouseButtonEventHandler(ElemMouseLeftButtonDown);
                elem.MouseLeftButtonUp += new MouseButtonEventHandler(ElemMouseLeftButtonUp);
                elem.MouseMove += new MouseEventHandler(ElemMouseMove);
            }
            else if (elem is RichTextBox)
            {
                elem.GotFocus += new RoutedEventHandler(TextMouseGotFocus);
                elem.LostFocus += new RoutedEventHandler(TextMouseLostFocus);
            }
            else
            {
                elem.MouseLeftButtonDown += new MouseButtonEventHandler(ElemMouseLeftButtonDown);
                elem.MouseLeftButtonUp += new MouseButtonEventHandler(ElemMouseLeftButtonUp);
                elem.MouseMove += new MouseEventHandler(ElemMouseMove);
            }
        }
        private static void DebugLog(string e)
        {
        }
        /// <summary>
        /// With no selection, the frame is removed and dropped, so the next selection creates a new
        /// frame with fresh subscriptions.
        /// </summary>
        public void UpdateSelectedElement()
        {
            if (this.SelectedElement != null)
            {
                if (this.elemBBox == null)
                {
                    this.elemBBox = new BBoxElement();
                    this.board.Children.Add(this.elemBBox);
                    this.elemBBox.ControlPointDragged += new BBoxElement.OnControlPointDragged(elemBBox_ControlPointDragged);
                    this.elemBBox.Dragged += new BBoxElement.OnDragged(elemBBox_Dragged);
                }
                // An explicit Width or Height wins; when it is NaN (auto), the laid-out size is
                // used instead.
                double x = (double.IsNaN(this.SelectedElement.Width)) ? this.SelectedElement.ActualWidth : this.SelectedElement.Width;
                double y = (double.IsNaN(this.SelectedElement.Height)) ? this.SelectedElement.ActualHeight : this.SelectedElement.Height;
                // Canvas.GetLeft and GetTop return NaN when the element has no position set.
                double elx = Canvas.GetLeft(this.SelectedElement);
                double ely = Canvas.GetTop(this.SelectedElement);
                Border brd = VisualTreeHelper.GetChild(this.vb, 0) as Border;
                // Size and position both go through the Border's transform; with a ScaleTransform
                // of 2, an element of 100x50 at (10,20) gives a frame of 200x100 at (20,40).
                var st = brd.RenderTransform;
                var transformed = st.Transform(new Point(x, y));
                elemBBox.Width = transformed.X;
                elemBBox.Height = transformed.Y;
                transformed = st.Transform(new Point(elx, ely));
                Canvas.SetLeft(elemBBox, transformed.X);
                Canvas.SetTop(elemBBox, transformed.Y);
            }
            else
            {
                if (this.elemBBox != null)
                {
                    this.board.Children.Remove(this.elemBBox);
                    this.elemBBox = null;
                }
            }
        }

        private void SelectedElementSizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.UpdateSelectedElement();
        }
        private double Select(double a, double b)
        {
            return (double.IsNaN(a)) ? b : a;
        }
        /// <summary>
        /// Reads the frame's size after a handle drag and maps it back through the inverse scale
        /// into element units. It then shifts the left edge when code bit 2 is set and the top edge
        /// when bit 1 is set; with scale 2, dx 10 and bit 2 set, Left drops by 5. Expects the
        /// Border's RenderTransform to be a ScaleTransform.
        /// </summary>
        private void elemBBox_ControlPointDragged(object sender, double dx, double dy, int code)
        {
            Border brd = VisualTreeHelper.GetChild(this.vb, 0) as Border;
            ScaleTransform scale = brd.RenderTransform as ScaleTransform;
            var transformedSize = scale.Inverse.Transform(new Point(this.elemBBox.Width, this.elemBBox.Height));
            this.SelectedElement.Width = transformedSize.X;
            this.SelectedElement.Height = transformedSize.Y;
            if ((code & 2) == 2)
            {
                var transformedDir = scale.Inverse.Transform(new Point(dx, 0.0));
                Canvas.SetLeft(this.SelectedElement, Canvas.GetLeft(this.SelectedElement) - transformedDir.X);
            }
            if ((code & 1) == 1)
            {
                var transformedDir = scale.Inverse.Transform(new Point(0.0, dy));
                Canvas.SetTop(this.SelectedElement, Canvas.GetTop(this.SelectedElement) - transformedDir.Y);
            }
            // Re-derives the frame's size and position from the updated element.
            this.UpdateSelectedElement();

            this.InvokeSelectedObjectDragged();
        }

        /// <summary>
        /// dx and dy are in frame units, so the element moves by the inverse-scaled amount and the
        /// frame by the raw amount; at scale 2, a drag of 20 moves the element 10 and the frame 20.
        /// </summary>
        private void elemBBox_Dragged(object sender, double dx, double dy)
        {
            Border brd = VisualTreeHelper.GetChild(this.vb, 0) as Border;
            ScaleTransform scaleTransform = brd.RenderTransform as ScaleTransform;
            var transformedDir = scaleTransform.Inverse.Transform(new Point(dx, dy));
            Canvas.SetLeft(this.SelectedElement, transformedDir.X + Canvas.GetLeft(this.SelectedElement));
            Canvas.SetTop(this.SelectedElement, transformedDir.Y + Canvas.GetTop(this.SelectedElement));
            Canvas.SetLeft(this.elemBBox, dx + Canvas.GetLeft(this.elemBBox));
            Canvas.SetTop(this.elemBBox, dy + Canvas.GetTop(this.elemBBox));
            this.InvokeSelectedObjectDragged();
        }

        /// <summary>
        /// Last pointer position relative to the root, set on press and cleared on release; a
        /// non-null value means a drag is in progress.
        /// </summary>
        Nullable<Point> mouseDownPt;

        /// <summary>
        /// Losing focus does not clear the selection.
        /// </summary>
        private void TextMouseLostFocus(object sender, RoutedEventArgs e)
        {
            DebugLog("LF");
        }
        private void TextMouseGotFocus(object sender, RoutedEventArgs e)
        {
            this.SelectedElement = sender as FrameworkElement;
            DebugLog("GF");
        }
        private void ElemMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Selecting first creates the frame through UpdateSelectedElement, which ElemMouseMove
            // then moves. Capturing the mouse keeps move and release events arriving when the
            // pointer leaves the element.
            this.SelectedElement = sender as FrameworkElement;
            (sender as UIElement).CaptureMouse();
            mouseDownPt = e.GetPosition(null);
            // Marking the press handled stops it from bubbling to parent elements.
            e.Handled = true;


        }
        private void ElemMouseMove(object sender, MouseEventArgs e)
        {
            if (mouseDownPt != null)
            {
                var mouseMovePt = e.GetPosition(null);
                // Passes the change since the previous event, then stores the new point so each
                // delta is incremental; a press at (100,100) followed by a move to (110,105) moves
                // the frame by (10,5).
                elemBBox_Dragged(elemBBox, mouseMovePt.X - mouseDownPt.Value.X, mouseMovePt.Y - mouseDownPt.Value.Y);
                mouseDownPt = mouseMovePt;
            }
        }
        private void ElemMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clearing the point ends the drag, so later moves without a press do nothing.
            mouseDownPt = null;
            (sender as UIElement).ReleaseMouseCapture();

        }

        /// <summary>
        /// Raises SelectedObjectDragged only when there is a subscriber.
        /// </summary>
        private void InvokeSelectedObjectDragged()
        {
            if (this.SelectedObjectDragged != null)
            {
                this.SelectedObjectDragged();
            }
        }
    }
}
