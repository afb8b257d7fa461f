/*
 * Hosts the example site in a separate ASP.NET application domain and drives it the way a browser
 * would. The first Open stages a fresh temporary root with the site's library folders, the example
 * page and the test assemblies, and sets the site variables. Environment variables belong to the
 * whole process, so the hosted application sees these and any variable that tests set later. Each
 * Browser holds the last HTML and the form fields parsed from it. Set overwrites fields,
 * ClickScanButton posts them with the button's current value, and Load replaces both the HTML and
 * the fields. AspNetHost runs inside the application's domain and turns a form body into a POST
 * request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;

namespace Scanning.Tests
{
    /// <summary>
    /// Runs the example site (example/) under ASP.NET in-process and acts as its browser: it keeps the
    /// page's form fields and posts them back when a button is clicked.
    /// </summary>
    public class Browser
    {
        /// <summary>
        /// Static, so the staged site and the application domain are created once and shared by
        /// every Browser in the process.
        /// </summary>
        private static AspNetHost host;
        /// <summary>
        /// Keyed by posted control names such as "ScanPart$txtDPI". Each Load replaces the whole
        /// dictionary, so a value given to Set survives a click only if the returned page renders
        /// it again.
        /// </summary>
        private Dictionary<string, string> fields = new Dictionary<string, string>();

        public string Html { get; private set; }

        /// <summary>
        /// A new GUID per process gives every run its own folder, so the File.Copy calls below
        /// never find an existing target.
        /// </summary>
        public static string Root { get; } = Path.Combine(Path.GetTempPath(), "scanning-tests-" + Guid.NewGuid().ToString("N"));

        public static Browser Open()
        {
            if (host == null)
            {
                Environment.SetEnvironmentVariable("SP_SITE_URL", "http://localhost");
                Environment.SetEnvironmentVariable("SP_SITE_FOLDER", Path.Combine(Root, "site"));
                foreach (string library in new[] { "Shared Documents", "Scans", "Style Library" })
                    Directory.CreateDirectory(Path.Combine(Root, "site", library));
                // ASP.NET creates the host type inside the new domain, so the assembly holding
                // AspNetHost, and the assemblies the page needs, must be in the app's bin folder
                // before CreateApplicationHost runs.
                string app = Path.Combine(Root, "app"), bin = Path.Combine(app, "bin"), example = FindExample();
                Directory.CreateDirectory(bin);
                foreach (string file in Directory.GetFiles(example))
                    File.Copy(file, Path.Combine(app, Path.GetFileName(file)));
                foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
                    File.Copy(file, Path.Combine(bin, Path.GetFileName(file)));
                host = (AspNetHost)ApplicationHost.CreateApplicationHost(typeof(AspNetHost), "/", app);
            }
            var browser = new Browser();
            // A null form makes the first request a GET.
            browser.Load(host.Process("Default.aspx", null));
            return browser;
        }

        private static string FindExample()
        {
            // Walks up from the test output folder to the first ancestor that holds
            // example/Default.aspx.
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
                if (File.Exists(Path.Combine(dir.FullName, "example", "Default.aspx")))
                    return Path.Combine(dir.FullName, "example");
            throw new DirectoryNotFoundException("example/Default.aspx");
        }

        /// <summary>Sets a text box, or picks the option of a list by its value.</summary>
        public Browser Set(string id, string value)
        {
            // ASP.NET posts a nested control under a name joined with '$' and renders its id
            // joined with '_', so Set uses "ScanPart$" while the readers below match "ScanPart_".
            fields["ScanPart$" + id] = value;
            return this;
        }

        /// <summary>
        /// Valid only after Open, because host is null until then.
        /// </summary>
        public static void Feature(bool activate) { host.Feature(activate); }

        /// <summary>The text of the element with this id.</summary>
        public string Text(string id)
        {
            // Takes the first element with this id and returns the decoded content up to the next
            // closing tag of the same name, or null when no such element exists.
            Match m = Regex.Match(Html, "<(\\w+)[^>]*id=\"ScanPart_" + id + "\"[^>]*>(.*?)</\\1>", RegexOptions.Singleline);
            return m.Success ? HttpUtility.HtmlDecode(m.Groups[2].Value) : null;
        }

        public string Attribute(string id, string name)
        {
            // Gives null both when the element is missing (the match is empty) and when it lacks
            // the attribute, which the tests use to check that a control was not rendered.
            return Value(Regex.Match(Html, "<[^>]*id=\"ScanPart_" + id + "\"[^>]*>").Value, name);
        }

        public List<string> Options(string id)
        {
            Match select = Regex.Match(Html, "<select[^>]*id=\"ScanPart_" + id + "\".*?</select>", RegexOptions.Singleline);
            // Returns the option texts, not their values. With no such select the match is empty
            // and the list is empty.
            return Regex.Matches(select.Value, "<option[^>]*>(.*?)</option>").Cast<Match>().Select(m => HttpUtility.HtmlDecode(m.Groups[1].Value)).ToList();
        }

        public Browser ClickScanButton()
        {
            var body = new StringBuilder();
            // Load never stores submit inputs, so only this button is posted, carrying whatever
            // label it has now; the server therefore sees "Select Scanner" or "Scan Image"
            // according to the page's state.
            foreach (var field in fields.Concat(new[] { new KeyValuePair<string, string>("ScanPart$ScanButton", Attribute("ScanButton", "value")) }))
                body.Append(HttpUtility.UrlEncode(field.Key)).Append('=').Append(HttpUtility.UrlEncode(field.Value)).Append('&');
            Load(host.Process("Default.aspx", body.ToString()));
            return this;
        }

        private void Load(string html)
        {
            Html = html;
            fields = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(html, "<input[^>]*>"))
            {
                string name = Value(input.Value, "name"), type = Value(input.Value, "type");
                // Unnamed inputs and submit buttons are skipped, and an input without a value
                // posts as empty.
                if (name != null && type != "submit")
                    fields[name] = Value(input.Value, "value") ?? string.Empty;
            }
            foreach (Match select in Regex.Matches(html, "<select[^>]*name=\"([^\"]*)\".*?</select>", RegexOptions.Singleline))
            {
                // Prefers an option tagged selected and otherwise takes the first one, which is
                // the value a browser posts for a single-choice list.
                Match option = Regex.Match(select.Value, "<option[^>]*selected[^>]*value=\"([^\"]*)\"");
                if (!option.Success)
                    option = Regex.Match(select.Value, "<option[^>]*value=\"([^\"]*)\"");
                if (option.Success)
                    fields[select.Groups[1].Value] = HttpUtility.HtmlDecode(option.Groups[1].Value);
            }
        }

        private static string Value(string tag, string name)
        {
            // The leading space prevents partial matches: " id=" does not match inside "data-id=".
            Match m = Regex.Match(tag, " " + name + "=\"([^\"]*)\"");
            return m.Success ? HttpUtility.HtmlDecode(m.Groups[1].Value) : null;
        }
    }

    /// <summary>Lives in the ASP.NET application's domain and runs one request there.</summary>
    public class AspNetHost : MarshalByRefObject
    {
        /// <summary>
        /// A null form sends a GET; otherwise the form is sent as a url-encoded POST body. The
        /// rendered response is captured as a string.
        /// </summary>
        public string Process(string page, string form)
        {
            var output = new StringWriter();
            HttpRuntime.ProcessRequest(new FormRequest(page, form, output));
            return output.ToString();
        }

        /// <summary>The farm activates or deactivates the feature that registers the proxy operations.</summary>
        public void Feature(bool activate)
        {
            // Runs the feature's receiver inside the application's domain and passes null for its
            // properties argument.
            var receiver = new DeploymentProject.Features.Feature1.Feature1EventReceiver();
            if (activate)
                receiver.FeatureActivated(null);
            else
                receiver.FeatureDeactivating(null);
        }

        /// <summary>
        /// A null lease means the remoting proxy never expires, so the static host stays reachable
        /// however long the tests run.
        /// </summary>
        public override object InitializeLifetimeService() { return null; }

        private class FormRequest : SimpleWorkerRequest
        {
            private readonly byte[] body;

            public FormRequest(string page, string form, TextWriter output) : base(page, string.Empty, output)
            {
                // The body is encoded once, so Content-Length counts UTF-8 bytes rather than
                // characters.
                body = form == null ? null : Encoding.UTF8.GetBytes(form);
            }

            public override string GetHttpVerbName() { return body == null ? "GET" : "POST"; }

            public override byte[] GetPreloadedEntityBody() { return body; }

            public override bool IsEntireEntityBodyIsPreloaded() { return true; }

            public override string GetKnownRequestHeader(int index)
            {
                // The form content type and length are supplied only for a POST; every other
                // header falls through to the base request.
                if (body != null && index == HeaderContentType) return "application/x-www-form-urlencoded";
                if (body != null && index == HeaderContentLength) return body.Length.ToString();
                return base.GetKnownRequestHeader(index);
            }
        }
    }
}
