/*
 * Loads one source image and writes it out at several sizes and formats. Each Resize overload
 * first finds the largest requested width and height and passes them to the matching Bitmap
 * loader. The Bitmap overload then creates one scaled copy per distinct size and saves it once for
 * each output that asks for that size. Every scaled copy is disposed at the end.
 */
namespace Meltelio;

public class Resizer
{
    public class OutputSpec
    {
        public string Path;
        public int Width;
        public int Height;
        public ImageFormat Format;
    }

    /// <summary>
    /// Example: outputs of 200x100 and 50x300 give maxw 200 and maxh 300. If there are no outputs,
    /// both stay at 1.
    /// </summary>
    static private void ComputeMaximums(IEnumerable<OutputSpec> outputs, out int maxw, out int maxh)
    {
        maxw = maxh = 1;
        foreach (var o in outputs)
        {
            // A zero dimension means the source size is kept, so both maximums jump to 99999. A
            // later output only replaces them if it is larger still.
            if (o.Width == 0 || o.Height == 0) { maxw = maxh = 99999; }
            else
            {
                if (o.Width  > maxw) { maxw  = o.Width; }
                if (o.Height > maxh) { maxh = o.Height; }
            }
        }
    }

    static public void Resize(Stream s, IEnumerable<OutputSpec> outputs)
    {
        ComputeMaximums(outputs, out int maxw, out int maxh);
        using var bmp = Bitmap.FromStream(s, maxw, maxh);
        Resize(bmp, outputs);
    }

    static public void Resize(byte[] bs, int len, IEnumerable<OutputSpec> outputs)
    {
        ComputeMaximums(outputs, out int maxw, out int maxh);
        using var bmp = Bitmap.FromBytes(bs, len, maxw, maxh);
        Resize(bmp, outputs);
    }

    static public void Resize(byte[] bs, IEnumerable<OutputSpec> outputs)
    {
        ComputeMaximums(outputs, out int maxw, out int maxh);
        using var bmp = Bitmap.FromBytes(bs, maxw, maxh);
        Resize(bmp, outputs);
    }

    static public void Resize(string file, IEnumerable<OutputSpec> outputs)
    {
        ComputeMaximums(outputs, out int maxw, out int maxh);
        using var bmp = Bitmap.FromFile(file, maxw, maxh);
        Resize(bmp, outputs);
    }

    static public void Resize(Bitmap inbmp, IEnumerable<OutputSpec> outputs)
    {
        var bitmaps = new Dictionary<ulong, Bitmap>();

        foreach (var o in outputs)
        {
            // Packs the width into the high 32 bits and the height into the low 32 bits. For
            // example, 200x100 gives 0x000000C8_00000064. The key uses the requested values, so a
            // 0 is keyed as 0 before it is replaced.
            var key = (((ulong)o.Width) << 32) | (uint)o.Height;
            if (!bitmaps.TryGetValue(key, out Bitmap res))
            {
                var outh = o.Height == 0 ? inbmp.Height : o.Height;
                var outw = o.Width  == 0 ? inbmp.Width  : o.Width;
                // Scales a shallow clone, so inbmp itself stays at its loaded size and can be used
                // for later outputs.
                res = inbmp.ShallowClone();
                res.Scale(outw, outh);
                bitmaps[key] = res;
            }
            // Outputs that share a size also share res. The object Save returns is disposed at
            // once.
            res.Save(o.Path, o.Format).Dispose();
        }

        // Only the scaled copies are disposed here; inbmp belongs to the caller.
        foreach (var bmp in bitmaps.Values) { bmp.Dispose(); }
    }
}
