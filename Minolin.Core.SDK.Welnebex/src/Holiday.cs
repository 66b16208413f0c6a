using System;

namespace Minolin.Core.SDK.Welnebex
{
    /// <summary>
    /// ==> کلاس روز تعطیل
    /// <para></para>
    /// کلاس روز های تعطیل
    /// </summary>
    public class Holiday
    {
        /// <summary>
        /// ==> نام روز تعطیل
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// ==> تاریخ شروع
        /// </summary>
        public DateTime StartDay { get; set; }
        /// <summary>
        /// ==> تاریخ پایان
        /// </summary>
        public DateTime EndDay { get; set; }
        /// <summary>
        /// ==> روابط زمان بندی برای روز تعطیل
        /// </summary>
        public AccessDay Day { get; set; }
    }
}
