/*
 * Hosts one running program for the Program test collection and gives the tests HTTP helpers. The
 * constructor loads the storage plug-in, points it at a fresh database file, starts the service
 * without awaiting it and polls until the web API answers. The Service subclass stores the
 * instance the host creates in Running, so tests can reach its device manager and timer.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using Minolin.MicroService.Device;
using Minolin.MicroService.Device.DataManagement;
using Minolin.MicroService.Device.DataManagement.DataBase;
using Minolin.MicroService.Device.Timmy.Server;
using Minolin.MicroService.ServiceModel;
using Xunit;

namespace Tests.Program;

/// <summary>
/// Starts the program's host as Program does, on the ports of its appsettings.json, with its own
/// storage file, and keeps a handle on the running service.
/// </summary>
public class ProgramFixture
{
    /// <summary>
    /// Terminals connect to the service at this WebSocket address, while the HTTP client talks to
    /// port 5080.
    /// </summary>
    public static readonly Uri Terminals = new Uri("ws://127.0.0.1:5050/");
    public readonly HttpClient Http = new HttpClient { BaseAddress = new Uri("http://127.0.0.1:5080/") };

    public ProgramFixture()
    {
        var plugIns = new Management<IStorageData>();
        // A constructor can't await, so Load is waited on synchronously. Single expects exactly
        // one storage plug-in.
        plugIns.Load().Wait();
        plugIns.Items.Single().Create().Configuration("Data Source=" + Path.Combine(Path.GetTempPath(), $"program-{Guid.NewGuid():N}.db"));
        // The host's task is discarded and never awaited, so the constructor can only tell the
        // host is up by polling.
        _ = DeviceManagementBackgroundService.RunDefaultConfiguredInstanceAsync<Service>("Timmy Server", []);
        // Up to 200 tries, 50 ms apart (about ten seconds); after that the tests start anyway.
        for (int i = 0; i < 200 && !Answers(); i++) Thread.Sleep(50);
    }

    private bool Answers()
    {
        try
        {
            // Result wraps a refused connection in an AggregateException, which counts as not
            // answering yet.
            return Http.GetAsync("setting").Result.IsSuccessStatusCode;
        }
        catch (AggregateException)
        {
            return false;
        }
    }

    public async Task<JsonNode> Get(string path, HttpStatusCode expected = HttpStatusCode.OK)
    {
        var response = await Http.GetAsync(path);
        Assert.Equal(expected, response.StatusCode);
        var text = await response.Content.ReadAsStringAsync();
        // An empty body gives null instead of a parse error.
        return text.Length == 0 ? null : JsonNode.Parse(text);
    }

    public async Task<JsonNode> Send(HttpMethod method, string path, object body, HttpStatusCode expected = HttpStatusCode.OK)
    {
        // The Web serializer options write camelCase names, which match the JSON names the tests
        // read back.
        var request = new HttpRequestMessage(method, path) { Content = body == null ? null : JsonContent.Create(body, options: JsonSerializerOptions.Web) };
        var response = await Http.SendAsync(request);
        Assert.Equal(expected, response.StatusCode);
        var text = await response.Content.ReadAsStringAsync();
        return text.Length == 0 ? null : JsonNode.Parse(text);
    }

    /// <summary>
    /// The program's service class, kept at hand for the tests.
    /// </summary>
    public class Service : TimmyService
    {
        public static Service Running;

        public Service(IServiceProvider serviceProvider, LoggerBase loggerBase, IServiceDiscovery discovery,
            IWebApiSettings webApiSettings, Minolin.MicroService.Device.Definitions.IDeviceServiceConfig serviceConfig)
            : base(serviceProvider, loggerBase, discovery, webApiSettings, serviceConfig)
        {
            // The host constructs the service, so the constructor is the point where the tests
            // learn of the instance.
            Running = this;
        }
    }
}

/// <summary>
/// xUnit creates one ProgramFixture for the classes in the Program collection and runs those
/// classes one after another, so they share state without running at the same time.
/// </summary>
[CollectionDefinition("Program")]
public class ProgramCollection : ICollectionFixture<ProgramFixture>
{
}
