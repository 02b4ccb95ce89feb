/*
 * Starts a minimal ASP.NET Core app on a free loopback port. It answers each request with the
 * status code named by its path and echoes the request's method, content type and Accept header.
 * BASEURL is pointed at this app so the test can see what RestService sends and how it treats each
 * status. The last call runs after the app has stopped, to cover the failed-connection case.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Net;
using System.Net.Sockets;
using Financial.helpers;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Financial.Tests
{
    public class RestServiceTests
    {
        [Fact]
        public async Task GetsOnEmptyBodyPostsOtherwiseAndTakesOnlyStatus200()
        {
            var echo = WebApplication.CreateBuilder().Build();
            // Port 0 lets the OS pick a free port. Once StartAsync has run, Urls.First() holds the
            // real address.
            echo.Urls.Add("http://127.0.0.1:0");
            echo.Run(async context =>
            {
                // A request path of "/200" gives status 200, and "/404" gives 404.
                context.Response.StatusCode = int.Parse(context.Request.Path.Value.Trim('/'));
                await context.Response.WriteAsync($"{context.Request.Method} {context.Request.ContentType} {context.Request.Headers.Accept}");
            });
            await echo.StartAsync();
            try
            {
                GeneralConstants.BASEURL = echo.Urls.First() + "/";
                var rest = new RestService();
                // With an empty body the reply is "GET", followed by an empty content type and an
                // empty Accept header, hence the two trailing spaces.
                Assert.Equal("GET  ", await rest.CallRestServices("200", "", "application/json"));
                Assert.Equal("POST application/json; charset=utf-8 application/json", await rest.CallRestServices("200", "{}", "application/json"));
                // Statuses other than 200 must give "Failed", even for a 2xx code like 201.
                Assert.Equal("Failed", await rest.CallRestServices("201", "{}", "application/json"));
                Assert.Equal("Failed", await rest.CallRestServices("404", "", "application/json"));
            }
            finally
            {
                await echo.StopAsync();
            }
            // BASEURL still points at the stopped app's port, so the call must end in "Exception".
            Assert.Equal("Exception", await new RestService().CallRestServices("200", "{}", "application/json"));
        }
    }
}
