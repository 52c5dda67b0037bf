using Core;
using Core.Web;
using Hand_and_foot;
using Models;
using Models.DTO;
using System.Windows.Forms;
using Xunit;

namespace HandAndFoot.Tests;

/// <summary>The client's forms against the stand-in, each run in an entry domain under Xvfb.</summary>
[Collection("server")]
public class ClientTests
{
    private readonly ServerFixture _server;

    public ClientTests(ServerFixture server) => _server = server;

    private static T Control<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

    /// <summary>Shows the form modally; act runs once it is shown; gives up after 30 s.</summary>
    private static DialogResult ShowDialog(Form form, Action act)
    {
        var limit = new System.Windows.Forms.Timer { Interval = 30000 };
        limit.Tick += (_, _) => form.Close();
        form.Shown += (_, _) => { limit.Start(); act(); };
        try { return form.ShowDialog(); }
        finally { limit.Dispose(); }
    }

    [Fact]
    public async Task LoginForm_SignsInAgainstTheStandIn()
    {
        string email = "lea" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@test.local";
        Assert.True(await _server.Proxy().UserRegisterAsync(email, "Lea", "pw-lea"));
        Assert.Equal("OK Lea", EntryDomain.Run(LoginForm, _server.BaseUrl, email));
    }

    private static void LoginForm() => EntryDomain.Result(() =>
    {
        TestServices.Ensure(EntryDomain.Args[0]);
        var login = Factory.Resolve<fUserLogin>();
        string shown = null;
        var result = ShowDialog(login, () =>
        {
            Control<TextBox>(login, "textBox_email").Text = EntryDomain.Args[1];
            Control<TextBox>(login, "textBox_password").Text = "wrong";
            Control<Button>(login, "button_login").PerformClick();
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
        Assert.Equal("Wrong e-mail or password.", shown);
        Assert.True(Factory.Resolve<GameServiceProxy>().IsConnected);
        return result + " " + login.DisplayName;
    });

    [Fact]
    public async Task Lobby_RefreshListsACreatedTable()
    {
        var (gsp, email) = await _server.SignedInAsync("Max");
        string name = "Lobby table " + Guid.NewGuid().ToString("N").Substring(0, 6);
        await gsp.TableCreateAsync(new TableCreateRequest(name, "Max", HandAndFootGameOptions.None));
        Assert.Equal("listed", EntryDomain.Run(LobbyList, _server.BaseUrl, email, name));
    }

    private static void LobbyList() => EntryDomain.Result(() =>
    {
        TestServices.Ensure(EntryDomain.Args[0]);
        var gsp = Factory.Resolve<GameServiceProxy>();
        Assert.True(gsp.TokenCreateAsync(EntryDomain.Args[1], "secret1").GetAwaiter().GetResult());
        var lobby = Factory.Resolve<fLobby>();
        bool listed = false;
        ShowDialog(lobby, () =>
        {
            var poll = new System.Windows.Forms.Timer { Interval = 200 };
            poll.Tick += (_, _) =>
            {
                listed = Control<ListView>(lobby, "listView1").Items.Cast<ListViewItem>().Any(i => i.Text == EntryDomain.Args[2]);
                if (listed) { poll.Stop(); lobby.Close(); }
            };
            poll.Start();
        });
        return listed ? "listed" : "not listed";
    });
}
