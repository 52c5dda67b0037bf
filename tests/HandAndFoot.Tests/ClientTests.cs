/*
 * Runs the client's WinForms dialogs end to end against a shared test server and checks one
 * summary string per case. Each test prepares users and tables in this process through `_server`,
 * then passes a static method and string arguments to `EntryDomain.Run`. That method reads
 * `EntryDomain.Args`, builds its services from `Factory` (after `TestServices.Ensure`), drives a
 * form and returns a string for the test to compare. `ShowDialog` shows a form modally with a 30 s
 * limit. `Poll` advances a small stage machine on the UI thread every 200 ms until it reports
 * done, and then closes the form. `SignIn`, `Hydrated`, `SeatZeroLoaded` and
 * `GameWindowAtSeatZero` each leave Factory's shared services in the state a later step reads.
 */
using Core;
using Core.Web;
using Domain;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Hand_and_foot;
using hfLogic.V2;
using Models;
using Models.DTO;
using System.Windows.Forms;
using Xunit;

namespace HandAndFoot.Tests;

/// <summary>The client's forms against the stand-in, each run in a child process (EntryDomain) under Xvfb.</summary>
[Collection("server")]
public class ClientTests
{
    /// <summary>
    /// Collection fixture shared by every test in the "server" collection. It supplies `BaseUrl`
    /// for the child, fresh proxies, and signed-in users made with `SignedInAsync`.
    /// </summary>
    private readonly ServerFixture _server;

    /// <summary>
    /// xUnit injects the single fixture instance for the collection, so users and tables from
    /// earlier tests stay on the same server. This is why names and e-mails below carry random
    /// suffixes.
    /// </summary>
    public ClientTests(ServerFixture server) => _server = server;

    /// <summary>
    /// `Find` with `searchAllChildren` true also searches nested containers. `Single` throws if the
    /// designer name is missing or used twice, and the cast throws if the control's type differs,
    /// so a renamed control fails right here.
    /// </summary>
    private static T Control<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

    /// <summary>Shows the form modally; act runs once it is shown; gives up after 30 s.</summary>
    private static DialogResult ShowDialog(Form form, Action act)
    {
        // A WinForms timer ticks on the thread that runs the form's message loop, so `form.Close`
        // runs on the UI thread. Because it is started in `Shown`, the 30 s count from when the
        // form is up, not from construction.
        var limit = new System.Windows.Forms.Timer { Interval = 30000 };
        limit.Tick += (_, _) => form.Close();
        // `act` runs on the UI thread inside `Shown`. It must return without blocking, because the
        // timers it starts and the form's own async work only proceed while the modal loop pumps
        // messages.
        form.Shown += (_, _) => { limit.Start(); act(); };
        // When the limit closes the form, `ShowDialog` returns `Cancel` unless the form set
        // another result. The `finally` disposes the limit timer even if showing throws, so it
        // cannot tick afterwards.
        try { return form.ShowDialog(); }
        finally { limit.Dispose(); }
    }

    /// <summary>In the child: the services for Args[0], signed in as Args[1] (password "secret1"), the user's id in DemiGod as the login sets it.</summary>
    private static GameServiceProxy SignIn()
    {
        // Points the child's services at the server URL before anything is resolved from
        // `Factory`.
        TestServices.Ensure(EntryDomain.Args[0]);
        var gsp = Factory.Resolve<GameServiceProxy>();
        // These blocking waits come before any form exists, so no UI context is installed for the
        // awaits to need. A `false` from the token call fails the child at once, before any form
        // is shown.
        Assert.True(gsp.TokenCreateAsync(EntryDomain.Args[1], "secret1").GetAwaiter().GetResult());
        // Later steps (game logic, lobby, stats) use `DemiGod.UserId` as the current player. It is
        // set from the server's current user, the same way the login form leaves it.
        Factory.Resolve<DemiGod>().UserId = gsp.UserGetCurrentAsync().GetAwaiter().GetResult().Id;
        return gsp;
    }

    /// <summary>The config provider with the signed-in player's token, read from the stand-in.</summary>
    private static ConfigProvider Hydrated(ConfigProvider config, GameServiceProxy gsp)
    {
        // The token must be set before `HydrateAsync`, so that hydration reads the signed-in
        // player's stored settings. The same provider instance is returned for chaining.
        config.JwtSet(gsp.JWT);
        config.HydrateAsync().GetAwaiter().GetResult();
        return config;
    }

    [Fact]
    public async Task LoginForm_SignsInAgainstTheStandIn()
    {
        // Eight hex digits of a new GUID keep the address unique on the shared server, so
        // registering it cannot hit "already registered".
        string email = "lea" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@test.local";
        Assert.True(await _server.Proxy().UserRegisterAsync(email, "Lea", "pw-lea"));
        // The expected "OK Lea" is the dialog's result followed by the `DisplayName` the form
        // holds after a successful login with "pw-lea".
        Assert.Equal("OK Lea", EntryDomain.Run(LoginForm, _server.BaseUrl, email));
    }

    private static void LoginForm() => EntryDomain.Result(() =>
    {
        // Only `Ensure` is called here, not `SignIn`, because the login itself is what is under
        // test.
        TestServices.Ensure(EntryDomain.Args[0]);
        var login = Factory.Resolve<fUserLogin>();
        string shown = null;
        var result = ShowDialog(login, () =>
        {
            Control<TextBox>(login, "textBox_email").Text = EntryDomain.Args[1];
            // The first attempt is deliberately refused. The retry timer below reads the refusal
            // and then logs in correctly.
            Control<TextBox>(login, "textBox_password").Text = "wrong";
            Control<Button>(login, "button_login").PerformClick();
            // The 1.5 s is how long the refused login is given to write its status before the
            // label is read. The timer stops itself on its first tick, so the correct login is
            // clicked only once.
            var retry = new System.Windows.Forms.Timer { Interval = 1500 };
            retry.Tick += (_, _) =>
            {
                retry.Stop();
                shown = Control<Label>(login, "label_status").Text;
                Control<TextBox>(login, "textBox_password").Text = "pw-lea";
                Control<Button>(login, "button_login").PerformClick();
            };
            retry.Start();
        });
        // `shown` stays null if the tick never ran before the form closed, which fails this
        // assert.
        Assert.Equal("Wrong e-mail or password.", shown);
        // Checks that a successful login leaves the proxy that `Factory` resolves connected, not
        // just that the form closed with OK.
        Assert.True(Factory.Resolve<GameServiceProxy>().IsConnected);
        return result + " " + login.DisplayName;
    });

    /// <summary>Runs act on the UI thread every 200 ms until it returns true (then closes the form) or 30 s pass.</summary>
    private static void Poll(Form form, Func<bool> act)
    {
        // Each tick runs `act` on the UI thread. Returning true stops polling and closes the form.
        // Otherwise `ShowDialog`'s 30 s limit closes it. `Poll` must be called where a message
        // loop is running, as in the `Shown` callbacks here.
        var poll = new System.Windows.Forms.Timer { Interval = 200 };
        poll.Tick += (_, _) => { if (act()) { poll.Stop(); form.Close(); } };
        poll.Start();
    }

    [Fact]
    public async Task Lobby_LiveRefreshSortAndDelete()
    {
        // Two accounts are used. Max's e-mail goes to the child, which shows the lobby, while
        // Ola's proxy stays here to make the tables the lobby should pick up.
        var (_, email) = await _server.SignedInAsync("Max");
        var (other, _) = await _server.SignedInAsync("Ola");
        // The six-character tag lets both processes pick out this run's tables among others on the
        // shared server.
        string tag = Guid.NewGuid().ToString("N").Substring(0, 6);
        // `EntryDomain.Run` blocks until the child ends, so it runs on the pool while this test
        // acts on the server in parallel.
        var domain = Task.Run(() => EntryDomain.Run(LobbyLive, _server.BaseUrl, email, tag));
        // Another client creates two tables and tells every lobby.
        await Task.Delay(8000);
        await other.TableCreateAsync(new TableCreateRequest("A " + tag, "Ola", HandAndFootGameOptions.None));
        await other.TableCreateAsync(new TableCreateRequest("B " + tag, "Ola", HandAndFootGameOptions.None));
        await other.NotifyClients(EnumCallbackMessage.LOBBYCHANGED, null);
        // The child reports the order after two Name-column sorts: "B" before "A", descending.
        Assert.Equal("B " + tag + ",A " + tag, await domain);
        // Read after the child has ended, so only A remaining shows that the lobby's Delete
        // reached the server.
        var left = (await other.TablesGetAsync()).Metas.Where(m => m.Name.EndsWith(tag)).Select(m => m.Name);
        Assert.Equal(new[] { "A " + tag }, left);
    }

    private static void LobbyLive() => EntryDomain.Result(() =>
    {
        SignIn();
        string tag = EntryDomain.Args[2];
        var lobby = Factory.Resolve<fLobby>();
        var list = Control<ListView>(lobby, "listView1");
        string order = null;
        // The poll has two phases. `order == null` means it is still waiting for both tables. Once
        // `order` is set, it waits for the reload after Delete.
        ShowDialog(lobby, () => Poll(lobby, () =>
        {
            var mine = list.Items.Cast<ListViewItem>().Where(i => i.Text.EndsWith(tag)).ToList();
            // After the delete, the test is done as soon as the reloaded list holds just one of
            // this run's tables.
            if (order != null) return mine.Count == 1;
            // Both tables must have arrived through the live refresh before sorting, or the
            // recorded order would be incomplete.
            if (mine.Count < 2) return false;
            // Name column twice: descending. Then delete B; the lobby's own notice reloads the list.
            var sort = typeof(fLobby).GetMethod("listView1_ColumnClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            // The handler is private and a column click cannot be raised from outside, so it is
            // called by name through reflection. A renamed handler makes `GetMethod` return null
            // and this call throw.
            sort.Invoke(lobby, new object[] { list, new ColumnClickEventArgs(0) });
            sort.Invoke(lobby, new object[] { list, new ColumnClickEventArgs(0) });
            // Only this run's rows are joined, so tables from other tests in the list do not
            // change the expected string.
            order = string.Join(",", list.Items.Cast<ListViewItem>().Where(i => i.Text.EndsWith(tag)).Select(i => i.Text));
            // Clearing first leaves B as the only selection, so Delete acts on B alone.
            list.SelectedItems.Clear();
            // `mine` was captured before sorting, but it holds the same item objects, so selecting
            // B by text still selects the row in the list.
            mine.First(i => i.Text == "B " + tag).Selected = true;
            Control<ToolStrip>(lobby, "toolStrip1").Items["tsbDelete"].PerformClick();
            // False keeps the poll running until the reload satisfies the check at the top.
            return false;
        }));
        // Null if the 30 s limit closed the lobby first, which then fails the test's comparison.
        return order;
    });

    [Fact]
    public void Lobby_WithNoServer_SaysWhyTheListTheNewTableAndTheJoinFailed()
    {
        // With no server, the list load and New Game each show a box captioned "Error", the join
        // on an unknown table reports its retry text, and a last box reads "error2". That gives
        // four entries in that order.
        Assert.Equal("Error | Error | 3 retries failed back to back on tableget | error2", EntryDomain.Run(LobbyNoServer));
    }

    private static void LobbyNoServer() => EntryDomain.Result(() =>
    {
        // Called without a URL, so the services have no server to reach.
        TestServices.Ensure();
        // The hub as the login leaves it: made, though it cannot connect here.
        var hub = typeof(GameServiceProxy).GetMethod("HubConnectionCreate", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        // Calls the private `HubConnectionCreate` through reflection. The `HttpRequestException`
        // from the unreachable server is swallowed, so the hub exists in the state the login
        // leaves it, without a connection.
        try { ((Task)hub.Invoke(Factory.Resolve<GameServiceProxy>(), null)).GetAwaiter().GetResult(); } catch (System.Net.Http.HttpRequestException) { }
        var lobby = Factory.Resolve<fLobby>();
        var tools = Control<ToolStrip>(lobby, "toolStrip1");
        var shown = new List<string>();
        int clicked = 0;
        // Each tick handles whichever dialog is open, first the message box, then the create
        // dialog, then the seat dialog, and only presses the next toolbar button when none is
        // open.
        ShowDialog(lobby, () => Poll(lobby, () =>
        {
            // A message box: its caption, or its text when it has none.
            if (Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm") is { } box)
            {
                // A message box is found by its type name. When its caption is empty, the text is
                // read from its private `msgbox_text` field instead.
                shown.Add(box.Text.Length > 0 ? box.Text : (string)box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(box));
                // Closing the box lets the lobby's interrupted action finish, so the next dialog
                // or state appears on a later tick.
                box.Close();
            }
            else if (Application.OpenForms.OfType<fTableCreate>().FirstOrDefault() is { } create)
            {
                // Fills in a name so that creating the table gets as far as the server call, which
                // then fails.
                Control<TextBox>(create, "textBox_name").Text = "Friday";
                Control<Button>(create, "button_create").PerformClick();
            }
            else if (Application.OpenForms.OfType<fTableSeat>().FirstOrDefault() is { } seats)
            {
                // Reaching the seat dialog means the join did not fail as expected. It is recorded
                // so the final string shows that, then closed.
                shown.Add("seat dialog");
                seats.Close();
            }
            // After the list: New Game. After the new table: Join, on a row whose table cannot be read.
            else if (shown.Count == 1 && clicked == 0)
            {
                // `clicked` makes sure each button is pressed only once, even though several ticks
                // can see the same count in `shown`.
                clicked++;
                // `BeginInvoke` queues the click to run after this tick returns. The click opens
                // modal dialogs whose loop would otherwise run inside the poll's tick handler.
                lobby.BeginInvoke(new Action(() => tools.Items["tsbCreate"].PerformClick()));
            }
            else if (shown.Count == 2 && clicked == 1)
            {
                clicked++;
                // The random GUID tag matches no table on any server, so reading the row's table
                // fails and the join's retries run out.
                Control<ListView>(lobby, "listView1").Items.Add(new ListViewItem("Gone") { Tag = Guid.NewGuid() }).Selected = true;
                lobby.BeginInvoke(new Action(() => tools.Items["tsbJoin"].PerformClick()));
            }
            // Four entries (two errors, the join message and the last box) end the poll.
            return shown.Count >= 4;
        }));
        return string.Join(" | ", shown);
    });

    [Fact]
    public void TableCreate_NeedsANameAndKeepsTheOptions()
    {
        // The expected string is the status after an empty-name click, then the dialog result,
        // then the chosen options flag name.
        Assert.Equal("Give the table a name. OK Discard_pile_pickup", EntryDomain.Run(TableCreate));
    }

    private static void TableCreate() => EntryDomain.Result(() =>
    {
        // Built directly rather than through `Factory`, because creating a table in this dialog
        // needs no server.
        var create = new fTableCreate();
        string status = null;
        var result = ShowDialog(create, () =>
        {
            Control<Button>(create, "button_create").PerformClick();
            // Read right after the click, so the empty-name check must set the label
            // synchronously.
            status = Control<Label>(create, "label_status").Text;
            Control<TextBox>(create, "textBox_name").Text = "Friday";
            Control<CheckBox>(create, "checkBox_pile").Checked = true;
            // With a name and the pile option checked, this click closes the dialog with OK.
            // `Options` then holds `Discard_pile_pickup`.
            Control<Button>(create, "button_create").PerformClick();
        });
        return $"{status} {result} {create.Options}";
    });

    [Fact]
    public async Task SeatDialog_ShowsEachSeatsPlayerInFull_AndTakesAFreeSeat()
    {
        var (gsp, email) = await _server.SignedInAsync();
        // A table with an empty name and no options is enough for the seat dialog.
        var id = (await gsp.TableCreateAsync(new TableCreateRequest("", "", 0))).TableRef.Id;
        // Seat 1 is taken by another id under a long name, so the dialog must show the full name
        // on that seat's button.
        await gsp.TableSitAsync(id, 1, Guid.NewGuid(), "Ola Smith");
        // Expected: seat index 1 shown as "Seat 2 (Team 2)" with the name, `True` for the text
        // fitting the button, and seat 0 taken by the click.
        Assert.Equal("Seat 2 (Team 2): Ola Smith True, seat 0", EntryDomain.Run(SeatDialog, _server.BaseUrl, email, id.ToString()));
    }

    private static void SeatDialog() => EntryDomain.Result(() =>
    {
        // The table is read through the signed-in proxy before the dialog exists, for the reason
        // given at `GameWindowAtSeatZero`.
        var table = SignIn().TableGetAsync(Guid.Parse(EntryDomain.Args[2])).GetAwaiter().GetResult();
        var seats = Factory.Resolve<fTableSeat>();
        seats.mytable = table;
        // A fresh `SeatAssignments` object receives the seat the dialog picks, so its `Seat` can
        // be read after the dialog closes.
        seats.SeatAssignments = new SeatAssignments();
        var taken = Control<Button>(seats, "button_seat1");
        ShowDialog(seats, () => Control<Button>(seats, "button_seat0").PerformClick());
        // `MeasureText` narrower than the button means the name is not clipped on screen.
        return $"{taken.Text} {TextRenderer.MeasureText(taken.Text, taken.Font).Width < taken.Width}, seat {seats.SeatAssignments.Seat}";
    });

    [Fact]
    public async Task Register_RefusesATakenEmail()
    {
        var (_, email) = await _server.SignedInAsync("Pia");
        // The e-mail comes from an account that `SignedInAsync` already registered, so the form's
        // second registration must be refused.
        Assert.Equal("That e-mail is already registered.", EntryDomain.Run(RegisterTaken, _server.BaseUrl, email));
    }

    private static void RegisterTaken() => EntryDomain.Result(() =>
    {
        TestServices.Ensure(EntryDomain.Args[0]);
        var register = Factory.Resolve<fUserRegister>();
        string status = null;
        ShowDialog(register, () =>
        {
            Control<TextBox>(register, "textBox_email").Text = EntryDomain.Args[1];
            Control<TextBox>(register, "textBox_displayName").Text = "Pia 2";
            // The chained assignment puts "pw" in both the password box and the confirm box, so
            // the only possible refusal is the taken e-mail.
            Control<TextBox>(register, "textBox_password").Text = Control<TextBox>(register, "textBox_confirm").Text = "pw";
            Control<Button>(register, "button_register").PerformClick();
            // The register call completes after the click returns, so the poll waits for a
            // non-empty status. The assignment inside the lambda records the text the test
            // returns.
            Poll(register, () => (status = Control<Label>(register, "label_status").Text).Length > 0);
        });
        return status;
    });

    [Fact]
    public async Task PasswordChange_RefusesAWrongCurrentPassword_ThenChanges()
    {
        var (_, email) = await _server.SignedInAsync("Rex");
        // The child first tries a wrong current password, then the right one ("secret1"), and
        // returns the first refusal's text.
        Assert.Equal("The current password is wrong.", EntryDomain.Run(PasswordChange, _server.BaseUrl, email));
        // Signing in with "secret2" from this process shows that the change reached the server.
        Assert.True(await _server.Proxy().TokenCreateAsync(email, "secret2"));
    }

    private static void PasswordChange() => EntryDomain.Result(() =>
    {
        var gsp = SignIn();
        // The form is given the signed-in proxy directly, and `UserName` is set before it is
        // shown.
        var change = new fUserPasswordChange(gsp) { UserName = EntryDomain.Args[1] };
        string status = null;
        // The confirmation box the change shows is closed by the same poll.
        ShowDialog(change, () =>
        {
            // With "wrong" as the current password the first click must fail. Both new-password
            // boxes get "secret2".
            Control<TextBox>(change, "textBox_current").Text = "wrong";
            Control<TextBox>(change, "textBox_password").Text = Control<TextBox>(change, "textBox_confirm").Text = "secret2";
            Control<Button>(change, "button_change").PerformClick();
            Poll(change, () =>
            {
                // `status == null` makes the retry happen once, on the first tick that sees a
                // status message.
                if (status == null && Control<Label>(change, "label_status").Text.Length > 0)
                {
                    status = Control<Label>(change, "label_status").Text;
                    // The correct current password is "secret1", the password `SignIn` used.
                    Control<TextBox>(change, "textBox_current").Text = "secret1";
                    Control<Button>(change, "button_change").PerformClick();
                }
                // `ToList` takes a copy before closing forms, because closing them changes
                // `OpenForms` during enumeration.
                Application.OpenForms.Cast<Form>().Where(f => f is not fUserPasswordChange).ToList().ForEach(f => f.Close());
                // The change form sets OK only after a successful change. That closes the poll and
                // the dialog.
                return change.DialogResult == DialogResult.OK;
            });
        });
        return status;
    });

    [Fact]
    public async Task ProfileEdit_RenamesThePlayerInTheLobbyTitle()
    {
        var (_, email) = await _server.SignedInAsync("Sam");
        // The lobby title ends with the display name and the server's host:port, taken from
        // `BaseUrl`.
        Assert.EndsWith("- Samuel @ " + new Uri(_server.BaseUrl).Authority, EntryDomain.Run(ProfileEdit, _server.BaseUrl, email));
        var gsp = _server.Proxy();
        Assert.True(await gsp.TokenCreateAsync(email, "secret1"));
        // A fresh sign-in reads the stored name, so the check does not rely on the child's cached
        // state.
        Assert.Equal("Samuel", (await gsp.UserGetCurrentAsync()).DisplayName);
    }

    private static void ProfileEdit() => EntryDomain.Result(() =>
    {
        SignIn();
        // The lobby shows `DemiGod`'s e-mail and display name, set next from Args[1] and "Sam"
        // before the lobby is resolved.
        var god = Factory.Resolve<DemiGod>();
        (god.EMail, god.DisplayName) = (EntryDomain.Args[1], "Sam");
        var lobby = Factory.Resolve<fLobby>();
        ShowDialog(lobby, () =>
        {
            // The lobby's Profile button opens fUserEdit modally; the poll fills and saves it.
            Poll(lobby, () =>
            {
                // `SingleOrDefault` is null until the Profile dialog has opened, and throws if two
                // are open.
                var edit = Application.OpenForms.OfType<fUserEdit>().SingleOrDefault();
                // The name check makes sure Save is clicked only on a tick where the box does not
                // yet read "Samuel".
                if (edit != null && edit.DisplayName != "Samuel")
                {
                    Control<TextBox>(edit, "textBox_displayName").Text = "Samuel";
                    Control<Button>(edit, "button_save").PerformClick();
                }
                // Done when the lobby's title has picked up the new name after Save.
                return lobby.Text.Contains("Samuel");
            });
            // The poll is started before this click, because `PerformClick` opens the edit dialog
            // modally and does not return until it closes. The poll's ticks run inside that
            // dialog's loop.
            Control<ToolStrip>(lobby, "toolStrip1").Items["tsbUserEdit"].PerformClick();
        });
        return lobby.Text;
    });

    [Fact]
    public async Task DebugWindow_TheHotkeyShowsAndHidesItBesideTheGameWindow_FindClearAutoScroll_AndTheAutoSendBox()
    {
        var (_, email, id) = await FourSeatsAsync();
        // Each entry in the expected string is added by one stage of the child's poll. "debug info
        // shown" comes from the game window's panel, and the final "hidden" comes from the second
        // hotkey press.
        Assert.Equal("shown, 1 / 3, scrolled, first match shown, 0 True, debug info shown, hidden", EntryDomain.Run(DebugWindow, _server.BaseUrl, email, id.ToString()));
    }

    /// <summary>Ctrl+Shift+L as a player presses it, through X to the form, focused first.</summary>
    private static void HotkeyPress(Form form) => System.Diagnostics.Process.Start("xdotool", $"windowfocus --sync {form.Handle} key ctrl+shift+l").WaitForExit();

    private static void DebugWindow() => EntryDomain.Result(() =>
    {
        var gsp = SignIn();
        // Settings must be hydrated before the game window is built, because the checkbox that
        // ships the log stores into this provider.
        Hydrated(Factory.Resolve<ConfigProvider>(), gsp);
        // Three lines exist before the window opens. The first search below should match one of
        // the three.
        var buffer = Factory.Resolve<LogBuffer>();
        foreach (var line in new[] { "dealt 26", "the needle", "turn over" }) buffer.AddDirect(line);
        // As Program.cs starts it: the host and its hotkey filter.
        var host = Factory.Resolve<DebugWindowHost>();
        // Registered before the game window exists, so the hotkey reaches the host through the
        // message filter.
        Application.AddMessageFilter(new DebugWindowHotkeyFilter(host));
        var game = GameWindowAtSeatZero(gsp);
        fDebugOutput debug = null;
        var seen = new List<string>();
        int stage = 0;
        // `stage` counts completed steps. Each case returns false while its step's precondition is
        // not yet met, and `stage++` runs only after a step has acted.
        ShowDialog(game, () => Poll(game, () =>
        {
            switch (stage)
            {
                case 0:
                    // The game window has finished loading once its `MyCanvas` child exists.
                    // Pressing earlier could reach a window that is not yet ready.
                    if (!game.Controls.OfType<MyCanvas>().Any()) return false;
                    HotkeyPress(game);
                    break;
                case 1:
                    if (!host.IsVisible) return false;
                    seen.Add("shown");
                    debug = Application.OpenForms.OfType<fDebugOutput>().Single();
                    Control<TextBox>(debug, "textBox_find").Text = "NEEDLE";
                    // "NEEDLE" matches "the needle", so the search ignores case and the label
                    // reads "1 / 3".
                    seen.Add(Control<Label>(debug, "label_matches").Text);
                    Control<TextBox>(debug, "textBox_find").Text = "";
                    // Auto-scroll follows lines that arrive while the window is open, through the logger as Program.cs joins it.
                    buffer.Connect(Factory.Resolve<GameLoggerProvider>());
                    // 200 lines plus the earlier 3 make 203, the count stage 2 waits for.
                    for (int i = 0; i < 200; i++) buffer.AddDirect("line " + i);
                    break;
                case 2:
                    var list = Control<ListView>(debug, "listView_output");
                    // Lines arrive through the logger asynchronously, so the stage waits until all
                    // 203 are in the virtual list.
                    if (list.VirtualListSize < 203) return false;
                    // A top item index above 0 means the view followed the new lines down instead
                    // of staying at the first.
                    seen.Add(list.TopItem?.Index > 0 ? "scrolled" : "at the top");
                    // With the list at its end, a Find with fewer matches (11) than the view holds shows them from the first.
                    Control<TextBox>(debug, "textBox_find").Text = "line 19";
                    // `GetItemRect(0)` inside the client area means the first of the 11 matches is
                    // on screen.
                    seen.Add(list.ClientRectangle.Contains(list.GetItemRect(0)) ? "first match shown" : "first match out of view");
                    Control<TextBox>(debug, "textBox_find").Text = "";
                    // Clear empties the buffer, so `VirtualListSize` is recorded as "0". `seen[4]`
                    // later gets the ship-log result appended to that.
                    Control<Button>(debug, "button_clear").PerformClick();
                    Control<CheckBox>(debug, "checkBox_ship_log").Checked = true;
                    seen.Add(list.VirtualListSize.ToString());
                    // The game window's Debug Info panel, with the debug window open.
                    Control<CheckBox>(game, "checkBox_debug_display").CheckState = CheckState.Checked;
                    // Records whether the game's debug panel is visible with the debug window
                    // open.
                    seen.Add("debug info " + (Control<Panel>(game, "panel_debug").Visible ? "shown" : "hidden"));
                    // The second press goes to the debug window, which now has focus, and should
                    // hide the host.
                    HotkeyPress(debug);
                    break;
                default:
                    return !host.IsVisible;
            }
            stage++;
            return false;
        }));
        // A stage below 3 means the 30 s limit closed the game window early. The stage reached and
        // what was seen are returned, so the failed comparison shows where it stopped.
        if (stage < 3) return $"stage {stage}: " + string.Join(", ", seen);
        // The box's flush runs on unawaited; another provider reads the store until it lands.
        var again = new ConfigProvider(Factory.Resolve<IConfigurationRoot>(), NullLogger<ConfigProvider>.Instance);
        bool stored = false;
        // Polls until the stored `LogShippingEnabled` reads true or `WaitFor`'s limit of 20 runs
        // out. `stored` keeps the last value read.
        ServerFixture.WaitFor(() => stored = Hydrated(again, gsp).ForSection("HandAndFootUserSettings").Get("LogShippingEnabled", false), 20);
        // Index 4 is the "0" from Clear, giving "0 True" when the flush landed.
        seen[4] += " " + stored;
        // ", hidden" is added only when the final stage saw the host hidden. A timeout in that
        // stage leaves it off.
        return string.Join(", ", seen) + (host.IsVisible ? "" : ", hidden");
    });

    [Fact]
    public async Task StatsWindow_LoadsAndResets()
    {
        var (gsp, email) = await _server.SignedInAsync("Vic");
        var me = await gsp.UserGetCurrentAsync();
        // Games started is 2 before the window opens, and the reset must zero it and the win on
        // the server.
        await gsp.StatsUpdateAsync(new StatsUpdateRequest(me.Id, Wins: 1, GamesStarted: 2));
        Assert.Equal("Games Started  : 2|Games Started  : 0", EntryDomain.Run(StatsWindow, _server.BaseUrl, email, me.Id.ToString()));
        Assert.Equal(0, (await gsp.StatsGetAsync(me.Id)).Wins);
    }

    private static void StatsWindow() => EntryDomain.Result(() =>
    {
        var gsp = SignIn();
        // The form is built directly, with its proxy, player id and name assigned before it is
        // shown.
        var stats = new Stats { gsp = gsp, pid = Guid.Parse(EntryDomain.Args[2]), disp_name = "Vic" };
        var started = Control<Label>(stats, "label_stat_started");
        string loaded = null;
        ShowDialog(stats, () => Poll(stats, () =>
        {
            // The label ends in "2" once the stats have loaded. Reset is clicked once, only after
            // that.
            if (loaded == null && started.Text.EndsWith("2"))
            {
                loaded = started.Text;
                Control<Button>(stats, "button_reset").PerformClick();
            }
            // The space in " 0" keeps a label such as "20" from passing.
            return loaded != null && started.Text.EndsWith(" 0");
        }));
        return loaded + "|" + started.Text;
    });

    /// <summary>A started-to-be table: the caller at seat 0, three more users at seats 1-3.</summary>
    private async Task<(GameServiceProxy gsp, string email, Guid id)> FourSeatsAsync(HandAndFootGameOptions options = HandAndFootGameOptions.None)
    {
        // The caller is Ada at seat 0. The random four-character name suffix keeps tables from
        // different tests apart.
        var (gsp, email) = await _server.SignedInAsync("Ada");
        var meta = await gsp.TableCreateAsync(new TableCreateRequest("Four " + Guid.NewGuid().ToString("N").Substring(0, 4), "Ada", options));
        Guid id = meta.TableRef.Id;
        await gsp.TableSitAsync(id, 0, (await gsp.UserGetCurrentAsync()).Id, "Ada");
        // Each of seats 1 to 3 gets its own new account, so the four players have four distinct
        // ids.
        for (int seat = 1; seat < 4; seat++)
        {
            var (other, _) = await _server.SignedInAsync("Bot" + seat);
            await other.TableSitAsync(id, seat, (await other.UserGetCurrentAsync()).Id, "Bot" + seat);
        }
        return (gsp, email, id);
    }

    [Fact]
    public async Task AiDealer_SetsUpTheRound_DealsAndPlaysItsTurn()
    {
        var (gsp, email, id) = await FourSeatsAsync();
        // Seat 0 was dealt 13 + 13, drew, melded what it could and discarded: seat 1's turn.
        Assert.Equal("foot 13 turn 1", EntryDomain.Run(AiDealer, _server.BaseUrl, email, id.ToString(), "ai"));
        var table = await gsp.TableGetAsync(id);
        // After seat 0's AI turn the table is started, its turn counter is 1, and the pile holds
        // the one discard.
        Assert.Equal((true, 1, 1), (table.GameStarted, table.HandNumber, table.discard_pile.Count));
    }

    [Fact]
    public async Task PlayerTurn_MeldACardThenUndo()
    {
        var (_, email, id) = await FourSeatsAsync();
        // "undo" runs the same setup without AI, then melds one card and undoes it.
        Assert.Equal("melded 1, undone 0, hand back", EntryDomain.Run(AiDealer, _server.BaseUrl, email, id.ToString(), "undo"));
    }

    [Fact]
    public async Task NextRound_TheDealCountsNoSecondGameStart()
    {
        var (_, email, id) = await FourSeatsAsync();
        // "next" deals, has all four seats vote, then deals the next round.
        Assert.Equal("round 1, games started 1", EntryDomain.Run(AiDealer, _server.BaseUrl, email, id.ToString(), "next"));
    }

    /// <summary>In the child: Ada's game logic at seat 0 of the table Args[2], loaded as fUI loads it.</summary>
    private static (GameLogicV2 logic, GameStateManager state) SeatZeroLoaded()
    {
        // `SignIn` sets `DemiGod.UserId`, which the game logic reads as the player's id.
        var gsp = SignIn();
        var state = Factory.Resolve<GameStateManager>();
        // The state manager must hold the table before `GameLogicV2` is resolved and loaded,
        // because loading reads it from there.
        state.mytable = gsp.TableGetAsync(Guid.Parse(EntryDomain.Args[2])).GetAwaiter().GetResult();
        var logic = Factory.Resolve<GameLogicV2>();
        // The seat must be set before `glogic_load`, which loads that seat's hand and foot.
        logic.player_num = 0;
        logic.glogic_load().GetAwaiter().GetResult();
        return (logic, state);
    }

    private static void AiDealer() => EntryDomain.Result(() =>
    {
        var (logic, state) = SeatZeroLoaded();
        // Only the literal "ai" turns on AI play. "undo" and "next" leave seat 0 for the test to
        // drive.
        logic.ai_mode = EntryDomain.Args[3] == "ai";
        // What fUI does on GAMEREADY and then on the DEALROUND the dealer sends.
        logic.GameReady().GetAwaiter().GetResult();
        // In AI mode the deal goes on to seat 0's AI turn, so `HandNumber` is 1 when it returns.
        logic.deal_a_round().GetAwaiter().GetResult();
        if (logic.ai_mode) return $"foot {state.my_foot_go.Count} turn {state.mytable.HandNumber}";
        if (EntryDomain.Args[3] == "next")
        {
            // The four votes, then the next round's DEALROUND.
            var gsp = Factory.Resolve<GameServiceProxy>();
            // All four votes go through the one signed-in proxy, for seats 0 to 3 in turn.
            for (int seat = 0; seat < 4; seat++) gsp.VoteNextRoundAsync(state.mytable.Id, seat).GetAwaiter().GetResult();
            logic.deal_a_round().GetAwaiter().GetResult();
            // The stats `GamesStarted` of 1 shows the second deal started no new game.
            return $"round {state.round_num}, games started {gsp.StatsGetAsync(logic.pid).GetAwaiter().GetResult().GamesStarted}";
        }
        // The player's own turn: one natural card onto its rank's meld, then Undo.
        var input = Factory.Resolve<InputManager>();
        // `IndexOf` returns -1 for a rank with no meld slot and 0 for slot 0. Both are skipped,
        // leaving a card whose rank has a meld of its own.
        var card = state.my_hand_go.First(g => state.meld_ranks.IndexOf((int)g.card.Rank) > 0);
        // The slot and hand size are taken before the meld, so they can be compared after Undo.
        int slot = state.meld_ranks.IndexOf((int)card.card.Rank), hand = state.my_hand_go.Count;
        card.selected = true;
        // `add_to_a_meld` moves the selected cards of the hand into the given slot.
        input.add_to_a_meld(slot).GetAwaiter().GetResult();
        int melded = state.melds_go[slot].Count;
        input.undo_clicked();
        // "back" means Undo returned the card to the hand, restoring its size.
        return $"melded {melded}, undone {state.melds_go[slot].Count}, hand {(state.my_hand_go.Count == hand ? "back" : "short")}";
    });

    /// <summary>Seat 0's turn in a running round: two nines and a queen in hand, the team opened with fours, a nine on the pile.</summary>
    private async Task<(GameServiceProxy gsp, string email, Guid id)> SeatZeroTurnAsync(HandAndFootGameOptions options, List<int> shoe, Action<TableHandAndFoot> change = null)
    {
        var (gsp, email, id) = await FourSeatsAsync(options);
        // The table is read, edited in memory, and written back whole by `TableUpsertAsync` below.
        var table = await gsp.TableGetAsync(id);
        (table.GameStarted, table.state, table.HandNumber, table.the_deck) = (true, GameStateHandAndFoot.Running, 4, shoe);
        (table.Team1.Player1.hand_cards, table.Team1.Player1.hand_count) = (new List<int> { 36, 37, 50 }, 3);
        (table.Team1.Player1.foot_cards, table.Team1.Player1.foot_count) = (Enumerable.Range(8, 13).ToList(), 13);
        // Adds three cards to team 1's meld slot 1, so the team has already opened.
        table.Team1.Team_melds[1].AddRange(new[] { 16, 17, 18 });
        // Three cards on the pile. The last one is the pile card the pickup test expects first in
        // the nines' meld.
        table.discard_pile = new List<int> { 20, 21, 38 };
        // The hook runs last, so a test can override any of the values above before the upsert.
        change?.Invoke(table);
        await gsp.TableUpsertAsync(table);
        return (gsp, email, id);
    }

    [Fact]
    public async Task TurnStart_OffersThePile_AClickOnItTakesIt()
    {
        // The option allows taking the pile. The 40-card shoe is long enough that the draw cannot
        // end the round.
        var (gsp, email, id) = await SeatZeroTurnAsync(HandAndFootGameOptions.Discard_pile_pickup, Enumerable.Range(8, 40).ToList());
        // The nine and the pair go to the nines' meld, the two fives under it into the hand.
        Assert.Equal("meld 3, hand 3, pile 0", EntryDomain.Run(Resume, _server.BaseUrl, email, id.ToString()));
        // Slot 6 receives the pile's top card first, then the two from the hand.
        Assert.Equal(new[] { 38, 36, 37 }, (await gsp.TableGetAsync(id)).Team1.Team_melds[6]);
    }

    [Fact]
    public async Task TurnStart_AShoeTooShortForTheDrawEndsTheRound()
    {
        var (gsp, email, id) = await SeatZeroTurnAsync(HandAndFootGameOptions.None, new List<int> { 40 });
        // A one-card shoe cannot cover the draw, so the rejoin ends the round. The test then
        // checks that RoundOver was stored on the server.
        Assert.Equal("RoundOver", EntryDomain.Run(Resume, _server.BaseUrl, email, id.ToString()));
        Assert.Equal(GameStateHandAndFoot.RoundOver, (await gsp.TableGetAsync(id)).state);
    }

    /// <summary>Round 4, in the foot with one nine; the three-card draw brings three more.</summary>
    private static void LastRoundInTheFoot(TableHandAndFoot t)
    {
        // Round 4 stored as 3, so the numbering starts at zero. `round_score[3]` in the test below
        // reads this round.
        t.RoundNumber = 3;
        (t.Team1.Player1.hand_cards, t.Team1.Player1.hand_count) = (new List<int> { 39 }, 1);
        (t.Team1.Player1.foot_cards, t.Team1.Player1.foot_count) = (new List<int>(), 0);
        // Books: fours and fives clean, sixes with a two and sevens with a joker dirty.
        t.Team1.Team_melds[1].AddRange(new[] { 19, 16, 17, 18 });
        // With the four cards added on the line before to the three from `SeatZeroTurnAsync`, and
        // these three slots of seven each, team 1 has four seven-card books.
        t.Team1.Team_melds[2].AddRange(new[] { 20, 21, 22, 23, 20, 21, 22 });
        t.Team1.Team_melds[3].AddRange(new[] { 24, 25, 26, 27, 24, 25, 8 });
        t.Team1.Team_melds[4].AddRange(new[] { 28, 29, 30, 31, 28, 29, 1 });
    }

    [Fact]
    public async Task LastRound_MeldingTheLastCardsWithTwoCleanAndTwoDirtyBooksGoesOut_WinnersShown()
    {
        // The four-card shoe covers the three-card draw plus one card left over.
        var (gsp, email, id) = await SeatZeroTurnAsync(HandAndFootGameOptions.None, new List<int> { 8, 36, 37, 38 }, LastRoundInTheFoot);
        // "winners 2" counts winner graphics with alpha at 1 after going out.
        Assert.Equal("RoundOver, winners 2", EntryDomain.Run(Resume, _server.BaseUrl, email, id.ToString(), "out"));
        var table = await gsp.TableGetAsync(id);
        Assert.Equal(GameStateHandAndFoot.RoundOver, table.state);
        // Index 3 is the round set by `LastRoundInTheFoot`. Going out must leave team 1 ahead for
        // that round.
        Assert.True(table.Team1.round_score[3] > table.Team2.round_score[3]);
    }

    [Fact]
    public async Task LastRound_AnAiSeatGoesOutOnce_AndTheRoundCountsOnceInItsStats()
    {
        var (gsp, email, id) = await SeatZeroTurnAsync(HandAndFootGameOptions.None, new List<int> { 8, 36, 37, 38 }, LastRoundInTheFoot);
        // The AI goes out and ends the round, and `HandNumber` moves from 4 to 5.
        Assert.Equal("RoundOver 5, red threes 0", EntryDomain.Run(Resume, _server.BaseUrl, email, id.ToString(), "ai"));
        Assert.Equal(5, (await gsp.TableGetAsync(id)).HandNumber);
        var stats = await gsp.StatsGetAsync((await gsp.UserGetCurrentAsync()).Id);
        // Each count of 1 shows the round and the win were posted once.
        Assert.Equal((1, 1, 1), (stats.RoundsPlayed, stats.RoundsWon, stats.Wins));
    }

    [Fact]
    public async Task RedThreeMeldsWithAReplacement_EmptyingTheHandPicksUpTheFoot()
    {
        // The draw takes the last two cards of the shoe, the red three's replacement the next.
        var (gsp, email, id) = await SeatZeroTurnAsync(HandAndFootGameOptions.None, new List<int> { 39, 37, 38 },
            t => (t.Team1.Player1.hand_cards, t.Team1.Player1.hand_count) = (new List<int> { 13, 36 }, 2));
        // Expected: one red three melded, four nines in the hand after the draw and the
        // replacement, then 13 cards in the hand from the foot and none left in the foot.
        Assert.Equal("red threes 1, nines 4, then hand 13 foot 0", EntryDomain.Run(Resume, _server.BaseUrl, email, id.ToString(), "foot"));
        // The draw and the replacement took all three cards, so the shoe is empty.
        Assert.Empty((await gsp.TableGetAsync(id)).the_deck);
    }

    [Fact]
    public async Task AiSeatRejoinsOnItsTurn_MeldsRedThreesWhoseReplacementsAreRedThrees_AndDiscards()
    {
        // The draw takes the two jacks; the red three's replacements are two more red threes, then the ten.
        var (_, email, id) = await SeatZeroTurnAsync(HandAndFootGameOptions.None, new List<int> { 40, 41, 14, 13, 44, 45 },
            t => (t.Team1.Player1.hand_cards, t.Team1.Player1.hand_count) = (new List<int> { 13, 36, 37, 50 }, 4));
        // The AI's turn melds three red threes, discards, and leaves the round running with the
        // turn counter at 5.
        Assert.Equal("Running 5, red threes 3", EntryDomain.Run(Resume, _server.BaseUrl, email, id.ToString(), "ai"));
    }

    /// <summary>Seat 0 comes back to its turn (RejoinGameAsync); where the pile is on offer, the pile is clicked; "out" melds the hand,
    /// "foot" melds the red three and then the rest; "ai" comes back with -ai and lets the AI play the turn.</summary>
    private static void Resume() => EntryDomain.Result(() =>
    {
        var (logic, state) = SeatZeroLoaded();
        var input = Factory.Resolve<InputManager>();
        // Without a fourth argument, the mode is "pile".
        string mode = EntryDomain.Args.Length > 3 ? EntryDomain.Args[3] : "pile";
        logic.ai_mode = mode == "ai";
        // The rejoin runs seat 0's turn start: the draw, or the offer of the pile, and in AI mode
        // the whole turn.
        logic.RejoinGameAsync().GetAwaiter().GetResult();
        // For a round the AI ended, the child waits until the server reports `RoundsPlayed > 0`
        // before returning. The `?.` treats missing stats as not yet posted.
        if (mode == "ai")
        {
            // The round's stats are posted without waiting; the child waits for them before it ends.
            if (state.mytable.state == GameStateHandAndFoot.RoundOver)
                ServerFixture.WaitFor(() => Factory.Resolve<GameServiceProxy>().StatsGetAsync(logic.pid).GetAwaiter().GetResult()?.RoundsPlayed > 0, 20);
            return $"{state.mytable.state} {state.mytable.HandNumber}, red threes {state.melds_go[0].Count}";
        }
        if (mode == "foot")
        {
            // The one hand card with sort order 13 is selected. `Single` throws if there is not
            // exactly one.
            state.my_hand_go.Single(g => g.card.Sort_order == 13).selected = true;
            input.add_to_a_meld(0).GetAwaiter().GetResult();
            // Sort order divided by 4 equal to 9 picks out the nines, as the counting here shows.
            string drawn = $"red threes {state.melds_go[0].Count}, nines {state.my_hand_go.Count(g => g.card.Sort_order / 4 == 9)}";
            state.my_hand_go.ForEach(g => g.selected = true);
            // Melding every card in the hand empties it, which picks up the foot. The hand and
            // foot sizes are then read.
            input.add_to_a_meld(6).GetAwaiter().GetResult();
            return $"{drawn}, then hand {state.my_hand_go.Count} foot {state.my_foot_go.Count}";
        }
        if (mode == "out")
        {
            state.my_hand_go.ForEach(g => g.selected = true);
            input.add_to_a_meld(6).GetAwaiter().GetResult();
            // Winner graphics are counted as shown when their alpha is exactly 1.
            return $"{state.mytable.state}, winners {Factory.Resolve<RenderingManager>().winner_GOs.Count(g => g.alpha == 1f)}";
        }
        // If the turn start already ended the round, there is no pile to click, and the state name
        // is returned.
        if (state.mytable.state != GameStateHandAndFoot.Running) return state.mytable.state.ToString();
        // A click at this fixed canvas point is what takes the pile here. It depends on where the
        // rendering draws the pile.
        input.mouse_was_clicked(new System.Drawing.Point(208, 579)).GetAwaiter().GetResult();
        return $"meld {state.melds_go[6].Count}, hand {state.my_hand_go.Count}, pile {state.mytable.discard_pile.Count}";
    });

    /// <summary>In the child: the game window for the table Args[2], Ada at seat 0.</summary>
    private static fui GameWindowAtSeatZero(GameServiceProxy gsp)
    {
        // Read before any form exists: a form installs the UI context these awaits would wait on.
        var table = gsp.TableGetAsync(Guid.Parse(EntryDomain.Args[2])).GetAwaiter().GetResult();
        // The table and seat are assigned before the form is shown. The game window reads them
        // when it loads.
        var game = Factory.Resolve<fui>();
        game.mytable = table;
        game.SeatAssignments = new SeatAssignments { Seat = 0, SeatDisplayName1 = "Ada" };
        return game;
    }

    [Fact]
    public async Task GameWindow_ReadsBackSettings_SavesThem_AndShowsTheDiagnosticReadout()
    {
        var (gsp, email, id) = await FourSeatsAsync();
        // A separate provider in this process writes the settings the child's game window must
        // read back.
        var config = new ConfigProvider(_server.Configuration(), NullLogger<ConfigProvider>.Instance);
        config.JwtSet(gsp.JWT);
        await config.HydrateAsync();
        config.ForSection("HandAndFootUserSettings").Set("FPSVisible", true);
        config.ForSection("HandAndFootUserSettings").Set("BackgroundStyle", "Cloth Blue");
        config.ForSection("HandAndFootUserSettings").Set("SoundVolume", 30);
        // The flush must finish before the child starts, or its hydration could read the old
        // values.
        await config.FlushAsync();
        // A `SoundVolume` of 30 must read back as a `MasterVolume` of 0.3. `MathHelper` must be
        // stored as False after the child unchecks it.
        Assert.Equal("fps True Cloth Blue volume 0.3, readout, MathHelper False", EntryDomain.Run(GameWindow, _server.BaseUrl, email, id.ToString()));
    }

    private static void GameWindow() => EntryDomain.Result(() =>
    {
        var gsp = SignIn();
        var god = Factory.Resolve<DemiGod>();
        (god.DisplayName, god.DiagnosticMode) = ("Ada", true);
        // Hydrated before the window is built, so the window reads the stored settings when it
        // loads.
        var config = Hydrated(Factory.Resolve<ConfigProvider>(), gsp);
        var game = GameWindowAtSeatZero(gsp);
        string read = null, title = null;
        ShowDialog(game, () => Poll(game, () =>
        {
            var canvas = game.Controls.OfType<MyCanvas>().FirstOrDefault();
            // A checked FPS box means the stored settings have been applied. Before that, the
            // other values would still be defaults.
            if (canvas == null || !Control<CheckBox>(game, "checkBox_fps").Checked) return false;
            // The sound manager is a private field of `fui`, read through reflection.
            var audio = (Sound_manager)typeof(fui).GetField("audio", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(game);
            read = $"fps True {Control<ComboBox>(game, "comboBox_background").Text} volume {audio.MasterVolume}";
            // -diagnostic: the mouse position over the table shows in the title.
            typeof(fui).GetMethod("canvas_MouseMove", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(game, new object[] { canvas, new MouseEventArgs(MouseButtons.None, 0, 100, 50, 0) });
            // In diagnostic mode the mouse move puts "X:… Y:…" at the end of the title. If the
            // pattern is missing, the whole title is returned so the failure shows it.
            title = System.Text.RegularExpressions.Regex.IsMatch(game.Text, @"X:\d+\s+Y:\d+$") ? "readout" : game.Text;
            // The gear's Save Settings: a setting changed in the panel is stored when it closes.
            Control<CheckBox>(game, "checkBox_math_helper").Checked = false;
            var save = typeof(fui).GetMethod("button_close_settings_Click", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            save.Invoke(game, new object[] { null, EventArgs.Empty });
            // The handler runs twice in a row, and the setting is only stored when the panel
            // closes.
            save.Invoke(game, new object[] { null, EventArgs.Empty });
            // True ends the poll and closes the game window after one pass.
            return true;
        }));
        // Flushed explicitly, so the fresh provider below reads the stored value.
        config.FlushAsync().GetAwaiter().GetResult();
        var again = Hydrated(new ConfigProvider(Factory.Resolve<IConfigurationRoot>(), NullLogger<ConfigProvider>.Instance), gsp);
        // The default of true means a "False" here can only come from the stored setting.
        return $"{read}, {title}, MathHelper {again.ForSection("HandAndFootUserSettings").Get("MathHelper", true)}";
    });

    [Fact]
    public async Task GameWindow_PlaysAQueuedSound_ShowsTheConnectionState_StopsTheHeartbeatForAGoneTable_AltDigitAnimations()
    {
        // Expected: one sound played at volume 0.5, the connection graphic shown while
        // disconnected and hidden when connected, the heartbeat stopped, and the two animation
        // readings.
        var (_, email, id) = await FourSeatsAsync();
        Assert.Equal("played 1 at 0.5, Disconnected 1 Connected 0, heartbeat stopped, dancer 1, sleeper 1 dancer 0",
            EntryDomain.Run(GameWindowLive, _server.BaseUrl, email, id.ToString()));
    }

    private static void GameWindowLive() => EntryDomain.Result(() =>
    {
        var gsp = SignIn();
        Hydrated(Factory.Resolve<ConfigProvider>(), gsp);
        var game = GameWindowAtSeatZero(gsp);
        var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
        // The sound manager's private `mixer` field is reached through reflection, to see when
        // sounds start and end.
        var audio = typeof(fui).GetField("audio", flags).GetValue(game);
        var mixer = (NAudio.Wave.SampleProviders.MixingSampleProvider)audio.GetType().GetField("mixer", flags).GetValue(audio);
        var render = Factory.Resolve<RenderingManager>();
        int played = 0, stage = 0;
        var states = new List<string>();
        Task deleted = null;
        // The heartbeat timer is captured before the window closes, so it can be checked after the
        // table is deleted.
        var timer = (System.Windows.Forms.Timer)typeof(fui).GetField("timer_heart_beat", flags).GetValue(game);
        string heartbeat = null, animations = null;
        ShowDialog(game, () => Poll(game, () =>
        {
            switch (stage)
            {
                case 0:
                    // Loaded, and the opening sound has finished.
                    if (!game.Controls.OfType<MyCanvas>().Any() || mixer.MixerInputs.Any()) return false;
                    // Each input that leaves the mixer counts as a played sound.
                    mixer.MixerInputEnded += (_, _) => played++;
                    // A track bar value of 50 should give a master volume of 0.5.
                    Control<TrackBar>(game, "trackBar_volume").Value = 50;
                    render.QueueSound(hfLogic.snd.clap);
                    // The hub's Closed and the restart's Connected come on two threads; the game's
                    // handler and the record of what it showed run as one step for each.
                    var shown = (EventHandler<SignalRConnectionStateEventArgs>)Delegate.CreateDelegate(typeof(EventHandler<SignalRConnectionStateEventArgs>),
                        game, typeof(fui).GetMethod("Gsp_ConnectionStateChangedHandler", flags));
                    // The lock makes each state change and its record one step, so the two events
                    // cannot interleave between showing a state and recording it.
                    var step = new object();
                    // Delegates with the same target and method compare equal, so this removes the
                    // game's own subscription. The handler then runs only through the wrapper.
                    gsp.ConnectionStateChanged -= shown;
                    gsp.ConnectionStateChanged += (s, e) => { lock (step) { shown(s, e); lock (states) states.Add($"{e.State} {render.connection_GO.alpha}"); } };
                    // Fire and forget: the forced reconnect raises a disconnect and then a
                    // connect, recorded by the wrapper above.
                    _ = gsp.ForceReconnectAsync();
                    // Alt+1 starts the dancer; Alt+0 the sleeper, which puts the dancer away.
                    var key = typeof(fui).GetMethod("ProcessCmdKey", flags);
                    // A default `Message` is enough for `ProcessCmdKey`, because only the key data
                    // is used.
                    var message = new Message();
                    key.Invoke(game, new object[] { message, Keys.Alt | Keys.D1 });
                    animations = $"dancer {render.dancer_GO.alpha}";
                    key.Invoke(game, new object[] { message, Keys.Alt | Keys.D0 });
                    animations += $", sleeper {render.idle_Sleep.alpha} dancer {render.dancer_GO.alpha}";
                    break;
                case 1:
                    // Waits for both the sound to end and the two connection states to arrive
                    // before deleting the table.
                    lock (states) if (played == 0 || states.Count < 2) return false;
                    // The delete is kept as a task, so the next stage waits for it to finish
                    // before the heartbeat ticks.
                    deleted = gsp.TableDeleteAsync(game.mytable.Id);
                    break;
                case 2:
                    if (!deleted.IsCompleted) return false;
                    // The tick is run at once rather than waiting for the timer. Its server call
                    // should find the table gone.
                    typeof(fui).GetMethod("timer_heart_beat_Tick", flags).Invoke(game, new object[] { null, EventArgs.Empty });
                    break;
                default:
                    // The debug box's "no longer exists" shows the tick saw the missing table.
                    // Only then is the timer's state read.
                    if (!Control<RichTextBox>(game, "richTextBox_debug").Text.Contains("no longer exists")) return false;
                    heartbeat = timer.Enabled ? "running" : "stopped";
                    return true;
            }
            stage++;
            return false;
        }));
        // Ordinal descending order puts "Disconnected …" before "Connected …", because 'D' sorts
        // after 'C'. The result does not depend on which thread's event came first.
        lock (states)
            return $"played {played} at {((Sound_manager)audio).MasterVolume}, {string.Join(" ", states.Take(2).OrderByDescending(state => state, StringComparer.Ordinal))}, heartbeat {heartbeat}, {animations}";
    });
}
