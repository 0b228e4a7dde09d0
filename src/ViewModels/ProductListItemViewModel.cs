using TelviRia.Models.Bradezo;
using TelviRia.XamlConverters;

namespace TelviRia.ViewModels
{
    /// <summary>
    /// All values are read straight from Model, so a change to Model.UsedQuantity reaches the UI
    /// only through NotifyUsedQuantityChanged. The amber cues come from IsOverAllocated, which
    /// needs an allocation above zero and compares against the amount rounded to three places. For
    /// example, allocated 10.0004 shows as 10.000, so used 10.0002 is already over. The label
    /// colour uses a separate 10% band, so used 10.5 against 10 is amber but gets no label
    /// override.
    /// </summary>
    public class ProductListItemViewModel : ObservableObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProductListItemViewModel"/> class.
        /// </summary>
        /// <param name="model">The underlying <see cref="WorkOrderTicketLocationProduct"/> model.</param>
        public ProductListItemViewModel(WorkOrderTicketLocationProduct model)
        {
            Model = model;
        }

        public WorkOrderTicketLocationProduct Model { get; }

        /// <summary>
        /// Gets the product description.
        /// </summary>
        public string Description => Model.Description ?? "";

        /// <summary>
        /// Gets the quantity currently used by the technician.
        /// </summary>
        public decimal UsedQuantity => Model.UsedQuantity ?? 0;

        /// <summary>
        /// Gets the unit of measure for the used quantity.
        /// </summary>
        public string UsedUnits => Model.DosageRateUnitOfMeasure ?? "";

        /// <summary>
        /// Gets the item number for this product.
        /// </summary>
        public string ItemNumber => Model.ItemNumber ?? "";

        /// <summary>
        /// Gets the EPA registration number for this product.
        /// </summary>
        public string EpaNumber => Model.EpaNumber ?? "";

        /// <summary>
        /// Gets the allocated quantity for this product.
        /// </summary>
        public string AllocatedAmount => decimal.Round(Model.AllocatedAmount ?? 0, 3).ToString();

        /// <summary>
        /// Gets the unit of measure for allocated quantity.
        /// </summary>
        public string Units => Model.DosageRateUnitOfMeasure ?? "";

        /// <summary>
        /// Gets the XAML resource key to apply to the allocated quantity label. Null when no colour override applies.
        /// Resolved by <see cref="LabelStyleConverter"/>.
        /// </summary>
        public LabelStyleKey? QuantityStyleResourceKey => GetTextColor(Model.AllocatedAmount, Model.UsedQuantity, Model.ItemNumber);

        /// <summary>
        /// Gets a value indicating whether the user has entered more than the allocated amount.
        /// </summary>
        public bool IsOverAllocated => decimal.TryParse(AllocatedAmount, out var allocated)
            && allocated > 0
            && UsedQuantity > allocated;

        /// <summary>
        /// Gets the ProgressBar fill value based on the Used field.
        /// </summary>
        public double UsedProgressValue => (double)(Model.UsedQuantity ?? 0);

        /// <summary>
        /// Gets the ProgressBar max value — the Allocated amount, or the Used amount if that is higher.
        /// </summary>
        public double UsedProgressMax => (double)Math.Max(Model.AllocatedAmount ?? 0.001m, Model.UsedQuantity ?? 0.001m);

        /// <summary>
        /// Gets the ProgressBar fill color — green when within allocated, amber when over.
        /// </summary>
        public Brush ProgressFill => IsOverAllocated
            ? new SolidColorBrush(Color.FromArgb("#FFC107"))
            : new SolidColorBrush(Color.FromArgb("#4CAF50"));

        /// <summary>
        /// Gets the color for the Used value label — green when within allocated, amber when over.
        /// </summary>
        public Color UsedQuantityColor => IsOverAllocated
            ? Color.FromArgb("#FFC107")
            : Color.FromArgb("#4CAF50");

        /// <summary>
        /// Gets the border stroke color — adapts to current theme, amber when over allocated.
        /// </summary>
        public Color BorderStrokeColor => IsOverAllocated
            ? Color.FromArgb("#FFC107")
            : Application.Current?.RequestedTheme == AppTheme.Dark
                ? Color.FromArgb("#2A2A2A")
                : Color.FromArgb("#E0E0E0");

        /// <summary>
        /// Call this after UsedQuantity changes to refresh colour and visibility bindings.
        /// </summary>
        public void NotifyUsedQuantityChanged()
        {
            // A property derived from UsedQuantity refreshes in the UI only if it is raised here.
            OnPropertyChanged(nameof(UsedQuantity));
            OnPropertyChanged(nameof(QuantityStyleResourceKey));
            OnPropertyChanged(nameof(IsOverAllocated));
            OnPropertyChanged(nameof(UsedProgressValue));
            OnPropertyChanged(nameof(UsedProgressMax));
            OnPropertyChanged(nameof(ProgressFill));
            OnPropertyChanged(nameof(UsedQuantityColor));
            OnPropertyChanged(nameof(BorderStrokeColor));
        }

        /// <summary>
        /// Returns the label style key for the given quantities and item number,
        /// or null if no colour override applies.
        /// </summary>
        private static LabelStyleKey? GetTextColor(decimal? allocatedQuantity, decimal? usedQuantity, string? itemNumber)
        {
            // A missing allocated or used quantity means no override, although other members treat
            // a missing value as zero.
            if (!allocatedQuantity.HasValue || !usedQuantity.HasValue)
                return null;

            // These item numbers never get a colour override, whatever the quantities.
            if (itemNumber == "900001" || itemNumber == "900002" || itemNumber == "900014")
                return null;

            // This sets a 10% band around the allocation. Allocated 10 gives a tolerance of 1, so
            // used above 11 is Error, below 9 is Warning, and 9 to 11 inclusive has no override.
            // With allocated 0, any positive use is Error.
            var tolerance = allocatedQuantity * 0.1m;

            if (usedQuantity > allocatedQuantity + tolerance)
                return LabelStyleKey.Error;

            if (usedQuantity < allocatedQuantity - tolerance)
                return LabelStyleKey.Warning;

            return null;
        }
    }
}
