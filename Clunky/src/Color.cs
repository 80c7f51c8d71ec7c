/*
 * Holds an RGBA colour as four bytes and converts to and from it. The int constructors clamp each
 * channel to 0-255, and the float constructors scale by 255 and round before reaching the same
 * clamp. The three-argument forms fill alpha with 255. Equality and hashing compare all four
 * bytes, and ToXnaColor copies them into the XNA type. ToString and TryParse both go through the
 * four-slot pattern from GetTextPattern, so one's output parses back with the other.
 */
using System;

namespace Clunky
{
    /// <summary>
    /// The engine's own colour, in the manner of XNA's: settable bytes laid out R, G, B, A (so it
    /// can read texture data directly); int constructors take 0-255, float ones 0-1. The text form
    /// is (r,g,b,a), which ToString and TryParse share.
    /// </summary>
    public struct Color
    {
        public byte R;
        public byte G;
        public byte B;
        public byte A;

        public static readonly Color Transparent = new Color(0, 0, 0, 0);
        public static readonly Color White = new Color(255, 255, 255);
        public static readonly Color Black = new Color(0, 0, 0);
        public static readonly Color Red = new Color(255, 0, 0);
        public static readonly Color Green = new Color(0, 128, 0);
        public static readonly Color Blue = new Color(0, 0, 255);
        public static readonly Color Yellow = new Color(255, 255, 0);
        public static readonly Color Cyan = new Color(0, 255, 255);
        public static readonly Color Magenta = new Color(255, 0, 255);
        public static readonly Color Gray = new Color(128, 128, 128);
        public static readonly Color DarkCyan = new Color(0, 139, 139);
        public static readonly Color Purple = new Color(128, 0, 128);
        public static readonly Color LightGoldenrodYellow = new Color(250, 250, 210);

        public Color(int r, int g, int b, int a)
        {
            // Out-of-range ints are clamped, not wrapped, so new Color(300, -5, 128) gives (255,
            // 0, 128, 255).
            R = (byte)Math.Clamp(r, 0, 255);
            G = (byte)Math.Clamp(g, 0, 255);
            B = (byte)Math.Clamp(b, 0, 255);
            A = (byte)Math.Clamp(a, 0, 255);
        }

        public Color(int r, int g, int b)
            : this(r, g, b, 255)
        {
        }

        public Color(float r, float g, float b, float a)
            : this((int)Math.Round(r * 255f), (int)Math.Round(g * 255f), (int)Math.Round(b * 255f), (int)Math.Round(a * 255f))
        {
        }

        public Color(float r, float g, float b)
            : this(r, g, b, 1f)
        {
        }

        public Microsoft.Xna.Framework.Color ToXnaColor()
        {
            return new Microsoft.Xna.Framework.Color(R, G, B, A);
        }

        public static bool operator ==(Color a, Color b) { return a.R == b.R && a.G == b.G && a.B == b.B && a.A == b.A; }
        public static bool operator !=(Color a, Color b) { return !(a == b); }

        public override bool Equals(object obj)
        {
            return (obj is Color) && this == (Color)obj;
        }

        public override int GetHashCode()
        {
            // Packs the four bytes into one int with R highest, so two colours hash alike exactly
            // when all four channels match; an R of 128 or more makes the result negative.
            return (R << 24) | (G << 16) | (B << 8) | A;
        }

        public static StringUtil.APatternSequence GetTextPattern()
        {
            // Four numbers in brackets, the same form as IntRectangle's.
            return IntRectangle.GetTextPattern();
        }

        public override string ToString()
        {
            StringUtil.APatternSequence pattern = GetTextPattern();
            pattern.SetVarNumber(0, R);
            pattern.SetVarNumber(1, G);
            pattern.SetVarNumber(2, B);
            pattern.SetVarNumber(3, A);
            return pattern.GetString();
        }

        public static bool TryParse(string s, out Color result)
        {
            // On failure the result is Transparent.
            result = Transparent;
            StringUtil.APatternSequence pattern = GetTextPattern();
            if (pattern.TryParse(s))
            {
                // Parsed numbers go through the int constructor, so one above 255 comes out as 255
                // and one below 0 as 0.
                result = new Color(pattern.GetVarInt(0), pattern.GetVarInt(1), pattern.GetVarInt(2), pattern.GetVarInt(3));
                return true;
            }
            return false;
        }
    }
}
