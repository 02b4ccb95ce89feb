/*
 * Sends requests to a fixed base address plus a module path through one shared HttpClient. An
 * empty body selects GET, and any other body is sent as a POST that asks for JSON. The body is
 * returned on status 200, "Failed" on other statuses, and "Exception" if anything inside the try
 * throws.
 */
using System;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Net.Http;
using Xamarin.Forms;
using System.Threading;
using Financial.helpers;
using System.Net;

namespace Financial
{
    public class RestService : IRestService
    {
        HttpClient client;

        public RestService()
        {
            client = new HttpClient();
            client.MaxResponseContentBufferSize = 256000;
            // 1000 seconds is about 16.7 minutes per request.
            client.Timeout = TimeSpan.FromSeconds(1000);
        }

        public async Task<string> CallRestServices(string serviceModule, string bodyRequest,string contentType)
        {
            // This runs before the try, so its errors reach the caller; any {0} in the joined text
            // becomes empty.
            var uri = new Uri(string.Format(GeneralConstants.BASEURL + serviceModule, string.Empty));
            try
            {
                HttpResponseMessage response = null;
               
                if (bodyRequest.Equals(""))
                {
                    response = await client.GetAsync(uri);
                }
                else
                {

                    HttpContent httpContent = new StringContent(bodyRequest, Encoding.UTF8, contentType);

                    HttpRequestMessage request = new HttpRequestMessage();

                    request.RequestUri = uri;
                    request.Method = HttpMethod.Post;

                    request.Headers.Add("Accept", "application/json");

                    request.Content = httpContent;

                    response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
                }
                

                // Only an exact 200 passes; a 201 or 204 is a success code but still returns
                // Failed.
                if (response.IsSuccessStatusCode && response.StatusCode==HttpStatusCode.OK)
                {
                    return await response.Content.ReadAsStringAsync();
                }
                else
                    return "Failed";
            }
            catch (Exception)
            {
                return "Exception";
            }
            
        }
    }
}
