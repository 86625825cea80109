// Stand-in for the machine locator web service of www.kiosk-service.example (reached through the HTTP proxy setting):
// "/" answers (the app's web access check), generateToken.php issues a token kept for a while, xml_geo2.php checks
// the token and answers the machines of the asked kind (loc) nearest to lat/long, at most limit, from machines.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;

namespace Servers
{
    public class LocatorService
    {
        public const string Host = "www.kiosk-service.example";
        private static readonly TimeSpan s_tokenLifetime = TimeSpan.FromMinutes(10);
        private readonly Dictionary<string, DateTime> m_tokens = new Dictionary<string, DateTime>();
        private readonly List<JsonElement> m_machines;

        public LocatorService()
        {
            string file = Path.Combine(AppContext.BaseDirectory, "machines.json");
            m_machines = JsonDocument.Parse(File.ReadAllText(file)).RootElement.GetProperty("machines").EnumerateArray().ToList();
        }

        public Task Handle(HttpContext context)
        {
            context.Response.ContentType = "text/xml; charset=utf-8";
            switch (context.Request.Path.Value)
            {
                case "/":
                    context.Response.ContentType = "text/html; charset=utf-8";
                    return context.Response.WriteAsync("<html><body>kiosk-service.example: photo machine locator</body></html>");
                case "/generateToken.php":
                    return context.Response.WriteAsync(new XElement("answer", new XElement("token", IssueToken())).ToString());
                case "/xml_geo2.php":
                    return context.Response.WriteAsync(Locate(context.Request.Query).ToString());
                default:
                    context.Response.StatusCode = 404;
                    return context.Response.WriteAsync("not found");
            }
        }

        private string IssueToken()
        {
            string token = Guid.NewGuid().ToString("N");
            lock (m_tokens)
            {
                foreach (var old in m_tokens.Where(t => t.Value < DateTime.UtcNow).ToList()) m_tokens.Remove(old.Key);
                m_tokens[token] = DateTime.UtcNow + s_tokenLifetime;
            }
            return token;
        }

        private bool IsValid(string token)
        {
            DateTime end;
            lock (m_tokens) return token != null && m_tokens.TryGetValue(token, out end) && end >= DateTime.UtcNow;
        }

        private XElement Locate(IQueryCollection query)
        {
            if (!IsValid(query["token"]))
                return new XElement("error", "invalid or expired token");
            double latitude, longitude;
            int loc, limit;
            if (!double.TryParse(query["lat"], NumberStyles.Float, CultureInfo.InvariantCulture, out latitude)
                || !double.TryParse(query["long"], NumberStyles.Float, CultureInfo.InvariantCulture, out longitude)
                || !int.TryParse(query["loc"], out loc) || !int.TryParse(query["limit"], out limit))
                return new XElement("error", "lat, long, loc and limit are needed");
            var found = m_machines.Where(m => m.GetProperty("loc").GetInt32() == loc)
                .OrderBy(m => Distance(latitude, longitude, m.GetProperty("latitude").GetDouble(), m.GetProperty("longitude").GetDouble()))
                .Take(limit);
            return new XElement("locations", found.Select(m => new XElement("location", new XAttribute("eomac", m.GetProperty("eomac").GetString()),
                new[] { "name", "ladr1", "ladr2", "ladr3", "lpost", "lbdis" }.Select(name => new XElement(name, m.GetProperty(name).GetString())),
                new XElement("latitude", m.GetProperty("latitude").GetDouble().ToString(CultureInfo.InvariantCulture)),
                new XElement("longitude", m.GetProperty("longitude").GetDouble().ToString(CultureInfo.InvariantCulture)))));
        }

        /// <summary>Great-circle distance in km.</summary>
        private static double Distance(double latitude1, double longitude1, double latitude2, double longitude2)
        {
            double toRadians = Math.PI / 180;
            double a = Math.Pow(Math.Sin((latitude2 - latitude1) * toRadians / 2), 2)
                + Math.Cos(latitude1 * toRadians) * Math.Cos(latitude2 * toRadians) * Math.Pow(Math.Sin((longitude2 - longitude1) * toRadians / 2), 2);
            return 6371 * 2 * Math.Asin(Math.Sqrt(a));
        }
    }
}
