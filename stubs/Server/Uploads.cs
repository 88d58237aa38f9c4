// Stands in for the site's UploadOssService, UploadService and ExceptionService, which can't be had: they keep what
// they receive under the data folder (uploads/oss/<filename>, uploads/files/<fileName><ext>, exceptions/<time>.xml).
using System;
using System.IO;
using System.Net;

namespace ValriLia.Server
{
    class Uploads
    {
        readonly string folder;

        public Uploads(string dataFolder) { folder = dataFolder; }

        /// <summary>A path under the data folder for a name the client gives (sub folders kept, nothing outside).</summary>
        string PathOf(string sub, string name)
        {
            string root = Path.Combine(folder, sub);
            string full = Path.GetFullPath(Path.Combine(root, (name ?? "").Replace('\\', '/').TrimStart('/')));
            if (!full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.Ordinal)) throw new ArgumentException("Bad file name " + name);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            return full;
        }

        public void Answer(string service, SoapCall call, HttpListenerResponse response)
        {
            switch (service + "/" + call.Operation)
            {
                case "UploadOssService/UploadFile":
                    File.WriteAllBytes(PathOf("uploads/oss", call.Text("filename")), call.Bytes("fs"));
                    call.Reply(response, true);
                    break;
                case "UploadOssService/IsFileUploaded":
                    call.Reply(response, File.Exists(PathOf("uploads/oss", call.Text("filename"))));
                    break;
                case "UploadService/StoreFileAdvanced2":
                    string name = call.Text("fileName"), ext = call.Text("ext") ?? "";
                    var data = call.Bytes("data");
                    long start = long.Parse(call.Text("startByte") ?? "0");
                    using (var file = new FileStream(PathOf("uploads/files", name.EndsWith(ext) ? name : name + ext), call.Text("firstChunk") == "true" ? FileMode.Create : FileMode.OpenOrCreate))
                    {
                        file.Position = start;
                        file.Write(data, 0, data.Length);
                    }
                    call.Reply(response, start + data.Length);
                    break;
                case "ExceptionService/UploadException":
                    call.Body.Save(PathOf("exceptions", DateTime.UtcNow.ToString("yyyyMMddHHmmssfff") + "-" + Guid.NewGuid().ToString("N") + ".xml"));
                    call.Reply(response, null);
                    break;
                default:
                    throw new InvalidOperationException("The " + service + " has no operation " + call.Operation + ".");
            }
        }
    }
}
