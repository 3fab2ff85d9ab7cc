/*
 * Tests VipImageWrapper without analysis. They cover loading grey and RGB rasters and clearing
 * them, storing IDs, time, pixel density and their names, unknown IDs, and a zone profile that
 * round-trips every limit and then resets to defaults. Native reaches the wrapped native image so
 * raw bytes can be checked.
 */
using System.Linq;
using System.Reflection;
using VipCliLib;
using Xunit;

public class ImageTests
{
    internal static unsafe VipImage* Native(VipImageWrapper wrapper)
    {
        // Reads the private vipImage field by name. Pointer.Unbox turns the boxed pointer back
        // into a VipImage*.
        object field = typeof(VipImageWrapper).GetField("vipImage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(wrapper);
        return (VipImage*)Pointer.Unbox(field);
    }

    [Fact]
    public unsafe void LoadsAnImageAndDisposes()
    {
        // The twelve grey levels are 10, 30, ..., 230.
        var pixels = new string(Enumerable.Range(0, 12).Select(i => (char)(i * 20 + 10)).ToArray());
        var image = new VipImageWrapper();
        Assert.False(image.IsImage());
        image.SetImage(4, 3, 8, pixels);
        Assert.Equal(4u, image.GetImageWidth());
        Assert.Equal(3u, image.GetImageHeight());
        Assert.True(image.IsImage());
        // The int at byte 60 of the native image holds the grey buffer's address. It fits in 4
        // bytes because the heap stays below 2 GB.
        byte* grey = (byte*)*(int*)((nint)Native(image) + 60);
        Assert.Equal(pixels.Select(c => (byte)c), new System.Span<byte>(grey, 12).ToArray());
        // InitAll removes the image and resets the width to 0.
        image.InitAll();
        Assert.False(image.IsImage());
        Assert.Equal(0u, image.GetImageWidth());
        // The second Dispose must be harmless, because the first one nulls the pointer.
        image.Dispose();
        image.Dispose();
    }

    [Fact]
    public unsafe void RgbImageBecomesItsLuminance()
    {
        using var image = new VipImageWrapper();
        // At 24 bits each pixel takes three chars: pure red, then pure green.
        image.SetImage(2, 1, 24, "\u00ff\0\0\0\u00ff\0");
        byte* grey = (byte*)*(int*)((nint)Native(image) + 60);
        // 76 and 149 match 255 times 0.299 and 0.587, truncated.
        Assert.Equal(new byte[] { 76, 149 }, new System.Span<byte>(grey, 2).ToArray());
    }

    [Fact]
    public unsafe void KeepsIdsTimeDensityAndNames()
    {
        using var image = new VipImageWrapper();
        // A new image starts with pixel density 1.0.
        Assert.Equal(1.0, image.GetPixelDensity());
        image.SetVipModuleID(VipImageWrapper._VIP_PROBE_P5000);
        image.SetVipModuleTipID(VipImageWrapper._VIP_TIP_FBPT_SC_APC);
        image.SetVipModuleUnitID(42);
        image.SetPixelDensity(0.35);
        // Both overloads take six values in the order year, month, day, hour, minute, second.
        // GetTimeYMDHMS fills a six-uint buffer in the same order.
        image.SetTimeYMDHMS(2026, 12, 14, 13, 5, 59);
        uint* time = stackalloc uint[6];
        image.GetTimeYMDHMS(time);
        Assert.Equal(new uint[] { 2026, 12, 14, 13, 5, 59 }, new System.Span<uint>(time, 6).ToArray());
        uint* other = stackalloc uint[] { 2025, 1, 2, 3, 4, 5 };
        image.SetTimeYMDHMS(other);
        image.GetTimeYMDHMS(time);
        Assert.Equal(new uint[] { 2025, 1, 2, 3, 4, 5 }, new System.Span<uint>(time, 6).ToArray());
        // The probe and tip constants are 3 and 0x15.
        Assert.Equal(3u, image.GetVipModuleID());
        Assert.Equal(0x15u, image.GetVipModuleTipID());
        Assert.Equal(42u, image.GetVipModuleUnitID());
        Assert.Equal(0.35, image.GetPixelDensity());
        char* name = stackalloc char[64];
        Assert.Equal("P5000", new string(image.GetVipModuleName(image.GetVipModuleID(), name)));
        Assert.Equal("FBPT-SC-APC", new string(image.GetVipModuleTipName(image.GetVipModuleTipID(), name)));
        // Module1.GetModuleName reads the same name straight from the native image.
        Assert.Equal("P5000", new string(Module1.GetModuleName(Native(image), name)));
    }

    [Fact]
    public unsafe void AnIdWithNoConstantIsUnknown()
    {
        using var image = new VipImageWrapper();
        char* name = stackalloc char[64];
        // IDs with no constant, such as 6 and 99, name as "UNKNOWN".
        Assert.Equal("UNKNOWN", new string(image.GetVipModuleTipName(6, name)));
        Assert.Equal("UNKNOWN", new string(image.GetVipModuleName(99, name)));
    }

    [Fact]
    public void KeepsAProfileOfZones()
    {
        using var image = new VipImageWrapper();
        image.SetCoreDiameterUM(50);
        image.SetCladDiameterUM(140);
        image.SetCladContaminationSensitivity(0.1);
        image.SetFerrContaminationSensitivity(0.2);
        image.SetScratchSensitivity(0.3);
        // Each zone and field gets a distinct value, so a setter and getter that used different
        // slots would show up. Enabled flags up to 8 are stored and returned as given.
        for (ushort zone = 0; zone < 3; zone++)
        {
            image.AddZone();
            image.SetZoneInnerDiameter(zone, zone * 10);
            image.SetZoneOuterDiameter(zone, zone * 10 + 5);
            image.SetZoneFailAnyParticleAreaGreaterThanEnabled(zone, zone + 1);
            image.SetZoneFailAnyParticleAreaGreaterThanValue(zone, zone + 1.5);
            image.SetZoneIgnoreAnyParticleAreaLessThanEnabled(zone, zone + 2);
            image.SetZoneIgnoreAnyParticleAreaLessThanValue(zone, zone + 2.5);
            image.SetZoneFailParticleCountGreaterThanEnabled(zone, zone + 3);
            image.SetZoneFailParticleCountGreaterThanValue(zone, zone + 30);
            image.SetZoneFailAnyScratchWidthGreaterThanEnabled(zone, zone + 4);
            image.SetZoneFailAnyScratchWidthGreaterThanValue(zone, zone + 4.5);
            image.SetZoneIgnoreAnyScratchWidthLessThanEnabled(zone, zone + 5);
            image.SetZoneIgnoreAnyScratchWidthLessThanValue(zone, zone + 5.5);
            image.SetZoneFailScratchCountGreaterThanEnabled(zone, zone + 6);
            image.SetZoneFailScratchCountGreaterThanValue(zone, zone + 60);
        }

        Assert.Equal(3, image.GetZoneCount());
        for (ushort zone = 0; zone < 3; zone++)
        {
            Assert.Equal(zone * 10, image.GetZoneInnerDiameter(zone));
            Assert.Equal(zone * 10 + 5, image.GetZoneOuterDiameter(zone));
            Assert.Equal(zone + 1, image.GetZoneFailAnyParticleAreaGreaterThanEnabled(zone));
            Assert.Equal(zone + 1.5, image.GetZoneFailAnyParticleAreaGreaterThanValue(zone));
            Assert.Equal(zone + 2, image.GetZoneIgnoreAnyParticleAreaLessThanEnabled(zone));
            Assert.Equal(zone + 2.5, image.GetZoneIgnoreAnyParticleAreaLessThanValue(zone));
            Assert.Equal(zone + 3, image.GetZoneFailParticleCountGreaterThanEnabled(zone));
            Assert.Equal(zone + 30, image.GetZoneFailParticleCountGreaterThanValue(zone));
            Assert.Equal(zone + 4, image.GetZoneFailAnyScratchWidthGreaterThanEnabled(zone));
            Assert.Equal(zone + 4.5, image.GetZoneFailAnyScratchWidthGreaterThanValue(zone));
            Assert.Equal(zone + 5, image.GetZoneIgnoreAnyScratchWidthLessThanEnabled(zone));
            Assert.Equal(zone + 5.5, image.GetZoneIgnoreAnyScratchWidthLessThanValue(zone));
            Assert.Equal(zone + 6, image.GetZoneFailScratchCountGreaterThanEnabled(zone));
            Assert.Equal(zone + 60, image.GetZoneFailScratchCountGreaterThanValue(zone));
        }

        Assert.Equal((50.0, 140.0), (image.GetCoreDiameterUM(), image.GetCladDiameterUM()));
        Assert.Equal((0.1, 0.2, 0.3), (image.GetCladContaminationSensitivity(), image.GetFerrContaminationSensitivity(), image.GetScratchSensitivity()));
        image.ClearZones();
        Assert.Equal(0, image.GetZoneCount());
        image.AddZone();
        // InitProfile also removes zones and restores a 9 um core, a 125 um clad and 0.5
        // sensitivities.
        image.InitProfile();
        Assert.Equal(0, image.GetZoneCount());
        Assert.Equal((9.0, 125.0), (image.GetCoreDiameterUM(), image.GetCladDiameterUM()));
        Assert.Equal((0.5, 0.5, 0.5), (image.GetCladContaminationSensitivity(), image.GetFerrContaminationSensitivity(), image.GetScratchSensitivity()));
    }
}
