// Stand-in for the lobby service and the game server (neither is here): REST lobby/* and the SignalR
// hub hub/game; players are known by their bearer token's sub and name claims, read but not checked.
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Threading.Tasks;
using Elbevo.Server;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddSignalR();
builder.Services.AddSingleton<Lobbies>();
var app = builder.Build();

var address = app.Configuration["GameServer:Address"] ?? "127.0.0.1";
var port = app.Configuration.GetValue("GameServer:Port", 9050);
new GameServer(address, port).Start();

app.MapGet("lobby/list", (Lobbies lobbies) => Results.Ok(new { lobbies = lobbies.List() }));

app.MapPost("lobby/create", (HttpContext http, Lobbies lobbies) =>
{
    var player = GameHub.Caller(http);
    if (player == null)
        return Results.Unauthorized();

    var outcome = lobbies.Create(player);
    var lobbyId = outcome.Success ? outcome.LobbyId.ToString() : null;
    return Results.Ok(new { success = outcome.Success, message = outcome.Message, lobbyId });
});

app.MapPost("lobby/{id}/join", (Guid id, HttpContext http, Lobbies lobbies) =>
{
    var player = GameHub.Caller(http);
    if (player == null)
        return Results.Unauthorized();

    var outcome = lobbies.Join(id, player);
    return Results.Ok(new { success = outcome.Success, message = outcome.Message });
});

app.MapPost("lobby/leave", async (HttpContext http, Lobbies lobbies, IHubContext<GameHub> hub) =>
{
    var player = GameHub.Caller(http);
    if (player == null)
        return Results.Unauthorized();

    var outcome = lobbies.Leave(player.PlayerId);
    var group = outcome.LobbyId.ToString();
    if (outcome.ConnectionId != null)
        await hub.Groups.RemoveFromGroupAsync(outcome.ConnectionId, group);
    if (outcome.State != null)
        await hub.Clients.Group(group).SendAsync("PlayerLeft", outcome.State);
    return Results.Ok(new { success = outcome.Success, message = outcome.Message });
});

app.MapPost("lobby/start", async (HttpContext http, Lobbies lobbies, IHubContext<GameHub> hub) =>
{
    var player = GameHub.Caller(http);
    if (player == null)
        return Results.Unauthorized();

    var outcome = lobbies.Start(player.PlayerId);
    if (outcome.Success)
    {
        var group = hub.Clients.Group(outcome.LobbyId.ToString());
        await group.SendAsync("HostStarted");
        await group.SendAsync("GameAllocated", new { ip = address, port });
    }
    return Results.Ok(new { success = outcome.Success, message = outcome.Message });
});

app.MapHub<GameHub>("hub/game");
app.Run();

namespace Elbevo.Server
{
    /// <summary>
    /// The lobby hub: joinLobby puts the connection in the lobby's group (named by the lobby id).
    /// </summary>
    public class GameHub : Hub
    {
        private readonly Lobbies _lobbies;

        public GameHub(Lobbies lobbies)
        {
            _lobbies = lobbies;
        }

        /// <summary>
        /// The host gets LobbyCreated, any other member's joining is pushed to the whole group as
        /// PlayerJoined. A caller that is not in that lobby is ignored.
        /// </summary>
        public async Task JoinLobby(string lobbyId)
        {
            var player = Caller(Context.GetHttpContext());
            if (player == null || !Guid.TryParse(lobbyId, out var id))
                return;

            var state = _lobbies.Connect(id, player.PlayerId, Context.ConnectionId, out var isHost);
            if (state == null)
                return;

            await Groups.AddToGroupAsync(Context.ConnectionId, id.ToString());
            if (isHost)
                await Clients.Caller.SendAsync("LobbyCreated", state);
            else
                await Clients.Group(id.ToString()).SendAsync("PlayerJoined", state);
        }

        /// <summary>
        /// The player named by the request's token (the access_token query string the SignalR
        /// client sends, else the Authorization header), or null without a readable one.
        /// </summary>
        public static PlayerDto Caller(HttpContext http)
        {
            string token = http?.Request.Query["access_token"];
            var header = http?.Request.Headers.Authorization.ToString() ?? "";
            if (string.IsNullOrEmpty(token) && header.StartsWith("Bearer "))
                token = header.Substring("Bearer ".Length);
            if (string.IsNullOrEmpty(token))
                return null;

            try
            {
                var jwt = new JwtSecurityTokenHandler().ReadJwtToken(token);
                var sub = Guid.Parse(jwt.Claims.First(c => c.Type == "sub").Value);
                var name = jwt.Claims.FirstOrDefault(c => c.Type == "name")?.Value ?? sub.ToString();
                return new PlayerDto(sub, name);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
