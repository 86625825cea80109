// Stand-in for the kiosk's PhotoTransferManager web service, as HttpPhotosTransmitter calls it: one phone's session
// at a time, each photo received saved into a folder (one subfolder per phone, photos numbered in the order received);
// it takes JPEG and PNG photos only.
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;

namespace Servers
{
    public class KioskService
    {
        private static readonly string[] s_acceptedExtensions = { ".jpg", ".jpeg", ".png" };
        private readonly object m_lock = new object();
        private string m_sessionPhone;
        private int m_received;

        public KioskService(string folder)
        {
            Folder = Path.GetFullPath(folder);
            Directory.CreateDirectory(Folder);
        }

        public string Folder { get; private set; }

        private static Task Answer(HttpContext context, string type, object value)
        {
            context.Response.ContentType = "text/xml; charset=utf-8";
            return context.Response.WriteAsync("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<" + type + " xmlns=\"http://tempuri.org/\">"
                + value.ToString().ToLowerInvariant() + "</" + type + ">");
        }

        public async Task Handle(HttpContext context)
        {
            string phone = context.Request.Query["phoneUniqueId"];
            switch (context.Request.Path.Value)
            {
                case "/PhotoTransferManager/IsConnected":
                    await Answer(context, "boolean", true);
                    return;
                case "/PhotoTransferManager/AuthClient":
                    bool accepted;
                    lock (m_lock)
                    {
                        accepted = !string.IsNullOrEmpty(phone) && (m_sessionPhone == null || m_sessionPhone == phone);
                        if (accepted && m_sessionPhone == null)
                        {
                            m_sessionPhone = phone;
                            m_received = 0;
                            Console.WriteLine("session opened for phone " + phone);
                        }
                    }
                    await Answer(context, "boolean", accepted);
                    return;
                case "/PhotoTransferManager/GetSmartphoneState":
                    int state;
                    lock (m_lock) { state = m_sessionPhone == null ? 0 : m_received == 0 ? 1 : 2; }
                    await Answer(context, "int", state);
                    return;
                case "/PhotoTransferManager/CloseSession":
                    lock (m_lock)
                    {
                        if (m_sessionPhone != null) Console.WriteLine("session closed for phone " + m_sessionPhone + " after " + m_received + " photos");
                        m_sessionPhone = null;
                    }
                    await Answer(context, "boolean", true);
                    return;
                case "/PhotoTransferManager/uploadphotowithextension":
                    // a photo of any size (the web server would cut requests over 30 MB)
                    context.Features.Get<IHttpMaxRequestBodySizeFeature>().MaxRequestBodySize = null;
                    var data = new MemoryStream();
                    await context.Request.Body.CopyToAsync(data);
                    string extension = ((string)context.Request.Query["fileExtension"] ?? "").ToLowerInvariant();
                    string saved = null;
                    lock (m_lock)
                    {
                        if (phone != null && phone == m_sessionPhone && Array.IndexOf(s_acceptedExtensions, extension) >= 0 && data.Length > 0)
                        {
                            string folder = Path.Combine(Folder, phone);
                            Directory.CreateDirectory(folder);
                            m_received++;
                            saved = Path.Combine(folder, "photo" + (Directory.GetFiles(folder).Length + 1) + extension);
                            File.WriteAllBytes(saved, data.ToArray());
                        }
                    }
                    Console.WriteLine(saved != null ? "photo received: " + saved : "photo refused (" + extension + ", " + data.Length + " bytes, phone " + phone + ")");
                    await context.Response.WriteAsync(saved != null ? "true" : "false");
                    return;
                default:
                    context.Response.StatusCode = 404;
                    return;
            }
        }

    }
}
