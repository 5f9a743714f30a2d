/*
 * Argument types and delegates for the compiler's events, which carry connection states and
 * received messages, errors with their kind and transaction, and single log lines to subscribers.
 */
using System;
using Torrozo.Semi.Common;
using Torrozo.Semi.Compiler.Common;

namespace Torrozo.Semi.Compiler
{
   public delegate void SECsManagerEventHandler(object sender, SECsManagerEventArgs e);
   public delegate void SECsErrorEventHandler(object sender, SECsErrorEventArgs e);
   public delegate void SECsLoggerEventHandler(object sender, SECsLoggerEventArgs e);

   /// <summary>
   /// Connection state ("Connected", "Disconnected", "PortOpen", "PortClosed", "SocketDisposed")
   /// or a received message ("S{s}F{f}" with its raw frame and transaction).
   /// </summary>
   public class SECsManagerEventArgs : EventArgs
   {
      /// <summary>
      /// Set only by the constructor.
      /// </summary>
      private string eventName;
      private RawMessage rawMessage;
      /// <summary>
      /// RawMessage and Transaction stay null until a caller sets them, as for a plain state event.
      /// </summary>
      private SECsTransaction transaction;

      public SECsManagerEventArgs(string eventName)
      {
         this.eventName = eventName;
      }

      public string EventName
      {
         get { return eventName; }
      }

      public RawMessage RawMessage
      {
         get { return rawMessage; }
         set { rawMessage = value; }
      }

      public SECsTransaction Transaction
      {
         get { return transaction; }
         set { transaction = value; }
      }
   }

   /// <summary>
   /// An error; Source names its kind ("TransactionTimeOut", "IllegalData", "UnrecognizedDeviceId"),
   /// TransactionId is 0 when not given.
   /// </summary>
   public class SECsErrorEventArgs : EventArgs
   {
      private string message;
      private string source;
      private int transactionId;
      private byte[] rawHeader;

      /// <summary>
      /// Leaves Source null and TransactionId 0.
      /// </summary>
      public SECsErrorEventArgs(string message)
      {
         this.message = message;
      }

      public SECsErrorEventArgs(string message, string source, int transactionId)
      {
         this.message = message;
         this.source = source;
         this.transactionId = transactionId;
      }

      public string Message
      {
         get { return message; }
      }

      public string Source
      {
         get { return source; }
         set { source = value; }
      }

      public int TransactionId
      {
         get { return transactionId; }
      }

      /// <summary>
      /// Null unless a caller sets it.
      /// </summary>
      public byte[] RawHeader
      {
         get { return rawHeader; }
         set { rawHeader = value; }
      }
   }

   /// <summary>
   /// One line written to the SML log.
   /// </summary>
   public class SECsLoggerEventArgs : EventArgs
   {
      /// <summary>
      /// The text of the log line, fixed at construction.
      /// </summary>
      private string data;

      public SECsLoggerEventArgs(string data)
      {
         this.data = data;
      }

      public string Data
      {
         get { return data; }
      }
   }
}
