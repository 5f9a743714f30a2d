/*
 * Carries one trace sample to event handlers: the trace id, sample number, time as text, and data
 * as a SECsDataItem. All are plain settable properties that stay null or zero until set.
 */
using System;
using Torrozo.Semi.Common;

namespace Torrozo.Semi.Application.SecsToHost
{
    public class SECsTraceEventArgs : EventArgs
    {
        private string traceId;

        public string TraceId
        {
            get { return traceId; }
            set { traceId = value; }
        }
        private int sampleNumber;

        public int SampleNumber
        {
            get { return sampleNumber; }
            set { sampleNumber = value; }
        }
        /// <summary>
        /// The time is kept as a string, so its format is whatever the sender wrote.
        /// </summary>
        private string sampleTime;

        public string SampleTime
        {
            get { return sampleTime; }
            set { sampleTime = value; }
        }
        private Torrozo.Semi.Common.SECsDataItem sampleData;

        public Torrozo.Semi.Common.SECsDataItem SampleData
        {
            get { return sampleData; }
            set { sampleData = value; }
        }
    }
}
