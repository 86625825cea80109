// Stand-in for the Instagram service (written by its issue).
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    public class InstagramService
    {
        public Task Handle(HttpContext context)
        {
            context.Response.StatusCode = 404;
            return Task.CompletedTask;
        }
    }
}
