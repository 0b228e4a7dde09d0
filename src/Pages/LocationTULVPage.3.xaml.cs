using Microsoft.Maui.Maps;
using Telerik.Maui.Controls.Compatibility;
using TelviRia.AppData;
using TelviRia.Controls;
using TelviRia.Core;
using TelviRia.Core.Constants;
using TelviRia.Core.Integrations.Models;
using TelviRia.Core.Integrations.Services;
using TelviRia.Interfaces;
using TelviRia.ViewModels.PageViewModels;

namespace TelviRia.Pages;

public partial class LocationTULVPage : ContentPage, IConfirmBackNavigation
{
    #region Constructor

    /// <summary>
    /// Constructor
    /// </summary>
    public LocationTULVPage()
    {
        InitializeComponent();

#if APPCENTER

        Title = AppResources.TULV;
        TitleView.Title = Title;

        GeneralLogModel.Send(new GeneralLogDTO
        {
            Description = "Abrir página de cuestionario TULV.",
            ErrorDetail = "LocationTULVPage.xaml.cs - Constructor"
        });

#endif
    }

    #endregion

    #region Methods 

    #endregion
}
