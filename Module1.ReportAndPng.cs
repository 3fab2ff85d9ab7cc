/*
 * Holds the texts for a one-page PDF report and reads and writes PNG files through libpng. Each
 * setter stores its own UTF-16 copy of a caller's string through SetReportText, and destruct frees
 * all five copies. generateReportEnd reads the texts back through GetReportText, can load the
 * custom logo with ReadPng, builds every PDF object in memory and then writes the file in one
 * call. construct must run before any setter, because SetReportText frees whatever pointer the
 * field already holds. WritePng stands apart from the report and writes a caller's pixel buffer to
 * a file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

/// <summary>
/// The PDF report and PNG writing. A VipReportGenerator holds its texts as 4-byte pointers to
/// copies it owns: customer 0, location 4, operator 8, notes 12, logo path 16; then the flags
/// include logo (byte 20) and include custom logo (byte 21).
/// </summary>
internal partial class Module1
{
    /// <summary>
    /// The name is relative, so the report lands in the process's current directory and replaces
    /// any earlier report there.
    /// </summary>
    internal const string ReportFileName = "VipReport.pdf";

    /// <summary>
    /// Both png_create_*_struct calls receive this string, and libpng compares it with its own
    /// version.
    /// </summary>
    private const string PngVersion = "1.6.39";

    /// <summary>
    /// The three null arguments passed below leave libpng's default error and warning handlers in
    /// place.
    /// </summary>
    [DllImport("libpng16.so.16", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe png_struct_def* png_create_read_struct(sbyte* p0, void* p1, void* p2, void* p3);

    [DllImport("libpng16.so.16", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe png_struct_def* png_create_write_struct(sbyte* p0, void* p1, void* p2, void* p3);

    internal static unsafe VipReportGenerator* VipReportGenerator_construct(VipReportGenerator* generator)
    {
        // Zeroing sets every text pointer to null and both include flags to false.
        new Span<byte>(generator, sizeof(VipReportGenerator)).Clear();
        return generator;
    }

    internal static unsafe void VipReportGenerator_destruct(VipReportGenerator* generator)
    {
        // Offsets 0, 4, 8, 12 and 16 are the five text pointers, and passing null frees each one
        // and leaves it 0; the flags at 20 and 21 are left as they are.
        for (int offset = 0; offset <= 16; offset += 4)
        {
            SetReportText(generator, offset, null);
        }
    }

    /// <summary>
    /// Replaces the text at offset with a copy of str; a null str leaves none.
    /// </summary>
    private static unsafe void SetReportText(VipReportGenerator* generator, int offset, char* str)
    {
        // The field holds the text pointer as a 4-byte int.
        int* field = (int*)((nint)generator + offset);
        deleteArray((void*)*field);
        *field = 0;
        if (str != null)
        {
            // The length counts the terminator. For "ab" the loop checks str[0], str[1] and str[2]
            // = '\0' and stops with length 3, so 6 bytes are copied, terminator included.
            int length = 1;
            while (str[length - 1] != '\0')
            {
                length++;
            }

            char* copy = (char*)newArray((uint)(length * 2));
            Buffer.MemoryCopy(str, copy, length * 2, length * 2);
            *field = (int)copy;
        }
    }

    private static unsafe string GetReportText(VipReportGenerator* generator, int offset)
    {
        char* text = (char*)*(int*)((nint)generator + offset);
        // An unset text reads as "", and generateReportEnd skips empty texts.
        return text == null ? "" : new string(text);
    }

    internal static unsafe void VipReportGenerator_setCustomer(VipReportGenerator* generator, char* str)
    {
        SetReportText(generator, 0, str);
    }

    internal static unsafe void VipReportGenerator_setLocation(VipReportGenerator* generator, char* str)
    {
        SetReportText(generator, 4, str);
    }

    internal static unsafe void VipReportGenerator_setOperator(VipReportGenerator* generator, char* str)
    {
        SetReportText(generator, 8, str);
    }

    internal static unsafe void VipReportGenerator_setNotes(VipReportGenerator* generator, char* str)
    {
        SetReportText(generator, 12, str);
    }

    internal static unsafe void VipReportGenerator_setLogoPath(VipReportGenerator* generator, char* str)
    {
        SetReportText(generator, 16, str);
    }

    internal static unsafe void VipReportGenerator_setIncludeLogo(VipReportGenerator* generator, [MarshalAs(UnmanagedType.U1)] bool include)
    {
        *(byte*)((nint)generator + 20) = (byte)(include ? 1 : 0);
    }

    internal static unsafe void VipReportGenerator_setIncludeCustomLogo(VipReportGenerator* generator, [MarshalAs(UnmanagedType.U1)] bool include)
    {
        *(byte*)((nint)generator + 21) = (byte)(include ? 1 : 0);
    }

    /// <summary>
    /// Writes a one-page PDF to ReportFileName in the current directory: the title, the custom
    /// logo (when included and readable) and a box where the product logo goes (when included) in
    /// the header, then each text that is not empty.
    /// </summary>
    internal static unsafe void VipReportGenerator_generateReportEnd(VipReportGenerator* generator)
    {
        // These are PDF text operators in points from the bottom-left of the 595 x 842 page; 16 TL
        // sets the leading that each T* moves down.
        var content = new StringBuilder("BT /F1 18 Tf 50 790 Td (Fibre End-Face Inspection Report) Tj ET\n");
        content.Append("BT /F1 11 Tf 50 740 Td 16 TL\n");
        string[] labels = { "Customer", "Location", "Operator", "Notes" };
        for (int i = 0; i < labels.Length; i++)
        {
            // i * 4 maps Customer, Location, Operator and Notes to their offsets 0, 4, 8 and 12.
            string text = GetReportText(generator, i * 4);
            if (text.Length > 0)
            {
                string[] lines = text.Split('\n');
                for (int j = 0; j < lines.Length; j++)
                {
                    // The first line of a text gets the label and later lines a four-space indent.
                    // The trailing '\r' is trimmed so that CRLF text gives the same lines as LF
                    // text.
                    content.Append("(" + PdfText((j == 0 ? labels[i] + ": " : "    ") + lines[j].TrimEnd('\r')) + ") Tj T*\n");
                }
            }
        }

        content.Append("ET\n");
        if (*(byte*)((nint)generator + 20) != 0)
        {
            // Only a stroked 100 x 50 box is drawn at (445, 770); no image is placed in it.
            content.Append("0.5 w 445 770 100 50 re S\n");
        }

        string logoObject = null;
        byte[] logo = null;
        // When ReadPng returns null the report is still written, just without the logo.
        if (*(byte*)((nint)generator + 21) != 0 && (logo = ReadPng(GetReportText(generator, 16), out int width, out int height, out bool rgb)) != null)
        {
            // The scale fits the logo into a 100 x 50 box and keeps its aspect. A 400 x 100 PNG
            // gives min(0.25, 0.5) = 0.25 and is drawn 100 x 25 at (335, 770).
            double scale = Math.Min(100.0 / width, 50.0 / height);
            content.Append(FormattableString.Invariant($"q {width * scale:0.##} 0 0 {height * scale:0.##} 335 770 cm /Logo Do Q\n"));
            // The samples go in raw and uncompressed, so Length is the byte count of ReadPng's
            // array.
            logoObject = $"<< /Type /XObject /Subtype /Image /Width {width} /Height {height} /ColorSpace /{(rgb ? "DeviceRGB" : "DeviceGray")} /BitsPerComponent 8 /Length {logo.Length} >>\nstream\n";
        }

        // Object numbers are list positions plus one: catalog 1, pages 2, page 3, font 4, content
        // 5 and logo 6. They must match the fixed "n 0 R" references, so the order must stay and
        // the logo must come last.
        var objects = new List<(string head, byte[] data)>
        {
            ("<< /Type /Catalog /Pages 2 0 R >>\n", null),
            ("<< /Type /Pages /Kids [3 0 R] /Count 1 >>\n", null),
            ("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 5 0 R /Resources << /Font << /F1 4 0 R >>"
                + (logoObject != null ? " /XObject << /Logo 6 0 R >>" : "") + " >> >>\n", null),
            ("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>\n", null),
            ($"<< /Length {Encoding.Latin1.GetByteCount(content.ToString())} >>\nstream\n", Encoding.Latin1.GetBytes(content.ToString())),
        };
        if (logoObject != null)
        {
            objects.Add((logoObject, logo));
        }

        // The file is built in memory so that each object's byte offset is known for the xref
        // table.
        using var pdf = new MemoryStream();
        // Latin-1 writes one byte per char, so string lengths and stream positions agree.
        void Write(string text) => pdf.Write(Encoding.Latin1.GetBytes(text));
        Write("%PDF-1.4\n");
        var offsets = new List<long>();
        for (int i = 0; i < objects.Count; i++)
        {
            // The offset is taken before "n 0 obj", which is where an xref entry must point.
            offsets.Add(pdf.Position);
            Write($"{i + 1} 0 obj\n{objects[i].head}");
            if (objects[i].data != null)
            {
                pdf.Write(objects[i].data);
                Write("\nendstream\n");
            }

            Write("endobj\n");
        }

        long xref = pdf.Position;
        // Entry 0 heads the free list. Each xref entry must be exactly 20 bytes, which the
        // 10-digit offset, the 5-digit generation and " n \n" give.
        Write($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
        foreach (long offset in offsets)
        {
            Write($"{offset:D10} 00000 n \n");
        }

        // startxref gives the byte offset of the xref keyword, which was saved before it was
        // written.
        Write($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        File.WriteAllBytes(ReportFileName, pdf.ToArray());
    }

    /// <summary>
    /// A PDF literal string: backslash and brackets escaped, one Latin-1 byte a char.
    /// </summary>
    private static string PdfText(string text)
    {
        // Backslashes are escaped first so that the backslashes added before brackets are not
        // doubled again: "a(b" becomes "a\(b".
        return text.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
    }

    /// <summary>
    /// Reads a PNG through libpng into 8-bit grey or RGB rows: palette images are expanded, grey
    /// below 8 bits is scaled up and alpha is dropped. Returns null for a file that cannot be
    /// opened, is no PNG or has 16-bit samples.
    /// </summary>
    private static unsafe byte[] ReadPng(string path, out int width, out int height, out bool rgb)
    {
        // The outputs are set first, so every null return leaves them 0, 0 and false.
        width = height = 0;
        rgb = false;
        byte[] name = Encoding.UTF8.GetBytes(path + "\0");
        byte[] version = Encoding.ASCII.GetBytes(PngVersion + "\0");
        _iobuf* file;
        fixed (byte* fileName = name, mode = "rb\0"u8)
        {
            file = fopen((sbyte*)fileName, (sbyte*)mode);
        }

        if (file == null)
        {
            return null;
        }

        byte* signature = stackalloc byte[8];
        png_struct_def* png = null;
        png_info_def* info = null;
        try
        {
            // The signature is checked here, and png_set_sig_bytes(png, 8) then tells libpng those
            // bytes were already read.
            if (fread(signature, 1, 8, file) != 8 || png_sig_cmp(signature, 0, 8) != 0)
            {
                return null;
            }

            fixed (byte* ver = version)
            {
                png = png_create_read_struct((sbyte*)ver, null, null, null);
            }

            info = png_create_info_struct(png);
            png_init_io(png, file);
            png_set_sig_bytes(png, 8);
            png_read_info(png, info);
            uint w, h;
            int bitDepth, colorType, interlace;
            png_get_IHDR(png, info, &w, &h, &bitDepth, &colorType, &interlace, null, null);
            // After the 16-bit rejection, png_set_packing makes each 1-, 2- or 4-bit sample fill
            // one byte, so every sample is one byte.
            if (bitDepth > 8)
            {
                return null;
            }

            png_set_packing(png);
            // Colour types 0 (grey) and 3 (palette index) have one channel, 2 RGB three, 4
            // grey-alpha two and 6 RGBA four.
            int channels = colorType switch { 2 => 3, 4 => 2, 6 => 4, _ => 1 };
            byte[] samples = new byte[(int)(w * h) * channels];
            fixed (byte* data = samples)
            {
                byte** rows = (byte**)newArray((uint)(h * sizeof(byte*)));
                for (int y = 0; y < h; y++)
                {
                    // The row pointers point into the pinned managed array, so libpng fills
                    // samples directly.
                    rows[y] = data + y * w * channels;
                }

                png_read_image(png, rows);
                png_read_end(png, info);
                deleteArray(rows);
            }

            png_color_struct* palette = null;
            int paletteSize = 0;
            if (colorType == 3)
            {
                png_get_PLTE(png, info, &palette, &paletteSize);
            }

            width = (int)w;
            height = (int)h;
            rgb = colorType == 2 || colorType == 3 || colorType == 6;
            byte[] pixels = new byte[width * height * (rgb ? 3 : 1)];
            for (int i = 0; i < width * height; i++)
            {
                // The palette index is clamped to the last entry, so an index past paletteSize
                // reads the last colour.
                byte* source = colorType == 3 ? (byte*)palette + Math.Min((int)samples[i], paletteSize - 1) * 3 : null;
                for (int c = 0; c < (rgb ? 3 : 1); c++)
                {
                    // Grey below 8 bits is scaled to 0-255: a 2-bit level 2 gives 2 * 255 / 3 =
                    // 170. Grey-alpha and RGBA keep their first 1 or 3 samples, which drops the
                    // alpha.
                    pixels[i * (rgb ? 3 : 1) + c] = source != null ? source[c]
                        : colorType == 0 ? (byte)(samples[i] * 255 / ((1 << bitDepth) - 1))
                        : samples[i * channels + c];
                }
            }

            return pixels;
        }
        finally
        {
            // The read struct is destroyed only if it was created, and the file is closed on every
            // path after it opened, early null returns included.
            if (png != null)
            {
                png_destroy_read_struct(&png, &info, null);
            }

            fclose(file);
        }
    }

    /// <summary>
    /// Writes width x height samples from pixels (8 bits, 1 channel grey or 3 channels RGB) to the
    /// file as a PNG. Returns 0, or -1 when the file cannot be opened.
    /// </summary>
    internal static unsafe int WritePng(VipImage* image, char* wsFilespec, uint pixels, int width, int height, int bitDepth, int channels)
    {
        byte[] name = Encoding.UTF8.GetBytes(new string(wsFilespec) + "\0");
        byte[] version = Encoding.ASCII.GetBytes(PngVersion + "\0");
        _iobuf* file;
        fixed (byte* fileName = name, mode = "wb\0"u8)
        {
            file = fopen((sbyte*)fileName, (sbyte*)mode);
        }

        if (file == null)
        {
            return -1;
        }

        png_struct_def* png;
        fixed (byte* ver = version)
        {
            png = png_create_write_struct((sbyte*)ver, null, null, null);
        }

        png_info_def* info = png_create_info_struct(png);
        png_init_io(png, file);
        // Colour type 2 (RGB) is used for three channels and 0 (grey) otherwise; interlace,
        // compression and filter are 0.
        png_set_IHDR(png, info, (uint)width, (uint)height, bitDepth, channels == 3 ? 2 : 0, 0, 0, 0);
        png_write_info(png, info);
        byte** rows = (byte**)newArray((uint)(height * sizeof(byte*)));
        for (int y = 0; y < height; y++)
        {
            // The row stride is width * channels * bitDepth / 8 bytes. A 640-wide 8-bit RGB image
            // gives 1920, and pixels is the buffer's address passed as a uint.
            rows[y] = (byte*)pixels + y * width * channels * bitDepth / 8;
        }

        png_write_image(png, rows);
        png_write_end(png, info);
        deleteArray(rows);
        // The image argument is not read.
        png_destroy_write_struct(&png, &info);
        fclose(file);
        return 0;
    }
}
