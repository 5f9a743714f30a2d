/*
 * Exception types for the application layer, each deriving from SECsApplicationException so that
 * one catch of that type covers all of them; the three license types share LicenseException as a
 * middle base. Each class repeats the same set of constructors: a message form, a
 * message-plus-inner form that keeps the cause, and a protected SerializationInfo form. The
 * [Serializable] attribute needs that last form so formatter serialization can rebuild the object.
 * Some types build their message from their arguments or use a fixed text instead of taking one.
 */
using System;
using System.Runtime.Serialization;

namespace Torrozo.Semi.Application.Exceptions
{
    /// <summary>
    /// Common base of the exceptions thrown by the application layer.
    /// </summary>
    [Serializable]
    public class SECsApplicationException : ApplicationException
    {
        public SECsApplicationException(string message) : base(message) { }
        /// <summary>
        /// The inner exception is passed on to the base, so InnerException keeps the original cause
        /// for whoever catches this.
        /// </summary>
        public SECsApplicationException(string message, Exception inner) : base(message, inner) { }
        /// <summary>
        /// The runtime calls this when a serialized exception is read back; each derived class
        /// chains its own protected constructor to this one.
        /// </summary>
        protected SECsApplicationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class EmptyListException : SECsApplicationException
    {
        public EmptyListException(string message) : base(message) { }
        public EmptyListException(string message, Exception inner) : base(message, inner) { }
        protected EmptyListException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class EventNotDefinedException : SECsApplicationException
    {
        public EventNotDefinedException(string message) : base(message) { }
        public EventNotDefinedException(string message, Exception inner) : base(message, inner) { }
        protected EventNotDefinedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class AlarmNotDefinedException : SECsApplicationException
    {
        public AlarmNotDefinedException(string message) : base(message) { }
        public AlarmNotDefinedException(string message, Exception inner) : base(message, inner) { }
        protected AlarmNotDefinedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class CommandNotDefinedException : SECsApplicationException
    {
        public CommandNotDefinedException(string message) : base(message) { }
        public CommandNotDefinedException(string message, Exception inner) : base(message, inner) { }
        protected CommandNotDefinedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class ItemNotDefinedException : SECsApplicationException
    {
        /// <summary>
        /// The message is built from both arguments: kind "Event" and name "LotStart" give "Event
        /// 'LotStart' is not defined in the tool model". A call with a bare null as the second
        /// argument matches both two-argument constructors and does not compile unless the null is
        /// cast.
        /// </summary>
        public ItemNotDefinedException(string kind, string name) : base(kind + " '" + name + "' is not defined in the tool model") { }
        /// <summary>
        /// Here the first argument is the whole message, not a kind, so nothing is added to it.
        /// </summary>
        public ItemNotDefinedException(string message, Exception inner) : base(message, inner) { }
        protected ItemNotDefinedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class WaferMappingException : SECsApplicationException
    {
        public WaferMappingException(string message) : base(message) { }
        public WaferMappingException(string message, Exception inner) : base(message, inner) { }
        protected WaferMappingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class InitializationException : SECsApplicationException
    {
        public InitializationException(string message) : base(message) { }
        public InitializationException(string message, Exception inner) : base(message, inner) { }
        protected InitializationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class ProcessProgramPathNotSetException : SECsApplicationException
    {
        /// <summary>
        /// The parameterless form supplies a fixed message; the other forms take caller text
        /// instead.
        /// </summary>
        public ProcessProgramPathNotSetException() : base("The process program path is not set") { }
        public ProcessProgramPathNotSetException(string message) : base(message) { }
        public ProcessProgramPathNotSetException(string message, Exception inner) : base(message, inner) { }
        protected ProcessProgramPathNotSetException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class LicenseException : SECsApplicationException
    {
        public LicenseException(string message) : base(message) { }
        public LicenseException(string message, Exception inner) : base(message, inner) { }
        protected LicenseException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// Deriving from LicenseException lets one catch of LicenseException handle both the invalid
    /// and the expired case.
    /// </summary>
    [Serializable]
    public class InvalidLicenseException : LicenseException
    {
        /// <summary>
        /// The argument is a path appended to a fixed prefix, e.g. "lic.xml" gives "Invalid
        /// license: lic.xml"; the (string, Exception) overload takes a whole message instead.
        /// </summary>
        public InvalidLicenseException(string licensePath) : base("Invalid license: " + licensePath) { }
        public InvalidLicenseException(string message, Exception inner) : base(message, inner) { }
        protected InvalidLicenseException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class LicenseExpiresException : LicenseException
    {
        /// <summary>
        /// Fixed text for the parameterless form; the string form replaces it with caller text.
        /// </summary>
        public LicenseExpiresException() : base("The license has expired; restart the instance") { }
        public LicenseExpiresException(string message) : base(message) { }
        public LicenseExpiresException(string message, Exception inner) : base(message, inner) { }
        protected LicenseExpiresException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
