using System;

/// <summary>
/// The three overlay passes of DrawOverlay and DrawOverlayInto, and RefreshOverlay. The output
/// has the grey image's width and height, at depth 8 (1 channel) or 24 (3 channels).
/// </summary>
internal partial class Module1
{
    internal static unsafe void VipImage_refreshOverlay(VipImage* image)
    {
        if (IsLoaded(image) && HasOverlayBuffer(image))
        {
            DrawOverlay(image);
        }
    }

    /// <summary>
    /// Paints the grey image, then, once analysed, the core circle (layer 1, colour A), the clad
    /// circle (layer 2, colour B) and the inner and outer circles of each shown zone (colour E)
    /// around the centre.
    /// </summary>
    internal static unsafe void DrawImageAndProfile(VipImage* image, byte* output, ushort depth)
    {
        int w = (int)GetWidth(image), h = (int)GetHeight(image), ch = depth / 8;
        byte* grey = (byte*)*(int*)((nint)image + 60);
        for (int y = 0; y < h; y++)
        {
            for (int x = 0; x < w; x++)
            {
                byte level = grey[y * w + x];
                VipColor pixel = MakeColor(level, level, level, level);
                SetPixel(output, x, y, w, h, ch, &pixel);
            }
        }

        Analyze* analyze = (Analyze*)*(int*)image;
        if (*(byte*)((nint)analyze + 20) == 0)
        {
            return;
        }

        int cx = *(int*)((nint)analyze + 8), cy = *(int*)((nint)analyze + 12);
        double pixelsPerDiameter = 0.5 / GetDensity(image);
        VipColor color;
        if (IsLayer1Shown(image))
        {
            color = colorA;
            DrawCircle(image, output, w, h, cx, cy, ch, (int)Math.Round(GetCoreDiameter(image) * pixelsPerDiameter), &color);
        }

        if (IsLayer2Shown(image))
        {
            color = colorB;
            DrawCircle(image, output, w, h, cx, cy, ch, (int)Math.Round(GetCladDiameter(image) * pixelsPerDiameter), &color);
        }

        color = colorE;
        for (ushort zone = 0; zone < GetZoneCount(image); zone++)
        {
            if (IsZoneShown(image, zone))
            {
                DrawCircle(image, output, w, h, cx, cy, ch, (int)Math.Round(VipImage_getZoneInnerDiameter(image, zone) * pixelsPerDiameter), &color);
                DrawCircle(image, output, w, h, cx, cy, ch, (int)Math.Round(VipImage_getZoneOuterDiameter(image, zone) * pixelsPerDiameter), &color);
            }
        }
    }

    /// <summary>
    /// Layer 3: a circle in colour C around each particle, 2 pixels outside its larger span.
    /// </summary>
    internal static unsafe void DrawDefects(VipImage* image, byte* output, ushort depth)
    {
        Analyze* analyze = (Analyze*)*(int*)image;
        if (*(byte*)((nint)analyze + 20) == 0 || !IsLayer3Shown(image))
        {
            return;
        }

        byte* defects = (byte*)*(int*)((nint)analyze + 4);
        VipColor color = colorC;
        for (int d = 0; d < *(int*)analyze; d++)
        {
            byte* record = defects + d * sizeof(Analyze.Defect);
            int count = *(int*)(record + 24);
            if (*(int*)(record + 28) == 0)
            {
                int radius = Math.Max(*(int*)(record + 12) - *(int*)(record + 8), *(int*)(record + 20) - *(int*)(record + 16)) / 2 + 2;
                DrawCircle(image, output, (int)GetWidth(image), (int)GetHeight(image), (int)Math.Round(*(double*)(record + 32) / count),
                    (int)Math.Round(*(double*)(record + 40) / count), depth / 8, radius, &color);
            }
        }
    }

    /// <summary>
    /// Layer 4: a line in colour D over each scratch's span, from its first pixel in raster order
    /// (on its top row) to the far corner of the bottom row.
    /// </summary>
    internal static unsafe void DrawScratches(VipImage* image, byte* output, ushort depth)
    {
        Analyze* analyze = (Analyze*)*(int*)image;
        if (*(byte*)((nint)analyze + 20) == 0 || !IsLayer4Shown(image))
        {
            return;
        }

        byte* defects = (byte*)*(int*)((nint)analyze + 4);
        VipColor color = colorD;
        for (int d = 0; d < *(int*)analyze; d++)
        {
            byte* record = defects + d * sizeof(Analyze.Defect);
            if (*(int*)(record + 28) != 0)
            {
                int left = *(int*)(record + 16), right = *(int*)(record + 20), top = *(int*)(record + 48);
                DrawLine(image, output, (int)GetWidth(image), (int)GetHeight(image), top, *(int*)(record + 8),
                    top - left <= right - top ? right : left, *(int*)(record + 12), depth / 8, &color);
            }
        }
    }
}
