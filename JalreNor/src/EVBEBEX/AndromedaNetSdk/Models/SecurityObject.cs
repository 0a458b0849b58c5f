/*
 * Holds one record as a plain mutable data carrier with no logic: every property is a public
 * auto-property and nothing is checked or computed.
 */
using System;

namespace EVBEBEX.AndromedaNetSdk.Models
{
    using System;

    public class SecurityObject
    {
        public string Id { get; set; }
        /// <summary>
        /// Because these value types are nullable, a missing number, flag or date stays null
        /// instead of reading as 0, false or DateTime.MinValue.
        /// </summary>
        public int? AccountNumber { get; set; }
        public string Name { get; set; }
        public string Address { get; set; }
        public string Phone1 { get; set; }
        public string Phone2 { get; set; }
        public string TypeName { get; set; }
        public bool? IsFire { get; set; }
        public bool? IsArm { get; set; }
        public bool? IsPanic { get; set; }
        public string DeviceTypeName { get; set; }
        public bool? Disabled { get; set; }
        public int? DisableReason { get; set; }
        public DateTime? DisableDate { get; set; }
        public bool? AutoEnable { get; set; }
        public DateTime? AutoEnableDate { get; set; }
        public int? ControlTime { get; set; }
        public string CustomersComment { get; set; }
        public string CommentForOperator { get; set; }
        public string CommentForGuard { get; set; }


        /// <summary>
        /// The parameterless constructor lets callers create an instance and then set only the
        /// properties they have.
        /// </summary>
        public SecurityObject() { }
    }
}
