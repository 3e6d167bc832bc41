/*
 * Performs blocking HTTP GET calls for the worker, each through a fresh WebRequestHandler that
 * carries a copy of the embedded certificate as a client certificate. UrlAction returns the
 * response body as text, and UrlActionV480 parses it into a view state. Both turn a failed or
 * unsuccessful request into null. FetchUSAMToken sends login data in request headers, and IsOnline
 * inspects a status text.
 */
using System;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UBIK.Service.DTO.V480;

namespace UBIK.VCL
{
    public static class ViewCacheLauncher
    {
        public static string UrlAction(string urlaction)
        {
            var webhandler = new WebRequestHandler();
            // A new X509Certificate2 is built from the cached certificate on every call.
            var cert = new X509Certificate2(FentalinCACertificate.Certificate); 
            webhandler.ClientCertificates.Add(cert);

            // Waiting on .Result blocks the calling thread and wraps request failures in an
            // AggregateException. That exception is written to the console, preferring its inner
            // message, and the method returns null, as it also does for any non-success status.
            using (HttpClient httpClient = new HttpClient(webhandler))
            {
                try
                {
                    HttpResponseMessage response = httpClient.GetAsync(urlaction).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        return response.Content.ReadAsStringAsync().Result;
                    }
                }
                catch (AggregateException ex)
                {
                    if (ex.InnerException != null)
                        Console.Out.WriteLine(ex.InnerException.Message);
                    else
                        Console.Out.WriteLine(ex.Message);
                }
            }
            return null;
        }


        /// <summary>
        /// Same request flow as UrlAction, but the body is deserialised as ViewStateInformation;
        /// null means no response, a non-success status or a body that is not a view state.
        /// </summary>
        public static ViewStateInformation UrlActionV480(string urlaction)
        {
            var webhandler = new WebRequestHandler();
            var cert = new X509Certificate2(FentalinCACertificate.Certificate);
            webhandler.ClientCertificates.Add(cert);

            using (HttpClient httpClient = new HttpClient(webhandler))
            {
                try
                {
                    HttpResponseMessage response = httpClient.GetAsync(urlaction).Result;
                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<ViewStateInformation>(response.Content.ReadAsStringAsync().Result);
                    }
                }
                catch (JsonException ex)
                {
                    Console.Out.WriteLine(ex.Message);
                }
                catch (AggregateException ex)
                {
                    if (ex.InnerException != null)
                        Console.Out.WriteLine(ex.InnerException.Message);
                    else
                        Console.Out.WriteLine(ex.Message);
                }
            }
            return null;
        }

        public static string FetchUSAMToken(string usamUrl, string usamLogin, string usamPwd, string usamDevice)
        {
            var webhandler = new WebRequestHandler();
            var cert = new X509Certificate2(FentalinCACertificate.Certificate);
            webhandler.ClientCertificates.Add(cert);

            // Credentials are sent as the custom headers deviceName, loginName and password. There
            // is no catch here, so a failed request reaches the caller as an AggregateException,
            // while a non-success status returns null.
            using (HttpClient httpClient = new HttpClient(webhandler))
            {
                httpClient.DefaultRequestHeaders.Add("deviceName", usamDevice);
                httpClient.DefaultRequestHeaders.Add("loginName", usamLogin);
                httpClient.DefaultRequestHeaders.Add("password", usamPwd);

                HttpResponseMessage response = httpClient.GetAsync(usamUrl).Result;
                if (response.IsSuccessStatusCode)
                    return response.Content.ReadAsStringAsync().Result;
            }
            return null;
        }

        public static bool IsOnline(string statusText)
        {
            // This is a plain substring test. Any text containing the marker counts as online, and
            // null or empty text counts as offline.
            return !string.IsNullOrEmpty(statusText) && statusText.Contains("Cache State <<ONLINE>> for ");
        }

    }
}
