/*
 * A horizontal scroll bar that, during a left-button drag, rejects value changes running opposite
 * to the drag direction. OnPreviewMouseMove records whether the button is held and which way the
 * pointer moved since the previous move. OnValueChanged compares that direction with the one
 * stored at the previous value change and reverts any change going the other way. Every handled
 * value change clears the press-move flag, so each filtered change needs a fresh pressed move
 * before it.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace DordaVio.Toolbox.Displays.MetricOverviewChart.Controls
{
    public class FilteredHorizontalScrollBar : ScrollBar
    {
        #region Private fields

        private enum MouseDirection
        {
            None,
            Left,
            Right
        }

        /// <summary>
        /// Set by a pressed mouse move. Cleared by an unpressed move, by leaving the control, and
        /// by every handled value change.
        /// </summary>
        public bool m_isMousePressMove;

        /// <summary>
        /// Re-entrancy guard held while Value is reverted, so the nested OnValueChanged call does
        /// nothing.
        /// </summary>
        public bool m_updatingValue;

        private Point m_previousMousePoint;
        private Point m_currentMousePoint;

        private MouseDirection m_currentMouseDirection = MouseDirection.None;
        private MouseDirection m_previousMouseDirection = MouseDirection.None;

        #endregion Private fields

        #region Protected methods

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                m_isMousePressMove = true;
                m_currentMousePoint = e.GetPosition(this);
                m_currentMouseDirection = GetMouseDirection(m_previousMousePoint, m_currentMousePoint);
            }
            else
            {
                m_isMousePressMove = false;
            }

            // Stored on every move, pressed or not, so the first pressed move is measured from the
            // last unpressed position.
            m_previousMousePoint = e.GetPosition(this);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            m_isMousePressMove = false;
            base.OnMouseLeave(e);
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            if (!m_updatingValue)
            {
                // Filtering needs two consecutive value changes with the same direction. The first
                // change of a drag passes, because the stored previous direction still differs.
                if (m_isMousePressMove && m_previousMouseDirection == m_currentMouseDirection)
                {
                    // For example, a leftward drag with oldValue 30 and newValue 40 is reverted to
                    // 30. With direction None, neither test matches and the change passes.
                    if ((m_currentMouseDirection == MouseDirection.Left && newValue > oldValue) ||
                        (m_currentMouseDirection == MouseDirection.Right && newValue < oldValue))
                    {
                        // A rejected change never reaches base.OnValueChanged, and the guard skips
                        // the nested call made by this assignment, so neither step raises
                        // ValueChanged.
                        m_updatingValue = true;
                        Value = oldValue;
                        m_updatingValue = false;
                    }
                    else
                    {
                        base.OnValueChanged(oldValue, newValue);
                    }
                }
                else
                {
                    base.OnValueChanged(oldValue, newValue);
                }

                m_isMousePressMove = false;
                m_previousMouseDirection = m_currentMouseDirection;
            }
        }

        #endregion Protected methods

        #region Private methods

        /// <summary>
        /// An equal X gives None, so purely vertical movement has no direction.
        /// </summary>
        private static MouseDirection GetMouseDirection(Point previousPoint, Point currentPoint)
        {
            var direction = MouseDirection.None;

            if (previousPoint.X > currentPoint.X)
            {
                direction = MouseDirection.Left;
            }
            else if (previousPoint.X < currentPoint.X)
            {
                direction = MouseDirection.Right;
            }

            return direction;
        }

        #endregion Private methods
    }
}
