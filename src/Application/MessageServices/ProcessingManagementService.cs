/*
 * Builds outgoing SECS stream 16 messages for creating, commanding and querying process jobs and
 * commanding control jobs. Each public method gets a message from MessageBase.CreateMessage with a
 * flag, stream and function, names it, and fills its DataItem as a tree of nested lists. Formats
 * for DATAID, MID and CPNAME come from EquipmentModel.SecsItemFormats, and DATAID values come from
 * GetDataId. Children are often read back by position, so the order of Add calls fixes which index
 * each item has. The methods keep no state between calls; each returns a new message to the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Torrozo.Semi.Common;
using Torrozo.Semi.Application.Objects.ProcessManagement;
using Torrozo.Semi.Application.Exceptions;
using Torrozo.Semi.Common.ToolModel;

namespace Torrozo.Semi.Application.MessageServices
{
    /// <summary>
    /// S16, Process Job Management 
    /// 
    /// This class implements the methods for the Process management service.
    /// </summary>
    [Serializable]
    public class ProcessingManagementService : MessageBase
    {
        #region Initialization Methods

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="equipmentModel">A reference object to Equipment</param>
        /// 
        public ProcessingManagementService(Equipment equipmentModel)
            : base(equipmentModel)
        {
        }

        #endregion

       

        /// <summary>
        /// S16 F3, PRJobCreate Request (PRJOBCREATE) Send
        /// </summary>
        /// <returns>
        /// S16F3 message
        /// </returns>
        ///
        public SECsMessage ProcessJobCreateRequest(PRJCR prJobObject)
        {

            // The flag is true here and in the other odd-numbered requests, and false only in the
            // F8 and F10 confirms.
            SECsMessage sxfy_m = MessageBase.CreateMessage(true, 16, 3);

            sxfy_m.Name = "Process Job Create Request";

            SECsDataItem msg = sxfy_m.DataItem;

            msg.AddList();

            //[DATAID]
            msg[0].Add("DATAID");
            // Index [0][0] is DATAID only because it was the first child added to the top list;
            // moving the Add calls shifts these indices.
            msg[0][0].Format = (SECsFormat)EquipmentModel.SecsItemFormats.dataid;
            msg[0][0].Value = GetDataId();

            //Material Format
            msg[0].Add("MF");
            msg[0][1].Format = SECsFormat.Binary;
            // The material format is fixed to QuantityInSubstrates and sent as a one-byte Binary
            // item, so only a material ID list follows, never carriers.
            msg[0][1].Value = new byte[] { Convert.ToByte(MaterialFormatType.QuantityInSubstrates) };

            // The check runs after DATAID and MF are already added, so a throw discards a
            // half-built message; an empty Materials list raises EmptyListException.
            if (prJobObject.Materials.Count == 0)
            {
                throw new EmptyListException("Material list is empty");
            }

            //LnMaterials
            msg[0].Add("LnMaterials");
            msg[0]["LnMaterials"].Format = SECsFormat.List;
            // Each material ID becomes a sibling item named "MID" in caller order; duplicate IDs
            // are not filtered.
            for (int k = 0; k < prJobObject.Materials.Count; k++)
            {
                msg[0]["LnMaterials"].Add("MID",prJobObject.Materials[k],(SECsFormat)EquipmentModel.SecsItemFormats.mid);
            }

            //LnRecipes
            msg[0].Add("LnRecipes");
            msg[0]["LnRecipes"].Format = SECsFormat.List;

            msg[0]["LnRecipes"].Add("PRRECIPEMETHOD", prJobObject.Recipe.PRRecipeMethod, SECsFormat.U1);
            msg[0]["LnRecipes"].Add("RCPSPEC", prJobObject.Recipe.RcpSpec, SECsFormat.Ascii);
            // The unnamed list added here is reached below by the name "Ln"; it holds one sub-list
            // per recipe parameter and stays empty when there are none.
            msg[0]["LnRecipes"].AddList();

            for (int i = 0; i < prJobObject.Recipe.RcpParameters.Count; i++)
            {
                RCPParameter parameter = prJobObject.Recipe.RcpParameters[i];
                // Lists are appended in loop order, so the list at index i is the one for
                // parameter i; for three parameters, indices 0, 1 and 2 each get a name and value
                // pair.
                msg[0]["LnRecipes"]["Ln"].AddList();
                msg[0]["LnRecipes"]["Ln"][i].Add("RCPPARNM", parameter.RcpParName, SECsFormat.Ascii);
                // RCPPARVAL takes the format carried by the parameter itself, so mixed value types
                // are allowed in one recipe.
                msg[0]["LnRecipes"]["Ln"][i].Add("RCPPARVAL", parameter.RcpParValue, parameter.RcpParFormat);
            }

            msg[0].Add("PRPROCESSSTART", prJobObject.ProcessStart, SECsFormat.Boolean);

            return sxfy_m;
        }

        /// <summary>
        /// S16 F5, Process Job Command Request (PRJOBCMD) Send
        /// </summary>
        /// <param name="prJobCmdObject"></param>
        /// <returns>
        /// S16F5 message
        /// </returns>
        /// 
        public SECsMessage ProcessJobCommandRequest(PRJCMDR prJobCmdObject)
        {
            SECsMessage sxfy_m = MessageBase.CreateMessage(true, 16, 5);

            sxfy_m.Name = "Process Job Command Request";

            SECsDataItem msg = sxfy_m.DataItem;

            msg.AddList();

            // Body order is DATAID, PRJOBID, PRCMDNAME, then the parameter list, which is why that
            // list is later read as index 3.
            msg[0].Add("DATAID", GetDataId(), (SECsFormat)EquipmentModel.SecsItemFormats.dataid);
            msg[0].Add("PRJOBID", prJobCmdObject.PRJobId, SECsFormat.Ascii);
            msg[0].Add("PRCMDNAME", prJobCmdObject.PRCmdName, SECsFormat.Ascii);

            // An empty parameter list is still sent when the command has no parameters.
            msg[0].AddList();

            for (int i = 0; i < prJobCmdObject.Parameters.Count; i++)
            {
                PRCommandParameter parameter = prJobCmdObject.Parameters[i];

                //Add a new List for each parameters
                msg[0][3].AddList();
                // CPNAME uses the equipment-wide format, while CPVAL uses the format stored with
                // each parameter.
                msg[0][3][i].Add("CPNAME", parameter.Name, (SECsFormat)EquipmentModel.SecsItemFormats.cpname);
                msg[0][3][i].Add("CPVAL", parameter.Value, parameter.Format);
            }
            
            return sxfy_m;
        }

        /// <summary>
        /// S16, F8, Process Job Alert Confirm (PRJOBALERTCNF), H -> E
        /// </summary>
        /// <returns>
        /// S16F8 message
        /// </returns>
        /// 
        public SECsMessage ProcessJobAlertConfirm()
        {
            // The confirm carries no body; it is just a header with stream 16 and function 8.
            SECsMessage sxfy_m = MessageBase.CreateMessage(false, 16, 8);
            sxfy_m.Name = "Process Job Alert Confirm";

            return sxfy_m;
        }

        /// <summary>
        /// S16, F10, Process Job Event Confirm (PRJOBEVENTCNF), H -> E
        /// </summary>
        /// <returns>
        /// S16F10 message
        /// </returns>
        /// 
        public SECsMessage ProcessJobEventConfirm()
        {
            SECsMessage sxfy_m = MessageBase.CreateMessage(false, 16, 10);
            sxfy_m.Name = "Process Job Event Confirm";

            return sxfy_m;
        }

        #region new GEM2.0 messages

        /// <summary>
        /// S16 F11, PRJobCreat Enhance Request (PRJOBCREATEENH) Send
        /// GEM2.0 message
        /// </summary>
        /// <returns>
        /// S16F11 message
        /// </returns>
        public SECsMessage ProcessJobCreateEnh(PRJCREnh prJobObject)
        {

            SECsMessage sxfy_m = MessageBase.CreateMessage(true, 16, 11);

            sxfy_m.Name = "Process Job Create Request";

            SECsDataItem msg = sxfy_m.DataItem;

            msg.AddList();

            //[DATAID]
            msg[0].Add("DATAID", GetDataId(), (SECsFormat)EquipmentModel.SecsItemFormats.dataid);

            //[PRJOBID] Process Job Identifier
            if (prJobObject.PRJobId == null)
            {
                // Only null is rejected here; an empty string passes and is sent as an empty Ascii
                // item.
                throw new NullReferenceException("PRJobId is null or empty");
            }
            msg[0].Add("PRJOBID", prJobObject.PRJobId, SECsFormat.Ascii);

            //Material Format
            msg[0].Add("MF");
            // The Format set here is what selects the branch below that converts MF to a single
            // byte.
            msg[0][2].Format = SECsFormat.Binary;
            if (msg[0][2].Format == SECsFormat.Binary)
            {
                // MF is converted through Convert.ToByte, so its underlying enum value must fit in
                // one byte.
                msg[0][2].Value = new byte[] { Convert.ToByte(prJobObject.MF) };
            }
            else
            {
                msg[0][2].Value = prJobObject.MF;
            }


            //[LNCARRIERS]
            if (prJobObject.MF == MaterialFormatType.QuantityInCarriers)
            {
                // With carriers, each entry is a list of CARRIERID and a nested slot list; MF
                // values other than carriers or substrates add neither list.
                msg[0].Add("LnCarriers");
                msg[0]["LnCarriers"].Format = SECsFormat.List;

                for (int k = 0; k < prJobObject.Carriers.Count; k++)
                {
                    //Create a new list for each carrier
                    PRCarrier carrier = prJobObject.Carriers[k];

                    // Carrier lists are appended in loop order, so [k] addresses the list for
                    // carrier k.
                    msg[0]["LnCarriers"].AddList();
                    msg[0]["LnCarriers"][k].Add("CARRIERID", carrier.CarrierId, SECsFormat.Ascii);

                    //Add a new list for slots
                    msg[0]["LnCarriers"][k].AddList();
                    for (int s = 0; s < carrier.Slots.Count; s++)
                    {
                        // Slot numbers go out as U1 items in the order held by the carrier's Slots
                        // list.
                        msg[0]["LnCarriers"][k]["Ln"].Add("SlotID", carrier.Slots[s], SECsFormat.U1);
                    }
                }
            }
            else if (prJobObject.MF == MaterialFormatType.QuantityInSubstrates)
            {
                //LnMaterials
                msg[0].Add("LnMaterials");
                msg[0]["LnMaterials"].Format = SECsFormat.List;
                // Unlike the F3 builder, this path does not reject an empty material list; an
                // empty MID list is sent.
                for (int k = 0; k < prJobObject.Materials.Count; k++)
                {
                    msg[0]["LnMaterials"].Add("MID", prJobObject.Materials[k], (SECsFormat)EquipmentModel.SecsItemFormats.mid);
                }
            }

            //LnRecipes
            msg[0].Add("LnRecipes");
            msg[0]["LnRecipes"].Format = SECsFormat.List;
            
            //[PRRECIPEMETHOD]
            msg[0]["LnRecipes"].Add("PRRECIPEMETHOD", prJobObject.Recipe.PRRecipeMethod, SECsFormat.U1);
            //[RCPSPEC]
            msg[0]["LnRecipes"].Add("RCPSPEC", prJobObject.Recipe.RcpSpec, SECsFormat.Ascii);
            //[LNRECIPE]
            msg[0]["LnRecipes"].AddList();

            // The recipe section is built exactly as in the F3 message, one name and value list
            // per parameter.
            for (int i = 0; i < prJobObject.Recipe.RcpParameters.Count; i++)
            {
                //[RCPPARNM] & [RCPPARVAL]
                RCPParameter parameter = prJobObject.Recipe.RcpParameters[i];
                msg[0]["LnRecipes"]["Ln"].AddList();
                msg[0]["LnRecipes"]["Ln"][i].Add("RCPPARNM", parameter.RcpParName, SECsFormat.Ascii);
                msg[0]["LnRecipes"]["Ln"][i].Add("RCPPARVAL", parameter.RcpParValue, parameter.RcpParFormat);
            }

            //[PRPROCESSSTART]
            msg[0].Add("PRPROCESSSTART", prJobObject.ProcessStart, SECsFormat.Boolean);
            //[PRPAUSEEVENT]
            msg[0].Add("PRPAUSEEVENT");
            msg[0]["PRPAUSEEVENT"].Format = SECsFormat.List;
            // Setting Format on the caller's PauseEvent changes that object itself, and it is then
            // assigned into the PRPAUSEEVENT slot as a list.
            prJobObject.PauseEvent.Format = SECsFormat.List;
            msg[0]["PRPAUSEEVENT"] = prJobObject.PauseEvent;

            return sxfy_m;
        }



        /// <summary>
        /// S16 F19, gets all Process Jobs, (GETPRJOBALL) Send
        /// GEM2.0
        /// </summary>
        ///
        public SECsMessage GetAllProcessJobs()
        {
            // No body is added; the request consists of the header alone.
            SECsMessage sxfy_m = MessageBase.CreateMessage(true, 16, 19);

            sxfy_m.Name = "Get All Process Jobs";

            return sxfy_m;
        }


        /// <summary>
        /// S16 F21, Returns the total number of PRJobs that could be created, (GETPRJOBSPACE) Send
        ///  GEM2.0
        /// </summary>
        ///
        public SECsMessage GetProcessJobSpace()
        {
            // No body is added; the equipment's reply carries the space count.
            SECsMessage sxfy_m = MessageBase.CreateMessage(true, 16, 21);

            sxfy_m.Name = "Get Process Job Space";

            return sxfy_m;
        }

        #endregion

        #region GEM 2.1 messages
        /// <summary>
        /// S16, F27, Control Job Command Request (CTLJOBCMDR), Stream 16 H -> E
        /// </summary>
        /// <param name="ctrlJobObject"></param>
        /// <returns></returns>
        /// 
        public SECsMessage ControlJobCommandRequest(CJCMDR ctrlJobObject)
        {
            SECsMessage sxfy_m = MessageBase.CreateMessage(true, 16, 27);
            sxfy_m.Name = "Control Job Command Request";

            SECsDataItem msg = sxfy_m.DataItem;
            msg.AddList();

            // Only null is rejected; an empty control job ID passes this check.
            if(ctrlJobObject.CTLJobId == null)
            {
                throw new NullReferenceException("CTLJobId is null or empty");
            }

            msg[0].Add("CTLJOBID", ctrlJobObject.CTLJobId, SECsFormat.Ascii);

            // The control job command is sent as a single U1 value.
            msg[0].Add("CTLJOBCMD", ctrlJobObject.CTLJobCmd, SECsFormat.U1);

            // The parameter list is always present and is addressed as "Ln" below; it stays empty
            // unless a named parameter is given.
            msg[0].AddList();

            // A null or empty parameter name means no parameter is sent, so one command carries at
            // most one CPNAME and CPVAL pair.
            if (ctrlJobObject.Parameter.Name != null && ctrlJobObject.Parameter.Name != String.Empty)
            {
                msg[0]["Ln"].Add("CPNAME", ctrlJobObject.Parameter.Name, (SECsFormat)EquipmentModel.SecsItemFormats.cpname);
                msg[0]["Ln"].Add("CPVAL", ctrlJobObject.Parameter.Value, ctrlJobObject.Parameter.Format);
            }

            return sxfy_m;
        }

        #endregion

        


    }
}
