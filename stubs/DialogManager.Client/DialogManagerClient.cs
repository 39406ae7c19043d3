// Stand-in for the Dialog Manager client library: calls the Dialog Manager server
// (stubs/DialogManagerServer) over HTTP with JSON, the access token as a bearer header.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ixdalin.DialogManager.Client.Models;
using Newtonsoft.Json;

namespace Ixdalin.DialogManager.Client
{
    public class DialogManagerClientOptions
    {
        public Func<Task<string>> AccessTokenProvider { get; set; }
    }

    public class DialogManagerClientFactory
    {
        private readonly string _baseUrl;
        private readonly DialogManagerClientOptions _options = new DialogManagerClientOptions();

        public DialogManagerClientFactory(string baseUrl, Action<DialogManagerClientOptions> configure)
        {
            _baseUrl = baseUrl ?? throw new ArgumentNullException(nameof(baseUrl));
            configure?.Invoke(_options);
        }

        public Task<IDialogManagerClient> CreateClientForSystemAsync()
        {
            return Task.FromResult<IDialogManagerClient>(new DialogManagerClient(_baseUrl, _options));
        }
    }

    public interface IDialogManagerClient : IDisposable
    {
        EventCategoriesOperations EventCategories { get; }
        EventTypesOperations EventTypes { get; }
        EventsOperations Events { get; }
        RpsApiEndpointOperations RpsApiEndpoint { get; }
    }

    internal sealed class DialogManagerClient : IDialogManagerClient
    {
        private readonly HttpClient _http;
        private readonly DialogManagerClientOptions _options;

        public DialogManagerClient(string baseUrl, DialogManagerClientOptions options)
        {
            _http = new HttpClient { BaseAddress = new Uri(baseUrl.TrimEnd('/') + "/") };
            _options = options;
            EventCategories = new EventCategoriesOperations(this);
            EventTypes = new EventTypesOperations(this);
            Events = new EventsOperations(this);
            RpsApiEndpoint = new RpsApiEndpointOperations(this);
        }

        public EventCategoriesOperations EventCategories { get; }
        public EventTypesOperations EventTypes { get; }
        public EventsOperations Events { get; }
        public RpsApiEndpointOperations RpsApiEndpoint { get; }

        internal async Task<T> SendAsync<T>(HttpMethod method, string path, object body, CancellationToken cancellationToken)
        {
            using (var request = new HttpRequestMessage(method, path))
            {
                var token = _options.AccessTokenProvider == null ? null : await _options.AccessTokenProvider().ConfigureAwait(false);
                if (!string.IsNullOrEmpty(token))
                {
                    request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                }

                if (body != null)
                {
                    request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                }

                using (var response = await _http.SendAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    var text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new HttpRequestException($"{method} {path} answered {(int)response.StatusCode}: {text}");
                    }

                    return JsonConvert.DeserializeObject<T>(text);
                }
            }
        }

        public void Dispose()
        {
            _http.Dispose();
        }
    }

    public class EventCategoriesOperations
    {
        private readonly DialogManagerClient _client;

        internal EventCategoriesOperations(DialogManagerClient client) => _client = client;

        public Task<IList<EventCategory>> GetAsync() =>
            _client.SendAsync<IList<EventCategory>>(HttpMethod.Get, "api/event-categories", null, CancellationToken.None);
    }

    public class EventTypesOperations
    {
        private readonly DialogManagerClient _client;

        internal EventTypesOperations(DialogManagerClient client) => _client = client;

        public Task<IList<EventType>> GetAsync() =>
            _client.SendAsync<IList<EventType>>(HttpMethod.Get, "api/event-types", null, CancellationToken.None);
    }

    public class EventsOperations
    {
        private readonly DialogManagerClient _client;

        internal EventsOperations(DialogManagerClient client) => _client = client;

        public Task<EventQueryResponse> QueryAsync(string apiVersion, EventFilterRequest request, CancellationToken cancellationToken) =>
            _client.SendAsync<EventQueryResponse>(HttpMethod.Post, "api/events/query", request, cancellationToken);
    }

    public class RpsApiEndpointOperations
    {
        private readonly DialogManagerClient _client;

        internal RpsApiEndpointOperations(DialogManagerClient client) => _client = client;

        public Task<RpsApiEndpoint> GetAsync() =>
            _client.SendAsync<RpsApiEndpoint>(HttpMethod.Get, "api/rps-api-endpoint", null, CancellationToken.None);

        public Task PostAsync(RpsApiEndpoint endpoint) =>
            _client.SendAsync<object>(HttpMethod.Post, "api/rps-api-endpoint", endpoint, CancellationToken.None);

        public Task<ValidationResult> ValidateAsync(RpsApiEndpoint endpoint) =>
            _client.SendAsync<ValidationResult>(HttpMethod.Post, "api/rps-api-endpoint/validate", endpoint, CancellationToken.None);
    }
}
