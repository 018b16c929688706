/*
 * Holds error details as a plain data object whose properties each carry a DataMember name equal
 * to the property name. It can be built empty and filled through the setters, or built in one call
 * with any subset of fields passed as named arguments.
 */
using System.Runtime.Serialization;

namespace IXVEVO.ProfileService.Models
{
    public class Fault
    {
        public Fault()
        { 
        }

        /// <summary>
        /// Every parameter defaults to null, so new Fault(origin: "x", errorCategory: 2) sets two
        /// properties and leaves the other five null.
        /// </summary>
        public Fault(
        string origin = null, 
        string returnCode = null, 
        int? errorCategory = null, 
        string debugStatusText = null, 
        string statusText = null, 
        string debugMessage = null, 
        string debugStackTrace = null) 
        {
            this.Origin = origin;
            this.ReturnCode = returnCode;
            this.ErrorCategory = errorCategory;
            this.DebugStatusText = debugStatusText;
            this.StatusText = statusText;
            this.DebugMessage = debugMessage;
            this.DebugStackTrace = debugStackTrace;
        } 

        [DataMember(Name = "Origin")]
        public string Origin { get; set; }

        [DataMember(Name = "ReturnCode")]
        public string ReturnCode { get; set; }

        /// <summary>
        /// Nullable, so an unset category stays null instead of becoming 0.
        /// </summary>
        [DataMember(Name = "ErrorCategory")]
        public int? ErrorCategory { get; set; }

        [DataMember(Name = "DebugStatusText")]
        public string DebugStatusText { get; set; }

        [DataMember(Name = "StatusText")]
        public string StatusText { get; set; }

        [DataMember(Name = "DebugMessage")]
        public string DebugMessage { get; set; }

        [DataMember(Name = "DebugStackTrace")]
        public string DebugStackTrace { get; set; }
    }
}
