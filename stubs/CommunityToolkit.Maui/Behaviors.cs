// Stands in for CommunityToolkit.Maui's TouchBehavior and EventToCommandBehavior.
using System.Reflection;
using System.Windows.Input;

namespace CommunityToolkit.Maui.Behaviors;

// A tap reaches Command through a TapGestureRecognizer put on the view; a long press calls LongPress().
public class TouchBehavior : Behavior<View>
{
    public static readonly BindableProperty CommandProperty =
        BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TouchBehavior));

    public static readonly BindableProperty CommandParameterProperty =
        BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TouchBehavior));

    public static readonly BindableProperty LongPressCommandProperty =
        BindableProperty.Create(nameof(LongPressCommand), typeof(ICommand), typeof(TouchBehavior));

    public static readonly BindableProperty LongPressCommandParameterProperty =
        BindableProperty.Create(nameof(LongPressCommandParameter), typeof(object), typeof(TouchBehavior));

    public static readonly BindableProperty PressedOpacityProperty =
        BindableProperty.Create(nameof(PressedOpacity), typeof(double), typeof(TouchBehavior), 1.0);

    private readonly TapGestureRecognizer _tap = new();

    public TouchBehavior()
    {
        _tap.SetBinding(TapGestureRecognizer.CommandProperty, new Binding(nameof(Command), source: this));
        _tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding(nameof(CommandParameter), source: this));
    }

    public ICommand? Command { get => (ICommand?)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

    public object? CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

    public ICommand? LongPressCommand { get => (ICommand?)GetValue(LongPressCommandProperty); set => SetValue(LongPressCommandProperty, value); }

    public object? LongPressCommandParameter { get => GetValue(LongPressCommandParameterProperty); set => SetValue(LongPressCommandParameterProperty, value); }

    /// <summary>
    /// Stored but never applied here; the toolkit's TouchBehavior sets the view's opacity to this
    /// value while the view is pressed.
    /// </summary>
    public double PressedOpacity { get => (double)GetValue(PressedOpacityProperty); set => SetValue(PressedOpacityProperty, value); }

    public void LongPress()
    {
        if (LongPressCommand?.CanExecute(LongPressCommandParameter) == true)
            LongPressCommand.Execute(LongPressCommandParameter);
    }

    protected override void OnAttachedTo(View view)
    {
        base.OnAttachedTo(view);
        view.GestureRecognizers.Add(_tap);
    }

    protected override void OnDetachingFrom(View view)
    {
        view.GestureRecognizers.Remove(_tap);
        base.OnDetachingFrom(view);
    }
}

// Runs Command with CommandParameter when the attached element raises the event named EventName.
// Its bindings resolve against the element's binding context.
public class EventToCommandBehavior : Behavior<VisualElement>
{
    public static readonly BindableProperty EventNameProperty =
        BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));

    public static readonly BindableProperty CommandProperty =
        BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));

    public static readonly BindableProperty CommandParameterProperty =
        BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));

    private EventInfo? _event;
    private Delegate? _handler;

    public string? EventName { get => (string?)GetValue(EventNameProperty); set => SetValue(EventNameProperty, value); }

    public ICommand? Command { get => (ICommand?)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

    public object? CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

    protected override void OnAttachedTo(VisualElement view)
    {
        base.OnAttachedTo(view);
        BindingContext = view.BindingContext;
        view.BindingContextChanged += OnViewBindingContextChanged;
        _event = view.GetType().GetEvent(EventName ?? "")
            ?? throw new ArgumentException($"{view.GetType().Name} has no event '{EventName}'.");
        var onEvent = typeof(EventToCommandBehavior).GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance)!;
        _handler = Delegate.CreateDelegate(_event.EventHandlerType!, this, onEvent);
        _event.AddEventHandler(view, _handler);
    }

    protected override void OnDetachingFrom(VisualElement view)
    {
        _event?.RemoveEventHandler(view, _handler);
        view.BindingContextChanged -= OnViewBindingContextChanged;
        base.OnDetachingFrom(view);
    }

    private void OnViewBindingContextChanged(object? sender, EventArgs e) => BindingContext = ((BindableObject)sender!).BindingContext;

    private void OnEvent(object? sender, EventArgs e)
    {
        // A null CommandParameter reaches the command as null here, whereas the toolkit passes the
        // event's args instead, converted by EventArgsConverter when one is set.
        if (Command?.CanExecute(CommandParameter) == true)
            Command.Execute(CommandParameter);
    }
}
