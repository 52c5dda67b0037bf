using System.Windows.Forms;

namespace Hand_and_foot
{
    //=======================================================================
    // Application key hook that shows or hides the Debug window.
    // Chord is Ctrl+Shift and trigger is L
    //=======================================================================
    public sealed class DebugWindowHotkeyFilter : IMessageFilter
    {
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_SYSKEYDOWN = 0x0104;

        private const Keys Chord = Keys.Control | Keys.Shift;
        private const Keys Trigger = Keys.L;

        private readonly DebugWindowHost _host;


        //=======================================================================
        // Intialize hotkey
        //=======================================================================
        public DebugWindowHotkeyFilter(DebugWindowHost host)
        {
            _host = host;
        }


        //=======================================================================
        // Will handle key combinations globally for the application even when DebugWindow is open and focus is not on it.
        //=======================================================================
        public bool PreFilterMessage(ref Message m)
        {
            // WM_SYSKEYDOWN is checked too, since a key goes through that message when Alt is
            // involved.
            if (m.Msg != WM_KEYDOWN && m.Msg != WM_SYSKEYDOWN)
            {
                return false;
            }

            // Only the low 16 bits of WParam hold the virtual-key code, so they are masked off
            // before comparing.
            if ((Keys)((int)m.WParam & 0xFFFF) != Trigger)
            {
                return false;
            }

            // Alt is masked in as well, so Ctrl+Shift+Alt+L does not match; the chord has to be
            // exact.
            if ((Control.ModifierKeys & (Keys.Control | Keys.Shift | Keys.Alt)) != Chord)
            {
                return false;
            }

            try
            {
                _host.Toggle();
            }
            catch
            {
                //-----------------------------------------------------------
                // Inspection should never take the player down because of a bug.
                //-----------------------------------------------------------
            }

            // True swallows the keystroke, so the focused control never gets an L from the hotkey.
            return true;
        }

    }   //public sealed class DebugWindowHotkeyFilter : IMessageFilter

}   //namespace Hand_and_foot
