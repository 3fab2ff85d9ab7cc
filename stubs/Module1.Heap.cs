// Stand-in for the 32-bit C runtime heap (operator new and delete, new[] and delete[], calloc,
// free) that Module1 was built against. Module1 keeps pointers in 4-byte fields, so every block
// comes from one region that libc mmap maps below 2 GB; a freed block is kept by its size and
// handed out again.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal partial class Module1
{
    private const ulong HeapRegionSize = 0x20000000;
    private const int PROT_READ_WRITE = 0x3;
    private const int MAP_PRIVATE_ANONYMOUS_NORESERVE_FIXED_NOREPLACE = 0x02 | 0x20 | 0x4000 | 0x100000;

    private static readonly object heapLock = new object();
    private static readonly Dictionary<uint, Stack<nint>> freedBlocks = new Dictionary<uint, Stack<nint>>();
    private static unsafe byte* heapNext;
    private static unsafe byte* heapEnd;

    [DllImport("libc", SetLastError = true)]
    private static extern unsafe void* mmap(void* addr, nuint length, int prot, int flags, int fd, nint offset);

    /// <summary>
    /// Maps the region at the first free 256 MB boundary that keeps it below 2 GB.
    /// </summary>
    private static unsafe void MapHeapRegion()
    {
        for (ulong start = 0x10000000; start + HeapRegionSize <= 0x80000000; start += 0x10000000)
        {
            void* region = mmap((void*)start, (nuint)HeapRegionSize, PROT_READ_WRITE,
                MAP_PRIVATE_ANONYMOUS_NORESERVE_FIXED_NOREPLACE, -1, 0);
            if ((ulong)region == start)
            {
                heapNext = (byte*)region;
                heapEnd = heapNext + HeapRegionSize;
                return;
            }
        }

        throw new OutOfMemoryException("no room below 2 GB for the 32-bit heap");
    }

    /// <summary>
    /// Each block has a 16-byte header that holds its size, rounded up to 16.
    /// </summary>
    private static unsafe void* HeapAllocate(uint size)
    {
        uint rounded = size == 0 ? 16u : (uint)((size + 15ul) & ~15ul);
        lock (heapLock)
        {
            if (freedBlocks.TryGetValue(rounded, out Stack<nint> blocks) && blocks.Count > 0)
                return (void*)blocks.Pop();
            if (heapNext == null)
                MapHeapRegion();
            if ((ulong)(heapEnd - heapNext) < rounded + 16ul)
                return null;
            byte* block = heapNext + 16;
            *(uint*)(block - 16) = rounded;
            heapNext = block + rounded;
            return block;
        }
    }

    private static unsafe void HeapRelease(void* block)
    {
        if (block == null)
            return;
        uint rounded = *(uint*)((byte*)block - 16);
        lock (heapLock)
        {
            if (!freedBlocks.TryGetValue(rounded, out Stack<nint> blocks))
                freedBlocks[rounded] = blocks = new Stack<nint>();
            blocks.Push((nint)block);
        }
    }

    /// <summary>
    /// Like the C++ operators, new and new[] throw instead of returning null.
    /// </summary>
    internal static unsafe void* @new(uint size)
    {
        void* block = HeapAllocate(size);
        if (block == null)
            throw new OutOfMemoryException();
        return block;
    }

    internal static unsafe void* newArray(uint size)
    {
        return @new(size);
    }

    internal static unsafe void delete(void* block)
    {
        HeapRelease(block);
    }

    internal static unsafe void deleteArray(void* block)
    {
        HeapRelease(block);
    }

    internal static unsafe void* calloc(uint count, uint size)
    {
        ulong total = (ulong)count * size;
        if (total > uint.MaxValue)
            return null;
        void* block = HeapAllocate((uint)total);
        if (block != null)
            new Span<byte>(block, (int)total).Clear();
        return block;
    }

    internal static unsafe void free(void* block)
    {
        HeapRelease(block);
    }
}
