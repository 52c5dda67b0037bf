namespace Core.Forms.Extensions
{
    public static class ControlExtensions
    {
        /// <summary>Runs the action on the control's UI thread: directly when already on it.</summary>
        public static void InvokeIfNeeded(this Control control, Action action)
        {
            if (control.InvokeRequired)
                control.Invoke(action);
            else
                action();
        }

        /// <summary>Runs the function on the control's UI thread and returns its result.</summary>
        public static T InvokeIfNeeded<T>(this Control control, Func<T> func)
            => control.InvokeRequired ? (T)control.Invoke(func) : func();

        /// <summary>Shows the error to the player in a message box owned by the control.</summary>
        public static void ErrorDisplay(this Control control, Exception ex, string caption = "Error")
            => control.InvokeIfNeeded(() => MessageBox.Show(control, ex.Message, caption, MessageBoxButtons.OK, MessageBoxIcon.Error));
    }
}
