/*
 * Holds the SECS data format chosen for each named message item, one SECSFormats value per item,
 * and lets XmlSerializer read and write the whole set as flat attributes of a SecsItemFormats
 * element. Each item is a public property over a public backing field. The properties are hidden
 * from XML, so only the fields reach the document, each as an attribute named after its property.
 * The constructor gives every item a default through its property, so loading a stored document
 * overrides only the items whose attributes are present. Items ackc5 through ecdef also keep a
 * __xSpecified flag that the serializer checks before writing that attribute, while idtyp through
 * refp have no flag and are always written.
 */
namespace Torrozo.Semi.Common.ToolModel
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using System.Xml.Serialization;


    /// <summary>
    /// Serializable allows runtime serialization of every field, including the Specified flags that
    /// the XML form ignores. Guid fixes the COM class identity. ClassInterface None stops COM from
    /// generating a class interface, so COM callers reach this object only through the interfaces
    /// it implements, such as ISecsItemFormatsModel. XmlType pins the schema type name, so renaming
    /// the C# class would not change the XML type name.
    /// </summary>
    [Serializable]
    [Guid("A5439E94-27BE-42fb-ACC9-F374A91C4FA4")]
    [ClassInterface(ClassInterfaceType.None)]
    [XmlType(TypeName = "SecsItemFormats")]
    public class SecsItemFormats : ISecsItemFormatsModel

    {
        /// <summary>
        /// Builds the default format table. Each assignment goes through the public setter, not the
        /// __ field, and for ackc5 through ecdef that setter also raises the matching Specified
        /// flag. If these lines wrote the fields directly, those flags would stay false and
        /// XmlSerializer would drop those attributes when saving. XmlSerializer runs this
        /// parameterless constructor before applying attributes, so a loaded document that carries
        /// only an alid attribute changes alid and leaves ceid at U4.
        /// </summary>
        public SecsItemFormats()
        {
            // ackc5 and ackc7 default to Binary, while ackc7a two lines down defaults to U1, so
            // items with similar names do not share a format.
            ackc5 = SECSFormats.Binary; // set default
            ackc7 = SECSFormats.Binary; // set default
            ackc7a = SECSFormats.U1; // set default
            ackc10 = SECSFormats.Binary; // set default
            // alid, ceid, dataid, repgsz, rptid, totsmp, trid, svid, ecid and ddid are each given
            // U4 in this block. Changing one of these defaults changes what a new object reports,
            // and also what any loaded document lacking that attribute reports.
            alid = SECSFormats.U4; // set default
            alcd = SECSFormats.Binary; // set default
            altx = SECSFormats.Ascii; // set default
            aled = SECSFormats.Binary; // set default
            attrid = SECSFormats.Ascii; // set default
            ccode = SECSFormats.U2; // set default
            ceid = SECSFormats.U4; // set default
            cpname = SECSFormats.Ascii; // set default
            dataid = SECSFormats.U4; // set default
            dsper = SECSFormats.Ascii; // set default
            errw7 = SECSFormats.Ascii; // set default
            loc = SECSFormats.Binary; // set default
            mdln = SECSFormats.Ascii; // set default
            mid = SECSFormats.Ascii; // set default
            objid = SECSFormats.Ascii; // set default
            objspec = SECSFormats.Ascii; // set default
            objtype = SECSFormats.Ascii; // set default
            ppbody = SECSFormats.Binary; // set default
            ppid = SECSFormats.Ascii; // set default
            rcmd = SECSFormats.Ascii; // set default
            repgsz = SECSFormats.U4; // set default
            rptid = SECSFormats.U4; // set default
            seqnum = SECSFormats.U2; // set default
            softrev = SECSFormats.Ascii; // set default
            text = SECSFormats.Ascii; // set default
            tid = SECSFormats.Binary; // set default
            totsmp = SECSFormats.U4; // set default
            trid = SECSFormats.U4; // set default
            svid = SECSFormats.U4; // set default
            ecid = SECSFormats.U4; // set default
            ddid = SECSFormats.U4; // set default
            // From here on the lines carry no marker but are defaults all the same, assigned
            // through the properties in the same way. errcode through ecdef still raise their
            // Specified flags here, while idtyp onward set only the field, because their setters
            // keep no flag.
            errcode = SECSFormats.U1;
            opid = SECSFormats.U1;
            length = SECSFormats.U4;
            cmda = SECSFormats.U1;
            // ecmin and ecmax share U4, but ecdef on the next line gets Ascii, so these three
            // items can be encoded differently by default.
            ecmin = SECSFormats.U4;
            ecmax = SECSFormats.U4;
            ecdef = SECSFormats.Ascii;
            idtyp = SECSFormats.Binary;
            fnloc = SECSFormats.U2;
            ffrot = SECSFormats.U2;
            orloc = SECSFormats.Binary;
            rpsel = SECSFormats.U1;
            dutms = SECSFormats.Ascii;
            xdies = SECSFormats.U4;
            ydies = SECSFormats.U4;
            rowct = SECSFormats.U4;
            colct = SECSFormats.U4;
            nulbc_binlt_bcequ = SECSFormats.U1;
            prdct = SECSFormats.U1;
            praxi = SECSFormats.Binary;
            smpln = SECSFormats.U4;
            // mlcl is the only item defaulting to U8, and refp on the next line is the only one
            // defaulting to the signed I2. Every other default in this constructor is Binary,
            // Ascii, or an unsigned U1, U2 or U4.
            mlcl = SECSFormats.U8;
            refp = SECSFormats.I2;
        }

        /// <summary>
        /// The getter returns the backing field; the setter stores the value and sets the flag. The
        /// setter only ever sets the flag to true. The one way to omit the attribute on save is to
        /// clear __ackc5Specified directly, and any later assignment through this property turns it
        /// back on. XmlIgnore keeps the serializer from emitting this property in addition to the
        /// __ackc5 field.
        /// </summary>
        [XmlIgnore]
        public SECSFormats ackc5
        {
            get
            {
                return this.__ackc5;
            }
            set
            {
                this.__ackc5 = value;
                this.__ackc5Specified = true;
            }
        }

        [XmlIgnore]
        public SECSFormats ackc7
        {
            get
            {
                return this.__ackc7;
            }
            set
            {
                this.__ackc7 = value;
                this.__ackc7Specified = true;
            }
        }

        /// <summary>
        /// Same store-and-flag pattern as ackc5, but the default is U1 rather than the Binary used
        /// by ackc7. Copying one of these items' formats onto the other therefore changes its
        /// encoding.
        /// </summary>
        [XmlIgnore]
        public SECSFormats ackc7a
        {
            get
            {
                return this.__ackc7a;
            }
            set
            {
                this.__ackc7a = value;
                this.__ackc7aSpecified = true;
            }
        }

        [XmlIgnore]
        public SECSFormats ackc10
        {
            get
            {
                return this.__ackc10;
            }
            set
            {
                this.__ackc10 = value;
                this.__ackc10Specified = true;
            }
        }

        [XmlIgnore]
        public SECSFormats alid
        {
            get
            {
                return this.__alid;
            }
            set
            {
                this.__alid = value;
                this.__alidSpecified = true;
            }
        }

        [XmlIgnore]
        public SECSFormats alcd
        {
            get
            {
                return this.__alcd;
            }
            set
            {
                this.__alcd = value;
                this.__alcdSpecified = true;
            }
        }

        [XmlIgnore]
        public SECSFormats altx
        {
            get
            {
                return this.__altx;
            }
            set
            {
                this.__altx = value;
                this.__altxSpecified = true;
            }
        }

        [XmlIgnore]
        public SECSFormats aled
        {
            get
            {
                return this.__aled;
            }
            set
            {
                this.__aled = value;
                this.__aledSpecified = true;
            }
        }

        [XmlIgnore]
        public SECSFormats attrid
        {
            get
            {
                return this.__attrid;
            }
            set
            {
                this.__attrid = value;
                this.__attridSpecified = true;
            }
        }

        [XmlIgnore]
        public SECSFormats ccode
        {
            get
            {
                return this.__ccode;
            }
            set
            {
                this.__ccode = value;
                this.__ccodeSpecified = true;
            }
        }

        /// <summary>
        /// ceid's value and flag move together only when it is set through this property. Code that
        /// copies __ceid alone from another instance leaves __ceidSpecified at whatever it already
        /// was on the target.
        /// </summary>
        [XmlIgnore]
        public SECSFormats ceid
        {
            get
            {
                return this.__ceid;
            }
            set
            {
                this.__ceid = value;
                this.__ceidSpecified = true;
            }
        }

        [XmlIgnore]
        public SECSFormats cpname
        {
            get
            {
                return this.__cpname;
            }
            set
            {
                this.__cpname = value;
                this.__cpnameSpecified = true;
            }
        }

        [XmlIgnore]
        public SECSFormats dataid
        {
            get
            {
                return this.__dataid;
            }
            set
            {
                this.__dataid = value;
                this.__dataidSpecified = true;
            }
        }

        [XmlIgnore]
        public SECSFormats dsper
        {
            get
            {
                return this.__dsper;
            }
            set
            {
                this.__dsper = value;
                this.__dsperSpecified = true;
            }
        }

        [XmlIgnore]
        public SECSFormats errw7
        {
            get
            {
                return this.__errw7;
            }
            set
            {
                this.__errw7 = value;
                this.__errw7Specified = true;
            }
        }

        [XmlIgnore]
        public SECSFormats loc
        {
            get
            {
                return this.__loc;
            }
            set
            {
                this.__loc = value;
                this.__locSpecified = true;
            }
        }

        [XmlIgnore]
        public SECSFormats mdln
        {
            get
            {
                return this.__mdln;
            }
            set
            {
                this.__mdln = value;
                this.__mdlnSpecified = true;
            }
        }

        [XmlIgnore]
        public SECSFormats mid
        {
            get
            {
                return this.__mid;
            }
            set
            {
                this.__mid = value;
                this.__midSpecified = true;
            }
        }

        [XmlIgnore]
        public SECSFormats objid
        {
            get
            {
                return this.__objid;
            }
            set
            {
                this.__objid = value;
                this.__objidSpecified = true;
            }
        }

        [XmlIgnore]
        public SECSFormats objspec
        {
            get
            {
                return this.__objspec;
            }
            set
            {
                this.__objspec = value;
                this.__objspecSpecified = true;
            }
        }

        [XmlIgnore]
        public SECSFormats objtype
        {
            get
            {
                return this.__objtype;
            }
            set
            {
                this.__objtype = value;
                this.__objtypeSpecified = true;
            }
        }

        [XmlIgnore]
        public SECSFormats ppbody
        {
            get
            {
                return this.__ppbody;
            }
            set
            {
                this.__ppbody = value;
                this.__ppbodySpecified = true;
            }
        }

        [XmlIgnore]
        public SECSFormats ppid
        {
            get
            {
                return this.__ppid;
            }
            set
            {
                this.__ppid = value;
                this.__ppidSpecified = true;
            }
        }

        [XmlIgnore]
        public SECSFormats rcmd
        {
            get
            {
                return this.__rcmd;
            }
            set
            {
                this.__rcmd = value;
                this.__rcmdSpecified = true;
            }
        }

        [XmlIgnore]
        public SECSFormats repgsz
        {
            get
            {
                return this.__repgsz;
            }
            set
            {
                this.__repgsz = value;
                this.__repgszSpecified = true;
            }
        }

        [XmlIgnore]
        public SECSFormats rptid
        {
            get
            {
                return this.__rptid;
            }
            set
            {
                this.__rptid = value;
                this.__rptidSpecified = true;
            }
        }

        [XmlIgnore]
        public SECSFormats seqnum
        {
            get
            {
                return this.__seqnum;
            }
            set
            {
                this.__seqnum = value;
                this.__seqnumSpecified = true;
            }
        }

        [XmlIgnore]
        public SECSFormats softrev
        {
            get
            {
                return this.__softrev;
            }
            set
            {
                this.__softrev = value;
                this.__softrevSpecified = true;
            }
        }

        [XmlIgnore]
        public SECSFormats text
        {
            get
            {
                return this.__text;
            }
            set
            {
                this.__text = value;
                this.__textSpecified = true;
            }
        }

        [XmlIgnore]
        public SECSFormats tid
        {
            get
            {
                return this.__tid;
            }
            set
            {
                this.__tid = value;
                this.__tidSpecified = true;
            }
        }

        [XmlIgnore]
        public SECSFormats totsmp
        {
            get
            {
                return this.__totsmp;
            }
            set
            {
                this.__totsmp = value;
                this.__totsmpSpecified = true;
            }
        }

        [XmlIgnore]
        public SECSFormats trid
        {
            get
            {
                return this.__trid;
            }
            set
            {
                this.__trid = value;
                this.__tridSpecified = true;
            }
        }

        [XmlIgnore]
        public SECSFormats svid
        {
            get
            {
                return this.__svid;
            }
            set
            {
                this.__svid = value;
                this.__svidSpecified = true;
            }
        }

        [XmlIgnore]
        public SECSFormats ecid
        {
            get
            {
                return this.__ecid;
            }
            set
            {
                this.__ecid = value;
                this.__ecidSpecified = true;
            }
        }

        [XmlIgnore]
        public SECSFormats ddid
        {
            get
            {
                return this.__ddid;
            }
            set
            {
                this.__ddid = value;
                this.__ddidSpecified = true;
            }
        }

        [XmlIgnore]
        public SECSFormats errcode
        {
            get
            {
                return this.__errcode;
            }
            set
            {
                this.__errcode = value;
                this.__errcodeSpecified = true;
            }
        }

        [XmlIgnore]
        public SECSFormats opid
        {
            get
            {
                return this.__opid;
            }
            set
            {
                this.__opid = value;
                this.__opidSpecified = true;
            }
        }

        /// <summary>
        /// length is an ordinary item here, defaulting to U4 like alid and ceid, and reached
        /// through the same flagged setter.
        /// </summary>
        [XmlIgnore]
        public SECSFormats length
        {
            get
            {
                return this.__length;
            }
            set
            {
                this.__length = value;
                this.__lengthSpecified = true;
            }
        }

        [XmlIgnore]
        public SECSFormats cmda
        {
            get
            {
                return this.__cmda;
            }
            set
            {
                this.__cmda = value;
                this.__cmdaSpecified = true;
            }
        }

        [XmlIgnore]
        public SECSFormats ecmin
        {
            get
            {
                return this.__ecmin;
            }
            set
            {
                this.__ecmin = value;
                this.__ecminSpecified = true;
            }
        }

        [XmlIgnore]
        public SECSFormats ecmax
        {
            get
            {
                return this.__ecmax;
            }
            set
            {
                this.__ecmax = value;
                this.__ecmaxSpecified = true;
            }
        }

        /// <summary>
        /// ecdef is the last item with a Specified flag. The items after it use a bare getter and
        /// setter and are handled differently on save.
        /// </summary>
        [XmlIgnore]
        public SECSFormats ecdef
        {
            get
            {
                return this.__ecdef;
            }
            set
            {
                this.__ecdef = value;
                this.__ecdefSpecified = true;
            }
        }

        /// <summary>
        /// Passes straight through to __idtyp with no flag to raise, so assigning it is the same as
        /// writing the field directly. There is no __idtypSpecified member, so XmlSerializer writes
        /// the idtyp attribute on every save. This item cannot be left out of the output the way
        /// the flagged items can.
        /// </summary>
        [XmlIgnore]
        public SECSFormats idtyp
        {
            get { return this.__idtyp; }
            set { this.__idtyp = value; }
        }

        [XmlIgnore]
        public SECSFormats fnloc
        {
            get { return this.__fnloc; }
            set { this.__fnloc = value; }
        }

        [XmlIgnore]
        public SECSFormats ffrot
        {
            get { return this.__ffrot; }
            set { this.__ffrot = value; }
        }

        [XmlIgnore]
        public SECSFormats orloc
        {
            get { return this.__orloc; }
            set { this.__orloc = value; }
        }

        [XmlIgnore]
        public SECSFormats rpsel
        {
            get { return this.__rpsel; }
            set { this.__rpsel = value; }
        }

        [XmlIgnore]
        public SECSFormats dutms
        {
            get { return this.__dutms; }
            set { this.__dutms = value; }
        }

        [XmlIgnore]
        public SECSFormats xdies
        {
            get { return this.__xdies; }
            set { this.__xdies = value; }
        }

        [XmlIgnore]
        public SECSFormats ydies
        {
            get { return this.__ydies; }
            set { this.__ydies = value; }
        }

        [XmlIgnore]
        public SECSFormats rowct
        {
            get { return this.__rowct; }
            set { this.__rowct = value; }
        }

        [XmlIgnore]
        public SECSFormats colct
        {
            get { return this.__colct; }
            set { this.__colct = value; }
        }

        /// <summary>
        /// A single format value is stored under this combined name, and the XML attribute keeps
        /// the full name with its underscores.
        /// </summary>
        [XmlIgnore]
        public SECSFormats nulbc_binlt_bcequ
        {
            get { return this.__nulbc_binlt_bcequ; }
            set { this.__nulbc_binlt_bcequ = value; }
        }

        [XmlIgnore]
        public SECSFormats prdct
        {
            get { return this.__prdct; }
            set { this.__prdct = value; }
        }

        [XmlIgnore]
        public SECSFormats praxi
        {
            get { return this.__praxi; }
            set { this.__praxi = value; }
        }

        [XmlIgnore]
        public SECSFormats smpln
        {
            get { return this.__smpln; }
            set { this.__smpln = value; }
        }

        /// <summary>
        /// mlcl stores its U8 default like any other value. No setter in this class checks that a
        /// format suits the item, so any SECSFormats member can be assigned to any item.
        /// </summary>
        [XmlIgnore]
        public SECSFormats mlcl
        {
            get { return this.__mlcl; }
            set { this.__mlcl = value; }
        }

        [XmlIgnore]
        public SECSFormats refp
        {
            get { return this.__refp; }
            set { this.__refp = value; }
        }


        /// <summary>
        /// This field carries the ackc5 value to and from XML as an unqualified attribute named
        /// ackc5, with no namespace prefix. It is public because XmlSerializer maps only public
        /// fields and properties. EditorBrowsable Advanced hides it from standard code completion,
        /// which steers callers to the property. Writing the field directly skips the Specified
        /// flag.
        /// </summary>
        [XmlAttribute(AttributeName = "ackc5", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __ackc5;

        /// <summary>
        /// XmlSerializer pairs a bool named after a member plus Specified with that member. When
        /// the flag is false, the ackc5 attribute is left out on save. When an ackc5 attribute is
        /// read, the serializer sets the flag to true. XmlIgnore keeps the flag itself out of the
        /// document, yet runtime serialization still copies it because Serializable covers every
        /// field.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __ackc5Specified;

        [XmlAttribute(AttributeName = "ackc7", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __ackc7;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __ackc7Specified;

        [XmlAttribute(AttributeName = "ackc7a", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __ackc7a;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __ackc7aSpecified;

        [XmlAttribute(AttributeName = "ackc10", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __ackc10;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __ackc10Specified;

        [XmlAttribute(AttributeName = "alid", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __alid;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __alidSpecified;

        [XmlAttribute(AttributeName = "alcd", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __alcd;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __alcdSpecified;

        [XmlAttribute(AttributeName = "altx", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __altx;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __altxSpecified;

        [XmlAttribute(AttributeName = "aled", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __aled;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __aledSpecified;

        [XmlAttribute(AttributeName = "attrid", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __attrid;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __attridSpecified;

        [XmlAttribute(AttributeName = "ccode", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __ccode;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __ccodeSpecified;

        [XmlAttribute(AttributeName = "ceid", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __ceid;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __ceidSpecified;

        [XmlAttribute(AttributeName = "cpname", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __cpname;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __cpnameSpecified;

        [XmlAttribute(AttributeName = "dataid", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __dataid;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __dataidSpecified;

        [XmlAttribute(AttributeName = "dsper", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __dsper;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __dsperSpecified;

        [XmlAttribute(AttributeName = "errw7", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __errw7;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __errw7Specified;

        [XmlAttribute(AttributeName = "loc", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __loc;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __locSpecified;

        [XmlAttribute(AttributeName = "mdln", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __mdln;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __mdlnSpecified;

        [XmlAttribute(AttributeName = "mid", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __mid;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __midSpecified;

        [XmlAttribute(AttributeName = "objid", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __objid;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __objidSpecified;

        [XmlAttribute(AttributeName = "objspec", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __objspec;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __objspecSpecified;

        [XmlAttribute(AttributeName = "objtype", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __objtype;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __objtypeSpecified;

        [XmlAttribute(AttributeName = "ppbody", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __ppbody;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __ppbodySpecified;

        [XmlAttribute(AttributeName = "ppid", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __ppid;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __ppidSpecified;

        [XmlAttribute(AttributeName = "rcmd", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __rcmd;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __rcmdSpecified;

        [XmlAttribute(AttributeName = "repgsz", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __repgsz;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __repgszSpecified;

        [XmlAttribute(AttributeName = "rptid", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __rptid;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __rptidSpecified;

        [XmlAttribute(AttributeName = "seqnum", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __seqnum;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __seqnumSpecified;

        [XmlAttribute(AttributeName = "softrev", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __softrev;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __softrevSpecified;

        [XmlAttribute(AttributeName = "text", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __text;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __textSpecified;

        /// <summary>
        /// tid keeps Binary from the constructor unless the document supplies a tid attribute. Text
        /// in that attribute that does not map to a SECSFormats member makes XmlSerializer throw
        /// during the load rather than fall back to the default.
        /// </summary>
        [XmlAttribute(AttributeName = "tid", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __tid;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __tidSpecified;

        [XmlAttribute(AttributeName = "totsmp", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __totsmp;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __totsmpSpecified;

        [XmlAttribute(AttributeName = "trid", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __trid;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __tridSpecified;

        [XmlAttribute(AttributeName = "svid", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __svid;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __svidSpecified;

        [XmlAttribute(AttributeName = "ecid", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __ecid;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __ecidSpecified;

        [XmlAttribute(AttributeName = "ddid", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __ddid;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __ddidSpecified;

        [XmlAttribute(AttributeName = "errcode", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __errcode;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __errcodeSpecified;

        [XmlAttribute(AttributeName = "opid", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __opid;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __opidSpecified;

        [XmlAttribute(AttributeName = "length", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __length;


        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __lengthSpecified;

        [XmlAttribute(AttributeName = "cmda", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __cmda;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __cmdaSpecified;

        [XmlAttribute(AttributeName = "ecmin", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __ecmin;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __ecminSpecified;

        [XmlAttribute(AttributeName = "ecmax", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __ecmax;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __ecmaxSpecified;

        [XmlAttribute(AttributeName = "ecdef", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public SECSFormats __ecdef;

        /// <summary>
        /// This is the last Specified member. The fields below have none, so the serializer has no
        /// per-item switch to leave them out.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlIgnore]
        public bool __ecdefSpecified;

        /// <summary>
        /// Fields from here to the end lack EditorBrowsable, so unlike the flagged items' fields
        /// they appear in normal code completion alongside their properties. Each is still written
        /// as an unqualified attribute with the same name as its property. Because none has a
        /// Specified companion, each appears in every saved document.
        /// </summary>
        [XmlAttribute(AttributeName = "idtyp", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public SECSFormats __idtyp;

        [XmlAttribute(AttributeName = "fnloc", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public SECSFormats __fnloc;

        [XmlAttribute(AttributeName = "ffrot", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public SECSFormats __ffrot;

        [XmlAttribute(AttributeName = "orloc", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public SECSFormats __orloc;

        [XmlAttribute(AttributeName = "rpsel", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public SECSFormats __rpsel;

        [XmlAttribute(AttributeName = "dutms", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public SECSFormats __dutms;

        [XmlAttribute(AttributeName = "xdies", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public SECSFormats __xdies;

        [XmlAttribute(AttributeName = "ydies", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public SECSFormats __ydies;

        [XmlAttribute(AttributeName = "rowct", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public SECSFormats __rowct;

        [XmlAttribute(AttributeName = "colct", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public SECSFormats __colct;

        /// <summary>
        /// The attribute name keeps the whole underscore-joined identifier, so a document must
        /// spell it exactly this way for the value to load. XmlSerializer ignores an attribute
        /// under any other name and keeps the constructor default of U1.
        /// </summary>
        [XmlAttribute(AttributeName = "nulbc_binlt_bcequ", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public SECSFormats __nulbc_binlt_bcequ;

        [XmlAttribute(AttributeName = "prdct", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public SECSFormats __prdct;

        [XmlAttribute(AttributeName = "praxi", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public SECSFormats __praxi;

        [XmlAttribute(AttributeName = "smpln", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public SECSFormats __smpln;

        [XmlAttribute(AttributeName = "mlcl", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public SECSFormats __mlcl;

        /// <summary>
        /// refp is the last mapped attribute. A new item needs a constructor default, a property,
        /// and a public field whose AttributeName matches. It also needs a bool named after that
        /// field plus Specified if the attribute is to be omittable on save.
        /// </summary>
        [XmlAttribute(AttributeName = "refp", Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public SECSFormats __refp;
    }
}
