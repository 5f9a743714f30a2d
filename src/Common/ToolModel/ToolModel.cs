/*
 * Defines XML-serializable tool model classes: a startup connection holder, a status-variable
 * container, a status-variable item with units, list collections that also index items by id and
 * logical name, and a wafer-map settings block with defaults. In Startups, StatusVariables, SVID
 * and WaferMapping, data sits in public double-underscore fields that carry the XML attributes,
 * while matching properties marked XmlIgnore give code access, so the serializer writes each value
 * once. Container properties create their backing object on first read, so code never gets null
 * from them, whereas the serializer works on the raw field.
 */
namespace Torrozo.Semi.Common.ToolModel {
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="Startups")]
    public class Startups {

        /// <summary>
        /// Serialized field behind Connection; it stays null until the property is read or
        /// assigned, and with IsNullable false a null value is left out of the XML rather than
        /// written as a nil element.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified, ElementName="Connection", IsNullable=false, Type=typeof(Connection))]
        public Connection __Connection;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Connection Connection {
            get {
                // Creates an empty Connection on first read, so member access works on a new or
                // freshly deserialized object; assigning null just makes the next read create a
                // new one.
                if ((this.__Connection == null)) {
                    this.__Connection = new Connection();
                }
                return this.__Connection;
            }
            set {
                this.__Connection = value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="StatusVariables")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SVID))]
    [System.Runtime.InteropServices.GuidAttribute("DBA96DDD-CF55-4328-8FAE-6738D2DDD5E1")]
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class StatusVariables : IStatusVariablesModel {
        
        /// <summary>
        /// Written as repeated SVID elements directly under StatusVariables with no wrapper
        /// element, because XmlElement on a collection member flattens its items.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        [System.Xml.Serialization.XmlElementAttribute(Form=System.Xml.Schema.XmlSchemaForm.Qualified, ElementName="SVID", IsNullable=false, Type=typeof(SVID))]
        public SVIDCollection __SVIDCollection;

		/// <summary>
		/// DispId -4 marks this as the COM new-enum member, so COM clients can enumerate the status
		/// variables in list order.
		/// </summary>
		[System.Runtime.InteropServices.DispIdAttribute(-4)]
		public System.Collections.IEnumerator GetEnumerator()
		{
			return SVIDCollection.GetEnumerator();
		}

		/// <summary>
		/// Goes through SVIDCollection.Add, so the item is also indexed by id and logical name.
		/// </summary>
		public SVID Add(SVID obj)
		{
			return SVIDCollection.Add(obj);
		}

		[System.Xml.Serialization.XmlIgnoreAttribute()]
		public SVID this[int index] {
			get
			{
				return this.SVIDCollection[index];
			}
		}

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public SVID this[string logicalName]
        {
            get
            {
                // Yields null for an unknown name, since a Hashtable lookup of a missing key
                // returns null; with duplicate names it returns the first item added under that
                // name.
                return SVIDCollection[logicalName];
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int Count {
            get {
                return SVIDCollection.Count;
            }
        }

        public void Clear() {
            SVIDCollection.Clear();
        }

        /// <summary>
        /// Fetching the item first lets the typed SVIDCollection.Remove(SVID) overload run, which
        /// also drops its id and name entries; an out-of-range index throws before anything
        /// changes.
        /// </summary>
        public SVID Remove(int index) {
            SVID obj = this.SVIDCollection[index];
            this.SVIDCollection.Remove(obj);
            return obj;
        }

        /// <summary>
        /// The cast makes the untyped ArrayList.Remove run, which removes from the list only and
        /// does not touch the collection's id and name lookup table.
        /// </summary>
        public void Remove(object obj) {
            ((System.Collections.ArrayList)(this.SVIDCollection)).Remove(obj);
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public SVIDCollection SVIDCollection {
            get {
                // Lazily creates the collection so every member above can use it without a null
                // check.
                if ((this.__SVIDCollection == null)) {
                    this.__SVIDCollection = new SVIDCollection();
                }
                return this.__SVIDCollection;
            }
            set {
                this.__SVIDCollection = value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="SVID")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SVID))]
    [System.Runtime.InteropServices.GuidAttribute("0A31FD6D-167B-4798-AD97-4CA73129A986")]
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class SVID : VariableType, ISVIDModel {
        
        /// <summary>
        /// Serialized as the unqualified units attribute; a null value omits the attribute.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, AttributeName="units", DataType="string")]
        public string __units;

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string units {
            get {
                return this.__units;
            }
            set {
                this.__units = value;
            }
        }
    }

    [System.SerializableAttribute()]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(SVID))]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class SVIDCollection : System.Collections.ArrayList {

		/// <summary>
		/// One table holding both id keys and logical-name keys, filled by Add and trimmed by
		/// Remove.
		/// </summary>
		private System.Collections.Hashtable hashId;

		public SVIDCollection()
		{
			hashId = new System.Collections.Hashtable();
		}


		public SVID Add(SVID obj)
		{
			base.Add(obj);

			// The id key must be non-null and unique; Hashtable.Add throws on either, and that
			// exception reaches the caller.
			hashId.Add(obj.id, obj);							

			// Name registration is best-effort: a null or already-used logical name makes
			// Hashtable.Add throw, which is swallowed, so the first item added under a name keeps
			// it and later ones are reachable only by position.
			try
			{
				hashId.Add(obj.logicalName, obj);	
			}
			catch
			{
			}

			return obj;
		}

		public bool IsExistId(long id)
		{
			// The long is boxed, so it matches only keys stored as long values with the same
			// number.
			return hashId.ContainsKey(id);
		}

		public bool IsExistLogicalName(string logicalName)
		{
			return hashId.ContainsKey(logicalName);
		}

		public SVID Add()
		{
			// Goes through Add(SVID), so the id rules of that method apply to the new default
			// item.
			return this.Add(new SVID());
		}

		public void Insert(int index, SVID obj) {
			base.Insert(index, obj);
		}

		public void Remove(SVID obj) {
			base.Remove(obj);
			hashId.Remove(obj.id);
			// Removes the name key only when it points at this object, so removing a later item
			// that shared a name leaves the earlier item's lookup intact; a missing name reads as
			// null and fails the check.
			if (obj.logicalName != null && hashId[obj.logicalName] == obj)
				hashId.Remove(obj.logicalName);
		}

		/// <summary>
		/// Hides the ArrayList indexer to return SVID; a stored element of another type makes the
		/// cast throw InvalidCastException.
		/// </summary>
		public new SVID this[int index] {
			get {
				return ((SVID)(base[index]));
			}
			set {
				base[index] = value;
			}
		}

		public SVID this[string logicalName]
		{
			get
			{
				return (SVID)hashId[logicalName];
			}
		}
 
	}

    /// <summary>
    /// Same list-plus-lookup scheme as SVIDCollection, for VariableType items, with the same rules
    /// for ids, names and removal.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(VariableType))]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class VariableTypeCollection : System.Collections.ArrayList {

		private System.Collections.Hashtable hashId;

		public VariableTypeCollection()
		{
			hashId = new System.Collections.Hashtable();
		}

		public VariableType Add(VariableType obj)
		{
			base.Add(obj);

			hashId.Add(obj.id, obj);							

			try
			{
				hashId.Add(obj.logicalName, obj);	
			}
			catch
			{
			}

			return obj;
		}

		public bool IsExistId(long id)
		{
			return hashId.ContainsKey(id);
		}

		public bool IsExistLogicalName(string logicalName)
		{
			return hashId.ContainsKey(logicalName);
		}

		public VariableType Add() {
			return this.Add(new VariableType());
		}

		public void Insert(int index, VariableType obj) {
			base.Insert(index, obj);
		}

		public void Remove(VariableType obj) {
			base.Remove(obj);
			hashId.Remove(obj.id);
			if (obj.logicalName != null && hashId[obj.logicalName] == obj)
				hashId.Remove(obj.logicalName);
		}

		public new VariableType this[int index] {
			get {
				return ((VariableType)(base[index]));
			}
			set {
				base[index] = value;
			}
		}

		public VariableType this[string logicalName]
		{
			get
			{
				return (VariableType)hashId[logicalName];
			}
		}
 
	}

    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="WaferMapping")]
    public class WaferMapping {

        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, AttributeName="supportedStandard")]
        public WaferMapStandard __supportedStandard;

        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, AttributeName="waferIDTYP")]
        public WaferMapIDTYP __waferIDTYP;

        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, AttributeName="waferFNLOC")]
        public WaferMapFNLOC __waferFNLOC;

        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, AttributeName="waferFFROT")]
        public WaferMapFFROT __waferFFROT;

        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, AttributeName="waferNULBC", DataType="string")]
        public string __waferNULBC;

        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, AttributeName="waferMAPFT")]
        public WaferMapFT __waferMAPFT;

        [System.Xml.Serialization.XmlAttributeAttribute(Form=System.Xml.Schema.XmlSchemaForm.Unqualified, AttributeName="waferORLOC")]
        public WaferMapORLOC __waferORLOC;

		/// <summary>
		/// XmlSerializer runs this constructor before applying the attributes it finds, so any
		/// attribute missing from the XML keeps the default set here.
		/// </summary>
		public WaferMapping()
		{
			supportedStandard =  WaferMapStandard.Stream12TypeII;
			waferFFROT =  WaferMapFFROT.NotUsed;
			waferFNLOC =  WaferMapFNLOC.d0;
			waferIDTYP =  WaferMapIDTYP.FilmFrameID;
			waferMAPFT =  WaferMapFT.Array;
			// Kept as a string rather than an enum, so any text is accepted here and in the XML.
			waferNULBC =  "0";
			waferORLOC =  WaferMapORLOC.UpperLeft;
		}

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public WaferMapStandard supportedStandard {
            get {
                return this.__supportedStandard;
            }
            set {
                this.__supportedStandard = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public WaferMapIDTYP waferIDTYP {
            get {
                return this.__waferIDTYP;
            }
            set {
                this.__waferIDTYP = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public WaferMapFNLOC waferFNLOC {
            get {
                return this.__waferFNLOC;
            }
            set {
                this.__waferFNLOC = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public WaferMapFFROT waferFFROT {
            get {
                return this.__waferFFROT;
            }
            set {
                this.__waferFFROT = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string waferNULBC {
            get {
                return this.__waferNULBC;
            }
            set {
                this.__waferNULBC = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public WaferMapFT waferMAPFT {
            get {
                return this.__waferMAPFT;
            }
            set {
                this.__waferMAPFT = value;
            }
        }

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public WaferMapORLOC waferORLOC {
            get {
                return this.__waferORLOC;
            }
            set {
                this.__waferORLOC = value;
            }
        }
    }
}
