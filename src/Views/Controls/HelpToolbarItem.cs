using TelviRia.Interfaces;
using TelviRia.Pages;
using TelviRia.Resources.Strings;

namespace TelviRia.Views.Controls;

/// <summary>Toolbar item that opens the help page; left out on pages that implement <see cref="IHideHelpButton"/>.</summary>
public class HelpToolbarItem : ToolbarItem
{
    public HelpToolbarItem()
    {
        Text = AppResources.TitleHelp;
        IconImageSource = "icon_help.svg";
        Order = ToolbarItemOrder.Primary;
        Command = new Command(async () => await Shell.Current.GoToAsync(nameof(HelpPage)));
    }

    protected override void OnParentSet()
    {
        base.OnParentSet();
        if (Parent is Page page and IHideHelpButton)
            Dispatcher.Dispatch(() => page.ToolbarItems.Remove(this));
    }
}
