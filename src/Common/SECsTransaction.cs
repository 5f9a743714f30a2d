using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace Torrozo.Semi.Common
{
    /// <summary>
    /// Because of ClassInterfaceType.None, COM clients see only ICOMSECsTransaction. Members added
    /// to the class alone stay invisible to them.
    /// </summary>
    [Guid("20CDC6AE-B743-4e50-A32B-F9D7A05B295D")]
    [ClassInterface(ClassInterfaceType.None)]
    public class SECsTransaction : ICOMSECsTransaction
    {
        /// <summary>
        /// Primary and Secondary start as empty messages, not null. Only the setters can make them
        /// null.
        /// </summary>
        public SECsTransaction()
        {
            this.primary = new SECsMessage();
            this.secondary = new SECsMessage();
        }
        /// <summary>
        /// Sync starts false. Id, DirectionId and DeviceId start at 0, and Name and Tag start as
        /// null.
        /// </summary>
        private bool sync=false;
        private SECsMessage primary;
        private SECsMessage secondary;

        private int transId;
        private int deviceId;
        private string transName;

        private object objTag;
        private bool needReply;

        private int directionId;

        public bool Sync
        {
            get { return sync; }
            set { sync = value; }
        }
        public int Id
        {
            get { return transId; }
            set { transId = value; }
        }
        public int DirectionId
        {
            get { return directionId; }
            set { directionId = value; }
        } 

        public int DeviceId
        {
            get { return deviceId; }
            set { deviceId = value; }
        }

        public string Name
        {
            get { return transName; }
            set { transName = value; }
        }

        public object Tag
        {
            get { return objTag; }
            set { objTag = value; }
        }

        /// <summary>
        /// NeedReply is independent of Secondary. A fresh transaction has a Secondary object even
        /// though NeedReply is false.
        /// </summary>
        public bool NeedReply
        {
            get { return needReply; }
            set { needReply = value; }
        }

        public SECsMessage Primary
        {
            get { return primary; }
            set { primary = value; }
        }

        public SECsMessage Secondary
        {
            get { return secondary; }
            set { secondary = value; }
        }

    }

    /// <summary>
    /// This listener is hidden from COM, and its constructors map one-to-one onto the base ones.
    /// </summary>
    [ComVisible(false)]
    public class SECsWriterTraceListener : TextWriterTraceListener
    {
        public SECsWriterTraceListener()
            : base()
        { }
        /// <summary>
        /// Initializes a new instance of the <see cref="T:System.Diagnostics.TextWriterTraceListener"></see> class with the specified stream as the output.
        /// </summary>
        /// <param name="stream">The <see cref="T:System.IO.Stream"></see> to write the output to.</param>
        public SECsWriterTraceListener(System.IO.Stream stream)
            : base(stream)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:System.Diagnostics.TextWriterTraceListener"></see> class, using the specified file as the recipient of the debugging and tracing output.
        /// </summary>
        /// <param name="path">The name of the file to write to.</param>
        public SECsWriterTraceListener(string path)
            : base(path)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:System.Diagnostics.TextWriterTraceListener"></see> class with the specified writer as recipient of the tracing or debugging output.
        /// </summary>
        /// <param name="writer">A <see cref="T:System.IO.TextWriter"></see> that receives the debugging and tracing output.</param>
        public SECsWriterTraceListener(System.IO.TextWriter writer)
            : base(writer)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:System.Diagnostics.TextWriterTraceListener"></see> class with the specified name and using the designated stream for output.
        /// </summary>
        /// <param name="stream">The <see cref="T:System.IO.Stream"></see> to write the output to.</param>
        /// <param name="name">The name of the new instance.</param>
        public SECsWriterTraceListener(System.IO.Stream stream, string name)
            : base(stream, name)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:System.Diagnostics.TextWriterTraceListener"></see> class with the specified name and using the specified file for output.
        /// </summary>
        /// <param name="path">The name of the file that receives the debugging and tracing output.</param>
        /// <param name="name">The name of the new instance.</param>
        public SECsWriterTraceListener(string path, string name)
            : base(path, name)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:System.Diagnostics.TextWriterTraceListener"></see> class with the specified name and using the specified writer for output.
        /// </summary>
        /// <param name="writer">A <see cref="T:System.IO.TextWriter"></see> that receives the tracing and debugging output.</param>
        /// <param name="name">The name of the new instance.</param>
        public SECsWriterTraceListener(System.IO.TextWriter writer, string name)
            : base(writer, name)
        {
        }

        /// <summary>
        /// This forwards unchanged, so output matches TextWriterTraceListener. Fail below does the
        /// same.
        /// </summary>
        public override void WriteLine(string message)
        {
            base.WriteLine(message);
        }

        public override void Fail(string message)
        {
            base.Fail(message);
        }

    }
}
