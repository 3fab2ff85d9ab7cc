using System;
using System.Reflection;

/// <summary>
/// The VipImage members that the wrapper calls. Offsets 0-3 hold the image's Analyze (a 4-byte
/// pointer, see Module1.Analysis.cs). Each zone slot at 660 is 256 bytes: the name in the first
/// 128, then the inner and outer diameters (128, 136), the six limit pairs (144-223) and the
/// zone's results (224-247).
/// </summary>
internal partial class Module1
{
    internal static bool df;

    internal static VipColor colorA = MakeColor(0, 255, 0, 255);
    internal static VipColor colorB = MakeColor(0, 0, 255, 230);
    internal static VipColor colorC = MakeColor(255, 0, 0, 205);
    internal static VipColor colorD = MakeColor(255, 255, 0, 180);
    internal static VipColor colorE = MakeColor(0, 255, 255, 155);

    internal static unsafe byte* gb;
    internal static unsafe byte* gy;
    internal static byte ga;
    internal static byte gx;

    internal static unsafe VipColor MakeColor(byte red, byte green, byte blue, byte grey)
    {
        VipColor color;
        byte* bytes = (byte*)&color;
        bytes[0] = red;
        bytes[1] = green;
        bytes[2] = blue;
        bytes[3] = grey;
        return color;
    }

    /// <summary>
    /// A vector is three 4-byte pointers: first, last and end of storage. Its storage is freed and
    /// the three are nulled.
    /// </summary>
    private static unsafe void VectorTidy(int* vector)
    {
        if (*vector != 0)
        {
            delete((void*)*vector);
        }

        *vector = 0;
        *(vector + 1) = 0;
        *(vector + 2) = 0;
    }

    /// <summary>
    /// Points are plain doubles, so moving them is a raw memmove, as UIntUninitializedMove does.
    /// </summary>
    internal static unsafe Analyze.PointD* PointUninitializedMove(Analyze.PointD* _First, Analyze.PointD* _Last, Analyze.PointD* _Dest, std.allocator_PointD* _Al, std._General_ptr_iterator_tag tag, std._Unused_parameter unused)
    {
        uint byteCount = (uint)(int)((nint)_Last - (nint)_First);
        memmove((void*)_Dest, (void*)_First, byteCount);
        return (Analyze.PointD*)((int)byteCount + (nint)_Dest);
    }

    /// <summary>
    /// The wrapper's block is not zeroed when it is reused, so every byte is cleared first.
    /// </summary>
    internal static unsafe VipImage* VipImage_construct(VipImage* image)
    {
        new Span<byte>(image, sizeof(VipImage)).Clear();
        *(int*)image = (int)InitAnalyze((Analyze*)@new((uint)sizeof(Analyze)));
        VipImage_initAll(image);
        return image;
    }

    internal static unsafe void VipImage_destruct(VipImage* image)
    {
        DropImage(image);
        ClearZones(image);
        Analyze* analyze = (Analyze*)*(int*)image;
        DestroyAnalyze(analyze);
        delete(analyze);
        *(int*)image = 0;
    }

    /// <summary>
    /// Frees the image, its grey copy and overlay, and the last analysis.
    /// </summary>
    private static unsafe void DropImage(VipImage* image)
    {
        VipImage_clearAnalysis(image);
        ReleaseBuffers(image);
        deleteArray((void*)*(int*)((nint)image + 60));
        deleteArray((void*)*(int*)((nint)image + 64));
        *(int*)((nint)image + 60) = 0;
        *(int*)((nint)image + 64) = 0;
        *(short*)((nint)image + 56) = 0;
        *(short*)((nint)image + 58) = 0;
    }

    /// <summary>
    /// Everything but the Analyze pointer at 0 goes back to the state of a new image: no image,
    /// no ids, no texts, no overlays shown, density 1 um per pixel and the default profile.
    /// </summary>
    internal static unsafe void VipImage_initAll(VipImage* image)
    {
        DropImage(image);
        ClearZones(image);
        new Span<byte>((byte*)image + 4, sizeof(VipImage) - 4).Clear();
        SetDensity(image, 1.0);
        ResetRenderMode(image);
        VipImage_initProfile(image);
    }

    /// <summary>
    /// Keeps the image as given in the working buffer at 524 and makes the 8-bit grey copy at 60
    /// (24-bit RGB becomes its luminance) and a 24-bit overlay buffer at 64 of the same size.
    /// </summary>
    internal static unsafe void VipImage_setImage(VipImage* image, ushort nWidth, ushort nHeight, ushort nDepth, byte* pImage)
    {
        DropImage(image);
        int pixels = nWidth * nHeight;
        int channels = nDepth / 8;
        byte* buffer = (byte*)newArray((uint)(pixels * channels));
        Buffer.MemoryCopy(pImage, buffer, pixels * channels, pixels * channels);
        *(int*)((nint)image + 524) = (int)buffer;
        *(short*)((nint)image + 520) = (short)nWidth;
        *(short*)((nint)image + 522) = (short)nHeight;
        *(short*)((nint)image + 528) = (short)nDepth;

        byte* grey = (byte*)newArray((uint)pixels);
        for (int i = 0; i < pixels; i++)
        {
            byte* pixel = buffer + i * channels;
            grey[i] = channels >= 3 ? (byte)((pixel[0] * 299 + pixel[1] * 587 + pixel[2] * 114) / 1000) : *pixel;
        }

        *(int*)((nint)image + 60) = (int)grey;
        *(int*)((nint)image + 64) = (int)newArray((uint)(pixels * 3));
        *(short*)((nint)image + 56) = (short)nWidth;
        *(short*)((nint)image + 58) = (short)nHeight;
        *(byte*)((nint)image + 668) = 1;
    }

    internal static unsafe char* VipImage_getVipModuleName(uint nModule, char* str)
    {
        return CopyIdName("_VIP_PROBE_", nModule, str);
    }

    internal static unsafe char* VipImage_getVipModuleTipName(uint nTip, char* str)
    {
        return CopyIdName("_VIP_TIP_", nTip, str);
    }

    /// <summary>
    /// The name of an id is the wrapper constant's name after the prefix, with hyphens for
    /// underscores. An id with no constant gets the name of id 0.
    /// </summary>
    private static unsafe char* CopyIdName(string prefix, uint id, char* str)
    {
        string name = null, unknown = null;
        foreach (FieldInfo field in typeof(VipCliLib.VipImageWrapper).GetFields())
        {
            if (field.IsLiteral && field.Name.StartsWith(prefix))
            {
                uint value = (uint)(int)field.GetRawConstantValue();
                if (value == id)
                    name = field.Name.Substring(prefix.Length).Replace('_', '-');
                if (value == 0)
                    unknown = field.Name.Substring(prefix.Length).Replace('_', '-');
            }
        }

        name ??= unknown;
        name.AsSpan().CopyTo(new Span<char>(str, name.Length));
        str[name.Length] = '\0';
        return str;
    }

    /// <summary>
    /// The six values that SetDateTime stores, year first.
    /// </summary>
    internal static unsafe void VipImage_getTimeYMDHMS(VipImage* image, uint* time)
    {
        for (int i = 0; i < 6; i++)
        {
            time[i] = *(uint*)((nint)image + 12 + i * 4);
        }
    }

    internal static unsafe void VipImage_setTimeYMDHMS(VipImage* image, uint* time)
    {
        SetDateTime(image, time[0], time[1], time[2], time[3], time[4], time[5]);
    }

    /// <summary>
    /// No zones, a single-mode fibre (core 9 um, clad 125 um) and every sensitivity at 0.5.
    /// </summary>
    internal static unsafe void VipImage_initProfile(VipImage* image)
    {
        ClearZones(image);
        SetCoreDiameter(image, 9.0);
        SetCladDiameter(image, 125.0);
        SetCladContaminationSensitivity(image, 0.5);
        SetFerrContaminationSensitivity(image, 0.5);
        SetScratchSensitivity(image, 0.5);
    }

    /// <summary>
    /// The slots move to storage one slot larger; the new slot is zeroed.
    /// </summary>
    internal static unsafe void VipImage_addZone(VipImage* image)
    {
        int count = GetZoneCount(image);
        byte* oldSlots = (byte*)*(int*)((nint)image + 660);
        byte* slots = (byte*)newArray((uint)((count + 1) * 256));
        if (oldSlots != null)
        {
            Buffer.MemoryCopy(oldSlots, slots, count * 256, count * 256);
            deleteArray(oldSlots);
        }

        new Span<byte>(slots + count * 256, 256).Clear();
        *(int*)((nint)image + 660) = (int)slots;
        *(short*)((nint)image + 656) = (short)(count + 1);
    }

    /// <summary>
    /// A field of a zone slot. zone is not checked against GetZoneCount, as in SetZoneName.
    /// </summary>
    private static unsafe byte* ZoneField(VipImage* image, uint zone, int offset)
    {
        return (byte*)(zone * 256 + *(int*)((nint)image + 660) + offset);
    }

    internal static unsafe void VipImage_setZoneInnerDiameter(VipImage* image, ushort zone, double diameter)
    {
        *(double*)ZoneField(image, zone, 128) = diameter;
    }

    internal static unsafe double VipImage_getZoneInnerDiameter(VipImage* image, ushort zone)
    {
        return *(double*)ZoneField(image, zone, 128);
    }

    internal static unsafe void VipImage_setZoneOuterDiameter(VipImage* image, ushort zone, double diameter)
    {
        *(double*)ZoneField(image, zone, 136) = diameter;
    }

    internal static unsafe double VipImage_getZoneOuterDiameter(VipImage* image, ushort zone)
    {
        return *(double*)ZoneField(image, zone, 136);
    }

    internal static unsafe void VipImage_setZoneFailAnyParticleAreaGreaterThanEnabled(VipImage* image, ushort zone, int enabled)
    {
        *(int*)ZoneField(image, zone, 144) = enabled;
    }

    internal static unsafe int VipImage_getZoneFailAnyParticleAreaGreaterThanEnabled(VipImage* image, ushort zone)
    {
        return *(int*)ZoneField(image, zone, 144);
    }

    internal static unsafe void VipImage_setZoneFailAnyParticleAreaGreaterThanValue(VipImage* image, ushort zone, double value)
    {
        *(double*)ZoneField(image, zone, 152) = value;
    }

    internal static unsafe double VipImage_getZoneFailAnyParticleAreaGreaterThanValue(VipImage* image, ushort zone)
    {
        return *(double*)ZoneField(image, zone, 152);
    }

    internal static unsafe void VipImage_setZoneIgnoreAnyParticleAreaLessThanEnabled(VipImage* image, ushort zone, int enabled)
    {
        *(int*)ZoneField(image, zone, 160) = enabled;
    }

    internal static unsafe int VipImage_getZoneIgnoreAnyParticleAreaLessThanEnabled(VipImage* image, ushort zone)
    {
        return *(int*)ZoneField(image, zone, 160);
    }

    internal static unsafe void VipImage_setZoneIgnoreAnyParticleAreaLessThanValue(VipImage* image, ushort zone, double value)
    {
        *(double*)ZoneField(image, zone, 168) = value;
    }

    internal static unsafe double VipImage_getZoneIgnoreAnyParticleAreaLessThanValue(VipImage* image, ushort zone)
    {
        return *(double*)ZoneField(image, zone, 168);
    }

    internal static unsafe void VipImage_setZoneFailParticleCountGreaterThanEnabled(VipImage* image, ushort zone, int enabled)
    {
        *(int*)ZoneField(image, zone, 176) = enabled;
    }

    internal static unsafe int VipImage_getZoneFailParticleCountGreaterThanEnabled(VipImage* image, ushort zone)
    {
        return *(int*)ZoneField(image, zone, 176);
    }

    internal static unsafe void VipImage_setZoneFailParticleCountGreaterThanValue(VipImage* image, ushort zone, int value)
    {
        *(int*)ZoneField(image, zone, 180) = value;
    }

    internal static unsafe int VipImage_getZoneFailParticleCountGreaterThanValue(VipImage* image, ushort zone)
    {
        return *(int*)ZoneField(image, zone, 180);
    }

    internal static unsafe void VipImage_setZoneFailAnyScratchWidthGreaterThanEnabled(VipImage* image, ushort zone, int enabled)
    {
        *(int*)ZoneField(image, zone, 184) = enabled;
    }

    internal static unsafe int VipImage_getZoneFailAnyScratchWidthGreaterThanEnabled(VipImage* image, ushort zone)
    {
        return *(int*)ZoneField(image, zone, 184);
    }

    internal static unsafe void VipImage_setZoneFailAnyScratchWidthGreaterThanValue(VipImage* image, ushort zone, double value)
    {
        *(double*)ZoneField(image, zone, 192) = value;
    }

    internal static unsafe double VipImage_getZoneFailAnyScratchWidthGreaterThanValue(VipImage* image, ushort zone)
    {
        return *(double*)ZoneField(image, zone, 192);
    }

    internal static unsafe void VipImage_setZoneIgnoreAnyScratchWidthLessThanEnabled(VipImage* image, ushort zone, int enabled)
    {
        *(int*)ZoneField(image, zone, 200) = enabled;
    }

    internal static unsafe int VipImage_getZoneIgnoreAnyScratchWidthLessThanEnabled(VipImage* image, ushort zone)
    {
        return *(int*)ZoneField(image, zone, 200);
    }

    internal static unsafe void VipImage_setZoneIgnoreAnyScratchWidthLessThanValue(VipImage* image, ushort zone, double value)
    {
        *(double*)ZoneField(image, zone, 208) = value;
    }

    internal static unsafe double VipImage_getZoneIgnoreAnyScratchWidthLessThanValue(VipImage* image, ushort zone)
    {
        return *(double*)ZoneField(image, zone, 208);
    }

    internal static unsafe void VipImage_setZoneFailScratchCountGreaterThanEnabled(VipImage* image, ushort zone, int enabled)
    {
        *(int*)ZoneField(image, zone, 216) = enabled;
    }

    internal static unsafe int VipImage_getZoneFailScratchCountGreaterThanEnabled(VipImage* image, ushort zone)
    {
        return *(int*)ZoneField(image, zone, 216);
    }

    internal static unsafe void VipImage_setZoneFailScratchCountGreaterThanValue(VipImage* image, ushort zone, int value)
    {
        *(int*)ZoneField(image, zone, 220) = value;
    }

    internal static unsafe int VipImage_getZoneFailScratchCountGreaterThanValue(VipImage* image, ushort zone)
    {
        return *(int*)ZoneField(image, zone, 220);
    }
}
