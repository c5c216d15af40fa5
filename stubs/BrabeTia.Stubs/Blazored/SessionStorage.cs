// Replaces Blazored.SessionStorage (not served): reading and removing items of the browser's
// sessionStorage, the calls the project makes.
using System.Text.Json;
using Microsoft.JSInterop;

namespace Blazored.SessionStorage
{
    public interface ISessionStorageService
    {
        ValueTask<T> GetItemAsync<T>(string key);
        ValueTask<string> GetItemAsStringAsync(string key);
        ValueTask RemoveItemAsync(string key);
    }

    public class SessionStorageService(IJSRuntime jsRuntime) : ISessionStorageService
    {
        static readonly JsonSerializerOptions Options = new() { PropertyNameCaseInsensitive = true };

        public async ValueTask<T> GetItemAsync<T>(string key)
        {
            var json = await GetItemAsStringAsync(key);
            return string.IsNullOrEmpty(json) ? default : JsonSerializer.Deserialize<T>(json, Options);
        }

        public ValueTask<string> GetItemAsStringAsync(string key)
            => jsRuntime.InvokeAsync<string>("sessionStorage.getItem", key);

        public ValueTask RemoveItemAsync(string key)
            => jsRuntime.InvokeVoidAsync("sessionStorage.removeItem", key);
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class SessionStorageServiceCollectionExtensions
    {
        /// <summary>
        /// This registers only ISessionStorageService, as scoped. Blazored's own method also
        /// registers ISyncSessionStorageService and accepts an optional configuration callback.
        /// </summary>
        public static IServiceCollection AddBlazoredSessionStorage(this IServiceCollection services)
            => services.AddScoped<Blazored.SessionStorage.ISessionStorageService, Blazored.SessionStorage.SessionStorageService>();
    }
}
