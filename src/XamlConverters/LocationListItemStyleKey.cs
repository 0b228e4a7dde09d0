/*
 * Defines three named style keys for location list items.
 */
namespace TelviRia.XamlConverters;

public enum LocationListItemStyleKey
{
    Irrigation, Endangered, IrrigationEndangered
}
