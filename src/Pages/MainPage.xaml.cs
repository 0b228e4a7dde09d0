/*
 * Page code-behind that loads its XAML and then binds to the view model passed into the
 * constructor.
 */
namespace TelviRia.Pages;

public partial class MainPage : ContentPage
{
    private ViewModels.MainPageViewModel ViewModel => (ViewModels.MainPageViewModel)BindingContext;

    public MainPage(ViewModels.MainPageViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
