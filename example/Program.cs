// Runs each job of TokenService once against the service at the given url:
// dotnet run --project example -- <url> <user> <password>
using Newtonsoft.Json;
using Pelrovio.Library.Dtos.Response;
using Pelrovio.PS.Auto.SSO.Dtos.Tokens;
using Pelrovio.PS.Auto.SSO.Services.Tokens;

// Any argument count other than three prints the usage line and ends the run with exit code 1.
if (args.Length != 3)
{
    Console.WriteLine("usage: <url> <user> <password>");
    return 1;
}

var service = new TokenService(args[0]);

// Show prints the job, its numeric and named status, the data as JSON when some is given, and then
// each message on its own line.
void Show(string job, ResponseDto response, object? data = null)
{
    Console.WriteLine($"{job}: {(int)response.HttpStatusCode} {response.HttpStatusCode}");
    if (data != null)
    {
        Console.WriteLine($"  data: {JsonConvert.SerializeObject(data)}");
    }
    foreach (var message in response.Messages)
    {
        Console.WriteLine($"  message: {message}");
    }
}

var key = await service.GenerateSSOKey(new GenerateSSOKeyDto { UserName = args[1], Password = args[2] });
Show("GenerateSSOKey", key, key.Data);
// The token call needs the key, so a null key stops the run with exit code 1 after its status has
// been printed.
if (key.Data == null)
{
    return 1;
}

var token = await service.GenerateToken(new GenerateTokenDto { UserName = args[1], SSOKey = key.Data });
Show("GenerateToken", token, token.Data);
if (token.Data == null)
{
    return 1;
}

Show("CheckTokenRevoked", await service.CheckTokenRevoked(token.Data.Token));

var refreshed = await service.GenerateRefreshToken(token.Data.RefreshToken);
Show("GenerateRefreshToken", refreshed, refreshed.Data);
// If the refresh gave no pair, Revoke and the last check fall back to the first pair, so the
// revoke still runs.
var pair = refreshed.Data ?? token.Data;

Show("Revoke", await service.Revoke(new RevokeTokenDto { Token = pair.Token, RefreshToken = pair.RefreshToken }));
// The run returns 0 whatever status this last check shows.
Show("CheckTokenRevoked", await service.CheckTokenRevoked(pair.Token));
return 0;
