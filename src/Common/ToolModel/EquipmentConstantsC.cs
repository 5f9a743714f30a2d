using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.ComponentModel;

namespace Torrozo.Semi.Common.ToolModel
{
    /// <summary>
    /// This class holds collection of EquipmentConstants
    /// </summary>
    [Serializable()]
    [KnownType(typeof(ECID))]
    [System.Runtime.InteropServices.GuidAttribute("240E9700-3B54-4a0d-87AC-A1566FC2D9E2")]
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Xml.Serialization.XmlType(TypeName = "EquipmentConstants")]
    public class EquipmentConstants : IEquipmentConstantsModel
    {
        /// <summary>
        /// XmlSerializer writes each ECID as a repeated "ECID" element directly under
        /// EquipmentConstants, with no wrapper. The field is null until the collection is first
        /// touched.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [System.Xml.Serialization.XmlElement(Type = typeof(ECID), ElementName = "ECID", IsNullable = false, Form = System.Xml.Schema.XmlSchemaForm.Qualified)]
        public ECIDCollection __ECIDCollection;

        /// <summary>
        /// Returns an enumerator over the ECIDCollection
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(-4)]
        public global::System.Collections.IEnumerator GetEnumerator()
		{
			// DispId -4 marks this as the COM enumerator, so COM clients can iterate the constants
			// with for-each. Calling it creates the collection if it is null.
			return this.ECIDCollection.GetEnumerator();
		}

        /// <summary>
        /// Add EquipmentConstants at the end of collection
        /// </summary>
        /// <param name="obj" type="ECIDCollection">
        ///     <para>
        /// EquipmentConstants object to be added
        ///     </para>
        /// </param>
        /// <returns>
        ///     <para>
        /// ECIDCollection object added
        ///     </para>
        /// </returns>
        public ECID Add(ECID obj)
        {
            // Returns what ECIDCollection.Add returns, so COM callers can chain on the added
            // constant.
            return ECIDCollection.Add(obj);
        }

        /// <summary>
        /// This property returns ECIDCollection collection of EquipmentConstants
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ECID this[int index]
        {
            get
            {
                // Index validation is left to ECIDCollection.
                return ECIDCollection[index];
            }
        }

        /// <summary>
        /// This property returns ECIDCollection collection of EquipmentConstants
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ECID this[string logicalName]
        {
            get
            {
                // Lookup by logical name is delegated. Its result for an unknown name depends on
                // ECIDCollection.
                return ECIDCollection[logicalName];
            }
        }
        /// <summary>
        /// This function returns the count of ECIDCollection collection of EquipmentConstants
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public int Count
        {
            get
            {
                // Reading Count on a fresh instance creates an empty collection and gives 0.
                return ECIDCollection.Count;
            }
        }
        /// <summary>
        /// This function clears the ECIDCollection collection 
        /// </summary>
        public void Clear()
        {
            ECIDCollection.Clear();
        }
        /// <summary>
        /// This function removes the ECIDCollection item at index
        /// </summary>
        /// <returns>
        ///     <para>
        /// EquipmentConstants removed
        ///     </para>
        /// </returns>
        public ECID Remove(int index)
        {
            // The item is fetched first so it can be returned after removal. A bad index fails
            // here, before anything is removed.
            ECID removedObj = ECIDCollection[index];
            // Removal goes by object, not position, so the collection's own matching rules decide
            // which entry goes.
            ECIDCollection.Remove(removedObj);
            return removedObj;
        }
        /// <summary>
        /// This overload is a separate COM-visible member taking any object. Its result for a
        /// non-ECID argument is up to ECIDCollection.
        /// </summary>
        public void Remove(object obj)
        {
            ECIDCollection.Remove(obj);
        }

        /// <summary>
        /// The ECID collection, created on first access
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public ECIDCollection ECIDCollection
        {
            // This getter never returns null, so every member above can use the collection without
            // a check.
            get
            {
                if (__ECIDCollection == null)
                {
                    __ECIDCollection = new ECIDCollection();
                }
                return __ECIDCollection;
            }
            set
            {
                __ECIDCollection = value;
            }
        }

        public EquipmentConstants()
        {
        }
    }

    /// <summary>
    /// IEquipmentConstants interface
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(true), System.Runtime.InteropServices.GuidAttribute("60d8443b-fcd3-4d8f-ab44-14395347dd63")]
    public partial interface IEquipmentConstantsModel
    {
        /// <summary>
        /// The order of members fixes the COM dispatch layout. Add new members at the end.
        /// </summary>
        ECID Add(ECID obj);
        ECID this[int index]
        {
            get;

        }
        ECID this[string logicalName]
        {
            get;
        }
        int Count
        {
            get;
        }
        void Clear();
        ECID Remove(int index);
        void Remove(object obj);
    }
}
