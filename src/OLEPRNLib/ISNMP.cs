/*
 * Declares a COM interop view of an SNMP client so managed code can call the native object by
 * dispatch ID. A caller opens a session to a host with a community string, reads single values
 * with Get or subtrees with GetTree, and ends with Close.
 */
namespace OLEPRNLib
{
    /// <summary>
    /// With ComImport and TypeIdentifier, the runtime matches this interface to the COM type by
    /// this GUID, so the GUID must stay unchanged.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("4F664F90-FF01-11D0-8AED-00C04FD7B597")]
    [System.Runtime.InteropServices.TypeIdentifierAttribute()]
    public interface ISNMP
    {

        /// <summary>
        /// If varRetry or varTimeout is left out, interop passes a missing VARIANT for it.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(1)]
        void Open([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrHost, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrCommunity, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object varRetry, [System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.OptionalAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object varTimeout);

        /// <summary>
        /// The value comes back as a VARIANT mapped to object, so callers must cast it to its
        /// actual type.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(2)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        object Get([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrOID);

        /// <summary>
        /// The result for the whole subtree comes back as a single VARIANT.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(4)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        object GetTree([System.Runtime.InteropServices.InAttribute()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string varTree);

        [System.Runtime.InteropServices.DispIdAttribute(5)]
        void Close();

        /// <summary>
        /// The bstrOID text is converted into a VARIANT returned as object.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(6)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        object OIDFromString([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrOID);
    }
}
