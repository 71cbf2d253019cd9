/*
 * Sends each outgoing buffer as one HTTP POST with a bearer token and passes the whole response
 * body to DataReceived before OnSend returns. Opening only builds the request URL from the host,
 * so nothing goes over the network until the first send, and closing does nothing. Failures become
 * LastError messages, with rejected tokens and timeouts reported apart from other errors.
 */
using System;
using System.IO;
using System.Net;

namespace SharpLib
{
    /// <summary>
    /// Канал передачи данных через web сервер (подключение Wia): каждый кадр запроса
    /// передается HTTP POST на адрес http://&lt;хост&gt;/msrv с заголовком
    /// "Authorization: Bearer &lt;токен&gt;", тело ответа - кадры ответа устройства. Ответ
    /// передается подписчикам событием DataReceived до возврата из SendBytes.
    /// </summary>
    public class ChannelWeb : LinkBase
    {
        public const string REQUEST_PATH = "/msrv";
        private const int REQUEST_TIMEOUT_MS = 15000;

        private string _host;
        private string _token;
        private string _url;

        public ChannelWeb(string host, string token) : base(ModuleTyp.ChannelTcp, host)
        {
            _host = host;
            _token = token;
            _url = "";
        }

        protected override bool OnOpen()
        {
            string host = _host.Trim().TrimEnd('/');
            if (host == "")
            {
                LastError = new ModuleError(ModuleErrorCode.Exception, "Не указан адрес web сервера");
                return false;
            }
            if (!host.Contains("://"))
                host = "http://" + host;
            _url = host + REQUEST_PATH;
            return true;
        }

        protected override bool OnClose()
        {
            return true;
        }

        protected override bool OnSend(byte[] buffer)
        {
            byte[] answer;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_url);
                request.Method = "POST";
                request.ContentType = "application/octet-stream";
                request.Headers[HttpRequestHeader.Authorization] = "Bearer " + _token;
                // The timeout covers the GetRequestStream and GetResponse calls, so a server that
                // does not answer fails after 15 seconds with a Timeout error.
                request.Timeout = REQUEST_TIMEOUT_MS;
                // ContentLength has to be set before GetRequestStream is called.
                request.ContentLength = buffer.Length;
                using (Stream body = request.GetRequestStream())
                {
                    body.Write(buffer, 0, buffer.Length);
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (Stream stream = response.GetResponseStream())
                using (MemoryStream ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    answer = ms.ToArray();
                }
            }
            catch (WebException ex)
            {
                // Responses with status 401 or 403 arrive as a WebException whose Response carries
                // the status, which is how a bad token is told apart from other failures.
                HttpWebResponse response = ex.Response as HttpWebResponse;
                if (response != null && (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden))
                    LastError = new ModuleError(ModuleErrorCode.Exception, "Неверный токен доступа web сервера");
                else if (ex.Status == WebExceptionStatus.Timeout)
                    LastError = new ModuleError(ModuleErrorCode.Timeout, "Нет ответа от web сервера " + _host);
                else
                    LastError = new ModuleError(ModuleErrorCode.Exception, "Ошибка web сервера " + _host + ": " + ex.Message);
                // The error response is closed to release its connection.
                if (response != null)
                    response.Close();
                return false;
            }
            // An empty body still raises DataReceived, with a zero-length array.
            RaiseDataReceived(answer);
            return true;
        }
    }
}
