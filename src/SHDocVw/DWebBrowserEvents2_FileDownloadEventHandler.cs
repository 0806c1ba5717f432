/*
 * Embedded interop delegate for the web browser's FileDownload event; setting cancel to true stops
 * the download.
 */
using System.Runtime.InteropServices;

namespace SHDocVw
{
    [TypeIdentifier("eab22ac0-30c1-11cf-a7eb-0000c05bae0b", "SHDocVw.DWebBrowserEvents2_FileDownloadEventHandler")]
    public delegate void DWebBrowserEvents2_FileDownloadEventHandler([In] bool isActiveDocument, [In][Out] ref bool cancel);
}
