using System;
using System.Linq;

namespace Minolin.Core.SDK.Welnebex
{
    /// <summary>
    /// ==> کلاس روز های تعطیل
    /// <para></para>
    /// کانتینر روز های تعطیل
    /// </summary>
    public class Holidays
    {
        Holiday[] prvHolidays;

        /// <summary>
        /// ==> گیرنده ماکزیمم تعداد تعطیلی های تعریف شده
        /// </summary>
        public ushort MaxDay { get { return 30; } }
        /// <summary>
        /// ==> گیرنده تعداد روز های تعطیل در قبضه
        /// </summary>
        public ushort CountDay { get { return prvCount; } }

        /// <summary>
        /// ==> گیرنده نمایه تعطیلی ها
        /// </summary>
        /// <param name="Index">شماره تعطیلی</param>
        public Holiday this[ushort Index]
        {
            get
            {
                if (prvHolidays == null)
                {
                    // Allocated on first use by either the indexer or Add, sized to MaxDay of 30.
                    prvHolidays = new Holiday[MaxDay];
                }
                if (Index < prvCount)
                {
                    return prvHolidays[Index];
                }
                return null;
            }
        }

        /// <summary>
        /// ==> پیشوند افزودن یک تعطیلی به قبضه
        /// </summary>
        /// <param name="holiday">تعطیلی که باید به قبضه اضافه شود</param>
        /// <returns>وضعیت.<br></br>۰ = اضافه شد.<br></br>۱ = تعطیلی جاهدی برای اضافه نماند.<br></br>۲ = تاریخ تعطیلی تکراری می باشد</returns>
        public int Add(Holiday holiday)
        {
            if (prvHolidays == null)
            {
                prvHolidays = new Holiday[MaxDay];
            }
            if (prvCount < MaxDay)
            {
                // The overlap test is inclusive: a stored 1–3 and a new 3–5 share day 3, so Add
                // returns 2. The null filter skips slots not yet filled.
                if (!prvHolidays.Where(n => n != null).Any(n => n.StartDay <= holiday.EndDay &&
                holiday.StartDay <= n.EndDay))
                {
                    // Slots fill in order, so every index below prvCount holds a holiday, and the
                    // indexer returns null at or above it.
                    prvHolidays[prvCount] = holiday;
                    prvCount++;
                    return 0;
                }
                else
                {
                    return 2;
                }
            }
            else
                return 1;
        }

        ushort prvCount = 0;
    }
}
