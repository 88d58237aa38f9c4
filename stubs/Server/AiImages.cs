// Stands in for the image editor's AI services at ImageEditorConfig.Server_Url (UploadMY.aspx skin beautify,
// UploadCosmetology.aspx face filters and super-resolution, UploadMatNew.aspx / UploadMat.aspx matting, UploadRevise.aspx
// sky change, UploadDewater.aspx object removal), which no served package does: a plain stand-in that answers
// {"code":0,"data":<the image>} with an image of the size the call expects, made from the one sent (the same pixels;
// super-resolution scales them by "param"). The multipart call of the matting dialog gets the address of the result,
// which the server then serves (data folder hosts/<host>/AiResults/<name>.png).
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace ValriLia.Server
{
    class AiImages
    {
        static readonly string[] Pages = { "UploadMY.aspx", "UploadCosmetology.aspx", "UploadMatNew.aspx", "UploadMat.aspx", "UploadRevise.aspx", "UploadDewater.aspx" };
        readonly string dataFolder;

        public AiImages(string dataFolder) { this.dataFolder = dataFolder; }

        public bool Handles(string page) { return Pages.Contains(page, StringComparer.OrdinalIgnoreCase); }

        public void Answer(Uri url, string page, string contentType, byte[] body, HttpListenerResponse response)
        {
            string text = Encoding.UTF8.GetString(body);
            byte[] image;
            double scale = 1;
            string boundary = Regex.Match(contentType ?? "", @"boundary=""?([^"";]+)").Groups[1].Value;
            if (boundary.Length > 0)
            {
                // A form (MatTypeSelectDialog): fields w, h, t, n and the file f; the answer is the result's address.
                image = Part(body, boundary, "f");
                if (image == null) { Reply(response, 1, "没有收到图片", null); return; }
                string name = Guid.NewGuid().ToString("N") + ".png";
                string file = Path.Combine(dataFolder, "hosts", url.Host, "AiResults", name);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllBytes(file, Result(image, 1));
                Reply(response, 0, "", new Uri(url, "/AiResults/" + name).AbsoluteUri);
                return;
            }
            if (text.TrimStart().StartsWith("{"))
            {
                // A hand-built JSON body: the image in "f" (or "imgbase64"); read leniently, since some bodies hold an empty value.
                string base64 = Field(text, "f") ?? Field(text, "imgbase64");
                if (base64 == null) { Reply(response, 1, "没有收到图片", null); return; }
                image = Convert.FromBase64String(base64);
                double param;
                if (page.Equals("UploadCosmetology.aspx", StringComparison.OrdinalIgnoreCase) && Regex.IsMatch(text, @"""t""\s*:\s*""?1\b")
                    && double.TryParse(Field(text, "param"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out param) && param > 1)
                    scale = param;
            }
            else
            {
                // MatControl: the image's bytes, then a JSON object {"t":..,"w":..,"h":..,"n":..}.
                int json = Encoding.GetEncoding("ISO-8859-1").GetString(body).LastIndexOf("{\"t\"", StringComparison.Ordinal);
                image = body.Take(json < 0 ? body.Length : json).ToArray();
            }
            Reply(response, 0, "", Convert.ToBase64String(Result(image, scale)));
        }

        /// <summary>The sent image as PNG, scaled by the factor.</summary>
        static byte[] Result(byte[] image, double scale)
        {
            using (var source = new Bitmap(new MemoryStream(image)))
            using (var result = new Bitmap(Math.Max(1, (int)Math.Round(source.Width * scale)), Math.Max(1, (int)Math.Round(source.Height * scale)), PixelFormat.Format32bppArgb))
            {
                using (var g = Graphics.FromImage(result))
                {
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    g.DrawImage(source, new Rectangle(0, 0, result.Width, result.Height));
                }
                var ms = new MemoryStream();
                result.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        static string Field(string json, string name)
        {
            var m = Regex.Match(json, "\"" + Regex.Escape(name) + "\"\\s*:\\s*\"([^\"]*)\"");
            return m.Success ? m.Groups[1].Value : null;
        }

        /// <summary>The content of a multipart form's part with that name.</summary>
        static byte[] Part(byte[] body, string boundary, string name)
        {
            var latin = Encoding.GetEncoding("ISO-8859-1");
            string all = latin.GetString(body);
            foreach (var part in all.Split(new[] { "--" + boundary }, StringSplitOptions.None))
            {
                int head = part.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                if (head < 0 || !Regex.IsMatch(part.Substring(0, head), "name=\"" + Regex.Escape(name) + "\"")) continue;
                string content = part.Substring(head + 4);
                if (content.EndsWith("\r\n")) content = content.Substring(0, content.Length - 2);
                return latin.GetBytes(content);
            }
            return null;
        }

        static void Reply(HttpListenerResponse response, int code, string msg, string data)
        {
            var answer = Json.Object("root", Json.Number("code", code), Json.Str("msg", msg), Json.Str("time", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")), Json.Str("data", data));
            LocalServer.Send(response, 200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(Json.Write(answer)));
        }
    }
}
