namespace TelviRia.Interfaces;

/// <summary>
/// Marks a page on which the help toolbar button is not shown.
/// </summary>
public interface IHideHelpButton
{
}
