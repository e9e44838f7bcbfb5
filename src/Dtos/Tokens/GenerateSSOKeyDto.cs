/*
 * Credentials sent as the JSON request body when asking for an SSO key.
 */
namespace Pelrovio.PS.Auto.SSO.Dtos.Tokens
{
    public class GenerateSSOKeyDto
    {
        public string? UserName { get; set; }
        public string? Password { get; set; }
    }
}
