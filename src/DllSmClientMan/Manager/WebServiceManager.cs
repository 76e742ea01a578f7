/*
 * Sends requests to a remote web service over HttpWebRequest and turns each outcome into an
 * HTTP_STATUS_CODE or a CommonLib.RES_CODE for SmClientMan. Public methods pick the SSL or plain
 * port, build the URL from m_strHttp, m_strAddress and a fixed path, then call one of the private
 * verb helpers. Each synchronous helper sends the session ID as a cookie and, while m_strOID is
 * non-empty, a signed Authorization header with a UTC timestamp. The session ID is shared state:
 * POST_SESSION sets it from a login reply, and a successful DELETE on /V1/Session clears it.
 * AsyncPOST and AsyncPOST_Heartbeat return at once, leaving results to thread-pool callbacks with
 * a 20 second timeout; heartbeat failures are counted in m_nHeartBeatFailCnt and, past five,
 * reported to SmClientMan.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.IO;
using System.Threading;
using System.Security.Cryptography;
using System.Net.Cache;
using WebServiceStubDll;
using LogLib;

namespace DllSmClientMan
{
    partial class WebServiceManager : System.IDisposable
    {
        /// <summary>
        /// Cookie name under which m_strSessionID travels on every synchronous request.
        /// </summary>
        private string SESSION_NAME = "Session_ID";

        private string m_strAddress;
        /// <summary>
        /// Port used when m_bUseSSL is false; set by the constructor and by SetWebServerInfo.
        /// </summary>
        private uint m_nPort;
        private uint m_nSSLPort;
        bool m_bUseSSL;

        /// <summary>
        /// Session ID sent both as a cookie and inside the Authorization token. It starts as "0",
        /// is replaced by POST_SESSION after a successful login, and becomes "" after a successful
        /// DELETE on a /V1/Session URL. While it is null or empty, PUT and DELETE return
        /// HTTP_BAD_REQUEST without sending anything.
        /// </summary>
        private string m_strSessionID = "0";
        /// <summary>
        /// HMAC key for the Authorization header. While it is null or empty, AddAuthorizationHeader
        /// adds no headers at all.
        /// </summary>
        private string m_strOID = null;
        /// <summary>
        /// Scheme prefix put in front of every URL the public methods build.
        /// </summary>
        private string m_strHttp = "http://";

        private JsonMaker m_JsonMaker = new JsonMaker();
        /// <summary>
        /// Used only by POST_SESSION, to pull the session ID out of a login response body.
        /// </summary>
        private JsonParser m_JsonParser = new JsonParser();

        /// <summary>
        /// Request JSON bodies of resend-enabled AsyncPOST calls that got 401 Unauthorized.
        /// ResponseCallback appends to it on thread-pool threads while holding the Monitor lock on
        /// the list itself, so any reader must lock the same object.
        /// </summary>
        private List<string> authorityFailEventList;
        /// <summary>
        /// Owner that receives NotifyMGMTDisconnect(1) when heartbeats fail; the callbacks copy it
        /// to a local and check for null before using it.
        /// </summary>
        private SmClientMan m_SmClientMan;

        /// <summary>
        /// Count of consecutive heartbeat failures. Any heartbeat response without an exception
        /// resets it to 0, and timeouts and non-401/601 error responses raise it. It is not reset
        /// after a notification, so every further failure past five notifies again until a
        /// heartbeat succeeds.
        /// </summary>
        private int m_nHeartBeatFailCnt;

        #region Private methods

        private void AddAuthorizationHeader(WebHeaderCollection headers, string strURL)
        {
            if (!string.IsNullOrEmpty(this.m_strOID)){
                string strTime = string.Format("{0}", ConvertDateTimeToTimeT(DateTime.Now.ToUniversalTime()));
                headers.Add("x-ssm-date", strTime);
                headers.Add("Authorization",  GenerateHttpAuthorization("TSMC", strURL.Substring(strURL.IndexOf('/', 8), strURL.Length - strURL.IndexOf('/', 8)), strTime, this.m_strOID));
            }
        }

        /// <summary>
        /// Returns whole seconds since 1970-01-01 UTC, truncated by the int cast. A Utc-kind value
        /// is measured straight from the epoch; any other kind is first moved to UTC by subtracting
        /// the local offset.
        /// </summary>
        private int ConvertDateTimeToTimeT(System.DateTime dt)
        {
            // The epoch has Unspecified kind; DateTime.Subtract ignores Kind, so the raw tick
            // difference is taken as is.
            DateTime m_utc = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            TimeSpan timeSpan = dt.Subtract(m_utc);

            if (dt.Kind == DateTimeKind.Utc)
            {
                // Example: 1970-01-01 00:01:40 UTC gives 1,000,000,000 ticks, divided by
                // 10,000,000 ticks per second, which is 100.
                return (int)(timeSpan.Ticks / TimeSpan.TicksPerSecond);
            }

            // Example: 1970-01-01 09:00:00 local at UTC+9 spans 32,400 seconds, and subtracting
            // the 9 hour offset gives 0.
            TimeSpan offset = TimeZone.CurrentTimeZone.GetUtcOffset(dt);

            return (int)((timeSpan.Ticks - offset.Ticks) / TimeSpan.TicksPerSecond);
        }

        /// <summary>
        /// Computes HMAC-SHA256 over UTF-8 "path:time", keyed with the UTF-8 bytes of strKey, and
        /// writes it as lowercase hex. It then returns strTSM, a space, and Base64 of
        /// "sessionID:hex". With session "0" the encoded text is "0:" followed by 64 hex digits.
        /// </summary>
        private string GenerateHttpAuthorization(string strTSM, string strURL, string strTime, string strKey)
        {
            // An empty session is normalised to "0" in the field itself, not just for this token.
            // After a logout, the next signed request therefore makes the ID non-empty again, and
            // PUT and DELETE stop refusing.
            if (string.IsNullOrEmpty(this.m_strSessionID))
            {
                this.m_strSessionID = "0";
            }

            byte[] urlData = UTF8Encoding.UTF8.GetBytes(strURL + ":" + strTime);
            HMACSHA256 hMACSHA256 = new HMACSHA256(UTF8Encoding.UTF8.GetBytes(strKey));
            hMACSHA256.ComputeHash(urlData);
            // Each hash byte becomes two hex characters, so the 32-byte SHA-256 result needs a
            // capacity of 64.
            StringBuilder stringBuilder = new StringBuilder(hMACSHA256.Hash.Length << 1);
            byte[] hash = hMACSHA256.Hash;

            for (int i = 0; i < hash.Length; i++)
            {
                // The "x2" format pads with zeros and uses lowercase, so byte 0x0A becomes "0a"
                // and the hex text is always twice the hash length.
                stringBuilder.AppendFormat("{0:x2}", hash[i]);
            }

            if (hMACSHA256 != null)
            {
                hMACSHA256.Dispose();
            }

            UTF8Encoding utf8 = new UTF8Encoding();
            return strTSM + " " + System.Convert.ToBase64String(utf8.GetBytes(this.m_strSessionID + ":" + stringBuilder.ToString()));

        }

        /// <summary>
        /// Synchronous GET. On success it writes the body through the string pointer; on any
        /// failure the caller's buffer is left as it was. It returns the HTTP status, the server's
        /// error status when one was received, or HTTP_SERVER_CONN_FAIL when no response arrived.
        /// Fills resHeaderInfo only as described below.
        /// </summary>
        private unsafe HTTP_STATUS_CODE GET(string strURL, string* strResBuffer, ref Dictionary<string, string> resHeaderInfo)
        {
            HttpWebRequest webRequest;
            int iResultCode = 0;
            Stream objResponseStream = null;
            StreamReader objResponseReader = null;
            HttpWebResponse response = null;

            webRequest = (HttpWebRequest)HttpWebRequest.Create(strURL);

            webRequest.Credentials = System.Net.CredentialCache.DefaultCredentials;
            // A new CookieContainer per request means the session cookie is the only cookie sent,
            // and cookies set by the server are not kept between calls.
            webRequest.CookieContainer = new CookieContainer();

            webRequest.Method = "GET";
            // Timeout of 20000 ms (20 s) for getting the response.
            webRequest.Timeout = 20000;

            webRequest.ContentType = "application/json;charset=UTF-8";
            webRequest.Accept = "application/json";

            Cookie cookie = new Cookie(SESSION_NAME, m_strSessionID);
            // The cookie is scoped to the request URI so the container attaches it to this
            // request.
            webRequest.CookieContainer.Add(webRequest.RequestUri, cookie);

            AddAuthorizationHeader(webRequest.Headers, strURL);

            try
            {
                // GetResponse throws a WebException for error statuses such as 4xx and 5xx, so
                // only non-error statuses continue on this path.
                response = (HttpWebResponse)webRequest.GetResponse();
                objResponseStream = response.GetResponseStream();

                objResponseReader = new StreamReader(objResponseStream);

                string strResponse = objResponseReader.ReadToEnd();

                *strResBuffer = strResponse;

                // Response headers are copied only when the body is exactly "true". For each key
                // the caller put into resHeaderInfo, the header value is stored, or null if that
                // header is absent.
                if (strResponse == "true")
                {
                    if (resHeaderInfo != null && resHeaderInfo.Count > 0)
                    {
                        try
                        {
                            // Iterates a copy of the keys because assigning to the dictionary
                            // while enumerating its own Keys collection would throw.
                            foreach (string strKey in new List<string>(resHeaderInfo.Keys))
                            {
                                string sResValue = response.Headers[strKey];
                                resHeaderInfo[strKey] = sResValue;
                            }
                        }
                        catch (System.Exception e)
                        {
                            Trace.WriteLine("[EXCEPTION] WebServiceManager::GET : " + e.Message);
                        }
                    }
                }

                objResponseReader.Close();

                // A success status other than HTTP_OK, such as 201 or 204, is still returned but
                // is logged at the other log level.
                iResultCode = (int)response.StatusCode;

                if (iResultCode != (int)HTTP_STATUS_CODE.HTTP_OK)
                    LogManager.OutputDebugString(1, this, "[V2 REQUEST] GET URL(" + strURL + ")");
                else
                    LogManager.OutputDebugString(5, this, "[V2 REQUEST] GET URL(" + strURL + ")");
            }
            catch (WebException ex)
            {
                // A WebException carrying a Response means the server answered with an error
                // status. That status is returned, and its body is read only for the log.
                if (ex != null && ex.Response != null)
                {
                    iResultCode = (int)((HttpWebResponse)ex.Response).StatusCode;

                    string strResponse = new StreamReader(((HttpWebResponse)ex.Response).GetResponseStream()).ReadToEnd();
                    ex.Response.Close();

                    LogManager.OutputDebugString("[V2 EXCEPTION] GET URL(" + strURL + ") Status(" + ex.Status.ToString() + ")" + "\nResponse : " + strResponse);
                }
                else
                {
                    // No response at all, such as a refused connection, DNS failure or timeout, is
                    // reported as HTTP_SERVER_CONN_FAIL.
                    iResultCode = (int)HTTP_STATUS_CODE.HTTP_SERVER_CONN_FAIL;
                    LogManager.OutputDebugString(string.Format("[V2 EXCEPTION] GET URL({0}) WebExStatus({1})\n{2}", strURL, ex.Status, ex.ToString()));
                }
            }
            catch (Exception e)
            {
                iResultCode = (int)HTTP_STATUS_CODE.HTTP_SERVER_CONN_FAIL;
                LogManager.OutputDebugString("[V2 EXCEPTION] GET URL(" + strURL + ") " + e.Message + "\n" + e.StackTrace);
            }
            finally
            {
                if (objResponseStream != null)
                    objResponseStream.Close();
            }
            return (HTTP_STATUS_CODE)iResultCode;
        }

        /// <summary>
        /// Convenience overload that passes a null header dictionary, so no response headers are
        /// collected.
        /// </summary>
        private unsafe HTTP_STATUS_CODE GET(string strURL, string* strResBuffer)
        {
            Dictionary<string, string> temp = null;
            return GET(strURL, strResBuffer, ref temp);
        }

        /// <summary>
        /// Downloads the response body into strFileFullPath, overwriting any existing file. Only
        /// WebException is caught here, so an I/O error from File.Create or CopyTo propagates to
        /// the caller after the finally block closes the streams. A WebException without a response
        /// leaves the result at 0.
        /// </summary>
        private HTTP_STATUS_CODE GET_FILE(string strURL, string strFileFullPath)
        {
            HttpWebRequest webRequest;
            int iResultCode = 0;
            HttpWebResponse response = null;
            FileStream fileStream = null;
            Stream objResponseStream = null;

            webRequest = (HttpWebRequest)HttpWebRequest.Create(strURL);

            webRequest.Credentials = System.Net.CredentialCache.DefaultCredentials;
            webRequest.CookieContainer = new CookieContainer();

            webRequest.Method = "GET";
            webRequest.Timeout = 20000;

            // Asks for raw bytes instead of JSON, because the body is copied to disk unchanged.
            webRequest.ContentType = "application/octet-stream";
            webRequest.Accept = "application/octet-stream";

            Cookie cookie = new Cookie(SESSION_NAME, m_strSessionID);
            webRequest.CookieContainer.Add(webRequest.RequestUri, cookie);

            AddAuthorizationHeader(webRequest.Headers, strURL);

            try
            {
                response = (HttpWebResponse)webRequest.GetResponse();
                objResponseStream = response.GetResponseStream();
                // The file is created only after a response has arrived, so an error status
                // creates no file. A copy that fails partway leaves a partial file behind.
                fileStream = File.Create(strFileFullPath);
                objResponseStream.CopyTo(fileStream);
                iResultCode = (int)response.StatusCode;
                LogManager.OutputDebugString("[V2 REQUEST] GET_FILE URL(" + strURL + ") FilePath(" + strFileFullPath + ")");
            }
            catch (WebException ex)
            {
                if (ex != null && ex.Response != null)
                {
                    iResultCode = (int)((HttpWebResponse)ex.Response).StatusCode;

                    string strResponse = new StreamReader(((HttpWebResponse)ex.Response).GetResponseStream()).ReadToEnd();
                    ex.Response.Close();

                    LogManager.OutputDebugString("[V2 EXCEPTION] GET_FILE URL(" + strURL + ") " + ex.Message + "\nResponse : " + strResponse);
                }
            }
            finally
            {
                if (fileStream != null)
                {
                    fileStream.Close();
                }

                if (objResponseStream != null)
                    objResponseStream.Close();
            }

            return (HTTP_STATUS_CODE)iResultCode;
        }

        /// <summary>
        /// Synchronous POST with a JSON body. The error mapping and the rule that the buffer is
        /// written only on success are the same as in GET.
        /// </summary>
        private unsafe HTTP_STATUS_CODE POST(string strURL, string* strResBuffer, byte[] bReqBuffer)
        {
            HttpWebRequest webRequest;
            int iResultCode = 0;
            HttpWebResponse response = null;
            Stream requestStream, responseStream = null;
            StreamReader objResponseReader;

            webRequest = (HttpWebRequest)HttpWebRequest.Create(strURL);

            webRequest.Credentials = System.Net.CredentialCache.DefaultCredentials;
            webRequest.CookieContainer = new CookieContainer();

            webRequest.Method = "POST";
            webRequest.Timeout = 20000;

            webRequest.ContentType = "application/json;charset=UTF-8";
            webRequest.Accept = "application/json";

            Cookie cookie = new Cookie(SESSION_NAME, m_strSessionID);
            webRequest.CookieContainer.Add(webRequest.RequestUri, cookie);

            AddAuthorizationHeader(webRequest.Headers, strURL);

            try
            {
                // A null or empty body skips opening the request stream, so the POST is sent with
                // no content.
                if (bReqBuffer != null && bReqBuffer.Length > 0)
                {
                    requestStream = webRequest.GetRequestStream();

                    requestStream.Write(bReqBuffer, 0, bReqBuffer.Length);
                    requestStream.Close();
                }

                response = (HttpWebResponse)webRequest.GetResponse();
                responseStream = response.GetResponseStream();
                objResponseReader = new StreamReader(responseStream);

                *strResBuffer = objResponseReader.ReadToEnd();
                objResponseReader.Close();

                iResultCode = (int)response.StatusCode;

                if (iResultCode != (int)HTTP_STATUS_CODE.HTTP_OK)
                    LogManager.OutputDebugString(1, this, "[V2 REQUEST] POST URL(" + strURL + ")");
                else
                    LogManager.OutputDebugString(5, this, "[V2 REQUEST] POST URL(" + strURL + ")");
            }
            catch (WebException ex)
            {
                if (ex != null && ex.Response != null)
                {
                    iResultCode = (int)((HttpWebResponse)ex.Response).StatusCode;

                    String strResponse = new StreamReader(((HttpWebResponse)ex.Response).GetResponseStream()).ReadToEnd();
                    ex.Response.Close();

                    LogManager.OutputDebugString("[V2 EXCEPTION] POST URL(" + strURL + ") Status(" + ex.Status.ToString() + ")" + "\nResponse : " + strResponse);
                }
                else
                {
                    iResultCode = (int)HTTP_STATUS_CODE.HTTP_SERVER_CONN_FAIL;
                    LogManager.OutputDebugString(string.Format("[V2 EXCEPTION] POST URL({0}) WebExStatus({1})\n{2}", strURL, ex.Status, ex.ToString()));
                }
            }
            catch (Exception e)
            {
                iResultCode = (int)HTTP_STATUS_CODE.HTTP_SERVER_CONN_FAIL;
                LogManager.OutputDebugString("[V2 EXCEPTION] POST URL(" + strURL + ") " + e.Message + "\n" + e.StackTrace);
            }
            finally
            {
                if (responseStream != null)
                    responseStream.Close();
            }
            return (HTTP_STATUS_CODE)iResultCode;
        }

        /// <summary>
        /// Login request. Only on HTTP_OK does it replace m_strSessionID with the value
        /// ConvertLoginSession parses from the reply; later requests then carry that ID in the
        /// cookie and in the Authorization token. On failure the old session stays.
        /// </summary>
        private unsafe HTTP_STATUS_CODE POST_SESSION(string strURL, string* strResBuffer, byte[] bReqBuffer)
        {
            HTTP_STATUS_CODE result = POST(strURL, strResBuffer, bReqBuffer);

            if (result == HTTP_STATUS_CODE.HTTP_OK)
            {
                m_strSessionID = m_JsonParser.ConvertLoginSession(*strResBuffer);
            }

            return result;
        }

        /// <summary>
        /// Same flow as POST, using the PATCH method.
        /// </summary>
        private unsafe HTTP_STATUS_CODE PATCH(string strURL, string* strResBuffer, byte[] bReqBuffer)
        {
            HttpWebRequest webRequest;
            int iResultCode = 0;
            Stream requestStream, responseStream = null;
            StreamReader objResponseReader;
            HttpWebResponse response = null;

            webRequest = (HttpWebRequest)HttpWebRequest.Create(strURL);

            webRequest.Credentials = System.Net.CredentialCache.DefaultCredentials;
            webRequest.CookieContainer = new CookieContainer();

            webRequest.Method = "PATCH";
            webRequest.Timeout = 20000;

            webRequest.ContentType = "application/json;charset=UTF-8";
            webRequest.Accept = "application/json";

            Cookie cookie = new Cookie(SESSION_NAME, m_strSessionID);
            webRequest.CookieContainer.Add(webRequest.RequestUri, cookie);

            AddAuthorizationHeader(webRequest.Headers, strURL);

            try
            {
                if (bReqBuffer != null && bReqBuffer.Length > 0)
                {
                    requestStream = webRequest.GetRequestStream();

                    requestStream.Write(bReqBuffer, 0, bReqBuffer.Length);
                    requestStream.Close();
                }

                response = (HttpWebResponse)webRequest.GetResponse();
                responseStream = response.GetResponseStream();
                objResponseReader = new StreamReader(responseStream);

                *strResBuffer = objResponseReader.ReadToEnd();
                objResponseReader.Close();

                iResultCode = (int)response.StatusCode;

                if (iResultCode != (int)HTTP_STATUS_CODE.HTTP_OK)
                    LogManager.OutputDebugString(1, this, "[V2 REQUEST] PATCH URL(" + strURL + ")");
                else
                    LogManager.OutputDebugString(5, this, "[V2 REQUEST] PATCH URL(" + strURL + ")");
            }
            catch (WebException ex)
            {
                if (ex != null && ex.Response != null)
                {
                    iResultCode = (int)((HttpWebResponse)ex.Response).StatusCode;

                    String strResponse = new StreamReader(((HttpWebResponse)ex.Response).GetResponseStream()).ReadToEnd();
                    ex.Response.Close();

                    LogManager.OutputDebugString("[V2 EXCEPTION] PATCH URL(" + strURL + ") " + ex.Message + "\nResponse : " + strResponse);
                }
                else
                {
                    iResultCode = (int)HTTP_STATUS_CODE.HTTP_SERVER_CONN_FAIL;
                    LogManager.OutputDebugString(string.Format("[V2 EXCEPTION] PATCH URL({0}) WebExStatus({1})\n{2}", strURL, ex.Status, ex.ToString()));
                }
            }
            catch (Exception e)
            {
                iResultCode = (int)HTTP_STATUS_CODE.HTTP_SERVER_CONN_FAIL;
                LogManager.OutputDebugString("[V2 EXCEPTION] PATCH URL(" + strURL + ") " + e.Message + "\n" + e.StackTrace);
            }
            finally
            {
                if (responseStream != null)
                    responseStream.Close();
            }

            return (HTTP_STATUS_CODE)iResultCode;
        }

        /// <summary>
        /// Same flow as POST, using the PUT method, with a session guard in front.
        /// </summary>
        private unsafe HTTP_STATUS_CODE PUT(string strURL, string* strResBuffer, byte[] bReqBuffer)
        {
            // Returns without any network call while no session ID is held, for example right
            // after a successful logout.
            if (m_strSessionID == null || m_strSessionID.Length == 0)
            {
                return HTTP_STATUS_CODE.HTTP_BAD_REQUEST;
            }

            HttpWebRequest webRequest;
            int iResultCode = 0;
            Stream requestStream, responseStream = null;
            StreamReader objResponseReader;
            HttpWebResponse response = null;

            webRequest = (HttpWebRequest)HttpWebRequest.Create(strURL);

            webRequest.Credentials = System.Net.CredentialCache.DefaultCredentials;
            webRequest.CookieContainer = new CookieContainer();

            webRequest.Method = "PUT";
            webRequest.Timeout = 20000;

            webRequest.ContentType = "application/json;charset=UTF-8";
            webRequest.Accept = "application/json";

            Cookie cookie = new Cookie(SESSION_NAME, m_strSessionID);
            webRequest.CookieContainer.Add(webRequest.RequestUri, cookie);

            AddAuthorizationHeader(webRequest.Headers, strURL);

            try
            {
                if (bReqBuffer != null && bReqBuffer.Length > 0)
                {
                    requestStream = webRequest.GetRequestStream();

                    requestStream.Write(bReqBuffer, 0, bReqBuffer.Length);
                    requestStream.Close();
                }

                response = (HttpWebResponse)webRequest.GetResponse();
                responseStream = response.GetResponseStream();
                objResponseReader = new StreamReader(responseStream);

                *strResBuffer = objResponseReader.ReadToEnd();
                objResponseReader.Close();

                iResultCode = (int)response.StatusCode;

                if (iResultCode != (int)HTTP_STATUS_CODE.HTTP_OK)
                    LogManager.OutputDebugString(1, this, "[V2 REQUEST] PUT URL(" + strURL + ")");
                else
                    LogManager.OutputDebugString(5, this, "[V2 REQUEST] PUT URL(" + strURL + ")");
            }
            catch (WebException ex)
            {
                if (ex != null && ex.Response != null)
                {
                    iResultCode = (int)((HttpWebResponse)ex.Response).StatusCode;

                    String strResponse = new StreamReader(((HttpWebResponse)ex.Response).GetResponseStream()).ReadToEnd();
                    ex.Response.Close();

                    LogManager.OutputDebugString("[V2 EXCEPTION] PUT URL(" + strURL + ") Status(" + ex.Status.ToString() + ")" + "\nResponse : " + strResponse);
                }
                else
                {
                    iResultCode = (int)HTTP_STATUS_CODE.HTTP_SERVER_CONN_FAIL;
                    LogManager.OutputDebugString(string.Format("[V2 EXCEPTION] PUT URL({0}) WebExStatus({1})\n{2}", strURL, ex.Status, ex.ToString()));
                }
            }
            catch (Exception e)
            {
                iResultCode = (int)HTTP_STATUS_CODE.HTTP_SERVER_CONN_FAIL;
                LogManager.OutputDebugString("[V2 EXCEPTION] PUT URL(" + strURL + ") " + e.Message + "\n" + e.StackTrace);
            }
            finally
            {
                if (responseStream != null)
                    responseStream.Close();
            }

            return (HTTP_STATUS_CODE)iResultCode;
        }

        /// <summary>
        /// Sends a DELETE with no body and never reads the response body; only the status is used.
        /// It has the same session guard as PUT.
        /// </summary>
        private HTTP_STATUS_CODE DELETE(string strURL)
        {
            if (m_strSessionID == null || m_strSessionID.Length == 0)
            {
                return HTTP_STATUS_CODE.HTTP_BAD_REQUEST;
            }

            HttpWebRequest webRequest;
            int iResultCode = 0;
            Stream responseStream = null;
            HttpWebResponse response = null;

            webRequest = (HttpWebRequest)HttpWebRequest.Create(strURL);

            webRequest.Credentials = System.Net.CredentialCache.DefaultCredentials;
            webRequest.CookieContainer = new CookieContainer();

            webRequest.Method = "DELETE";
            webRequest.Timeout = 20000;

            webRequest.ContentType = "application/json;charset=UTF-8";
            webRequest.Accept = "application/json";

            Cookie cookie = new Cookie(SESSION_NAME, m_strSessionID);
            webRequest.CookieContainer.Add(webRequest.RequestUri, cookie);

            AddAuthorizationHeader(webRequest.Headers, strURL);

            try
            {
                response = (HttpWebResponse)webRequest.GetResponse();
                responseStream = response.GetResponseStream();

                iResultCode = (int)response.StatusCode;

                if (iResultCode != (int)HTTP_STATUS_CODE.HTTP_OK)
                    LogManager.OutputDebugString(1, this, "[V2 REQUEST] DELETE URL(" + strURL + ")");
                else
                    LogManager.OutputDebugString(5, this, "[V2 REQUEST] DELETE URL(" + strURL + ")");

                // Contains is case-sensitive, so only a path with "/V1/Session" in exactly this
                // case clears the session; "/v3/..." deletions leave it alone.
                if (iResultCode == (int)HTTP_STATUS_CODE.HTTP_OK && strURL.Contains("/V1/Session"))
                {
                    m_strSessionID = "";
                }
            }
            catch (WebException ex)
            {
                if (ex != null && ex.Response != null)
                {
                    iResultCode = (int)((HttpWebResponse)ex.Response).StatusCode;

                    String strResponse = new StreamReader(((HttpWebResponse)ex.Response).GetResponseStream()).ReadToEnd();
                    ex.Response.Close();

                    LogManager.OutputDebugString("[V2 EXCEPTION] DELETE URL(" + strURL + ") Status(" + ex.Status.ToString() + ")" + "\nResponse : " + strResponse);
                }
                else
                {
                    iResultCode = (int)HTTP_STATUS_CODE.HTTP_SERVER_CONN_FAIL;
                    LogManager.OutputDebugString(string.Format("[V2 EXCEPTION] DELETE URL({0}) WebExStatus({1})\n{2}", strURL, ex.Status, ex.ToString()));
                }
            }
            catch (Exception e)
            {
                iResultCode = (int)HTTP_STATUS_CODE.HTTP_SERVER_CONN_FAIL;
                LogManager.OutputDebugString("[V2 EXCEPTION] DELETE URL(" + strURL + ") " + e.Message + "\n" + e.StackTrace);
            }
            finally
            {
                if (responseStream != null)
                    responseStream.Close();
            }

            return (HTTP_STATUS_CODE)iResultCode;
        }

        /// <summary>
        /// Fire-and-forget POST. The body is written synchronously, BeginGetResponse starts the
        /// response, and the method returns OK with "OK" in the buffer before the server replies.
        /// The real status is only logged, later, by ResponseCallback. bReqBuffer must not be null,
        /// since its Length is read before the try. Errors raised while sending, such as a refused
        /// connection, are reported synchronously.
        /// </summary>
        private unsafe int AsyncPOST(string strURL, string* strResBuffer, byte[] bReqBuffer, bool bResend)
        {
            CommonLib.RES_CODE resCode = CommonLib.RES_CODE.OK;
            HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(strURL);
            HttpWebResponse objResponse = null;
            Stream requestStream = null,
                    responseStream = null;

            webRequest.Credentials = System.Net.CredentialCache.DefaultCredentials;
            // ContentLength must be set before GetRequestStream and must equal the number of bytes
            // written.
            webRequest.ContentLength = bReqBuffer.Length;
            webRequest.ContentType = "application/json;charset=UTF-8";
            webRequest.Method = "POST";

            // No cookie is attached here, so the session reaches the server only through the
            // Authorization token, and only when an OID is set.
            AddAuthorizationHeader(webRequest.Headers, strURL);

            try
            {
                if (bReqBuffer.Length > 0)
                {
                    requestStream = webRequest.GetRequestStream();
                    requestStream.Write(bReqBuffer, 0, bReqBuffer.Length);
                    requestStream.Close();
                }

                // The body is decoded back to text so ResponseCallback can queue it in
                // authorityFailEventList if it is rejected.
                string sRequestJson = Encoding.UTF8.GetString(bReqBuffer, 0, bReqBuffer.Length);

                AsyncRequest state = new AsyncRequest(webRequest, sRequestJson, bResend);

                // The wait fires once (executeOnlyOnce is true), either when the response
                // completes or after 20000 ms. The timeout callback gets the bare request as its
                // state, while ResponseCallback gets the AsyncRequest wrapper.
                ThreadPool.RegisterWaitForSingleObject(webRequest.BeginGetResponse(new AsyncCallback(ResponseCallback), state).AsyncWaitHandle, new WaitOrTimerCallback(TimeoutCallback), webRequest, 20000, true);

                *strResBuffer = "OK";

                if (responseStream != null)
                {
                    responseStream.Close();
                }
            }
            catch (WebException ex)
            {
                if (objResponse != null)
                {
                    objResponse.Close();
                }
                if (responseStream != null)
                {
                    responseStream.Close();
                }

                if (ex.Response != null)
                {
                    HttpWebResponse httpResponse = (HttpWebResponse)ex.Response;

                    // A 401 or a 601 status during the send maps to SESSION_IS_NOT_LENGTH; every
                    // other WebException maps to SERVER_CONN_ERROR.
                    if (httpResponse.StatusCode == HttpStatusCode.Unauthorized ||
                        httpResponse.StatusCode == (HttpStatusCode)601)
                    {
                        LogManager.OutputDebugString(1, this, string.Format("[EXCEPTION] AsyncPOST : URL({0}), {1} ", strURL, ex.Message));
                        return (int)CommonLib.RES_CODE.SESSION_IS_NOT_LENGTH;
                    }
                }

                LogManager.OutputDebugString(1, this, string.Format("[EXCEPTION] AsyncPOST : URL({0}), {1} ", strURL, ex.Message));
                return (int)CommonLib.RES_CODE.SERVER_CONN_ERROR;
            }
            catch (System.Exception e)
            {
                if (objResponse != null)
                {
                    objResponse.Close();
                }
                if (responseStream != null)
                {
                    responseStream.Close();
                }
                LogManager.OutputDebugString(1, this, string.Format("[EXCEPTION] AsyncPOST : URL({0}), {1}\n{2}", strURL, e.Message, e.StackTrace));
                return (int)CommonLib.RES_CODE.SERVER_CONN_ERROR;
            }

            if ((*strResBuffer).Length == 0)
            {
                LogManager.OutputDebugString(1, this, string.Format("[EXCEPTION] AsyncPOST : URL({0}) Result Length = 0 ", strURL));
                return (int)CommonLib.RES_CODE.SERVER_CONN_ERROR;
            }

            return (int)resCode;
        }

        /// <summary>
        /// Heartbeat version of AsyncPOST. It passes the request itself as the callback state, and
        /// its callbacks update m_nHeartBeatFailCnt instead of queuing the body.
        /// </summary>
        private unsafe int AsyncPOST_Heartbeat(string strURL, string* strResBuffer, byte[] bReqBuffer)
        {
            CommonLib.RES_CODE resCode = CommonLib.RES_CODE.OK;
            HttpWebRequest webRequest = (HttpWebRequest)HttpWebRequest.Create(strURL);
            HttpWebResponse objResponse = null;
            Stream requestStream = null,
                    responseStream = null;

            webRequest.Credentials = System.Net.CredentialCache.DefaultCredentials;
            webRequest.ContentLength = bReqBuffer.Length;
            webRequest.ContentType = "application/json;charset=UTF-8";
            webRequest.Method = "POST";

            AddAuthorizationHeader(webRequest.Headers, strURL);

            try
            {
                if (bReqBuffer.Length > 0)
                {
                    requestStream = webRequest.GetRequestStream();
                    requestStream.Write(bReqBuffer, 0, bReqBuffer.Length);
                    requestStream.Close();
                }

                    // The same 20000 ms one-shot wait as AsyncPOST, wired to the heartbeat
                    // callbacks.
                    ThreadPool.RegisterWaitForSingleObject(webRequest.BeginGetResponse(new AsyncCallback(ResponseCallback_Heartbeat), webRequest).AsyncWaitHandle, new WaitOrTimerCallback(TimeoutCallback_Heartbeat), webRequest, 20000, true);

                *strResBuffer = "OK";

                if (responseStream != null)
                {
                    responseStream.Close();
                }
            }
            catch (WebException ex)
            {
                if (objResponse != null)
                {
                    objResponse.Close();
                }
                if (responseStream != null)
                {
                    responseStream.Close();
                }

                if (ex.Response != null)
                {
                    HttpWebResponse httpResponse = (HttpWebResponse)ex.Response;

                    if (httpResponse.StatusCode == HttpStatusCode.Unauthorized ||
                        httpResponse.StatusCode == (HttpStatusCode)601)
                    {
                        LogManager.OutputDebugString(1, this, string.Format("[EXCEPTION] AsyncPOST_Heartbeat : URL({0}), {1} ", strURL, ex.Message));
                        return (int)CommonLib.RES_CODE.SESSION_IS_NOT_LENGTH;
                    }
                }

                LogManager.OutputDebugString(1, this, string.Format("[EXCEPTION] AsyncPOST_Heartbeat : URL({0}), {1} ", strURL, ex.Message));
                return (int)CommonLib.RES_CODE.SERVER_CONN_ERROR;
            }
            catch (System.Exception e)
            {
                if (objResponse != null)
                {
                    objResponse.Close();
                }
                if (responseStream != null)
                {
                    responseStream.Close();
                }
                LogManager.OutputDebugString(1, this, string.Format("[EXCEPTION] AsyncPOST_Heartbeat : URL({0}), {1}\n{2}", strURL, e.Message, e.StackTrace));
                return (int)CommonLib.RES_CODE.SERVER_CONN_ERROR;
            }

            if ((*strResBuffer).Length == 0)
            {
                LogManager.OutputDebugString(1, this, string.Format("[EXCEPTION] AsyncPOST_Heartbeat : URL({0}) Result Length = 0 ", strURL));
                return (int)CommonLib.RES_CODE.SERVER_CONN_ERROR;
            }

            return (int)resCode;
        }


        /// <summary>
        /// Runs on a thread-pool thread when an AsyncPOST response completes or is aborted. It only
        /// logs the result; the only state it changes is authorityFailEventList.
        /// </summary>
        private void ResponseCallback(IAsyncResult asynchronousResult)
        {
            HttpWebRequest webRequest = null;
            unsafe
            {
                AsyncRequest state = (AsyncRequest)asynchronousResult.AsyncState;
                webRequest = state.webRequest;

                HttpWebResponse objResponse = null;

                try
                {
                    // EndGetResponse throws a WebException for error statuses and for requests
                    // aborted by TimeoutCallback, so failures arrive in the catch below.
                    objResponse = (HttpWebResponse)webRequest.EndGetResponse(asynchronousResult);

                    if (objResponse.StatusCode == HttpStatusCode.OK)
                        LogManager.OutputDebugString(6, this, string.Format("[V2 RESPONSE] AsycPOST ResponseCallback URL({0}) ResCode({1})", webRequest.RequestUri, objResponse.StatusCode));
                    else
                        LogManager.OutputDebugString(1, this, string.Format("[V2 RESPONSE] AsycPOST ResponseCallback URL({0}) ResCode({1})", webRequest.RequestUri, objResponse.StatusCode));
                }
                catch (WebException ex)
                {
                    // Only a 401 on a request sent with resend set is queued. A 601, or a 401
                    // without resend, is just logged.
                    if (ex.Response != null && ((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.Unauthorized && state.resend)
                    {
                        Monitor.Enter(authorityFailEventList);

                        authorityFailEventList.Add(state.requestJson);

                        Monitor.Exit(authorityFailEventList);
                    }
                    // Closing the error response releases its connection back to the pool.
                    if (ex.Response != null)
                        ex.Response.Close();

                    LogManager.OutputDebugString(1, this, string.Format("[WEB_EXCEPTION] WebServiceManager::ResponseCallback ReqURL[{0}] Msg => {1}", webRequest.RequestUri, ex.Message));
                }
                catch (System.Exception e)
                {
                    LogManager.OutputDebugString(1, this, string.Format("[EXCEPTION] WebServiceManager::ResponseCallback ReqURL[{0}] Msg => {1}", webRequest.RequestUri, e.Message));
                }
                finally
                {
                    if (objResponse != null)
                    {
                        objResponse.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when a heartbeat response completes or is aborted. It keeps
        /// the consecutive-failure count and tells SmClientMan when the server looks lost.
        /// </summary>
        private void ResponseCallback_Heartbeat(IAsyncResult asynchronousResult)
        {
            HttpWebRequest webRequest = null;
            unsafe
            {
                webRequest = (HttpWebRequest)asynchronousResult.AsyncState;

                HttpWebResponse objResponse = null;

                try
                {
                    objResponse = (HttpWebResponse)webRequest.EndGetResponse(asynchronousResult);

                    if (objResponse.StatusCode == HttpStatusCode.OK)
                        LogManager.OutputDebugString(6, this, string.Format("[V2 RESPONSE] AsycPOST ResponseCallback_Heartbeat URL({0}) ResCode({1})", webRequest.RequestUri, objResponse.StatusCode));
                    else
                        LogManager.OutputDebugString(1, this, string.Format("[V2 RESPONSE] AsycPOST ResponseCallback_Heartbeat URL({0}) ResCode({1})", webRequest.RequestUri, objResponse.StatusCode));

                    // Any response returned without an exception, whatever its success status,
                    // ends the failure streak.
                    m_nHeartBeatFailCnt = 0;
                }
                catch (WebException ex)
                {
                    LogManager.OutputDebugString(1, this, string.Format("[WEB_EXCEPTION] WebServiceManager::ResponseCallback_Heartbeat ReqURL[{0}] Msg => {1}", webRequest.RequestUri, ex.Message));

                    // A WebException with no Response, such as after TimeoutCallback_Heartbeat
                    // aborted the request, is neither counted nor reported here, so a timeout is
                    // counted only once.
                    if (ex.Response != null)
                    {
                        HttpWebResponse httpResponse = (HttpWebResponse)ex.Response;

                        if (httpResponse.StatusCode != HttpStatusCode.Unauthorized &&
                            httpResponse.StatusCode != (HttpStatusCode)601)
                        {
                            // Pre-increment then compare: the sixth consecutive failure takes the
                            // count from 5 to 6 and triggers the notification.
                            if (++m_nHeartBeatFailCnt > 5)
                            {
                                LogManager.OutputDebugString(1, this, string.Format("[ERROR] WebServiceManager::ResponseCallback_Heartbeat : MGMT Resource Send Heartbeat count is 5 times - it will start ConnectMGMTThread"));

                                var smClientMan = m_SmClientMan;
                                if (smClientMan != null)
                                {
                                    smClientMan.NotifyMGMTDisconnect(1);
                                }
                                else
                                {
                                    LogManager.OutputDebugString(1, this, string.Format("[ERROR] WebServiceManager::ResponseCallback_Heartbeat m_SmClientMan is null"));
                                }
                            }
                        }
                        else
                        {
                            // A 401 or 601 status notifies SmClientMan at once, without touching
                            // the counter.
                            var smClientMan = m_SmClientMan;
                            if (smClientMan != null)
                            {
                                smClientMan.NotifyMGMTDisconnect(1);
                            }
                            else
                            {
                                LogManager.OutputDebugString(1, this, string.Format("[ERROR] WebServiceManager::ResponseCallback_Heartbeat m_SmClientMan is null"));
                            }
                        }
                        // Closes the error response so its connection is released.
                        httpResponse.Close();
                    }
                }
                catch (System.Exception e)
                {
                    LogManager.OutputDebugString(1, this, string.Format("[EXCEPTION] WebServiceManager::ResponseCallback_Heartbeat ReqURL[{0}] Msg => {1}", webRequest.RequestUri, e.Message));
                }
                finally
                {
                    if (objResponse != null)
                    {
                        objResponse.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Wait callback for AsyncPOST. timeOut is true only when 20000 ms pass before the response
        /// handle is signalled. Abort then makes the pending BeginGetResponse complete, and
        /// ResponseCallback sees the resulting WebException.
        /// </summary>
        private void TimeoutCallback(object state, bool timeOut)
        {
            if (timeOut)
            {
                //Get the original HttpWebRequest object.
                HttpWebRequest req = (HttpWebRequest)state;

                if (req != null)
                {
                    req.Abort();

                    LogManager.OutputDebugString("Event Send Timeout", SUB_LOG_TYPE.SUB_LOG_ERROR);
                }
            }
        }

        /// <summary>
        /// Heartbeat timeout handler. It aborts the request and counts the timeout, so six timeouts
        /// in a row with no successful response in between raise the count to 6 and notify
        /// SmClientMan.
        /// </summary>
        private void TimeoutCallback_Heartbeat(object state, bool timeOut)
        {
            if (timeOut)
            {
                //Get the original HttpWebRequest object.
                HttpWebRequest req = (HttpWebRequest)state;

                if (req != null)
                {
                    req.Abort();

                    // Counted here because ResponseCallback_Heartbeat ignores the aborted
                    // request's response-less WebException.
                    m_nHeartBeatFailCnt++;

                    LogManager.OutputDebugString(1, this, string.Format("[ERROR] WebServiceManager::TimeoutCallback_Heartbeat : Timeout / Count : {0}", m_nHeartBeatFailCnt));

                    if (m_nHeartBeatFailCnt > 5)
                    {
                        LogManager.OutputDebugString(1, this, string.Format("[ERROR] WebServiceManager::TimeoutCallback_Heartbeat : MGMT Resource Send Heartbeat count is 5 times - it will start ConnectMGMTThread"));

                        var smClientMan = m_SmClientMan;
                        if (smClientMan != null)
                        {
                            smClientMan.NotifyMGMTDisconnect(1);
                        }
                        else
                        {
                            LogManager.OutputDebugString(1, this, string.Format("[ERROR] WebServiceManager::TimeoutCallback_Heartbeat m_SmClientMan is null"));
                        }
                    }
                }
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Stores the plain address and port and the owner for heartbeat notifications, and starts
        /// with an empty resend queue and a zero failure count.
        /// </summary>
        public WebServiceManager(string strIp, uint nPort, SmClientMan smClientMan)
        {
            m_strAddress = strIp;
            m_nPort = nPort;

            authorityFailEventList = new List<string>();

            m_SmClientMan = smClientMan;
            m_nHeartBeatFailCnt = 0;
        }


        public void Release()
        {
        }

        /// <summary>
        /// Changes only URLs built by later calls; requests already created keep their old target.
        /// </summary>
        public void SetWebServerInfo(string strServerAddress, uint nServerPort)
        {
            m_strAddress = strServerAddress;
            m_nPort = nServerPort;
        }

        /// <summary>
        /// Logs out by sending DELETE to /V1/Session. On HTTP_OK that DELETE clears the session ID.
        /// Returns OK on HTTP_OK and SERVER_CONN_ERROR for any other status.
        /// </summary>
        public int ServiceLogOutRequest()
        {
            uint iHttpPort;
            if (m_bUseSSL)
                iHttpPort = m_nSSLPort;
            else
                iHttpPort = m_nPort;

            string strURL = m_strHttp + m_strAddress + ":" + iHttpPort + "/V1/Session";

            // The OID is cleared before sending, so the logout request carries no Authorization or
            // x-ssm-date header, only the session cookie. The OID stays cleared even if the logout
            // fails.
            m_strOID = "";

            HTTP_STATUS_CODE httpRes = DELETE(strURL);

            if (httpRes == HTTP_STATUS_CODE.HTTP_OK)
            {
                LogManager.OutputDebugString(1, this, string.Format("[INFO] ServiceLogOutRequest OK : URL({0})", strURL));
                return (int)CommonLib.RES_CODE.OK;
            }

            LogManager.OutputDebugString(1, this, string.Format("[ERROR] ServiceLogOutRequest Fail : URL({0}) HttpRes({1})", strURL, httpRes));
            return (int)CommonLib.RES_CODE.SERVER_CONN_ERROR;
        }

        /// <summary>
        /// Downloads the server certificate into path. Any existing file is deleted first, so after
        /// an error status no old certificate remains there.
        /// </summary>
        public int DownloadSSLCertificationFile(string path)
        {
            uint iHttpPort;
            if (m_bUseSSL)
                iHttpPort = m_nSSLPort;
            else
                iHttpPort = m_nPort;
            string strURL = m_strHttp + m_strAddress + ":" + iHttpPort + "/V1/Domain/certificate";

            if (File.Exists(path) == true)
            {
                File.Delete(path);
            }

            HTTP_STATUS_CODE httpRes = GET_FILE(strURL, path);

            if (httpRes == HTTP_STATUS_CODE.HTTP_OK)
            {
                LogManager.OutputDebugString(1, this, string.Format("[INFO] DownloadSSLCertificationFile OK : URL({0}) Path({1})", strURL, path));
                return (int)CommonLib.RES_CODE.OK;
            }

            LogManager.OutputDebugString(1, this, string.Format("[ERROR] DownloadSSLCertificationFile Fail : URL({0}) Path({1}) HttpRes({2})", strURL, path, httpRes));
            return (int)CommonLib.RES_CODE.SERVER_CONN_ERROR;
        }

        /// <summary>
        /// Downloads file number nIndex into a "Talk" folder relative to the current directory. For
        /// example, index 7 and name "a.txt" request ".../v1/system/filedownload/7" and save to
        /// Talk\a.txt. If that folder does not exist, File.Create's exception propagates out of
        /// GET_FILE.
        /// </summary>
        public int DownloadTalkFile(uint nIndex, string uniqueFileName)
        {
            uint iHttpPort;
            if (m_bUseSSL)
                iHttpPort = m_nSSLPort;
            else
                iHttpPort = m_nPort;
            string strURL = m_strHttp + m_strAddress + ":" + iHttpPort + "/v1/system/filedownload/" + nIndex;
            uniqueFileName = Path.Combine("Talk", uniqueFileName);
            if (File.Exists(uniqueFileName) == true)
            {
                File.Delete(uniqueFileName);
            }

            HTTP_STATUS_CODE httpRes = GET_FILE(strURL, uniqueFileName);

            if (httpRes == HTTP_STATUS_CODE.HTTP_OK)
            {
                LogManager.OutputDebugString(1, this, string.Format("[INFO] DownloadTalkFile OK : URL({0}) Path({1})", strURL, uniqueFileName));
                return (int)CommonLib.RES_CODE.OK;
            }

            LogManager.OutputDebugString(1, this, string.Format("[ERROR] DownloadTalkFile Fail : URL({0}) Path({1}) HttpRes({2})", strURL, uniqueFileName, httpRes));
            return (int)CommonLib.RES_CODE.SERVER_CONN_ERROR;
        }

        /// <summary>
        /// Deletes a component on the server. An empty Guid returns INVALID_UID without sending
        /// anything. Any status other than HTTP_OK, including another 2xx code, becomes
        /// SERVER_CONN_ERROR.
        /// </summary>
        public int DeleteComponent(CommonLib.Channels.BaseComponent component)
        {
            if (component.Uuid != Guid.Empty)
            {
                uint iHttpPort;
                if (m_bUseSSL)
                    iHttpPort = m_nSSLPort;
                else
                    iHttpPort = m_nPort;

                string strURL;
                // Server channels and all other channel types live under different v3 collections,
                // so the URL path depends on ChannelType.
                if (component.ChannelType == CommonLib.Channels.CHANNEL_TYPE.Server)
                {
                    //프로토콜 서버 삭제
                    strURL = m_strHttp + m_strAddress + ":" + iHttpPort + "/v3/servers/" + component.Uuid.ToString();
                }
                else
                {
                    //프로토콜 객체 삭제
                    strURL = m_strHttp + m_strAddress + ":" + iHttpPort + "/v3/components/" + component.Uuid.ToString();
                }
                HTTP_STATUS_CODE httpRes = DELETE(strURL);
                if (httpRes != HTTP_STATUS_CODE.HTTP_OK)
                {

                    LogManager.OutputDebugString(1, this, string.Format("[ERROR] DeleteComponent Fail : URL({0}) HttpRes({1})", strURL, httpRes));
                    return (int)CommonLib.RES_CODE.SERVER_CONN_ERROR;
                }

                return (int)CommonLib.RES_CODE.OK;
            }

            return (int)CommonLib.RES_CODE.INVALID_UID;
        }



        public bool AcceptAllCertifications(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certification, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return true;
        }

        #endregion


        /// <summary>
        /// Standard dispose pattern: runs the managed cleanup path, then tells the GC that no
        /// finalizer call is needed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the managed path (b true) does any work; with b false the method does nothing.
        /// </summary>
        protected virtual void Dispose(bool b)
        {
            if (b)
            {
                this.DisposeManaged();
                return;
            }
        }

        private void DisposeManaged()
        {
        }
    }
}
