using System;
using System.Runtime.InteropServices;
using VipCliLib;

/// <summary>
/// The analysis of a VipImage. Its Analyze (pointer at image offset 0) holds the defect count at
/// 0, the defect records (4-byte pointer) at 4, the centre x and y at 8 and 12, the global fail
/// flags at 16 and the analysed flag at 20. A Defect record holds the darkest pixel's level over
/// its region's mean (float at 0) and that region (4: 0 clad, 1 ferrule), the y span (8, 12), the
/// x span (16, 20), the pixel count (24), the scratch flag (28), the sums of x and y (doubles at 32
/// and 40) and the x of its first pixel in raster order (48).
/// </summary>
internal partial class Module1
{
    /// <summary>
    /// Returns -1 and changes nothing when no image is loaded. Lengths are micrometres through the
    /// pixel density (micrometres per pixel). nMode is not read.
    /// </summary>
    internal static unsafe int VipImage_runAnalysis(VipImage* image, int nMode)
    {
        if (!IsLoaded(image))
        {
            return -1;
        }

        VipImage_clearAnalysis(image);
        Analyze* analyze = (Analyze*)*(int*)image;
        int w = (int)GetWidth(image), h = (int)GetHeight(image);
        byte* grey = (byte*)*(int*)((nint)image + 60);
        double density = GetDensity(image);

        // The centre is the centroid of the pixels brighter than the mean level: the fibre.
        double total = 0;
        for (int i = 0; i < w * h; i++)
        {
            total += grey[i];
        }

        double mean = total / (w * h), sumX = 0, sumY = 0, bright = 0;
        for (int y = 0; y < h; y++)
        {
            for (int x = 0; x < w; x++)
            {
                if (grey[y * w + x] > mean)
                {
                    sumX += x;
                    sumY += y;
                    bright++;
                }
            }
        }

        double cx = bright > 0 ? sumX / bright : w / 2, cy = bright > 0 ? sumY / bright : h / 2;
        *(int*)((nint)analyze + 8) = (int)Math.Round(cx);
        *(int*)((nint)analyze + 12) = (int)Math.Round(cy);

        // Region 0 is the clad disc, region 1 the ferrule around it; each has its mean level. A pixel
        // less than one pixel from the clad circle is the edge between the two regions: it never
        // starts or joins a defect.
        byte** regions = AllocByteMatrix(w, h);
        double cladRadius = GetCladDiameter(image) / density / 2;
        double* regionSum = stackalloc double[2];
        double* regionCount = stackalloc double[2];
        for (int y = 0; y < h; y++)
        {
            byte* row = (byte*)*(int*)((nint)regions + y * 4);
            for (int x = 0; x < w; x++)
            {
                row[x] = (byte)(hypot(x - cx, y - cy) <= cladRadius ? 0 : 1);
                regionSum[row[x]] += grey[y * w + x];
                regionCount[row[x]]++;
            }
        }

        double* regionMean = stackalloc double[2];
        double* regionSensitivity = stackalloc double[2];
        regionMean[0] = regionCount[0] > 0 ? regionSum[0] / regionCount[0] : 0;
        regionMean[1] = regionCount[1] > 0 ? regionSum[1] / regionCount[1] : 0;
        regionSensitivity[0] = GetCladContaminationSensitivity(image);
        regionSensitivity[1] = GetFerrContaminationSensitivity(image);
        double scratchSensitivity = GetScratchSensitivity(image);

        // Candidates are labelled with 8 neighbours: W, NW, N and NE are already labelled.
        int** labels = AllocIntMatrix(w, h);
        int* parents = (int*)calloc((uint)(w * h + 1), 4u);
        int next = 1;
        for (int y = 0; y < h; y++)
        {
            byte* row = (byte*)*(int*)((nint)regions + y * 4);
            int* labelRow = (int*)*(int*)((nint)labels + y * 4);
            int* aboveRow = y > 0 ? (int*)*(int*)((nint)labels + (y - 1) * 4) : null;
            for (int x = 0; x < w; x++)
            {
                double limit = Math.Max(regionSensitivity[row[x]], scratchSensitivity) * regionMean[row[x]];
                if (grey[y * w + x] >= limit || Math.Abs(hypot(x - cx, y - cy) - cladRadius) < 1)
                {
                    continue;
                }

                int label = 0;
                for (int n = 0; n < 4; n++)
                {
                    int nx = x + (n == 0 ? -1 : n - 2);
                    int neighbour = n == 0 ? (x > 0 ? labelRow[x - 1] : 0) : (aboveRow != null && nx >= 0 && nx < w ? aboveRow[nx] : 0);
                    if (neighbour != 0)
                    {
                        label = label == 0 ? neighbour : UnionLabels(analyze, parents, label, neighbour);
                    }
                }

                if (label == 0)
                {
                    label = next;
                    parents[next] = next;
                    next++;
                }

                labelRow[x] = label;
            }
        }

        // Label 0 is the background, so final labels 1..found are the defects.
        int found = FlattenLabels(analyze, parents, next) - 1;
        Analyze.Defect* defects = (Analyze.Defect*)calloc((uint)found, (uint)sizeof(Analyze.Defect));
        for (int d = 0; d < found; d++)
        {
            byte* record = (byte*)defects + d * sizeof(Analyze.Defect);
            *(float*)record = float.MaxValue;
            *(int*)(record + 8) = int.MaxValue;
            *(int*)(record + 12) = -1;
            *(int*)(record + 16) = int.MaxValue;
            *(int*)(record + 20) = -1;
        }

        for (int y = 0; y < h; y++)
        {
            byte* row = (byte*)*(int*)((nint)regions + y * 4);
            int* labelRow = (int*)*(int*)((nint)labels + y * 4);
            for (int x = 0; x < w; x++)
            {
                if (labelRow[x] == 0)
                {
                    continue;
                }

                byte* record = (byte*)defects + (parents[labelRow[x]] - 1) * sizeof(Analyze.Defect);
                float level = (float)(grey[y * w + x] / regionMean[row[x]]);
                if (level < *(float*)record)
                {
                    *(float*)record = level;
                    *(int*)(record + 4) = row[x];
                }

                if (*(int*)(record + 24) == 0)
                {
                    *(int*)(record + 48) = x;
                }

                *(int*)(record + 8) = Math.Min(*(int*)(record + 8), y);
                *(int*)(record + 12) = Math.Max(*(int*)(record + 12), y);
                *(int*)(record + 16) = Math.Min(*(int*)(record + 16), x);
                *(int*)(record + 20) = Math.Max(*(int*)(record + 20), x);
                *(int*)(record + 24) += 1;
                *(double*)(record + 32) += x;
                *(double*)(record + 40) += y;
            }
        }

        MarkSmallDefects(analyze, labels, w, h, defects, found);

        // A scratch is kept when its darkest pixel passes the scratch sensitivity, a particle
        // when it passes its region's.
        int kept = 0;
        for (int d = 0; d < found; d++)
        {
            byte* record = (byte*)defects + d * sizeof(Analyze.Defect);
            double sensitivity = *(int*)(record + 28) != 0 ? scratchSensitivity : regionSensitivity[*(int*)(record + 4)];
            if (*(float*)record < sensitivity)
            {
                Buffer.MemoryCopy(record, (byte*)defects + kept * sizeof(Analyze.Defect), sizeof(Analyze.Defect), sizeof(Analyze.Defect));
                kept++;
            }
        }

        FreeIntMatrix(labels, h);
        FreeByteMatrix(regions, h);
        free(parents);
        *(int*)analyze = kept;
        *(int*)((nint)analyze + 4) = (int)defects;
        *(int*)((nint)analyze + 16) = (int)ZoneResults(image, analyze, cx, cy);
        *(byte*)((nint)analyze + 20) = 1;
        return 0;
    }

    /// <summary>
    /// Counts each zone's particles and scratches (inner &lt;= 2 x the distance of the centroid
    /// from the centre &lt; outer), after the enabled Ignore limits, and sets its fail flags.
    /// Returns the flags of all zones together.
    /// </summary>
    private static unsafe uint ZoneResults(VipImage* image, Analyze* analyze, double cx, double cy)
    {
        double density = GetDensity(image);
        byte* defects = (byte*)*(int*)((nint)analyze + 4);
        uint global = 0;
        for (uint zone = 0; zone < GetZoneCount(image); zone++)
        {
            byte* slot = ZoneField(image, zone, 0);
            uint flags = 0;
            int particles = 0, scratches = 0;
            double area = 0;
            for (int d = 0; d < *(int*)analyze; d++)
            {
                byte* record = defects + d * sizeof(Analyze.Defect);
                int count = *(int*)(record + 24);
                double diameter = 2 * density * hypot(*(double*)(record + 32) / count - cx, *(double*)(record + 40) / count - cy);
                if (diameter < *(double*)(slot + 128) || diameter >= *(double*)(slot + 136))
                {
                    continue;
                }

                double defectArea = count * density * density;
                if (*(int*)(record + 28) != 0)
                {
                    double width = defectArea / (density * hypot(*(int*)(record + 20) - *(int*)(record + 16), *(int*)(record + 12) - *(int*)(record + 8)));
                    if (*(int*)(slot + 200) != 0 && width < *(double*)(slot + 208))
                    {
                        continue;
                    }

                    scratches++;
                    if (*(int*)(slot + 184) != 0 && width > *(double*)(slot + 192))
                    {
                        flags |= VipImageWrapper._VIP_FAIL_SCRATCH;
                    }
                }
                else
                {
                    if (*(int*)(slot + 160) != 0 && defectArea < *(double*)(slot + 168))
                    {
                        continue;
                    }

                    particles++;
                    area += defectArea;
                    if (*(int*)(slot + 144) != 0 && defectArea > *(double*)(slot + 152))
                    {
                        flags |= VipImageWrapper._VIP_FAIL_DEFECT;
                    }
                }
            }

            if (*(int*)(slot + 176) != 0 && particles > *(int*)(slot + 180))
            {
                flags |= VipImageWrapper._VIP_FAIL_DEFECT;
            }

            if (*(int*)(slot + 216) != 0 && scratches > *(int*)(slot + 220))
            {
                flags |= VipImageWrapper._VIP_FAIL_SCRATCH;
            }

            *(uint*)(slot + 224) = flags;
            *(int*)(slot + 228) = particles;
            *(int*)(slot + 232) = scratches;
            *(double*)(slot + 240) = area;
            global |= flags;
        }

        return global;
    }

    /// <summary>
    /// Frees the defect records and clears the results, in the Analyze and in each zone.
    /// </summary>
    internal static unsafe void VipImage_clearAnalysis(VipImage* image)
    {
        Analyze* analyze = (Analyze*)*(int*)image;
        free((void*)*(int*)((nint)analyze + 4));
        InitAnalyze(analyze);
        for (uint zone = 0; zone < GetZoneCount(image); zone++)
        {
            new Span<byte>(ZoneField(image, zone, 224), 32).Clear();
        }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool VipImage_isAnalyzed(VipImage* image)
    {
        return *(byte*)(*(int*)image + 20) != 0;
    }

    internal static unsafe int VipImage_getDefectCount(VipImage* image)
    {
        return *(int*)*(int*)image;
    }

    /// <summary>
    /// Defect Number's area in square micrometres. Number is not checked against the count.
    /// </summary>
    internal static unsafe double VipImage_getDefect(VipImage* image, int Number)
    {
        byte* record = (byte*)*(int*)(*(int*)image + 4) + Number * sizeof(Analyze.Defect);
        return *(int*)(record + 24) * GetDensity(image) * GetDensity(image);
    }

    internal static unsafe int VipImage_getCenterX(VipImage* image)
    {
        return *(int*)(*(int*)image + 8);
    }

    internal static unsafe int VipImage_getCenterY(VipImage* image)
    {
        return *(int*)(*(int*)image + 12);
    }

    internal static unsafe uint VipImage_getGlobalPassFail(VipImage* image)
    {
        return *(uint*)(*(int*)image + 16);
    }

    internal static unsafe uint VipImage_getZonePassFail(VipImage* image, uint zone)
    {
        return *(uint*)ZoneField(image, zone, 224);
    }

    internal static unsafe uint VipImage_getZoneDefectCount(VipImage* image, uint zone)
    {
        return *(uint*)ZoneField(image, zone, 228);
    }

    internal static unsafe uint VipImage_getZoneScratchCount(VipImage* image, uint zone)
    {
        return *(uint*)ZoneField(image, zone, 232);
    }

    internal static unsafe double VipImage_getZoneDefectArea(VipImage* image, uint zone)
    {
        return *(double*)ZoneField(image, zone, 240);
    }
}
