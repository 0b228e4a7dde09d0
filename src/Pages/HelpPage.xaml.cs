/*
 * Help page that gets its view model from the constructor, exposes its call command, and reloads
 * contacts whenever shown.
 */
using TelviRia.Interfaces;
using TelviRia.ViewModels;

namespace TelviRia.Pages;

public partial class HelpPage : ContentPage, IHideHelpButton
{
    /// <summary>
    /// Throws if BindingContext is ever set to another type.
    /// </summary>
    private HelpPageViewModel ViewModel => (HelpPageViewModel)BindingContext;
    public System.Windows.Input.ICommand CallCommand => ViewModel.CallCommand;
    
    public HelpPage(HelpPageViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        ViewModel.LoadContacts();
    }
}
