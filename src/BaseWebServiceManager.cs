/*
 * Passes each service call straight through to the injected REST service, so callers get that
 * service's task and result string unchanged.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Financial
{
    public class BaseWebServiceManager
    {
        IRestService restService;

        public BaseWebServiceManager(IRestService service)
        {
            restService = service;
        }

        public Task<string> CallRestServices(string serviceModule,string bodyRequest, string contentType)
        {
            return restService.CallRestServices(serviceModule, bodyRequest, contentType);
        }
    }
}
