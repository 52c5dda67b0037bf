// STAND-IN: this program stands in for the Hand and Foot game server, which is not part of this
// code. It serves the routes and hub messages the client (GameServiceProxy, ConfigProvider,
// ClientLogShipper) calls, with real state and nothing else: users, tokens,
// stats and config in EltavanStore files under a data folder; tables, shoes and seats in memory;
// a SignalR hub that relays messages to table groups.
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Security.Claims;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Core;
using Core.Web;
using DbEltavan;
using Domain;
using GameServer;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.SignalR;
using Microsoft.IdentityModel.Tokens;
using Models;
using Models.Contracts;
using Models.DTO;

var builder = WebApplication.CreateBuilder(args);

string dataPath = Path.GetFullPath(Path.Combine(builder.Environment.ContentRootPath,
    builder.Configuration.GetValue("GameServer:DataPath", "data")!));
var store = new EltavanStore(Path.Combine(dataPath, "store"), "default");
var signingKey = CTokenSigningKey.ConfigurationRead(builder.Configuration);
var jwtConfig = new CTokenConfigJWT();
var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(signingKey.Secret));

builder.Services.AddSingleton<IEltavanStore>(store);
builder.Services.AddSingleton(new ConfigStore(store));
builder.Services.AddSingleton<IEmailService>(sp => new Brevo(builder.Configuration));
builder.Services.AddSingleton<Tables>();
builder.Services.AddSignalR();
builder.Services.AddAuthorization();
builder.Services.AddAuthentication(JwtBearerDefaults.AuthenticationScheme).AddJwtBearer(o =>
{
    o.MapInboundClaims = false;
    o.TokenValidationParameters = new TokenValidationParameters
    {
        ValidateIssuer = false,
        ValidateAudience = false,
        IssuerSigningKey = key,
        ValidAlgorithms = new[] { jwtConfig.SecurityAlgorithm },
    };
});

TrustRelayCertificate(builder.Configuration, builder.Environment.ContentRootPath);

var app = builder.Build();
app.UseAuthentication();
app.UseAuthorization();
app.MapHub<GameHub>("/game/hubs/game");

var auth = app.MapGroup("/auth/Session");
var game = app.MapGroup("/game/Game").RequireAuthorization();
var config = app.MapGroup("/config/Config").RequireAuthorization();
var tables = app.Services.GetRequiredService<Tables>();
var configStore = app.Services.GetRequiredService<ConfigStore>();
const string Tenant = "default";

// ---- Session (auth/) ----
auth.MapGet("/version", () => new VersionResult(app.Configuration.GetValue("GameServer:Version", "1.0.0.0")));
auth.MapGet("/ping", () => new PingResult("pong", DateTime.UtcNow));

auth.MapPost("/create", async (LoginRequest req) =>
{
    var user = await store.GetUserForLoginAsync(Tenant, req.UserName ?? "");
    if (user == null || user.DeletedUtc != null)
        return Results.Unauthorized();
    if (!Passwords.Matches(req.Password, user.PasswordHashed))
    {
        // A password sent by mail on reset replaces the old one at its first use.
        if (user.PasswordResetPendingHashed == null || user.PasswordResetPendingExpiresUtc < DateTime.UtcNow
            || !Passwords.Matches(req.Password, user.PasswordResetPendingHashed))
            return Results.Unauthorized();
        user.PasswordHashed = user.PasswordResetPendingHashed;
    }
    user.PasswordResetPendingHashed = null;
    user.PasswordResetPendingExpiresUtc = null;
    await store.UpsertAsync(user);
    return Results.Ok(new TokenResult(TokenFor(user)));
});

auth.MapPost("/usercheckname", async ([Microsoft.AspNetCore.Mvc.FromBody] string login) =>
    await store.ResolveUserIdByLoginAsync(login ?? "", Tenant) != null);

auth.MapPost("/userregister", async (UserRegisterRequest req) =>
{
    if (string.IsNullOrWhiteSpace(req.Email) || string.IsNullOrEmpty(req.Password)
        || await store.ResolveUserIdByLoginAsync(req.Email, Tenant) != null)
        return false;
    var user = await store.RegisterOrGetUserAsync(Tenant, req.Email, req.DisplayName);
    user.Email = req.Email;
    user.PasswordHashed = Passwords.Hash(req.Password);
    await store.UpsertAsync(user);
    return true;
});

auth.MapPost("/userpasswordreset", async (UserRegisterRequest req, IEmailService mail) =>
{
    var user = await store.GetUserForLoginAsync(Tenant, req.Email ?? "");
    if (user == null)
        return false;
    string password = Passwords.NewRandom();
    user.PasswordResetPendingHashed = Passwords.Hash(password);
    user.PasswordResetPendingExpiresUtc = DateTime.UtcNow.AddDays(1);
    user.PasswordResetLastSentUtc = DateTime.UtcNow;
    await store.UpsertAsync(user);
    return mail.Send(user.Email ?? req.Email, "Hand and Foot password reset",
        $"<p>Your new Hand and Foot password is <b>{WebUtility.HtmlEncode(password)}</b>.</p>");
});

auth.MapPost("/userpasswordupdate", async (UserPasswordUpdateRequest req, ClaimsPrincipal who) =>
{
    var user = await CallerGet(who);
    if (user == null || !Passwords.Matches(req.CurrentPassword, user.PasswordHashed) || string.IsNullOrEmpty(req.Password))
        return false;
    user.PasswordHashed = Passwords.Hash(req.Password);
    await store.UpsertAsync(user);
    return true;
}).RequireAuthorization();

auth.MapPost("/userupdate", async (UserUpdateRequest req, ClaimsPrincipal who) =>
    await UserUpdate(await CallerGet(who), req)).RequireAuthorization();
auth.MapPost("/useradminupdate", async (UserUpdateRequest req) =>
    await UserUpdate(await store.GetAsync<UserContract>(req.Id, Tenant), req)).RequireAuthorization();
auth.MapPost("/useradminset", async (UserUpdateRequest req) =>
{
    var user = await store.GetAsync<UserContract>(req.Id, Tenant);
    if (user == null) return false;
    await store.UpsertAsync(new UserContract(user) { IsAdmin = req.IsAdmin, TenantId = Tenant });
    return true;
}).RequireAuthorization();

auth.MapGet("/isadmin", async (ClaimsPrincipal who) => (await CallerGet(who))?.IsAdmin ?? false).RequireAuthorization();
auth.MapGet("/userget", async (ClaimsPrincipal who) =>
    await CallerGet(who) is UserContract u ? Results.Ok(UserGetResult.From(u)) : Results.NotFound()).RequireAuthorization();
auth.MapGet("/usersgetall", async () =>
{
    var result = new UsersGetAllResult();
    foreach (var id in store.GetAllRecordsIdsFor(Tenant))
        if (await store.GetAsync(id, Tenant) is UserContract u)
            result.Users.Add(UserGetResult.From(u));
    return result;
}).RequireAuthorization();
auth.MapGet("/userdelete", async (Guid userId) =>
{
    if (await store.GetAsync<UserContract>(userId, Tenant) == null) return false;
    await store.DeleteUserAsync(Tenant, userId);
    return true;
}).RequireAuthorization();

// ---- Game (game/) ----
game.MapPost("/NotifyClients", async (NotifyClientsRequest req, IHubContext<GameHub> hub) =>
{
    await Tables.Relay(hub, req.Group, req.Message, req.args ?? Array.Empty<object>());
    return Results.Ok();
});
game.MapPost("/tablecreate", (TableCreateRequest req) => tables.Create(req));
game.MapGet("/tablesget", () => tables.MetasGet());
game.MapGet("/tableget", (Guid tableId) => tables.Call(tableId, t => Results.Ok(t)));
game.MapPost("/tablesit", (TableSitRequest req) => tables.Sit(req));
game.MapPost("/tableready", (TableReadyRequest req, ClaimsPrincipal who) => tables.Ready(req.Id, CallerId(who)));
game.MapPost("/tablemetaupdate", (TableMetaUpdateRequest req) => tables.MetaUpdate(req));
game.MapPost("/tableupsert", (TableBase table) => tables.Upsert(table));
game.MapPost("/tabledelete", (TableChangeRequest req) => tables.Delete(req.Id));
game.MapPost("/PlayerLeave", (PlayerLeaveRequest req) => tables.Leave(req.Id, req.PlayerNum));
game.MapPost("/PlayerRejoin", (PlayerRejoinRequest req) => tables.Rejoin(req.Id, req.PlayerNum));
game.MapPost("/PlayerSubscribed", (PlayerSubscribedRequest req) => tables.Subscribed(req));
game.MapPost("/DealSetup", (DealSetupRequest req) => tables.DealSetup(req));
game.MapPost("/CardsReset", (TableChangeRequest req) => tables.Call(req.Id, t => { Tables.ShoeNew(t); return Results.Ok(); }));
game.MapGet("/CardsDeal", (Guid tableId, int playerNum, int roundNumber, int numcards) => tables.Deal(tableId, playerNum, roundNumber, numcards));
game.MapPost("/CardsDealt", (CardsDealtRequest req) => tables.Dealt(req));
game.MapPost("/CardsTurnDraw", (Guid tableId, int playerNum, int roundNumber, int handNumber, int numcards) =>
    tables.Draw(tableId, playerNum, roundNumber, handNumber, numcards));
game.MapGet("/CardsGet", (Guid tableId, int numcards) => tables.Call(tableId, t => Results.Ok(new CardsGetResult
{
    CardIndecies = Tables.TakeOffEnd(t, numcards),
    CardTotals = t.the_deck.Count
})));
game.MapPost("/CardsPileTake", (Guid tableId, int playerNum, int roundNumber, int handNumber) =>
    tables.PileTake(tableId, playerNum, roundNumber, handNumber));
game.MapPost("/TurnComplete", (TurnCompleteRequest req) => tables.TurnComplete(req));
game.MapPost("/RoundOver", (RoundOverRequest req) => tables.RoundOver(req));
game.MapPost("/VoteNextRound", (VoteNextRoundRequest req) => tables.Vote(req));
game.MapGet("/TableState", (Guid tableId) => tables.State(tableId));
game.MapGet("/heartbeat", (Guid tableId, Guid playerId) => tables.Heartbeat(tableId, playerId));

game.MapGet("/statsget", async (Guid userId) =>
    await store.GetAsync<GameStatsHandAndFoot>(userId, GameStatsHandAndFoot.StatsTenant));
game.MapGet("/statsgetorcreate", async (Guid userId) => await StatsGetOrCreate(userId));
game.MapPost("/statsupdate", async (StatsUpdateRequest req) =>
{
    var stats = await StatsGetOrCreate(req.UserId);
    StatsDeltaApplier.ApplyDeltas(stats, req);
    if (req.UpdateLastPlayed) stats.LastPlayedUtc = DateTime.UtcNow;
    await store.UpsertAsync(stats);
    return stats;
});

app.MapPost("/game/Logs/client", async (ClientLogBatch batch) =>
{
    var lines = batch.Entries.Select(e => $"{e.Timestamp:O}\t{e.Level}\t{e.Category}\t{e.Member}:{e.Line}\t{e.Message}");
    Directory.CreateDirectory(dataPath);
    await File.AppendAllLinesAsync(Path.Combine(dataPath, "client-logs.txt"), lines);
    return Results.Ok();
}).RequireAuthorization();

// ---- Config (config/) ----
config.MapGet("/Raw", async (ClaimsPrincipal who) => await configStore.RawAllGet(CallerId(who).ToString()));
config.MapPost("/System/{section}", async (string section, List<ConfigVariable> values) =>
    await configStore.SystemSectionUpsert(section, values));
config.MapPost("/{section}", async (string section, List<ConfigVariable> values, ClaimsPrincipal who) =>
    await configStore.UserSectionUpsert(CallerId(who).ToString(), section, values));
config.MapDelete("/System/{section}", async (string section) =>
    await configStore.SectionDelete(ConfigConstants.SystemTenant, section));
config.MapDelete("/{section}", async (string section, ClaimsPrincipal who) =>
    await configStore.SectionDelete(CallerId(who).ToString(), section));

app.Run();

string TokenFor(UserContract user)
{
    var claims = new[]
    {
        new Claim(OurClaimTypes.UserId, user.Id.ToString()),
        new Claim(OurClaimTypes.Email, user.Email ?? user.NormalizedLogin ?? ""),
        new Claim(OurClaimTypes.DisplayName, user.DisplayName ?? ""),
        new Claim(OurClaimTypes.IsAdmin, user.IsAdmin.ToString()),
        new Claim(OurClaimTypes.SessionId, Guid.NewGuid().ToString()),
    };
    var token = new JwtSecurityToken(claims: claims, expires: DateTime.UtcNow.AddMinutes(jwtConfig.ExpireMinutes),
        signingCredentials: new SigningCredentials(key, jwtConfig.SecurityAlgorithm));
    return new JwtSecurityTokenHandler().WriteToken(token);
}

Guid CallerId(ClaimsPrincipal who) => Guid.TryParse(who.FindFirst(OurClaimTypes.UserId)?.Value, out var id) ? id : Guid.Empty;

async Task<UserContract> CallerGet(ClaimsPrincipal who) => await store.GetAsync<UserContract>(CallerId(who), Tenant);

async Task<bool> UserUpdate(UserContract user, UserUpdateRequest req)
{
    if (user == null) return false;
    if (!string.IsNullOrWhiteSpace(req.Email) && !string.Equals(req.Email, user.NormalizedLogin, StringComparison.OrdinalIgnoreCase))
    {
        if (await store.ResolveUserIdByLoginAsync(req.Email, Tenant) != null) return false;
        await store.ChangeUserLoginAsync(user.NormalizedLogin, req.Email, Tenant);
        user = await store.GetAsync<UserContract>(user.Id, Tenant);
    }
    if (!string.IsNullOrWhiteSpace(req.DisplayName)) user.DisplayName = req.DisplayName;
    await store.UpsertAsync(user);
    return true;
}

async Task<GameStatsHandAndFoot> StatsGetOrCreate(Guid userId)
{
    var stats = await store.GetAsync<GameStatsHandAndFoot>(userId, GameStatsHandAndFoot.StatsTenant);
    if (stats != null) return stats;
    stats = GameStatsHandAndFoot.CreateForUser(userId);
    await store.UpsertAsync(stats);
    return stats;
}

// The mail relay stand-in signs with its own certificate; Brevo's SmtpClient checks it through
// ServicePointManager, so that one certificate is trusted here.
static void TrustRelayCertificate(IConfiguration configuration, string contentRoot)
{
    string path = configuration.GetValue("Email:relayCertificate", "");
    if (string.IsNullOrEmpty(path)) return;
    path = Path.GetFullPath(Path.Combine(contentRoot, path));
    ServicePointManager.ServerCertificateValidationCallback = (_, cert, _, errors) =>
    {
        if (errors == System.Net.Security.SslPolicyErrors.None) return true;
        if (cert == null || !File.Exists(path)) return false;
        using var trusted = X509CertificateLoader.LoadCertificateFromFile(path);
        return trusted.GetCertHash().AsSpan().SequenceEqual(cert.GetCertHash());
    };
}
