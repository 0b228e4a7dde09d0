namespace TelviRia.ViewModels
{
    /// <summary>
    /// This holds fixed chip data. For ("Leak", 3) the label is "Leak  ×3" with two spaces, and a
    /// count of 1 or less shows just "Leak".
    /// </summary>
    public class ProblemSummaryViewModel
    {
        public ProblemSummaryViewModel(string description, int count)
        {
            Description = description;
            Count = count;
        }

        /// <summary>
        /// Gets the problem description.
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// Gets the number of times this problem was reported.
        /// </summary>
        public int Count { get; }

        /// <summary>
        /// Gets the display string shown on the chip.
        /// Appends ×N only when count is greater than 1.
        /// </summary>
        public string Label => Count > 1 ? $"{Description}  ×{Count}" : Description;
    }
}
