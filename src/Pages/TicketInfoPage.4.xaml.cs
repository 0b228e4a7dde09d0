using Microsoft.Maui.Controls;
using TelviRia.Models;
using Microsoft.Maui.ApplicationModel.Communication;
using TelviRia.Services;

namespace TelviRia.Pages;

public partial class TicketInfoPage : ContentPage
{
    public TicketInfoPage()
    {
        InitializeComponent();
        BindingContext = new TicketInfoViewModel();
    }
}
