/*
 * Makes a scroll bar thumb drag its enclosing ScrollViewer vertically with mouse, touch or stylus.
 * Each press handler records the viewer's vertical offset and the pointer's Y position in viewer
 * coordinates. Each move handler then scrolls to that offset plus the pointer's travel, scaled by
 * the ratio of content height to viewport height. All three input kinds share the saved offset and
 * position, so the latest press sets the drag origin. Release handlers clear the matching flag and
 * drop any capture.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Brimeto.Empower.Hub
{
    public class CustomThumb : Thumb
    {
        /// <summary>
        /// Vertical offset at the last press, used as the base for every move.
        /// </summary>
        private double m_originalOffset;
        /// <summary>
        /// Pointer Y in ScrollViewer coordinates at the last press; moves are measured from it.
        /// </summary>
        private double m_originalDistance;
        /// <summary>
        /// Only moves from this touch device scroll, and only its release ends the touch drag.
        /// </summary>
        private int m_touchID;
        private int m_stylusID;

        #region Data members

        private bool _stylusDown;
        private bool _mouseDown;
        private bool _touchDown;

        #endregion

        #region Constructor

        public CustomThumb() : base() { }

        static CustomThumb()
        {
            // Lets a theme style keyed on the CustomThumb type apply instead of the base Thumb
            // style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CustomThumb), new FrameworkPropertyMetadata(typeof(CustomThumb)));
        }

        /// <summary>
        /// Yields a viewer only when the thumb is templated inside a ScrollBar that is itself
        /// templated inside a ScrollViewer. Otherwise it returns null and the handlers do no
        /// scrolling.
        /// </summary>
        private ScrollViewer GetScrollViewer()
        {
            if (TemplatedParent is ScrollBar)
            {
                if (((ScrollBar)TemplatedParent).TemplatedParent is ScrollViewer)
                {
                    return (ScrollViewer)((ScrollBar)TemplatedParent).TemplatedParent;
                }
            }
            return null;
        }

        #endregion

        #region Mouse event handlers

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            var scrollViewer = GetScrollViewer();
            if (scrollViewer != null)
            {
                Point position = e.GetPosition(scrollViewer);
                _mouseDown = true;
                m_originalOffset = scrollViewer.VerticalOffset;
                m_originalDistance = position.Y;
            }
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            _mouseDown = false;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            e.Handled = true;
            ScrollViewer scrollViewer = GetScrollViewer();
            // WPF also raises mouse events for stylus and touch input, so skipping them while
            // either flag is set keeps one gesture from scrolling twice.
            if (scrollViewer != null && _mouseDown && !_stylusDown && !_touchDown)
            {
                Point position = e.GetPosition(scrollViewer);
                // With an ExtentHeight of 2000 and an ActualHeight of 500, moving the pointer 30
                // units down scrolls the content 120 units down.
                scrollViewer.ScrollToVerticalOffset(m_originalOffset + ((position.Y - m_originalDistance) * scrollViewer.ExtentHeight / scrollViewer.ActualHeight));
            }
        }

        #endregion

        #region Touch event handlers

        protected override void OnTouchDown(TouchEventArgs e)
        {
            base.OnTouchDown(e);
            e.Handled = true;
            m_touchID = e.TouchDevice.Id;
            var scrollViewer = GetScrollViewer();
            if (scrollViewer != null)
            {
                _touchDown = true;
                // Capture keeps move and up events coming after the finger leaves the thumb.
                CaptureTouch(e.TouchDevice);
                Point position = e.GetTouchPoint(scrollViewer).Position;
                m_originalOffset = scrollViewer.VerticalOffset;
                m_originalDistance = position.Y;
            }
        }

        protected override void OnTouchUp(TouchEventArgs e)
        {
            base.OnTouchUp(e);
            // Capture is released for whichever device lifts, but the flag is cleared only for the
            // tracked one.
            ReleaseTouchCapture(e.TouchDevice);
            if (e.TouchDevice.Id == m_touchID)
            {
                _touchDown = false;
            }
        }

        protected override void OnTouchMove(TouchEventArgs e)
        {
            base.OnTouchMove(e);

            e.Handled = true;
            ScrollViewer scrollViewer = GetScrollViewer();
            
            if (scrollViewer != null && _touchDown && e.TouchDevice.Id == m_touchID)
            {
                Point position = e.GetTouchPoint(scrollViewer).Position;
                scrollViewer.ScrollToVerticalOffset(m_originalOffset + ((position.Y - m_originalDistance) * scrollViewer.ExtentHeight / scrollViewer.ActualHeight));
            }
        }

        #endregion

        #region Stylus event handlers

        protected override void OnStylusDown(StylusDownEventArgs e)
        {
            base.OnStylusDown(e);
            e.Handled = true;
            m_stylusID = e.StylusDevice.Id;
            ScrollViewer scrollViewer = GetScrollViewer();
            if (scrollViewer != null)
            {
                _stylusDown = true;
                CaptureStylus();
                Point position = e.GetPosition(scrollViewer);
                m_originalOffset = scrollViewer.VerticalOffset;
                m_originalDistance = position.Y;
            }

        }

        protected override void OnStylusUp(StylusEventArgs e)
        {
            base.OnStylusUp(e);
            ReleaseStylusCapture();
            _stylusDown = false;
        }

        protected override void OnStylusMove(StylusEventArgs e)
        {
            base.OnStylusMove(e);            
            e.Handled = true;
            
            ScrollViewer scrollViewer = GetScrollViewer();
            // Unlike touch, stylus moves are not filtered by device id.
            if (scrollViewer != null && _stylusDown)
            {
                Point position = e.GetPosition(scrollViewer);
                scrollViewer.ScrollToVerticalOffset(m_originalOffset + ((position.Y - m_originalDistance) * scrollViewer.ExtentHeight / scrollViewer.ActualHeight));
            }
        }

        #endregion
    }
}
