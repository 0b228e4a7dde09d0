/*
 * Collects one line of text in a popup and closes with that text as its string result, or with no
 * value from the negative button. The constructor fills the labels and entry settings. When a
 * regex filter is passed, it attaches an input behavior and turns on a digit rule that keeps the
 * positive button disabled until the text fits.
 */
using CommunityToolkit.Maui.Views;
using System.Text.RegularExpressions;
using TelviRia.Behaviors;

namespace TelviRia.Views.Dialogs;

public partial class InputDialog : Popup<string>
{
  private readonly bool _requiresDigit;

  public InputDialog(
    string title,
    string placeholder,
    string positiveLabel,
    string negativeLabel,
    string? initialValue = null,
    Keyboard? type = null,
    Regex? regexFilter = null,
    int? maxLength = null)
  {
    InitializeComponent();

    TitleLabel.Text = title;
    EntryInput.Placeholder = placeholder;
    EntryInput.Text = initialValue;
    // Without a keyboard argument the entry uses the numeric keyboard.
    EntryInput.Keyboard = type ?? Keyboard.Numeric;
    EntryInput.MaxLength = maxLength ?? int.MaxValue;
    PositiveButton.Text = positiveLabel;

    // Passing a regex filter also enables the digit check in EntryInput_TextChanged.
    _requiresDigit = regexFilter is not null;
    if (regexFilter is not null)
      EntryInput.Behaviors.Add(new RegexInputBehavior { Pattern = regexFilter });

    // The negative button is made visible only when a non-empty label is given.
    if (!string.IsNullOrEmpty(negativeLabel))
    {
      NegativeButton.Text = negativeLabel;
      NegativeButton.IsVisible = true;
    }
  }

  private void PositiveButton_Clicked(object sender, EventArgs e)
    => CloseAsync(EntryInput.Text);

  private void NegativeButton_Clicked(object sender, EventArgs e)
    => CloseAsync();

  private void EntryInput_TextChanged(object sender, TextChangedEventArgs e)
  {
    var text = ((Entry)sender).Text ?? "";
    // With a filter, "12." disables the button, while "12.5" enables it. "abc" has no digit, so it
    // disables the button too. Without a filter, any non-empty text enables it.
    PositiveButton.IsEnabled = !string.IsNullOrEmpty(text)
      && (!_requiresDigit || (text.Any(char.IsDigit) && !text.EndsWith('.')));
  }

  private void EntryInput_Loaded(object sender, EventArgs e) => EntryInput.Focus();
}
