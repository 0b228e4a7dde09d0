/*
 * Wraps one wind direction as a selectable chip. Select only passes this instance to the callback
 * given at construction, and IsSelected is never set here, so the owner must set it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using TelviRia.Models.Bradezo;

namespace TelviRia.ViewModels;

public partial class WindDirectionChipViewModel : ObservableObject
{
    private readonly Action<WindDirectionChipViewModel> OnSelect;

    public WindDirectionChipViewModel(WindDirection model, Action<WindDirectionChipViewModel> onSelect)
    {
        OnSelect = onSelect;
        Model = model;
    }

    public WindDirection Model { get; }

    public string Label => Model.Description;

    [ObservableProperty]
    bool isSelected;

    [RelayCommand]
    void Select()
    {
        OnSelect(this);
    }
}
