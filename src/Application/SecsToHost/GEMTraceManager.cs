using System;
using System.Collections;
using System.Timers;
using Torrozo.Semi.Common;
using Torrozo.Semi.Common.ToolModel;

namespace Torrozo.Semi.Application.SecsToHost
{
    /// <summary>
    /// Trace data collection (E5 S2F23). Each TRID gets its own timer, which samples the listed
    /// status variables every DSPER and raises SECsSampleTraced for every REPGSZ samples (or the
    /// last, partial group) until TOTSMP samples are taken.
    /// </summary>
    public class GEMTraceManager
    {
        public delegate void SECsTraceEventHandler(object sender, SECsTraceEventArgs e);

        public event SECsTraceEventHandler SECsSampleTraced;

        private Equipment equipmentModel;
        private Hashtable traces = new Hashtable();

        public GEMTraceManager()
        {
        }

        public Equipment EquipmentModel
        {
            get { return equipmentModel; }
            set { equipmentModel = value; }
        }

        /// <summary>
        /// Starts a trace. A TRID already running is replaced; TOTSMP 0 only cancels it.
        /// </summary>
        /// <param name="traceId">TRID</param>
        /// <param name="dsper">Sampling period in seconds, greater than 0</param>
        /// <param name="totalSamples">TOTSMP</param>
        /// <param name="reportGroupSize">REPGSZ, samples per report</param>
        /// <param name="variables">One item per status variable: Name = logical name, Tag = SVID, Format = value type</param>
        public void Register(string traceId, long dsper, int totalSamples, int reportGroupSize, SECsDataItem variables)
        {
            lock (traces)
            {
                Stop(traceId);
                if (totalSamples == 0)
                {
                    return;
                }
                if (dsper <= 0)
                {
                    throw new ArgumentOutOfRangeException("dsper", "Trace " + traceId + ": DSPER must be greater than 0");
                }

                SECsTraceTimer timer = new SECsTraceTimer();
                timer.TraceId = traceId;
                timer.SampleMax = totalSamples;
                timer.ReportMax = reportGroupSize;
                timer.SampleReport = variables;
                timer.Interval = dsper * 1000.0;
                timer.AutoReset = true;
                timer.Elapsed += new ElapsedEventHandler(OnSample);
                traces[traceId] = timer;
                timer.Start();
            }
        }

        private void Stop(string traceId)
        {
            lock (traces)
            {
                SECsTraceTimer timer = (SECsTraceTimer)traces[traceId];
                if (timer != null)
                {
                    traces.Remove(traceId);
                    timer.Stop();
                    timer.Elapsed -= new ElapsedEventHandler(OnSample);
                    timer.Dispose();
                }
            }
        }

        private void OnSample(object sender, ElapsedEventArgs e)
        {
            SECsTraceTimer timer = (SECsTraceTimer)sender;
            SECsTraceEventArgs args = null;

            lock (timer)
            {
                // A late tick of a stopped or replaced trace takes no sample.
                if (traces[timer.TraceId] != timer || timer.SampleCount >= timer.SampleMax)
                {
                    return;
                }
                timer.SampleCount++;
                timer.ReportCount++;

                for (int i = 0; i < timer.SampleReport.Count; i++)
                {
                    SECsDataItem variable = timer.SampleReport[i];
                    SVID statusVariable = equipmentModel.StatusVariables[variable.Name];
                    object value = null;
                    if (statusVariable != null)
                    {
                        // List variables keep their value in tag; Binary ones are sent as a byte,
                        // as in the S1F4 reply.
                        if (variable.Format == SECsFormat.List)
                            value = statusVariable.tag;
                        else if (variable.Format == SECsFormat.Binary)
                            value = new byte[1] { Convert.ToByte(statusVariable.value) };
                        else
                            value = statusVariable.value;
                    }
                    timer.SampleData.Add(variable.Name, value, variable.Format);
                }

                if (timer.ReportCount >= timer.ReportMax || timer.SampleCount >= timer.SampleMax)
                {
                    args = new SECsTraceEventArgs();
                    args.TraceId = timer.TraceId;
                    args.SampleNumber = timer.SampleCount;
                    args.SampleTime = SampleTime();
                    args.SampleData = timer.SampleData;
                    timer.SampleData = new SECsDataItem(SECsFormat.List);
                    timer.ReportCount = 0;
                }
                if (timer.SampleCount >= timer.SampleMax)
                {
                    Stop(timer.TraceId);
                }
            }

            if (args != null && SECsSampleTraced != null)
            {
                SECsSampleTraced(this, args);
            }
        }

        // STIME in the clock format: 16 characters (centiseconds sent as "00") or 12.
        private string SampleTime()
        {
            DateTime now = DateTime.Now;
            if (equipmentModel.Clock.timeFormat == TimeFormatType.yyyymmddhhmmsscc)
            {
                return now.ToString("yyyyMMddHHmmss") + "00";
            }
            return now.ToString("yyMMddHHmmss");
        }
    }
}
