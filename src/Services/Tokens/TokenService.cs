/*
 * Wraps five SSO token endpoints as HTTP calls that report failures inside the returned
 * ResponseDto instead of throwing. Each method builds a relative request, may put the caller's
 * token in the Authorization header, and sends it through the instance's client. On a 2xx status
 * the whole DTO is replaced by the parsed body. On any other status only the status code is set.
 * On an exception the message is recorded and the last known status is kept.
 */
using Pelrovio.Library.Dtos.Response;
using System.Net.Http.Headers;
using System.Text;
using Pelrovio.PS.Auto.SSO.Dtos.Tokens;
using Newtonsoft.Json;
using System.Net;

namespace Pelrovio.PS.Auto.SSO.Services.Tokens
{
    public class TokenService

    {
        /// <summary>
        /// One HttpClient per instance; each call's token goes in the Authorization header of its
        /// own request, so calls with different tokens don't share it.
        /// </summary>
        public HttpClient _httpClient { get; set; }

        /// <summary>
        /// url must be absolute, or new Uri throws before the client exists. Relative request paths
        /// resolve against it: with a base path ending in /api/ the calls go to /api/SSO/Token/...,
        /// but without the trailing slash the last segment, api, is dropped from the path.
        /// </summary>
        public TokenService(string url)

        {

            _httpClient = new HttpClient { BaseAddress = new Uri(url) };

        }



        public async Task<ResponseDto> CheckTokenRevoked(string? token = null)

        {

            var result = new ResponseDto();

            // Stays InternalServerError unless a response arrives, so an exception thrown before
            // SendAsync returns, such as a connection failure, is reported as 500.
            var statusCode = HttpStatusCode.InternalServerError;

            try

            {



                const string url = "SSO/Token/CheckTokenRevoked";

                // DELETE with no body; the only input is the optional token header.
                var request = new HttpRequestMessage(HttpMethod.Delete, url);

                if (!string.IsNullOrEmpty(token))
                {
                    // The token is passed as the header scheme with no parameter, so the header
                    // value is the raw token; a null or empty token sends no header.
                    request.Headers.Authorization = new AuthenticationHeaderValue(token);
                }



                var response = await _httpClient.SendAsync(request);



                // Recorded before the body is read, so if reading or parsing a 2xx body fails, the
                // catch reports that 2xx code alongside the error message.
                statusCode = response.StatusCode;

                result.HttpStatusCode = statusCode;



                if (response.IsSuccessStatusCode)

                {

                    var jsonResponse = await response.Content.ReadAsStringAsync();

                    // Replaces the whole result, so HttpStatusCode now comes from the body and the
                    // value set above is lost unless the body repeats it; an empty body or the
                    // JSON literal null deserializes to null and throws into the catch.
                    result = JsonConvert.DeserializeObject<ResponseDto>(jsonResponse) ?? throw new Exception("response is empty");



                    return result;

                }

                // Non-2xx path: no body is read, so the caller gets the status code but no message
                // from the server.
                result.HttpStatusCode = response.StatusCode;

                return result;

            }

            catch (Exception ex)

            {

                // The exception message is the only detail kept; the stack trace and inner
                // exceptions are discarded.
                result.Messages = new List<string>(1) { ex.Message };

                result.HttpStatusCode = statusCode;

                return result;

            }

        }



        /// <summary>
        /// Fetches a new token pair by GET; a null refreshToken makes EscapeDataString throw
        /// ArgumentNullException, which the catch reports with status 500.
        /// </summary>
        public async Task<ResponseDto<TokenDto>> GenerateRefreshToken(string refreshToken, string? token = null)

        {

            var result = new ResponseDto<TokenDto>();

            var statusCode = HttpStatusCode.InternalServerError;

            try

            {



                // The refresh token is escaped, so characters such as '/' or '?' stay in its segment.
                var url = $"SSO/Token/GenerateRefreshToken/{Uri.EscapeDataString(refreshToken)}";

                var request = new HttpRequestMessage(HttpMethod.Get, url);

                if (!string.IsNullOrEmpty(token))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue(token);
                }

                var response = await _httpClient.SendAsync(request);



                statusCode = response.StatusCode;

                result.HttpStatusCode = statusCode;



                if (response.IsSuccessStatusCode)

                {

                    var jsonResponse = await response.Content.ReadAsStringAsync();

                    result = JsonConvert.DeserializeObject<ResponseDto<TokenDto>>(jsonResponse) ?? throw new Exception("response is empty");



                    return result;

                }

                result.HttpStatusCode = response.StatusCode;

                return result;

            }

            catch (Exception ex)

            {

                result.Messages = new List<string>(1) { ex.Message };

                result.HttpStatusCode = statusCode;

                return result;

            }

        }



        /// <summary>
        /// Posts the credentials as JSON; with no DTO, Newtonsoft serializes null to the literal
        /// null, so the body is those four characters rather than empty.
        /// </summary>
        public async Task<ResponseDto<string>> GenerateSSOKey(GenerateSSOKeyDto? generateSSOKeyDto = null, string? token = null)

        {

            var result = new ResponseDto<string>();

            var statusCode = HttpStatusCode.InternalServerError;

            try

            {



                var url = "SSO/Token/GenerateSSOKey";

                var request = new HttpRequestMessage(HttpMethod.Post, url);



                if (!string.IsNullOrEmpty(token))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue(token);
                }



                var jsonData = JsonConvert.SerializeObject(generateSSOKeyDto);

                // UTF-8 text labelled application/json, so the Content-Type header reads
                // application/json; charset=utf-8.
                var content = new StringContent(jsonData, Encoding.UTF8, "application/json");

                request.Content = content;

                var response = await _httpClient.SendAsync(request);



                statusCode = response.StatusCode;

                result.HttpStatusCode = statusCode;



                if (response.IsSuccessStatusCode)

                {

                    var jsonResponse = await response.Content.ReadAsStringAsync();

                    result = JsonConvert.DeserializeObject<ResponseDto<string>>(jsonResponse) ?? throw new Exception("response is empty");

                    return result;

                }

                result.HttpStatusCode = response.StatusCode;

                return result;

            }

            catch (Exception ex)

            {

                result.Messages = new List<string>(1) { ex.Message };

                result.HttpStatusCode = statusCode;

                return result;

            }

        }



        /// <summary>
        /// Posts generateTokenDto as JSON and returns the issued token pair; a null DTO is sent as
        /// a null body, as in GenerateSSOKey.
        /// </summary>
        public async Task<ResponseDto<TokenDto>> GenerateToken(GenerateTokenDto generateTokenDto, string? token = null)

        {

            var result = new ResponseDto<TokenDto>();

            var statusCode = HttpStatusCode.InternalServerError;

            try

            {



                var url = "SSO/Token/GenerateToken";

                var request = new HttpRequestMessage(HttpMethod.Post, url);

                if (!string.IsNullOrEmpty(token))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue(token);
                }



                // No serializer settings are passed, so null properties are written as JSON nulls:
                // a DTO with only UserName and Password set also sends SSOKey, CurrentToken and
                // RoleId as null.
                var jsonData = JsonConvert.SerializeObject(generateTokenDto);

                var content = new StringContent(jsonData, Encoding.UTF8, "application/json");

                request.Content = content;

                var response = await _httpClient.SendAsync(request);



                statusCode = response.StatusCode;

                result.HttpStatusCode = statusCode;



                if (response.IsSuccessStatusCode)

                {

                    var jsonResponse = await response.Content.ReadAsStringAsync();

                    result = JsonConvert.DeserializeObject<ResponseDto<TokenDto>>(jsonResponse) ?? throw new Exception("response is empty");

                    return result;

                }

                result.HttpStatusCode = response.StatusCode;

                return result;

            }

            catch (Exception ex)

            {

                result.Messages = new List<string>(1) { ex.Message };

                result.HttpStatusCode = statusCode;

                return result;

            }

        }

        /// <summary>
        /// PUT with the token pair as JSON; properties left unset go out as empty strings, not
        /// null, because of the DTO defaults.
        /// </summary>
        public async Task<ResponseDto> Revoke(RevokeTokenDto revokeTokenDto, string? token = null)

        {

            var result = new ResponseDto();

            var statusCode = HttpStatusCode.InternalServerError;

            try

            {



                var url = "SSO/Token/Revoke";

                var request = new HttpRequestMessage(HttpMethod.Put, url);

                if (!string.IsNullOrEmpty(token))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue(token);
                }



                var jsonData = JsonConvert.SerializeObject(revokeTokenDto);

                var content = new StringContent(jsonData, Encoding.UTF8, "application/json");

                request.Content = content;

                var response = await _httpClient.SendAsync(request);



                statusCode = response.StatusCode;

                result.HttpStatusCode = statusCode;



                if (response.IsSuccessStatusCode)

                {

                    var jsonResponse = await response.Content.ReadAsStringAsync();

                    // The result has no payload type, so success is judged only from the status
                    // code and messages that the body supplies.
                    result = JsonConvert.DeserializeObject<ResponseDto>(jsonResponse) ?? throw new Exception("response is empty");



                    return result;

                }

                result.HttpStatusCode = response.StatusCode;

                return result;

            }

            catch (Exception ex)

            {

                // Same failure shape as the other methods: one message and the last status seen.
                result.Messages = new List<string>(1) { ex.Message };

                result.HttpStatusCode = statusCode;

                return result;

            }

        }

    }

}
