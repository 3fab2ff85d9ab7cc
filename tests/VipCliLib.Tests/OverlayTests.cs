using VipCliLib;
using Xunit;

public class OverlayTests
{
    private static unsafe (byte, byte, byte) At(VipImageWrapper image, int x, int y)
    {
        byte* pixel = (byte*)*(int*)((nint)ImageTests.Native(image) + 64) + (y * 300 + x) * 3;
        return (pixel[0], pixel[1], pixel[2]);
    }

    [Fact]
    public void DrawsTheShownLayersOverTheImage()
    {
        using var image = AnalysisTests.Fibre();
        image.RunAnalysis();
        image.ShowCladOverlay(true);
        image.ShowDefectOverlay(true);
        image.ShowScratchOverlay(true);
        Assert.True(image.IsCladOverlay() && image.IsDefectOverlay() && !image.IsCoreOverlay());
        image.RefreshOverlay();
        Assert.Equal(((byte)0, (byte)0, (byte)255), At(image, 275, 150));
        Assert.Equal(((byte)0, (byte)0, (byte)255), At(image, 150, 25));
        Assert.Equal(((byte)255, (byte)0, (byte)0), At(image, 158, 150));
        Assert.Equal(((byte)255, (byte)255, (byte)0), At(image, 150, 70));
        Assert.Equal(((byte)80, (byte)80, (byte)80), At(image, 10, 10));
        Assert.Equal(((byte)200, (byte)200, (byte)200), At(image, 150, 100));
        image.ShowCladOverlay(false);
        image.ShowZoneOverlay(1, true);
        image.RefreshOverlay();
        Assert.Equal(((byte)200, (byte)200, (byte)200), At(image, 275, 150));
        Assert.Equal(((byte)0, (byte)255, (byte)255), At(image, 150, 270));
        Assert.Equal(((byte)0, (byte)255, (byte)255), At(image, 150, 190));
    }

    [Fact]
    public void RefreshWithNoImageDoesNothing()
    {
        using var image = new VipImageWrapper();
        image.ShowCoreOverlay(true);
        image.RefreshOverlay();
        Assert.False(image.IsImage());
    }
}
