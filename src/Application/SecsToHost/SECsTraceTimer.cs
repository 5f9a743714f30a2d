/*
 * A System.Timers.Timer that also carries one trace's bookkeeping: its id, sample and report
 * counters each paired with a maximum, and List-format items for the report and the collected
 * data. The class adds no elapsed logic and compares no counter with its maximum; it only stores
 * them.
 */
using System.Collections.Generic;
using System.Timers;
using Torrozo.Semi.Common;

namespace Torrozo.Semi.Application.SecsToHost
{
    public class SECsTraceTimer : System.Timers.Timer
    {
        private string traceId;

        public string TraceId
        {
            get { return traceId; }
            set { traceId = value; }
        }

        /// <summary>
        /// Both counters start at 0, the int default.
        /// </summary>
        private int sampleCount;

        public int SampleCount
        {
            get { return sampleCount; }
            set { sampleCount = value; }
        }
        private int sampleMax;

        public int SampleMax
        {
            get { return sampleMax; }
            set { sampleMax = value; }
        }

        private int reportCount;

        public int ReportCount
        {
            get { return reportCount; }
            set { reportCount = value; }
        }

        private int reportMax;

        public int ReportMax
        {
            get { return reportMax; }
            set { reportMax = value; }
        }

        private Torrozo.Semi.Common.SECsDataItem sampleReport;

        public Torrozo.Semi.Common.SECsDataItem SampleReport
        {
            get { return sampleReport; }
            set { sampleReport = value; }
        }
        private Torrozo.Semi.Common.SECsDataItem sampleData;

        public Torrozo.Semi.Common.SECsDataItem SampleData
        {
            get { return sampleData; }
            set { sampleData = value; }
        }
        /// <summary>
        /// Creates both items as List-format SECsDataItems, so neither is null right after
        /// construction. The setters can still replace them, including with null.
        /// </summary>
        public SECsTraceTimer()
            : base()
        {
            sampleReport = new SECsDataItem(SECsFormat.List);
            sampleData = new SECsDataItem(SECsFormat.List);
        }
    }
}
