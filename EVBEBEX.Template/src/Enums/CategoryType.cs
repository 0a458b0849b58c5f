/*
 * Lists the category kinds, each with an XmlEnum name equal to its member name, so XmlSerializer
 * writes and reads exactly these strings.
 */
using System.Xml.Serialization;

namespace EVBEBEX.Template.Enums
{
    /// <summary>
    /// Values are implicit, 0 for None up to 16 for Information, so inserting a member shifts later
    /// numbers while the XML names stay the same.
    /// </summary>
    public enum CategoryType
    {
        [XmlEnum(Name = "None")] None,
        [XmlEnum(Name = "Disarmed")] Disarmed,
        [XmlEnum(Name = "OnlyDisarmed")] OnlyDisarmed,
        [XmlEnum(Name = "Armed")] Armed,
        [XmlEnum(Name = "OnlyArm")] OnlyArm,
        [XmlEnum(Name = "Alarm")] Alarm,
        [XmlEnum(Name = "AlarmReload")] AlarmReload,
        [XmlEnum(Name = "DefectVolt")] DefectVolt,
        [XmlEnum(Name = "DefectVoltReload")] DefectVoltReload,
        [XmlEnum(Name = "Defect")] Defect,
        [XmlEnum(Name = "DefectReolad")] DefectReolad,
        [XmlEnum(Name = "GuardCheckpoint")] GuardCheckpoint,
        [XmlEnum(Name = "Temperature")] Temperature,
        [XmlEnum(Name = "AccessControl")] AccessControl,
        [XmlEnum(Name = "Financial")] Financial,
        [XmlEnum(Name = "System")] System,
        [XmlEnum(Name = "Information")] Information
    }
}
