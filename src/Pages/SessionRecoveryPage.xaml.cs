/*
 * Page code-behind that takes its view model through the constructor and binds it as the page's
 * data.
 */
using TelviRia.ViewModels;

namespace TelviRia.Pages;

public partial class SessionRecoveryPage : ContentPage
{
    /// <summary>
    /// Casts on each access, so this throws if BindingContext holds another type.
    /// </summary>
    private SessionRecoveryPageViewModel ViewModel => (SessionRecoveryPageViewModel)BindingContext;

    public SessionRecoveryPage(SessionRecoveryPageViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
