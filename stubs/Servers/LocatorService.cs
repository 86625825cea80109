// Stand-in for the Locator service (written by its issue).
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    public class LocatorService
    {
        public const string Host = "www.kiosk-service.example";

        public Task Handle(HttpContext context)
        {
            context.Response.StatusCode = 404;
            return Task.CompletedTask;
        }
    }
}
