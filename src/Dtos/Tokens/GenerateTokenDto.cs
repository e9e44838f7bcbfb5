/*
 * Body for a token-generation request, sent as JSON; every field is nullable and may be left out.
 */
namespace Pelrovio.PS.Auto.SSO.Dtos.Tokens
{
    public class GenerateTokenDto
    {
        public string? UserName { get; set; }
        public string? SSOKey { get; set; }
        public string? Password { get; set; }
        public string? CurrentToken { get; set; }
        public Guid? RoleId { get; set; }
    }
}
