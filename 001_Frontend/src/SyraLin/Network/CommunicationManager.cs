/*
 * Reports Android network connectivity and whether the active network is metered, and sends HTTP
 * requests with up to three attempts. SendRequest moves the work to a thread-pool worker, which
 * reads Frontend.Version.UseOldVersion and then either runs its own loop or calls
 * SendRequestOldVersion. The two loops differ only in whether connections are kept alive. Both use
 * ReadResponseBody to collect and length-check the body. Both hand the result, or the last
 * exception, to the callback through ExecuteOnAppThread rather than on the worker.
 */
using System;
using System.Net;
using System.IO;
using System.Threading;

namespace SyraLin.Network
{
    public static class CommunicationManager
    {
        /// <summary>
        /// On success data holds the whole body and the exception is null. On failure data is null
        /// and the exception is the last one caught. If every attempt ends with a non-OK status and
        /// nothing is thrown, both arguments are null.
        /// </summary>
        public delegate void ResponseDelegate(byte[] data, Exception eror);

        /// <summary>
        /// Runs synchronously on the calling thread and passes true only when there is an active
        /// network that is both available and connected. The callback is skipped when it is null.
        /// </summary>
        [SyraLin.Base.MergerForceUpdate]
        public static void CheckNetworkConnection(string host, Action<bool> callback)
        {
            // Checks if there is a network connection
            var connectivityManager = (Android.Net.ConnectivityManager)SyraLin.Application.Application.GetMainActivity().GetSystemService(Android.Content.Context.ConnectivityService);
            Android.Net.NetworkInfo activeNetworkInfo = connectivityManager.ActiveNetworkInfo;
            bool retValue = (activeNetworkInfo != null && activeNetworkInfo.IsAvailable && activeNetworkInfo.IsConnected);
            if (callback != null) callback(retValue);
        }

        /// <summary>
        /// On JellyBeanMr2 (API 18) and later the answer comes straight from the system. On older
        /// devices, a connected network other than Wi-Fi or Ethernet counts as metered, and having
        /// no usable network counts as not metered.
        /// </summary>
        [SyraLin.Base.MergerForceUpdate]
        internal static bool IsMetered()
        {
            // Test if network is not metered (we may prevent unexpected data usage)
            var connectivityManager = (Android.Net.ConnectivityManager)SyraLin.Application.Application.GetMainActivity().GetSystemService(Android.Content.Context.ConnectivityService);
            
#pragma warning disable 618
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.JellyBeanMr2) return connectivityManager.IsActiveNetworkMetered;
#pragma warning restore 618

            Android.Net.NetworkInfo activeNetworkInfo = connectivityManager.ActiveNetworkInfo;
            if (activeNetworkInfo == null || !activeNetworkInfo.IsAvailable || !activeNetworkInfo.IsConnected) return false; // error => not metered (pretty strange, we may add assert here)            
            return activeNetworkInfo.Type != Android.Net.ConnectivityType.Wifi && activeNetworkInfo.Type != Android.Net.ConnectivityType.Ethernet;
        }

        public static void SendRequest(string url, byte[] payload, ResponseDelegate callback)
        {
            // The caller's execution context is not captured, and SendRequest returns before any
            // network work starts.
            ThreadPool.UnsafeQueueUserWorkItem(o =>
            {
                // The flag is read inside the worker each time a request runs, not when
                // SendRequest is called.
                if (Frontend.Version.UseOldVersion)
                {
                    SendRequestOldVersion(url, payload, callback);
                    return;
                }

                Exception lastException = null;

                // There is no delay between attempts. An exception, or a response whose status is
                // not OK, moves straight on to the next attempt.
                for (int attempt = 0; attempt < 3; attempt++)
                {
                    try
                    {
                        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                        // A null payload sends a GET with length 0. Any array, even an empty one,
                        // sends a POST with its length as Content-Length.
                        request.Method = (payload == null) ? "GET" : "POST";
                        // The 10-second limit applies both to getting the response and to each
                        // read or write. Keep-alive is off, so each attempt opens a new
                        // connection.
                        request.Timeout = 10 * 1000;
                        ((HttpWebRequest)request).ReadWriteTimeout = request.Timeout;
                        ((HttpWebRequest)request).KeepAlive = false;
                        // NoCacheNoStore makes every attempt go to the server instead of any local
                        // HTTP cache.
                        request.CachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore);
                        request.ContentLength = (payload == null) ? 0 : payload.Length;

                        if (payload != null)
                        {
                            // The body is written and its stream closed before GetResponse, which
                            // sends the request.
                            using (Stream requestStream = request.GetRequestStream()) requestStream.Write(payload, 0, payload.Length);
                        }

                        using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                        {
                            // Only status 200 is accepted. Any other status ends this attempt
                            // without an exception.
                            if (response.StatusCode == HttpStatusCode.OK)
                            {
                                using (Stream dataStream = response.GetResponseStream())
                                {
                                    // A body shorter or longer than its Content-Length throws here
                                    // and is caught below as a failed attempt.
                                    var result = ReadResponseBody(dataStream, response.ContentLength);
                                    // The return ends the worker, so the remaining attempts are
                                    // skipped and the failure callback below never runs.
                                    SyraLin.Application.Application.Current.ExecuteOnAppThread(() => { if (callback != null) callback(result, null); });
                                    return;
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Only the most recent exception is kept. Errors from earlier attempts are
                        // overwritten.
                        lastException = e;
                    }
                }
                // This is reached only after all three attempts have failed.
                SyraLin.Application.Application.Current.ExecuteOnAppThread(() => { if (callback != null) callback(null, lastException); });
            }, null);
        }

        /// <summary>
        /// Reads in 8 KB chunks until Read returns 0. A ContentLength of -1 means the length is
        /// unknown, so the check is skipped. For example, with Content-Length 1000 and only 900
        /// bytes received, it throws IOException.
        /// </summary>
        private static byte[] ReadResponseBody(Stream dataStream, long expectedLength)
        {
            using (var buffer = new MemoryStream())
            {
                var chunk = new byte[8 * 1024];
                int bytes;
                while ((bytes = dataStream.Read(chunk, 0, chunk.Length)) > 0) buffer.Write(chunk, 0, bytes);
                if (expectedLength >= 0 && buffer.Length != expectedLength) throw new IOException("Response body length does not match Content-Length.");
                return buffer.ToArray();
            }
        }

        /// <summary>
        /// Same flow as the loop in SendRequest, but keep-alive is on. It runs on the thread that
        /// calls it, which here is the worker from SendRequest.
        /// </summary>
        private static void SendRequestOldVersion(string url, byte[] payload, ResponseDelegate callback)
        {
            Exception lastException = null;

            for (int attempt = 0; attempt < 3; attempt++)
            {
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                    request.Method = (payload == null) ? "GET" : "POST";
                    request.Timeout = 10 * 1000;
                    ((HttpWebRequest)request).ReadWriteTimeout = request.Timeout;
                    ((HttpWebRequest)request).KeepAlive = true;
                    request.CachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore);
                    request.ContentLength = (payload == null) ? 0 : payload.Length;

                    if (payload != null)
                    {
                        using (Stream requestStream = request.GetRequestStream()) requestStream.Write(payload, 0, payload.Length);
                    }
                    
                    using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                    {
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            using (Stream dataStream = response.GetResponseStream())
                            {
                                var result = ReadResponseBody(dataStream, response.ContentLength);
                                SyraLin.Application.Application.Current.ExecuteOnAppThread(() => { if (callback != null) callback(result, null); });
                                return;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    lastException = e;
                }
            }
            SyraLin.Application.Application.Current.ExecuteOnAppThread(() => { if (callback != null) callback(null, lastException); });
        }
    }
}
