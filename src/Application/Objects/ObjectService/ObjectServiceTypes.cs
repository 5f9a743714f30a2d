using System;
using Torrozo.Semi.Common;
using System.Collections;

namespace Torrozo.Semi.Application.Objects.ObjectService
{
    #region class SAD

    /// <summary>
    /// Set Attribute Data Type
    /// </summary>
    public class SAD	// Set Attribute Data
    {
        private OSObjectCollection mObjects;
        private OSObjectAck mAck;

        /// <summary>
        /// Get or Set Object collection
        /// </summary>
        public OSObjectCollection Objects
        {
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
            get
            {
                if (mAck == null) { mAck = new OSObjectAck(); }
                return mAck;
            }
            set { mAck = value; }
        }
    }

    #endregion

    #region class SAR

    /// <summary>
    /// Set Attribute Request Type
    /// </summary>
    public class SAR	// Set Attribute Request
    {
        private string mObjSpec;
        private string mObjType;
        private OSObjIdCollection mObjects;
        private OSAttributeCollection mAttributes;

        #region Constructor
        /// <summary>
        /// Set Attribute Request Constructor
        /// </summary>
        /// <param name="objSpec">Object Specifier</param>
        /// <param name="objType">Object Type</param>
        public SAR(string objSpec, string objType)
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
            get
            {
                if (mObjects == null) { mObjects = new OSObjIdCollection(); }
                return mObjects;
            }
            set { mObjects = value; }
        }

        /// <summary>
        /// Get or Set Attribute collection (attribute IDs with the values to set)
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

    #region class OSObjectCollection

    /// <summary>
    /// OS Object Collection
    /// </summary>
    public class OSObjectCollection : ArrayList
    {
        /// <summary>
        /// Add OSObject
        /// </summary>
        /// <param name="objId">Object ID</param>
        /// <param name="attributes">Attributes of the object</param>
        /// <returns>OSObject</returns>
        public OSObject Add(string objId, OSAttributeCollection attributes)
        {
            OSObject osObj = new OSObject(objId);
            osObj.Attributes = attributes;
            base.Add(osObj);
            return (osObj);
        }

        /// <summary>
        /// Indexer to get OSObject
        /// </summary>
        new public OSObject this[int index]
        {
            get { return (OSObject)base[index]; }
            set { base[index] = value; }
        }
    }

    #endregion

    #region class OSObjIdCollection

    /// <summary>
    /// OS Object ID Collection
    /// </summary>
    public class OSObjIdCollection : ArrayList
    {
        /// <summary>
        /// Add Object ID
        /// </summary>
        /// <param name="objId">Object ID</param>
        /// <returns>Object ID</returns>
        public string Add(string objId)
        {
            base.Add(objId);
            return (objId);
        }

        /// <summary>
        /// Indexer to get Object ID
        /// </summary>
        new public string this[int index]
        {
            get { return (string)base[index]; }
            set { base[index] = value; }
        }
    }

    #endregion

    #region class ServiceParameter

    /// <summary>
    /// Service Parameter Type
    /// </summary>
    public class ServiceParameter
    {
        private string mSPName;
        private Object mSPVal;
        private SECsFormat mSPValFormat;

        #region Constructor
        /// <summary>
        /// ServiceParameter Constructor
        /// </summary>
        /// <param name="spName">Service Parameter Name</param>
        /// <param name="spVal">Service Parameter Value (a SECsDataItem when the format is List)</param>
        /// <param name="spValFormat">Service Parameter Value Format</param>
        public ServiceParameter(string spName, Object spVal, SECsFormat spValFormat)
        {
            this.SPName = spName;
            this.SPVal = spVal;
            this.SPValFormat = spValFormat;
        }
        #endregion

        /// <summary>
        /// Get or Set Service Parameter Name
        /// </summary>
        public string SPName
        {
            get { return (mSPName); }
            set { mSPName = value; }
        }

        /// <summary>
        /// Get or Set Service Parameter Value
        /// </summary>
        public Object SPVal
        {
            get { return (mSPVal); }
            set { mSPVal = value; }
        }

        /// <summary>
        /// Get or Set Service Parameter Value Format
        /// </summary>
        public SECsFormat SPValFormat
        {
            get { return (mSPValFormat); }
            set { mSPValFormat = value; }
        }
    }

    #endregion

    #region class OSParameterCollection

    /// <summary>
    /// OS Service Parameter Collection
    /// </summary>
    public class OSParameterCollection : ArrayList
    {
        /// <summary>
        /// Add Service Parameter
        /// </summary>
        /// <param name="spName">Service Parameter Name</param>
        /// <param name="spVal">Service Parameter Value</param>
        /// <param name="spValFormat">Service Parameter Value Format</param>
        /// <returns>ServiceParameter</returns>
        public ServiceParameter Add(string spName, Object spVal, SECsFormat spValFormat)
        {
            ServiceParameter servParam = new ServiceParameter(spName, spVal, spValFormat);
            base.Add(servParam);
            return (servParam);
        }

        /// <summary>
        /// Indexer to get ServiceParameter
        /// </summary>
        new public ServiceParameter this[int index]
        {
            get { return (ServiceParameter)base[index]; }
            set { base[index] = value; }
        }
    }

    #endregion
}
