/*
 * Draws a selection frame with eight square resize handles and turns mouse drags on it into
 * events. Pressing the frame or a handle captures the mouse and records a point; each move then
 * reports the delta from the previous move and stores the new point, so offsets are incremental.
 * Frame drags raise Dragged with raw deltas. Handle drags first resize this box and then raise
 * ControlPointDragged with the signed size change and a bit mask naming the edges moved. The frame
 * and the handles keep separate drag points, so the two gestures are tracked independently.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace USHistoryFlashcards
{
    public class BBoxElement : Grid
    {
        public delegate void OnControlPointDragged(object sender, double offsetX, double offsetY, int draggingBits);
        public delegate void OnDragged(object sender, double offsetX, double offsetY);

        public event OnControlPointDragged ControlPointDragged;
        public event OnDragged Dragged;

        /// <summary>
        /// Holds the latest pointer position while a handle is held; null means no resize drag is
        /// in progress.
        /// </summary>
        private Point? mDragStartPoint;
        /// <summary>
        /// Holds the latest pointer position while the frame body is dragged.
        /// </summary>
        private Point? mLastDragPoint;

        private const int CONTROL_POINT_SIZE = 9;

        private static readonly Brush m_controlPointFill = new SolidColorBrush(Colors.White);
        private static readonly Brush m_controlPointStroke = new SolidColorBrush(Color.FromArgb(255, 100, 149, 237));
        private static readonly Brush m_backgroundFill = new SolidColorBrush(Color.FromArgb(255, 100, 149, 237));

        /// <summary>
        /// The body is an unfilled frame, so a click inside it still reaches the selected item;
        /// dragging the frame moves the item, dragging one of the eight handles resizes it.
        /// </summary>
        public BBoxElement()
        {
            Rectangle body = new Rectangle
            {
                Stroke = m_controlPointStroke,
                StrokeThickness = 2,
                Cursor = Cursors.Hand
            };

            body.MouseLeftButtonDown += new MouseButtonEventHandler(OnRectanglePressed);
            body.MouseLeftButtonUp += new MouseButtonEventHandler(OnRectangleReleased);
            body.MouseMove += new MouseEventHandler(OnDraggingRectangle);

            Children.Add(body);

            CreateThumb(HorizontalAlignment.Left, VerticalAlignment.Top);
            CreateThumb(HorizontalAlignment.Center, VerticalAlignment.Top);
            CreateThumb(HorizontalAlignment.Right, VerticalAlignment.Top);
            CreateThumb(HorizontalAlignment.Left, VerticalAlignment.Center);
            CreateThumb(HorizontalAlignment.Right, VerticalAlignment.Center);
            CreateThumb(HorizontalAlignment.Left, VerticalAlignment.Bottom);
            CreateThumb(HorizontalAlignment.Center, VerticalAlignment.Bottom);
            CreateThumb(HorizontalAlignment.Right, VerticalAlignment.Bottom);
        }

        void OnDraggingRectangle(object sender, MouseEventArgs e)
        {
            if (mLastDragPoint != null)
            {
                // Positions are taken relative to the root rather than to this box, so successive
                // readings share one frame of reference even as the box moves.
                Point pointerPosition = e.GetPosition(null);
                if (Dragged != null)
                {
                    Dragged(this, pointerPosition.X - mLastDragPoint.Value.X, pointerPosition.Y - mLastDragPoint.Value.Y);
                }
                mLastDragPoint = pointerPosition;
            }
        }

        void OnRectangleReleased(object sender, MouseButtonEventArgs e)
        {
            mLastDragPoint = null;

            Rectangle thumb = sender as Rectangle;
            // Releasing capture ends the drag, so later mouse events are routed normally again.
            thumb.ReleaseMouseCapture();
        }

        void OnRectanglePressed(object sender, MouseButtonEventArgs e)
        {
            mLastDragPoint = e.GetPosition(null);
            // Marking the press handled keeps it from bubbling to ancestor elements.
            e.Handled = true;

            Rectangle thumb = sender as Rectangle;
            // Capture keeps move and release events coming to this rectangle even when a fast drag
            // leaves it.
            thumb.CaptureMouse();
        }

        private void CreateThumb(HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment)
        {
            // The margin is minus half the handle size, which is 9 / 2 = 4 in integer arithmetic.
            // Each 9-pixel square therefore overhangs the frame edge by four pixels and sits
            // roughly centred on it.
            Rectangle result = new Rectangle
            {
                Height = CONTROL_POINT_SIZE,
                Width = CONTROL_POINT_SIZE,
                Margin = new Thickness(-CONTROL_POINT_SIZE / 2, -CONTROL_POINT_SIZE / 2, -CONTROL_POINT_SIZE / 2, -CONTROL_POINT_SIZE / 2),
                Fill = m_controlPointFill,
                Stroke = m_backgroundFill,
                StrokeThickness = 1,
                VerticalAlignment = verticalAlignment,
                HorizontalAlignment = horizontalAlignment,
                Cursor = GetCursorForThumb(horizontalAlignment, verticalAlignment)
            };

            result.MouseLeftButtonDown += new MouseButtonEventHandler(OnControlPointPressed);
            result.MouseLeftButtonUp += new MouseButtonEventHandler(OnControlPointReleased);
            result.MouseMove += new MouseEventHandler(OnDraggingControlPoint);

            Children.Add(result);
        }

        /// <summary>
        /// Side handles get straight arrows and corners get diagonal ones; top-left and
        /// bottom-right share the NWSE arrow, while the other two corners use NESW.
        /// </summary>
        private static Cursor GetCursorForThumb(HorizontalAlignment h, VerticalAlignment v)
        {
            if (v == VerticalAlignment.Center)
            {
                return Cursors.SizeWE;
            }
            if (h == HorizontalAlignment.Center)
            {
                return Cursors.SizeNS;
            }
            if (v == VerticalAlignment.Top)
            {
                return h == HorizontalAlignment.Left ? Cursors.SizeNWSE : Cursors.SizeNESW;
            }

            if (v == VerticalAlignment.Bottom)
            {
                return h == HorizontalAlignment.Left ? Cursors.SizeNESW : Cursors.SizeNWSE;
            }
            else
            {
                throw new ArgumentOutOfRangeException();
            }
        }

        void OnControlPointPressed(object sender, MouseButtonEventArgs e)
        {
            mDragStartPoint = e.GetPosition(null);
            Rectangle bBoxThumb = sender as Rectangle;
            bBoxThumb.CaptureMouse();
            e.Handled = true;
        }

        void OnControlPointReleased(object sender, MouseButtonEventArgs e)
        {
            // Clearing the point stops OnDraggingControlPoint from resizing on later moves.
            mDragStartPoint = null;
            Rectangle thumb = sender as Rectangle;
            thumb.ReleaseMouseCapture();
        }

        void OnDraggingControlPoint(object sender, MouseEventArgs e)
        {
            Rectangle thumb = sender as Rectangle;

            if (mDragStartPoint != null)
            {
                double offsetX = 0;
                double offsetY = 0;

                Point pointerPosition = e.GetPosition(null);

                // Every handle except the left and right middle ones changes height. Dragging the
                // top handle up by 10 pixels gives a Y delta of -10, which is negated to +10, so
                // the height grows by 10.
                if (thumb.HorizontalAlignment == HorizontalAlignment.Center ||
                    thumb.VerticalAlignment != VerticalAlignment.Center)
                {
                    offsetY = (pointerPosition.Y - mDragStartPoint.Value.Y) * (thumb.VerticalAlignment == VerticalAlignment.Top ? -1 : 1);
                    double newHeight = Height + offsetY;
                    // A non-positive height is rejected, but the offset is still reported below.
                    // If Height was never set it is NaN, the comparison fails, and the box keeps
                    // its size.
                    if (newHeight > 0)
                    {
                        Height = newHeight;
                    }
                }

                // Likewise, every handle except the top and bottom middle ones changes width, with
                // the left column negated.
                if (thumb.VerticalAlignment == VerticalAlignment.Center ||
                    thumb.HorizontalAlignment != HorizontalAlignment.Center)
                {
                    offsetX = (pointerPosition.X - mDragStartPoint.Value.X) * (thumb.HorizontalAlignment == HorizontalAlignment.Left ? -1 : 1);
                    double newWidth = Width + offsetX;
                    if (newWidth > 0)
                    {
                        Width = newWidth;
                    }
                }

                // Edge mask: 1 top, 8 bottom, 2 left, 4 right. The bottom-right corner yields 12,
                // and the left middle handle yields 2.
                int draggingBits = 0;

                if (thumb.VerticalAlignment == VerticalAlignment.Top)
                {
                    draggingBits |= 1;
                }
                else if (thumb.VerticalAlignment == VerticalAlignment.Bottom)
                {
                    draggingBits |= 8;
                }

                if (thumb.HorizontalAlignment == HorizontalAlignment.Left)
                {
                    draggingBits |= 2;
                }
                else if (thumb.HorizontalAlignment == HorizontalAlignment.Right)
                {
                    draggingBits |= 4;
                }

                if (ControlPointDragged != null)
                {
                    ControlPointDragged(this, offsetX, offsetY, draggingBits);
                }

                // Moving the start point forward makes the next offset relative to this move, not
                // to the original press.
                mDragStartPoint = pointerPosition;
            }
        }
    }
}
