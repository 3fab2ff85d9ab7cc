// Example: analyses an 8-bit binary PGM (P5) image of a fibre end face as a caller of VipCliLib
// would, prints the results and writes the PDF report (VipReport.pdf in the current directory).
// Usage: dotnet run --project example -- FILE.pgm
using System;
using System.IO;
using System.Text;
using VipCliLib;

// The image path is the first command-line argument.
byte[] file = File.ReadAllBytes(args[0]);
int position = 0;
// Skips whitespace and '#' comments (each up to its newline), then returns the next run of
// non-whitespace bytes. position is left on the whitespace byte that ends the token.
string NextToken()
{
    while (char.IsWhiteSpace((char)file[position]) || file[position] == '#')
    {
        if (file[position] == '#')
            while (file[position] != '\n')
                position++;
        position++;
    }

    int start = position;
    while (!char.IsWhiteSpace((char)file[position]))
        position++;
    return Encoding.ASCII.GetString(file, start, position - start);
}

if (NextToken() != "P5")
    throw new InvalidDataException("not a binary PGM (P5) file");
ushort width = ushort.Parse(NextToken()), height = ushort.Parse(NextToken());
if (NextToken() != "255")
    throw new InvalidDataException("not an 8-bit PGM file");
// The raster starts one byte past the header's final token, after its single whitespace byte.
// Latin1 maps each byte to the char of the same value, so grey levels 128-255 survive, which ASCII
// would not allow. A 300 x 300 image gives 90,000 chars.
string pixels = Encoding.Latin1.GetString(file, position + 1, width * height);

using var image = new VipImageWrapper();
image.SetImage(width, height, 8, pixels);
image.SetPixelDensity(0.5);
image.SetVipModuleID(VipImageWrapper._VIP_PROBE_P5000);
image.SetVipModuleTipID(VipImageWrapper._VIP_TIP_FBPT_SC_APC);

// A single-mode profile: core, cladding, adhesive and contact zones (diameters in micrometres).
string[] zoneNames = { "core", "cladding", "adhesive", "contact" };
// This list has one more entry than zoneNames. Zone i runs from diameters[i] to diameters[i + 1],
// so the cladding spans 25 to 115.
double[] diameters = { 0, 25, 115, 135, 250 };
for (ushort zone = 0; zone < zoneNames.Length; zone++)
{
    // The zone must be added before its diameters are set; it takes the next index, which matches
    // the loop counter.
    image.AddZone();
    image.SetZoneInnerDiameter(zone, diameters[zone]);
    image.SetZoneOuterDiameter(zone, diameters[zone + 1]);
}

// Indexes follow zoneNames: 0 core, 1 cladding, 3 contact. Each limit needs its enabled flag (1)
// and its value. A count limit of 0 fails on any particle or scratch.
image.SetZoneFailParticleCountGreaterThanEnabled(0, 1);
image.SetZoneFailParticleCountGreaterThanValue(0, 0);
image.SetZoneFailScratchCountGreaterThanEnabled(0, 1);
image.SetZoneFailScratchCountGreaterThanValue(0, 0);
image.SetZoneIgnoreAnyParticleAreaLessThanEnabled(1, 1);
image.SetZoneIgnoreAnyParticleAreaLessThanValue(1, 2.0);
image.SetZoneFailAnyParticleAreaGreaterThanEnabled(1, 1);
image.SetZoneFailAnyParticleAreaGreaterThanValue(1, 25.0);
image.SetZoneFailAnyScratchWidthGreaterThanEnabled(1, 1);
image.SetZoneFailAnyScratchWidthGreaterThanValue(1, 3.0);
image.SetZoneFailAnyParticleAreaGreaterThanEnabled(3, 1);
image.SetZoneFailAnyParticleAreaGreaterThanValue(3, 80.0);

image.RunAnalysis();
// Gives PASS only when no flag is set. Otherwise it names each set bit, so both bits give "FAIL
// defect scratch".
string Result(uint flags) => flags == VipImageWrapper._VIP_FAIL_NONE ? "PASS"
    : "FAIL" + ((flags & VipImageWrapper._VIP_FAIL_DEFECT) != 0 ? " defect" : "") + ((flags & VipImageWrapper._VIP_FAIL_SCRATCH) != 0 ? " scratch" : "");
unsafe
{
    // One buffer serves both names. Each name is copied into a managed string, up to its
    // terminating null, before the next call writes over the buffer.
    char* name = stackalloc char[64];
    Console.WriteLine($"Probe {new string(image.GetVipModuleName(image.GetVipModuleID(), name))}, tip {new string(image.GetVipModuleTipName(image.GetVipModuleTipID(), name))}");
}

Console.WriteLine($"Image {image.GetImageWidth()} x {image.GetImageHeight()}, centre ({image.GetCenterX()}, {image.GetCenterY()})");
for (int defect = 0; defect < image.GetDefectCount(); defect++)
    Console.WriteLine($"Defect {defect}: {image.GetDefect(defect):0.##} um2");
for (uint zone = 0; zone < zoneNames.Length; zone++)
    Console.WriteLine($"Zone {zoneNames[zone]}: {image.GetZoneDefectCount(zone)} particles ({image.GetZoneDefectArea(zone):0.##} um2), "
        + $"{image.GetZoneScratchCount(zone)} scratches, {Result(image.GetZonePassFail(zone))}");
Console.WriteLine($"Result: {Result(image.GetGlobalPassFail())}");

// The overlay switches are set first, and only then is RefreshOverlay called.
image.ShowCoreOverlay(true);
image.ShowCladOverlay(true);
image.ShowDefectOverlay(true);
image.ShowScratchOverlay(true);
image.RefreshOverlay();

// The report file name is relative, so it lands in the current directory. That is why its full
// path is printed.
using var report = new PdfReportWrapper();
report.PropCustomer = "Example customer";
report.PropOperator = Environment.UserName;
report.PropNotes = $"{Path.GetFileName(args[0])}: {Result(image.GetGlobalPassFail())}";
report.PropIncludeLogo = true;
report.generateReportEnd();
Console.WriteLine("Report written to " + Path.GetFullPath("VipReport.pdf"));
