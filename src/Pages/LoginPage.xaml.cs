/*
 * Page code-behind that receives its view model through the constructor, binds to it, and resets
 * that view model's service whenever the page appears.
 */
namespace TelviRia.Pages;

public partial class LoginPage : ContentPage, TelviRia.Interfaces.IHideHelpButton
{
    private ViewModels.LoginPageViewModel ViewModel => (ViewModels.LoginPageViewModel)BindingContext;

    public LoginPage(ViewModels.LoginPageViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, including when the user navigates back to this page.
        ViewModel.ResetService();
    }
}
