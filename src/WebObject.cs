/*
 * Provides the HTTP call that GetJSON and the serial-number reporting build on. WebClientRequest
 * joins sStaticURL and a suffix, escapes the result, and sends an empty form POST with a
 * ten-second timeout. It keeps the HTML-decoded body in sResponseData for subclasses to parse with
 * JsonDeserialize. Each call first resets the request, response and status fields, so they
 * describe only the latest call. Success sets sWebException to "OK". A WebException leaves
 * sResponseData empty and stores the status name instead. The constructor sets a default base URL,
 * and callers overwrite sStaticURL before calling to reach other paths.
 */
using System.IO;
using System.Net;
using System.Text;
using System.Runtime.Serialization.Json;

namespace VelvoVo
{
    public class WebObject
    {
        public string sStaticURL = "";
        protected string sRequestData = "";
        protected string sResponseData = "";
        protected string sWebException = "";

        public WebObject()
        {
            sRequestData = "";
            sResponseData = "";
            sStaticURL = "https://register.vendor.example/api/promotion?";
        }

        /// <summary>
        /// Always returns true. The outcome is read from sWebException and sResponseData.
        /// </summary>
        public bool WebClientRequest(string sConnectString)
        {
            sRequestData = "";
            sResponseData = "";
            // EscapeUriString encodes characters such as spaces but keeps ?, & and =, so the query
            // separators survive. For example, "country=New Zealand" becomes
            // "country=New%20Zealand".
            sRequestData = System.Uri.EscapeUriString(sStaticURL + sConnectString);
            sWebException = "";

            try
            {
                System.Net.WebRequest webRequest;
                System.Net.WebResponse webResponse;

                // Only WebException is caught below. Any other exception, such as a malformed URI
                // rejected here, reaches the caller.
                webRequest = System.Net.WebRequest.Create(sRequestData);
                // The timeout is in milliseconds, so 10000 is ten seconds for GetRequestStream and
                // GetResponse.
                webRequest.Timeout = 10000;
                webRequest.Method = "POST";

                // The body is empty, so ContentLength is 0, yet the request stream is still opened
                // and closed before GetResponse.
                string postData = "";
                byte[] byteArray = Encoding.UTF8.GetBytes(postData);
                webRequest.ContentType = "application/x-www-form-urlencoded";
                webRequest.ContentLength = byteArray.Length;
                Stream stream = webRequest.GetRequestStream();
                stream.Write(byteArray, 0, byteArray.Length);
                stream.Close();

                webResponse = webRequest.GetResponse();
                stream = webResponse.GetResponseStream();
                StreamReader reader = new StreamReader(stream);

                string sData = reader.ReadToEnd();

                reader.Close();
                stream.Close();
                webResponse.Close();

                // HtmlDecode turns entities such as &amp; back into characters before any JSON
                // parsing.
                sResponseData = System.Net.WebUtility.HtmlDecode(sData);
                sWebException = "OK";
                sData = "";
            }
            catch (System.Net.WebException eWebException)
            {
                // An error status still comes with a response, which holds the connection until closed.
                if (eWebException.Response != null)
                {
                    eWebException.Response.Close();
                }
                // Every status is stored under its enum name, and sResponseData keeps the empty
                // value set at the start.
                switch (eWebException.Status)
                {
                    case WebExceptionStatus.CacheEntryNotFound:
                        sWebException = "CacheEntryNotFound";
                        break;
                    case WebExceptionStatus.ConnectFailure:
                        sWebException = "ConnectFailure";
                        break;
                    case WebExceptionStatus.ConnectionClosed:
                        sWebException = "ConnectionClosed";
                        break;
                    case WebExceptionStatus.KeepAliveFailure:
                        sWebException = "KeepAliveFailure";
                        break;
                    case WebExceptionStatus.MessageLengthLimitExceeded:
                        sWebException = "MessageLengthLimitExceeded";
                        break;
                    case WebExceptionStatus.NameResolutionFailure:
                        sWebException = "NameResolutionFailure";
                        break;
                    case WebExceptionStatus.Pending:
                        sWebException = "Pending";
                        break;
                    case WebExceptionStatus.PipelineFailure:
                        sWebException = "PipelineFailure";
                        break;
                    case WebExceptionStatus.ProtocolError:
                        sWebException = "ProtocolError";
                        break;
                    case WebExceptionStatus.ProxyNameResolutionFailure:
                        sWebException = "ProxyNameResolutionFailure";
                        break;
                    case WebExceptionStatus.ReceiveFailure:
                        sWebException = "ReceiveFailure";
                        break;
                    case WebExceptionStatus.RequestCanceled:
                        sWebException = "RequestCanceled";
                        break;
                    case WebExceptionStatus.RequestProhibitedByCachePolicy:
                        sWebException = "RequestProhibitedByCachePolicy";
                        break;
                    case WebExceptionStatus.RequestProhibitedByProxy:
                        sWebException = "RequestProhibitedByProxy";
                        break;
                    case WebExceptionStatus.SecureChannelFailure:
                        sWebException = "SecureChannelFailure";
                        break;
                    case WebExceptionStatus.SendFailure:
                        sWebException = "SendFailure";
                        break;
                    case WebExceptionStatus.ServerProtocolViolation:
                        sWebException = "ServerProtocolViolation";
                        break;
                    case WebExceptionStatus.Success:
                        sWebException = "Success";
                        break;
                    case WebExceptionStatus.Timeout:
                        sWebException = "Timeout";
                        break;
                    case WebExceptionStatus.TrustFailure:
                        sWebException = "TrustFailure";
                        break;
                    case WebExceptionStatus.UnknownError:
                        sWebException = "UnknownError";
                        break;
                }
            }

            return(true);
        }

        protected static string JsonSerializer<T>(T t)
        {
            // Member names come from the DataContract attributes, and the stream bytes are read
            // back as UTF-8.
            var ser = new DataContractJsonSerializer(typeof(T));
            var ms = new MemoryStream();
            ser.WriteObject(ms, t);
            string jsonString = Encoding.UTF8.GetString(ms.ToArray());
            ms.Close();
            return jsonString;
        }

        protected static T JsonDeserialize<T>(string jsonString)
        {
            // The string is encoded to UTF-8 bytes for the serializer. Malformed or empty JSON
            // throws SerializationException, which GetJSON catches.
            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
            MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(jsonString));
            return (T)ser.ReadObject(stream);
        }
   }
}
