// Stand-in for the maker's VLab.WebRquest download library: a process-wide manager that fetches
// http(s):// and file:// URLs on a worker thread into a file. Written from the callers in src/;
// not the maker's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using VLabInterface;

namespace VLab.WebRquest.Single
{
    /// <summary>
    /// One lazily created instance per process, built through T's non-public constructor.
    /// </summary>
    public abstract class Singleton<T> where T : class
    {
        private static readonly Lazy<T> instance = new Lazy<T>(() => (T)Activator.CreateInstance(typeof(T), true));

        protected Singleton()
        {
        }

        public static T Instance
        {
            get { return instance.Value; }
        }
    }
}

namespace VLab.WebRquest
{
    public interface IWebRquestMrCore
    {
        string DownLoad(string url, string savePath, string fileName, int timeOut, int priorityLevel, Action<float> progressCallback, Action<object> finishedCallback, Action<int, string> errorCallback);

        int Pause(string requestID);

        int Resume(string requestID);

        int Cancel(string requestID);

        int SetPriority(string requestID, int priorityLevel);
    }

    /// <summary>
    /// Each download is staged under fileName beside savePath and moved to savePath when complete.
    /// A paused request is fetched again from the start when it is resumed; finished and cancelled
    /// requests are forgotten, so resuming them returns -1. timeOut is in seconds; 0 or less means
    /// no limit.
    /// </summary>
    public class WebRquestMrCore : IWebRquestMrCore
    {
        private static readonly HttpClient http = new HttpClient() { Timeout = Timeout.InfiniteTimeSpan };

        private readonly Dictionary<string, Request> requests = new Dictionary<string, Request>();

        private WebRquestMrCore()
        {
        }

        public string DownLoad(string url, string savePath, string fileName, int timeOut, int priorityLevel, Action<float> progressCallback, Action<object> finishedCallback, Action<int, string> errorCallback)
        {
            var request = new Request()
            {
                url = url,
                savePath = savePath,
                tempPath = Path.Combine(Path.GetDirectoryName(savePath), fileName),
                timeOut = timeOut,
                priorityLevel = priorityLevel,
                progressCallback = progressCallback,
                finishedCallback = finishedCallback,
                errorCallback = errorCallback,
            };
            string requestID = Guid.NewGuid().ToString();
            lock (requests)
            {
                requests.Add(requestID, request);
            }
            Run(requestID, request);
            return requestID;
        }

        public int Pause(string requestID)
        {
            return Stop(requestID, false);
        }

        public int Resume(string requestID)
        {
            Request request;
            lock (requests)
            {
                if (requestID == null || !requests.TryGetValue(requestID, out request))
                {
                    return -1;
                }
                if (request.cancellation != null)
                {
                    return 0;
                }
            }
            Run(requestID, request);
            return 0;
        }

        public int Cancel(string requestID)
        {
            return Stop(requestID, true);
        }

        public int SetPriority(string requestID, int priorityLevel)
        {
            lock (requests)
            {
                Request request;
                if (requestID == null || !requests.TryGetValue(requestID, out request))
                {
                    return -1;
                }
                request.priorityLevel = priorityLevel;
                return 0;
            }
        }

        private int Stop(string requestID, bool forget)
        {
            lock (requests)
            {
                Request request;
                if (requestID == null || !requests.TryGetValue(requestID, out request))
                {
                    return -1;
                }
                if (request.cancellation != null)
                {
                    request.cancellation.Cancel();
                    request.cancellation = null;
                }
                if (forget)
                {
                    requests.Remove(requestID);
                }
                return 0;
            }
        }

        private void Run(string requestID, Request request)
        {
            var cancellation = new CancellationTokenSource();
            lock (requests)
            {
                request.cancellation = cancellation;
                // A resumed request waits until its paused transfer has let go of the staging file.
                request.worker = (request.worker ?? System.Threading.Tasks.Task.CompletedTask)
                    .ContinueWith(previous => Fetch(requestID, request, cancellation.Token), System.Threading.Tasks.TaskScheduler.Default);
            }
        }

        private void Fetch(string requestID, Request request, CancellationToken token)
        {
            int errorCode = (int)ErrorCode.LocalIOError;
            try
            {
                using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(token))
                {
                    if (request.timeOut > 0)
                    {
                        timeout.CancelAfter(TimeSpan.FromSeconds(request.timeOut));
                    }
                    errorCode = (int)ErrorCode.NetError;
                    var uri = new Uri(request.url);
                    HttpResponseMessage response = null;
                    if (!uri.IsFile)
                    {
                        response = http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, timeout.Token).GetAwaiter().GetResult();
                        if (!response.IsSuccessStatusCode)
                        {
                            errorCode = (int)ErrorCode.ProtocolError;
                            throw new IOException(string.Format("HTTP {0} for {1}", (int)response.StatusCode, request.url));
                        }
                    }
                    using (response)
                    using (Stream source = uri.IsFile ? File.OpenRead(uri.LocalPath) : response.Content.ReadAsStreamAsync().GetAwaiter().GetResult())
                    {
                        long length = uri.IsFile ? source.Length : response.Content.Headers.ContentLength ?? -1;
                        errorCode = (int)ErrorCode.LocalIOError;
                        using (var target = File.Create(request.tempPath))
                        {
                            var buffer = new byte[81920];
                            long done = 0;
                            int read;
                            while ((read = source.ReadAsync(buffer, 0, buffer.Length, timeout.Token).GetAwaiter().GetResult()) > 0)
                            {
                                target.Write(buffer, 0, read);
                                done += read;
                                if (length > 0 && !token.IsCancellationRequested)
                                {
                                    request.progressCallback?.Invoke(Math.Min(1f, (float)done / length));
                                }
                            }
                        }
                    }
                }
                token.ThrowIfCancellationRequested();
                File.Delete(request.savePath);
                File.Move(request.tempPath, request.savePath);
            }
            catch (Exception ex)
            {
                File.Delete(request.tempPath);
                if (token.IsCancellationRequested)
                {
                    return;
                }
                lock (requests)
                {
                    requests.Remove(requestID);
                }
                request.errorCallback?.Invoke(ex is OperationCanceledException ? (int)ErrorCode.NetTimeout : errorCode, ex.Message);
                return;
            }

            lock (requests)
            {
                if (token.IsCancellationRequested)
                {
                    return;
                }
                requests.Remove(requestID);
            }
            request.progressCallback?.Invoke(1f);
            request.finishedCallback?.Invoke(request.savePath);
        }

        private class Request
        {
            public string url;
            public string savePath;
            public string tempPath;
            public int timeOut;
            public int priorityLevel;
            public Action<float> progressCallback;
            public Action<object> finishedCallback;
            public Action<int, string> errorCallback;
            public CancellationTokenSource cancellation;
            public System.Threading.Tasks.Task worker;
        }
    }
}
