// Stand-in for UnityWebRequest: a real HTTP GET. The WEB_ORIGIN setting, when set, replaces the
// scheme, host and port of every URL, keeping its path, so a run can point it at this machine.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; } = "";
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        readonly string url;
        Task task;

        public Result result { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        UnityWebRequest(string url) => this.url = url;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var uri = new Uri(url);
            var origin = Environment.GetEnvironmentVariable("WEB_ORIGIN");
            if (!string.IsNullOrEmpty(origin)) uri = new Uri(new Uri(origin), uri.PathAndQuery);
            task = Fetch(uri);
            // Frames run faster than real time here, so a frame that looks for the answer waits for it.
            return new UnityWebRequestAsyncOperation { done = () => task.Wait(client.Timeout) };
        }

        async Task Fetch(Uri uri)
        {
            try
            {
                using var response = await client.GetAsync(uri);
                downloadHandler.text = await response.Content.ReadAsStringAsync();
                result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
            }
            catch (Exception)
            {
                result = Result.ConnectionError;
            }
        }

        public void Dispose() { }
    }
}
