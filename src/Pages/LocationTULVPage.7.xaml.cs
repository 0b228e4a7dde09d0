using TelviRia.ViewModels;
using TelviRia.Interfaces;
using TelviRia.Models.LEX;

namespace TelviRia.Pages;

public partial class LocationTULVPage : ContentPage, IConfirmBackNavigation
{
    public LocationTULVPage()
    {
        Lex.Current.Screen(this, nameof(LocationTULVPage));
        InitializeComponent();
        Lex.Current.SetLabels(this);
    }

    protected override bool OnBackButtonPressed()
    {
        return (BindingContext as IConfirmBackNavigation)?.HandleBackPressed() ?? base.OnBackButtonPressed();
    }
}
