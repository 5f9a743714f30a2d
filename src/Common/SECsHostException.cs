/*
 * Exception type built on ApplicationException, whose constructors pass any message and inner
 * exception straight to the base.
 */
using System;
using System.Runtime.InteropServices;

namespace Torrozo.Semi.Common
{
    /// <summary>
    /// Hides this type from COM clients of the assembly.
    /// </summary>
    [ComVisible(false)]
    public class SECsHostException : ApplicationException
    {
        public SECsHostException()
        {}

        public SECsHostException(string msg) : base(msg)
        {}

        public SECsHostException(string msg, Exception inner) : base(msg, inner)
        {}
    }
}
