// Stands in for Telerik's RadDateTimePicker, RadPopup and RadListView (no drawing).
namespace Telerik.Maui.Controls;

public class RadDateTimePicker : View
{
    public static readonly BindableProperty DateProperty =
        BindableProperty.Create(nameof(Date), typeof(DateTime?), typeof(RadDateTimePicker), null, BindingMode.TwoWay);

    public static readonly BindableProperty IsOpenProperty =
        BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(RadDateTimePicker), false, BindingMode.TwoWay);

    public DateTime? Date { get => (DateTime?)GetValue(DateProperty); set => SetValue(DateProperty, value); }

    public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
}

// Its content is visible only while it is open.
public class RadPopup : ContentView
{
    public static readonly BindableProperty IsOpenProperty =
        BindableProperty.Create(nameof(IsOpen), typeof(bool), typeof(RadPopup), false, BindingMode.TwoWay,
            propertyChanged: (b, _, n) => ((RadPopup)b).IsVisible = (bool)n);

    public RadPopup() => IsVisible = false;

    public bool IsOpen { get => (bool)GetValue(IsOpenProperty); set => SetValue(IsOpenProperty, value); }
}

// A list whose rows are built from ItemTemplate for each item of ItemsSource.
public class RadListView : CollectionView
{
}
