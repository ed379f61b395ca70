/*
 * Shows a tooltip at a control on demand and closes it when the control gets focus or after a
 * given number of seconds, whichever comes first. The focus handler and the timer share the
 * tooltip variable, and whichever fires first closes the tooltip and sets the variable to null.
 */
using System;
using Installer.InstallerUtil;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Installer
{
    public class ToolTipFunctions
    {
        /// <summary>
        /// Helper function to show the tooltip for certain UIElement, the tooltip will be closed when got focus.
        /// </summary>
        static public void ShowToolTipsOnDemand(FrameworkElement control, string content, int timeSec, string position)
        {
            if (null == control)
            {
                throw new ArgumentNullException("control");
            }

            ToolTip tt = new ToolTip();
            tt.Content = content;
            // Replaces any tooltip already set on the control.
            control.ToolTip = tt;
            tt.PlacementTarget = control;
            switch (position)
            {
                case "Right":
                    tt.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
                    break;
                case "Left":
                    tt.Placement = System.Windows.Controls.Primitives.PlacementMode.Left;
                    break;
                case "Center":
                    tt.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;
                    break;
                case "Top":
                    tt.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
                    break;
                case "Bottom":
                    tt.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                    break;
                default:
                    // An unknown position string is logged and falls back to Right placement.
                    GlobalLog.LogError("ShowToolTipsOnDemand called with wrong parameters. tips is {0}", content);
                    tt.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
                    break;
            }

            tt.IsOpen = true;

            // The handler is declared as null first so that the lambda can refer to itself and
            // unsubscribe after its first run.
            RoutedEventHandler gotFocus = null;
            gotFocus = (object sender, RoutedEventArgs eventArgs) =>
            {
                control.GotFocus -= gotFocus;
                // Setting tt to null after closing lets the handler that fires second skip the
                // close.
                if (null != tt)
                {
                    tt.IsOpen = false;
                    tt = null;
                }
            };
            control.GotFocus += gotFocus;

            DispatcherTimer timer = new DispatcherTimer();
            // timeSec is whole seconds, so 3 gives a three-second interval. Setting IsEnabled
            // starts the timer.
            timer.Interval = new TimeSpan(0, 0, timeSec);
            timer.IsEnabled = true;
            timer.Tick += (object timerSender, EventArgs timerArgs) =>
            {
                // Stopping on the first tick makes the timer one-shot. It also removes the focus
                // handler in case the control never got focus.
                timer.Stop();
                control.GotFocus -= gotFocus;
                if (null != tt)
                {
                    tt.IsOpen = false;
                    tt = null;
                    timer = null;
                }
            };
        }
    }
}
