/*
 * Asks an activation server whether a phone number is activated. CheckActivationAsync posts the
 * number as a form field, and DeserializeResponse turns the JSON reply into an
 * ActivationCheckResponse. The server address is read from the ActivationCheckUrl app setting on
 * every call, with a built-in default when that setting is blank. HTTP failures are rethrown as
 * InvalidOperationException, carrying the server's error body when one can be read and otherwise
 * the WebException message.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;

namespace JDK_Setup_Tool
{
    internal sealed class ActivationService
    {
        private const string DefaultActivationCheckUrl = "http://127.0.0.1:8000/check_activation.php";
        private const string UserAgent = "JDK Setup Tool/1.0";

        /// <summary>
        /// Returns the parsed reply. A WebException becomes an InvalidOperationException with the
        /// original as its inner exception, while errors from parsing the body propagate as
        /// DeserializeResponse throws them.
        /// </summary>
        public async Task<ActivationCheckResponse> CheckActivationAsync(string phoneNumber)
        {
            string configuredUrl = ConfigurationManager.AppSettings["ActivationCheckUrl"];
            if (string.IsNullOrWhiteSpace(configuredUrl))
            {
                configuredUrl = DefaultActivationCheckUrl;
            }

            // The OR keeps any protocols already enabled and adds TLS 1.2, and this setting
            // applies to the whole process.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;

            using (WebClient client = new WebClient())
            {
                client.Encoding = Encoding.UTF8;
                client.Headers[HttpRequestHeader.UserAgent] = UserAgent;

                NameValueCollection values = new NameValueCollection
                {
                    { "phone", phoneNumber }
                };

                try
                {
                    byte[] responseBytes = await client.UploadValuesTaskAsync(new Uri(configuredUrl), "POST", values);
                    string responseText = Encoding.UTF8.GetString(responseBytes);
                    return DeserializeResponse(responseText);
                }
                catch (WebException ex)
                {
                    string detail = ReadErrorResponse(ex);
                    if (string.IsNullOrWhiteSpace(detail))
                    {
                        detail = ex.Message;
                    }

                    throw new InvalidOperationException("激活服务器请求失败：" + detail, ex);
                }
            }
        }

        /// <summary>
        /// Rejects a blank body before parsing. Malformed JSON throws from ReadObject itself, and a
        /// result that is not an ActivationCheckResponse throws here.
        /// </summary>
        private static ActivationCheckResponse DeserializeResponse(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                throw new InvalidOperationException("激活服务器返回为空。");
            }

            DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(ActivationCheckResponse));
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                ActivationCheckResponse response = serializer.ReadObject(stream) as ActivationCheckResponse;
                if (response == null)
                {
                    throw new InvalidOperationException("激活服务器返回格式无效。");
                }

                return response;
            }
        }

        /// <summary>
        /// Returns the body of the server's error reply, or an empty string when there is no reply
        /// or no stream, so the caller can fall back to the exception message.
        /// </summary>
        private static string ReadErrorResponse(WebException ex)
        {
            if (ex.Response == null)
            {
                return string.Empty;
            }

            using (Stream stream = ex.Response.GetResponseStream())
            {
                if (stream == null)
                {
                    return string.Empty;
                }

                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }

    /// <summary>
    /// Maps the reply's lowercase JSON keys onto these properties; a key missing from the reply
    /// leaves its property at false or null.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    internal sealed class ActivationCheckResponse
    {
        [System.Runtime.Serialization.DataMember(Name = "success")]
        public bool Success { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "activated")]
        public bool Activated { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "phone")]
        public string Phone { get; set; }

        [System.Runtime.Serialization.DataMember(Name = "message")]
        public string Message { get; set; }
    }
}
