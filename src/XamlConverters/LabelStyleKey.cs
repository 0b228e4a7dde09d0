/*
 * Defines three named style keys for labels: Success, Warning and Error.
 */
namespace TelviRia.XamlConverters;

public enum LabelStyleKey
{
    Success, Warning, Error
}
