/*
 * Static helpers that fetch over HTTP with HttpWebRequest: a page decoded to a string, an image
 * saved as JPEG, or any response body streamed to a file, plus a gzip decompressor for files on
 * disk. Page and file requests both rewrite the URL through ConvertUrlEncode and write a POST body
 * in the caller's encoding. They share state only through the caller's CookieContainer, so reusing
 * one container carries cookies from call to call.
 */
namespace AppStoreReporter {
    using System;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Net;
    using System.Web.Security;
    using System.Web;
    using System.Drawing;
    using System.Collections.Generic;
    using System.IO.Compression;

    public enum UrlMethod { GET, POST }

    #region HttpRequest Class

    public enum UserAgent {
        IE, Google, Firefox
    }

    public class HttpHelper {
        /// <summary>
        /// Passes a new, empty CookieContainer, so this overload keeps no cookies between calls.
        /// </summary>
        public static string GetUrlContent(string url, UrlMethod method, Encoding encode, UserAgent agent, string param, string refer) {
            return GetUrlContent(url, method, encode, agent, param, refer, new CookieContainer());
        }

        public static string GetUrlContent(string url, UrlMethod method, Encoding encode, UserAgent agent, string param, string refer, CookieContainer cc) {
            // Characters needing more than one byte in the system default encoding are
            // percent-encoded with the given encoding before the request is created.
            url = ConvertUrlEncode(url, encode);
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.AllowAutoRedirect = true;
            req.ContentType = "application/x-www-form-urlencoded";
            // The enum member names are the HTTP verbs, so ToString gives GET or POST directly;
            // the timeout below is 30 seconds.
            req.Method = method.ToString();
            req.Timeout = 30000;
            req.CookieContainer = cc;
            req.UserAgent = getUserAgent(agent);
            if (!string.IsNullOrEmpty(refer))
                req.Referer = getDomain(refer);
            else
                req.Referer = getDomain(url);

            #region POST PARAM PROCESS
            if (method == UrlMethod.POST) {
                byte[] psbyte;
                // The body must be written and the stream closed before GetResponse; with no param
                // the stream is still opened and closed, giving an empty body.
                Stream stm = req.GetRequestStream();
                if (!string.IsNullOrEmpty(param)) {
                    psbyte = encode.GetBytes(param);
                    stm.Write(psbyte, 0, psbyte.Length);
                }
                stm.Close();
            }
            #endregion

            HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
            Stream istm = resp.GetResponseStream();
            // A charset in the Content-Type header, when present, overrides the caller's encoding
            // for reading the body.
            Encoding respEncode = encode;
            string charset = getContentTypeCharSet(resp.ContentType);
            if (!string.IsNullOrEmpty(charset))
                respEncode = Encoding.GetEncoding(charset);
            StreamReader sr = new StreamReader(istm, respEncode);
            string respContent = sr.ReadToEnd();
            // A charset declared inside the page text, if it differs from the reading encoding's
            // BodyName, causes the text to be re-encoded to bytes and decoded again with that
            // charset.
            string pageCharset = getContentTypeCharSet(respContent);
            if (!string.IsNullOrEmpty(pageCharset) && respEncode.BodyName != pageCharset) {
                byte[] bytes = respEncode.GetBytes(respContent);
                respContent = Encoding.GetEncoding(pageCharset).GetString(bytes);
            }

            sr.Close();
            istm.Close();
            resp.Close();
            return respContent;
        }

        /// <summary>
        /// Saves the image at url as a JPEG in path, creating the directory if missing, and returns
        /// just the file name; any exception, from the request, image parsing or disk, yields an
        /// empty string.
        /// </summary>
        public static string GetImageContent(string url, string path) {
            try {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                HttpWebResponse resp = (HttpWebResponse)req.GetResponse();
                Stream istm = resp.GetResponseStream();
                System.Drawing.Image image = System.Drawing.Image.FromStream(istm);
                // The name is the MD5 hex of the URL, so the same URL always maps to the same
                // file.
                string shotname = md5hash(url) + ".jpg";
                if (!Directory.Exists(path))
                    Directory.CreateDirectory(path);
                image.Save(Path.Combine(path, shotname), System.Drawing.Imaging.ImageFormat.Jpeg);
                istm.Close();
                resp.Close();
                return shotname;
            } catch {
                return "";
            }
        }

        private static string md5hash(string str) {
            return FormsAuthentication.HashPasswordForStoringInConfigFile(str, "md5");
        }

        /// <summary>
        /// Walks the URL one character at a time: characters of one byte in the system default
        /// encoding stay, others are URL-encoded with encode, then entities such as &amp;amp; are
        /// HTML-decoded to &amp;. Null or empty input gives an empty string.
        /// </summary>
        private static string ConvertUrlEncode(string url, Encoding encode) {
            if (string.IsNullOrEmpty(url))
                return string.Empty;
            string result = "";
            for (int i = 0; i < url.Length; i++) {
                if (Encoding.Default.GetByteCount(url[i].ToString()) == 1)
                    result += url[i].ToString();
                else
                    result += HttpUtility.UrlEncode(url[i].ToString(), encode);
            }
            return HttpUtility.HtmlDecode(result);
        }

        private static string getUserAgent(UserAgent agent) {
            switch (agent) {
                case UserAgent.Google: return "Mozilla/5.0+(compatible;+Googlebot/2.1;++http://www.google.com/bot.html)";
                case UserAgent.Firefox: return "Mozilla/5.0+(Windows;+U;+Windows+NT+5.2;+zh-CN;+rv:1.8.1.16)+Gecko/20080702+Firefox/2.0.0.16";
                default: return "Mozilla/4.0+(compatible;+MSIE+6.0;+Windows+NT+5.1;+SV1;+Alexa+Toolbar)";
            }
        }

        private static string getDomain(string s) {
            s = s.ToLower();
            if (s.StartsWith("http://"))
                s = s.Remove(0, 7);
            else if (s.StartsWith("https://"))
                s = s.Remove(0, 8);
            if (s.IndexOf('/') > -1)
                return s.Substring(0, s.IndexOf('/'));
            else
                return s;
        }

        /// <summary>
        /// Returns the word characters and hyphens after charset=, matched case-insensitively, or
        /// an empty string when absent; e.g. text/html; charset=gb2312 gives gb2312.
        /// </summary>
        private static string getContentTypeCharSet(string contentType) {
            Regex reg = new Regex(@"charset=(?<enc>[\w-]*)", RegexOptions.IgnoreCase);
            return reg.Match(contentType).Groups["enc"].Value;
        }

        /// <summary>
        /// 组合url
        /// </summary>
        /// <param name="start">起始url</param>
        /// <param name="end">需要添加的片段</param>
        public static string CombineUrl(string start, string end) {
            if (end.StartsWith("http://") || end.StartsWith("https://"))
                return end;
            if (end.StartsWith("/")) {
                return start.Substring(0, start.IndexOf("/", 8)) + end;
            }
            if (end.StartsWith("?")) {
                if (start.IndexOf("?") < 0)
                    return start + end;
                else
                    return start.Substring(0, start.IndexOf("?")) + end;
            }
            return start.Substring(0, start.LastIndexOf("/") + 1) + end;
        }

        public static string UrlDecode(string url) {
            return HttpUtility.UrlDecode(url);
        }

        /// <summary>
        /// 获取远程文件
        /// </summary>
        /// <param name="url">请求url</param>
        /// <param name="refer">refer</param>
        /// <param name="encode">编码类型</param>
        /// <param name="method">请求类型</param>
        /// <param name="param">post参数</param>
        /// <param name="filePath">保存目录，最后要\</param>
        /// <param name="fileName">文件名</param>
        public static string GetFileContent(string url, string refer, Encoding encode, UrlMethod method, string param, string filePath, string fileName, CookieContainer cc) {
            url = ConvertUrlEncode(url, encode);
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.AllowAutoRedirect = true;
            req.Method = method.ToString();
            req.Timeout = 60000;
            req.CookieContainer = cc;
            // Unlike GetUrlContent, the referer is sent exactly as passed, no User-Agent or
            // Content-Type is set, and the timeout is 60 seconds.
            req.Referer = refer;

            #region POST PARAM PROCESS
            if (method == UrlMethod.POST) {
                byte[] psbyte;
                Stream stm = req.GetRequestStream();
                if (!string.IsNullOrEmpty(param)) {
                    psbyte = encode.GetBytes(param);
                    stm.Write(psbyte, 0, psbyte.Length);
                }
                stm.Close();
            }
            #endregion

            HttpWebResponse resp = (HttpWebResponse)req.GetResponse();

            #region FILENAME PROCESS
            // With no fileName given, the name comes from Content-Location, else Location, else
            // the filename= part of Content-Disposition, else the request URL, in that order.
            if (string.IsNullOrEmpty(fileName)) {
                Regex reg = new Regex(@"filename=(?<file>.*?)$", RegexOptions.IgnoreCase);
                int dpos = 0;
                if (!string.IsNullOrEmpty(resp.Headers["Content-Location"])) {
                    fileName = resp.Headers["Content-Location"];
                } else if (!string.IsNullOrEmpty(resp.Headers["Location"])) {
                    fileName = resp.Headers["Location"];
                } else if (!string.IsNullOrEmpty(resp.Headers["Content-Disposition"])) {
                    fileName = reg.Match(resp.Headers["Content-Disposition"]).Groups["file"].Value;
                } else {
                    fileName = url;
                }
                if (!string.IsNullOrEmpty(fileName)) {
                    fileName = HttpUtility.UrlDecode(fileName, encode);
                    dpos = fileName.LastIndexOfAny(new char[] { '/', '\\', ':' });
                    if (dpos > -1)
                        fileName = fileName.Substring(dpos + 1);
                }
            }
            #endregion

            Stream istm = resp.GetResponseStream();
            // FileMode.Create replaces an existing file of the same name; the returned path is
            // this same concatenation.
            Stream writer = new FileStream(filePath + fileName, FileMode.Create, FileAccess.Write);
            byte[] buffer = new Byte[1024];
            int c = istm.Read(buffer, 0, buffer.Length);
            while (c > 0) {
                writer.Write(buffer, 0, c);
                c = istm.Read(buffer, 0, buffer.Length);
            }
            writer.Close();
            writer.Dispose();

            istm.Close();
            istm.Dispose();
            resp.Close();
            return filePath + fileName;
        }

        /// <summary>
        /// 解压到文件
        /// </summary>
        /// <param name="zipPath">压缩文件路径</param>
        /// <param name="filePath">解压文件</param>
        public static void Decompress(string zipPath, string filePath) {
            // Inflates the gzip data of zipPath into filePath, which File.Create below truncates
            // or creates.
            FileStream zipStream = File.OpenRead(zipPath);
            // The directory is that of the full path, so a bare file name is written to the
            // current directory. The directory is created if it does not exist.
            string dirPath = Path.GetDirectoryName(Path.GetFullPath(filePath));
            if (!Directory.Exists(dirPath))
                Directory.CreateDirectory(dirPath);
            FileStream outStream = File.Create(filePath);
            GZipStream gStream = null;
            byte[] data = new byte[1024];
            try {
                // leaveOpen is true, so the finally block closes zipStream separately from
                // gStream.
                gStream = new GZipStream(zipStream, CompressionMode.Decompress, true);
                int size = gStream.Read(data, 0, data.Length);
                while (size > 0) {
                    outStream.Write(data, 0, size);
                    size = gStream.Read(data, 0, data.Length);
                }
            } catch {
                throw;
            } finally {
                zipStream.Close();
                outStream.Close();
                gStream.Close();
            }
        }
    }
    #endregion
}
