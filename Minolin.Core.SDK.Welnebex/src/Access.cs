namespace Minolin.Core.SDK.Welnebex
{
    /// <summary>
    /// ==> کلاس قبضه
    /// </summary>
    public class Access
    {
        /// <summary>
        /// ==> زمان تاخیر در باز کردن درب
        /// </summary>
        public int OpenDoorDelay { get; set; }

        /// <summary>
        /// ==> حالت سنسور درب
        /// </summary>
        public DoorSensorState DoorSensor { get; set; }

        /// <summary>
        /// ==> زمان خروج آلارم
        /// </summary>
        public byte AlarmDelay { get; set; }

        /// <summary>
        /// ==> حالت دگمه فشار خطر
        /// </summary>
        public ThreatState Threat { get; set; }

        /// <summary>
        /// ==> حالت ورودی های آلارم
        /// </summary>
        public InputAlarmState InputAlarm { get; set; }

        /// <summary>
        /// ==> نوع برگشت برگشت به عقب
        /// </summary>
        public AntipassbackState Antipassback { get; set; }

        /// <summary>
        /// ==> حالت اینتر لاک
        /// </summary>
        public bool InterLock { get; set; }

        /// <summary>
        /// ==> تعداد بازشدن درب به صورت چند نوبتی
        /// </summary>
        public byte MultiOpen { get; set; }
         
        /// <summary>
        /// ==> تعداد دفعات تلاش ناموفق ورود
        /// </summary>
        public int TryAlarm { get; set; }

        /// <summary>
        /// ==> حالت تشخیص دستکاری
        /// </summary>
        public bool Tamper { get; set; }

        /// <summary>
        /// ==> فرمت خروجی ویگند
        /// </summary>
        public int WeigandFormat { get; set; }

        /// <summary>
        /// ==> مقادیر خروجی ویگند
        /// </summary>
        public int WeigandOutput { get; set; }

        /// <summary>
        /// ==> به صورت پیش فرض تاثیر گذاشته شود
        /// </summary>
        public bool CardOutput { get; set; }

        /// <summary>
        /// ==> مجموعه برنامه زمانی هفتگی
        /// </summary>
        public AccessWeeks AccessWeeks { get; set; }
        /// <summary>
        /// ==> مجموعه برنامه زمانی موضوعی
        /// </summary>
        public AccessDays AccessDays { get; set; }
        /// <summary>
        /// ==> مجموعه برنامه های زمانی گروهی
        /// </summary>
        public AccessGroups AccessGroups { get; set; }
    }
}
