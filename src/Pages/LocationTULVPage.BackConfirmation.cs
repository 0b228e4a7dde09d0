/*
 * Marks LocationTULVPage for a back-navigation prompt; ShouldShowBackConfirmation is fixed at
 * true.
 */
using System.Text.Json;
using Microsoft.Maui.ApplicationModel;
using TelviRia.Interfaces;
using TelviRia.Models;
using TelviRia.Services;

namespace TelviRia.Pages;

public partial class LocationTULVPage : ContentPage, IConfirmBackNavigation
{
    public bool ShouldShowBackConfirmation => true;
}
