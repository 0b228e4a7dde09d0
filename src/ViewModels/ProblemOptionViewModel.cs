using TelviRia.Models.Bradezo;

namespace TelviRia.ViewModels
{
    public partial class ProblemOptionViewModel : ObservableObject
    {
        /// <summary>
        /// This is the owner's callback, and Select never changes IsSelected itself. The chip may
        /// wrap a null Model, so the owner must handle the "None" option.
        /// </summary>
        private readonly Action<ProblemOptionViewModel> _onSelect;

        [ObservableProperty]
        private bool _isSelected;

        public ProblemOptionViewModel(Problem model, Action<ProblemOptionViewModel> onSelect)
        {
            _onSelect = onSelect;
            Model = model;
        }

        /// <summary>
        /// Gets the underlying Problem model, or null for the synthetic "None" option.
        /// </summary>
        public Problem Model { get; }

        /// <summary>
        /// Gets the display label shown on the chip.
        /// </summary>
        public string Label => Model?.Description ?? "None";

        [RelayCommand]
        private void Select() => _onSelect(this);
    }
}
