/*
 * Declares an async call that takes a module, a body and a content type, and yields a string.
 */
using System.Threading.Tasks;

namespace Financial
{
    public interface IRestService
    {
        Task<string> CallRestServices(string serviceModule, string bodyRequest, string contentType);
    }
}
