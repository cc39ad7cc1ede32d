// Stand-in for Unity.Collections' fixed-size strings: each holds a string and compares by value.
using System;

namespace Unity.Collections
{
    /// <summary>
    /// Holds a string of any length, unlike Unity.Collections, whose fixed strings cap their UTF-8
    /// byte count.
    /// </summary>
    public struct FixedString32Bytes : IEquatable<FixedString32Bytes>
    {
        private readonly string _value;
        public FixedString32Bytes(string value) => _value = value;
        public static implicit operator FixedString32Bytes(string value) => new FixedString32Bytes(value);
        public bool Equals(FixedString32Bytes other) => ToString() == other.ToString();
        public override string ToString() => _value ?? "";
    }

    public struct FixedString4096Bytes : IEquatable<FixedString4096Bytes>
    {
        private readonly string _value;
        public FixedString4096Bytes(string value) => _value = value;
        public static implicit operator FixedString4096Bytes(string value) => new FixedString4096Bytes(value);
        public bool Equals(FixedString4096Bytes other) => ToString() == other.ToString();
        public override string ToString() => _value ?? "";
    }
}
