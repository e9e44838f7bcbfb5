/*
 * Token pair sent as JSON to revoke; both default to empty strings.
 */
namespace Pelrovio.PS.Auto.SSO.Dtos.Tokens
{
    public class RevokeTokenDto
    {
        public string Token { get; set; } = string.Empty;
        public string RefreshToken { get; set; } = string.Empty;
    }
}
