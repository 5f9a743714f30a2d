/*
 * Two-valued selectors for deleting or defining reports and for unlinking or linking event
 * reports. They are hidden from COM, though their GUIDs match the same-named MessageServices
 * enums.
 */
using System;

namespace Torrozo.Semi.Application.Common
{
    [System.Runtime.InteropServices.ComVisible(false)]
    [System.Runtime.InteropServices.Guid("7330CACF-A131-405f-A702-B6AEDBFDE8EE")]
    public enum DefineReportType
    {
        DeleteReports,
        DefineReports
    }

    [System.Runtime.InteropServices.Guid("D0B96F2E-FB32-41f4-8E68-AA854648704A")]
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum LinkEventReportType
    {
        UnlinkEventReports,
        LinkEventReports
    }
}
