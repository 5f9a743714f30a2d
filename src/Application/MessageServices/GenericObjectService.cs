/*
 * Builds outgoing SECS-II stream 14 object-service messages from request objects: GetAttr request
 * and data (S14F1/F2), SetAttr request (S14F3), create and delete object requests (S14F9/F11), and
 * the generic service request (S14F19). Each method gets an empty message from the base class's
 * CreateMessage and fills its data item as a tree of children, reaching each child by name or by
 * position. Identifier items take their wire format from the equipment model's SecsItemFormats, so
 * they follow the configured equipment. Names, texts, acknowledge codes and relationship codes use
 * hard-coded formats. Attribute and parameter values whose format is List are not converted: the
 * caller must supply them as an already-built SECsDataItem.
 */
using System;
using System.Collections.Generic;

using System.Text;
using Torrozo.Semi.Common.ToolModel;
using Torrozo.Semi.Application.Objects.ObjectService;
using Torrozo.Semi.Common;

namespace Torrozo.Semi.Application.MessageServices
{
    /// <summary>
    /// Has no fields of its own. The equipment model given to the constructor goes to the base
    /// class, and every format lookup below reads it through EquipmentModel, so one instance can
    /// build any number of messages.
    /// </summary>
    [Serializable]
    public class GenericObjectService : MessageBase
    {
        public GenericObjectService(Equipment equipmentModel)
            : base(equipmentModel)
        {
        }

        /// <summary>
        /// Builds S14F1 and passes true as CreateMessage's first argument, as every request here
        /// does, unlike the S14F2 reply. The root item's Value is set to the GAR object itself.
        /// SECS-II lists are read by position, so the order of the Add calls below fixes the order
        /// of the five items on the wire.
        /// </summary>
        public SECsMessage GetAttributeRequest(GAR requestedAttributes)
        {
            SECsMessage newMessage = CreateMessage(true, 14, 1);
            newMessage.Name = "GetAttr Request (GAR)";

            SECsDataItem items = newMessage.DataItem;
            items.Value = requestedAttributes;

            items.Add("Ln");	// list of 5 items containing: { OBJSPEC, OBJTYPE, OBJECTS, QUALIFIERS, ATTRIBUTES }
            items["Ln"].Format = SECsFormat.List;

            // add OBJSPEC - required
            items["Ln"].Add("OBJSPEC");
            items["Ln"]["OBJSPEC"].Format = (SECsFormat)EquipmentModel.SecsItemFormats.objspec;
            items["Ln"]["OBJSPEC"].Value = requestedAttributes.ObjSpec;

            // add OBJTYPE - required
            items["Ln"].Add("OBJTYPE");
            items["Ln"]["OBJTYPE"].Format = (SECsFormat)EquipmentModel.SecsItemFormats.objtype;
            items["Ln"]["OBJTYPE"].Value = requestedAttributes.ObjType;

            // add OBJECTS - required
            items["Ln"].Add("OBJECTS");
            items["Ln"]["OBJECTS"].Format = SECsFormat.List;
            for (int i = 0; i < requestedAttributes.Objects.Count; i++)
            {
                // Each object becomes an unnamed child at position i and is then given the object
                // id as both Name and Value, so it can be addressed by id like the named children.
                items["Ln"]["OBJECTS"].Add();
                items["Ln"]["OBJECTS"][i].Format = (SECsFormat)EquipmentModel.SecsItemFormats.objid;
                items["Ln"]["OBJECTS"][i].Name = requestedAttributes.Objects[i];
                items["Ln"]["OBJECTS"][i].Value = requestedAttributes.Objects[i];
            }

            // add QUALIFIERS - optional
            items["Ln"].Add("QUALIFIERS");
            // The QUALIFIERS list is always added, so with no qualifiers it is sent empty and the
            // outer list still holds five items.
            items["Ln"]["QUALIFIERS"].Format = SECsFormat.List;
            for (int i = 0; i < requestedAttributes.ObjectQualifiers.Count; i++)
            {
                // Each qualifier is a three-item list of ATTRID, ATTRDATA and ATTRRELN. For
                // example, two qualifiers give QUALIFIERS[0] and QUALIFIERS[1], each with those
                // three named children.
                items["Ln"]["QUALIFIERS"].Add();
                items["Ln"]["QUALIFIERS"][i].Format = SECsFormat.List;
                GarAttribute attr = requestedAttributes.ObjectQualifiers[i];

                items["Ln"]["QUALIFIERS"][i].Add("ATTRID");
                items["Ln"]["QUALIFIERS"][i]["ATTRID"].Format = (SECsFormat)EquipmentModel.SecsItemFormats.attrid;
                items["Ln"]["QUALIFIERS"][i]["ATTRID"].Value = attr.Id;

                // The try covers the add, the format and both value branches, so an
                // InvalidCastException from either branch is replaced by one that names ATTRDATA,
                // without the original attached as an inner exception.
                try
                {
                    items["Ln"]["QUALIFIERS"][i].Add("ATTRDATA");
                    items["Ln"]["QUALIFIERS"][i]["ATTRDATA"].Format = attr.AttrDataFormat;
                    // if data format is List casting to SECsDataItem ensures each individual item in
                    // the List gets given an appropriate SECs format for the type of data
                    if (attr.AttrDataFormat == SECsFormat.List)
                    {
                        // For List format, Data must already be a SECsDataItem built by the
                        // caller, and it is stored in the ATTRDATA slot in place of the child just
                        // added. Any other type fails this cast.
                        items["Ln"]["QUALIFIERS"][i]["ATTRDATA"] = (SECsDataItem)attr.Data;
                    }
                    else
                    {
                        items["Ln"]["QUALIFIERS"][i]["ATTRDATA"].Value = attr.Data;
                    }
                }
                catch (InvalidCastException)
                {
                    throw new InvalidCastException("Invalid cast when constructing ATTRDATA item");
                }
                catch (Exception ex)
                {
                    throw ex;
                }

                items["Ln"]["QUALIFIERS"][i].Add("ATTRRELN");
                // ATTRRELN is always sent as U1 rather than taken from SecsItemFormats, so
                // Relationship must be a value that fits U1.
                items["Ln"]["QUALIFIERS"][i]["ATTRRELN"].Format = SECsFormat.U1;
                items["Ln"]["QUALIFIERS"][i]["ATTRRELN"].Value = attr.Relationship;
            }

            // add ATTRIBUTES - optional
            items["Ln"].Add("ATTRIBUTES");
            // ATTRIBUTES holds bare attribute ids in the configured attrid format. The list is
            // sent even when it is empty.
            items["Ln"]["ATTRIBUTES"].Format = SECsFormat.List;

            for (int i = 0; i < requestedAttributes.Attributes.Count; i++)
            {
                items["Ln"]["ATTRIBUTES"].Add();
                items["Ln"]["ATTRIBUTES"][i].Format = (SECsFormat)EquipmentModel.SecsItemFormats.attrid;
                items["Ln"]["ATTRIBUTES"][i].Value = requestedAttributes.Attributes[i];
            }

            return newMessage;
        }

        /// <summary>
        /// Builds the S14F2 reply with false as CreateMessage's first argument and, unlike the
        /// requests, leaves the root item's Value unset. The body is a two-item list. OBJECTS gives
        /// each object a list of OBJID plus a list of ATTRID/ATTRDATA pairs. ACK holds OBJACK plus
        /// a list of ERRCODE/ERRTEXT pairs.
        /// </summary>
        public SECsMessage GetAttributeData(GAD attributeData)
        {
            SECsMessage newMessage = CreateMessage(false, 14, 2);
            newMessage.Name = "GetAttr Data (GAD)";

            // AddList creates the top list, which the following lines reach under the name Ln.
            newMessage.DataItem.AddList();

            newMessage.DataItem["Ln"].Add("OBJECTS");			//  List of each Object passed in the GAR message
            newMessage.DataItem["Ln"]["OBJECTS"].Format = SECsFormat.List;

            for (int i = 0; i < attributeData.Objects.Count; i++)
            {
                OSObject osObj = attributeData.Objects[i];

                // Lists added with AddList are reached by position here: [i] is object i, and
                // [i][1] is that object's attribute list, the second child after OBJID.
                newMessage.DataItem["Ln"]["OBJECTS"].AddList();
                newMessage.DataItem["Ln"]["OBJECTS"][i].Add("OBJID");
                newMessage.DataItem["Ln"]["OBJECTS"][i]["OBJID"].Format = (SECsFormat)EquipmentModel.SecsItemFormats.objid;
                newMessage.DataItem["Ln"]["OBJECTS"][i]["OBJID"].Value = osObj.ObjId;

                newMessage.DataItem["Ln"]["OBJECTS"][i].AddList();

                for (int j = 0; j < osObj.Attributes.Count; j++)
                {
                    OSAttribute osAttr = osObj.Attributes[j];

                    // For example, an object with attributes A and B gets [i][1][0] and [i][1][1],
                    // each a list of ATTRID then ATTRDATA. An object with no attributes still gets
                    // an empty attribute list.
                    newMessage.DataItem["Ln"]["OBJECTS"][i][1].AddList();

                    newMessage.DataItem["Ln"]["OBJECTS"][i][1][j].Add("ATTRID");
                    newMessage.DataItem["Ln"]["OBJECTS"][i][1][j]["ATTRID"].Format = (SECsFormat)EquipmentModel.SecsItemFormats.attrid;
                    newMessage.DataItem["Ln"]["OBJECTS"][i][1][j]["ATTRID"].Value = osAttr.Id;

                    newMessage.DataItem["Ln"]["OBJECTS"][i][1][j].Add("ATTRDATA");
                    newMessage.DataItem["Ln"]["OBJECTS"][i][1][j]["ATTRDATA"].Format = osAttr.AttrDataFormat;

                    // Non-list data is set as the value under the given format. List data must
                    // already be a SECsDataItem, and a wrong type's InvalidCastException reaches
                    // the caller unchanged, unlike in the GAR builder.
                    if (osAttr.AttrDataFormat != SECsFormat.List)
                        newMessage.DataItem["Ln"]["OBJECTS"][i][1][j]["ATTRDATA"].Value = osAttr.Data;
                    else
                    {
                        newMessage.DataItem["Ln"]["OBJECTS"][i][1][j]["ATTRDATA"] = (SECsDataItem)osAttr.Data;
                    }
                }
            }

            // add Acknowledgement - a list containing an OBJACK (acknowledge code), and LIST of 0 or more ERROR REPORTS
            newMessage.DataItem["Ln"].Add("ACK");
            newMessage.DataItem["Ln"]["ACK"].Format = SECsFormat.List;

            newMessage.DataItem["Ln"]["ACK"].Add("OBJACK");
            newMessage.DataItem["Ln"]["ACK"]["OBJACK"].Format = SECsFormat.U1;
            newMessage.DataItem["Ln"]["ACK"]["OBJACK"].Value = attributeData.Acknowledgement.ObjAck;

            // The error-report list is the second child of ACK, so it is addressed as ["ACK"][1].
            // With no error reports it is sent empty after OBJACK.
            newMessage.DataItem["Ln"]["ACK"].AddList();

            for (int i = 0; i < attributeData.Acknowledgement.ErrorReports.Count; i++)
            {
                // add ERROR REPORTS - each being a list of two items:  { ERRCODE, ERRTEXT }
                OSErrorReport errorReport = attributeData.Acknowledgement.ErrorReports[i];

                newMessage.DataItem["Ln"]["ACK"][1].AddList();

                // add errorcode
                newMessage.DataItem["Ln"]["ACK"][1][i].Add("ERRCODE");
                newMessage.DataItem["Ln"]["ACK"][1][i]["ERRCODE"].Format = (SECsFormat)EquipmentModel.SecsItemFormats.errcode;
                newMessage.DataItem["Ln"]["ACK"][1][i]["ERRCODE"].Value = errorReport.ErrorCode;

                // add errortext
                newMessage.DataItem["Ln"]["ACK"][1][i].Add("ERRTEXT");
                // ERRTEXT is fixed to Ascii, while ERRCODE above uses the equipment's configured
                // errcode format.
                newMessage.DataItem["Ln"]["ACK"][1][i]["ERRTEXT"].Format = SECsFormat.Ascii;
                newMessage.DataItem["Ln"]["ACK"][1][i]["ERRTEXT"].Value = errorReport.ErrorText;
            }

            return newMessage;
        }

        /// <summary>
        /// Builds S14F3 with the same OBJSPEC, OBJTYPE and OBJECTS layout as the GAR builder but
        /// without qualifiers. ATTRIBUTES here carries ATTRID/ATTRDATA pairs to set, not bare ids.
        /// </summary>
        public SECsMessage SetAttributeRequest(SAR requestedAttributes)
        {
            SECsMessage newMessage = CreateMessage(true, 14, 3);
            newMessage.Name = "SetAttr Request (SAR)";

            SECsDataItem items = newMessage.DataItem;
            items.Value = requestedAttributes;

            items.Add("Ln");	// list of 4 items containing { OBJSPEC, OBJTYPE, OBJECTS, ATTRIBUTES}
            items["Ln"].Format = SECsFormat.List;

            // add OBJSPEC - required
            items["Ln"].Add("OBJSPEC");
            items["Ln"]["OBJSPEC"].Format = (SECsFormat)EquipmentModel.SecsItemFormats.objspec;
            items["Ln"]["OBJSPEC"].Value = requestedAttributes.ObjSpec;

            // add OBJTYPE - required
            items["Ln"].Add("OBJTYPE");
            items["Ln"]["OBJTYPE"].Format = (SECsFormat)EquipmentModel.SecsItemFormats.objtype;
            items["Ln"]["OBJTYPE"].Value = requestedAttributes.ObjType;

            // add OBJECTS - required
            items["Ln"].Add("OBJECTS");
            items["Ln"]["OBJECTS"].Format = SECsFormat.List;
            for (int i = 0; i < requestedAttributes.Objects.Count; i++)
            {
                items["Ln"]["OBJECTS"].Add();
                items["Ln"]["OBJECTS"][i].Format = (SECsFormat)EquipmentModel.SecsItemFormats.objid;
                items["Ln"]["OBJECTS"][i].Name = requestedAttributes.Objects[i];
                items["Ln"]["OBJECTS"][i].Value = requestedAttributes.Objects[i];
            }

            // add ATTRIBUTES - optional
            items["Ln"].Add("ATTRIBUTES");
            // The list is always emitted, so an empty Attributes collection sends an empty list
            // and the outer list keeps four items.
            items["Ln"]["ATTRIBUTES"].Format = SECsFormat.List;

            for (int i = 0; i < requestedAttributes.Attributes.Count; i++)
            {
                OSAttribute attr = requestedAttributes.Attributes[i];

                items["Ln"]["ATTRIBUTES"].AddList();

                items["Ln"]["ATTRIBUTES"][i].Add("ATTRID");
                items["Ln"]["ATTRIBUTES"][i]["ATTRID"].Format = (SECsFormat)EquipmentModel.SecsItemFormats.attrid;
                items["Ln"]["ATTRIBUTES"][i]["ATTRID"].Value = attr.Id;

                items["Ln"]["ATTRIBUTES"][i].Add("ATTRDATA");
                items["Ln"]["ATTRIBUTES"][i]["ATTRDATA"].Format = attr.AttrDataFormat;
                if (attr.AttrDataFormat != SECsFormat.List)
                    items["Ln"]["ATTRIBUTES"][i]["ATTRDATA"].Value = attr.Data;
                else
                {
                    // Only the List branch is wrapped: a cast failure there is rethrown with a
                    // message naming ATTRDATA, while an error from setting a non-list Value
                    // propagates unchanged.
                    try
                    {
                        items["Ln"]["ATTRIBUTES"][i]["ATTRDATA"] = (SECsDataItem)attr.Data;
                    }
                    catch (InvalidCastException)
                    {
                        throw new InvalidCastException("Invalid cast when constructing ATTRDATA item");
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }
            }

            return newMessage;
        }

        /// <summary>
        /// Builds S14F9 as a list of OBJSPEC, OBJTYPE and an unnamed list of ATTRID/ATTRDATA pairs.
        /// That list is created by AddList and reached as ["Ln"]["Ln"], since the outer list's
        /// other children are named OBJSPEC and OBJTYPE.
        /// </summary>
        public SECsMessage CreateObjectRequest(COR objectSpec)
        {
            SECsMessage newMessage = CreateMessage(true, 14, 9);
            newMessage.Name = "Create Object Request (COR)";

            SECsDataItem items = newMessage.DataItem;
            items.Value = objectSpec;

            items.AddList();

            items["Ln"].Add("OBJSPEC");
            items["Ln"]["OBJSPEC"].Format = (SECsFormat)EquipmentModel.SecsItemFormats.objspec;
            items["Ln"]["OBJSPEC"].Value = objectSpec.ObjSpec;

            items["Ln"].Add("OBJTYPE");
            items["Ln"]["OBJTYPE"].Format = (SECsFormat)EquipmentModel.SecsItemFormats.objtype;
            items["Ln"]["OBJTYPE"].Value = objectSpec.ObjType;

            items["Ln"].AddList();

            for (int i = 0; i < objectSpec.Attributes.Count; i++)
            {
                OSAttribute attr = objectSpec.Attributes[i];

                items["Ln"]["Ln"].AddList();

                items["Ln"]["Ln"][i].Add("ATTRID");
                items["Ln"]["Ln"][i]["ATTRID"].Format = (SECsFormat)EquipmentModel.SecsItemFormats.attrid;
                items["Ln"]["Ln"][i]["ATTRID"].Value = attr.Id;

                items["Ln"]["Ln"][i].Add("ATTRDATA");
                items["Ln"]["Ln"][i]["ATTRDATA"].Format = attr.AttrDataFormat;

                // Same List rule as the other builders: List data must be a prebuilt SECsDataItem,
                // and here a wrong type's InvalidCastException reaches the caller as is.
                if (attr.AttrDataFormat != SECsFormat.List)
                    items["Ln"]["Ln"][i]["ATTRDATA"].Value = attr.Data;
                else
                {
                    items["Ln"]["Ln"][i]["ATTRDATA"] = (SECsDataItem)attr.Data;
                }
            }

            return newMessage;
        }

        /// <summary>
        /// Builds S14F11 as OBJSPEC followed by an attribute list, with no OBJTYPE item, so the
        /// outer list has two items instead of the three in the create request.
        /// </summary>
        public SECsMessage DeleteObjectRequest(DOR objectSpec)
        {
            SECsMessage newMessage = CreateMessage(true, 14, 11);
            newMessage.Name = "Delete Object Request (DOR)";

            SECsDataItem items = newMessage.DataItem;
            items.Value = objectSpec;

            items.AddList();

            items["Ln"].Add("OBJSPEC");
            items["Ln"]["OBJSPEC"].Format = (SECsFormat)EquipmentModel.SecsItemFormats.objspec;
            items["Ln"]["OBJSPEC"].Value = objectSpec.ObjSpec;

            items["Ln"].AddList();

            // For example, two attributes give ["Ln"]["Ln"][0] and ["Ln"]["Ln"][1], each ATTRID
            // then ATTRDATA. No attributes gives an empty list.
            for (int i = 0; i < objectSpec.Attributes.Count; i++)
            {
                OSAttribute attr = objectSpec.Attributes[i];

                items["Ln"]["Ln"].AddList();

                items["Ln"]["Ln"][i].Add("ATTRID");
                items["Ln"]["Ln"][i]["ATTRID"].Format = (SECsFormat)EquipmentModel.SecsItemFormats.attrid;
                items["Ln"]["Ln"][i]["ATTRID"].Value = attr.Id;

                items["Ln"]["Ln"][i].Add("ATTRDATA");
                items["Ln"]["Ln"][i]["ATTRDATA"].Format = attr.AttrDataFormat;

                if (attr.AttrDataFormat != SECsFormat.List)
                    items["Ln"]["Ln"][i]["ATTRDATA"].Value = attr.Data;
                else
                {
                    items["Ln"]["Ln"][i]["ATTRDATA"] = (SECsDataItem)attr.Data;
                }
            }

            return newMessage;
        }

        /// <summary>
        /// Builds S14F19 as a list of DATAID, OPID, OBJSPEC, SVCNAME and a list of SPNAME/SPVAL
        /// pairs, in that order.
        /// </summary>
        public SECsMessage GenericServiceRequest(GSR serviceData)
        {
            SECsMessage newMessage = CreateMessage(true, 14, 19);
            newMessage.Name = "Generic Service Request (GSR)";

            SECsDataItem items = newMessage.DataItem;
            items.Value = serviceData;

            items.AddList();

            items["Ln"].Add("DATAID");
            items["Ln"]["DATAID"].Format = (SECsFormat)EquipmentModel.SecsItemFormats.dataid;
            // DATAID comes from the base class's GetDataId rather than from serviceData, so the
            // caller cannot set it through the GSR object.
            items["Ln"]["DATAID"].Value = GetDataId();

            items["Ln"].Add("OPID");
            items["Ln"]["OPID"].Format = (SECsFormat)EquipmentModel.SecsItemFormats.opid;
            items["Ln"]["OPID"].Value = serviceData.OPID;

            items["Ln"].Add("OBJSPEC");
            items["Ln"]["OBJSPEC"].Format = (SECsFormat)EquipmentModel.SecsItemFormats.objspec;
            items["Ln"]["OBJSPEC"].Value = serviceData.ObjSpec;

            items["Ln"].Add("SVCNAME");
            // SVCNAME, and SPNAME below, are fixed to Ascii regardless of the equipment's
            // configured formats.
            items["Ln"]["SVCNAME"].Format = SECsFormat.Ascii;
            items["Ln"]["SVCNAME"].Value = serviceData.ServiceName;

            items["Ln"].AddList();

            for (int i = 0; i < serviceData.Parameters.Count; i++)
            {
                ServiceParameter servParam = serviceData.Parameters[i];

                items["Ln"]["Ln"].AddList();

                items["Ln"]["Ln"][i].Add("SPNAME");
                items["Ln"]["Ln"][i]["SPNAME"].Format = SECsFormat.Ascii;
                items["Ln"]["Ln"][i]["SPNAME"].Value = servParam.SPName;

                items["Ln"]["Ln"][i].Add("SPVAL");
                items["Ln"]["Ln"][i]["SPVAL"].Format = servParam.SPValFormat;

                // SPVAL follows the same rule as ATTRDATA: an SPValFormat of List requires SPVal
                // to be a prebuilt SECsDataItem, or the cast throws.
                if (servParam.SPValFormat != SECsFormat.List)
                    items["Ln"]["Ln"][i]["SPVAL"].Value = servParam.SPVal;
                else
                {
                    items["Ln"]["Ln"][i]["SPVAL"] = (SECsDataItem)servParam.SPVal;
                }
            }

            return newMessage;
        }
    }
}
