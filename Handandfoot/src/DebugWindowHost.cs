using System;
using System.Threading;
using System.Windows.Forms;
using Core;
using Core.Forms.Extensions;
using Domain;
using Microsoft.Extensions.Logging;

namespace Hand_and_foot
{
    //------------------------------------------------------------------
    // Puts the Debug window on its own STA thread so it can open and
    // close as often as the player likes.
    //
    // WHY A DEDICATED THREAD AND NOT JUST SHOW()
    //   Every game screen runs on the UI thread, so a plain ShowDialog /
    //   Show there stops the game while the window is up — it cannot be
    //   a live monitor and cannot be opened early in start-up.
    //
    //   Application.Run on a background thread gives it a message pump of
    //   its own. Closing it returns from Run and the thread ends cleanly;
    //   the next Show() simply runs a fresh one.
    //------------------------------------------------------------------
    public sealed class DebugWindowHost
    {
        private readonly LogBuffer _buffer;
        private readonly IConfigProvider _config;

        private Thread _thread;
        /// <summary>
        /// Volatile because the window thread sets it and the game thread reads it outside the
        /// lock.
        /// </summary>
        private volatile fDebugOutput _window;
        /// <summary>
        /// Written with no lock so Close can flag shutdown before it waits for the gate.
        /// </summary>
        private volatile bool _shuttingDown;
        private readonly object _gate = new object();

        //---------------------------------------------------------------
        // Set once the window has been shown.
        //
        // Until then Visible is false, so an early Hide() (for instance
        // during start-up) would do nothing and leave the window to
        // appear moments later on top of the login screen.
        //---------------------------------------------------------------
        private readonly ManualResetEventSlim _ready = new ManualResetEventSlim(false);

        //---------------------------------------------------------------
        // What the title bar should say. A blank value falls back to
        // "Debug".
        //---------------------------------------------------------------
        private string _title = "Debug";

        //---------------------------------------------------------------
        // Mono's X11 driver serves the message loop of one UI thread
        // only; a second one hangs both. There the window lives on the
        // thread that first shows it, the game's UI thread.
        //---------------------------------------------------------------
        private static readonly bool OneUiThread = Type.GetType("Mono.Runtime") != null;


        public DebugWindowHost(LogBuffer buffer, IConfigProvider config)
        {
            _buffer = buffer;
            _config = config;
        }

        //===============================================================
        // Name the debug window for who is playing on this account right
        // now, so a row in the log can be matched to a player without
        // going and asking.
        //===============================================================
        public string Title
        {
            get
            {
                lock (_gate)
                {
                    return _title;
                }
            }

            set
            {
                lock (_gate)
                {
                    // Null, empty or whitespace all become "Debug", so the title bar is never
                    // blank.
                    string next = string.IsNullOrWhiteSpace(value) ? "Debug" : value;
                    _title = next;

                    fDebugOutput session = _window;
                    if (session == null || session.IsDisposed)
                    {
                        return;
                    }

                    //-------------------------------------------------------
                    // The name is allowed to arrive after the window.
                    //-------------------------------------------------------
                    string caption = _title;
                    SafeInvoke(session, () => { session.Text = caption; });
                }
            }
        }

        //===============================================================
        // Window state and its public API
        //===============================================================
        public bool IsVisible
        {
            get
            {
                fDebugOutput session = _window;
                // Until Shown has fired the window is not really up, so it counts as not visible
                // and Toggle will call Show.
                if (session == null || session.IsDisposed || !_ready.IsSet)
                {
                    return false;
                }

                try
                {
                    // Visible is read on the window's own thread; if the window dies mid-call it
                    // reads as not visible.
                    return session.InvokeIfNeeded(() => session.Visible);
                }
                catch (ObjectDisposedException)
                {
                    return false;
                }
                catch (InvalidOperationException)
                {
                    return false;
                }
            }
        }


        //===============================================================
        // Show the dialog if it is hidden and hide it if it is visible.
        // Bound to the keyboard shortcut.
        //===============================================================
        public void Toggle()
        {
            if (IsVisible)
            {
                Hide();
            }
            else
            {
                Show();
            }
        }


        public void Show()
        {
            lock (_gate)
            {
                // Can block for up to five seconds on a first start while holding the gate, so
                // Title, Hide and Close wait as well.
                ThreadEnsureStarted();

                fDebugOutput session = _window;
                if (session == null || session.IsDisposed)
                {
                    return;
                }

                SafeInvoke(session, () =>
                {
                    // Restore first; Show and Activate alone leave a minimized window down on the
                    // taskbar.
                    if (session.WindowState == FormWindowState.Minimized)
                    {
                        session.WindowState = FormWindowState.Normal;
                    }

                    if (!session.Visible)
                    {
                        session.Show();
                    }

                    session.Activate();
                    session.BringToFront();
                });
            }
        }


        public void Hide()
        {
            lock (_gate)
            {
                fDebugOutput session = _window;
                if (session == null || session.IsDisposed)
                {
                    return;
                }

                SafeInvoke(session, () => { session.Hide(); });
            }
        }


        public void Close()
        {
            // Set before anything else so the VisibleChanged raised while the window closes does
            // not record it as closed by the player.
            _shuttingDown = true;

            lock (_gate)
            {
                fDebugOutput session = _window;
                // Cleared and reset at once so calls made after this start a fresh thread instead
                // of using the dying window.
                _window = null;
                _ready.Reset();

                if (session == null || session.IsDisposed)
                {
                    return;
                }

                SafeInvoke(session, () =>
                {
                    session.Unsubscribe();
                    // Ends Application.Run on the window's thread; the finally there clears state
                    // again, which does no harm.
                    Application.ExitThread();
                });
            }
        }


        //===============================================================
        // Start the window's thread if it isn't running
        //===============================================================
        private void ThreadEnsureStarted()
        {
            fDebugOutput existing = _window;
            // Reuse only a live window that has been shown; anything else gets a new thread.
            if (existing != null && !existing.IsDisposed && _ready.IsSet)
            {
                return;
            }

            // Reset before the thread starts so the Wait below waits for this window and not an
            // earlier Set.
            _ready.Reset();

            // Title taken now under the gate, so the new window opens with the name current at
            // this moment.
            string titleNow = _title;

            ThreadStart body = () =>
            {
                fDebugOutput session;
                try
                {
                    session = Factory.Resolve<fDebugOutput>();

                    session.Subscribe(_buffer);

                    session.Text = titleNow;

                    session.Shown += (s, e) => { _ready.Set(); };

                    //-----------------------------------------------------------
                    // Write down that it was open, or take that note away.
                    //-----------------------------------------------------------
                    session.VisibleChanged += (s, e) =>
                    {
                        //-----------------------------------------------------------
                        // Not while quitting. This thread ends because the
                        // application is closing, not because the player
                        // closed the window, and recording that would make
                        // the game come straight back up opening on it.
                        //-----------------------------------------------------------
                        if (_shuttingDown)
                        {
                            return;
                        }

                        if (s is Form f && !f.IsDisposed)
                        {
                            VisiblePersist(f.Visible);
                        }
                    };
                }
                catch
                {
                    // If resolving or subscribing fails, releasing the waiter stops Show from
                    // hanging the full five seconds.
                    _ready.Set();
                    return;
                }

                // Published only once fully wired, so no other thread sees a half-built window.
                _window = session;
                if (OneUiThread)
                {
                    _ready.Set();
                    return;
                }

                try
                {
                    Application.Run(session);
                }
                catch (ObjectDisposedException)
                {
                    //-------------------------------------------------------
                    // Window disposed while running — nothing to do.
                    //-------------------------------------------------------
                }
                finally
                {
                    // After the pump ends, IsVisible, Show and Hide all treat the window as gone.
                    _window = null;
                    _ready.Reset();
                }
            };
            if (OneUiThread)
            {
                body();
                return;
            }

            Thread thread = new Thread(body)
            {
                Name = "DebugOutput UI",
                IsBackground = true
            };

            // Windows Forms needs a single-threaded apartment for its controls and clipboard.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            _thread = thread;

            //-------------------------------------------------------------------------
            // Do not proceed to display until the window can actually be shown
            //-------------------------------------------------------------------------
            _ready.Wait(TimeSpan.FromSeconds(5));
        }


        //===============================================================
        // Touch the window only from its own thread and only if it is
        // still alive; a close can slip in between the two checks.
        //===============================================================
        private static void SafeInvoke(fDebugOutput window, Action action)
        {
            try
            {
                window.InvokeIfNeeded(action);
            }
            catch (ObjectDisposedException)
            {
                //-------------------------------------------------------
                // Window closed under us — nothing to do.
                //-------------------------------------------------------
            }
            catch (InvalidOperationException)
            {
                //-------------------------------------------------------
                // Handle not created / being destroyed — same.
                //-------------------------------------------------------
            }
        }


        //===============================================================
        // Remember that the window is open, and remember that it isn't
        //===============================================================
        private void VisiblePersist(bool visible)
        {
            try
            {
                _config.ForSection(SettingsKeys.SectionUserSettings)
                      .Set(SettingsKeys.DebugWindowVisible, visible);
            }
            catch (Exception e)
            {
                // Logged to the buffer, not thrown, since this runs inside a UI event on the
                // window's thread.
                _buffer.AddDirect(
                    "DebugWindowVisible persist failed: " + e.Message,
                    LogLevel.Information,
                    nameof(DebugWindowHost));
            }
        }
    }

}
