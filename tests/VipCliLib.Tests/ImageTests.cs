using System.Linq;
using System.Reflection;
using VipCliLib;
using Xunit;

public class ImageTests
{
    internal static unsafe VipImage* Native(VipImageWrapper wrapper)
    {
        object field = typeof(VipImageWrapper).GetField("vipImage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(wrapper);
        return (VipImage*)Pointer.Unbox(field);
    }

    [Fact]
    public unsafe void LoadsAnImageAndDisposes()
    {
        var pixels = new string(Enumerable.Range(0, 12).Select(i => (char)(i * 20 + 10)).ToArray());
        using var image = new VipImageWrapper();
        Assert.False(image.IsImage());
        image.SetImage(4, 3, 8, pixels);
        Assert.Equal(4u, image.GetImageWidth());
        Assert.Equal(3u, image.GetImageHeight());
        Assert.True(image.IsImage());
        byte* grey = (byte*)*(int*)((nint)Native(image) + 60);
        Assert.Equal(pixels.Select(c => (byte)c), new System.Span<byte>(grey, 12).ToArray());
        image.InitAll();
        Assert.False(image.IsImage());
        Assert.Equal(0u, image.GetImageWidth());
    }
}
