// Stands in for Telerik's RadComboBox: items, the selected one (by index or item) and the text it shows.
using System.Collections;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2022/xaml/maui", "Telerik.Maui.Controls")]

namespace Telerik.Maui.Controls;

public class RadComboBox : View
{
    public static readonly BindableProperty ItemsSourceProperty =
        BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(RadComboBox));

    public static readonly BindableProperty SelectedIndexProperty =
        BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(RadComboBox), -1, BindingMode.TwoWay,
            propertyChanged: (b, _, n) => ((RadComboBox)b).SelectedItem = ((RadComboBox)b).ItemAt((int)n));

    public static readonly BindableProperty SelectedItemProperty =
        BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(RadComboBox), null, BindingMode.TwoWay,
            propertyChanged: (b, _, n) => ((RadComboBox)b).OnSelectedItemChanged(n));

    public static readonly BindableProperty DisplayMemberPathProperty =
        BindableProperty.Create(nameof(DisplayMemberPath), typeof(string), typeof(RadComboBox));

    /// <summary>
    /// IsEditable is only stored: nothing here lets text be typed into the box, whereas an editable
    /// Telerik combo box accepts typed text.
    /// </summary>
    public static readonly BindableProperty IsEditableProperty =
        BindableProperty.Create(nameof(IsEditable), typeof(bool), typeof(RadComboBox), false);

    public static readonly BindableProperty TextProperty =
        BindableProperty.Create(nameof(Text), typeof(string), typeof(RadComboBox));

    public IEnumerable? ItemsSource { get => (IEnumerable?)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

    public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }

    public object? SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

    public string? DisplayMemberPath { get => (string?)GetValue(DisplayMemberPathProperty); set => SetValue(DisplayMemberPathProperty, value); }

    public bool IsEditable { get => (bool)GetValue(IsEditableProperty); set => SetValue(IsEditableProperty, value); }

    public string? Text { get => (string?)GetValue(TextProperty); set => SetValue(TextProperty, value); }

    private object? ItemAt(int index) => index >= 0 ? ItemsSource?.Cast<object>().ElementAtOrDefault(index) : null;

    private void OnSelectedItemChanged(object? item)
    {
        SelectedIndex = item is null ? -1 : ItemsSource?.Cast<object>().ToList().IndexOf(item) ?? -1;
        if (item is not null)
            Text = DisplayMemberPath is null
                ? item.ToString()
                : item.GetType().GetProperty(DisplayMemberPath)?.GetValue(item)?.ToString();
    }
}
