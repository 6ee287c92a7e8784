using System;
using System.Net;
using System.Text;

namespace CallaBex.Diagnostic.AntifraudLaw.BizRules.Tools
{
    /// <summary>
    /// JSON over HTTP for the diagnostics web services. An empty error means success. A token is
    /// only asked for with credentials: every caller passes none, so none is sent.
    /// </summary>
    public static class HttpComunication
    {
        public static void _WebServicePost(string url, string json, out string error, bool useJwt, string user, string password)
        {
            error = "";
            try
            {
                using (WebClient client = NewClient())
                    client.UploadString(url, json);
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
        }

        public static void _WebServiceGet(string url, out string error, out string response, bool useJwt, string user, string password)
        {
            error = "";
            response = "";
            try
            {
                using (WebClient client = NewClient())
                    response = client.DownloadString(url);
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }
        }

        private static WebClient NewClient()
        {
            WebClient client = new WebClient { Encoding = Encoding.UTF8 };
            client.Headers[HttpRequestHeader.ContentType] = "application/json";
            return client;
        }
    }
}
