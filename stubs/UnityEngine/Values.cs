// A stand-in for the Unity engine's value types, Mathf and Texture2D, with only the members that the
// game calls. Quaternion holds only the turn about the vertical axis.
using System;
using StbImageSharp;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => default;
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 down => new Vector3(0, -1, 0);

        internal float this[int index] => index == 0 ? x : index == 1 ? y : z;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Mathf.Clamp(t, 0, 1);
            return a * (1 - t) + b * t;
        }
    }

    public struct Vector2
    {
        public float x, y;
    }

    public struct Quaternion
    {
        internal float y;

        /// <summary>
        /// Holds the angle in degrees, unlike Unity's Quaternion.Euler, which builds a unit
        /// quaternion whose y is not the angle.
        /// </summary>
        public static Quaternion Euler(Vector3 euler) => new Quaternion { y = euler.y };
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Infinity = float.PositiveInfinity;

        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Abs(float f) => Math.Abs(f);
        public static float Sin(float f) => (float)Math.Sin(f);

        public static float Lerp(float a, float b, float t)
        {
            t = Clamp(t, 0, 1);
            return a * (1 - t) + b * t;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            a = 1;
        }

        public static Color green => new Color(0, 1, 0);
        public static Color white => new Color(1, 1, 1);
        public static Color red => new Color(1, 0, 0);

        public static bool operator ==(Color x, Color y) => Math.Abs(x.r - y.r) + Math.Abs(x.g - y.g) + Math.Abs(x.b - y.b) + Math.Abs(x.a - y.a) < 1e-4f;
        public static bool operator !=(Color x, Color y) => !(x == y);

        public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
    }

    public class Texture2D
    {
        internal Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public int width { get; internal set; }
        public int height { get; internal set; }

        // (0, 0) is the bottom-left pixel.
        public Color GetPixel(int x, int y) => pixels[y * width + x];
        /// <summary>
        /// Unlike Unity, which clamps or repeats out-of-range coordinates by wrap mode, both
        /// methods index the array directly, so an x past the width lands in the next row and a
        /// pixel off the image throws.
        /// </summary>
        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;
    }

    public static class ImageConversion
    {
        // Decodes a PNG into the texture, whose first row is the image's bottom one.
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            ImageResult image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
            int w = tex.width = image.Width, h = tex.height = image.Height;
            tex.pixels = new Color[w * h];
            byte[] p = image.Data;
            for (int i = 0; i < p.Length; i += 4)
                tex.SetPixel(i / 4 % w, h - 1 - i / 4 / w, new Color(p[i] / 255f, p[i + 1] / 255f, p[i + 2] / 255f) { a = p[i + 3] / 255f });
            return true;
        }
    }
}
