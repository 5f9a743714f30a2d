/*
 * Holds the settings for an HSMS connection: local and remote IP addresses and TCP ports, plus
 * timer values. SECsFactory casts its settings object to this type for an HSMS port and passes it
 * to HSMSServer. The timers start with the defaults below and can be overwritten through the
 * properties.
 */
using System;

 
 
namespace Torrozo.Semi.Compiler.Protocols {
   public class SECsHSMS 
   {
      int _T3=45;           // Reply time out
      int _T5=10;           //Connect Separation Timeout
      int _T6=5;           //Control Transaction Timeout
      int _T7=10;			//Not Selected Timeout
      int _T8=5;           //Network Intercharacter Timeout
      int _LinkTest=60;    //Link test time interval

       
      /// <summary>
      /// The address and port fields have no defaults: the strings start null and the ports start
      /// at 0 until they are set.
      /// </summary>
      private String _ipAddressLocal;
      private String _ipAddressRemote;
      private int _tcpPortLocal;
      private int _tcpPortRemote;

      public String IPAddressLocal   {
         get { return _ipAddressLocal; }
         set { _ipAddressLocal=value; }
      }

      public String IPAddressRemote {
         get { return _ipAddressRemote; }
         set { _ipAddressRemote=value; }
      }

      public int TCPPortLocal {
         get { return _tcpPortLocal; }
         set { _tcpPortLocal=value; }
      }

      public int TCPPortRemote {
         get { return _tcpPortRemote; }
         set { _tcpPortRemote=value; }
      }

       /// <summary>
       /// None of the timer setters check their value, so zero or negative values are stored as
       /// given.
       /// </summary>
       public int  HSMST3
       {
            get { return _T3; } 
            set { _T3=value; }
       }
       public int  HSMST5
       {
           get { return _T5; }
           set { _T5=value; }
       }
       public int  HSMST6
       {
           get { return _T6; }
           set { _T6=value; }
       }
       public int  HSMST7
       {
           get { return _T7; }
           set { _T7=value; }
       }
       public int  HSMST8
       {
           get { return _T8; }
           set { _T8=value; }
       }
       public int  LinkTest
       {
            get { return _LinkTest; }
            set { _LinkTest=value; }
       }
   }
}
