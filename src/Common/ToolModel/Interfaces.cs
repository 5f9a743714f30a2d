/*
 * COM-visible interfaces for parts of the tool model. Each carries a fixed Guid, so COM clients
 * bind to that identifier and not to the .NET type. ISecsItemFormatsModel holds one SECSFormats
 * value per SECS-II data item. IStatusVariablesModel gives collection access to SVIDs by position
 * and by logical name. ISVIDModel exposes an SVID's units.
 */
using System.Runtime.InteropServices;

namespace Torrozo.Semi.Common.ToolModel
{
    /// <summary>
    /// COM interface of SecsItemFormats. The order of members fixes the COM layout; it follows
    /// the declaration order in SecsItemFormats.
    /// </summary>
    [ComVisible(true), Guid("12395F69-8D21-4F98-86F2-2962D1F32DF0")]
    public interface ISecsItemFormatsModel
    {
        /// <summary>
        /// Add new members at the end only. Inserting one in the middle shifts every later slot for
        /// COM clients built against the current order.
        /// </summary>
        SECSFormats ackc5 { get; set; }
        SECSFormats ackc7 { get; set; }
        SECSFormats ackc7a { get; set; }
        SECSFormats ackc10 { get; set; }
        SECSFormats alid { get; set; }
        SECSFormats alcd { get; set; }
        SECSFormats altx { get; set; }
        SECSFormats aled { get; set; }
        SECSFormats attrid { get; set; }
        SECSFormats ccode { get; set; }
        SECSFormats ceid { get; set; }
        SECSFormats cpname { get; set; }
        SECSFormats dataid { get; set; }
        SECSFormats dsper { get; set; }
        SECSFormats errw7 { get; set; }
        SECSFormats loc { get; set; }
        SECSFormats mdln { get; set; }
        SECSFormats mid { get; set; }
        SECSFormats objid { get; set; }
        SECSFormats objspec { get; set; }
        SECSFormats objtype { get; set; }
        SECSFormats ppbody { get; set; }
        SECSFormats ppid { get; set; }
        SECSFormats rcmd { get; set; }
        SECSFormats repgsz { get; set; }
        SECSFormats rptid { get; set; }
        SECSFormats seqnum { get; set; }
        SECSFormats softrev { get; set; }
        SECSFormats text { get; set; }
        SECSFormats tid { get; set; }
        SECSFormats totsmp { get; set; }
        SECSFormats trid { get; set; }
        SECSFormats svid { get; set; }
        SECSFormats ecid { get; set; }
        SECSFormats ddid { get; set; }
        SECSFormats errcode { get; set; }
        SECSFormats opid { get; set; }
        SECSFormats length { get; set; }
        SECSFormats cmda { get; set; }
        SECSFormats ecmin { get; set; }
        SECSFormats ecmax { get; set; }
        SECSFormats ecdef { get; set; }
        SECSFormats idtyp { get; set; }
        SECSFormats fnloc { get; set; }
        SECSFormats ffrot { get; set; }
        SECSFormats orloc { get; set; }
        SECSFormats rpsel { get; set; }
        SECSFormats dutms { get; set; }
        SECSFormats xdies { get; set; }
        SECSFormats ydies { get; set; }
        SECSFormats rowct { get; set; }
        SECSFormats colct { get; set; }
        SECSFormats nulbc_binlt_bcequ { get; set; }
        SECSFormats prdct { get; set; }
        SECSFormats praxi { get; set; }
        SECSFormats smpln { get; set; }
        SECSFormats mlcl { get; set; }
        SECSFormats refp { get; set; }
    }

    /// <summary>COM interface of StatusVariables (the SVID counterpart of IEquipmentConstantsModel).</summary>
    [ComVisible(true), Guid("4654140B-7C6C-4F6A-A794-CB1EF10E2933")]
    public interface IStatusVariablesModel
    {
        /// <summary>
        /// The returned SVID lets a caller add an item and keep a reference to it in one call.
        /// </summary>
        SVID Add(SVID obj);
        SVID this[int index] { get; }
        /// <summary>
        /// Matches the shape of ECIDCollection's string indexer, which returns null when no item
        /// has the name.
        /// </summary>
        SVID this[string logicalName] { get; }
        int Count { get; }
        void Clear();
        /// <summary>
        /// Removal by position returns an SVID, unlike ArrayList.RemoveAt, which returns nothing.
        /// </summary>
        SVID Remove(int index);
        /// <summary>
        /// Has the same signature as ArrayList.Remove(object), which IndexedCollection overrides so
        /// that its index is rebuilt after a removal.
        /// </summary>
        void Remove(object obj);
    }

    /// <summary>COM interface of SVID.</summary>
    [ComVisible(true), Guid("F6862EA7-A935-4F62-8D98-06D48AEC7095")]
    public interface ISVIDModel
    {
        /// <summary>
        /// Same name and type as ECID.units, so code handling both can use one property name.
        /// </summary>
        string units { get; set; }
    }
}
