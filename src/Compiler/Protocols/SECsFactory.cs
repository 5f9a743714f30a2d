/*
 * Builds the server object for a SECS link from a port type, a connection mode and a settings
 * object, and hands it out through GetServer. Only the HSMS case creates a server, so an RS232
 * factory keeps a null field and GetServer then throws.
 */
using Torrozo.Semi.Common;
using Torrozo.Semi.Compiler.Common;


namespace Torrozo.Semi.Compiler.Protocols {
	public class SECsFactory	{
		private Torrozo.Semi.Compiler.Common.ISECsServer _secsServer;

		public SECsFactory(SECsPortType _secsPortType, SECsConnectionMode _secsMode, object _connectionProperties, Torrozo.Semi.Common.SECsLogger logger) {
			switch (_secsPortType) {
			case SECsPortType.RS232:
				break;

			case SECsPortType.HSMS:
				// The settings object must be a SECsHSMS here; any other type makes this cast
				// throw InvalidCastException.
				SECsHSMS _hsmsProperties = (SECsHSMS)_connectionProperties;
				this._secsServer = new HSMSServer(_secsMode, _hsmsProperties, logger);
				break;

			default:
				throw new System.ApplicationException("This Port is not supported by SECsServer, use only HSMS/RS232");
			}
		}

		public Torrozo.Semi.Compiler.Common.ISECsServer GetServer() {
			// Guards the RS232 path, where the constructor breaks without creating a server.
			if(this._secsServer == null)
				throw new System.ApplicationException("Unable to get Server");

			return this._secsServer;
		}
	}
}
