// Stand-ins for the servers the app talks to, in one program: the kiosk's PhotoTransferManager on port 1234
// (127.0.0.1 and 127.0.0.2, the kiosk's main and backup addresses in this machine's configuration), and on
// 127.0.0.1:8090 the machine locator of www.kiosk-service.example (reached as an HTTP proxy) and Facebook / Instagram.
using System;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Servers
{
    public static class Program
    {
        public const int KioskPort = 1234;
        public const int WebPort = 8090;

        public static void Main(string[] args)
        {
            string kioskFolder = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "phototransfer-kiosk");
            var builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            var app = builder.Build();
            app.Urls.Add("http://127.0.0.1:" + KioskPort);
            app.Urls.Add("http://127.0.0.2:" + KioskPort);
            app.Urls.Add("http://127.0.0.1:" + WebPort);

            var kiosk = new KioskService(kioskFolder);
            var locator = new LocatorService();
            var facebook = new FacebookService();
            var instagram = new InstagramService();
            app.Use(async (context, next) =>
            {
                string path = context.Request.Path.Value;
                if (context.Connection.LocalPort == KioskPort)
                    await kiosk.Handle(context);
                else if (context.Request.Host.Host == LocatorService.Host)
                    await locator.Handle(context);
                else if (path.StartsWith("/facebook/"))
                    await facebook.Handle(context);
                else if (path.StartsWith("/instagram/"))
                    await instagram.Handle(context);
                else
                    await next();
            });
            Console.WriteLine("kiosk PhotoTransferManager on 127.0.0.1:" + KioskPort + " and 127.0.0.2:" + KioskPort + ", photos received into " + kiosk.Folder);
            Console.WriteLine("locator, Facebook, Instagram on 127.0.0.1:" + WebPort);
            app.Run(context => { context.Response.StatusCode = 404; return context.Response.WriteAsync("not found"); });
            app.Run();
        }
    }
}
