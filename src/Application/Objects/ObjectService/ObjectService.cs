using System;
using Torrozo.Semi.Common;
using Torrozo.Semi.Application;
using Torrozo.Semi.Common.ToolModel;
using System.Collections;

namespace Torrozo.Semi.Application.Objects.ObjectService
{
    #region class COA

    /// <summary>
    /// Create Object Acknowledge Type
    /// </summary>
    public class COA // Create Object Acknowledge
    {
        /// <summary>
        /// The object specifier. It stays null until set.
        /// </summary>
        private string mObjSpec;
        private OSAttributeCollection mAttributes;
        private OSObjectAck mAck;

        /// <summary>
        /// Get or Set Object Specifier
        /// </summary>
        public string ObjSpec
        {
            get { return (mObjSpec); }
            set { mObjSpec = value; }
        }

        /// <summary>
        /// Get or Set Attribute collection
        /// </summary>
        public OSAttributeCollection Attributes
        {
            // Lazy getter: it never returns null. Assigning null is allowed, and the next read
            // replaces it with an empty collection.
            get
            {
                if (mAttributes == null) { mAttributes = new OSAttributeCollection(); }
                return mAttributes;
            }
            set { mAttributes = value; }
        }

        /// <summary>
        /// Get or Set Object Acknowledge
        /// </summary>
        public OSObjectAck Acknowledgement
        {
            // Same lazy rule: an empty acknowledgement is created on first read or after null is
            // assigned.
            get
            {
                if (mAck == null) { mAck = new OSObjectAck(); }
                return mAck;
            }
            set { mAck = value; }
        }
    }

    #endregion

    #region class COR

    /// <summary>
    /// Create Object Request Type
    /// </summary>
    public class COR	// Create Object Request
    {
        private string mObjSpec;
        private string mObjType;
        private OSAttributeCollection mAttributes;

        #region Constructor
        /// <summary>
        /// Create Object Request Constructor
        /// </summary>
        /// <param name="objSpec">Object Specifier</param>
        /// <param name="objType">Object Type</param>
        public COR(string objSpec, string objType)
        {
            this.ObjSpec = objSpec;
            this.ObjType = objType;
        }
        #endregion

        /// <summary>
        /// Get or Set Object Specifier
        /// </summary>
        public string ObjSpec
        {
            get { return (mObjSpec); }
            set { mObjSpec = value; }
        }

        /// <summary>
        /// Get or Set Object Type
        /// </summary>
        public string ObjType
        {
            get { return (mObjType); }
            set { mObjType = value; }
        }

        /// <summary>
        /// Get or Set Attribute collection
        /// </summary>
        public OSAttributeCollection Attributes
        {
            // Never returns null. A null assignment is replaced with an empty collection on the
            // next read.
            get
            {
                if (mAttributes == null) { mAttributes = new OSAttributeCollection(); }
                return mAttributes;
            }
            set { mAttributes = value; }
        }
    }

    #endregion

    #region class DOA

    /// <summary>
    /// Delete Object Acknowledge Type
    /// </summary>
    public class DOA	// Delete Object Acknowledge
    {
        /// <summary>
        /// Attributes of the deleted object. Created lazily like the others.
        /// </summary>
        private OSAttributeCollection mAttributes;
        private OSObjectAck mAck;

        /// <summary>
        /// Get or Set Attribute collection
        /// </summary>
        public OSAttributeCollection Attributes
        {
            get
            {
                if (mAttributes == null) { mAttributes = new OSAttributeCollection(); }
                return mAttributes;
            }
            set { mAttributes = value; }
        }

        /// <summary>
        /// Get or Set Object Acknowledge
        /// </summary>
        public OSObjectAck Acknowledgement
        {
            // Created on first read, so callers can set ObjAck without a null check.
            get
            {
                if (mAck == null) { mAck = new OSObjectAck(); }
                return mAck;
            }
            set { mAck = value; }
        }
    }

    #endregion

    #region class DOR

    /// <summary>
    /// Delete Object Request Type
    /// </summary>
    public class DOR	// Delete Object Request
    {
        private string mObjSpec;
        private OSAttributeCollection mAttributes;

        #region Constructor
        /// <summary>
        /// Delete Object Request Constructor
        /// </summary>
        /// <param name="objSpec">Object Specifier</param>
        public DOR(string objSpec)
        {
            this.ObjSpec = objSpec;
        }
        #endregion

        /// <summary>
        /// Get or Set Object Specifier
        /// </summary>
        public string ObjSpec
        {
            get { return (mObjSpec); }
            set { mObjSpec = value; }
        }

        /// <summary>
        /// Get or Set Attribute collection
        /// </summary>
        public OSAttributeCollection Attributes
        {
            get
            {
                if (mAttributes == null) { mAttributes = new OSAttributeCollection(); }
                return mAttributes;
            }
            set { mAttributes = value; }
        }
    }

    #endregion

    #region class GAD

    /// <summary>
    /// Get Attribute Data Type
    /// </summary>
    public class GAD	// Get Attribute Data
    {
        private OSObjectCollection mObjects;
        private OSObjectAck mAck;

        /// <summary>
        /// Get or Set Object collection
        /// </summary>
        public OSObjectCollection Objects
        {
            // Objects returned by an attribute query. Never null when read.
            get
            {
                if (mObjects == null) { mObjects = new OSObjectCollection(); }
                return mObjects;
            }
            set { mObjects = value; }
        }

        /// <summary>
        /// Get or Set Object Acknowledge
        /// </summary>
        public OSObjectAck Acknowledgement
        {
            // Created on first read or after a null assignment.
            get
            {
                if (mAck == null) { mAck = new OSObjectAck(); }
                return mAck;
            }
            set { mAck = value; }
        }
    }

    #endregion

    #region class GAR

    /// <summary>
    /// Get Attribute Request Type
    /// </summary>
    public class GAR	// Get Attribute Request
    {
        private string mObjSpec;
        private string mObjType;
        private OSObjIdCollection mObjects;				// Constraint on Objects to return their Attribute data
        private GarAttributeCollection mObjectQualifiers;	// Constraints on Attributes
        private OSAttrIdCollection mAttributes;				// IDs of Attributes to return their data with objects

        #region Constructor
        /// <summary>
        /// Get Attribute Request Constructor
        /// </summary>
        /// <param name="objSpec">Object Specifier</param>
        /// <param name="objType">Object Type</param>
        public GAR(string objSpec, string objType)
        {
            this.ObjSpec = objSpec;
            this.ObjType = objType;
        }
        #endregion

        /// <summary>
        /// Get or Set Object Specifier
        /// </summary>
        public string ObjSpec
        {
            get { return (mObjSpec); }
            set { mObjSpec = value; }
        }

        /// <summary>
        /// Get or Set Object Type
        /// </summary>
        public string ObjType
        {
            get { return (mObjType); }
            set { mObjType = value; }
        }

        /// <summary>
        /// Get or Set Object collection
        /// </summary>
        public OSObjIdCollection Objects
        {
            // An empty collection means no restriction by object ID has been added.
            get
            {
                if (mObjects == null) { mObjects = new OSObjIdCollection(); }
                return mObjects;
            }
            set { mObjects = value; }
        }

        /// <summary>
        /// Get or Set Attribute Qualifier collection
        /// </summary>
        public GarAttributeCollection ObjectQualifiers
        {
            // Qualifiers pair an attribute value with a relationship code.
            get
            {
                if (mObjectQualifiers == null) { mObjectQualifiers = new GarAttributeCollection(); }
                return mObjectQualifiers;
            }
            set { mObjectQualifiers = value; }
        }

        /// <summary>
        /// Get or Set Attribute collection
        /// </summary>
        public OSAttrIdCollection Attributes
        {
            // IDs of the attributes whose data is requested.
            get
            {
                if (mAttributes == null) { mAttributes = new OSAttrIdCollection(); }
                return mAttributes;
            }
            set { mAttributes = value; }
        }
    }

    #endregion

    #region class OSAttribute

    /// <summary>
    /// OS Attribute Type
    /// </summary>
    public class OSAttribute
    {
        private string mAttrId;
        private SECsFormat mAttrDataFormat;
        private Object mAttrData;

        #region Constructors
        /// <summary>
        /// Default OSAttribute Constructor
        /// </summary>
        public OSAttribute()
        {
            this.Id = System.String.Empty;
            this.Data = null;
        }

        /// <summary>
        /// OSAttribute Constructor
        /// </summary>
        /// <param name="attrId">OS Attribute Id</param>
        /// <param name="attrData">OS Attribute Data</param>
        /// <param name="attrDataFormat">OS Attribute Data Format</param>
        public OSAttribute(string attrId, Object attrData, SECsFormat attrDataFormat)
        {
            this.Id = attrId;
            this.Data = attrData;
            this.AttrDataFormat = attrDataFormat;
        }
        #endregion

        /// <summary>
        /// Get or Set OS Attribute ID
        /// </summary>
        public string Id
        {
            get { return (mAttrId); }
            set { mAttrId = value; }
        }

        /// <summary>
        /// Get or Set OS Attribute Data Format
        /// </summary>
        public SECsFormat AttrDataFormat
        {
            get { return (this.mAttrDataFormat); }
            set { this.mAttrDataFormat = value; }
        }

        /// <summary>
        /// Get or Set OS Attribute Data
        /// </summary>
        public Object Data
        {
            get { return (this.mAttrData); }
            set { this.mAttrData = value; }
        }
    }

    #endregion

    #region class GarAttribute

    /// <summary>
    /// GAR Attribute Type
    /// </summary>
    public class GarAttribute : OSAttribute
    {
        private int mAttrRel;

        #region Constructors
        /// <summary>
        /// Default GarAttribute Constructor
        /// </summary>
        public GarAttribute()
        {
            this.Id = System.String.Empty;
            this.AttrDataFormat = SECsFormat.Ascii;
            this.Data = null;
            this.Relationship = 0;
        }

        /// <summary>
        /// GarAttribute Constructor
        /// </summary>
        /// <param name="attrId">Attribute Id</param>
        /// <param name="attrData">Attribute Data</param>
        /// <param name="attrDataFormat">Attribute Data Format</param>
        /// <param name="attrRel">Attribute Relationship</param>
        public GarAttribute(string attrId, Object attrData, SECsFormat attrDataFormat, int attrRel)
        {
            this.Id = attrId;
            this.AttrDataFormat = attrDataFormat;
            this.Data = attrData;
            this.Relationship = attrRel;
        }
        #endregion

        /// <summary>
        /// Get or Set Attribute Relationship
        /// </summary>
        public int Relationship
        {
            get { return (this.mAttrRel); }
            set { this.mAttrRel = value; }
        }
    }

    #endregion

    #region class GarAttributeCollection

    /// <summary>
    /// GAR Attribute Collection
    /// </summary>
    public class GarAttributeCollection : ArrayList
    {
        /// <summary>
        /// Add GarAttribute
        /// </summary>
        /// <param name="garAttribute">GarAttribute</param>
        /// <returns>GarAttribute</returns>
        public GarAttribute Add(GarAttribute garAttribute)
        {
            base.Add(garAttribute);
            return (garAttribute);
        }

        /// <summary>
        /// Add GarAttribute
        /// </summary>
        /// <param name="attrId">Attribute Id</param>
        /// <param name="attrData">Attribute Data</param>
        /// <param name="attrDataFormat">Attribute Data Format</param>
        /// <param name="attrRel">Attribute Relationship</param>
        /// <returns>GarAttribute</returns>
        public GarAttribute Add(string attrId, Object attrData, SECsFormat attrDataFormat, int attrRel)
        {
            GarAttribute garAttr = new GarAttribute(attrId, attrData, attrDataFormat, attrRel);
            base.Add(garAttr);
            return (garAttr);
        }

        /// <summary>
        /// Insert GarAttribute
        /// </summary>
        /// <param name="index">Insert Position</param>
        /// <param name="garAttribute">GarAttribute</param>
        public void Insert(int index, GarAttribute garAttribute)
        {
            base.Insert(index, garAttribute);
        }

        /// <summary>
        /// Remove GarAttribute
        /// </summary>
        /// <param name="garAttribute">GarAttribute</param>
        public void Remove(GarAttribute garAttribute)
        {
            base.Remove(garAttribute);
        }

        /// <summary>
        /// Indexer to get GarAttribute
        /// </summary>
        new public GarAttribute this[int index]
        {
            get { return (GarAttribute)base[index]; }
            set { base[index] = value; }
        }
    }

    #endregion

    #region class GSA

    /// <summary>
    /// Generic Service Acknowledge Type
    /// </summary>
    public class GSA    // Generic Service Acknowledge
    {
        private string mSvcAck;
        private Int64 mLinkId;
        private OSParameterCollection mParameters;

        #region Constructors
        /// <summary>
        /// GSA Constructor
        /// </summary>
        /// <param name="svcAck">Service Acknowledge</param>
        /// <param name="linkId">Link ID</param>
        public GSA(string svcAck, Int64 linkId)
        {
            this.LinkId = linkId;
            this.SvcAck = svcAck;
        }

        /// <summary>
        /// Default GSA Constructor
        /// </summary>
        public GSA()
        {
            this.LinkId = 0;
            this.SvcAck = "0";
        }
        #endregion 

        /// <summary>
        /// Get or Set Service Acknowledge
        /// </summary>
        public string SvcAck
        {
            get { return (mSvcAck); }
            set { mSvcAck = value; }
        }

        /// <summary>
        /// Get or Set Service Link ID
        /// </summary>
        public Int64 LinkId
        {
            get { return (mLinkId); }
            set { mLinkId = value; }
        }

        /// <summary>
        /// Get or Set Parameter collection
        /// </summary>
        public OSParameterCollection Parameters
        {
            // Lazy getter: never null when read.
            get
            {
                if (mParameters == null) { mParameters = new OSParameterCollection(); }
                return mParameters;
            }
            set { mParameters = value; }
        }
    }

    #endregion

    #region class GSR

    /// <summary>
    /// Generic Service Request Type
    /// </summary>
    public class GSR
    {
        private Int64 mOPID;
        private string mSvcName;
        private string mObjSpec;
        private OSParameterCollection mParameters;

        #region Constructors
        /// <summary>
        /// GSR Constructor
        /// </summary>
        /// <param name="opId">Operation ID</param>
        /// <param name="objSpec">Object Specifier</param>
        /// <param name="svcName">Service Name</param>
        public GSR(Int64 opId, string objSpec, string svcName)
        {
            this.OPID = opId;
            this.ObjSpec = objSpec;
            this.ServiceName = svcName;
        }
        #endregion

        /// <summary>
        /// Get or Set Operation ID
        /// </summary>
        public Int64 OPID
        {
            get { return (mOPID); }
            set { mOPID = value; }
        }

        /// <summary>
        /// Get or Set Object Specifier
        /// </summary>
        public string ObjSpec
        {
            get { return (mObjSpec); }
            set { mObjSpec = value; }
        }

        /// <summary>
        /// Get or Set Service Name
        /// </summary>
        public string ServiceName
        {
            get { return (mSvcName); }
            set { mSvcName = value; }
        }

        /// <summary>
        /// Get or Set Parameter collection
        /// </summary>
        public OSParameterCollection Parameters
        {
            // Never null when read. A null assignment is replaced on the next read.
            get
            {
                if (mParameters == null) { mParameters = new OSParameterCollection(); }
                return mParameters;
            }
            set { mParameters = value; }
        }
    }

    #endregion

    #region class OSAttributeCollection

    /// <summary>
    /// OS Attribute Collection
    /// </summary>
    public class OSAttributeCollection : ArrayList
    {
        /// <summary>
        /// Add OSAttribute
        /// </summary>
        /// <param name="osAttribute">OSAttribute</param>
        /// <returns>OSAttribute</returns>
        public OSAttribute Add(OSAttribute osAttribute)
        {
            base.Add(osAttribute);
            return (osAttribute);
        }

        /// <summary>
        /// Add OSAttribute
        /// </summary>
        /// <param name="attrId">Attribute Id</param>
        /// <param name="attrData">Attribute Data</param>
        /// <param name="attrDataFormat">Attribute Data Format</param>
        /// <returns>OSAttribute</returns>
        public OSAttribute Add(string attrId, Object attrData, SECsFormat attrDataFormat)
        {
            OSAttribute osAttr = new OSAttribute(attrId, attrData, attrDataFormat);
            base.Add(osAttr);
            return (osAttr);
        }

        /// <summary>
        /// Insert OSAttribute
        /// </summary>
        /// <param name="index">Insert Position</param>
        /// <param name="osAttribute">OSAttribute</param>
        public void Insert(int index, OSAttribute osAttribute)
        {
            base.Insert(index, osAttribute);
        }

        /// <summary>
        /// Remove OSAttribute
        /// </summary>
        /// <param name="osAttribute">OSAttribute</param>
        public void Remove(GarAttribute osAttribute)
        {
            base.Remove(osAttribute);
        }

        /// <summary>
        /// Indexer to get OSAttribute
        /// </summary>
        new public OSAttribute this[int index]
        {
            get { return (OSAttribute)base[index]; }
            set { base[index] = value; }
        }
    }

    #endregion

    #region class OSAttrIdCollection

    /// <summary>
    /// OS Attribute ID Collection
    /// </summary>
    public class OSAttrIdCollection : ArrayList
    {
        /// <summary>
        /// Add Attribute ID
        /// </summary>
        /// <param name="attrId">Attribute ID</param>
        /// <returns>Attribute ID</returns>
        public string Add(string attrId)
        {
            base.Add(attrId);
            return (attrId);
        }

        /// <summary>
        /// Insert Attribute ID
        /// </summary>
        /// <param name="index">Insert Position</param>
        /// <param name="attrId">Attribute ID</param>
        public void Insert(int index, string attrId)
        {
            base.Insert(index, attrId);
        }

        /// <summary>
        /// Remove Attribute ID
        /// </summary>
        /// <param name="attrId">Attribute ID</param>
        public void Remove(string attrId)
        {
            base.Remove(attrId);
        }

        /// <summary>
        /// Indexer to get Attribute ID
        /// </summary>
        new public string this[int index]
        {
            get { return (string)base[index]; }
            set { base[index] = value; }
        }
    }

    #endregion

    #region class OSErrorReport

    /// <summary>
    /// OS Error Report Type
    /// </summary>
    public class OSErrorReport
    {
        private int mErrCode;
        private string mErrText;

        #region Constructors
        /// <summary>
        /// Default OSErrorReport Constructor
        /// </summary>
        public OSErrorReport()
        {
            this.ErrorCode = 0;
            this.ErrorText = System.String.Empty;
        }

        /// <summary>
        /// OSErrorReport Constructor
        /// </summary>
        /// <param name="errCode">Error Code</param>
        /// <param name="errText">Error Text</param>
        public OSErrorReport(int errCode, string errText)
        {
            this.ErrorCode = errCode;
            this.ErrorText = errText;
        }
        #endregion

        /// <summary>
        /// Get or Set Error Code
        /// </summary>
        public int ErrorCode
        {
            get { return (this.mErrCode); }
            set { this.mErrCode = value; }
        }

        /// <summary>
        /// Get or Set Error Code Description
        /// </summary>
        public string ErrorText
        {
            get { return (this.mErrText); }
            set { this.mErrText = value; }
        }
    }

    #endregion

    #region class OSErrorReportCollection

    /// <summary>
    /// OS Error Report Collection
    /// </summary>
    public class OSErrorReportCollection : ArrayList
    {
        /// <summary>
        /// Add OS Error Report
        /// </summary>
        /// <param name="osErrorReport">OSErrorReport</param>
        /// <returns>OSErrorReport</returns>
        public OSErrorReport Add(OSErrorReport osErrorReport)
        {
            base.Add(osErrorReport);
            return (osErrorReport);
        }

        /// <summary>
        /// Add OS Error Report
        /// </summary>
        /// <param name="errCode">Error Code</param>
        /// <param name="errText">Error Text</param>
        /// <returns>OSErrorReport</returns>
        public OSErrorReport Add(int errCode, string errText)
        {
            OSErrorReport osErrRpt = new OSErrorReport(errCode, errText);
            base.Add(osErrRpt);
            return (osErrRpt);
        }

        /// <summary>
        /// Insert OS Error Report
        /// </summary>
        /// <param name="index">Insert Position</param>
        /// <param name="osErrorReport">OSErrorReport</param>
        public void Insert(int index, OSErrorReport osErrorReport)
        {
            base.Insert(index, osErrorReport);
        }

        /// <summary>
        /// Remove OS Error Report
        /// </summary>
        /// <param name="osErrorReport">OSErrorReport</param>
        public void Remove(OSErrorReport osErrorReport)
        {
            base.Remove(osErrorReport);
        }

        /// <summary>
        /// Indexer to get OSErrorReport
        /// </summary>
        new public OSErrorReport this[int index]
        {
            get { return (OSErrorReport)base[index]; }
            set { base[index] = value; }
        }
    }

    #endregion

    #region class OSObject

    /// <summary>
    /// OS Object Type
    /// </summary>
    public class OSObject
    {
        private string mObjId;
        private OSAttributeCollection mAttributes;

        #region Constructors
        /// <summary>
        /// Default OSObject Constructor
        /// </summary>
        public OSObject()
        {
            this.ObjId = System.String.Empty;
        }

        /// <summary>
        /// OSObject Constructor
        /// </summary>
        /// <param name="objId">Object ID</param>
        public OSObject(string objId)
        {
            this.ObjId = objId;
        }
        #endregion

        /// <summary>
        /// Get or Set Object ID
        /// </summary>
        public string ObjId
        {
            get { return (mObjId); }
            set { mObjId = value; }
        }

        /// <summary>
        /// Get or Set Attribute collection
        /// </summary>
        public OSAttributeCollection Attributes
        {
            // Lazy getter: never null when read.
            get
            {
                if (mAttributes == null) { mAttributes = new OSAttributeCollection(); }
                return mAttributes;
            }
            set { mAttributes = value; }
        }
    }

    #endregion

    #region class OSObjectAck

    /// <summary>
    /// OS Object acknowledge
    /// </summary>
    public class OSObjectAck
    {
        /// <summary>
        /// The acknowledge code stays null until set. The error reports are created lazily.
        /// </summary>
        private string mObjAck;
        private OSErrorReportCollection mErrorReports;

        /// <summary>
        /// Get or Set Object Acknowledge
        /// </summary>
        public string ObjAck
        {
            get { return (mObjAck); }
            set { mObjAck = value; }
        }

        /// <summary>
        /// Get or Set OS Error Report
        /// </summary>
        public OSErrorReportCollection ErrorReports
        {
            // Never null when read. Callers can add reports without checking.
            get
            {
                if (mErrorReports == null) { mErrorReports = new OSErrorReportCollection(); }
                return mErrorReports;
            }
            set { mErrorReports = value; }
        }
    }

    #endregion
}
