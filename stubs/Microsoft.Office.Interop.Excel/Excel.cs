// Stand-in for the Excel interop assembly (Microsoft.Office.Interop.Excel), which NuGet does not serve here.
// It declares only what FMUpdater's registerXla calls, as COM interfaces that the Excel stand-in
// (libole32.so, built from ole32.c beside this file) serves.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Excel
{
    [ComImport, Guid("6E0A1C31-5B7D-4C2E-9F1A-3D8B2E7C4A01"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Application
    {
        Workbooks Workbooks { get; }
        AddIns AddIns { get; }
        void Quit();
    }

    [ComImport, Guid("6E0A1C31-5B7D-4C2E-9F1A-3D8B2E7C4A02"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Workbooks
    {
        Workbook Add(object Template);
    }

    [ComImport, Guid("6E0A1C31-5B7D-4C2E-9F1A-3D8B2E7C4A03"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface Workbook
    {
    }

    [ComImport, Guid("6E0A1C31-5B7D-4C2E-9F1A-3D8B2E7C4A04"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface AddIns
    {
        AddIn Add(string Filename, object CopyFile);
    }

    [ComImport, Guid("6E0A1C31-5B7D-4C2E-9F1A-3D8B2E7C4A05"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface AddIn
    {
        bool Installed { set; }
    }
}
