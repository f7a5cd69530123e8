/*
 * Tests HttpHelper against a LocalServer on the loopback address. Each test starts a server whose
 * handler records the request or shapes the response, calls one helper method, and then checks the
 * result, what the server saw or what was written to disk. Files go to a GUID-named temp folder
 * that Dispose deletes, and xUnit builds a new instance for each test.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using Xunit;

namespace AppStoreReporter.Tests {
    public class HttpHelperTests : IDisposable {
        /// <summary>
        /// Ends with a separator because the tests build paths by plain concatenation, as in folder
        /// + "report.gz".
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        public void Dispose() {
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        [Fact]
        public void GetDecodesByHeaderCharsetAndSendsAgentAndHostReferer() {
            string agent = null, referer = null;
            using (LocalServer server = new LocalServer(c => {
                agent = c.Request.UserAgent;
                referer = c.Request.Headers["Referer"];
                // The body is Latin-1 bytes while UTF8 is passed as the encoding, so getting
                // "Café" back shows that the charset in the Content-Type header is expected to
                // win.
                LocalServer.Write(c, "text/html; charset=iso-8859-1", Encoding.GetEncoding("iso-8859-1").GetBytes("Café"));
            })) {
                string page = HttpHelper.GetUrlContent(server.Url + "sales", UrlMethod.GET, Encoding.UTF8, UserAgent.Firefox, null, "https://example.com/login");
                Assert.Equal("Café", page);
                Assert.Contains("Firefox/2.0.0.16", agent);
                // Only the host of the given referer URL is expected in the header, without its
                // scheme or path.
                Assert.Equal("example.com", referer);
            }
        }

        [Fact]
        public void PostSendsParamAsBodyWithOwnHostAsReferer() {
            string referer = null;
            using (LocalServer server = new LocalServer(c => {
                referer = c.Request.Headers["Referer"];
                LocalServer.Write(c, "text/plain", Encoding.UTF8.GetBytes(new StreamReader(c.Request.InputStream).ReadToEnd()));
            })) {
                Assert.Equal("user=a&pass=b", HttpHelper.GetUrlContent(server.Url, UrlMethod.POST, Encoding.UTF8, UserAgent.IE, "user=a&pass=b", null));
                // With a null referer, the request's own host and port are expected as the
                // Referer.
                Assert.Equal(new Uri(server.Url).Authority, referer);
            }
        }

        [Fact]
        public void SharedCookieContainerKeepsTheSession() {
            using (LocalServer server = new LocalServer(c => {
                // Every response sets the cookie, so what a later call sends depends only on
                // whether the caller kept it.
                c.Response.AppendHeader("Set-Cookie", "session=42; path=/");
                LocalServer.Write(c, "text/plain", Encoding.UTF8.GetBytes(c.Request.Headers["Cookie"] ?? "none"));
            })) {
                CookieContainer cc = new CookieContainer();
                HttpHelper.GetUrlContent(server.Url, UrlMethod.GET, Encoding.UTF8, UserAgent.IE, null, null, cc);
                Assert.Equal("session=42", HttpHelper.GetUrlContent(server.Url, UrlMethod.GET, Encoding.UTF8, UserAgent.IE, null, null, cc));
                // This call also receives the cookie, yet the next call still reports none, so
                // nothing carries over between calls made without a container.
                HttpHelper.GetUrlContent(server.Url, UrlMethod.GET, Encoding.UTF8, UserAgent.IE, null, null);
                Assert.Equal("none", HttpHelper.GetUrlContent(server.Url, UrlMethod.GET, Encoding.UTF8, UserAgent.IE, null, null));
            }
        }

        [Fact]
        public void FileIsNamedByContentDispositionElseByUrl() {
            using (LocalServer server = new LocalServer(c => {
                if (c.Request.Url.AbsolutePath == "/download")
                    c.Response.AppendHeader("Content-Disposition", "attachment; filename=S_D_80012345_20090501.txt.gz");
                LocalServer.Write(c, "application/octet-stream", Encoding.UTF8.GetBytes("report"));
            })) {
                Directory.CreateDirectory(folder);
                string saved = HttpHelper.GetFileContent(server.Url + "download", null, Encoding.UTF8, UrlMethod.GET, null, folder, null, new CookieContainer());
                Assert.Equal(folder + "S_D_80012345_20090501.txt.gz", saved);
                Assert.Equal("report", File.ReadAllText(saved));
                Assert.Equal(folder + "weekly.gz", HttpHelper.GetFileContent(server.Url + "files/weekly.gz", null, Encoding.UTF8, UrlMethod.GET, null, folder, null, new CookieContainer()));
            }
        }

        [Fact]
        public void ImageIsSavedAsJpegNamedByUrlHashAndMissingOneGivesEmpty() {
            MemoryStream png = new MemoryStream();
            // A small PNG is served so the test can check that the saved file was re-encoded as
            // JPEG.
            new Bitmap(4, 3).Save(png, ImageFormat.Png);
            using (LocalServer server = new LocalServer(c => {
                if (c.Request.Url.AbsolutePath == "/icon.png")
                    LocalServer.Write(c, "image/png", png.ToArray());
                else
                    c.Response.StatusCode = 404;
            })) {
                string url = server.Url + "icon.png";
                // The expected name is the MD5 of the URL's UTF-8 bytes as uppercase hex with the
                // dashes removed; this test does not create the folder first.
                string hash = BitConverter.ToString(System.Security.Cryptography.MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(url))).Replace("-", "");
                Assert.Equal(hash + ".jpg", HttpHelper.GetImageContent(url, folder));
                using (Image image = Image.FromFile(Path.Combine(folder, hash + ".jpg")))
                    Assert.Equal(ImageFormat.Jpeg, image.RawFormat);
                // The 404 branch expects an empty string rather than an exception.
                Assert.Equal("", HttpHelper.GetImageContent(server.Url + "missing.png", folder));
            }
        }

        [Fact]
        public void DecompressWritesTheReportIntoANewOrTheCurrentFolder() {
            string report = "Title\tUnits\nGame\t3\n";
            Directory.CreateDirectory(folder);
            using (StreamWriter gz = new StreamWriter(new GZipStream(File.Create(folder + "report.gz"), CompressionMode.Compress)))
                gz.Write(report);
            string output = Path.Combine(folder + "out", "report.txt");
            // The out folder does not exist yet, so this call is expected to create it.
            HttpHelper.Decompress(folder + "report.gz", output);
            Assert.Equal(report, File.ReadAllText(output));
            HttpHelper.Decompress(folder + "report.gz", "report.txt");
            Assert.Equal(report, File.ReadAllText("report.txt"));
        }

        [Fact]
        public void CombineUrlAndUrlDecode() {
            string start = "http://itunesconnect.apple.com/WebObjects/sales?day=1";
            // An absolute URL replaces the start, a leading slash keeps only scheme and host, a
            // query alone keeps the path, and a bare name replaces the last path segment.
            Assert.Equal("https://example.com/a", HttpHelper.CombineUrl(start, "https://example.com/a"));
            Assert.Equal("http://itunesconnect.apple.com/login", HttpHelper.CombineUrl(start, "/login"));
            Assert.Equal("http://itunesconnect.apple.com/WebObjects/sales?day=2", HttpHelper.CombineUrl(start, "?day=2"));
            Assert.Equal("http://itunesconnect.apple.com/WebObjects/report", HttpHelper.CombineUrl(start, "report"));
            // '+' becomes a space, %2f becomes a slash, and %C3%A9 decodes as the UTF-8 bytes of
            // é.
            Assert.Equal("a b/é", HttpHelper.UrlDecode("a+b%2f%C3%A9"));
        }
    }
}
