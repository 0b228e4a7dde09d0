using System.Text.RegularExpressions;

namespace TelviRia.Behaviors;

/// <summary>
/// Keeps an entry's text to what <see cref="Pattern"/> matches: a change whose text does not match is undone.
/// An empty text is always allowed.
/// </summary>
public class RegexInputBehavior : Behavior<Entry>
{
    public Regex Pattern { get; set; }

    protected override void OnAttachedTo(Entry entry)
    {
        base.OnAttachedTo(entry);
        entry.TextChanged += OnTextChanged;
    }

    protected override void OnDetachingFrom(Entry entry)
    {
        entry.TextChanged -= OnTextChanged;
        base.OnDetachingFrom(entry);
    }

    private void OnTextChanged(object? sender, TextChangedEventArgs e)
    {
        if (!string.IsNullOrEmpty(e.NewTextValue) && !Pattern.IsMatch(e.NewTextValue))
            ((Entry)sender!).Text = e.OldTextValue;
    }
}
