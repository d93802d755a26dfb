// Stand-in for Unity.Collections (Unity): the fixed-size strings that the game sends over the network,
// kept here as plain .NET strings. Not Unity's code; written for this project's callers.
using System;

namespace Unity.Collections
{
    public struct FixedString32Bytes : IEquatable<FixedString32Bytes>
    {
        /// <summary>
        /// The string is kept here at any length, while Unity's FixedString32Bytes holds at most 29
        /// bytes of UTF-8 text.
        /// </summary>
        readonly string value;

        public FixedString32Bytes(string source) { value = source; }

        public static implicit operator FixedString32Bytes(string source) => new FixedString32Bytes(source);
        public static bool operator ==(FixedString32Bytes a, FixedString32Bytes b) => a.Equals(b);
        public static bool operator !=(FixedString32Bytes a, FixedString32Bytes b) => !a.Equals(b);

        public bool Equals(FixedString32Bytes other) => ToString() == other.ToString();
        public override bool Equals(object obj) => obj is FixedString32Bytes other && Equals(other);
        public override int GetHashCode() => ToString().GetHashCode();
        public override string ToString() => value ?? "";
    }

    public struct FixedString64Bytes : IEquatable<FixedString64Bytes>
    {
        /// <summary>
        /// Here too any length is kept, while Unity's FixedString64Bytes holds at most 61 bytes of
        /// UTF-8.
        /// </summary>
        readonly string value;

        public FixedString64Bytes(string source) { value = source; }

        public static implicit operator FixedString64Bytes(string source) => new FixedString64Bytes(source);
        public static bool operator ==(FixedString64Bytes a, FixedString64Bytes b) => a.Equals(b);
        public static bool operator !=(FixedString64Bytes a, FixedString64Bytes b) => !a.Equals(b);

        public bool Equals(FixedString64Bytes other) => ToString() == other.ToString();
        public override bool Equals(object obj) => obj is FixedString64Bytes other && Equals(other);
        public override int GetHashCode() => ToString().GetHashCode();
        public override string ToString() => value ?? "";
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    // The game only imports this namespace.
    static class NamespaceMarker
    {
    }
}
