// Stands in for Mono.Android's Android.Graphics (Bitmap, BitmapFactory) over SkiaSharp.
using SkiaSharp;

namespace Android.Graphics;

public sealed class Bitmap : Java.Lang.Object
{
    readonly SKBitmap _imagen;
    Bitmap(SKBitmap imagen) => _imagen = imagen;

    internal static Bitmap? De(SKBitmap? imagen) => imagen is null ? null : new(imagen);

    public int Width => _imagen.Width;
    public int Height => _imagen.Height;

    /// <summary>
    /// This stub can return null when SkiaSharp cannot resize, whereas Android's createScaledBitmap
    /// returns a bitmap or throws.
    /// </summary>
    public static Bitmap? CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) =>
        De(src._imagen.Resize(new SKImageInfo(dstWidth, dstHeight), new SKSamplingOptions(filter ? SKFilterMode.Linear : SKFilterMode.Nearest)));

    /// <summary>ARGB packed in an int, as Android's Color.</summary>
    public int GetPixel(int x, int y) => (int)(uint)_imagen.GetPixel(x, y);

    public override void Dispose() => _imagen.Dispose();
}

public static class BitmapFactory
{
    public static Bitmap? DecodeFile(string? pathName) => Bitmap.De(pathName is null ? null : SKBitmap.Decode(pathName));
}
