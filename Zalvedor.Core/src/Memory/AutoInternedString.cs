/*
 * Wraps a string that is kept interned, so wrappers holding equal text share one string instance
 * and can be compared by reference. Conversions from string and span go through Create, which
 * interns; FromAlreadyInterned skips that and relies on the caller.
 */
using System.Collections.Concurrent;
using System.Diagnostics;

namespace Zalvedor.Core.Memory;

/// <summary>
/// Helper struct that automatically makes all incoming strings interned.
/// </summary>
[DebuggerDisplay("{_s}")]
public readonly struct AutoInternedString : IEquatable<AutoInternedString>, IEquatable<string>
{
    public static readonly AutoInternedString Empty = new(string.Empty);

    private readonly string _s;

    public ReadOnlySpan<char> AsSpan() => _s.AsSpan();

    public int Length => _s.Length;

    private AutoInternedString(string s) => _s = s;

    public static implicit operator AutoInternedString(string s) => Create(s);

    public static implicit operator string(AutoInternedString s) => s._s;

    /// <summary>
    /// An empty span returns Empty directly, with no ToString allocation and no intern lookup.
    /// </summary>
    public static implicit operator AutoInternedString(ReadOnlySpan<char> s) =>
        s.Length > 0 ? Create(s.ToString()) : Empty;

    public static bool operator ==(AutoInternedString left, AutoInternedString right) => left.Equals(right);
    public static bool operator !=(AutoInternedString left, AutoInternedString right) => !(left == right);

    /// <summary>
    /// Comparisons against a plain string use content equality, since that string may not be
    /// interned.
    /// </summary>
    public static bool operator ==(string left, AutoInternedString right) => left.Equals(right._s);
    public static bool operator !=(string left, AutoInternedString right) => !(left == right);

    public static bool operator ==(AutoInternedString left, string right) => left._s.Equals(right);
    public static bool operator !=(AutoInternedString left, string right) => !(left == right);

    /// <summary>
    /// Internal. Assumes the input is already interned.
    /// </summary>
    public static AutoInternedString FromAlreadyInterned(string s) => new(s);

    public static AutoInternedString Create(string s) => new(string.Intern(s));

    public override string ToString() => _s;

    public override bool Equals(object? obj) => obj is AutoInternedString aIs && Equals(aIs);

    /// <summary>
    /// Hashes the content; equal references always have equal content, so this agrees with the
    /// reference-based Equals.
    /// </summary>
    public override int GetHashCode() => -424979009 + EqualityComparer<string?>.Default.GetHashCode(_s);

    /// <summary>
    /// Holds only when both sides are interned; a value built by FromAlreadyInterned from a
    /// non-interned string compares unequal to the same text.
    /// </summary>
    public bool Equals(AutoInternedString other) => ReferenceEquals(_s, other._s);

    public bool Equals(string? other) => _s.Equals(other);
}
