/*
 * Runs SSO.dll as a child process on a free loopback port, with one configured user, and waits
 * until the port accepts connections. Through IClassFixture, one server is shared by every test in
 * TokenServiceTests, so tokens issued by one test stay in that server while the others run. Each
 * test builds a TokenService on the fixture's Url. The Key and Pair helpers get a sign-on key and
 * then a token pair in that order. The tests assert statuses, data and messages, including the
 * refusal paths and a port with nothing listening.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Pelrovio.Library.Dtos.Response;
using Pelrovio.PS.Auto.SSO.Dtos.Tokens;
using Pelrovio.PS.Auto.SSO.Services.Tokens;
using Xunit;

namespace Pelrovio.PS.Auto.SSO.Tests
{
    /// <summary>
    /// Starts the stand-in SSO service, built beside the tests, on a free loopback port with a
    /// user of its own, and stops it after the tests.
    /// </summary>
    public class StandInService : IDisposable
    {
        public const string UserName = "tester";
        public const string Password = "tester-password";

        private readonly Process _process;

        public string Url { get; set; }

        public StandInService()
        {
            var port = FreePort();
            Url = $"http://127.0.0.1:{port}/";
            // dotnet runs SSO.dll from the test output directory: --urls sets the listen address,
            // and --Users:tester=tester-password adds the user the tests sign in as.
            _process = Process.Start(new ProcessStartInfo("dotnet", $"SSO.dll --urls {Url} --Users:{UserName}={Password}")
            {
                WorkingDirectory = AppContext.BaseDirectory,
            })!;
            // Polls for up to 60 seconds; each refused connect sleeps 200 ms and tries again, and
            // the first connect that succeeds returns from the constructor.
            var deadline = DateTime.UtcNow.AddSeconds(60);
            while (true)
            {
                // Once the process has exited or the deadline has passed, the catch filter is
                // false, so the SocketException escapes and the fixture fails to construct.
                try
                {
                    using var client = new TcpClient();
                    client.Connect(IPAddress.Loopback, port);
                    return;
                }
                catch (SocketException) when (!_process.HasExited && DateTime.UtcNow < deadline)
                {
                    Thread.Sleep(200);
                }
            }
        }

        public static int FreePort()
        {
            // Port 0 lets the operating system pick a free port; the port is read back and the
            // listener stopped, so the caller can use it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // Kills the process together with its descendants, then waits so it has exited before
            // Dispose returns.
            _process.Kill(true);
            _process.WaitForExit();
        }
    }

    /// <summary>
    /// Each job of TokenService against the stand-in service, and the error paths its results rest on.
    /// </summary>
    public class TokenServiceTests : IClassFixture<StandInService>
    {
        private readonly TokenService _service;

        public TokenServiceTests(StandInService standIn)
        {
            _service = new TokenService(standIn.Url);
        }

        /// <summary>
        /// Defaults to the right password; passing another one gives the refused case.
        /// </summary>
        private Task<ResponseDto<string>> Key(string password = StandInService.Password) =>
            _service.GenerateSSOKey(new GenerateSSOKeyDto { UserName = StandInService.UserName, Password = password });

        private async Task<TokenDto> Pair()
        {
            // Pair makes two calls, a key and then GenerateToken with that key and no password;
            // Data! assumes both succeeded.
            var token = await _service.GenerateToken(new GenerateTokenDto { UserName = StandInService.UserName, SSOKey = (await Key()).Data });
            return token.Data!;
        }

        [Fact]
        public async Task GenerateSSOKey_ReturnsKeyForRightCredentials()
        {
            var result = await Key();

            Assert.Equal(HttpStatusCode.OK, result.HttpStatusCode);
            Assert.False(string.IsNullOrEmpty(result.Data));
        }

        [Fact]
        public async Task GenerateToken_IssuesPairByKeyAndByPassword()
        {
            var byKey = await Pair();
            var byPassword = await _service.GenerateToken(new GenerateTokenDto { UserName = StandInService.UserName, Password = StandInService.Password });

            Assert.False(string.IsNullOrEmpty(byKey.Token));
            Assert.False(string.IsNullOrEmpty(byKey.RefreshToken));
            Assert.Equal(HttpStatusCode.OK, byPassword.HttpStatusCode);
            // Two issues for the same user must give different tokens.
            Assert.NotEqual(byKey.Token, byPassword.Data!.Token);
        }

        [Fact]
        public async Task GenerateRefreshToken_ReturnsNewPair()
        {
            var pair = await Pair();

            var result = await _service.GenerateRefreshToken(pair.RefreshToken);

            Assert.Equal(HttpStatusCode.OK, result.HttpStatusCode);
            Assert.NotEqual(pair.Token, result.Data!.Token);
            // The refreshed token must pass CheckTokenRevoked at once.
            Assert.Equal(HttpStatusCode.OK, (await _service.CheckTokenRevoked(result.Data.Token)).HttpStatusCode);
            // A slash or question mark in a refresh token still reaches the route, which refuses it as unknown.
            Assert.Equal(HttpStatusCode.Unauthorized, (await _service.GenerateRefreshToken("a/b?c")).HttpStatusCode);
        }

        [Fact]
        public async Task CheckTokenRevoked_IsOkUntilRevoke()
        {
            var pair = await Pair();

            var before = await _service.CheckTokenRevoked(pair.Token);
            // Called without a token, the check is expected to give Unauthorized.
            var withoutToken = await _service.CheckTokenRevoked();
            var revoke = await _service.Revoke(new RevokeTokenDto { Token = pair.Token, RefreshToken = pair.RefreshToken });
            // The same token is checked before and after Revoke, so the change from OK to
            // Unauthorized comes from the revoke alone.
            var after = await _service.CheckTokenRevoked(pair.Token);

            Assert.Equal(HttpStatusCode.OK, before.HttpStatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, withoutToken.HttpStatusCode);
            Assert.Equal(HttpStatusCode.OK, revoke.HttpStatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, after.HttpStatusCode);
        }

        [Fact]
        public async Task RefusedCredential_KeepsStatusAndNoMessages()
        {
            // A wrong password and an unknown key are both expected to come back as Unauthorized
            // with no messages, and the key response with null Data.
            var key = await Key("wrong");
            var token = await _service.GenerateToken(new GenerateTokenDto { UserName = StandInService.UserName, SSOKey = "unknown" });

            Assert.Equal(HttpStatusCode.Unauthorized, key.HttpStatusCode);
            Assert.Null(key.Data);
            Assert.Empty(key.Messages);
            Assert.Equal(HttpStatusCode.Unauthorized, token.HttpStatusCode);
            Assert.Empty(token.Messages);
        }

        [Fact]
        public async Task ServiceNotThere_GivesInternalServerErrorWithMessage()
        {
            // Nothing listens on a port that FreePort has just released, so the call is expected
            // to fail to connect. That failure should come back as InternalServerError with
            // exactly one message rather than as an exception.
            var service = new TokenService($"http://127.0.0.1:{StandInService.FreePort()}/");

            var result = await service.CheckTokenRevoked("token");

            Assert.Equal(HttpStatusCode.InternalServerError, result.HttpStatusCode);
            Assert.Single(result.Messages);
        }
    }
}
