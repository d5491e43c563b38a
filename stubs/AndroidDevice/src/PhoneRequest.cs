// Stands in for the Android phone's companion app: one request and its answer. Bodies are JSON
// (AdHttpRequestBody or a list of models), or raw file bytes for uploads.
using System;
using System.IO;
using System.Net;
using System.Text;
using AdHttpCommLibrary.Communicate;
using Newtonsoft.Json;

namespace AndroidDevice
{
    public class PhoneRequest
    {
        private readonly HttpListenerContext context;
        private byte[] body;

        public PhoneStorage Storage { get; private set; }
        public string Category { get; private set; }
        public string Action { get; private set; }

        public PhoneRequest(HttpListenerContext context, PhoneStorage storage)
        {
            this.context = context;
            Storage = storage;
            string[] parts = context.Request.Url.AbsolutePath.Trim('/').Split('/');
            Category = parts[0];
            Action = parts.Length > 1 ? parts[1] : string.Empty;
        }

        public byte[] Body
        {
            get
            {
                if (body == null)
                {
                    using (MemoryStream ms = new MemoryStream())
                    {
                        context.Request.InputStream.CopyTo(ms);
                        body = ms.ToArray();
                    }
                }
                return body;
            }
        }

        /// <summary>Length the client announced for the body</summary>
        public long ContentLength
        {
            get { return context.Request.ContentLength64; }
        }

        public T Json<T>()
        {
            T value = JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(Body));
            return value == null ? Activator.CreateInstance<T>() : value;
        }

        public AdHttpRequestBody Args
        {
            get { return Json<AdHttpRequestBody>(); }
        }

        public string Query(string name)
        {
            return context.Request.QueryString[name];
        }

        public bool Distinct
        {
            get { return Query("distinct") == "true"; }
        }

        public void Reply(object value)
        {
            ReplyBytes(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value)));
        }

        public void ReplyBytes(byte[] data)
        {
            context.Response.StatusCode = 200;
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }

        public void ReplyFile(string path)
        {
            ReplyBytes(File.ReadAllBytes(path));
        }

        public void Fail(HttpStatusCode status)
        {
            try
            {
                context.Response.StatusCode = (int)status;
                context.Response.Close();
            }
            catch (Exception)
            {
            }
        }
    }
}
