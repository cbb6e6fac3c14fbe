using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace WebBudget.Tests
{
    /// <summary>
    /// Starts the site once per run as start.sh does (the database stand-in, fastcgi-mono-server4
    /// and nginx) on free loopback ports, and talks to it over HTTP with one cookie jar.
    /// </summary>
    public sealed class SiteFixture : IDisposable
    {
        public static readonly string RepoRoot = FindRepoRoot();
        public readonly string RunDir = Path.Combine(Path.GetTempPath(), "webbudget-tests-" + Guid.NewGuid().ToString("N"));
        public readonly int HttpPort = FreePort(), DbPort = FreePort(), ReportPort = FreePort();
        private readonly Process site;
        private HttpClient client = NewClient();

        public SiteFixture()
        {
            var start = new ProcessStartInfo("setsid", "bash start.sh")
            {
                WorkingDirectory = RepoRoot, UseShellExecute = false,
                RedirectStandardOutput = true, RedirectStandardError = true,
            };
            start.EnvironmentVariables["NO_BUILD"] = "1";
            start.EnvironmentVariables["RUN_DIR"] = RunDir;
            start.EnvironmentVariables["HTTP_PORT"] = HttpPort.ToString();
            start.EnvironmentVariables["FCGI_PORT"] = FreePort().ToString();
            start.EnvironmentVariables["DB_PORT"] = DbPort.ToString();
            start.EnvironmentVariables["UPLOAD_PORT"] = FreePort().ToString();
            start.EnvironmentVariables["REPORT_PORT"] = ReportPort.ToString();
            site = Process.Start(start);
            site.OutputDataReceived += (s, e) => { };
            site.ErrorDataReceived += (s, e) => { };
            site.BeginOutputReadLine();
            site.BeginErrorReadLine();
            // The first request compiles the pages, which takes Mono a while.
            var until = DateTime.Now.AddMinutes(4);
            while (true)
            {
                try
                {
                    if (Get("LogIn.aspx").StatusCode == HttpStatusCode.OK) break;
                }
                catch (Exception) when (DateTime.Now < until) { }
                if (DateTime.Now >= until || site.HasExited)
                    throw new InvalidOperationException("the site did not start; see " + RunDir);
                Thread.Sleep(1000);
            }
        }

        public string BaseUrl => "http://127.0.0.1:" + HttpPort + "/";

        /// <summary>A new browser session: the cookies so far are dropped.</summary>
        public void NewSession() { client.Dispose(); client = NewClient(); }

        public HttpResponseMessage Get(string path) => client.GetAsync(BaseUrl + path).Result;

        public string GetText(string path) => Get(path).Content.ReadAsStringAsync().Result;

        /// <summary>
        /// Posts a page's form back as a browser would: the page's hidden fields (view state and
        /// the like) with the given values.
        /// </summary>
        public HttpResponseMessage PostBack(string path, IDictionary<string, string> values) =>
            Post(path, Fields(path, values));

        /// <summary>Posts a page's form back with a file chosen in its file field (multipart).</summary>
        public HttpResponseMessage PostBack(string path, IDictionary<string, string> values, string fileField, string fileName, byte[] file)
        {
            var form = new MultipartFormDataContent();
            foreach (var f in Fields(path, values)) form.Add(new StringContent(f.Value), f.Key);
            form.Add(new ByteArrayContent(file), fileField, fileName);
            return client.PostAsync(BaseUrl + path, form).Result;
        }

        private Dictionary<string, string> Fields(string path, IDictionary<string, string> values)
        {
            var fields = new Dictionary<string, string>();
            foreach (Match m in Regex.Matches(GetText(path), "<input[^>]*type=\"hidden\"[^>]*>", RegexOptions.IgnoreCase))
            {
                var name = Regex.Match(m.Value, "name=\"([^\"]*)\"").Groups[1].Value;
                if (name.Length > 0)
                    fields[name] = WebUtility.HtmlDecode(Regex.Match(m.Value, "value=\"([^\"]*)\"").Groups[1].Value);
            }
            foreach (var v in values) fields[v.Key] = v.Value;
            return fields;
        }

        /// <summary>
        /// Posts the given fields alone, as another page's form posting to this one: in the site's
        /// windows-1251, as a browser posts the form of a page in that encoding.
        /// </summary>
        public HttpResponseMessage Post(string path, IDictionary<string, string> values)
        {
            var form = new ByteArrayContent(Encoding.ASCII.GetBytes(string.Join("&", values.Select(v => Url(v.Key) + "=" + Url(v.Value)))));
            form.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");
            return client.PostAsync(BaseUrl + path, form).Result;
        }

        /// <summary>A text in a link or form of the site's pages: percent-encoded windows-1251.</summary>
        public static string Url(string text) =>
            string.Concat(Encoding.GetEncoding(1251).GetBytes(text ?? "").Select(b =>
                (b >= '0' && b <= '9') || (b >= 'A' && b <= 'Z') || (b >= 'a' && b <= 'z') || b == '-' || b == '_' || b == '.' ? ((char)b).ToString() : "%" + b.ToString("X2")));

        /// <summary>
        /// Signs in through pda.LogIn.aspx in a new session, with a login of the seed (and the screen
        /// size, which the page's client script puts into its hidden fields).
        /// </summary>
        public void SignIn(string user = "budget", string password = "budget")
        {
            NewSession();
            var answer = PostBack("pda.LogIn.aspx", new Dictionary<string, string>
            {
                { "tbUser", user }, { "tbPassword", password }, { "btOk", "OK" }, { "ScrWidth", "1280" }, { "ScrHeight", "1024" },
            });
            if (answer.RequestMessage.RequestUri.AbsolutePath.EndsWith("pda.LogIn.aspx"))
                throw new InvalidOperationException("sign-in refused for " + user);
        }

        /// <summary>
        /// Calls an [AjaxMethod] as the client script does: a POST to ajaxpro/Type,Assembly.ashx
        /// naming the method in X-AjaxPro-Method, with the arguments as a JSON object.
        /// </summary>
        public string Ajax(string type, string method, string jsonArguments, string assembly = "WebBudget")
        {
            var request = new HttpRequestMessage(HttpMethod.Post, BaseUrl + "ajaxpro/" + type + "," + assembly + ".ashx")
            {
                Content = new StringContent(jsonArguments, System.Text.Encoding.UTF8, "application/json"),
            };
            request.Headers.Add("X-AjaxPro-Method", method);
            return client.SendAsync(request).Result.Content.ReadAsStringAsync().Result;
        }

        public string Log(string name) => File.ReadAllText(Path.Combine(RunDir, name));

        public void Dispose()
        {
            client.Dispose();
            if (!site.HasExited)
            {
                Process.Start("kill", "-TERM -- -" + site.Id).WaitForExit();
                site.WaitForExit(20000);
            }
            Process.Start("pkill", "-f " + RunDir).WaitForExit();
        }

        // A browser's client: it names itself (Mono gives a request without a User-Agent no cookies).
        private static HttpClient NewClient()
        {
            var client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = true })
            { Timeout = TimeSpan.FromMinutes(3) };
            client.DefaultRequestHeaders.Add("User-Agent", "Mozilla/5.0 (X11; Linux x86_64; rv:120.0) Gecko/20100101 Firefox/120.0");
            return client;
        }

        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private static string FindRepoRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "WebBudget.sln"))) dir = dir.Parent;
            return dir.FullName;
        }
    }

    [CollectionDefinition("site")]
    public class SiteCollection : ICollectionFixture<SiteFixture> { }
}
