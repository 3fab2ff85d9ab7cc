/*
 * Wraps one natively allocated VipReportGenerator for managed callers. The constructor allocates
 * and constructs it, generateReportEnd pushes the public Prop fields into it and then asks it to
 * produce the report end, and Dispose destructs and frees it. The Prop fields are read only when
 * generateReportEnd runs, so callers set them first.
 */
using System;
using System.Runtime.InteropServices;
namespace VipCliLib
{
    public class PdfReportWrapper : IDisposable
    {
        public ValueType PropIncludeAnalysisResults;
        public ValueType PropIncludeAnalysisDetails;
        public string PropCustomer;
        public string PropLocation;
        public string PropOperator;
        public string PropNotes;
        /// <summary>
        /// Held as ValueType, so generateReportEnd treats anything but a boxed bool true as false,
        /// including null.
        /// </summary>
        public ValueType PropIncludeLogo;
        public ValueType PropIncludeCustomLogo;
        public string PropLogoPath;

        /// <summary>
        /// Owned native object, null if the raw allocation returned null. Each Module1 call below
        /// receives it as it is.
        /// </summary>
        unsafe private VipReportGenerator* vipReportGenerator;
        public unsafe PdfReportWrapper()
        {
            // Allocation and construction are separate steps: raw memory sized for one
            // VipReportGenerator is taken here, and the object is constructed into it below.
            VipReportGenerator* memory = (VipReportGenerator*) Module1.@new((uint)sizeof(VipReportGenerator));
            bool constructed = false;
            VipReportGenerator* generator;
            try
            {
                if (memory != null)
                    generator = Module1.VipReportGenerator_construct(memory);
                else
                    generator = null;
                // constructed is set only after the construct call returns, so if that call
                // throws, the finally block frees the raw memory and the exception still
                // propagates.
                constructed = true;
            }
            finally
            {
                if (!constructed)
                    Module1.delete((void*) memory);
            }
            vipReportGenerator = generator;
        }

        private unsafe void DestroyGenerator()
        {
            // Runs the native destructor first and only then releases the memory, the same order
            // Dispose uses.
            VipReportGenerator* ptr = vipReportGenerator;
            if (ptr != null) 
            {
                Module1.VipReportGenerator_destruct(ptr);
                Module1.delete((void*) ptr);
            }

        }
        public unsafe  void generateReportEnd()
        {
           // The settings reach the generator, which keeps its own copies of the texts.
           fixed (char* customer = PropCustomer, location = PropLocation, op = PropOperator, notes = PropNotes, logoPath = PropLogoPath)
           {
               // These pointers are valid only inside the fixed block while the strings are
               // pinned. A Prop string that is null yields a null pointer here.
               Module1.VipReportGenerator_setCustomer(vipReportGenerator, customer);
               Module1.VipReportGenerator_setLocation(vipReportGenerator, location);
               Module1.VipReportGenerator_setOperator(vipReportGenerator, op);
               Module1.VipReportGenerator_setNotes(vipReportGenerator, notes);
               Module1.VipReportGenerator_setLogoPath(vipReportGenerator, logoPath);
           }
           // `is true` matches only a boxed bool true, so null or any other boxed value sends
           // false.
           Module1.VipReportGenerator_setIncludeLogo(vipReportGenerator, PropIncludeLogo is true);
           Module1.VipReportGenerator_setIncludeCustomLogo(vipReportGenerator, PropIncludeCustomLogo is true);
           // Runs after all the setters, so the report end is generated with the settings just
           // sent.
           Module1.VipReportGenerator_generateReportEnd(vipReportGenerator);
        }
        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool _Disposing)
        {
            if (_Disposing) //Scope is destructor
            {
                VipReportGenerator* ptr = vipReportGenerator;
                if (ptr != null)
                {
                   Module1.VipReportGenerator_destruct(ptr);
                   Module1.delete((void*) ptr);
                   // Clearing the field makes a second Dispose do nothing, instead of destructing
                   // and freeing the same object again.
                   vipReportGenerator = null;
                }
            }

        }//End of Dispose

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
