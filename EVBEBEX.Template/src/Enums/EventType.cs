using System.Xml.Serialization;

namespace EVBEBEX.Template.Enums
{
    /// <summary>
    /// Перечисление, определяющее типы событий.
    /// </summary>
    public enum EventType
    {
        /// <summary>
        /// Нет данных
        /// </summary>
        [XmlEnum(Name = "None")] None,
        /// <summary>
        /// Отключение
        /// </summary>
        [XmlEnum(Name = "Disarmed")] Disarmed,
        /// <summary>
        /// Включение
        /// </summary>
        [XmlEnum(Name = "Armed")] Armed,
        /// <summary>
        /// Тревога
        /// </summary>
        [XmlEnum(Name = "Alarm")] Alarm,
        /// <summary>
        /// Паническая кнопка
        /// </summary>
        [XmlEnum(Name = "AlarmButton")] AlarmButton,
        /// <summary>
        /// Медицинская помощь
        /// </summary>
        [XmlEnum(Name = "AlarmMedic")] AlarmMedic,
        /// <summary>
        /// Пожар
        /// </summary>
        [XmlEnum(Name = "Fire")] Fire,
        /// <summary>
        /// Утечка воды
        /// </summary>
        [XmlEnum(Name = "WaterLeak")] WaterLeak,
        /// <summary>
        /// Утечка газа
        /// </summary>
        [XmlEnum(Name = "GasLeak")] GasLeak,
        /// <summary>
        /// Завершение тревоги
        /// </summary>
        [XmlEnum(Name = "AlarmReload")] AlarmReload,
        /// <summary>
        /// Ставить на охрану
        /// </summary>
        [XmlEnum(Name = "MobileArm")] MobileArm,
        /// <summary>
        /// Снять с охраны
        /// </summary>
        [XmlEnum(Name = "MobileDisarm")] MobileDisarm,
        /// <summary>
        /// Тревога
        /// </summary>
        [XmlEnum(Name = "MobileAlarm")] MobileAlarm,
        /// <summary>
        /// Низкая температура
        /// </summary>
        [XmlEnum(Name = "TempLow")] TempLow,
        /// <summary>
        /// Норма температуры
        /// </summary>
        [XmlEnum(Name = "TempNormal")] TempNormal,
        /// <summary>
        /// Высокая температура
        /// </summary>
        [XmlEnum(Name = "TempHigh")] TempHigh,
        /// <summary>
        /// Неисправность 220В
        /// </summary>
        [XmlEnum(Name = "Defect220")] Defect220,
        /// <summary>
        /// Завершение Неисправность 220В
        /// </summary>
        [XmlEnum(Name = "Defect220Reload")] Defect220Reload,
        /// <summary>
        /// Неисправность батарей
        /// </summary>
        [XmlEnum(Name = "DefectBattery")] DefectBattery,
        /// <summary>
        /// Завершение Неисправность батарей
        /// </summary>
        [XmlEnum(Name = "DefectBatteryReload")] DefectBatteryReload,
        /// <summary>
        /// Неисправность батарей датчиков
        /// </summary>
        [XmlEnum(Name = "DefectSensorBattery")] DefectSensorBattery,
        /// <summary>
        /// Завершение Неисправность батарей датчиков
        /// </summary>
        [XmlEnum(Name = "DefectSensorBatteryReload")] DefectSensorBatteryReload,
        /// <summary>
        /// Неисправность прочие
        /// </summary>
        [XmlEnum(Name = "DefectOther")] DefectOther,
        /// <summary>
        /// Завершение Неисправность прочие
        /// </summary>
        [XmlEnum(Name = "DefectReload")] DefectReload,
        /// <summary>
        /// Состояние объекта под охраной
        /// </summary>
        [XmlEnum(Name = "GuardCheckpoint")] GuardCheckpoint,
        /// <summary>
        /// Тестирование
        /// </summary>
        [XmlEnum(Name = "Test")] Test,
        /// <summary>
        /// Доступ
        /// </summary>
        [XmlEnum(Name = "AccessControl")] AccessControl,
        /// <summary>
        /// Проход
        /// </summary>
        [XmlEnum(Name = "PassageControl")] PassageControl,
        /// <summary>
        /// Обслуживание
        /// </summary>
        [XmlEnum(Name = "Services")] Services,
        /// <summary>
        /// Сброс и возврат объекта
        /// </summary>
        [XmlEnum(Name = "ResetEvent")] ResetEvent,
        /// <summary>
        /// Требуется оплата
        /// </summary>
        [XmlEnum(Name = "NeedPayment")] NeedPayment,
        /// <summary>
        /// Есть просроченый должник
        /// </summary>
        [XmlEnum(Name = "HaveDebt")] HaveDebt,
        /// <summary>
        /// Оплата получена
        /// </summary>
        [XmlEnum(Name = "ReceivePayment")] ReceivePayment
    }
}
