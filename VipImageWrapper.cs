/*
 * Exposes one natively allocated VipImage to managed code. The constructor allocates and
 * constructs it. SetImage copies pixel bytes from a string into native memory for it, and the
 * other methods forward overlay toggles, profile and zone settings, analysis and result queries to
 * Module1 functions with the held pointer. All image state lives in the native object, apart from
 * two file strings this class keeps and InitAll resets. The two name lookups take no image pointer
 * at all.
 */
using System;
using System.Runtime.InteropServices;
namespace VipCliLib
{
    public partial class VipImageWrapper : IDisposable
    {
        /// <summary>
        /// Tip identifiers, with 0x0 named UNKNOWN. They are uint-compatible values for
        /// SetVipModuleTipID and GetVipModuleTipName, and no constant is defined for 0x6.
        /// </summary>
        public const int _VIP_TIP_UNKNOWN = 0x0;
        public const int _VIP_TIP_FS_PT_U25 = 0x1;
        public const int _VIP_TIP_FS_PT_U125 = 0x2;
        public const int _VIP_TIP_FS_PT_FC = 0x3;
        public const int _VIP_TIP_FS_PT_ST = 0x4;
        public const int _VIP_TIP_FS_PT_SC = 0x5;
        public const int _VIP_TIP_FBET_U25M = 0x7;
        public const int _VIP_TIP_FBET_U25MA = 0x8;
        public const int _VIP_TIP_FBET_U12M = 0x9;
        public const int _VIP_TIP_FBET_FC = 0xa;
        public const int _VIP_TIP_FBET_SC = 0xb;
        public const int _VIP_TIP_FBET_SCA = 0xc;
        public const int _VIP_TIP_FBET_U12 = 0xd;
        public const int _VIP_TIP_FBET_ST = 0xe;
        public const int _VIP_TIP_FBPT_U25M = 0xf;
        public const int _VIP_TIP_FBPT_U12M = 0x10;
        public const int _VIP_TIP_FBPT_U25MA = 0x11;
        public const int _VIP_TIP_FBPT_SC = 0x12;
        public const int _VIP_TIP_FBPT_LC = 0x13;
        public const int _VIP_TIP_FBPT_FC = 0x14;
        public const int _VIP_TIP_FBPT_SC_APC = 0x15;
        public const int _VIP_TIP_125PC_M = 0x16;
        public const int _VIP_TIP_25PC_M = 0x17;
        public const int _VIP_TIP_25APC_M = 0x18;
        public const int _VIP_TIP_FC_PC_F = 0x19;
        public const int _VIP_TIP_LC_PC_F = 0x1a;
        public const int _VIP_TIP_SC_PC_F = 0x1b;
        public const int _VIP_TIP_SC_APC_F = 0x1c;
        public const int _VIP_TIP_FC_PC_F60 = 0x1d;
        public const int _VIP_TIP_LC_PC_F60 = 0x1e;
        public const int _VIP_TIP_SC_PC_F60 = 0x1f;

        /// <summary>
        /// Probe identifiers numbered 0x0 to 0x5, with 0x0 named UNKNOWN as in the tip list.
        /// </summary>
        public const int _VIP_PROBE_UNKNOWN = 0x0;
        public const int _VIP_PROBE_P500 = 0x1;
        public const int _VIP_PROBE_P500L = 0x2;
        public const int _VIP_PROBE_P5000 = 0x3;
        public const int _VIP_PROBE_G0306A = 0x4;
        public const int _VIP_PROBE_G0306B = 0x5;


        /// <summary>
        /// Declared uint to match what GetGlobalPassFail and GetZonePassFail return. DEFECT and
        /// SCRATCH are distinct powers of two, so a combined value like 0x1 | 0x2 = 0x3 can be
        /// tested bit by bit.
        /// </summary>
        public const uint _VIP_FAIL_NONE = 0x0;
        public const uint _VIP_FAIL_DEFECT = 0x1;
        public const uint _VIP_FAIL_SCRATCH = 0x2;

        /// <summary>
        /// Owned native object, null if the raw allocation returned null. Every forwarding method
        /// passes it to Module1 as it is.
        /// </summary>
        unsafe private VipImage* vipImage;
        /// <summary>
        /// Managed-only strings: no native call receives them, and InitAll resets both to empty.
        /// </summary>
        public String fileSpec;
        public String fileName;

        public unsafe VipImageWrapper()
        {
            VipImage* memory = (VipImage*) Module1.@new((uint)sizeof(VipImage));
            bool constructed = false;
            VipImage* image;
            try
            {
                if (memory != null)
                    image = Module1.VipImage_construct(memory);
                else
                    image = null;
                // constructed is set only once the construct call returns, so a throwing
                // constructor makes the finally block free the raw memory before the exception
                // propagates.
                constructed = true;
            }
            finally
            {
                if (!constructed)
                    Module1.delete((void*) memory);
            }
            vipImage = image;
        }

        /// <summary>
        /// Resets the managed file strings first and then the native state, so both sides start
        /// empty together.
        /// </summary>
        public unsafe void InitAll()
        {
            fileSpec = "";
            fileName = "";
            Module1.VipImage_initAll(vipImage);
        }
        /// <summary>
        /// The four layer toggles map Core, Clad, Defect and Scratch to native layers 1 to 4 in
        /// that order. The Is*Overlay queries below use the same numbering, so changes must keep
        /// the pairs aligned.
        /// </summary>
        public unsafe void ShowCoreOverlay([MarshalAs(UnmanagedType.U1)] bool show)
        {
            Module1.ShowLayer1(vipImage, show);
        }
        public unsafe void ShowCladOverlay([MarshalAs(UnmanagedType.U1)] bool show)
        {
            Module1.ShowLayer2(vipImage, show);
        }
        public unsafe void ShowDefectOverlay([MarshalAs(UnmanagedType.U1)] bool show)
        {
           Module1.ShowLayer3(vipImage, show);
        }
        public unsafe void ShowScratchOverlay([MarshalAs(UnmanagedType.U1)] bool show)
        {
           Module1.ShowLayer4(vipImage, show);
        }
        /// <summary>
        /// zone is an int here and in IsZoneOverlay, while the zone result getters take uint and
        /// the zone configuration methods take ushort.
        /// </summary>
        public unsafe void ShowZoneOverlay(int zone, [MarshalAs(UnmanagedType.U1)] bool show)
        {
           Module1.ShowZone(vipImage, zone, show);
        }
        /// <summary>
        /// Reports whether the overlay for that zone is currently shown, as the native side records
        /// it.
        /// </summary>
        [return:MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsZoneOverlay(int zone)
        {
             return Module1.IsZoneShown(vipImage, zone);
        }
        [return:MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsCoreOverlay()
        {
             return Module1.IsLayer1Shown(vipImage);
        }
        [return:MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsCladOverlay()
        {
             return Module1.IsLayer2Shown(vipImage);
        }
        [return:MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsDefectOverlay()
        {
             return Module1.IsLayer3Shown(vipImage);
        }
        [return:MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsScratchOverlay()
        {
             return Module1.IsLayer4Shown(vipImage);
        }
        /// <summary>
        /// A null pImage throws at pImage.Length before anything is allocated. The buffer holds
        /// pImage.Length + 1 bytes, one per char plus a trailing zero, so a 4-char string yields 5
        /// bytes with the last one 0.
        /// </summary>
        public unsafe void SetImage(ushort nWidth, ushort nHeight, ushort nDepth, String pImage)
        {
            byte* imageBuffer;
            // This creates an unmanaged Latin-1 copy of the string, one byte per char, so each
            // char 0-255 is one pixel byte. Chars above 255 are replaced.
            System.IntPtr pUnmanagedBuffer = Marshal.AllocHGlobal(pImage.Length + 1);
            // Appending the terminator makes GetBytes write exactly Length + 1 bytes, which fills
            // the whole span and allocation.
            System.Text.Encoding.Latin1.GetBytes(pImage + "\0", new Span<byte>(pUnmanagedBuffer.ToPointer(), pImage.Length + 1));
            imageBuffer = (byte*) pUnmanagedBuffer.ToPointer();
            // The native call sees the buffer only for its own duration, because the memory is
            // freed on the next line. Any pixels the image keeps have to be copied during this
            // call.
            Module1.VipImage_setImage(vipImage, nWidth, nHeight, nDepth, imageBuffer);
            Marshal.FreeHGlobal(pUnmanagedBuffer);
        }
        public unsafe uint GetImageWidth()
        {
             return Module1.GetWidth(vipImage);
        }
        public unsafe uint GetImageHeight()
        {
             return Module1.GetHeight(vipImage);
        }
        public unsafe void SetPixelDensity(double dDensity)
        {
           Module1.SetDensity(vipImage, dDensity);
        }
        public unsafe double GetPixelDensity()
        {
             return Module1.GetDensity(vipImage);
        }
        public unsafe void RefreshOverlay()
        {
           Module1.VipImage_refreshOverlay(vipImage);
        }
        /// <summary>
        /// Module, tip and unit identifiers are stored natively as uint. The tip values correspond
        /// to the _VIP_TIP_ constants above.
        /// </summary>
        public unsafe void SetVipModuleID(uint nModule)
        {
           Module1.SetModule(vipImage, nModule);
        }
        public unsafe uint GetVipModuleID()
        {
             return Module1.GetModule(vipImage);
        }
        public unsafe void SetVipModuleTipID(uint nTip)
        {
           Module1.SetTip(vipImage, nTip);
        }
        public unsafe uint GetVipModuleTipID()
        {
             return Module1.GetTip(vipImage);
        }
        public unsafe void SetVipModuleUnitID(uint nUnit)
        {
           Module1.SetUnit(vipImage, nUnit);
        }
        public unsafe uint GetVipModuleUnitID()
        {
             return Module1.GetUnit(vipImage);
        }
        /// <summary>
        /// Does not use vipImage, so it works on any instance. It hands the caller's buffer str to
        /// the native lookup and returns whatever char* that lookup returns. The caller owns str
        /// and its size.
        /// </summary>
        public unsafe char* GetVipModuleTipName(uint nTip, char* str)
        {
             return Module1.VipImage_getVipModuleTipName(nTip, str);
        }
        /// <summary>
        /// Like the tip lookup, this ignores the held image and depends only on nModule and the
        /// caller's buffer.
        /// </summary>
        public unsafe char* GetVipModuleName(uint nModule, char* str)
        {
             return Module1.VipImage_getVipModuleName(nModule, str);
        }
        /// <summary>
        /// The native call fills caller-owned memory through time. The layout is set by the native
        /// side, while the six-argument overload passes year, month, day, hour, minute and second
        /// separately.
        /// </summary>
        public unsafe void GetTimeYMDHMS(uint* time)
        {
           Module1.VipImage_getTimeYMDHMS(vipImage, time);
        }
        public unsafe void SetTimeYMDHMS(uint YY, uint MM, uint DD, uint H, uint M, uint S)
        {
           Module1.SetDateTime(vipImage, YY, MM, DD, H, M, S);
        }
        /// <summary>
        /// Reads the time back from caller memory in the same pointer form that GetTimeYMDHMS
        /// fills.
        /// </summary>
        public unsafe void SetTimeYMDHMS(uint* time)
        {
             Module1.VipImage_setTimeYMDHMS(vipImage, time);
        }
        /// <summary>
        /// Always passes 0 as the native second argument, and the int result is returned unchanged.
        /// </summary>
        public unsafe int RunAnalysis()
        {
             return Module1.VipImage_runAnalysis(vipImage, 0);
        }
        public unsafe void ClearAnalysis()
        {
           Module1.VipImage_clearAnalysis(vipImage);
        }
        [return:MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsAnalyzed()
        {
             return Module1.VipImage_isAnalyzed(vipImage);
        }
        [return:MarshalAs(UnmanagedType.U1)]
        public unsafe bool IsImage()
        {
             return Module1.IsLoaded(vipImage);
        }
        /// <summary>
        /// The count pairs with GetDefect: callers loop over Number from 0 below this count.
        /// GetDefect itself does no range check.
        /// </summary>
        public unsafe int GetDefectCount()
        {
             return Module1.VipImage_getDefectCount(vipImage);
        }
        /// <summary>
        /// Number goes straight to the native side with no range check, and the double it returns
        /// is passed back unchanged.
        /// </summary>
        public unsafe double GetDefect(int Number)
        {
             return Module1.VipImage_getDefect(vipImage, Number);
        }
        public unsafe int GetCenterX()
        {
             return Module1.VipImage_getCenterX(vipImage);
        }
        public unsafe int GetCenterY()
        {
             return Module1.VipImage_getCenterY(vipImage);
        }
        /// <summary>
        /// Returns a uint in the form of the _VIP_FAIL_ values, computed by the native analysis.
        /// </summary>
        public unsafe uint GetGlobalPassFail()
        {
             return Module1.VipImage_getGlobalPassFail(vipImage);
        }
        /// <summary>
        /// The per-zone results take zone as uint and are read from the native analysis of that
        /// zone.
        /// </summary>
        public unsafe uint GetZonePassFail(uint zone)
        {
             return Module1.VipImage_getZonePassFail(vipImage, zone);
        }
        public unsafe uint GetZoneDefectCount(uint zone)
        {
             return Module1.VipImage_getZoneDefectCount(vipImage, zone);
        }
        public unsafe uint GetZoneScratchCount(uint zone)
        {
             return Module1.VipImage_getZoneScratchCount(vipImage, zone);
        }
        public unsafe double GetZoneDefectArea(uint zone)
        {
             return Module1.VipImage_getZoneDefectArea(vipImage, zone);
        }
        /// <summary>
        /// Profile settings follow: core and clad diameters in micrometres plus three contamination
        /// and scratch sensitivities, each a double stored natively.
        /// </summary>
        public unsafe void InitProfile()
        {
           Module1.VipImage_initProfile(vipImage);
        }
        public unsafe void SetCoreDiameterUM(double um)
        {
           Module1.SetCoreDiameter(vipImage, um);
        }
        public unsafe double GetCoreDiameterUM()
        {
             return Module1.GetCoreDiameter(vipImage);
        }
        public unsafe void SetCladDiameterUM(double um)
        {
           Module1.SetCladDiameter(vipImage, um);
        }
        public unsafe double GetCladDiameterUM()
        {
             return Module1.GetCladDiameter(vipImage);
        }
        public unsafe void SetCladContaminationSensitivity(double sensitivity)
        {
           Module1.SetCladContaminationSensitivity(vipImage, sensitivity);
        }
        public unsafe double GetCladContaminationSensitivity()
        {
             return Module1.GetCladContaminationSensitivity(vipImage);
        }
        public unsafe void SetFerrContaminationSensitivity(double sensitivity)
        {
           Module1.SetFerrContaminationSensitivity(vipImage, sensitivity);
        }
        public unsafe double GetFerrContaminationSensitivity()
        {
             return Module1.GetFerrContaminationSensitivity(vipImage);
        }
        public unsafe void SetScratchSensitivity(double sensitivity)
        {
           Module1.SetScratchSensitivity(vipImage, sensitivity);
        }
        public unsafe double GetScratchSensitivity()
        {
             return Module1.GetScratchSensitivity(vipImage);
        }
        /// <summary>
        /// Zones live natively. ClearZones removes them and AddZone adds one without parameters, so
        /// a new zone's diameters and rules are set afterwards through the ushort-indexed setters,
        /// with GetZoneCount giving how many exist.
        /// </summary>
        public unsafe void ClearZones()
        {
           Module1.ClearZones(vipImage);
        }
        public unsafe void AddZone()
        {
           Module1.VipImage_addZone(vipImage);
        }
        public unsafe int GetZoneCount()
        {
             return Module1.GetZoneCount(vipImage);
        }
        /// <summary>
        /// Each zone is bounded by an inner and an outer diameter, set independently; no check here
        /// keeps inner below outer.
        /// </summary>
        public unsafe void SetZoneInnerDiameter(ushort zone, double diameter)
        {
           Module1.VipImage_setZoneInnerDiameter(vipImage, zone, diameter);
        }
        public unsafe double GetZoneInnerDiameter(ushort zone)
        {
             return Module1.VipImage_getZoneInnerDiameter(vipImage, zone);
        }
        public unsafe void SetZoneOuterDiameter(ushort zone, double diameter)
        {
           Module1.VipImage_setZoneOuterDiameter(vipImage, zone, diameter);
        }
        public unsafe double GetZoneOuterDiameter(ushort zone)
        {
             return Module1.VipImage_getZoneOuterDiameter(vipImage, zone);
        }
        /// <summary>
        /// Each zone rule is an int Enabled flag plus a separate Value. Setting one does not touch
        /// the other, so enabling a rule leaves its threshold at whatever the native side holds.
        /// </summary>
        public unsafe void SetZoneFailAnyParticleAreaGreaterThanEnabled(ushort zone, int enabled)
        {
           Module1.VipImage_setZoneFailAnyParticleAreaGreaterThanEnabled(vipImage, zone, enabled);
        }
        public unsafe int GetZoneFailAnyParticleAreaGreaterThanEnabled(ushort zone)
        {
             return Module1.VipImage_getZoneFailAnyParticleAreaGreaterThanEnabled(vipImage, zone);
        }
        public unsafe void SetZoneFailAnyParticleAreaGreaterThanValue(ushort zone, double value)
        {
           Module1.VipImage_setZoneFailAnyParticleAreaGreaterThanValue(vipImage, zone, value);
        }
        public unsafe double GetZoneFailAnyParticleAreaGreaterThanValue(ushort zone)
        {
             return Module1.VipImage_getZoneFailAnyParticleAreaGreaterThanValue(vipImage, zone);
        }
        public unsafe void SetZoneIgnoreAnyParticleAreaLessThanEnabled(ushort zone, int enabled)
        {
           Module1.VipImage_setZoneIgnoreAnyParticleAreaLessThanEnabled(vipImage, zone, enabled);
        }
        public unsafe int GetZoneIgnoreAnyParticleAreaLessThanEnabled(ushort zone)
        {
             return Module1.VipImage_getZoneIgnoreAnyParticleAreaLessThanEnabled(vipImage, zone);
        }
        public unsafe void SetZoneIgnoreAnyParticleAreaLessThanValue(ushort zone, double value)
        {
           Module1.VipImage_setZoneIgnoreAnyParticleAreaLessThanValue(vipImage, zone, value);
        }
        public unsafe double GetZoneIgnoreAnyParticleAreaLessThanValue(ushort zone)
        {
             return Module1.VipImage_getZoneIgnoreAnyParticleAreaLessThanValue(vipImage, zone);
        }
        public unsafe void SetZoneFailParticleCountGreaterThanEnabled(ushort zone, int enabled)
        {
           Module1.VipImage_setZoneFailParticleCountGreaterThanEnabled(vipImage, zone, enabled);
        }
        public unsafe int GetZoneFailParticleCountGreaterThanEnabled(ushort zone)
        {
             return Module1.VipImage_getZoneFailParticleCountGreaterThanEnabled(vipImage, zone);
        }
        /// <summary>
        /// Count thresholds are int, while the area and width thresholds are double.
        /// </summary>
        public unsafe void SetZoneFailParticleCountGreaterThanValue(ushort zone, int value)
        {
           Module1.VipImage_setZoneFailParticleCountGreaterThanValue(vipImage, zone, value);
        }
        public unsafe int GetZoneFailParticleCountGreaterThanValue(ushort zone)
        {
             return Module1.VipImage_getZoneFailParticleCountGreaterThanValue(vipImage, zone);
        }
        /// <summary>
        /// Scratch rules mirror the particle rules: a fail-above width, an ignore-below width and a
        /// fail-above count, each with its own flag.
        /// </summary>
        public unsafe void SetZoneFailAnyScratchWidthGreaterThanEnabled(ushort zone, int enabled)
        {
           Module1.VipImage_setZoneFailAnyScratchWidthGreaterThanEnabled(vipImage, zone, enabled);
        }
        public unsafe int GetZoneFailAnyScratchWidthGreaterThanEnabled(ushort zone)
        {
             return Module1.VipImage_getZoneFailAnyScratchWidthGreaterThanEnabled(vipImage, zone);
        }
        public unsafe void SetZoneFailAnyScratchWidthGreaterThanValue(ushort zone, double value)
        {
           Module1.VipImage_setZoneFailAnyScratchWidthGreaterThanValue(vipImage, zone, value);
        }
        public unsafe double GetZoneFailAnyScratchWidthGreaterThanValue(ushort zone)
        {
             return Module1.VipImage_getZoneFailAnyScratchWidthGreaterThanValue(vipImage, zone);
        }
        public unsafe void SetZoneIgnoreAnyScratchWidthLessThanEnabled(ushort zone, int enabled)
        {
           Module1.VipImage_setZoneIgnoreAnyScratchWidthLessThanEnabled(vipImage, zone, enabled);
        }
        public unsafe int GetZoneIgnoreAnyScratchWidthLessThanEnabled(ushort zone)
        {
             return Module1.VipImage_getZoneIgnoreAnyScratchWidthLessThanEnabled(vipImage, zone);
        }
        public unsafe void SetZoneIgnoreAnyScratchWidthLessThanValue(ushort zone, double value)
        {
           Module1.VipImage_setZoneIgnoreAnyScratchWidthLessThanValue(vipImage, zone, value);
        }
        public unsafe double GetZoneIgnoreAnyScratchWidthLessThanValue(ushort zone)
        {
             return Module1.VipImage_getZoneIgnoreAnyScratchWidthLessThanValue(vipImage, zone);
        }
        public unsafe void SetZoneFailScratchCountGreaterThanEnabled(ushort zone, int enabled)
        {
           Module1.VipImage_setZoneFailScratchCountGreaterThanEnabled(vipImage, zone, enabled);
        }
        public unsafe int GetZoneFailScratchCountGreaterThanEnabled(ushort zone)
        {
             return Module1.VipImage_getZoneFailScratchCountGreaterThanEnabled(vipImage, zone);
        }
        public unsafe void SetZoneFailScratchCountGreaterThanValue(ushort zone, int value)
        {
           Module1.VipImage_setZoneFailScratchCountGreaterThanValue(vipImage, zone, value);
        }
        public unsafe int GetZoneFailScratchCountGreaterThanValue(ushort zone)
        {
             return Module1.VipImage_getZoneFailScratchCountGreaterThanValue(vipImage, zone);
        }
        /// <summary>
        /// Releases the native image through the bool overload with true, then tells the runtime to
        /// skip finalization for this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
