/*
 * Tests the analysis on a synthetic fibre from Fibre. They cover the centre it finds, defect
 * areas, per-zone particle and scratch counts with their fail flags, ignore limits, sensitivity,
 * and the -1 result when there is no image.
 */
using System.Linq;
using VipCliLib;
using Xunit;

public class AnalysisTests
{
    /// <summary>
    /// A 300 x 300 fibre at 0.5 um per pixel: a disc of radius 125 px, the 125 um clad exactly, at
    /// level 200 around (150,150) on a ferrule at 80, darker than half the clad level, a 3 x 3 spot
    /// at (154..156,149..151) and a 31-pixel diagonal line from (135,85) up to (165,55). These two
    /// move the centroid off (150,150), so the clad edge runs through ferrule pixels.
    /// </summary>
    internal static VipImageWrapper Fibre(int spot = 20, int line = 30)
    {
        // SetImage takes one char per 8-bit pixel, so the raster is built as chars.
        var pixels = new char[300 * 300];
        for (int y = 0; y < 300; y++)
            for (int x = 0; x < 300; x++)
                pixels[y * 300 + x] = (char)((x - 150) * (x - 150) + (y - 150) * (y - 150) <= 125 * 125 ? 200 : 80);
        for (int y = 149; y <= 151; y++)
            for (int x = 154; x <= 156; x++)
                pixels[y * 300 + x] = (char)spot;
        // Pixel (x, 220 - x) runs from (135,85) to (165,55). Measured from (150,150) that is about
        // 67 to 96 px, or 33 to 48 um at 0.5 um per pixel. All of it lies inside zone 1's 20-60 um
        // radius.
        for (int x = 135; x <= 165; x++)
            pixels[(220 - x) * 300 + x] = (char)line;
        var image = new VipImageWrapper();
        image.SetImage(300, 300, 8, new string(pixels));
        image.SetPixelDensity(0.5);
        // Zone 0 has a 10 um radius, which holds the spot about 4-6 px (2-3 um) from the centre.
        // Zone 1 is the ring of diameter 40-120 um.
        image.AddZone();
        image.SetZoneInnerDiameter(0, 0);
        image.SetZoneOuterDiameter(0, 20);
        image.AddZone();
        image.SetZoneInnerDiameter(1, 40);
        image.SetZoneOuterDiameter(1, 120);
        return image;
    }

    [Fact]
    public void FindsTheCentreParticlesAndScratchesPerZone()
    {
        using var image = Fibre();
        image.SetZoneFailAnyParticleAreaGreaterThanEnabled(0, 1);
        image.SetZoneFailAnyParticleAreaGreaterThanValue(0, 2.0);
        image.SetZoneFailScratchCountGreaterThanEnabled(1, 1);
        image.SetZoneFailScratchCountGreaterThanValue(1, 0);
        Assert.False(image.IsAnalyzed());
        // A return of 0 means the analysis ran.
        Assert.Equal(0, image.RunAnalysis());
        Assert.True(image.IsAnalyzed());
        Assert.InRange(image.GetCenterX(), 149, 151);
        Assert.InRange(image.GetCenterY(), 149, 151);
        Assert.Equal(2, image.GetDefectCount());
        // Areas are pixel counts times 0.25 um2: the 9-pixel spot gives 2.25 and the 31-pixel line
        // gives 7.75.
        Assert.Equal(new[] { 2.25, 7.75 }, new[] { image.GetDefect(0), image.GetDefect(1) }.Order());
        Assert.Equal((1u, 0u, 2.25), (image.GetZoneDefectCount(0), image.GetZoneScratchCount(0), image.GetZoneDefectArea(0)));
        // The line is counted only as a scratch, so zone 1 has no particle area.
        Assert.Equal((0u, 1u, 0.0), (image.GetZoneDefectCount(1), image.GetZoneScratchCount(1), image.GetZoneDefectArea(1)));
        Assert.Equal(VipImageWrapper._VIP_FAIL_DEFECT, image.GetZonePassFail(0));
        Assert.Equal(VipImageWrapper._VIP_FAIL_SCRATCH, image.GetZonePassFail(1));
        // The global flags here combine both zones' failures.
        Assert.Equal(VipImageWrapper._VIP_FAIL_DEFECT | VipImageWrapper._VIP_FAIL_SCRATCH, image.GetGlobalPassFail());
        image.ClearAnalysis();
        Assert.False(image.IsAnalyzed());
        Assert.Equal(0, image.GetDefectCount());
        Assert.Equal(VipImageWrapper._VIP_FAIL_NONE, image.GetGlobalPassFail());
    }

    [Fact]
    public void WithNoImageTheAnalysisDoesNothing()
    {
        using var image = new VipImageWrapper();
        Assert.Equal(-1, image.RunAnalysis());
        Assert.False(image.IsAnalyzed());
        using var fibre = Fibre();
        fibre.RunAnalysis();
        // InitAll drops the image along with the results, so a fresh RunAnalysis returns -1 again.
        fibre.InitAll();
        Assert.False(fibre.IsAnalyzed());
        Assert.Equal(-1, fibre.RunAnalysis());
    }

    [Fact]
    public void IgnoreLimitsDropSmallParticlesAndThinScratches()
    {
        using var image = Fibre();
        image.SetZoneIgnoreAnyParticleAreaLessThanEnabled(0, 1);
        // 2.25 is below 3.0, so the spot leaves the zone counts but stays in GetDefectCount. The
        // particle-count limit of 0 therefore does not fail.
        image.SetZoneIgnoreAnyParticleAreaLessThanValue(0, 3.0);
        image.SetZoneFailParticleCountGreaterThanEnabled(0, 1);
        image.SetZoneFailParticleCountGreaterThanValue(0, 0);
        image.SetZoneIgnoreAnyScratchWidthLessThanEnabled(1, 1);
        image.SetZoneIgnoreAnyScratchWidthLessThanValue(1, 0.3);
        image.SetZoneFailAnyScratchWidthGreaterThanEnabled(1, 1);
        image.SetZoneFailAnyScratchWidthGreaterThanValue(1, 0.36);
        image.RunAnalysis();
        Assert.Equal(2, image.GetDefectCount());
        Assert.Equal((0u, 0.0), (image.GetZoneDefectCount(0), image.GetZoneDefectArea(0)));
        Assert.Equal(1u, image.GetZoneScratchCount(1));
        Assert.Equal(VipImageWrapper._VIP_FAIL_SCRATCH, image.GetGlobalPassFail());
        image.SetZoneIgnoreAnyScratchWidthLessThanValue(1, 0.37);
        image.RunAnalysis();
        // Since ignoring at 0.37 drops the scratch while 0.36 fails it, its measured width lies
        // between 0.36 and 0.37.
        Assert.Equal((0u, VipImageWrapper._VIP_FAIL_NONE), (image.GetZoneScratchCount(1), image.GetGlobalPassFail()));
    }

    [Fact]
    public void SensitivityDecidesWhetherAFaintDefectIsFound()
    {
        // At level 150 the defects are faint against the 200 clad. At sensitivity 0.5 neither is
        // found.
        using var image = Fibre(spot: 150, line: 150);
        image.RunAnalysis();
        Assert.Equal(0, image.GetDefectCount());
        // Raising only the clad contamination sensitivity finds the spot but not the line. Raising
        // only the scratch sensitivity finds the line alone.
        image.SetCladContaminationSensitivity(0.8);
        image.RunAnalysis();
        Assert.Equal((1, 1u, 0u), (image.GetDefectCount(), image.GetZoneDefectCount(0), image.GetZoneScratchCount(1)));
        image.SetCladContaminationSensitivity(0.5);
        image.SetScratchSensitivity(0.8);
        image.RunAnalysis();
        Assert.Equal((1, 0u, 1u), (image.GetDefectCount(), image.GetZoneDefectCount(0), image.GetZoneScratchCount(1)));
    }
}
