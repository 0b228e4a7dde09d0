/*
 * Builds, in code, the item template for precipitation chips: a rounded Border holding a Label
 * that runs the chip view model's SelectCommand when tapped. One helper creates a DataTrigger on
 * IsSelected == true for a given element type, property and value. The template uses it four
 * times, so a selected chip gets a blue fill and stroke and white bold text. When IsSelected turns
 * false the triggers undo their setters, and the base values set in the template (transparent
 * fill, light grey stroke, grey text) come back.
 */
using Microsoft.Maui.Controls.Shapes;
using TelviRia.ViewModels;
using TelviRia.Interfaces;
using TelviRia.Services;

namespace TelviRia.Pages;

public partial class LocationTULVPage : ContentPage, IConfirmBackNavigation
{
    // Item template for a precipitation filter chip
    private static DataTemplate CreatePrecipitationChipTemplate()
    {
        // The factory runs once per displayed item, so each chip gets its own controls and
        // triggers; each binding expects a PrecipitationChipViewModel as its context.
        return new DataTemplate(() =>
        {
            var chip = new Border
            {
                Padding = new Thickness(12, 6),
                StrokeShape = new RoundRectangle { CornerRadius = 16 },
                StrokeThickness = 1,
                Stroke = Colors.LightGray,
                BackgroundColor = Colors.Transparent
            };

            var tap = new TapGestureRecognizer();
            // The cast gives the typed binding the ICommand result type that CommandProperty
            // holds.
            tap.SetBinding(TapGestureRecognizer.CommandProperty,
                static (PrecipitationChipViewModel chipVm) => (System.Windows.Input.ICommand)chipVm.SelectCommand);
            chip.GestureRecognizers.Add(tap);

            // Fill and stroke both turn DodgerBlue, so a selected chip shows no separate border
            // colour.
            chip.Triggers.Add(CreateSelectedTrigger(typeof(Border),
                VisualElement.BackgroundColorProperty, Colors.DodgerBlue));
            chip.Triggers.Add(CreateSelectedTrigger(typeof(Border),
                Border.StrokeProperty, Colors.DodgerBlue));

            var label = new Label
            {
                FontSize = 13,
                TextColor = Colors.Gray,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            label.SetBinding(Label.TextProperty,
                static (PrecipitationChipViewModel chipVm) => chipVm.Label);

            // White text stays readable on the blue fill that the border trigger sets.
            label.Triggers.Add(CreateSelectedTrigger(typeof(Label),
                Label.TextColorProperty, Colors.White));
            label.Triggers.Add(CreateSelectedTrigger(typeof(Label),
                Label.FontAttributesProperty, FontAttributes.Bold));

            chip.Content = label;
            return chip;
        });
    }

    /// <summary>
    /// Each call returns a new trigger with its own setter, so no trigger object is added to two
    /// elements. targetType must match the element the trigger is added to, which is why the
    /// callers pass typeof(Border) or typeof(Label).
    /// </summary>
    private static DataTrigger CreateSelectedTrigger(Type targetType, BindableProperty property, object value)
    {
        var trigger = new DataTrigger(targetType)
        {
            Binding = BindingBase.Create(static (PrecipitationChipViewModel chipVm) => chipVm.IsSelected),
            Value = true
        };
        trigger.Setters.Add(new Setter { Property = property, Value = value });
        return trigger;
    }
}
