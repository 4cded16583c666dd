/*
 * Builds a cursor by writing a one-image .cur file into memory, with a 32-bit colour image and an
 * AND mask, and loading it through the Cursor stream constructor.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo.MapTools
{
    internal static class MapUtils
    {
        /// <summary>
        /// Creates a cursor from a bitmap, with the given hot spot (written as a 32-bit .cur image).
        /// </summary>
        public static Cursor CreateCursor(Bitmap bmp, int xHotSpot, int yHotSpot)
        {
            int width = bmp.Width, height = bmp.Height;
            // The mask uses one bit per pixel, and each row is padded to 32 bits. For width 16:
            // (16 + 31) / 32 = 1 word, so 4 bytes per row and 64 bytes for 16 rows.
            int maskSize = (width + 31) / 32 * 4 * height;
            // The image data is a 40-byte header, 4 bytes per pixel and the mask. For 16×16 that
            // is 40 + 1024 + 64 = 1128 bytes.
            int dibSize = 40 + width * height * 4 + maskSize;
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            // The file header: reserved 0, type 2 for a cursor, and one image.
            writer.Write((short)0);
            writer.Write((short)2);
            writer.Write((short)1);
            // The width and height are stored as single bytes, so only sizes up to 255 fit.
            writer.Write((byte)width);
            writer.Write((byte)height);
            writer.Write((short)0);
            // In a cursor entry, the two fields that an icon uses for planes and bit count carry
            // the hot spot.
            writer.Write((short)xHotSpot);
            writer.Write((short)yHotSpot);
            writer.Write(dibSize);
            // The image starts at offset 22: a 6-byte file header plus one 16-byte entry.
            writer.Write(22);
            writer.Write(40);
            writer.Write(width);
            // The header height is doubled because the data holds the colour image followed by the
            // mask.
            writer.Write(height * 2);
            writer.Write((short)1);
            writer.Write((short)32);
            // Compression, image size, resolution and colour counts are all left at zero.
            writer.Write(new byte[24]);
            // Rows are written bottom-up, as a positive DIB height requires.
            for (int y = height - 1; y >= 0; y--)
            {
                for (int x = 0; x < width; x++)
                {
                    // Written as a little-endian int, the ARGB value gives the B, G, R, A byte
                    // order of a 32-bit DIB.
                    writer.Write(bmp.GetPixel(x, y).ToArgb());
                }
            }
            writer.Write(new byte[maskSize]);
            // The stream is rewound so the Cursor reads the file from its first byte.
            stream.Position = 0;
            return new Cursor(stream);
        }
    }
}
