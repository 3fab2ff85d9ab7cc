using System.Runtime.InteropServices;

// Native types that Module1 works on through raw byte offsets. Each is opaque: only its size is
// declared.

namespace CrtImplementationDetails
{
    /// <summary>Start-up progress marker of the module's initialisation statics.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 4)]
    internal struct Progress { }
}

/// <summary>Fibre end-face image; the byte offsets are listed in the Module1 members that use them.</summary>
[StructLayout(LayoutKind.Sequential, Size = 672)]
internal struct VipImage { }

/// <summary>Bytes 0-2 red, green and blue, byte 3 grey (see Module1.SetPixel).</summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct VipColor { }

/// <summary>Analysis state: ints at 0-16, the analysed flag byte at 20, ints at 24 and 28.</summary>
[StructLayout(LayoutKind.Sequential, Size = 32)]
internal struct Analyze
{
    /// <summary>One connected defect; the spans at 8/12 and 16/20, pixel count at 24, scratch flag at 28.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 56)]
    internal struct Defect { }

    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct PointD { }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal struct CircleD { }
}

/// <summary>PDF report generator; the byte offsets are listed in Module1's VipReportGenerator members.</summary>
[StructLayout(LayoutKind.Sequential, Size = 172)]
internal struct VipReportGenerator { }

internal static class std
{
    /// <summary>Vector of PointD: first, last and end of storage as 4-byte pointers.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct vector_PointD { }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct allocator_wchar_t { }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct allocator_PointD { }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal struct _String_val
    {
        [StructLayout(LayoutKind.Sequential, Size = 16)]
        internal struct _Bxty { }
    }

    [StructLayout(LayoutKind.Sequential, Size = 24)]
    internal struct wstring { }

    /// <summary>Random engine adapter: function pointer, bit count and mask (InitRandomEngine).</summary>
    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct _Rng_from_urng { }

    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct al { }

    /// <summary>Vector of uint: first, last and end of storage as 4-byte pointers.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct vector_uint { }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct allocator_uint { }

    /// <summary>Vector of short: first, last and end of storage as 4-byte pointers.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 12)]
    internal struct vector_short { }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct allocator_short { }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct _Rand_urng_from_func { }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct _Unused_parameter { }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct _General_ptr_iterator_tag { }
}

/// <summary>C runtime FILE; only handled through pointers.</summary>
[StructLayout(LayoutKind.Sequential, Size = 32)]
internal struct _iobuf { }

[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct png_struct_def { }

[StructLayout(LayoutKind.Sequential, Size = 1)]
internal struct png_info_def { }

/// <summary>One palette entry: red, green, blue.</summary>
[StructLayout(LayoutKind.Sequential, Size = 3)]
internal struct png_color_struct { }

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct __std_exception_data { }

[StructLayout(LayoutKind.Sequential, Size = 36)]
internal struct _stat64i32 { }

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _s__ThrowInfo { }

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct _EXCEPTION_POINTERS { }
