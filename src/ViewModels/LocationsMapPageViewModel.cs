/*
 * Backs a map page that shows a work-order ticket's locations as colored pins. Setting the ticket
 * key from the navigation query loads the ticket through the query service, rebuilds the pin list
 * from its locations, then computes a bounding region for the view to focus on.
 */
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Maps;
using TelviRia.Models.Domain;
using TelviRia.Models.Bradezo;
using TelviRia.Services.WorkOrderQuery;

namespace TelviRia.ViewModels;

[QueryProperty(nameof(TicketPK), "ticketPK")]
public partial class LocationsMapPageViewModel : ObservableObject
{
    private readonly IWorkOrderQueryService _workOrderQueryService;

    [ObservableProperty]
    private string? _ticketPK;

    [ObservableProperty]
    private MapType? _mapType;

    [ObservableProperty]
    [NotNull]
    private List<CustomPin>? _locationPins;

    [ObservableProperty]
    private (Location, Location)? _focusedRegion;

    public LocationsMapPageViewModel(IWorkOrderQueryService workOrderQueryService)
    {
        _workOrderQueryService = workOrderQueryService;
        _mapType = Microsoft.Maui.Maps.MapType.Street;
        _locationPins = [];
    }

    [RelayCommand]
    private void SwitchMapType()
    {
        // Any value other than Street, including null, switches to Street.
        MapType = MapType == Microsoft.Maui.Maps.MapType.Street ? Microsoft.Maui.Maps.MapType.Satellite : Microsoft.Maui.Maps.MapType.Street;
    }

    /// <summary>
    /// The status checks run first, so a completed location whose site type is 20 gets Green, not
    /// Purple.
    /// </summary>
    private static CustomPinType? GetPinType(WorkOrderTicketLocation location)
    {
        if (location.WorkingStatus == "Completed")
        {
            return CustomPinType.Green;
        }
        if (location.WorkingStatus == "Incomplete")
        {
            return CustomPinType.Orange;
        }
        if (location.SiteTypePk == 20)
        {
            return CustomPinType.Purple;
        }
        return CustomPinType.Blue;
    }

    public void FocusOnPins()
    {
        // Min and Max throw on an empty sequence, so the method returns here and FocusedRegion
        // keeps its last value.
        if (LocationPins.Count == 0)
        {
            return;
        }

        var minLatitude = LocationPins.Min(p => p.Location.Latitude);
        var maxLatitude = LocationPins.Max(p => p.Location.Latitude);
        var minLongitude = LocationPins.Min(p => p.Location.Longitude);
        var maxLongitude = LocationPins.Max(p => p.Location.Longitude);

        // For example, pins at (10, 20) and (12, 18) give the corners (10, 18) and (12, 20).
        var southWestLocation = new Location(minLatitude, minLongitude);
        var northEastLocation = new Location(maxLatitude, maxLongitude);

        FocusedRegion = (southWestLocation, northEastLocation);
    }

    partial void OnTicketPKChanged(string? oldValue, string? newValue)
    {
        var ticket = _workOrderQueryService.GetTicketContext(newValue).Ticket;
        var locations = ticket.WorkOrderTicketLocations;
        LocationPins = new List<CustomPin>(locations.Select(l => new CustomPin
        {
            PinType = GetPinType(l),
            Label = l.GetLocationDescription(ticket.WorkTypePk),
            Location = new()
            {
                Latitude = l.Latitude,
                Longitude = l.Longitude
            }
        }));
        // This runs after LocationPins is replaced, so the region covers the new ticket's pins.
        FocusOnPins();
    }
}
