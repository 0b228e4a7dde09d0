using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using Telerik.Maui.Controls.Maps;
using TelviRia.Interfaces;
using TelviRia.Models;
using TelviRia.Services;
using TelviRia.Messages;
using TelviRia.Shared.Constants;

namespace TelviRia.Pages;

public partial class LocationTULVPage : ContentPage, IConfirmBackNavigation
{
    public bool ShouldShowBackConfirmation => true;
}
