/*
 * Response list of event configs; its helper awaits the API call and replaces the storage
 * service's EventConfigs with the result.
 */
using TelviRia.Models.Bradezo;
using TelviRia.Services.Api;
using TelviRia.Services.Storage;

namespace TelviRia.Models.Api;

public class GetEventConfigsResponse : List<EventConfig>
{
    public static async Task LoadIntoStorageAsync(IApiService apiService, IStorageService storageService)
    {
        storageService.EventConfigs = await apiService.GetEventConfigsAsync();
    }
}
