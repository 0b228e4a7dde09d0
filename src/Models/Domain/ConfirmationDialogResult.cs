/*
 * Three fixed results of a confirmation dialog. The private constructor keeps Positive, Negative
 * and Neutral (Value true, false and null) as the only instances, so a result can be compared by
 * reference.
 */
namespace TelviRia.Models.Domain;

public sealed class ConfirmationDialogResult
{
    public static readonly ConfirmationDialogResult Positive = new(true);
    public static readonly ConfirmationDialogResult Negative = new(false);
    public static readonly ConfirmationDialogResult Neutral = new(null);

    private ConfirmationDialogResult(bool? value) => Value = value;

    public bool? Value { get; }
}
