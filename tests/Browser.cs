/*
 * Drives the contact book web site end to end from tests. ContactBookSite copies the web folder
 * into a fresh temporary folder and clears its generated files. It then runs start.sh with the
 * site, feed and SMTP on three neighbouring ports, waits until the login page answers, and points
 * the SMTP and update settings at those ports through sqlite3. Browser keeps its cookies and the
 * last page it loaded. Each Post, Upload or Click sends that page's own form fields back to its
 * URL, so these calls must follow the Get or post that produced the form.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Tests
{
    /// <summary>The contact book started by start.sh, as a user starts it, on a copy of the web folder.</summary>
    public class ContactBookSite : IDisposable
    {
        public const int Port = 18080;
        /// <summary>
        /// A new folder per instance, so sites started by different tests never share a database or
        /// mail folder.
        /// </summary>
        public readonly string Web = Path.Combine(Path.GetTempPath(), "cbweb_" + Guid.NewGuid().ToString("N"));
        readonly Process _start;

        public ContactBookSite()
        {
            Run("cp", "-r " + Paths.Web("") + " " + Web);
            // Deletes the database, mail folder and workbook copied over from the source web
            // folder, so the site starts without them.
            foreach (string generated in new[] { "App_Data/contactbook.db", "App_Data/mail", "common/ContactBook.xls" })
                Run("rm", "-rf " + Path.Combine(Web, generated));
            ProcessStartInfo start = new ProcessStartInfo("bash", Path.Combine(Paths.Root, "start.sh")) { UseShellExecute = false };
            start.EnvironmentVariables["WEBROOT"] = Web;
            start.EnvironmentVariables["PORT"] = Port.ToString();
            start.EnvironmentVariables["FEED_PORT"] = (Port + 1).ToString();
            start.EnvironmentVariables["SMTP_PORT"] = (Port + 2).ToString();
            _start = Process.Start(start);
            // Polls for up to 120 × 500 ms = 60 s. If the site never answers, the loop just ends
            // and the settings update still runs.
            for (int i = 0; i < 120 && !Ready(); i++) Thread.Sleep(500);
            // The SMTP address gets Port + 2 and the update URL gets Port + 1, the same ports
            // passed to start.sh as SMTP_PORT and FEED_PORT.
            Sql("UPDATE Settings SET [Value]='127.0.0.1:" + (Port + 2) + "' WHERE [Key]='SMTPAddress'; " +
                "UPDATE Settings SET [Value]='http://127.0.0.1:" + (Port + 1) + "/updates.xml' WHERE [Key]='UpdateUrl'");
        }

        static bool Ready()
        {
            // GetResponse throws WebException both when nothing listens and on an error status, so
            // either case counts as not ready.
            try { new Browser().Get("login.aspx"); return true; }
            catch (WebException) { return false; }
        }

        public static void Run(string file, string arguments)
        {
            Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false }).WaitForExit();
        }

        public void Sql(string sql)
        {
            // The SQL sits inside double quotes on the sqlite3 command line, so it may use
            // single-quoted literals but no double quotes.
            Run("sqlite3", Path.Combine(Web, "App_Data/contactbook.db") + " \"" + sql + "\"");
        }

        public string[] Mails()
        {
            string drop = Path.Combine(Web, "App_Data/mail");
            return Directory.Exists(drop) ? Directory.GetFiles(drop).Select(File.ReadAllText).ToArray() : new string[0];
        }

        public void Dispose()
        {
            // Signals the start.sh shell and waits at most 20 s for it to exit.
            Run("kill", "-TERM " + _start.Id);
            _start.WaitForExit(20000);
        }
    }

    /// <summary>Loads pages and posts their forms back with their own fields, as a browser does.</summary>
    public class Browser
    {
        readonly CookieContainer _cookies = new CookieContainer();
        public string Html, Url;
        public byte[] Body;
        public string ContentType;

        public static Browser LoggedIn(string user, string password)
        {
            Browser browser = new Browser();
            browser.Get("login.aspx");
            // The x and y fields are what a browser sends for a click on the image button
            // btnLogon.
            browser.Post("tbUsername", user, "tbPassword", password, "btnLogon.x", "5", "btnLogon.y", "5");
            return browser;
        }

        public string Get(string path)
        {
            return Send("http://127.0.0.1:" + ContactBookSite.Port + "/" + path, null, null);
        }

        // Posts the form of the page last loaded, with the given fields changed
        public string Post(params string[] fields)
        {
            // Url is the address the last response came from, after any redirect.
            return Send(Url, "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes(string.Join("&",
                FormFields(fields).Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)))));
        }

        public string Upload(string fileField, string fileName, byte[] content, params string[] fields)
        {
            string boundary = "----" + Guid.NewGuid().ToString("N");
            MemoryStream body = new MemoryStream();
            Action<string> write = text => { byte[] b = Encoding.UTF8.GetBytes(text); body.Write(b, 0, b.Length); };
            foreach (KeyValuePair<string, string> field in FormFields(fields))
                write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + field.Key + "\"\r\n\r\n" + field.Value + "\r\n");
            // The file part comes after all other fields. Its bytes are written unencoded between
            // its header and the closing boundary.
            write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + fileField + "\"; filename=\"" + fileName + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
            body.Write(content, 0, content.Length);
            write("\r\n--" + boundary + "--\r\n");
            return Send(Url, "multipart/form-data; boundary=" + boundary, body.ToArray());
        }

        // Clicks a link button that posts back, found by its text, the first after the given text if any
        public string Click(string text, string after = "")
        {
            // With no after text, IndexOf gives 0 and the whole page is searched; an after text
            // missing from the page makes Substring throw. The quote around the target may be
            // plain or written as &#39;, and text must be the link's whole inner text.
            Match link = Regex.Match(Html.Substring(Html.IndexOf(after)), @"__doPostBack\((?:'|&#39;)([^'&]+)(?:'|&#39;)[^>]*>" + Regex.Escape(text) + "<");
            Xunit.Assert.True(link.Success, "no link " + text);
            return Post("__EVENTTARGET", link.Groups[1].Value);
        }

        Dictionary<string, string> FormFields(string[] changes)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(Html, "<input [^>]*>"))
            {
                string name = Attribute(input.Value, "name"), type = Attribute(input.Value, "type");
                // Hidden and text inputs are always sent; checkboxes and radios are sent only when
                // "checked" appears anywhere in the tag. Password fields, textareas and buttons
                // are never sent, so callers must pass them. A missing value attribute gives an
                // empty text or "on".
                if (name != null && (type == "hidden" || type == "text" || (type == "checkbox" || type == "radio") && input.Value.Contains("checked")))
                    fields[name] = WebUtility.HtmlDecode(Attribute(input.Value, "value") ?? (type == "text" ? "" : "on"));
            }
            foreach (Match select in Regex.Matches(Html, "<select [^>]*>(.*?)</select>", RegexOptions.Singleline))
            {
                // A select sends its selected option, or else its first one. The markup must have
                // exactly this attribute order and these quotes.
                Match option = Regex.Match(select.Groups[1].Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
                if (!option.Success) option = Regex.Match(select.Groups[1].Value, "<option value=\"([^\"]*)\"");
                if (option.Success) fields[Attribute(select.Value, "name")] = WebUtility.HtmlDecode(option.Groups[1].Value);
            }
            // Changes come as name, value pairs that replace or add fields; an odd count throws
            // IndexOutOfRangeException.
            for (int i = 0; i < changes.Length; i += 2)
                fields[changes[i]] = changes[i + 1];
            return fields;
        }

        static string Attribute(string tag, string name)
        {
            // An attribute is found only with a space before it and its value in double quotes.
            Match m = Regex.Match(tag, " " + name + "=\"([^\"]*)\"");
            return m.Success ? m.Groups[1].Value : null;
        }

        string Send(string url, string contentType, byte[] body)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.CookieContainer = _cookies;
            if (body != null)
            {
                request.Method = "POST";
                request.ContentType = contentType;
                using (Stream stream = request.GetRequestStream()) stream.Write(body, 0, body.Length);
            }
            // An error status throws WebException here, which leaves Url, Html and Body at the
            // previous page.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (MemoryStream content = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(content);
                Url = response.ResponseUri.ToString();
                ContentType = response.ContentType;
                Body = content.ToArray();
                // The body is always decoded as UTF-8, whatever ContentType says; Body keeps the
                // raw bytes for downloads.
                return Html = Encoding.UTF8.GetString(Body);
            }
        }
    }
}
