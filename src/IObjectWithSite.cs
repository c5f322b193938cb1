/*
 * Declares the COM IObjectWithSite interface by its fixed IID, through which a browser hands a
 * helper object its site.
 */
namespace DSAddOn
{
    using System;
    using System.Runtime.InteropServices;

    [ComImport]
    [Guid("FC4801A3-2BA9-11CF-A229-00AA003D7352")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IObjectWithSite
    {
        [PreserveSig]
        int SetSite([MarshalAs(UnmanagedType.IUnknown)] object site);

        [PreserveSig]
        int GetSite(ref Guid guid, out IntPtr ppvSite);
    }
}
