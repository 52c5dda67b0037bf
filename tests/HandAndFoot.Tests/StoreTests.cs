using DbEltavan;
using Models.Contracts;
using Xunit;

namespace HandAndFoot.Tests;

public sealed class StoreTests : IDisposable
{
    private readonly string _dir = Path.Combine(Path.GetTempPath(), "hf-store-" + Guid.NewGuid().ToString("N"));

    public void Dispose()
    {
        try { Directory.Delete(_dir, true); } catch { }
    }

    [Fact]
    public async Task Eltavan_UpsertGetRoundTrip()
    {
        var store = new EltavanStore(_dir);
        var user = new UserContract(Guid.NewGuid()) { DisplayName = "Ann", Email = "ann@x", TenantId = "t1" };
        await store.UpsertAsync(user);

        var back = await store.GetAsync<UserContract>(user.Id, "t1");
        Assert.Equal(("Ann", "ann@x", "User"), (back.DisplayName, back.Email, back.Type));
        Assert.IsType<UserContract>(await store.GetAsync(user.Id, "t1"));
        Assert.Null(await store.GetAsync<UserContract>(user.Id, "t2"));
    }
}
