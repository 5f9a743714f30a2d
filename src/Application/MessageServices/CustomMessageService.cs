/*
 * Builds SECS messages for any stream and function the caller chooses, exposed to COM through
 * ICOMCustomMessageService. Both overloads pass their arguments to the base class CreateMessage in
 * its needReply, stream, function order, and the second then sets the caller's item as the body.
 */
#region

using System;
using System.Runtime.InteropServices;
using Torrozo.Semi.Common;
using Torrozo.Semi.Common.ToolModel;
using Equipment = Torrozo.Semi.Common.ToolModel.Equipment;

#endregion

namespace Torrozo.Semi.Application.MessageServices
{
    [Guid("7BEB25FF-D3C6-48f7-A272-C038C9419EB5")]
    [ClassInterface(ClassInterfaceType.None)] 
    [Serializable]
    public class CustomMessageService : MessageBase, ICOMCustomMessageService
    {
        //! Methods

        #region Constructors

        public CustomMessageService(Equipment equipmentModel) : base(equipmentModel)
        {
        }

        #endregion

        #region Public methods

        public SECsMessage CreateMessage(int stream, int function, bool needReply)
        {
            return CreateMessage(needReply, stream, function);
        }

        public SECsMessage CreateMessage(int stream, int function, bool needReply, SECsDataItem requestedData)
        {
            var message = CreateMessage(needReply, stream, function);
            // The item becomes the body as given; nothing is added to it or reformatted here.
            message.DataItem = requestedData;

            return message;
        }

        #endregion
    }
}
