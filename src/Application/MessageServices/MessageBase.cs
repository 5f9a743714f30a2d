using System;
using System.Text;

using Torrozo.Semi.Common;
using Torrozo.Semi.Common.ToolModel;

namespace Torrozo.Semi.Application.MessageServices
{
    /// <summary>
    /// Represents a base object for all message service classes
    /// </summary>
    [Serializable]
    public class MessageBase
    {
        #region Members
        /// <summary>
        /// Shared by every lookup below; the services only read this model and never replace it
        /// after construction.
        /// </summary>
        private Equipment equipment;
        /// <summary>
        /// Counter for data ids handed out by GetDataId; starts at 100, so the first id issued is
        /// 100, then 101, 102 and so on.
        /// </summary>
        private long dataId = 100;
        #endregion

        #region Constructor method
        /// <summary>
        /// Message base constructor
        /// </summary>
        /// <param name="equipmentModel">Hosting equipment model which supports the message service class</param>
        public MessageBase(Equipment equipmentModel)
        {
            // Stored as passed; a null model is not rejected here, so the first lookup through
            // EquipmentModel would fail instead.
            this.equipment = equipmentModel;
        }
        #endregion

        #region Protected Properties
        protected Equipment EquipmentModel
        {
            get
            {
                return this.equipment;
            }
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Creates a new SECS message structure based on the passed parameters
        /// </summary>
        /// <param name="needReply">Indicates wether a reply is needed for the specified SECS message</param>
        /// <param name="streamId">Stream number of the SECS message</param>
        /// <param name="functionId">Function number of the SECS message</param>
        /// <returns>Returns a newly created SECS message</returns>
        protected static SECsMessage CreateMessage(bool needReply, int streamId, int functionId)
        {
            //Create SECS Message structure
            SECsMessage secsMessage = new SECsMessage();
            // Stream and function are copied as given, with no range check; callers pass the SECS
            // numbers directly, for example 5 and 1 for an alarm report.
            secsMessage.Stream = streamId;
            secsMessage.Function = functionId;
            // Marks a primary message that expects a reply; replies such as S5.F4, S5.F6 and S5.F8
            // pass false.
            secsMessage.NeedReply = needReply;

            return secsMessage;
        }

        /// <summary>
        /// Returns the stored status variable id which matches the passed logical name.
        /// </summary>
        /// <param name="logicalName">Status variable logical name</param>
        /// <returns>Stored status variable id</returns>
        protected long GetSvIdByLogicalName(string logicalName)
        {
            int i;

            // Linear scan in model order; if two status variables share a logical name, the first
            // one wins.
            for (i = 0; i < EquipmentModel.StatusVariables.Count; i++)
            {
                if (EquipmentModel.StatusVariables[i].logicalName == logicalName)
                {
                    return EquipmentModel.StatusVariables[i].id;
                }
            }
            // -1 signals "not found", so callers must test for it before using the value as an id.
            return -1;
        }

        /// <summary>
        /// Returns the stored status variable which matches the passed id.
        /// </summary>
        /// <param name="svid">Status variable id</param>
        /// <returns>Returns the stored status variable which matches the passed id.</returns>
        protected VariableType GetSvById(long svid)
        {
            int i;
            for (i = 0; i < EquipmentModel.StatusVariables.Count; i++)
            {
                if (EquipmentModel.StatusVariables[i].id == svid)
                {
                    return EquipmentModel.StatusVariables[i];
                }
            }
            // Null when no status variable has this id; callers must check before dereferencing.
            return null;
        }

        /// <summary>
        /// Returns the store equipment constant which matches the passed id
        /// </summary>
        /// <param name="ecid">Equipemnt constant id</param>
        /// <returns>Store equipment constant</returns>
        protected VariableType GetEcById(long ecid)
        {
            int i;
            for (i = 0; i < EquipmentModel.EquipmentConstants.Count; i++)
            {
                if (EquipmentModel.EquipmentConstants[i].id == ecid)
                {
                    return EquipmentModel.EquipmentConstants[i];
                }
            }
            // Null when no equipment constant has this id.
            return null;
        }

        /// <summary>
        /// Returns the stored equipment constant which matches the passed logical name.
        /// </summary>
        /// <param name="logicalName">Equipment constant logical name</param>
        /// <param name="valueType">Value format of the equipment constant</param>
        /// <returns>Stored equipment constant id</returns>
        protected long GetEcIdByLogicalName(string logicalName, out SECsFormat valueType)
        {
            int i;
            for (i = 0; i < EquipmentModel.EquipmentConstants.Count; i++)
            {
                if (EquipmentModel.EquipmentConstants[i].logicalName == logicalName)
                {
                    // The stored value type is cast straight to SECsFormat, so the model must hold
                    // valid format codes.
                    valueType = (SECsFormat)EquipmentModel.EquipmentConstants[i].valueType;
                    return EquipmentModel.EquipmentConstants[i].id;
                }
            }
            // The out parameter must be assigned on every path; Ascii is only a placeholder that
            // goes with the -1 result.
            valueType = SECsFormat.Ascii;

            return -1;
        }

        /// <summary>
        /// Returns the stored data variable id which matches the passed logical name.
        /// </summary>
        /// <param name="logicalName">Data variable logical name</param>
        /// <returns>Data variable id.</returns>
        protected long GetDvIdByLogicalName(string logicalName)
        {
            int i;
            for (i = 0; i < EquipmentModel.DataVariables.Count; i++)
            {
                if (EquipmentModel.DataVariables[i].logicalName == logicalName)
                {
                    return EquipmentModel.DataVariables[i].id;
                }
            }
            // -1 means no data variable has this logical name.
            return -1;
        }

        /// <summary>
        /// Returns the stored CE id which matches the passed logical name.
        /// </summary>
        /// <param name="logicalName">CE logical name</param>
        /// <returns>CE id</returns>
        protected long GetCeIdByLogicalName(string logicalName)
        {
            int i;
            for (i = 0; i < EquipmentModel.DataCollections.CEIDs.Count; i++)
            {
                if (EquipmentModel.DataCollections.CEIDs[i].logicalName == logicalName)
                {
                    return EquipmentModel.DataCollections.CEIDs[i].id;
                }
            }
            // -1 means no collection event has this logical name.
            return -1;
        }
        #endregion

        #region LookUp Methods
        /// <summary>
        /// Returns the corresponsing mapping value for the specified SV id.
        /// </summary>
        /// <param name="svId"></param>
        /// <param name="svValue"></param>
        /// <returns>Mapping value</returns>
        public string LookUpSvIdMappingValue(string svId, string svValue)
        {
            int i, j;

            for (i = 0; i < EquipmentModel.StatusVariables.Count; i++)
            {
                // Ids are compared as decimal strings, so "007" never matches id 7.
                if (EquipmentModel.StatusVariables[i].id.ToString() == svId)
                {
                    // if i clould find the item in the mapping list, then lookup its mapping one.
                    for (j = 0; j < EquipmentModel.StatusVariables[i].MappingValueCollection.Count; j++)
                    {
                        MappingValue variableMapping = EquipmentModel.StatusVariables[i].MappingValueCollection[j];
                        // Exact, case-sensitive match against the tool value; the first matching
                        // mapping entry wins.
                        if (svValue == variableMapping.toolValue)
                        {
                            return variableMapping.logicalValue;
                        }
                    }
                }
            }

            // With no matching id or mapping, the raw value comes back unchanged, so the result is
            // never null unless the input was null.
            return svValue;
        }

        /// <summary>
        /// Returns the corresponsing mapping value for the specified DV id.
        /// </summary>
        /// <param name="dvId"></param>
        /// <param name="dvValue"></param>
        /// <returns>Mapping value</returns>
        public string LookUpDvIdMappingValue(string dvId, string dvValue)
        {
            int i, j;

            for (i = 0; i < EquipmentModel.DataVariables.Count; i++)
            {
                if (EquipmentModel.DataVariables[i].id.ToString() == dvId)
                {
                    // if i clould find the item in the mapping list, then lookup its mapping one.
                    for (j = 0; j < EquipmentModel.DataVariables[i].MappingValueCollection.Count; j++)
                    {
                        MappingValue variableMapping = EquipmentModel.DataVariables[i].MappingValueCollection[j];
                        if (dvValue == variableMapping.toolValue)
                        {
                            return variableMapping.logicalValue;
                        }
                    }
                }
            }

            // Unmapped data variable values pass through unchanged.
            return dvValue;
        }

        /// <summary>
        /// Returns the corresponsing mapping value for the specified EC id.
        /// </summary>
        /// <param name="ecId"></param>
        /// <param name="ecValue"></param>
        /// <returns>Mapping value</returns>
        public string LookUpEcIdMappingValue(string ecId, string ecValue)
        {
            int i, j;

            for (i = 0; i < EquipmentModel.EquipmentConstants.Count; i++)
            {
                if (EquipmentModel.EquipmentConstants[i].id.ToString() == ecId)
                {
                    // if i clould find the item in the mapping list, then lookup its mapping one.
                    for (j = 0; j < EquipmentModel.EquipmentConstants[i].MappingValueCollection.Count; j++)
                    {
                        MappingValue variableMapping = EquipmentModel.EquipmentConstants[i].MappingValueCollection[j];
                        if (ecValue == variableMapping.toolValue)
                        {
                            return variableMapping.logicalValue;
                        }
                    }
                }
            }
            // Unmapped equipment constant values pass through unchanged.
            return ecValue;
        }
        #endregion

        /// <summary>
        /// Post-increment returns the current value and then advances it; calls are not
        /// synchronized across threads.
        /// </summary>
        protected long GetDataId()
        {
            return this.dataId++;
        }
    }
}
