/*
 * A vertical stack layout that exposes three one-way bindable properties: an item and two
 * commands, one for press and one for long press. The item follows the view's binding context, so
 * whatever data object the view is bound to also becomes its item. Both commands stay null until a
 * binding supplies them.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using TelviRia.Views.Layouts;
using TelviRia.ViewModels;
using FluentValidation;
using FluentValidation.Results;
using Microsoft.Maui.Controls.Xaml;
using System.Windows.Input;
using Telerik.Maui;

namespace TelviRia.Views.Layouts;

public partial class PressableView : VerticalStackLayout
{
    public PressableView()
    {
        InitializeComponent();
    }

    // Bindable property for item context
    public static readonly BindableProperty ItemProperty =
        BindableProperty.Create(nameof(Item), typeof(object), typeof(PressableView), default(object),
            BindingMode.OneWay);

    public object Item
    {
        get { return GetValue(ItemProperty); }
        set { SetValue(ItemProperty, value); }
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        // Copies the new context into Item on every context change, so a value set on Item
        // directly lasts only until the next change.
        Item = BindingContext;
    }

    /// <summary>
    /// Defaults to null, so reads return null until a command is bound.
    /// </summary>
    public static readonly BindableProperty PressCommandProperty =
        BindableProperty.Create(nameof(PressCommand), typeof(ICommand), typeof(PressableView), default(ICommand),
            BindingMode.OneWay);

    public ICommand PressCommand
    {
        get { return (ICommand)GetValue(PressCommandProperty); }
        set { SetValue(PressCommandProperty, value); }
    }

    public static readonly BindableProperty LongPressCommandProperty =
        BindableProperty.Create(nameof(LongPressCommand), typeof(ICommand), typeof(PressableView), default(ICommand),
            BindingMode.OneWay);

    public ICommand LongPressCommand
    {
        get { return (ICommand)GetValue(LongPressCommandProperty); }
        set { SetValue(LongPressCommandProperty, value); }
    }

}
