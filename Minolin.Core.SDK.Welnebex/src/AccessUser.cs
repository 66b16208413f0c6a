using System;

namespace Minolin.Core.SDK.Welnebex
{
    /// <summary>
    /// ==> کلاس دسترسی کاربر
    /// </summary>
    public class AccessUser
    {
        /// <summary>
        /// ==> گیرنده و سازنده شماره شناسایی کاربر
        /// </summary>
        public long UserID { get; set; }

        /// <summary>
        /// ==> زمان بندی دسترسی متعلق به کاربر برای ناحیه 1
        /// </summary>
        public AccessWeek WeekZoneOne { get; set; }
        /// <summary>
        /// ==> زمان بندی دسترسی متعلق به کاربر برای ناحیه 2
        /// </summary>
        public AccessWeek WeekZoneTwo { get; set; }
        /// <summary>
        /// ==> زمان بندی دسترسی متعلق به کاربر برای ناحیه 3
        /// </summary>
        public AccessWeek WeekZoneThree { get; set; }
        /// <summary>
        /// ==> زمان بندی دسترسی متعلق به کاربر برای ناحیه 4
        /// </summary>
        public AccessWeek WeekZoneFour { get; set; }

        /// <summary>
        /// ==> گروه دسترسی کاربر
        /// </summary>
        public AccessGroupID Group { get; set; }

        /// <summary>
        /// ==> تاریخ اعتبار شروع
        /// </summary>
        public DateTime Start { get; set; }

        /// <summary>
        /// ==> تاریخ اعتبار پایان
        /// </summary>
        public DateTime End { get; set; }
    }
}
