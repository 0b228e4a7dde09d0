/*
 * Wraps one Precipitation option as a chip. The Select command passes the chip to the owner's
 * callback, which decides selection. The chip never sets IsSelected itself.
 */
using TelviRia.Models.Bradezo;

namespace TelviRia.ViewModels
{
    public partial class PrecipitationChipViewModel : ObservableObject
    {
        private readonly Action<PrecipitationChipViewModel> _onSelect;

        [ObservableProperty]
        private bool _isSelected;

        public PrecipitationChipViewModel(Precipitation model, Action<PrecipitationChipViewModel> onSelect)
        {
            _onSelect = onSelect;
            Model = model;
        }

        public Precipitation Model { get; }

        public string Label => Model.Description;

        [RelayCommand]
        private void Select() => _onSelect(this);
    }
}
