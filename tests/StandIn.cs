using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using ApiServer;
using ElraTec.Util;
using Flurl.Http;
using Flurl.Http.Configuration;
using Xunit;

// The tests share the program's static state (UserConfig, MyData's keys, the stand-in's data).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElraTec.Tests
{
    /// <summary>
    /// Test setup: a HOME of the tests' own (the program writes under Documents/ElraTec), the local
    /// stand-in server, and the program's HTTP calls sent to it.
    /// </summary>
    public static class StandIn
    {
        public const string UploadSalt = "YOUR_UPLOAD_SALT";

        private static readonly Lazy<Task<StandInServer>> server = new(StartAsync);

        public static Task<StandInServer> Server => server.Value;

        [ModuleInitializer]
        internal static void UseOwnHome()
        {
            var home = Directory.CreateTempSubdirectory("elratec-home-").FullName;
            Environment.SetEnvironmentVariable("HOME", home);
            // GetFolderPath(MyDocuments) answers only for a folder that exists.
            Directory.CreateDirectory(Path.Combine(home, "Documents"));
        }

        private static async Task<StandInServer> StartAsync()
        {
            var s = await StandInServer.StartAsync(MyData.BaiDuAPIKey_AI, MyData.BaiDuSecretKey_AI, UploadSalt);
            // RestSharp (the upload) goes through the stand-in as an HTTP proxy; Flurl's requests,
            // https included, are re-addressed to it with their paths and queries kept.
            WebRequest.DefaultWebProxy = new WebProxy(s.BaseUrl);
            FlurlHttp.Configure(c => c.HttpClientFactory = new RedirectFactory(new Uri(s.BaseUrl)));
            return s;
        }

        private class RedirectFactory : DefaultHttpClientFactory
        {
            private readonly Uri target;

            public RedirectFactory(Uri target) => this.target = target;

            public override HttpMessageHandler CreateMessageHandler() =>
                new Redirect(target) { InnerHandler = base.CreateMessageHandler() };
        }

        private class Redirect : DelegatingHandler
        {
            private readonly Uri target;

            public Redirect(Uri target) => this.target = target;

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                request.Headers.Host = request.RequestUri.Authority;
                request.RequestUri = new UriBuilder(request.RequestUri) { Scheme = target.Scheme, Host = target.Host, Port = target.Port }.Uri;
                return base.SendAsync(request, cancellationToken);
            }
        }
    }
}
