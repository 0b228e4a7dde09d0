/*
 * Builds the item template for wind direction chips: a rounded Border with a Label that runs
 * SelectCommand of the WindDirectionChipViewModel it is bound to. Unlike the precipitation chips,
 * each state has its own trigger. A true/false pair sets opacity to 1.0 or 0.6 on the border, and
 * a second pair sets bold or normal text on the label. Because both states are covered, the look
 * follows IsSelected directly instead of falling back to base values.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Controls.Xaml;
using TelviRia.Interfaces;
using TelviRia.ViewModels;

namespace TelviRia.Pages;

public partial class LocationTULVPage : ContentPage, IConfirmBackNavigation
{
    private static DataTemplate CreateWindDirectionChipTemplate()
    {
        // The factory runs once per displayed item, so every chip gets fresh controls and
        // triggers.
        return new DataTemplate(() =>
        {
            var tap = new TapGestureRecognizer();
            // The cast gives the typed binding the ICommand result type of CommandProperty.
            tap.SetBinding(TapGestureRecognizer.CommandProperty,
                static (WindDirectionChipViewModel chip) => (System.Windows.Input.ICommand)chip.SelectCommand);

            var chipBorder = new Border
            {
                StrokeShape = new RoundRectangle { CornerRadius = 16 },
                Padding = new Thickness(12, 6)
            };
            chipBorder.GestureRecognizers.Add(tap);

            // Matches only when IsSelected is exactly true, giving full opacity.
            var selectedBorderTrigger = new DataTrigger(typeof(Border))
            {
                Binding = BindingBase.Create(static (WindDirectionChipViewModel chip) => chip.IsSelected),
                Value = true
            };
            selectedBorderTrigger.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 1.0 });
            chipBorder.Triggers.Add(selectedBorderTrigger);

            // Dims an unselected chip to 0.6 opacity. A chip whose IsSelected is neither true nor
            // false matches neither trigger and keeps the default.
            var unselectedBorderTrigger = new DataTrigger(typeof(Border))
            {
                Binding = BindingBase.Create(static (WindDirectionChipViewModel chip) => chip.IsSelected),
                Value = false
            };
            unselectedBorderTrigger.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0.6 });
            chipBorder.Triggers.Add(unselectedBorderTrigger);

            // No font size or colour is set, so the label uses platform defaults; only the weight
            // changes with selection.
            var chipLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            chipLabel.SetBinding(Label.TextProperty,
                static (WindDirectionChipViewModel chip) => chip.Label);

            var selectedLabelTrigger = new DataTrigger(typeof(Label))
            {
                Binding = BindingBase.Create(static (WindDirectionChipViewModel chip) => chip.IsSelected),
                Value = true
            };
            selectedLabelTrigger.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });
            chipLabel.Triggers.Add(selectedLabelTrigger);

            // Sets FontAttributes.None explicitly, so deselecting a chip clears the bold from the
            // trigger above.
            var unselectedLabelTrigger = new DataTrigger(typeof(Label))
            {
                Binding = BindingBase.Create(static (WindDirectionChipViewModel chip) => chip.IsSelected),
                Value = false
            };
            unselectedLabelTrigger.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.None });
            chipLabel.Triggers.Add(unselectedLabelTrigger);

            chipBorder.Content = chipLabel;
            return chipBorder;
        });
    }
}
