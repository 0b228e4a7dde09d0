/*
 * Request model for fetching an app property, plus a key type wrapping a non-blank name that
 * compares case-insensitively. Two keys with the same text in different casing are equal and hash
 * alike, so they work as dictionary keys. The implicit conversion lets a key be passed wherever a
 * string is expected.
 */
namespace TelviRia.Models.Api;

public class GetAppPropertyRequest
{
    public required bool IsActive { get; init; } = true;
    public required AppPropertyKey AppPropertyName { get; init; }
}

public sealed class AppPropertyKey : IEquatable<AppPropertyKey>{
    public string Value { get; }

    private AppPropertyKey(string value) => Value = value;

    /// <summary>
    /// Throws ArgumentException for null, empty or whitespace-only input; any other text is kept as
    /// given, casing included.
    /// </summary>
    public static AppPropertyKey From(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            throw new ArgumentException("AppPropertyKey cannot be empty.", nameof(value));

        return new AppPropertyKey(value);
    }

    public bool Equals(AppPropertyKey? other) =>
        other is not null && string.Equals(Value, other.Value, StringComparison.OrdinalIgnoreCase);

    public override bool Equals(object? obj) => obj is AppPropertyKey other && Equals(other);

    /// <summary>
    /// Hashes with the same case-insensitive comparer Equals uses, so "mobilecurrentversion" and
    /// MobileCurrentVersion land in one bucket.
    /// </summary>
    public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(Value);

    public override string ToString() => Value;

    public static implicit operator string(AppPropertyKey key) => key.Value;

    public static readonly AppPropertyKey MobileCurrentVersion = new("MobileCurrentVersion");
    public static readonly AppPropertyKey Unknown = new("Unknown");
}
