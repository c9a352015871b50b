/*
 * Drives the running site over HTTP the way a browser would, so the test classes can read pages
 * and post forms back. Every request from one instance shares its cookie container, so the site
 * sees one session, while a new instance starts a fresh session. Get records the page and its
 * path. Post then reads that page's hidden fields and sends them, with the caller's values, back
 * to the same path, so Post and Click need an earlier Get. Test parallelization is turned off for
 * the assembly because the tests share one site and its Temp folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DaldeMex.Tests
{
    // A browser-like client of the started site: keeps the session cookie and posts a page's form
    // back with its hidden fields, as a browser does. The site's URL and folder come from test.sh.
    public class Browser
    {
        /// <summary>
        /// Falls back to a local address when the variable is unset. Paths are joined to Url by
        /// plain concatenation, so it must end with a slash.
        /// </summary>
        public static readonly string Url = Environment.GetEnvironmentVariable("DALDEMEX_URL") ?? "http://127.0.0.1:8080/";
        /// <summary>
        /// Has no fallback: if the variable is unset, Path.Combine in AppFile and in the tests'
        /// Temp paths throws on the null.
        /// </summary>
        public static readonly string AppPath = Environment.GetEnvironmentVariable("DALDEMEX_APP");

        /// <summary>
        /// Shared by every request of this instance, which keeps the site's session cookie from one
        /// request to the next.
        /// </summary>
        private readonly CookieContainer cookies = new CookieContainer();
        /// <summary>
        /// Set by Get and Post. Post reads the hidden fields from lastPage and posts to lastPath,
        /// which Post never changes, as a form posts back to its own page.
        /// </summary>
        private string lastPage = "";
        private string lastPath = "";

        public static byte[] AppFile(string path)
        {
            return File.ReadAllBytes(Path.Combine(AppPath, path));
        }

        /// <summary>
        /// Returns raw bytes, for media. It does not touch lastPage, so fetching a file between a
        /// Get and a Post leaves the form to post unchanged.
        /// </summary>
        public byte[] GetBytes(string path)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url + path);
            request.CookieContainer = cookies;
            return Send(request);
        }

        public string Get(string path)
        {
            lastPath = path;
            return lastPage = Encoding.UTF8.GetString(GetBytes(path));
        }

        // Posts the last page's form with its hidden fields, then the given fields.
        public string Post(params string[] nameValues)
        {
            // Matches hidden inputs only with their attributes in the order type, name, id, value.
            // Values are HTML-decoded here because the post below escapes them again. A hidden
            // name that appears twice makes ToDictionary throw.
            Dictionary<string, string> form = Regex.Matches(lastPage, "<input type=\"hidden\" name=\"([^\"]*)\" id=\"[^\"]*\" value=\"([^\"]*)\"")
                .Cast<Match>().ToDictionary(m => m.Groups[1].Value, m => WebUtility.HtmlDecode(m.Groups[2].Value));
            // Arguments come in name, value pairs. A given name overrides a hidden field of the
            // same name, such as __EVENTTARGET, and an odd count throws at nameValues[i + 1].
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                form[nameValues[i]] = nameValues[i + 1];
            }
            byte[] body = Encoding.UTF8.GetBytes(string.Join("&", form.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))));
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(Url + lastPath);
            request.CookieContainer = cookies;
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            return lastPage = Encoding.UTF8.GetString(Send(request));
        }

        // Clicks an image button (input type="image") as a browser does.
        public string Click(string name)
        {
            // A browser reports an image-button click as the fields name.x and name.y holding the
            // click point, so any point inside the image will do.
            return Post(name + ".x", "5", name + ".y", "5");
        }

        private static byte[] Send(HttpWebRequest request)
        {
            // GetResponse throws a WebException on an error status, so a failing page fails the
            // test instead of returning its body.
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            using (MemoryStream memory = new MemoryStream())
            {
                response.GetResponseStream().CopyTo(memory);
                return memory.ToArray();
            }
        }
    }
}
