/*
 * Sends JSON requests to the API, with a bearer token fetched silently for each request.
 * Non-success statuses become exceptions, and the response body is deserialized into the requested
 * type. GET queries are built from an object's public properties.
 */
using System.Collections;
using System.Globalization;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using TelviRia.Services.AccessToken;

namespace TelviRia.Services.Http;

/// <summary>
/// JSON client of the REST API: bearer token from the signed-in account, failures as exceptions.
/// </summary>
public class RestClient
{
    /// <summary>
    /// The web defaults write camelCase property names and match names case-insensitively when
    /// reading.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly HttpClient _httpClient;
    private readonly IAccessTokenProvider _accessTokenProvider;

    public RestClient(HttpClient httpClient, IAccessTokenProvider accessTokenProvider)
    {
        _httpClient = httpClient;
        _accessTokenProvider = accessTokenProvider;
    }

    public Task<T> GetAsync<T>(string url, object? query = null) =>
        SendAsync<T>(HttpMethod.Get, url + ToQueryString(query), null);

    public Task<T> PostAsync<T>(string url, object body) => SendAsync<T>(HttpMethod.Post, url, body);

    public Task<T> PutAsync<T>(string url, object body) => SendAsync<T>(HttpMethod.Put, url, body);

    private async Task<T> SendAsync<T>(HttpMethod method, string url, object? body)
    {
        using var request = new HttpRequestMessage(method, url);
        // The token is fetched before sending, so an exception from silent acquisition propagates
        // and no request is made.
        request.Headers.Authorization =
            new AuthenticationHeaderValue("Bearer", await _accessTokenProvider.AcquireTokenSilentAsync());
        if (body != null)
            request.Content = JsonContent.Create(body, body.GetType(), options: JsonOptions);

        using var response = await _httpClient.SendAsync(request);
        // Any non-2xx status throws HttpRequestException before the body is read.
        response.EnsureSuccessStatusCode();

        var json = await response.Content.ReadAsStringAsync();
        // An empty or whitespace body gives default(T), which is null for reference types.
        return string.IsNullOrWhiteSpace(json) ? default : JsonSerializer.Deserialize<T>(json, JsonOptions);
    }

    // Each public property becomes name=value; a list repeats its name for every item.
    private static string ToQueryString(object? query)
    {
        if (query == null) return "";

        // Example: new { Ids = new[] { 1, 2 }, Name = "a b", Skip = (int?)null } gives
        // ?Ids=1&Ids=2&Name=a%20b. Null properties and empty lists add nothing, strings stay
        // whole, and names keep their C# casing.
        var pairs =
            from property in query.GetType().GetProperties()
            let value = property.GetValue(query)
            where value != null
            from item in value is IEnumerable items and not string ? items.Cast<object>() : [value]
            select $"{Uri.EscapeDataString(property.Name)}={Uri.EscapeDataString(Convert.ToString(item, CultureInfo.InvariantCulture) ?? "")}";

        var queryString = string.Join("&", pairs);
        return queryString.Length == 0 ? "" : "?" + queryString;
    }
}
