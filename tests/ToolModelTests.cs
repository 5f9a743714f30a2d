/*
 * Checks that the equipment model XML copied beside the test binary deserializes into the
 * Equipment tree. It checks that each section's values and lookups by name or index come out as
 * written, and that a saved model reloads to identical XML. Load and Save create a new
 * XmlSerializer over a string on each call, so every test gets its own copy of the model and can
 * change its collections freely. Further tests cover a duplicate CEID id being refused at load,
 * and reports and status variables being removed and defined again.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Torrozo.Semi.Common;
using Torrozo.Semi.Common.ToolModel;
using Xunit;

namespace TelmeRio.Tests
{
    public class ToolModelTests
    {
        /// <summary>
        /// The path is resolved against the app domain's base directory, so ToolModel.xml must be
        /// copied to the build output for these tests to find it.
        /// </summary>
        private static readonly string ShippedFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ToolModel.xml");

        private static Equipment Load(string xml)
        {
            // XmlSerializer wraps exceptions thrown while deserializing in
            // InvalidOperationException, which is why the duplicate-id test reads the
            // InnerException.
            return (Equipment)new XmlSerializer(typeof(Equipment)).Deserialize(new StringReader(xml));
        }

        private static string Save(Equipment model)
        {
            StringWriter writer = new StringWriter();
            new XmlSerializer(typeof(Equipment)).Serialize(writer, model);
            return writer.ToString();
        }

        [Fact]
        public void ShippedModelLoadsEverySection()
        {
            Equipment model = Load(File.ReadAllText(ShippedFile));

            Assert.False(model.Persistence);
            Assert.Equal("EQ01", model.Nameable.id);
            Assert.Equal("ETCH01", model.Nameable.model);
            Assert.Equal(HsmsConnectionMode.Passive, model.GemConnection.HSMS.connectionMode);
            Assert.Equal("127.0.0.1", model.GemConnection.HSMS.localIPAddress);
            Assert.Equal(0.5, model.GemConnection.RS232.t1);
            Assert.Equal(SECSFormats.U4, model.SecsItemFormats.ceid);
            Assert.Equal(LogLevelType.Info, model.Logger.logLevel);
            Assert.Equal(10000000L, model.Logger.rolloverSize);
            Assert.Equal(TimeFormatType.yyyymmddhhmmsscc, model.Clock.timeFormat);
            Assert.True(model.ProcessProgram.autoHandleS7F17);
            Assert.Equal(WaferMapFFROT.NotUsed, model.WaferMapping.waferFFROT);

            Assert.Equal("Start", model.RemoteCommand.S2F21[0].logicalName);
            S2F41Command select = model.RemoteCommand.S2F41[0];
            Assert.Equal("PP-SELECT", select.name);
            Assert.Equal(2, select.parameters.Count);
            Assert.Equal("LOTID", select.parameters["LotId"].name);
            Assert.Equal(SECSFormats.Ascii, select.parameters[0].parameterType);
            // The string indexers on these collections return null for an unknown logical name
            // instead of throwing, as each Nope lookup here shows.
            Assert.Null(select.parameters["Nope"]);
            Assert.NotNull(select.parameters[0].valueList);
            Assert.Equal(SECSFormats.U1, model.RemoteCommand.S2F49[0].parameters["Slot"].parameterType);

            Assert.Equal(SECSFormats.List, model.StatusVariables["AlarmsSet"].valueType);
            Assert.Equal("", model.StatusVariables["Clock"].eventTrigger);
            SVID pressure = model.StatusVariables["ChamberPressure"];
            Assert.Equal("PressureChanged", pressure.eventTrigger);
            Assert.Equal("NotAvailable", pressure.MappingValueCollection[0].logicalValue);
            ECID timeFormat = model.EquipmentConstants["TimeFormat"];
            Assert.Equal(2002, timeFormat.id);
            Assert.Equal("1", timeFormat.max);
            Assert.Equal(3002, model.DataVariables["ECChangedId"].id);

            CEID ecChanged = model.DataCollections.CEIDs.CEIDCollection["EquipmentConstantChanged"];
            Assert.True(ecChanged.enabled);
            Assert.Equal(101, ecChanged.RPTIDCollection[0].id);
            // A report link can be indexed as well: [0][0] is the first variable of the first
            // report linked to this event.
            Assert.Equal(SecsVariableType.DataVariable, ecChanged.RPTIDCollection[0][0].varType);
            Assert.Null(model.DataCollections.CEIDs.CEIDCollection["Nope"]);
            Assert.Equal(3, model.DataCollections.RPTIDs.Count);
            Assert.Equal("ControlStateReport", model.DataCollections.RPTIDs[0].logicalName);

            ALID door = model.Alarms["DoorOpen"];
            Assert.Equal(SECsAlarmCategory.EquipmentSafety, door.category);
            // An alarm's eventSet and eventClear hold CEID numbers, not names, so GetCeid resolves
            // each of them by a linear search.
            Assert.Equal("DoorOpenSet", GetCeid(model, door.eventSet).logicalName);
            Assert.Equal("DoorOpenCleared", GetCeid(model, door.eventClear).logicalName);
            Assert.Null(model.Alarms["Nope"]);

            // Every logical name the GEM controllers look up is present.
            foreach (string sv in new[] { "Clock", "ControlState", "ProcessState", "PreviousProcessState", "PPExecName", "SpoolCountActual", "SpoolCountTotal", "SpoolState", "SpoolSubstate", "SpoolStartTime", "SpoolFullTime", "AlarmsSet", "AlarmsEnabled", "EventsEnabled" })
                Assert.True(model.StatusVariables[sv] != null, sv);
            foreach (string ec in new[] { "EstablishCommunicationsTimeout", "TimeFormat", "SpoolEnabled", "OverWriteSpool", "MaxSpoolCapacity", "MaxSpoolTransmit" })
                Assert.True(model.EquipmentConstants[ec] != null, ec);
            foreach (string ce in new[] { "ProcessingStateChanged", "ControlStateLocal", "ControlStateRemote", "EquipmentOffline", "EquipmentConstantChanged", "SpoolingActivated", "SpoolingDeactivated", "SpoolingFailed" })
                Assert.True(model.DataCollections.CEIDs.CEIDCollection[ce] != null, ce);
            Assert.NotNull(model.DataVariables["AlarmID"]);

            // Callers cast and parse between SECSFormats and SECsFormat: same names, same numbers.
            foreach (SECSFormats format in Enum.GetValues(typeof(SECSFormats)))
                Assert.Equal((int)format, (int)(SECsFormat)Enum.Parse(typeof(SECsFormat), format.ToString()));
        }

        /// <summary>
        /// Returns the first CEID whose numeric id matches, or null if none does; duplicate ids are
        /// refused at load, so at most one can match.
        /// </summary>
        private static CEID GetCeid(Equipment model, long id)
        {
            for (int i = 0; i < model.DataCollections.CEIDs.Count; i++)
                if (model.DataCollections.CEIDs[i].id == id) return model.DataCollections.CEIDs[i];
            return null;
        }

        [Fact]
        public void SavedModelLoadsAgainTheSame()
        {
            Equipment model = Load(File.ReadAllText(ShippedFile));
            // Changing a flag before saving checks that edits made in memory survive the round
            // trip, not only the shipped values.
            model.DataCollections.CEIDs.CEIDCollection["PressureChanged"].enabled = true;
            string saved = Save(model);

            Equipment reloaded = Load(saved);
            // Saving the reloaded model gives the same text as the first save, so a load-save
            // cycle neither loses nor reorders anything.
            Assert.Equal(saved, Save(reloaded));
            Assert.True(reloaded.DataCollections.CEIDs.CEIDCollection["PressureChanged"].enabled);
            Assert.Equal(2, reloaded.DataCollections.CEIDs.CEIDCollection["ControlStateLocal"].RPTIDCollection[0].Count);
            Assert.Equal("RecipeName", reloaded.RemoteCommand.S2F41[0].parameters[0].logicalName);
            // valueList is read on load (the first test sees it as non-null) but is not written
            // back, so the name never appears in the saved text.
            Assert.DoesNotContain("valueList", saved);
        }

        [Fact]
        public void DuplicateIdFailsToLoadNamingTheId()
        {
            // Renumbering the CEID 4002 as 4001 gives two events with one id; the expected message
            // shows that 4001 is already in the shipped file.
            string xml = File.ReadAllText(ShippedFile).Replace("<CEID id=\"4002\"", "<CEID id=\"4001\"");

            InvalidOperationException error = Assert.Throws<InvalidOperationException>(() => Load(xml));
            Assert.Contains("CEID id 4001 is defined twice", error.InnerException.Message);
        }

        [Fact]
        public void ReportIdCanBeDeletedOrClearedAndDefinedAgain()
        {
            Equipment model = Load(File.ReadAllText(ShippedFile));
            RPTIDCollection reports = model.DataCollections.RPTIDs.RPTIDCollection;

            // Removing by reference must also drop id 100 from the collection's lookup, or adding
            // id 100 again below would throw.
            reports.Remove(reports[0]);
            Assert.Null(FindReport(reports, 100));
            model.DataCollections.RPTIDs.Add(new RPTID { id = 100, logicalName = "Again" });
            Assert.Equal("Again", FindReport(reports, 100).logicalName);
            // Adding an id that is already present throws ArgumentException, the in-memory
            // counterpart of the duplicate check at load.
            Assert.Throws<ArgumentException>(() => reports.Add(new RPTID { id = 100 }));

            // A CEID's links are removed through an RPTIDType reference (ArrayList.Remove(object)).
            RPTIDCollection links = model.DataCollections.CEIDs[0].RPTIDCollection;
            RPTIDType link = links[0];
            links.Remove(link);
            links.Add(new RPTID { id = 100 });
            Assert.Single(links);

            // Clear must reset the id lookup too, so an id defined before can be added again and
            // Count comes back as 1.
            model.DataCollections.RPTIDs.Clear();
            model.DataCollections.RPTIDs.Add(new RPTID { id = 101 });
            Assert.Equal(1, model.DataCollections.RPTIDs.Count);
        }

        [Fact]
        public void StatusVariableCanBeRemovedAndDefinedAgain()
        {
            Equipment model = Load(File.ReadAllText(ShippedFile));
            SVID pressure = model.StatusVariables["ChamberPressure"];

            // Here Remove takes an index, found through the underlying SVIDCollection, unlike the
            // removal of reports by reference.
            model.StatusVariables.Remove(model.StatusVariables.SVIDCollection.IndexOf(pressure));
            Assert.Null(model.StatusVariables["ChamberPressure"]);
            model.StatusVariables.Add(new SVID { id = pressure.id, logicalName = "ChamberPressure" });
            // The name lookup now returns the new object rather than the removed one, so the index
            // was refreshed.
            Assert.NotSame(pressure, model.StatusVariables["ChamberPressure"]);
        }

        private static RPTID FindReport(RPTIDCollection reports, long id)
        {
            // Walks the collection in order and returns the first report with the id, or null.
            foreach (RPTID report in reports)
                if (report.id == id) return report;
            return null;
        }
    }
}
