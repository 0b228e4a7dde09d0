/*
 * Vertical stack layout whose children come from its XAML markup, loaded at construction.
 */
namespace TelviRia.Views.Layouts;

public partial class WorkOrderListItem : VerticalStackLayout
{
    public WorkOrderListItem()
    {
        InitializeComponent();
    }
}
