/*
 * Performs synchronous HTTP requests with HttpWebRequest and returns the response body as text or
 * bytes. NewRequest creates every request with gzip and deflate decompression enabled. Bodies are
 * copied into memory in 8 KB chunks, and anything over 1 MB becomes an empty result. The GET
 * overloads can pass a timeout, where TimeSpan.Zero keeps the request's defaults. POST and PUT
 * send the given bytes as form-urlencoded content and, on an HTTP error status, return the error
 * response's body.
 */
using System;
using System.IO;
using System.Net;

namespace Talvifen.IdentityGuard.Shared.Utils
{
    public class WebUtils
    {
        #region Public methods

        public string Get(Uri uri)
        {
            return GetHeadDeleteOptions(uri, "GET", TimeSpan.Zero);
        }

        public string Get(Uri uri, TimeSpan timeout)
        {
            return GetHeadDeleteOptions(uri, "GET", timeout);
        }
        public byte[] GetBytes(Uri uri, TimeSpan timeout)
        {
            return GetHeadDeleteOptionsBytes(uri, "GET", timeout);
        }

        public byte[] GetBytes(Uri uri)
        {
            return GetHeadDeleteOptionsBytes(uri, "GET", TimeSpan.Zero);
        }

        public string Head(Uri uri)
        {
            return GetHeadDeleteOptions(uri, "HEAD", TimeSpan.Zero);
        }

        public string Delete(Uri uri)
        {
            return GetHeadDeleteOptions(uri, "DELETE", TimeSpan.Zero);
        }

        public string Options(Uri uri)
        {
            return GetHeadDeleteOptions(uri, "OPTIONS", TimeSpan.Zero);
        }

        public string Post(Uri uri, byte[] content)
        {
            return PostPut(uri, "POST", content);
        }

        public string Put(Uri uri, byte[] content)
        {
            return PostPut(uri, "PUT", content);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// The body must be written and its stream closed before GetResponse sends the request. An
        /// error status raises WebException, which is caught below, so the caller gets the error
        /// body, or null when there is no HTTP response.
        /// </summary>
        private static string PostPut(Uri uri, string method, byte[] content)
        {
            var request = NewRequest(uri, method);

            request.ContentType = "application/x-www-form-urlencoded";

            string responseString;

            try
            {
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(content, 0, content.Length);
                    stream.Close();
                    using (var response = request.GetResponse())
                    {
                        using (var reader = new StreamReader(response.GetResponseStream()))
                        {
                            responseString = reader.ReadToEnd();
                            return responseString;
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                responseString = HandleWebException(ex);
            }

            return responseString;
        }

        private static string GetHeadDeleteOptions(Uri uri, string method, TimeSpan timeout)
        {
            var request = NewRequest(uri, method);

            // A timeout of 30 seconds sets both the response timeout and the stream read/write
            // timeout to 30000 ms.
            if (timeout != TimeSpan.Zero)
            {
                request.ReadWriteTimeout = (int) timeout.TotalMilliseconds;
                request.Timeout = (int) timeout.TotalMilliseconds;
            }

            var response = request.GetResponse();

            string responseString;
            try
            {
                using (var responseStream = response.GetResponseStream())
                {
                    responseString = ReadStream(responseStream);
                }
            }
            catch (WebException ex)
            {
                responseString = HandleWebException(ex);
            }

            return responseString;
        }
        private static byte[] GetHeadDeleteOptionsBytes(Uri uri, string method, TimeSpan timeout)
        {
            var request = NewRequest(uri, method);

            if (timeout != TimeSpan.Zero)
            {
                request.ReadWriteTimeout = (int)timeout.TotalMilliseconds;
                request.Timeout = (int)timeout.TotalMilliseconds;
            }

            var response = request.GetResponse();


            using (var responseStream = response.GetResponseStream())
            {
                return ReadStreamBytes(responseStream);
            }
        }

        /// <summary>
        /// Returns null when the exception carries no HTTP response, as with a failed name lookup
        /// or a timeout.
        /// </summary>
        private static string HandleWebException(WebException ex)
        {
            string responseString = null;
            if (ex.Response != null && ex.Response is HttpWebResponse)
            {
                responseString = ReadStream(ex.Response.GetResponseStream());
            }
            return responseString;}

        /// <summary>
        /// The cast throws InvalidCastException when WebRequest.Create returns a non-HTTP request,
        /// for example for a file URI.
        /// </summary>
        private static HttpWebRequest NewRequest(Uri uri, string method)
        {
            var request = (HttpWebRequest)WebRequest.Create(uri);
            request.Method = method;
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            return request;
        }

        /// <summary>
        /// Decoding uses a byte-order mark when present and UTF-8 otherwise, so an oversized body
        /// read as empty bytes becomes an empty string.
        /// </summary>
        private static string ReadStream(Stream dataStream)
        {
            using (var tmpStream = new MemoryStream(ReadStreamBytes(dataStream), false))
            {
                using (var reader = new StreamReader(tmpStream, true))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        private static byte[] ReadStreamBytes(Stream dataStream)
        {
            var buff = new byte[8192];
            using (var tmpStream = new MemoryStream())
            {
                int bytesRead;
                while ((bytesRead = dataStream.Read(buff, 0, buff.Length)) > 0)
                {
                    tmpStream.Write(buff, 0, bytesRead);
                    tmpStream.Flush();
                    // The limit is checked after each chunk: a body of exactly 1,048,576 bytes is
                    // returned, but once the total passes that, the whole result is an empty array
                    // rather than a truncated one.
                    if (tmpStream.Length > 1024*1024)
                    {
                        return new byte[0];
                    }
                }

                return tmpStream.ToArray();
            }
        }

        #endregion
    }
}
