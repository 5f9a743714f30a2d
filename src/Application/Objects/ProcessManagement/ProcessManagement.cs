/*
 * Plain data holders for S16 process-job and control-job messages. Request classes group job IDs,
 * recipe, materials, carriers and command parameters; reply classes group acknowledge flags, error
 * reports, job states and event variables. PRJCREnh extends PRJCR, and PRJCMDA and PRJA extend
 * PRJCA, so they inherit the ID and acknowledgement members. Every typed collection is an
 * ArrayList whose Add builds and returns the new element and whose hiding indexer casts on read. A
 * lazy getter only tests for null, so assigning null through a setter makes the next read return a
 * new empty object rather than null.
 */
using System;
using System.Collections;
using Torrozo.Semi.Common;
using Torrozo.Semi.Application.Objects.ObjectService;

namespace Torrozo.Semi.Application.Objects.ProcessManagement
{
    // Requests built by ProcessingManagementService (S16, host side) and the replies that
    // EquipmentController decodes into DataItem.Value. Collections and acknowledgements are
    // created on first read, like the object-service types.

    #region Requests

    /// <summary>
    /// Recipe parameter (RCPPARNM, RCPPARVAL)
    /// </summary>
    public class RCPParameter
    {
        private string mRcpParName;
        private Object mRcpParValue;
        /// <summary>
        /// The value is untyped and this format is stored beside it; nothing here checks that the
        /// two agree, so a string value with a numeric format is accepted.
        /// </summary>
        private SECsFormat mRcpParFormat;

        public RCPParameter(string rcpParName, Object rcpParValue, SECsFormat rcpParFormat)
        {
            this.RcpParName = rcpParName;
            this.RcpParValue = rcpParValue;
            this.RcpParFormat = rcpParFormat;
        }

        public string RcpParName { get { return (mRcpParName); } set { mRcpParName = value; } }
        public Object RcpParValue { get { return (mRcpParValue); } set { mRcpParValue = value; } }
        public SECsFormat RcpParFormat { get { return (mRcpParFormat); } set { mRcpParFormat = value; } }
    }

    /// <summary>
    /// Recipe parameter collection
    /// </summary>
    public class RCPParameterCollection : ArrayList
    {
        /// <summary>
        /// Names are not checked: adding the same name twice yields two entries, kept in insertion
        /// order.
        /// </summary>
        public RCPParameter Add(string rcpParName, Object rcpParValue, SECsFormat rcpParFormat)
        {
            RCPParameter param = new RCPParameter(rcpParName, rcpParValue, rcpParFormat);
            base.Add(param);
            return (param);
        }

        /// <summary>
        /// 'new' hides the ArrayList indexer only for this static type; through an ArrayList
        /// reference any object can be stored, and reading such an element here throws
        /// InvalidCastException.
        /// </summary>
        new public RCPParameter this[int index]
        {
            get { return (RCPParameter)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// Process recipe (PRRECIPEMETHOD, RCPSPEC, recipe parameters)
    /// </summary>
    public class PRRecipe
    {
        /// <summary>
        /// Starts as RecipeOnly, so a recipe whose method is never set still carries a defined
        /// value.
        /// </summary>
        private PRRecipeMethodType mPRRecipeMethod = PRRecipeMethodType.RecipeOnly;
        private string mRcpSpec;
        private RCPParameterCollection mRcpParameters;

        public PRRecipeMethodType PRRecipeMethod { get { return (mPRRecipeMethod); } set { mPRRecipeMethod = value; } }
        public string RcpSpec { get { return (mRcpSpec); } set { mRcpSpec = value; } }

        /// <summary>
        /// The parameter list belongs to this recipe; assigning another collection replaces it, and
        /// later reads return that one.
        /// </summary>
        public RCPParameterCollection RcpParameters
        {
            get
            {
                if (mRcpParameters == null) { mRcpParameters = new RCPParameterCollection(); }
                return mRcpParameters;
            }
            set { mRcpParameters = value; }
        }
    }

    /// <summary>
    /// Material ID collection (MID)
    /// </summary>
    public class PRMaterialCollection : ArrayList
    {
        /// <summary>
        /// Stores the ID as given; null and repeated IDs are accepted.
        /// </summary>
        public string Add(string mid)
        {
            base.Add(mid);
            return (mid);
        }

        new public string this[int index]
        {
            get { return (string)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// Slot number collection of a carrier (sent as U1)
    /// </summary>
    public class PRSlotCollection : ArrayList
    {
        /// <summary>
        /// The int is boxed on store and unboxed by the indexer with (int), so an element added
        /// through the base as another numeric type, such as a byte, throws InvalidCastException on
        /// read. Nothing here limits values to the U1 range 0 to 255; 300 is stored as given.
        /// </summary>
        public int Add(int slot)
        {
            base.Add(slot);
            return (slot);
        }

        new public int this[int index]
        {
            get { return (int)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// Carrier with its slots (CARRIERID, slot list)
    /// </summary>
    public class PRCarrier
    {
        private string mCarrierId;
        private PRSlotCollection mSlots;

        public PRCarrier(string carrierId)
        {
            this.CarrierId = carrierId;
        }

        public string CarrierId { get { return (mCarrierId); } set { mCarrierId = value; } }

        public PRSlotCollection Slots
        {
            get
            {
                if (mSlots == null) { mSlots = new PRSlotCollection(); }
                return mSlots;
            }
            set { mSlots = value; }
        }
    }

    /// <summary>
    /// Carrier collection
    /// </summary>
    public class PRCarrierCollection : ArrayList
    {
        /// <summary>
        /// Returns the carrier it appended so the caller can fill its slots in one chain, e.g.
        /// Carriers.Add("C1").Slots.Add(1) gives carrier C1 with slot 1.
        /// </summary>
        public PRCarrier Add(string carrierId)
        {
            PRCarrier carrier = new PRCarrier(carrierId);
            base.Add(carrier);
            return (carrier);
        }

        new public PRCarrier this[int index]
        {
            get { return (PRCarrier)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// Process Job Create Request (S16F3)
    /// </summary>
    public class PRJCR
    {
        private PRMaterialCollection mMaterials;
        private PRRecipe mRecipe;
        /// <summary>
        /// False until set, so a create request built without touching it carries ProcessStart
        /// false.
        /// </summary>
        private bool mProcessStart;

        public PRMaterialCollection Materials
        {
            get
            {
                if (mMaterials == null) { mMaterials = new PRMaterialCollection(); }
                return mMaterials;
            }
            set { mMaterials = value; }
        }

        public PRRecipe Recipe
        {
            get
            {
                // A recipe created here starts with method RecipeOnly, a null RcpSpec and no
                // parameters.
                if (mRecipe == null) { mRecipe = new PRRecipe(); }
                return mRecipe;
            }
            set { mRecipe = value; }
        }

        public bool ProcessStart { get { return (mProcessStart); } set { mProcessStart = value; } }
    }

    /// <summary>
    /// Process Job Create Enhanced Request (S16F11)
    /// </summary>
    public class PRJCREnh : PRJCR
    {
        /// <summary>
        /// The enhanced request adds a job ID, a material format and carriers to the members
        /// inherited from PRJCR.
        /// </summary>
        private string mPRJobId;
        /// <summary>
        /// Defaults to QuantityInSubstrates when the caller sets nothing.
        /// </summary>
        private MaterialFormatType mMF = MaterialFormatType.QuantityInSubstrates;
        private PRCarrierCollection mCarriers;
        private SECsDataItem mPauseEvent;

        public string PRJobId { get { return (mPRJobId); } set { mPRJobId = value; } }
        public MaterialFormatType MF { get { return (mMF); } set { mMF = value; } }

        public PRCarrierCollection Carriers
        {
            get
            {
                if (mCarriers == null) { mCarriers = new PRCarrierCollection(); }
                return mCarriers;
            }
            set { mCarriers = value; }
        }

        /// <summary>
        /// Get or Set the pause event list (PRPAUSEEVENT, a list of CEIDs)
        /// </summary>
        public SECsDataItem PauseEvent
        {
            get
            {
                // The first read creates an empty List item, so the request has a pause-event list
                // even when no CEID is added.
                if (mPauseEvent == null) { mPauseEvent = new SECsDataItem(SECsFormat.List); }
                return mPauseEvent;
            }
            set { mPauseEvent = value; }
        }
    }

    /// <summary>
    /// Command parameter (CPNAME, CPVAL)
    /// </summary>
    public class PRCommandParameter
    {
        private string mName;
        private Object mValue;
        private SECsFormat mFormat;

        /// <summary>
        /// Leaves Name and Value null and Format at the SECsFormat value 0; CJCMDR uses this form
        /// for its default parameter.
        /// </summary>
        public PRCommandParameter()
        {
        }

        public PRCommandParameter(string name, Object value, SECsFormat format)
        {
            this.Name = name;
            this.Value = value;
            this.Format = format;
        }

        public string Name { get { return (mName); } set { mName = value; } }
        public Object Value { get { return (mValue); } set { mValue = value; } }
        public SECsFormat Format { get { return (mFormat); } set { mFormat = value; } }
    }

    /// <summary>
    /// Command parameter collection
    /// </summary>
    public class PRCommandParameterCollection : ArrayList
    {
        /// <summary>
        /// Duplicate names are kept as separate entries in the order added.
        /// </summary>
        public PRCommandParameter Add(string name, Object value, SECsFormat format)
        {
            PRCommandParameter param = new PRCommandParameter(name, value, format);
            base.Add(param);
            return (param);
        }

        new public PRCommandParameter this[int index]
        {
            get { return (PRCommandParameter)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// Process Job Command Request (S16F5). PRCmdName is an E40 command: START, STOP, PAUSE,
    /// RESUME, ABORT or CANCEL.
    /// </summary>
    public class PRJCMDR
    {
        /// <summary>
        /// Job ID and command name are plain strings; nothing here limits the name to the commands
        /// listed above.
        /// </summary>
        private string mPRJobId;
        private string mPRCmdName;
        private PRCommandParameterCollection mParameters;

        public string PRJobId { get { return (mPRJobId); } set { mPRJobId = value; } }
        public string PRCmdName { get { return (mPRCmdName); } set { mPRCmdName = value; } }

        public PRCommandParameterCollection Parameters
        {
            get
            {
                if (mParameters == null) { mParameters = new PRCommandParameterCollection(); }
                return mParameters;
            }
            set { mParameters = value; }
        }
    }

    /// <summary>
    /// Control Job Command Request (S16F27). CTLJobCmd is an E94 command code, sent as U1
    /// (1 = CJStart ... 8 = CJHOQ).
    /// </summary>
    public class CJCMDR
    {
        private string mCTLJobId;
        /// <summary>
        /// Starts at 0, which is not one of the command codes 1 to 8; this class does not check the
        /// value.
        /// </summary>
        private int mCTLJobCmd;
        private PRCommandParameter mParameter;

        public string CTLJobId { get { return (mCTLJobId); } set { mCTLJobId = value; } }
        public int CTLJobCmd { get { return (mCTLJobCmd); } set { mCTLJobCmd = value; } }

        /// <summary>
        /// Get or Set the optional parameter. Never null when read; an empty Name sends none.
        /// </summary>
        public PRCommandParameter Parameter
        {
            get
            {
                // The object created here is kept, so later reads return the same instance and
                // changes to its Name stick.
                if (mParameter == null) { mParameter = new PRCommandParameter(); }
                return mParameter;
            }
            set { mParameter = value; }
        }
    }

    #endregion

    #region Replies

    /// <summary>
    /// Process job acknowledge (ACKA and error reports)
    /// </summary>
    public class PRAcknowledgement
    {
        /// <summary>
        /// False by default, so a freshly created acknowledgement reads ACKA as false until a
        /// decoder sets it.
        /// </summary>
        private bool mACKA;
        private OSErrorReportCollection mErrorReports;

        public bool ACKA { get { return (mACKA); } set { mACKA = value; } }

        public OSErrorReportCollection ErrorReports
        {
            get
            {
                if (mErrorReports == null) { mErrorReports = new OSErrorReportCollection(); }
                return mErrorReports;
            }
            set { mErrorReports = value; }
        }
    }

    /// <summary>
    /// Process Job Create Acknowledge (S16F4, S16F12)
    /// </summary>
    public class PRJCA
    {
        private string mPRJobId;
        private PRAcknowledgement mAck;

        public string PRJobId { get { return (mPRJobId); } set { mPRJobId = value; } }

        /// <summary>
        /// PRJCMDA and PRJA inherit this member, so every reply derived from PRJCA exposes the same
        /// acknowledgement shape.
        /// </summary>
        public PRAcknowledgement Acknowledgement
        {
            get
            {
                if (mAck == null) { mAck = new PRAcknowledgement(); }
                return mAck;
            }
            set { mAck = value; }
        }
    }

    /// <summary>
    /// Process Job Command Acknowledge (S16F6)
    /// </summary>
    public class PRJCMDA : PRJCA
    {
    }

    /// <summary>
    /// Process Job Alert (S16F7)
    /// </summary>
    public class PRJA : PRJCA
    {
        /// <summary>
        /// Adds alert data on top of the inherited job ID and acknowledgement; the timestamp stays
        /// a string and is not parsed here.
        /// </summary>
        private string mTimestamp;
        /// <summary>
        /// The milestone is a plain int, kept apart from its text form in PRJobMilestoneText.
        /// </summary>
        private int mPRJobMilestone;
        private string mPRJobMilestoneText;

        public string Timestamp { get { return (mTimestamp); } set { mTimestamp = value; } }
        public int PRJobMilestone { get { return (mPRJobMilestone); } set { mPRJobMilestone = value; } }
        public string PRJobMilestoneText { get { return (mPRJobMilestoneText); } set { mPRJobMilestoneText = value; } }
    }

    /// <summary>
    /// Variable of a process job event (VID, VARIABLE)
    /// </summary>
    public class PRVariable
    {
        private string mVid;
        /// <summary>
        /// Both VID and value are strings here, so any numeric meaning is left to whoever reads the
        /// event.
        /// </summary>
        private string mValue;

        public PRVariable(string vid, string value)
        {
            this.Vid = vid;
            this.Value = value;
        }

        public string Vid { get { return (mVid); } set { mVid = value; } }
        public string Value { get { return (mValue); } set { mValue = value; } }
    }

    /// <summary>
    /// Variable collection of a process job event
    /// </summary>
    public class PRVariableCollection : ArrayList
    {
        public PRVariable Add(string vid, string value)
        {
            PRVariable variable = new PRVariable(vid, value);
            base.Add(variable);
            return (variable);
        }

        new public PRVariable this[int index]
        {
            get { return (PRVariable)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// Process Job Event (S16F9)
    /// </summary>
    public class PRJE
    {
        /// <summary>
        /// Event ID, timestamp and job ID are all strings; the variables follow in the order added.
        /// </summary>
        private string mPREventId;
        private string mTimestamp;
        private string mPRJobId;
        private PRVariableCollection mVariables;

        public string PREventId { get { return (mPREventId); } set { mPREventId = value; } }
        public string Timestamp { get { return (mTimestamp); } set { mTimestamp = value; } }
        public string PRJobId { get { return (mPRJobId); } set { mPRJobId = value; } }

        public PRVariableCollection Variables
        {
            get
            {
                if (mVariables == null) { mVariables = new PRVariableCollection(); }
                return mVariables;
            }
            set { mVariables = value; }
        }
    }

    /// <summary>
    /// State of one process job (PRJOBID, PRSTATE)
    /// </summary>
    public class PRJobState
    {
        private string mPRJobId;
        /// <summary>
        /// The state is a raw int; no enum is applied to it here.
        /// </summary>
        private int mPRState;

        public PRJobState(string prJobId, int prState)
        {
            this.PRJobId = prJobId;
            this.PRState = prState;
        }

        public string PRJobId { get { return (mPRJobId); } set { mPRJobId = value; } }
        public int PRState { get { return (mPRState); } set { mPRState = value; } }
    }

    /// <summary>
    /// Process job list (S16F20)
    /// </summary>
    public class PRJOBS : ArrayList
    {
        /// <summary>
        /// Each call appends one job and state; the same job ID may appear more than once.
        /// </summary>
        public PRJobState Add(string prJobId, int prState)
        {
            PRJobState state = new PRJobState(prJobId, prState);
            base.Add(state);
            return (state);
        }

        new public PRJobState this[int index]
        {
            get { return (PRJobState)base[index]; }
            set { base[index] = value; }
        }
    }

    /// <summary>
    /// Control Job Command Acknowledge (S16F28)
    /// </summary>
    public class CJCMDA
    {
        /// <summary>
        /// Unlike PRAcknowledgement, this reply holds one error report rather than a collection;
        /// reading it creates an empty report when none was set.
        /// </summary>
        private bool mACKA;
        private OSErrorReport mErrorReport;

        public bool ACKA { get { return (mACKA); } set { mACKA = value; } }

        public OSErrorReport ErrorReport
        {
            get
            {
                if (mErrorReport == null) { mErrorReport = new OSErrorReport(); }
                return mErrorReport;
            }
            set { mErrorReport = value; }
        }
    }

    #endregion
}
