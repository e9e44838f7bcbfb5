// Stand-in for the maker's shared library Pelrovio.Library, which no registry serves: only the
// response types that TokenService uses, with the members it calls.
using System.Net;

namespace Pelrovio.Library.Dtos.Response
{
    /// <summary>
    /// Status of a call to the service and the messages that go with it.
    /// </summary>
    public class ResponseDto
    {
        public HttpStatusCode HttpStatusCode { get; set; }
        public List<string> Messages { get; set; } = new List<string>();
    }

    /// <summary>
    /// A response that also carries the call's result.
    /// </summary>
    public class ResponseDto<T> : ResponseDto
    {
        public T? Data { get; set; }
    }
}
