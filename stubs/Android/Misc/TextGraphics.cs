// Stand-in for Mono.Android's Android.Text (input filters, text change events, password transformation) and Android.Graphics.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence
    {
    }

    public interface IInputFilter
    {
        Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend);
    }

    public class SpannedString : Java.Lang.Object, ISpanned
    {
        private readonly string m_text;

        public SpannedString(string text)
        {
            m_text = text ?? "";
        }

        public int Length() => m_text.Length;
        public char CharAt(int index) => m_text[index];
        public override string ToString() => m_text;
        public IEnumerator<char> GetEnumerator() => m_text.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => m_text.GetEnumerator();
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text)
        {
            Text = text;
        }

        public IEnumerable<char> Text { get; }
    }
}

namespace Android.Text.Method
{
    public interface ITransformationMethod
    {
    }

    public class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
        public static PasswordTransformationMethod Instance { get; } = new PasswordTransformationMethod();
    }

    public class HideReturnsTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
        public static HideReturnsTransformationMethod Instance { get; } = new HideReturnsTransformationMethod();
    }
}

namespace Android.Graphics
{
    public enum Format
    {
        Unknown = 0
    }

    public struct Color
    {
        private readonly int m_argb;

        public Color(int argb)
        {
            m_argb = argb;
        }

        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Transparent => new Color(0);
        public static Color WhiteSmoke => new Color(unchecked((int)0xFFF5F5F5));
        public static Color PeachPuff => new Color(unchecked((int)0xFFFFDAB9));

        public static Color ParseColor(string colorString)
        {
            string hex = colorString.TrimStart('#');
            // Only hex forms parse here, with FF put in front of six digits; Android's ParseColor
            // also takes names such as red, and bad input throws FormatException here rather than
            // IllegalArgumentException.
            return new Color(unchecked((int)Convert.ToUInt32(hex.Length == 6 ? "FF" + hex : hex, 16)));
        }

        public static explicit operator int(Color color) => color.m_argb;
    }

    public sealed class Point : Java.Lang.Object
    {
        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; }

        public int Y { get; }
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        internal Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }
    }

    public static class BitmapFactory
    {
        // reads the size from a PNG or JPEG header; anything else does not decode, as on Android
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            byte[] d = new byte[length];
            Array.Copy(data, offset, d, 0, length);
            if (length > 24 && d[0] == 0x89 && d[1] == (byte)'P' && d[2] == (byte)'N' && d[3] == (byte)'G')
            {
                // Only the width and height are kept; no pixels are decoded as they are on
                // Android.
                return new Bitmap(BigEndian(d, 16, 4), BigEndian(d, 20, 4));
            }
            if (length > 4 && d[0] == 0xFF && d[1] == 0xD8)
            {
                for (int i = 2; i + 9 < length;)
                {
                    if (d[i] != 0xFF)
                    {
                        return null;
                    }
                    byte marker = d[i + 1];
                    if (marker >= 0xC0 && marker <= 0xC3)
                    {
                        return new Bitmap(BigEndian(d, i + 7, 2), BigEndian(d, i + 5, 2));
                    }
                    i += 2 + BigEndian(d, i + 2, 2);
                }
            }
            return null;
        }

        private static int BigEndian(byte[] d, int at, int count)
        {
            int value = 0;
            for (int i = 0; i < count; i++)
            {
                value = (value << 8) | d[at + i];
            }
            return value;
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
    }

    public class ColorDrawable : Drawable
    {
        /// <summary>
        /// The color is not kept, unlike Android's ColorDrawable, which holds and paints it.
        /// </summary>
        public ColorDrawable(Color color)
        {
        }
    }
}
