// Stand-in for the Java runtime types that Mono.Android binds: Java.Lang, Java.Util.UUID and Java.IO.File.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Java.Lang
{
    public interface ICharSequence : IEnumerable<char>
    {
        int Length();
        char CharAt(int index);
    }

    // Every bound Java object; primitives box into their Java wrappers as in Mono.Android
    public class Object : IDisposable
    {
        /// <summary>
        /// Empty body: nothing is released, whereas Mono.Android's Dispose frees the object's Java
        /// handle.
        /// </summary>
        public void Dispose()
        {
        }

        public static implicit operator Object(int value) => new Integer(value);
        public static implicit operator Object(long value) => new Long(value);
        public static explicit operator int(Object value) => Convert.ToInt32(value);
        public static explicit operator long(Object value) => Convert.ToInt64(value);
    }

    public sealed class Void : Object
    {
        private Void()
        {
        }
    }

    public abstract class Number : Object, IConvertible
    {
        protected readonly IConvertible m_value;

        protected Number(IConvertible value)
        {
            m_value = value;
        }

        public override string ToString() => m_value.ToString(null);
        public override bool Equals(object obj) => obj is Number n && n.m_value.Equals(m_value);
        public override int GetHashCode() => m_value.GetHashCode();
        public TypeCode GetTypeCode() => m_value.GetTypeCode();
        public bool ToBoolean(IFormatProvider p) => m_value.ToBoolean(p);
        public byte ToByte(IFormatProvider p) => m_value.ToByte(p);
        public char ToChar(IFormatProvider p) => m_value.ToChar(p);
        public DateTime ToDateTime(IFormatProvider p) => m_value.ToDateTime(p);
        public decimal ToDecimal(IFormatProvider p) => m_value.ToDecimal(p);
        public double ToDouble(IFormatProvider p) => m_value.ToDouble(p);
        public short ToInt16(IFormatProvider p) => m_value.ToInt16(p);
        public int ToInt32(IFormatProvider p) => m_value.ToInt32(p);
        public long ToInt64(IFormatProvider p) => m_value.ToInt64(p);
        public sbyte ToSByte(IFormatProvider p) => m_value.ToSByte(p);
        public float ToSingle(IFormatProvider p) => m_value.ToSingle(p);
        public string ToString(IFormatProvider p) => m_value.ToString(p);
        public object ToType(Type t, IFormatProvider p) => m_value.ToType(t, p);
        public ushort ToUInt16(IFormatProvider p) => m_value.ToUInt16(p);
        public uint ToUInt32(IFormatProvider p) => m_value.ToUInt32(p);
        public ulong ToUInt64(IFormatProvider p) => m_value.ToUInt64(p);
    }

    public sealed class Integer : Number
    {
        public Integer(int value) : base(value)
        {
        }
    }

    public sealed class Long : Number
    {
        public Long(long value) : base(value)
        {
        }
    }

    public sealed class String : Object, ICharSequence
    {
        private readonly string m_value;

        public String(string value)
        {
            m_value = value ?? "";
        }

        public int Length() => m_value.Length;
        public char CharAt(int index) => m_value[index];
        public override string ToString() => m_value;
        public IEnumerator<char> GetEnumerator() => m_value.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => m_value.GetEnumerator();
    }
}

namespace Java.Util
{
    public sealed class UUID : Java.Lang.Object
    {
        private readonly long m_most;
        private readonly long m_least;

        public UUID(long mostSigBits, long leastSigBits)
        {
            m_most = mostSigBits;
            m_least = leastSigBits;
        }

        public static UUID FromString(string name)
        {
            string hex = name.Replace("-", "");
            // Needs exactly 32 hex digits once the dashes are removed. Java's fromString parses
            // each dash-separated field, so it also accepts shorter fields.
            return new UUID((long)Convert.ToUInt64(hex.Substring(0, 16), 16), (long)Convert.ToUInt64(hex.Substring(16, 16), 16));
        }

        public override bool Equals(object obj) => obj is UUID u && u.m_most == m_most && u.m_least == m_least;
        public override int GetHashCode() => (m_most ^ m_least).GetHashCode();
        public override string ToString()
        {
            string hex = ((ulong)m_most).ToString("x16") + ((ulong)m_least).ToString("x16");
            return $"{hex.Substring(0, 8)}-{hex.Substring(8, 4)}-{hex.Substring(12, 4)}-{hex.Substring(16, 4)}-{hex.Substring(20)}";
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            // The path is made absolute at once against the current directory. Java keeps it as
            // given and resolves it only when AbsolutePath is read.
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public string AbsolutePath { get; }

        public static File CreateTempFile(string prefix, string suffix, File directory)
        {
            System.IO.Directory.CreateDirectory(directory.AbsolutePath);
            // Java rejects prefixes shorter than three characters and defaults a null suffix or
            // directory; none of that happens here.
            string path = System.IO.Path.Combine(directory.AbsolutePath, prefix + Guid.NewGuid().ToString("N").Substring(0, 10) + suffix);
            System.IO.File.WriteAllBytes(path, new byte[0]);
            return new File(path);
        }
    }
}
