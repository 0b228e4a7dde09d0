/*
 * Shows a popup with a title, message and up to three buttons, and closes it with a
 * ConfirmationDialogResult naming the button pressed; the negative and neutral buttons appear only
 * when given a non-empty label.
 */
using CommunityToolkit.Maui.Views;
using TelviRia.Models.Domain;

namespace TelviRia.Views.Dialogs;

public partial class ConfirmationAlertDialog : Popup<ConfirmationDialogResult>
{
    private const int TWO_BUTTON_WIDTH = 100;
    private const int THREE_BUTTON_WIDTH = 80;

    public ConfirmationAlertDialog(string title, string message, string positiveLabel, string negativeLabel, string neutralLabel)
    {
        InitializeComponent();
        TitleLabel.Text = title;
        MessageLabel.Text = message;
        PositiveButton.Text = positiveLabel;

        // A null or empty label leaves that button's visibility as the markup sets it.
        var showNegative = !string.IsNullOrEmpty(negativeLabel);
        var showNeutral = !string.IsNullOrEmpty(neutralLabel);

        if (showNegative)
        {
            NegativeButton.Text = negativeLabel;
            NegativeButton.IsVisible = true;
        }

        if (showNeutral)
        {
            NeutralButton.Text = neutralLabel;
            NeutralButton.IsVisible = true;
        }

        // We will use larger buttons if there are only 2 buttons
        int buttonWidth = (showNegative && showNeutral) ? THREE_BUTTON_WIDTH : TWO_BUTTON_WIDTH;
        // All three buttons get the same width, hidden ones included: both optional labels set
        // gives 80 each, while one or none gives 100.
        PositiveButton.MinimumWidthRequest = buttonWidth;
        NegativeButton.MinimumWidthRequest = buttonWidth;
        NeutralButton.MinimumWidthRequest = buttonWidth;
    }

    private void PositiveButton_Clicked(object sender, EventArgs e)
    {
        // CloseAsync is not awaited, so the handler returns before the popup finishes closing.
        CloseAsync(ConfirmationDialogResult.Positive);
    }

    private void NegativeButton_Clicked(object sender, EventArgs e)
    {
        CloseAsync(ConfirmationDialogResult.Negative);
    }

    private void NeutralButton_Clicked(object sender, EventArgs e)
    {
        CloseAsync(ConfirmationDialogResult.Neutral);
    }
}
