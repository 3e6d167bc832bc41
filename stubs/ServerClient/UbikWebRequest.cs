// Stand-in for the content server's web request client (a client library that can't be had here):
// a plain HTTP GET of <url>/<Name>/<each parameter>.
using System;
using System.IO;
using System.Linq;
using System.Net;

namespace UBIK.Kernel
{
    public class UbikWebRequest
    {
        public class ServiceMethodParameter
        {
            public string Name { get; set; }
            public string[] Parameters { get; set; }
        }

        readonly string m_Url;

        public UbikWebRequest(string url)
        {
            m_Url = url;
        }

        public void Get(ServiceMethodParameter method, out string contentType, out string result)
        {
            var segments = new[] { method.Name }.Concat(method.Parameters).Select(Uri.EscapeDataString);
            var request = WebRequest.Create(m_Url.TrimEnd('/') + "/" + string.Join("/", segments));
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                contentType = response.ContentType;
                result = reader.ReadToEnd();
            }
        }
    }
}
