// Stand-in for the SSO token service, not that service: a plain server that answers TokenService's
// routes from memory so that its jobs can run here. Users and their passwords come from the "Users"
// settings section (appsettings.json, or a command-line setting such as --Users:name=password).
using System.Collections.Concurrent;
using System.Net;
using Pelrovio.Library.Dtos.Response;
using Pelrovio.PS.Auto.SSO.Dtos.Tokens;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

// Sign-on key to the user it was issued to, and issued token to its pair.
var keys = new ConcurrentDictionary<string, string>();
var issued = new ConcurrentDictionary<string, Issued>();

bool PasswordMatches(string? userName, string? password) =>
    !string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password) && app.Configuration[$"Users:{userName}"] == password;

// Tokens are hex strings: TokenService sends the token as a header scheme.
string NewToken() => Guid.NewGuid().ToString("N");

IResult Ok(ResponseDto response)
{
    response.HttpStatusCode = HttpStatusCode.OK;
    return Results.Json<object>(response);
}

IResult Issue(string userName)
{
    var pair = new TokenDto { Id = Guid.NewGuid(), Token = NewToken(), RefreshToken = NewToken(), DateTime = DateTime.Now };
    issued[pair.Token] = new Issued { UserName = userName, Pair = pair };
    return Ok(new ResponseDto<TokenDto> { Data = pair });
}

app.MapPost("SSO/Token/GenerateSSOKey", (GenerateSSOKeyDto? dto) =>
{
    if (!PasswordMatches(dto?.UserName, dto?.Password))
    {
        return Results.Unauthorized();
    }
    var key = NewToken();
    keys[key] = dto!.UserName!;
    return Ok(new ResponseDto<string> { Data = key });
});

app.MapPost("SSO/Token/GenerateToken", (GenerateTokenDto? dto) =>
{
    var byKey = dto?.SSOKey != null && keys.TryGetValue(dto.SSOKey, out var owner) && owner == dto.UserName;
    return byKey || PasswordMatches(dto?.UserName, dto?.Password) ? Issue(dto!.UserName!) : Results.Unauthorized();
});

app.MapGet("SSO/Token/GenerateRefreshToken/{refreshToken}", (string refreshToken) =>
{
    var old = issued.Values.FirstOrDefault(i => i.Pair.RefreshToken == refreshToken && !i.Revoked);
    return old == null ? Results.Unauthorized() : Issue(old.UserName);
});

app.MapPut("SSO/Token/Revoke", (RevokeTokenDto dto) =>
{
    var found = issued.Values.FirstOrDefault(i => i.Pair.Token == dto.Token || i.Pair.RefreshToken == dto.RefreshToken);
    if (found == null)
    {
        return Results.NotFound();
    }
    found.Revoked = true;
    return Ok(new ResponseDto());
});

app.MapDelete("SSO/Token/CheckTokenRevoked", (HttpRequest request) =>
    issued.TryGetValue(request.Headers.Authorization.ToString(), out var found) && !found.Revoked
        ? Ok(new ResponseDto())
        : Results.Unauthorized());

app.Run();

/// <summary>
/// A token pair as issued, with its user and whether it has been revoked.
/// </summary>
class Issued
{
    public string UserName { get; set; } = string.Empty;
    public TokenDto Pair { get; set; } = new TokenDto();
    public bool Revoked { get; set; }
}
