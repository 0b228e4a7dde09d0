using CommunityToolkit.Mvvm.ComponentModel;
using System.Text.Json;
using TelviRia.AppData;
using TelviRia.Config;
using TelviRia.Core;
using TelviRia.Core.Constants;
using TelviRia.Core.Integrations.Models;
using TelviRia.Core.Integrations.Services;
using TelviRia.Service.Infrastructure;

namespace TelviRia.ViewModels.PageViewModels
{
    /// <summary>
    /// Represents the view model for the TULV questionnaire page.
    /// </summary>
    public partial class LocationTULVPageViewModel : ObservableObject
    {
    }
}
