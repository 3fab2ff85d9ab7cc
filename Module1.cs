/*
 * Declares native entry points from the C runtime, libm, libpng and two KERNEL32 pointer routines,
 * and adds helpers that work directly on raw memory. The helpers fall into a few groups: label
 * merging for an Analyze record (UnionLabels while scanning, then FlattenLabels once), defect and
 * circle geometry, growth and move routines for three vector types, and a bounded random generator
 * built on rand. A large group reads and writes fields of a VipImage at fixed byte offsets.
 * Byte-stream helpers write and read little-endian integers and zero-terminated wide strings
 * through the byte pointers gb and gy, and each call advances the pointer it uses. The drawing
 * routines clip every pixel through SetPixel, and all layout arithmetic assumes 4-byte pointers
 * stored as 32-bit integers.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using CrtImplementationDetails;

internal partial class Module1
{
    /// <summary>
    /// FixedAddressValueType keeps each of these statics at one address for the whole lifetime of
    /// the field, so native code can hold a pointer to it.
    /// </summary>
    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static Progress startupProgress;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int uninitializeStarted;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static Progress nativeProgress;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int domainInitialized;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static Progress processProgress;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static bool domainEntered;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static Progress domainProgress;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_app_domain;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe void* lockHandle;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static int lockCount;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;

    [System.Runtime.CompilerServices.FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;

    /// <summary>
    /// EncodePointer and DecodePointer are a pair: a value produced by EncodePointer has to go back
    /// through DecodePointer in the same process to become usable again.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    public static extern unsafe void* DecodePointer(void* _Ptr);

    [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    public static extern unsafe void* EncodePointer(void* _Ptr);

    /// <summary>
    /// AllocateAligned calls this when allocation returns null, and its own return statement only
    /// runs if this call comes back.
    /// </summary>
    [DllImport("libc", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _invalid_parameter_noinfo_noreturn();

    /// <summary>
    /// Sizes and counts are declared as uint here and in the other C runtime imports, which matches
    /// a 32-bit size_t and the 4-byte pointer arithmetic used throughout this class.
    /// </summary>
    [DllImport("libc", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint fread(void* p0, uint p1, uint p2, _iobuf* p3);

    /// <summary>
    /// Unlike the other math and C runtime calls, hypot is bound to libm.so.6 by its full library
    /// name.
    /// </summary>
    [DllImport("libm.so.6", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern double hypot(double p0, double p1);

    [DllImport("libc", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxQueryExceptionSize();

    [DllImport("libc", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

    [DllImport("libc", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxDetectRethrow(void* p0);

    [DllImport("libc", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

    [DllImport("libc", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    [DllImport("libc", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint fwrite(void* p0, uint p1, uint p2, _iobuf* p3);

    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void delete(void* p0, uint p1);

    /// <summary>
    /// RandomBelow calls this repeatedly and throws away any result above the mask that
    /// InitRandomEngine stores in the engine.
    /// </summary>
    [DllImport("libc", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int rand();

    [DllImport("libc", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __std_exception_copy(__std_exception_data* p0, __std_exception_data* p1);

    [DllImport("libc", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void vf(sbyte* p0);

    [DllImport("libc", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int fclose(_iobuf* p0);

    [DllImport("libc", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe _iobuf* __acrt_iob_func(uint p0);

    [DllImport("libc", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe _iobuf* fopen(sbyte* p0, sbyte* p1);

    [DllImport("libc", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);

    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void deleteArray(void* p0, uint p1);

    [DllImport("libc", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __std_exception_destroy(__std_exception_data* p0);

    [DllImport("libc", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void exit(int p0);

    /// <summary>
    /// Every Set text accessor below copies through this call. wcsncpy stops at the given count and
    /// pads shorter text with zeros up to that count.
    /// </summary>
    [DllImport("libc", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* wcsncpy(char* p0, char* p1, uint p2);

    [DllImport("libc", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint wcstombs(sbyte* p0, char* p1, uint p2);

    /// <summary>
    /// The uint and short move and copy helpers use memmove, so their source and destination ranges
    /// may overlap.
    /// </summary>
    [DllImport("libc", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* memmove(void* p0, void* p1, uint p2);

    [DllImport("libc", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int _fstat64i32(int p0, _stat64i32* p1);

    [DllImport("libc", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe _iobuf* _wfopen(char* p0, char* p1);

    [DllImport("libc", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int fileno(_iobuf* p0);

    /// <summary>
    /// The libpng16 imports cover both reading and writing. libpng expects each side in this order:
    /// init_io, then read_info or write_info, then the image rows, then read_end or write_end, and
    /// finally the matching destroy call.
    /// </summary>
    [DllImport("libpng16.so.16", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void png_error(png_struct_def* p0, sbyte* p1);

    [DllImport("libpng16.so.16", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void png_write_end(png_struct_def* p0, png_info_def* p1);

    [DllImport("libpng16.so.16", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint png_get_IHDR(png_struct_def* p0, png_info_def* p1, uint* p2, uint* p3, int* p4, int* p5, int* p6, int* p7, int* p8);

    [DllImport("libpng16.so.16", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe png_info_def* png_create_info_struct(png_struct_def* p0);

    [DllImport("libpng16.so.16", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint png_get_PLTE(png_struct_def* p0, png_info_def* p1, png_color_struct** p2, int* p3);

    [DllImport("libpng16.so.16", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void png_read_end(png_struct_def* p0, png_info_def* p1);

    [DllImport("libpng16.so.16", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void png_set_IHDR(png_struct_def* p0, png_info_def* p1, uint p2, uint p3, int p4, int p5, int p6, int p7, int p8);

    [DllImport("libpng16.so.16", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void png_destroy_read_struct(png_struct_def** p0, png_info_def** p1, png_info_def** p2);

    [DllImport("libpng16.so.16", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void png_set_sig_bytes(png_struct_def* p0, int p1);

    /// <summary>
    /// png_sig_cmp returns zero when the given bytes match the PNG signature. png_set_sig_bytes
    /// then tells the reader how many of those bytes were already consumed.
    /// </summary>
    [DllImport("libpng16.so.16", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int png_sig_cmp(byte* p0, uint p1, uint p2);

    [DllImport("libpng16.so.16", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void png_read_info(png_struct_def* p0, png_info_def* p1);

    [DllImport("libpng16.so.16", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void png_set_packing(png_struct_def* p0);

    [DllImport("libpng16.so.16", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void png_init_io(png_struct_def* p0, _iobuf* p1);

    [DllImport("libpng16.so.16", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void png_write_image(png_struct_def* p0, byte** p1);

    [DllImport("libpng16.so.16", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void png_write_info(png_struct_def* p0, png_info_def* p1);

    [DllImport("libpng16.so.16", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* png_get_io_ptr(png_struct_def* p0);

    [DllImport("libpng16.so.16", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void png_read_image(png_struct_def* p0, byte** p1);

    [DllImport("libpng16.so.16", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void png_destroy_write_struct(png_struct_def** p0, png_info_def** p1);

    [DllImport("libc", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe uint mbstowcs(char* p0, sbyte* p1, uint p2);

    [DllImport("libc", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    [DllImport("libc", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void terminate();

    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* _getFiberPtrId();

    [DllImport("libc", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();

    [DllImport("libc", CallingConvention = CallingConvention.StdCall, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint p0);

    [DllImport("libc", CallingConvention = CallingConvention.Cdecl, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void abort();

    [SuppressUnmanagedCodeSecurity]
    internal static extern void __security_init_cookie();

    /// <summary>
    /// Resets an Analyze record in the caller's memory. It writes 1 to the ints at offsets 24 and
    /// 28, zero to the byte at 20 and to the five ints at offsets 0 through 16, and returns the
    /// same pointer so the call can be chained.
    /// </summary>
    internal static unsafe Analyze* InitAnalyze(Analyze* analyze)
    {
        *(int*)((nint)analyze + 24) = 1;
        *(int*)((nint)analyze + 28) = 1;
        df = false;
        *(sbyte*)((nint)analyze + 20) = 0;
        *(int*)analyze = 0;
        *(int*)((nint)analyze + 4) = 0;
        *(int*)((nint)analyze + 8) = 0;
        *(int*)((nint)analyze + 12) = 0;
        *(int*)((nint)analyze + 16) = 0;
        return analyze;
    }

    /// <summary>
    /// Nothing to release: InitAnalyze only writes plain values into memory that the caller owns.
    /// </summary>
    internal static unsafe void DestroyAnalyze(Analyze* analyze)
    {
    }

    /// <summary>
    /// Builds a jagged matrix with height rows of width zeroed ints. For example, width 3 and
    /// height 2 gives one pointer table with two 4-byte slots and two rows of 12 bytes each. Only
    /// FreeIntMatrix, given the same height, releases all of it.
    /// </summary>
    internal static unsafe int** AllocIntMatrix(int width, int height)
    {
        int row;
        // calloc zero-fills, so every row pointer starts at zero. With a height of zero, no row is
        // allocated and only this table comes back.
        int** rows = (int**)calloc((uint)height, 4u);
        row = 0;
        if (0 < height)
        {
            // Each row pointer is written into a 4-byte slot, row * 4 bytes into the table. This
            // is where the layout depends on 32-bit pointers.
            do
            {
                *(int*)(row * 4 + (nint)rows) = (int)calloc((uint)width, 4u);
                row = row + 1;
            }
            while (row < height);
        }

        return rows;
    }

    /// <summary>
    /// Frees each row and then the table. The height must match the one given to AllocIntMatrix: a
    /// smaller value leaves rows allocated, and a larger one reads slots past the table.
    /// </summary>
    internal static unsafe void FreeIntMatrix(int** p, int height)
    {
        int row = 0;
        if (0 < height)
        {
            do
            {
                free((void*)*(int*)(row * 4 + (nint)p));
                row = row + 1;
            }
            while (row < height);
        }

        // The table is freed last because the loop above still reads row pointers out of it.
        free((void*)p);
    }

    /// <summary>
    /// Same layout as AllocIntMatrix, but each row holds width zeroed bytes. Release it only with
    /// FreeByteMatrix and the same height.
    /// </summary>
    internal static unsafe byte** AllocByteMatrix(int width, int height)
    {
        int row;
        byte** rows = (byte**)calloc((uint)height, 4u);
        row = 0;
        if (0 < height)
        {
            do
            {
                *(int*)(row * 4 + (nint)rows) = (int)calloc((uint)width, 1u);
                row = row + 1;
            }
            while (row < height);
        }

        return rows;
    }

    /// <summary>
    /// Counterpart of AllocByteMatrix: frees the height rows first, then the pointer table.
    /// </summary>
    internal static unsafe void FreeByteMatrix(byte** p, int height)
    {
        int row = 0;
        if (0 < height)
        {
            do
            {
                free((void*)*(int*)(row * 4 + (nint)p));
                row = row + 1;
            }
            while (row < height);
        }

        free((void*)p);
    }

    /// <summary>
    /// Merges the sets holding first and second in a union-find parent array and returns the
    /// surviving root. Each root's chain is walked with path halving, which points every visited
    /// entry at its grandparent. The larger root is then linked under the smaller one. Provided
    /// every entry starts as its own index, each parent index therefore stays at or below its own
    /// index, and FlattenLabels depends on that.
    /// </summary>
    internal static unsafe int UnionLabels(Analyze* analyze, int* parents, int first, int second)
    {
        int rootSecond;
        int rootFirst = first;
        int* secondCursor, firstCursor;
        int secondNext;
        int* secondSlot;
        int firstNext;
        // Trace for parents = [0,0,1,3], first = 2, second = 3: entry 2 is rewritten to 0 on the
        // way up, so rootFirst is 0. Entry 3 is already a root. Entry 3 is then set to 0 and the
        // call returns 0.
        int* firstSlot = (int*)(first * 4 + (nint)parents);
        if (first != *firstSlot)
        {
            firstCursor = firstSlot;
            // Writes the grandparent into the current slot and then moves to it. This both halves
            // the path and advances the walk.
            do
            {
                firstNext = *(int*)(*firstCursor * 4 + (nint)parents);
                *firstCursor = firstNext;
                rootFirst = firstNext;
                firstCursor = (int*)(rootFirst * 4 + (nint)parents);
            }
            while (rootFirst != *firstCursor);
        }

        // The second chain is compressed the same way. When both inputs already share a root, the
        // final store writes that root onto itself and nothing changes.
        rootSecond = second;
        secondSlot = (int*)(second * 4 + (nint)parents);
        if (second != *secondSlot)
        {
            secondCursor = secondSlot;
            do
            {
                secondNext = *(int*)(*secondCursor * 4 + (nint)parents);
                *secondCursor = secondNext;
                rootSecond = secondNext;
                secondCursor = (int*)(rootSecond * 4 + (nint)parents);
            }
            while (rootSecond != *secondCursor);
        }

        // Picking the smaller root as the survivor is what keeps each entry's parent index at or
        // below its own index.
        if (rootFirst < rootSecond)
        {
            *(int*)(rootSecond * 4 + (nint)parents) = rootFirst;
            return rootFirst;
        }

        *(int*)(rootFirst * 4 + (nint)parents) = rootSecond;
        return rootSecond;
    }

    /// <summary>
    /// Renumbers the roots as 0, 1, 2… in index order and gives every other entry the compact label
    /// of its root. It returns the number of distinct labels, or 0 when counts is not positive.
    /// Call it once, after all UnionLabels calls.
    /// </summary>
    internal static unsafe int FlattenLabels(Analyze* analyze, int* parents, int counts)
    {
        int index;
        int labelCount = 0;
        index = 0;
        if (0 < counts)
        {
            do
            {
                int parent = *(int*)(index * 4 + (nint)parents);
                // Because a parent index is never above its child, the parent's slot has already
                // been rewritten to the final compact label. Example: [0,0,2,1] becomes [0,0,1,0]
                // and the call returns 2.
                if (index == parent)
                {
                    *(int*)(index * 4 + (nint)parents) = labelCount;
                    labelCount = labelCount + 1;
                }
                else
                {
                    *(int*)(index * 4 + (nint)parents) = *(int*)(parent * 4 + (nint)parents);
                }

                index = index + 1;
            }
            while (index < counts);
        }

        return labelCount;
    }

    /// <summary>
    /// For each of actualCount records in a 56-byte stride, measures the Euclidean length between
    /// two stored coordinate pairs. It sets the int at offset 28 to 1 when the int at offset 24,
    /// divided by that length, is at most 1.2 times length / 30, which simplifies to length / 25.
    /// The flag is only ever set here, never cleared.
    /// </summary>
    internal static unsafe void MarkSmallDefects(Analyze* analyze, int** enumerated, int w, int h, Analyze.Defect* defectsList, int actualCount)
    {
        if (0 < actualCount)
        {
            // The cursor starts 16 bytes into each record. Relative to the record start, it reads
            // spans from offsets 16/20 and 8/12, the value from offset 24, and writes the flag at
            // offset 28.
            Analyze.Defect* cursor = (Analyze.Defect*)((nint)defectsList + 16);
            int remaining = actualCount;
            do
            {
                float limit, length;
                int spanX = *(int*)((nint)cursor + 4) - *(int*)cursor;
                int spanY = *(int*)((nint)cursor - 4) - *(int*)((nint)cursor - 8);
                // Example: spans 30 and 40 give a length of 50 and a threshold of 2.0, so any
                // value up to 100 gets flagged. When the length is 0, a positive value divides to
                // infinity and is not flagged.
                length = (float)System.Math.Sqrt((double)(float)(spanY * spanY + spanX * spanX));
                limit = (float)(length / 30.0);
                if ((double)(float)(*(int*)((nint)cursor + 8)) / (double)length <= (float)(limit * 0.2 + limit))
                {
                    *(int*)((nint)cursor + 12) = 1;
                }

                // Moves to the next record. Records are 56 bytes apart, and remaining counts down
                // to zero.
                cursor = (Analyze.Defect*)((nint)cursor + 56);
                remaining = remaining - 1;
            }
            while ((uint)remaining > 0U);
        }
    }

    /// <summary>
    /// Euclidean distance between points whose x and y are doubles at offsets 0 and 8. For example,
    /// (0,0) and (3,4) give 5.
    /// </summary>
    internal static unsafe double Distance(Analyze* analyze, Analyze.PointD* p1, Analyze.PointD* p2)
    {
        double dy;
        double dx = *(double*)p1 - *(double*)p2;
        dy = *(double*)((nint)p1 + 8) - *(double*)((nint)p2 + 8);
        return System.Math.Sqrt(dy * dy + dx * dx);
    }

    /// <summary>
    /// Fills circle with the smallest circle through two points: the center is their midpoint and
    /// the radius is half their distance. For example, (0,0) and (6,8) give center (3,4) and radius
    /// 5. It returns the circle pointer so the call can be chained.
    /// </summary>
    internal static unsafe Analyze.CircleD* CircleFromDiameter(Analyze* analyze, Analyze.CircleD* circle, Analyze.PointD* p1, Analyze.PointD* p2)
    {
        *(double*)((nint)circle + 16) = 0.0;
        *(double*)circle = (*(double*)p1 + *(double*)p2) * 0.5;
        *(double*)((nint)circle + 8) = (*(double*)((nint)p1 + 8) + *(double*)((nint)p2 + 8)) * 0.5;
        *(double*)((nint)circle + 16) = Distance(analyze, p1, p2) * 0.5;
        return circle;
    }

    /// <summary>
    /// Empties the vector by setting its end pointer (offset 4) equal to its start pointer (offset
    /// 0). The capacity pointer at offset 8 is untouched, so the storage is kept for reuse.
    /// </summary>
    internal static unsafe void PointVectorClear(std.vector_PointD* vector)
    {
        *(int*)((nint)vector + 4) = *(int*)vector;
    }

    internal static unsafe void PointVectorTidy(std.vector_PointD* vector)
    {
        VectorTidy((int*)vector);
    }

    internal static unsafe void PointVectorDestroyRange(std.vector_PointD* vector, Analyze.PointD* _First, Analyze.PointD* _Last)
    {
    }

    /// <summary>
    /// Chooses a new capacity for a vector of 16-byte points: 1.5 times the current capacity, or
    /// the requested size if that is larger. Example: capacity 10 with a request for 12 gives 15,
    /// and a request for 20 gives 20.
    /// </summary>
    internal static unsafe uint PointVectorGrowth(std.vector_PointD* vector, uint _Newsize)
    {
        // The capacity is the byte distance from the start to the end of storage, shifted right by
        // 4 because each element is 16 bytes.
        uint capacity = (uint)(*(int*)((nint)vector + 8) - *(int*)vector >> 4);
        uint grown;
        uint half = capacity >> 1;
        // When adding half would pass the 268435455-element limit, the requested size is returned
        // unchanged instead of the 1.5x value. This check also keeps half + capacity from
        // wrapping.
        if (capacity > 268435455U - half)
        {
            return _Newsize;
        }

        grown = half + capacity;
        uint result;
        if (grown >= _Newsize)
        {
            result = grown;
        }
        else
        {
            result = _Newsize;
        }

        return result;
    }

    /// <summary>
    /// Forwards to the overload that takes a tag and an unused-parameter marker. Those two default
    /// values only select which overload runs.
    /// </summary>
    internal static unsafe Analyze.PointD* PointUninitializedMove(Analyze.PointD* _First, Analyze.PointD* _Last, Analyze.PointD* _Dest, std.allocator_PointD* _Al)
    {
        std._Unused_parameter unused;
        std._General_ptr_iterator_tag tag;
        return PointUninitializedMove(_First, _Last, _Dest, _Al, tag, unused);
    }

    /// <summary>
    /// Stores the random source in the first slot, then works out how many bits each draw
    /// contributes. Starting from 32 bits and an all-ones mask, it shifts right until the mask is
    /// at most 32767, which takes 17 steps and leaves 15 bits and a mask of 32767. RandomBelow
    /// reads both values.
    /// </summary>
    internal static unsafe std._Rng_from_urng* InitRandomEngine(std._Rng_from_urng* engine, std._Rand_urng_from_func* _Func)
    {
        *(int*)engine = (int)_Func;
        *(int*)((nint)engine + 4) = 32;
        *(int*)((nint)engine + 8) = -1;
        uint mask;
        uint bits = 32U;
        mask = uint.MaxValue;
        // The 32 and -1 written above are only starting points; this loop replaces them before the
        // engine is returned.
        do
        {
            bits = bits - 1U;
            mask = mask >> 1;
        }
        while (32767U < mask);

        *(int*)((nint)engine + 4) = (int)bits;
        *(int*)((nint)engine + 8) = (int)mask;
        return engine;
    }

    /// <summary>
    /// Allocates with room to return a 32-byte-aligned pointer, and stores the raw allocation
    /// pointer in the 4 bytes just before it. Anything that releases this block has to read that
    /// stored pointer back.
    /// </summary>
    internal static unsafe void* AllocateAligned(uint _Bytes)
    {
        // 35 extra bytes is 31 bytes of worst-case alignment padding plus 4 bytes for the stored
        // raw pointer.
        uint size = _Bytes + 35U;
        uint clamped;
        // If adding 35 wraps past uint.MaxValue, the sum ends up at or below _Bytes, so the
        // request is clamped to uint.MaxValue.
        if (size > _Bytes)
        {
            clamped = size;
        }
        else
        {
            clamped = uint.MaxValue;
        }

        size = clamped;
        uint raw = (uint)@new(size);
        if (raw != 0U)
        {
            // Masking with 0xFFFFFFE0 rounds down to a multiple of 32. Example: raw 0x1004 plus 35
            // is 0x1027, which rounds to 0x1020, and raw is stored at 0x101C. The gap between raw
            // and aligned is always between 4 and 35 bytes.
            void* aligned = (void*)(raw + 35U & 4294967264U);
            *(int*)((nint)aligned - 4) = (int)raw;
            return aligned;
        }
        else
        {
            _invalid_parameter_noinfo_noreturn();
            return null;
        }
    }

    internal static unsafe void RandomEngineDestroy(std.al* engine)
    {
    }

    /// <summary>
    /// Returns a uniformly distributed value in [0, _Index) built from 15-bit rand draws. _Index
    /// must be at least 1. When it is 1, the loops are skipped and the result is 0.
    /// </summary>
    internal static unsafe int RandomBelow(std._Rng_from_urng* engine, int _Index)
    {
        uint value, range;
        // Rejection step: draws falling in the last incomplete block of _Index values are retried.
        // Example: with _Index 10 and range 32767, the bucket limit is 3276, so draws from 32760
        // to 32767 repeat and 0 to 32759 map evenly onto 0 to 9.
        do
        {
            value = 0U;
            range = 0U;
            // Comparing against _Index - 1 as unsigned means one 15-bit draw is enough for any
            // _Index up to 32768. Larger values concatenate more draws.
            if (0U < (uint)(_Index - 1))
            {
                do
                {
                    // The shift by the bit count is split into bits - 1 and then 1. C# masks a
                    // 32-bit shift count to five bits, so a single shift by 32 would change
                    // nothing, while two steps correctly clear the value.
                    value = value << *(int*)((nint)engine + 4) - 1 << 1;
                    uint sample;
                    do
                    {
                        sample = (uint)rand();
                    }
                    while (sample > (uint)(*(int*)((nint)engine + 8)));

                    value = value | sample;
                    // range grows alongside value as a pattern of all-ones bits, so it is always
                    // the largest value the draws so far could produce.
                    range = range << *(int*)((nint)engine + 4) - 1 << 1 | (uint)(*(int*)((nint)engine + 8));
                }
                while (range < (uint)(_Index - 1));
            }
        }
        while (value / (uint)_Index >= range / (uint)_Index && (int)(range % (uint)_Index) != _Index - 1);

        // Because of the rejection above, every remainder from 0 to _Index - 1 is reached by the
        // same number of accepted draws.
        return (int)(value % (uint)_Index);
    }

    /// <summary>
    /// The render mode is the uint at offset 612. ResetRenderMode puts it back to 2.
    /// </summary>
    internal static unsafe uint GetRenderMode(VipImage* image)
    {
        return (uint)(*(int*)((nint)image + 612));
    }

    internal static unsafe void SetRenderMode(VipImage* image, uint val)
    {
        *(int*)((nint)image + 612) = (int)val;
    }

    internal static unsafe void ResetRenderMode(VipImage* image)
    {
        *(int*)((nint)image + 612) = 2;
    }

    /// <summary>
    /// Clears the flag that IsLoaded reads, frees each of the four arrays at offsets 524, 532, 540
    /// and 544 that is non-null, and zeroes the shorts at 520, 522, 528 and 536. After this,
    /// GetBufferWidth, GetBufferHeight and GetBufferDepth return 0.
    /// </summary>
    internal static unsafe void ReleaseBuffers(VipImage* image)
    {
        *(sbyte*)((nint)image + 668) = 0;
        // Each pointer is set to null after it is freed, so a second ReleaseBuffers call skips it
        // instead of freeing it again.
        uint buffer = (uint)(*(int*)((nint)image + 524));
        if (buffer != 0U)
        {
            deleteArray((void*)buffer);
            *(int*)((nint)image + 524) = 0;
        }

        buffer = (uint)(*(int*)((nint)image + 532));
        if (buffer != 0U)
        {
            deleteArray((void*)buffer);
            *(int*)((nint)image + 532) = 0;
        }

        buffer = (uint)(*(int*)((nint)image + 540));
        if (buffer != 0U)
        {
            deleteArray((void*)buffer);
            *(int*)((nint)image + 540) = 0;
        }

        buffer = (uint)(*(int*)((nint)image + 544));
        if (buffer != 0U)
        {
            deleteArray((void*)buffer);
            *(int*)((nint)image + 544) = 0;
        }

        *(short*)((nint)image + 520) = 0;
        *(short*)((nint)image + 522) = 0;
        *(short*)((nint)image + 528) = 0;
        *(short*)((nint)image + 536) = 0;
    }

    /// <summary>
    /// Reflects the flag that VipImage_setImage sets and ReleaseBuffers clears.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsLoaded(VipImage* image)
    {
        return *(byte*)((nint)image + 668) != 0;
    }

    /// <summary>
    /// The buffer width, height and depth are ushorts at offsets 520, 522 and 528, so each is in
    /// the range 0 to 65535. ReleaseBuffers resets all three.
    /// </summary>
    internal static unsafe int GetBufferDepth(VipImage* image)
    {
        return *(ushort*)((nint)image + 528);
    }

    internal static unsafe int GetBufferWidth(VipImage* image)
    {
        return *(ushort*)((nint)image + 520);
    }

    internal static unsafe int GetBufferHeight(VipImage* image)
    {
        return *(ushort*)((nint)image + 522);
    }

    internal static unsafe void StringDestroy(std.wstring* text)
    {
    }

    internal static unsafe void StringBufferDestroy(std._String_val._Bxty* buffer)
    {
    }

    internal static unsafe uint StringMaxSize(std.allocator_wchar_t* allocator)
    {
        return 2147483647U;
    }

    /// <summary>
    /// Copies at most 32 wide characters into the 64-byte field at offset 68 and pads shorter text
    /// with zeros. The field ends exactly where SetTextB's field at offset 132 begins.
    /// </summary>
    internal static unsafe void SetTextA(VipImage* image, char* str)
    {
        wcsncpy((char*)((nint)image + 68), str, 32U);
    }

    /// <summary>
    /// Copies the zero-terminated field at offset 68 into str, including the terminator, and
    /// returns str. A single byte offset between the two buffers lets one pointer walk both. str
    /// must have room for the text plus its terminator.
    /// </summary>
    internal static unsafe char* GetTextA(VipImage* image, char* str)
    {
        VipImage* source;
        short ch;
        VipImage* start = (VipImage*)((nint)image + 68);
        source = start;
        int offset = (int)((nint)str - (nint)start);
        do
        {
            ch = *(short*)source;
            *(short*)(offset + (nint)source) = ch;
            source = (VipImage*)((nint)source + 2);
        }
        while (ch != 0);

        return str;
    }

    /// <summary>
    /// Same scheme as SetTextA, but the 32-character field starts at offset 132 and ends at 196,
    /// where SetTextC's field begins.
    /// </summary>
    internal static unsafe void SetTextB(VipImage* image, char* str)
    {
        wcsncpy((char*)((nint)image + 132), str, 32U);
    }

    internal static unsafe char* GetTextB(VipImage* image, char* str)
    {
        VipImage* source;
        short ch;
        VipImage* start = (VipImage*)((nint)image + 132);
        source = start;
        int offset = (int)((nint)str - (nint)start);
        do
        {
            ch = *(short*)source;
            *(short*)(offset + (nint)source) = ch;
            source = (VipImage*)((nint)source + 2);
        }
        while (ch != 0);

        return str;
    }

    /// <summary>
    /// The third 32-character text field, at offsets 196 to 260. The description field follows it
    /// directly.
    /// </summary>
    internal static unsafe void SetTextC(VipImage* image, char* str)
    {
        wcsncpy((char*)((nint)image + 196), str, 32U);
    }

    internal static unsafe char* GetTextC(VipImage* image, char* str)
    {
        VipImage* source;
        short ch;
        VipImage* start = (VipImage*)((nint)image + 196);
        source = start;
        int offset = (int)((nint)str - (nint)start);
        do
        {
            ch = *(short*)source;
            *(short*)(offset + (nint)source) = ch;
            source = (VipImage*)((nint)source + 2);
        }
        while (ch != 0);

        return str;
    }

    /// <summary>
    /// The description field takes up to 128 wide characters (256 bytes) from offset 260. It ends
    /// at 516, just before the buffer dimension shorts.
    /// </summary>
    internal static unsafe void SetDescription(VipImage* image, char* str)
    {
        wcsncpy((char*)((nint)image + 260), str, 128U);
    }

    internal static unsafe char* GetDescription(VipImage* image, char* str)
    {
        VipImage* source;
        short ch;
        VipImage* start = (VipImage*)((nint)image + 260);
        source = start;
        int offset = (int)((nint)str - (nint)start);
        do
        {
            ch = *(short*)source;
            *(short*)(offset + (nint)source) = ch;
            source = (VipImage*)((nint)source + 2);
        }
        while (ch != 0);

        return str;
    }

    /// <summary>
    /// True when the pointer at offset 64 is non-zero. DrawOverlay draws into that same pointer.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool HasOverlayBuffer(VipImage* image)
    {
        return *(int*)((nint)image + 64) != 0;
    }

    /// <summary>
    /// The width and height are ushorts at offsets 56 and 58. SaveImage passes them on with the
    /// pixel pointer from offset 60.
    /// </summary>
    internal static unsafe uint GetWidth(VipImage* image)
    {
        return *(ushort*)((nint)image + 56);
    }

    internal static unsafe uint GetHeight(VipImage* image)
    {
        return *(ushort*)((nint)image + 58);
    }

    /// <summary>
    /// The density is a double at offset 48, stored and returned without any check.
    /// </summary>
    internal static unsafe void SetDensity(VipImage* image, double dDensity)
    {
        *(double*)((nint)image + 48) = dDensity;
    }

    internal static unsafe double GetDensity(VipImage* image)
    {
        return *(double*)((nint)image + 48);
    }

    /// <summary>
    /// The layer flags are bits 16 to 19 of the int at offset 664. Layer 1 is bit 16 (65536), and
    /// -65537 is the same mask inverted, so clearing it leaves every other bit alone.
    /// </summary>
    internal static unsafe void ShowLayer1(VipImage* image, [MarshalAs(UnmanagedType.U1)] bool show)
    {
        if (show)
        {
            *(int*)((nint)image + 664) = *(int*)((nint)image + 664) | 65536;
        }
        else
        {
            *(int*)((nint)image + 664) = *(int*)((nint)image + 664) & -65537;
        }
    }

    internal static unsafe void ShowLayer2(VipImage* image, [MarshalAs(UnmanagedType.U1)] bool show)
    {
        if (show)
        {
            *(int*)((nint)image + 664) = *(int*)((nint)image + 664) | 131072;
        }
        else
        {
            *(int*)((nint)image + 664) = *(int*)((nint)image + 664) & -131073;
        }
    }

    internal static unsafe void ShowLayer3(VipImage* image, [MarshalAs(UnmanagedType.U1)] bool show)
    {
        if (show)
        {
            *(int*)((nint)image + 664) = *(int*)((nint)image + 664) | 262144;
        }
        else
        {
            *(int*)((nint)image + 664) = *(int*)((nint)image + 664) & -262145;
        }
    }

    internal static unsafe void ShowLayer4(VipImage* image, [MarshalAs(UnmanagedType.U1)] bool show)
    {
        if (show)
        {
            *(int*)((nint)image + 664) = *(int*)((nint)image + 664) | 524288;
        }
        else
        {
            *(int*)((nint)image + 664) = *(int*)((nint)image + 664) & -524289;
        }
    }

    /// <summary>
    /// Zones share the same int at offset 664, using bit number zone. That means zones 16 to 19 are
    /// the same bits as layers 1 to 4. C# uses only the low five bits of the shift count, so zone
    /// 32 acts on bit 0.
    /// </summary>
    internal static unsafe void ShowZone(VipImage* image, int zone, [MarshalAs(UnmanagedType.U1)] bool show)
    {
        uint value = 1U << zone;
        if (show)
        {
            *(int*)((nint)image + 664) = *(int*)((nint)image + 664) | (int)value;
        }
        else
        {
            *(int*)((nint)image + 664) = *(int*)((nint)image + 664) & ~(int)value;
        }
    }

    /// <summary>
    /// Tests the same bit that ShowZone sets, with the same wrapping of the shift count.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsZoneShown(VipImage* image, int zone)
    {
        return (*(int*)((nint)image + 664) & 1 << zone) != 0;
    }

    /// <summary>
    /// Shifting right by 16 and masking with 1 reads the bit that ShowLayer1 sets. Layers 2 to 4 do
    /// the same with shifts of 17, 18 and 19.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsLayer1Shown(VipImage* image)
    {
        return (*(int*)((nint)image + 664) >>> 16 & 1) != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsLayer2Shown(VipImage* image)
    {
        return (*(int*)((nint)image + 664) >>> 17 & 1) != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsLayer3Shown(VipImage* image)
    {
        return (*(int*)((nint)image + 664) >>> 18 & 1) != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool IsLayer4Shown(VipImage* image)
    {
        return (*(int*)((nint)image + 664) >>> 19 & 1) != 0;
    }

    /// <summary>
    /// The five colors are static fields, so a change here affects every image, not only one
    /// VipImage.
    /// </summary>
    internal static void SetColorA(VipColor color)
    {
        colorA = color;
    }

    internal static VipColor GetColorA()
    {
        return colorA;
    }

    internal static void SetColorB(VipColor color)
    {
        colorB = color;
    }

    internal static VipColor GetColorB()
    {
        return colorB;
    }

    internal static void SetColorC(VipColor color)
    {
        colorC = color;
    }

    internal static VipColor GetColorC()
    {
        return colorC;
    }

    internal static void SetColorD(VipColor color)
    {
        colorD = color;
    }

    internal static VipColor GetColorD()
    {
        return colorD;
    }

    internal static void SetColorE(VipColor color)
    {
        colorE = color;
    }

    internal static VipColor GetColorE()
    {
        return colorE;
    }

    /// <summary>
    /// The module, tip and unit numbers are uints at offsets 36, 40 and 44. GetModuleName and
    /// GetTipName read the first two.
    /// </summary>
    internal static unsafe void SetModule(VipImage* image, uint nModule)
    {
        *(int*)((nint)image + 36) = (int)nModule;
    }

    internal static unsafe uint GetModule(VipImage* image)
    {
        return (uint)(*(int*)((nint)image + 36));
    }

    internal static unsafe void SetTip(VipImage* image, uint nTip)
    {
        *(int*)((nint)image + 40) = (int)nTip;
    }

    internal static unsafe uint GetTip(VipImage* image)
    {
        return (uint)(*(int*)((nint)image + 40));
    }

    internal static unsafe void SetUnit(VipImage* image, uint nUnit)
    {
        *(int*)((nint)image + 44) = (int)nUnit;
    }

    internal static unsafe uint GetUnit(VipImage* image)
    {
        return (uint)(*(int*)((nint)image + 44));
    }

    /// <summary>
    /// Writes the six date and time parts into consecutive ints at offsets 12 to 32 without range
    /// checks.
    /// </summary>
    internal static unsafe void SetDateTime(VipImage* image, uint YY, uint MM, uint DD, uint H, uint M, uint S)
    {
        *(int*)((nint)image + 12) = (int)YY;
        *(int*)((nint)image + 16) = (int)MM;
        *(int*)((nint)image + 20) = (int)DD;
        *(int*)((nint)image + 24) = (int)H;
        *(int*)((nint)image + 28) = (int)M;
        *(int*)((nint)image + 32) = (int)S;
    }

    /// <summary>
    /// Maps a tip number to a scale factor by switching on nTip - 1. A tip of 0 becomes -1 and any
    /// tip above 73 has no case, so both fall to the default of 1.0. Example: tip 30 is case 29 and
    /// gives 1.0245901639344261.
    /// </summary>
    internal static double GetTipScale(uint nTip)
    {
        double value;
        // Several case groups line up with the ranges from GetFirstTip and GetLastTip: tips 1–6,
        // 7–14, 15–21, 32–52 and 53–73 are modules 1, 2, 3, 7 and 6.
        switch ((int)nTip - 1)
        {
            case 0:
            case 1:
            case 2:
            case 3:
            case 4:
            case 5:
                value = 0.5787037037037037;
                break;
            case 6:
            case 7:
            case 8:
            case 9:
            case 10:
            case 11:
            case 12:
            case 13:
                value = 0.5630630630630631;
                break;
            case 14:
            case 15:
            case 16:
            case 17:
            case 18:
            case 19:
            case 20:
                value = 0.6648936170212766;
                break;
            case 21:
            case 22:
            case 23:
            case 24:
            case 25:
            case 26:
            case 27:
                value = 0.585480093676815;
                break;
            // Tips 29 to 31 share a value even though module 5's range ends at 29 and module 7's
            // begins at 32.
            case 28:
            case 29:
            case 30:
                value = 1.0245901639344261;
                break;
            case 31:
            case 32:
            case 33:
            case 34:
            case 35:
            case 36:
            case 37:
            case 38:
            case 39:
            case 40:
            case 41:
            case 42:
            case 43:
            case 44:
            case 45:
            case 46:
            case 47:
            case 48:
            case 49:
            case 50:
            case 51:
                value = 0.5787037037037037;
                break;
            case 52:
            case 53:
            case 54:
            case 55:
            case 56:
            case 57:
            case 58:
            case 59:
            case 60:
            case 61:
            case 62:
            case 63:
            case 64:
            case 65:
            case 66:
            case 67:
            case 68:
            case 69:
            case 70:
            case 71:
            case 72:
                value = 0.5813953488372093;
                break;
            default:
                value = 1.0;
                break;
        }

        return value;
    }

    /// <summary>
    /// First tip number for a module. Modules 4 and 5 both start at 22, so their ranges overlap.
    /// Any module outside 1 to 7 gives uint.MaxValue.
    /// </summary>
    internal static uint GetFirstTip(uint nModule)
    {
        uint value;
        switch ((int)nModule - 1)
        {
            case 0:
                value = 1U;
                break;
            case 1:
                value = 7U;
                break;
            case 2:
                value = 15U;
                break;
            case 3:
            case 4:
                value = 22U;
                break;
            case 5:
                value = 53U;
                break;
            case 6:
                value = 32U;
                break;
            default:
                value = uint.MaxValue;
                break;
        }

        return value;
    }

    /// <summary>
    /// Last tip number for a module, paired with GetFirstTip. Example: module 6 covers tips 53 to
    /// 73. Unknown modules give uint.MaxValue, so a loop from first to last would still run for
    /// them.
    /// </summary>
    internal static uint GetLastTip(uint nModule)
    {
        uint value;
        switch ((int)nModule - 1)
        {
            case 0:
                value = 6U;
                break;
            case 1:
                value = 14U;
                break;
            case 2:
                value = 21U;
                break;
            case 3:
                value = 28U;
                break;
            case 4:
                value = 29U;
                break;
            case 5:
                value = 73U;
                break;
            case 6:
                value = 52U;
                break;
            default:
                value = uint.MaxValue;
                break;
        }

        return value;
    }

    /// <summary>
    /// Reads the module number at offset 36 and passes it, with the caller's buffer, to
    /// VipImage_getVipModuleName.
    /// </summary>
    internal static unsafe char* GetModuleName(VipImage* image, char* str)
    {
        return VipImage_getVipModuleName((uint)(*(int*)((nint)image + 36)), str);
    }

    internal static unsafe char* GetTipName(VipImage* image, char* str)
    {
        return VipImage_getVipModuleTipName((uint)(*(int*)((nint)image + 40)), str);
    }

    /// <summary>
    /// Only unit 2 renumbers tips. Any other unit returns the index unchanged.
    /// </summary>
    internal static unsafe uint ConvertTipIndex(VipImage* image, uint nOldTipIndex, int unitID)
    {
        uint value;
        // Under unit 2, old tips 1–5, 6–13, 14–20 and 21–27 move into new ranges 1–5, 7–14, 15–21
        // and 22–28. No old index maps to 6. Example: old tip 1 becomes 3.
        if (unitID != 2)
        {
            value = nOldTipIndex;
        }
        else
        {
            switch ((int)nOldTipIndex - 1)
            {
                case 0:
                    value = 3U;
                    break;
                case 1:
                    value = 5U;
                    break;
                case 2:
                    value = 4U;
                    break;
                case 3:
                    value = 2U;
                    break;
                case 4:
                    value = 1U;
                    break;
                case 5:
                    value = 10U;
                    break;
                case 6:
                    value = 11U;
                    break;
                case 7:
                    value = 12U;
                    break;
                case 8:
                    value = 14U;
                    break;
                case 9:
                    value = 13U;
                    break;
                case 10:
                    value = 9U;
                    break;
                case 11:
                    value = 7U;
                    break;
                case 12:
                    value = 8U;
                    break;
                case 13:
                    value = 20U;
                    break;
                case 14:
                    value = 19U;
                    break;
                case 15:
                    value = 18U;
                    break;
                case 16:
                    value = 21U;
                    break;
                case 17:
                    value = 16U;
                    break;
                case 18:
                    value = 15U;
                    break;
                case 19:
                    value = 17U;
                    break;
                case 20:
                    value = 22U;
                    break;
                case 21:
                    value = 23U;
                    break;
                case 22:
                    value = 24U;
                    break;
                case 23:
                    value = 25U;
                    break;
                case 24:
                    value = 26U;
                    break;
                case 25:
                    value = 27U;
                    break;
                case 26:
                    value = 28U;
                    break;
                // Under unit 2, index 0 or anything above 27 has no case and becomes 0.
                default:
                    value = 0U;
                    break;
            }
        }

        return value;
    }

    internal static unsafe void UIntVectorTidy(std.vector_uint* vector)
    {
        VectorTidy((int*)vector);
    }

    internal static unsafe void UIntVectorDestroyRange(std.vector_uint* vector, uint* _First, uint* _Last)
    {
    }

    /// <summary>
    /// Same 1.5x growth rule as PointVectorGrowth, for 4-byte elements. The shift is 2, and the
    /// element limit is 1073741823.
    /// </summary>
    internal static unsafe uint UIntVectorGrowth(std.vector_uint* vector, uint _Newsize)
    {
        uint capacity = (uint)(*(int*)((nint)vector + 8) - *(int*)vector >> 2);
        uint grown;
        uint half = capacity >> 1;
        if (capacity > 1073741823U - half)
        {
            return _Newsize;
        }

        grown = half + capacity;
        uint result;
        if (grown >= _Newsize)
        {
            result = grown;
        }
        else
        {
            result = _Newsize;
        }

        return result;
    }

    internal static unsafe void UIntVectorMoveRange(std.vector_uint* vector, uint* _First, uint* _Last, uint* _Dest)
    {
        UIntUninitializedMove(_First, _Last, _Dest, (std.allocator_uint*)vector);
    }

    /// <summary>
    /// Moves the raw bytes of [_First, _Last) to _Dest and returns the address just past the last
    /// byte written. An empty range copies nothing and returns _Dest.
    /// </summary>
    internal static unsafe uint* UIntUninitializedMove(uint* _First, uint* _Last, uint* _Dest, std.allocator_uint* _Al)
    {
        // The byte count is the pointer difference, so _Last must not come before _First.
        uint byteCount = (uint)(int)((nint)_Last - (nint)_First);
        memmove((void*)_Dest, (void*)_First, byteCount);
        return (uint*)((int)byteCount + (nint)_Dest);
    }

    /// <summary>
    /// Same byte copy as UIntUninitializedMove. memmove allows the source and destination to
    /// overlap.
    /// </summary>
    internal static unsafe uint* UIntCopyRange(uint* _First, uint* _Last, uint* _Dest)
    {
        uint byteCount = (uint)(int)((nint)_Last - (nint)_First);
        memmove((void*)_Dest, (void*)_First, byteCount);
        return (uint*)((int)byteCount + (nint)_Dest);
    }

    /// <summary>
    /// Returns what _wfopen returns, which is null when the file cannot be opened. The image
    /// argument is not used.
    /// </summary>
    internal static unsafe _iobuf* OpenFile(VipImage* image, char* fileName, char* openFlags)
    {
        return _wfopen(fileName, openFlags);
    }

    /// <summary>
    /// Writes nLong in little-endian order, four bytes at gb, and advances gb by 4. Example:
    /// 0x12345678 is written as 78 56 34 12.
    /// </summary>
    internal static unsafe void WriteToBuffer(uint nLong)
    {
        *(sbyte*)gb = (sbyte)nLong;
        gb = (byte*)((nint)gb + 1);
        *(sbyte*)gb = (sbyte)((int)nLong >>> 8);
        gb = (byte*)((nint)gb + 1);
        *(sbyte*)gb = (sbyte)((int)nLong >>> 16);
        gb = (byte*)((nint)gb + 1);
        *(sbyte*)gb = (sbyte)((int)nLong >>> 24);
        gb = (byte*)((nint)gb + 1);
    }

    /// <summary>
    /// Writes the same four bytes as the uint overload. The arithmetic shift only changes bits that
    /// the byte casts throw away.
    /// </summary>
    internal static unsafe void WriteToBuffer(int nLong)
    {
        *(sbyte*)gb = (sbyte)nLong;
        gb = (byte*)((nint)gb + 1);
        *(sbyte*)gb = (sbyte)(nLong >> 8);
        gb = (byte*)((nint)gb + 1);
        *(sbyte*)gb = (sbyte)(nLong >> 16);
        gb = (byte*)((nint)gb + 1);
        *(sbyte*)gb = (sbyte)(nLong >> 24);
        gb = (byte*)((nint)gb + 1);
    }

    /// <summary>
    /// Writes each wide character low byte first and stops after writing the terminating zero. For
    /// example, "Hello" takes 12 bytes.
    /// </summary>
    internal static unsafe void WriteToBuffer(char* wsStg)
    {
        ushort value;
        do
        {
            value = *(ushort*)wsStg;
            wsStg = (char*)((nint)wsStg + 2);
            *(sbyte*)gb = (sbyte)value;
            gb = (byte*)((nint)gb + 1);
            *(sbyte*)gb = (sbyte)(value >>> 8);
            gb = (byte*)((nint)gb + 1);
        }
        while (value != 0);
    }

    /// <summary>
    /// Inverse of WriteToBuffer(uint): rebuilds the value from four little-endian bytes at gb and
    /// advances gb by 4.
    /// </summary>
    internal static unsafe void ReadFromBuffer(uint* nLONG)
    {
        *(int*)nLONG = *gb;
        gb = (byte*)((nint)gb + 1);
        *(int*)nLONG = *(int*)nLONG | *gb << 8;
        gb = (byte*)((nint)gb + 1);
        *(int*)nLONG = *(int*)nLONG | *gb << 16;
        gb = (byte*)((nint)gb + 1);
        *(int*)nLONG = *(int*)nLONG | *gb << 24;
        gb = (byte*)((nint)gb + 1);
        // ga drops by the number of bytes consumed. The byte cast makes the subtraction wrap
        // modulo 256.
        ga = (byte)(ga - 4U);
    }

    internal static unsafe void ReadFromBuffer(int* nLONG)
    {
        *nLONG = *gb;
        gb = (byte*)((nint)gb + 1);
        *nLONG = *nLONG | *gb << 8;
        gb = (byte*)((nint)gb + 1);
        *nLONG = *nLONG | *gb << 16;
        gb = (byte*)((nint)gb + 1);
        *nLONG = *nLONG | *gb << 24;
        gb = (byte*)((nint)gb + 1);
        ga = (byte)(ga - 4U);
    }

    /// <summary>
    /// Reads two little-endian bytes. The first store puts the low byte in, and the second ORs in
    /// the high byte. ga drops by 2.
    /// </summary>
    internal static unsafe void ReadFromBuffer(ushort* wWORD)
    {
        *(short*)wWORD = *gb;
        gb = (byte*)((nint)gb + 1);
        *(short*)wWORD = (short)(*gb << 8 | *wWORD);
        gb = (byte*)((nint)gb + 1);
        ga = (byte)(ga - 2U);
    }

    /// <summary>
    /// Reads wide characters until it has copied a zero. There is no length limit, so wsStg must be
    /// large enough for everything up to and including the terminator. Each character lowers ga by
    /// 2.
    /// </summary>
    internal static unsafe void ReadFromBuffer(char* wsStg)
    {
        ushort value;
        do
        {
            *(short*)wsStg = *gb;
            gb = (byte*)((nint)gb + 1);
            *(short*)wsStg = (short)(*gb * 256 + *(ushort*)wsStg);
            gb = (byte*)((nint)gb + 1);
            ga = (byte)(ga - 2U);
            value = *(ushort*)wsStg;
            wsStg = (char*)((nint)wsStg + 2);
        }
        while (value != 0);
    }

    /// <summary>
    /// Returns -1 when the pixel pointer at offset 60 is null. Otherwise it returns the result of
    /// WritePng, called with that pointer and the width and height from offsets 56 and 58.
    /// </summary>
    internal static unsafe int SaveImage(VipImage* image, char* wsFilespec)
    {
        uint pixels = (uint)(*(int*)((nint)image + 60));
        if (pixels == 0U)
        {
            return -1;
        }

        return WritePng(image, wsFilespec, pixels, *(ushort*)((nint)image + 56), *(ushort*)((nint)image + 58), 8, 1);
    }

    /// <summary>
    /// Copies at most 31 wide characters into the name field at offset 548. The render mode follows
    /// at offset 612.
    /// </summary>
    internal static unsafe void SetName(VipImage* image, char* name)
    {
        wcsncpy((char*)((nint)image + 548), name, 31U);
    }

    internal static unsafe char* GetName(VipImage* image, char* name)
    {
        VipImage* source;
        short ch;
        VipImage* start = (VipImage*)((nint)image + 548);
        source = start;
        int offset = (int)((nint)name - (nint)start);
        do
        {
            ch = *(short*)source;
            *(short*)(offset + (nint)source) = ch;
            source = (VipImage*)((nint)source + 2);
        }
        while (ch != 0);

        return name;
    }

    /// <summary>
    /// The core and cladding diameters are doubles at offsets 616 and 624. The three sensitivities
    /// follow at 632, 640 and 648.
    /// </summary>
    internal static unsafe void SetCoreDiameter(VipImage* image, double um)
    {
        *(double*)((nint)image + 616) = um;
    }

    internal static unsafe double GetCoreDiameter(VipImage* image)
    {
        return *(double*)((nint)image + 616);
    }

    internal static unsafe void SetCladDiameter(VipImage* image, double um)
    {
        *(double*)((nint)image + 624) = um;
    }

    internal static unsafe double GetCladDiameter(VipImage* image)
    {
        return *(double*)((nint)image + 624);
    }

    internal static unsafe void SetCladContaminationSensitivity(VipImage* image, double sensitivity)
    {
        *(double*)((nint)image + 632) = sensitivity;
    }

    internal static unsafe double GetCladContaminationSensitivity(VipImage* image)
    {
        return *(double*)((nint)image + 632);
    }

    internal static unsafe void SetFerrContaminationSensitivity(VipImage* image, double sensitivity)
    {
        *(double*)((nint)image + 640) = sensitivity;
    }

    internal static unsafe double GetFerrContaminationSensitivity(VipImage* image)
    {
        return *(double*)((nint)image + 640);
    }

    internal static unsafe void SetScratchSensitivity(VipImage* image, double sensitivity)
    {
        *(double*)((nint)image + 648) = sensitivity;
    }

    internal static unsafe double GetScratchSensitivity(VipImage* image)
    {
        return *(double*)((nint)image + 648);
    }

    /// <summary>
    /// Frees the zone-name block at offset 660 if it exists, sets the pointer to null, and resets
    /// the zone count at offset 656 to 0.
    /// </summary>
    internal static unsafe void ClearZones(VipImage* image)
    {
        uint names = (uint)(*(int*)((nint)image + 660));
        if (names != 0U)
        {
            deleteArray((void*)names);
            *(int*)((nint)image + 660) = 0;
        }

        *(short*)((nint)image + 656) = 0;
    }

    internal static unsafe ushort GetZoneCount(VipImage* image)
    {
        return *(ushort*)((nint)image + 656);
    }

    /// <summary>
    /// Each zone name slot is 256 bytes (128 wide characters), so zone 2 starts 512 bytes into the
    /// block. At most 63 characters are copied. zone must be below the number of slots allocated in
    /// the block at offset 660.
    /// </summary>
    internal static unsafe void SetZoneName(VipImage* image, ushort zone, char* name)
    {
        wcsncpy((char*)(zone * 256 + *(int*)((nint)image + 660)), name, 63U);
    }

    internal static unsafe void ShortVectorTidy(std.vector_short* vector)
    {
        VectorTidy((int*)vector);
    }

    internal static unsafe void ShortVectorDestroyRange(std.vector_short* vector, short* _First, short* _Last)
    {
    }

    /// <summary>
    /// Same 1.5x growth rule for 2-byte elements: the shift is 1 and the element limit is
    /// 2147483647.
    /// </summary>
    internal static unsafe uint ShortVectorGrowth(std.vector_short* vector, uint _Newsize)
    {
        uint capacity = (uint)(*(int*)((nint)vector + 8) - *(int*)vector >> 1);
        uint grown;
        uint half = capacity >> 1;
        if (capacity > 2147483647U - half)
        {
            return _Newsize;
        }

        grown = half + capacity;
        uint result;
        if (grown >= _Newsize)
        {
            result = grown;
        }
        else
        {
            result = _Newsize;
        }

        return result;
    }

    internal static unsafe void ShortVectorMoveRange(std.vector_short* vector, short* _First, short* _Last, short* _Dest)
    {
        ShortUninitializedMove(_First, _Last, _Dest, (std.allocator_short*)vector);
    }

    /// <summary>
    /// Moves the raw bytes with memmove and returns the address just past the last byte written in
    /// the destination.
    /// </summary>
    internal static unsafe short* ShortUninitializedMove(short* _First, short* _Last, short* _Dest, std.allocator_short* _Al)
    {
        uint byteCount = (uint)(int)((nint)_Last - (nint)_First);
        memmove((void*)_Dest, (void*)_First, byteCount);
        return (short*)((int)byteCount + (nint)_Dest);
    }

    internal static unsafe short* ShortCopyRange(short* _First, short* _Last, short* _Dest)
    {
        uint byteCount = (uint)(int)((nint)_Last - (nint)_First);
        memmove((void*)_Dest, (void*)_First, byteCount);
        return (short*)((int)byteCount + (nint)_Dest);
    }

    /// <summary>
    /// Mirrors WriteToBuffer, but writes through gy, so a second stream can be built alongside the
    /// one at gb.
    /// </summary>
    internal static unsafe void WriteToSecondBuffer(uint nLong)
    {
        *(sbyte*)gy = (sbyte)nLong;
        gy = (byte*)((nint)gy + 1);
        *(sbyte*)gy = (sbyte)((int)nLong >>> 8);
        gy = (byte*)((nint)gy + 1);
        *(sbyte*)gy = (sbyte)((int)nLong >>> 16);
        gy = (byte*)((nint)gy + 1);
        *(sbyte*)gy = (sbyte)((int)nLong >>> 24);
        gy = (byte*)((nint)gy + 1);
    }

    internal static unsafe void WriteToSecondBuffer(int nLong)
    {
        *(sbyte*)gy = (sbyte)nLong;
        gy = (byte*)((nint)gy + 1);
        *(sbyte*)gy = (sbyte)(nLong >> 8);
        gy = (byte*)((nint)gy + 1);
        *(sbyte*)gy = (sbyte)(nLong >> 16);
        gy = (byte*)((nint)gy + 1);
        *(sbyte*)gy = (sbyte)(nLong >> 24);
        gy = (byte*)((nint)gy + 1);
    }

    internal static unsafe void WriteToSecondBuffer(char* wsStg)
    {
        ushort value;
        do
        {
            value = *(ushort*)wsStg;
            wsStg = (char*)((nint)wsStg + 2);
            *(sbyte*)gy = (sbyte)value;
            gy = (byte*)((nint)gy + 1);
            *(sbyte*)gy = (sbyte)(value >>> 8);
            gy = (byte*)((nint)gy + 1);
        }
        while (value != 0);
    }

    /// <summary>
    /// Mirrors ReadFromBuffer, advancing gy and lowering gx instead of gb and ga.
    /// </summary>
    internal static unsafe void ReadFromSecondBuffer(uint* nLONG)
    {
        *(int*)nLONG = *gy;
        gy = (byte*)((nint)gy + 1);
        *(int*)nLONG = *(int*)nLONG | *gy << 8;
        gy = (byte*)((nint)gy + 1);
        *(int*)nLONG = *(int*)nLONG | *gy << 16;
        gy = (byte*)((nint)gy + 1);
        *(int*)nLONG = *(int*)nLONG | *gy << 24;
        gy = (byte*)((nint)gy + 1);
        gx = (byte)(gx - 4U);
    }

    internal static unsafe void ReadFromSecondBuffer(int* nLONG)
    {
        *nLONG = *gy;
        gy = (byte*)((nint)gy + 1);
        *nLONG = *nLONG | *gy << 8;
        gy = (byte*)((nint)gy + 1);
        *nLONG = *nLONG | *gy << 16;
        gy = (byte*)((nint)gy + 1);
        *nLONG = *nLONG | *gy << 24;
        gy = (byte*)((nint)gy + 1);
        gx = (byte)(gx - 4U);
    }

    internal static unsafe void ReadFromSecondBuffer(ushort* wWORD)
    {
        *(short*)wWORD = *gy;
        gy = (byte*)((nint)gy + 1);
        *(short*)wWORD = (short)(*gy << 8 | *wWORD);
        gy = (byte*)((nint)gy + 1);
        gx = (byte)(gx - 2U);
    }

    internal static unsafe void ReadFromSecondBuffer(char* wsStg)
    {
        ushort value;
        do
        {
            *(short*)wsStg = *gy;
            gy = (byte*)((nint)gy + 1);
            *(short*)wsStg = (short)(*gy * 256 + *(ushort*)wsStg);
            gy = (byte*)((nint)gy + 1);
            gx = (byte)(gx - 2U);
            value = *(ushort*)wsStg;
            wsStg = (char*)((nint)wsStg + 2);
        }
        while (value != 0);
    }

    /// <summary>
    /// Writes one pixel into a packed row-major buffer. Coordinates outside the w by h area are
    /// ignored. With 3 channels it writes color bytes 0 to 2, with 1 channel it writes color byte
    /// 3, and any other channel count writes nothing.
    /// </summary>
    internal static unsafe void SetPixel(byte* image, int x, int y, int w, int h, int channels, VipColor* color)
    {
        if (x >= 0 && x < w && y >= 0 && y < h)
        {
            if (channels != 1)
            {
                if (channels == 3)
                {
                    // Three bytes per pixel: for w = 10, point (2,1) starts at byte (1 * 10 + 2) *
                    // 3 = 36.
                    byte* pixel = (byte*)((nint)image + (y * w + x) * 3);
                    *pixel = *(byte*)color;
                    *(byte*)((nint)pixel + 1) = *(byte*)((nint)color + 1);
                    *(byte*)((nint)pixel + 2) = *(byte*)((nint)color + 2);
                }
            }
            else
            {
                *(byte*)(y * w + (nint)image + x) = *(byte*)((nint)color + 3);
            }
        }
    }

    /// <summary>
    /// Draws into the image's own overlay buffer, the pointer at offset 64 that HasOverlayBuffer
    /// tests, with depth 24.
    /// </summary>
    internal static unsafe void DrawOverlay(VipImage* image)
    {
        byte* overlay = (byte*)*(int*)((nint)image + 64);
        // The three passes run in a fixed order on the same buffer: profile, then defects, then
        // scratches.
        DrawImageAndProfile(image, overlay, 24);
        DrawDefects(image, overlay, 24);
        DrawScratches(image, overlay, 24);
    }

    /// <summary>
    /// Same three passes in the same order as DrawOverlay, but into the caller's buffer and depth.
    /// </summary>
    internal static unsafe void DrawOverlayInto(VipImage* image, byte* pOverlayed, ushort nDepth)
    {
        DrawImageAndProfile(image, pOverlayed, nDepth);
        DrawDefects(image, pOverlayed, nDepth);
        DrawScratches(image, pOverlayed, nDepth);
    }

    /// <summary>
    /// Draws a line with integer Bresenham steps along the longer axis, including both endpoints.
    /// Pixels outside the buffer are dropped by SetPixel. The image argument is not used.
    /// </summary>
    internal static unsafe void DrawLine(VipImage* image, byte* output, int ow, int oh, int x1, int y1, int x2, int y2, int ch, VipColor* color)
    {
        int dx;
        int dy = y2 - y1;
        dx = x2 - x1;
        int errorY, errorX, stepX, stepY;
        if (dy < 0)
        {
            dy = -dy;
            stepY = -1;
        }
        else
        {
            stepY = 1;
        }

        if (dx < 0)
        {
            dx = -dx;
            stepX = -1;
        }
        else
        {
            stepX = 1;
        }

        // Doubling both deltas lets the half-step error start without fractions.
        dy = dy * 2;
        dx = dx * 2;
        SetPixel(output, x1, y1, ow, oh, ch, color);
        // When dx equals dy, the y-major branch is used.
        if (dx > dy)
        {
            // Trace from (0,0) to (4,2): dx = 8, dy = 4, and the error starts at 0. The pixels
            // drawn are (0,0), (1,1), (2,1), (3,2) and (4,2).
            errorX = dy - (dx >> 1);
            if (x1 != x2)
            {
                do
                {
                    if (errorX >= 0)
                    {
                        y1 = stepY + y1;
                        errorX = errorX - dx;
                    }

                    x1 = stepX + x1;
                    errorX = dy + errorX;
                    SetPixel(output, x1, y1, ow, oh, ch, color);
                }
                while (x1 != x2);
            }
        }
        else
        {
            // Same error stepping as the branch above, with the roles of x and y swapped, for
            // lines steeper than 45 degrees.
            errorY = dx - (dy >> 1);
            if (y1 != y2)
            {
                do
                {
                    if (errorY >= 0)
                    {
                        x1 = stepX + x1;
                        errorY = errorY - dy;
                    }

                    y1 = stepY + y1;
                    errorY = dx + errorY;
                    SetPixel(output, x1, y1, ow, oh, ch, color);
                }
                while (y1 != y2);
            }
        }
    }

    /// <summary>
    /// Draws a circle outline with the midpoint algorithm. It computes one octant and mirrors each
    /// point into all eight. Pixels outside the buffer are clipped by SetPixel. A radius of 0 plots
    /// the center four times and skips the loop.
    /// </summary>
    internal static unsafe void DrawCircle(VipImage* image, byte* output, int ow, int oh, int x0, int y0, int ch, int radius, VipColor* color)
    {
        int up, left, down, right;
        int decision = 1 - radius;
        int shiftX, shiftY, yOffset, xOffset, ddy;
        int ddx = 1;
        ddy = radius * -2;
        xOffset = 0;
        yOffset = radius;
        // The four points on the axes are drawn up front because the loop only draws points with a
        // non-zero x offset.
        SetPixel(output, x0, y0 + radius, ow, oh, ch, color);
        SetPixel(output, x0, y0 - radius, ow, oh, ch, color);
        SetPixel(output, radius + x0, y0, ow, oh, ch, color);
        int leftStart = x0 - radius;
        SetPixel(output, leftStart, y0, ow, oh, ch, color);
        if (0 < radius)
        {
            right = radius + x0;
            down = y0;
            left = leftStart;
            up = y0;
            // right and left are x0 ± yOffset, and down and up are y0 ± xOffset. Adding shiftX or
            // shiftY swaps their roles, giving the other four mirror images.
            shiftY = y0 - x0;
            shiftX = x0 - y0;
            do
            {
                // Trace for radius 3: the decision starts at -2. It plots offsets (1,3), then
                // steps yOffset down to reach (2,2), and stops when xOffset is no longer below
                // yOffset.
                if (decision >= 0)
                {
                    yOffset = yOffset - 1;
                    right = right - 1;
                    left = left + 1;
                    ddy = ddy + 2;
                    decision = ddy + decision;
                }

                xOffset = xOffset + 1;
                down = down + 1;
                up = up - 1;
                ddx = ddx + 2;
                decision = ddx + decision;
                // These four calls plot (x0 ± xOffset, y0 ± yOffset). The four after them plot (x0
                // ± yOffset, y0 ± xOffset).
                SetPixel(output, down + shiftX, right + shiftY, ow, oh, ch, color);
                SetPixel(output, up + shiftX, right + shiftY, ow, oh, ch, color);
                SetPixel(output, down + shiftX, left + shiftY, ow, oh, ch, color);
                SetPixel(output, up + shiftX, left + shiftY, ow, oh, ch, color);
                SetPixel(output, right, down, ow, oh, ch, color);
                SetPixel(output, left, down, ow, oh, ch, color);
                SetPixel(output, right, up, ow, oh, ch, color);
                SetPixel(output, left, up, ow, oh, ch, color);
            }
            while (xOffset < yOffset);
        }
    }
}
