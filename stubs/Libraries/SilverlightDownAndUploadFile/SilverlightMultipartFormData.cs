// Stands in for SilverlightDownAndUploadFile.SilverlightMultipartFormData, a multipart/form-data builder for
// HttpWebRequest uploads that no registry serves: form fields and files are added, PrepareFormData builds the body.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SilverlightDownAndUploadFile
{
    public class SilverlightMultipartFormData
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        readonly List<Tuple<string, string, byte[]>> files = new List<Tuple<string, string, byte[]>>();
        byte[] formData;

        public SilverlightMultipartFormData()
        {
            Boundary = "----------" + DateTime.Now.Ticks.ToString("x");
        }

        /// <summary>The separator that the request's Content-Type names.</summary>
        public string Boundary { get; private set; }

        public void AddFormField(string name, string value)
        {
            fields.Add(new KeyValuePair<string, string>(name, value));
        }

        public void AddStreamFile(string name, string fileName, byte[] data)
        {
            files.Add(Tuple.Create(name, fileName, data));
        }

        public void PrepareFormData()
        {
            var utf8 = new UTF8Encoding(false);
            using (var body = new MemoryStream())
            {
                Action<string> write = text => { var b = utf8.GetBytes(text); body.Write(b, 0, b.Length); };
                foreach (var field in fields)
                    write("--" + Boundary + "\r\nContent-Disposition: form-data; name=\"" + field.Key + "\"\r\n\r\n" + field.Value + "\r\n");
                foreach (var file in files)
                {
                    write("--" + Boundary + "\r\nContent-Disposition: form-data; name=\"" + file.Item1 + "\"; filename=\"" + file.Item2
                        + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                    body.Write(file.Item3, 0, file.Item3.Length);
                    write("\r\n");
                }
                write("--" + Boundary + "--\r\n");
                formData = body.ToArray();
            }
        }

        public byte[] GetFormData()
        {
            if (formData == null)
                PrepareFormData();
            return formData;
        }
    }
}
