/*
 * Button that raises RightLongTouched when the right mouse button stays down for 1.5 seconds. A
 * press sets a pressed flag, bumps a counter, enters the Touching visual state and then waits; a
 * release clears the flag and enters TouchEnd. After the wait the event fires only if the flag is
 * still set and no later press has changed the counter.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EventHandler = System.EventHandler;

namespace GARLEZO.Basic.Views
{
    public class CanRightLongTouchButton : Button
    {
        private bool IsRightMouseDown;
        private int touchIndex;

        public event EventHandler RightLongTouched;

        public CanRightLongTouchButton()
        {
            this.MouseRightButtonDown += CanRightLongTouchButton_MouseRightButtonDown;
            this.MouseRightButtonUp += CanRightLongTouchButton_MouseRightButtonUp;
        }

        private async void CanRightLongTouchButton_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            IsRightMouseDown = true;
            touchIndex++;
            // Snapshot of this press's number. A press that arrives during the wait moves the
            // counter on, so this wait no longer fires.
            var tempTouchIndex = touchIndex;
            VisualStateManager.GoToState(sender as Button, "Touching", false);
            await Task.Delay(1500);
            if (IsRightMouseDown && tempTouchIndex == touchIndex)
            {
                IsRightMouseDown = false;
                VisualStateManager.GoToState(this, "TouchEnd", false);

                RightLongTouched?.Invoke(this, System.EventArgs.Empty);
            }
            else
            {
                // Reached after the release handler or a newer press; a newer press keeps its
                // pressed flag so its own pending wait can still fire.
                if (tempTouchIndex == touchIndex)
                    IsRightMouseDown = false;
            }
        }

        private void CanRightLongTouchButton_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            VisualStateManager.GoToState(this, "TouchEnd", false);
            IsRightMouseDown = false;
        }
    }
}
