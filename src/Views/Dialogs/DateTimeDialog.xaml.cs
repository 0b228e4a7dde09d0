/*
 * Shows a popup with a title and a date picker, and returns the picked date and time as its result
 * when the positive button is pressed.
 */
using System;
using CommunityToolkit.Maui.Views;

namespace TelviRia.Views.Dialogs;



public partial class DateTimeDialog : Popup<DateTime>
{
    public DateTimeDialog(string title, string positiveLabel, DateTime? initialValue)
    {
        InitializeComponent();

        TitleLabel.Text = title;
        PositiveButton.Text = positiveLabel;
        // With no initial value, the picker starts at the current local time.
        DateTimePicker.Date = initialValue ?? DateTime.Now;
    }

    private void PositiveButton_Clicked(object sender, EventArgs e)
    {
        // If the picker holds no date, the result falls back to the current time.
        CloseAsync(DateTimePicker.Date ?? DateTime.Now);
    }
}
