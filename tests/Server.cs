using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Tests
{
    /// <summary>
    /// The stand-in server, started once in the test process at the address the program's
    /// settings.json names, and its test-only routes (scan a ticket, pay an order, register a code).
    /// </summary>
    public static class Server
    {
        private static WebApplication app;
        private static readonly HttpClient http = new HttpClient();

        public static Uri Address { get; } = new Uri((string)JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "settings.json")))["server"]);

        public static void Start()
        {
            if (app == null)
            {
                app = StandInServer.Program.Start(Address.Port);
            }
        }

        public static async Task StopAsync()
        {
            await app.StopAsync();
            await app.DisposeAsync();
            app = null;
        }

        public static async Task<string> PostAsync(string path, object body = null)
        {
            var content = new StringContent(body == null ? "" : JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            var response = await http.PostAsync(new Uri(Address, path), content);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsStringAsync();
        }
    }
}
