/*
 * Starts the web application for tests and drives it over HTTP. Site runs the start script under
 * bash on a free loopback port with a new SQLite file, polls the login page until it answers, and
 * on Dispose stops the process and deletes the file. Browser keeps one cookie jar, so a signed-in
 * Browser stays signed in across its Get, Post, Upload and Fetch calls, all of which go through
 * Raw. WebPage pulls form values, alerts and redirects out of the fetched HTML with regular
 * expressions, and Browser uses those values to rebuild a postback body.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Mono.Data.Sqlite;

namespace Tests
{
    /// <summary>The site started by stubs/Site/start on a free port with a new database file; stopped at the end.</summary>
    public class Site : IDisposable
    {
        /// <summary>
        /// Four directories above the test assembly's folder; the start script, its run logs and
        /// the stub binaries are all found relative to this path.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(Site).Assembly.Location), "../../../.."));
        public readonly int Port;
        /// <summary>
        /// The GUID gives each Site its own file in the temp directory, so fixtures never share a
        /// database; Dispose deletes it.
        /// </summary>
        public readonly string Db = Path.Combine(Path.GetTempPath(), "enterprise-site-" + Guid.NewGuid().ToString("N") + ".db");
        readonly Process mProcess;

        public Site() : this(null) { }

        /// <summary>The site on a database file that the SQL made first.</summary>
        protected Site(string before)
        {
            // The SQL runs before the process starts, so the site opens a database that already
            // holds what this SQL made.
            if (before != null)
                Sql(before);
            // The port and the database path reach the start script only through the PORT and DB
            // environment variables set below.
            Port = FreePort();
            var psi = new ProcessStartInfo("bash", Path.Combine(Root, "stubs/Site/start")) { UseShellExecute = false, RedirectStandardOutput = true };
            psi.EnvironmentVariables["PORT"] = Port.ToString();
            psi.EnvironmentVariables["DB"] = Db;
            mProcess = Process.Start(psi);
            // Polls the login page every 100 ms, up to 600 times (about a minute). A WebException
            // means the site is not ready yet, and the first successful GET returns from the
            // constructor. Any other exception type ends the wait at once.
            for (int i = 0; i < 600; i++, Thread.Sleep(100))
                try { new Browser(this).Get("Login.aspx"); return; }
                catch (WebException) { }
            // Reached only when all 600 attempts failed.
            throw new Exception("the site did not start");
        }

        public static int FreePort()
        {
            // Port 0 lets the operating system pick an unused port. The listener reads that port
            // and then releases it, so the caller can bind it.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Runs SQL on a SQLite file and returns the first value.</summary>
        public static object Sql(string file, string sql)
        {
            // Each call opens its own connection. ExecuteScalar returns the first column of the
            // first row, or null for statements that return no rows. SQLite integers come back as
            // long, which is why the tests compare against 0L and 1L.
            using (var c = new SqliteConnection("Data Source=" + file))
            {
                c.Open();
                using (var cmd = c.CreateCommand())
                {
                    cmd.CommandText = sql;
                    return cmd.ExecuteScalar();
                }
            }
        }

        /// <summary>
        /// Reads the mono.log that the start script writes under stubs/Site/run/&lt;port&gt;, so
        /// this depends on that script's layout.
        /// </summary>
        public string Log { get { return File.ReadAllText(Path.Combine(Root, "stubs/Site/run", Port.ToString(), "mono.log")); } }

        /// <summary>Runs SQL on the site's database and returns the first value.</summary>
        public object Sql(string sql) { return Sql(Db, sql); }

        public Browser SignIn(string user)
        {
            // Signs in with the user name as both name and password. The result page is not
            // checked, but the cookies it set stay in the returned Browser.
            var b = new Browser(this);
            b.Post(b.Get("Login.aspx"), null, ("UserName", user), ("Password", user));
            return b;
        }

        public void Dispose()
        {
            // Sends SIGTERM through the kill command and waits only for kill itself. The next line
            // then gives the site up to 20 seconds to exit before its database file is deleted.
            Process.Start("kill", "-TERM " + mProcess.Id).WaitForExit();
            mProcess.WaitForExit(20000);
            File.Delete(Db);
        }
    }

    /// <summary>A page as the browser got it: its URL and HTML, and the values of its form.</summary>
    public class WebPage
    {
        /// <summary>
        /// Url is the address after any redirects, and Html is the body decoded as UTF-8.
        /// </summary>
        public string Url, Html;

        /// <summary>The name of the first input, select or textarea after the text.</summary>
        public string NameAfter(string text, int skip = 0)
        {
            // Ordinal search for the first occurrence only, so a label that appears earlier in the
            // page moves the starting point.
            int at = Html.IndexOf(text, StringComparison.Ordinal);
            if (at < 0)
                throw new Exception("no " + text + " in " + Html);
            // Collects every input, select or textarea with a quoted name from that point onward.
            // Hidden and submit inputs are dropped, so skip counts only visible fields: skip 1
            // gives the second one. Too few fields makes the index below throw.
            var names = Regex.Matches(Html.Substring(at), @"<(input|select|textarea)\b[^>]*\bname=[""']([^""']+)[""']").Cast<Match>()
                .Where(m => !Regex.IsMatch(m.Value, @"type=[""'](hidden|submit)")).ToList();
            return names[skip].Groups[2].Value;
        }

        /// <summary>
        /// Finds the first alert("...") call in the page and undoes its backslash escapes, so
        /// alert("a\"b") gives a"b. Returns null when the page has no such call.
        /// </summary>
        public string Alert { get { var m = Regex.Match(Html, @"alert\(""((?:[^""\\]|\\.)*)""\)"); return m.Success ? Regex.Unescape(m.Groups[1].Value) : null; } }

        /// <summary>
        /// Finds the first location.href="..." assignment as written, not decoded; the tests prefix
        /// it with the page's folder.
        /// </summary>
        public string Redirect { get { var m = Regex.Match(Html, @"location\.href=""([^""]*)"""); return m.Success ? m.Groups[1].Value : null; } }

        /// <summary>
        /// Strips script blocks and hidden inputs, then replaces every other tag with a space, and
        /// finally HTML-decodes the remaining text.
        /// </summary>
        public string Text { get { return HttpUtility.HtmlDecode(Regex.Replace(Regex.Replace(Html, "<script.*?</script>|<input type=\"hidden\"[^>]*>", "", RegexOptions.Singleline), "<[^>]+>", " ")); } }

        public List<KeyValuePair<string, string>> Form()
        {
            // Builds the list in this order: inputs, then selects, then textareas. Browser.Fields
            // keeps that order.
            var f = new List<KeyValuePair<string, string>>();
            foreach (Match m in Regex.Matches(Html, @"<input\b([^>]*)>"))
            {
                var a = m.Groups[1].Value;
                var name = Regex.Match(a, @"name=[""']([^""']*)");
                var type = Regex.Match(a, @"type=[""']?(\w+)").Groups[1].Value.ToLower();
                // Skips inputs with no name, submit buttons (Post adds only the pressed one), file
                // inputs (Upload writes these separately) and checkboxes whose attributes do not
                // contain the substring "checked".
                if (!name.Success || type == "submit" || type == "file" || (type == "checkbox" && !a.Contains("checked")))
                    continue;
                var value = Regex.Match(a, @"value=(""([^""]*)""|'([^']*)')");
                // A checked checkbox without a value sends "on". Otherwise the value comes from a
                // double- or single-quoted attribute; one of the two groups is always empty, and a
                // missing value gives "".
                f.Add(new KeyValuePair<string, string>(name.Groups[1].Value, type == "checkbox" && !value.Success ? "on" : HttpUtility.HtmlDecode(value.Groups[2].Value + value.Groups[3].Value)));
            }
            foreach (Match m in Regex.Matches(Html, @"<select\b[^>]*name=[""']([^""']*)[""'][^>]*>(.*?)</select>", RegexOptions.Singleline))
                f.Add(new KeyValuePair<string, string>(m.Groups[1].Value, Regex.Match(m.Groups[2].Value, @"<option value=[""']([^""']*)[""'] selected").Groups[1].Value));
            foreach (Match m in Regex.Matches(Html, @"<textarea\b[^>]*name=[""']([^""']*)[""'][^>]*>(.*?)</textarea>", RegexOptions.Singleline))
                f.Add(new KeyValuePair<string, string>(m.Groups[1].Value, HttpUtility.HtmlDecode(Regex.Replace(m.Groups[2].Value, "^\r?\n", ""))));
            return f;
        }
    }

    /// <summary>Gets pages and posts their forms back with cookies, as a browser does.</summary>
    public class Browser
    {
        /// <summary>
        /// One container per Browser, so the session cookie set at login goes with every later
        /// request from this instance.
        /// </summary>
        readonly CookieContainer mCookies = new CookieContainer();
        readonly string mBase;

        public Browser(Site site) { mBase = "http://127.0.0.1:" + site.Port + "/web/"; }

        string Absolute(string url) { return url.StartsWith("http") ? url : url.StartsWith("/") ? mBase.Substring(0, mBase.Length - 5) + url : mBase + url; }

        public WebPage Get(string path) { return Send(path, null, null); }

        /// <summary>Posts the page's form back with these values; button is the text of the submit button pressed, or null.</summary>
        public WebPage Post(WebPage page, string button, params (string Name, string Value)[] values)
        {
            // Posts to page.Url, the address after redirects, as a browser posts back to the page
            // it shows.
            return Send(page.Url, Body(page, button, values), "application/x-www-form-urlencoded");
        }

        public byte[] Body(WebPage page, string button, params (string Name, string Value)[] values)
        {
            // Keys and values are each URL-encoded and then joined with & into the UTF-8 body.
            return Encoding.UTF8.GetBytes(string.Join("&", Fields(page, button, values).Select(kv => HttpUtility.UrlEncode(kv.Key) + "=" + HttpUtility.UrlEncode(kv.Value))));
        }

        static List<KeyValuePair<string, string>> Fields(WebPage page, string button, (string Name, string Value)[] values)
        {
            // Form fields with a name that appears in values are all dropped, and values are
            // appended after them. This lets values replace fields that repeat and add fields the
            // page lacks.
            var f = page.Form().Where(kv => !values.Any(v => v.Name == kv.Key)).ToList();
            f.AddRange(values.Select(v => new KeyValuePair<string, string>(v.Name, v.Value)));
            if (button != null)
                f.Add(new KeyValuePair<string, string>(Regex.Match(page.Html, @"<input type=""submit"" name=""([^""]+)"" value=""" + Regex.Escape(button) + @"""").Groups[1].Value, button));
            return f;
        }

        /// <summary>Posts the form as multipart/form-data, the file (name "" for none) in the file input.</summary>
        public WebPage Upload(WebPage page, string button, string fileName, string contentType, byte[] data, params (string Name, string Value)[] values)
        {
            // A random boundary, so the separator is unlikely to occur in the file data.
            var boundary = "----" + Guid.NewGuid().ToString("N");
            var body = new MemoryStream();
            void Write(string s) { var b = Encoding.UTF8.GetBytes(s); body.Write(b, 0, b.Length); }
            foreach (var kv in Fields(page, button, values))
                Write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + kv.Key + "\"\r\n\r\n" + kv.Value + "\r\n");
            // The file part takes the name of the first file input on the page. With fileName ""
            // it stands for no file chosen.
            Write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + Regex.Match(page.Html, @"type=""file"" name=""([^""]+)""").Groups[1].Value
                + "\"; filename=\"" + fileName + "\"\r\nContent-Type: " + contentType + "\r\n\r\n");
            body.Write(data, 0, data.Length);
            // The CRLF ends the file data before the closing boundary.
            Write("\r\n--" + boundary + "--\r\n");
            return Send(page.Url, body.ToArray(), "multipart/form-data; boundary=" + boundary);
        }

        /// <summary>A GET that returns the raw answer: status, headers and bytes.</summary>
        public (int Status, WebHeaderCollection Headers, byte[] Body, string Url) Fetch(string path, int? rangeFrom = null, int? rangeTo = null)
        {
            return Raw(path, null, null, rangeFrom, rangeTo);
        }

        /// <summary>The answer as it came: status, headers, bytes and the URL after redirects.</summary>
        public (int Status, WebHeaderCollection Headers, byte[] Body, string Url) Raw(string url, byte[] body, string contentType, int? rangeFrom = null, int? rangeTo = null)
        {
            var r = (HttpWebRequest)WebRequest.Create(Absolute(url));
            r.CookieContainer = mCookies;
            // Both ends give a range of from to to. From alone gives an open-ended range. A
            // rangeTo without rangeFrom throws at rangeFrom.Value.
            if (rangeTo != null)
                r.AddRange(rangeFrom.Value, rangeTo.Value);
            else if (rangeFrom != null)
                r.AddRange(rangeFrom.Value);
            // A body switches the request to POST; without one it stays a GET.
            if (body != null)
            {
                r.Method = "POST";
                r.ContentType = contentType;
                using (var s = r.GetRequestStream())
                    s.Write(body, 0, body.Length);
            }
            // GetResponse throws WebException for error statuses, so only successful answers
            // return from here. The Site constructor relies on this while it waits.
            using (var resp = (HttpWebResponse)r.GetResponse())
            using (var ms = new MemoryStream())
            {
                resp.GetResponseStream().CopyTo(ms);
                return ((int)resp.StatusCode, resp.Headers, ms.ToArray(), resp.ResponseUri.ToString());
            }
        }

        /// <summary>Posts back as the control's change does (AutoPostBack).</summary>
        public WebPage Change(WebPage page, string name, string value)
        {
            // Sets __EVENTTARGET to the control's name, as an AutoPostBack change does, and sends
            // the new value under that same name.
            return Post(page, null, (name, value), ("__EVENTTARGET", name));
        }

        WebPage Send(string url, byte[] body, string contentType)
        {
            var r = Raw(url, body, contentType);
            // Always decodes as UTF-8, whatever charset the response declares.
            return new WebPage { Url = r.Url, Html = Encoding.UTF8.GetString(r.Body) };
        }
    }
}
