/*
 * Token pair with an id and a timestamp, read from the generate-token and refresh-token responses.
 */
namespace Pelrovio.PS.Auto.SSO.Dtos.Tokens
{
    public class TokenDto
    {
        public Guid Id { get; set; }
        public string Token { get; set; } = string.Empty;
        public string RefreshToken { get; set; } = string.Empty;
        public DateTime DateTime { get; set; }
    }
}
