/*
 * Maps each EventType to the broader CategoryType it belongs to through one static switch that
 * keeps no state, so it can be called from anywhere and in any order.
 */
using EVBEBEX.Template.Enums;
using System.Runtime.CompilerServices;

namespace EVBEBEX.Template {
    public class TypeGrouper {
        /// <summary>
        /// Several event kinds fold into one category; for example Armed and MobileArm both return
        /// CategoryType.Armed, so callers that group by category treat them alike.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)] public static CategoryType GetGroup(EventType value) {
            switch (value) {
                case EventType.Armed:
                case EventType.MobileArm:
                    return CategoryType.Armed;
                case EventType.Disarmed:
                case EventType.MobileDisarm:
                    return CategoryType.Disarmed;
                case EventType.Alarm:
                case EventType.AlarmButton:
                case EventType.Fire:
                case EventType.WaterLeak:
                case EventType.GasLeak:
                case EventType.MobileAlarm:
                    return CategoryType.Alarm;
                // Reload events get their own categories apart from their base ones: AlarmReload
                // does not join Alarm, and the three voltage-defect reloads go to
                // DefectVoltReload, not DefectVolt.
                case EventType.AlarmReload:
                    return CategoryType.AlarmReload;
                case EventType.TempLow:
                case EventType.TempNormal:
                case EventType.TempHigh:
                    return CategoryType.Temperature;
                case EventType.Defect220:
                case EventType.DefectBattery:
                case EventType.DefectSensorBattery:
                    return CategoryType.DefectVolt;
                case EventType.Defect220Reload:
                case EventType.DefectBatteryReload:
                case EventType.DefectSensorBatteryReload:
                    return CategoryType.DefectVoltReload;
                case EventType.DefectOther:
                    return CategoryType.Defect;
                // DefectReload maps to DefectReolad, which is kept separate from both Defect and
                // DefectVoltReload.
                case EventType.DefectReload:
                    return CategoryType.DefectReolad;
                case EventType.GuardCheckpoint:
                    return CategoryType.GuardCheckpoint;
                case EventType.AccessControl:
                case EventType.PassageControl:
                    return CategoryType.AccessControl;
                case EventType.NeedPayment:
                case EventType.HaveDebt:
                case EventType.ReceivePayment:
                    return CategoryType.Financial;
                case EventType.Test:
                case EventType.Services:
                case EventType.ResetEvent:
                    return CategoryType.System;
                // Any EventType not listed above, including integer values cast to EventType that
                // are outside the enum, falls through to CategoryType.None instead of throwing.
                default:
                    return CategoryType.None;
            }
        }
    }
}
