/*
 * An access or log record implementing ITraffic. The parameterless constructor stamps the current
 * local time, while the full constructor casts the device's numeric mode straight to
 * IdentificationMode.
 */
using System;

namespace Minolin.Core.SDK.Welnebex
{

    class Traffic : ITraffic
    {
        public Traffic()
        {
            Device = null;
            UserID = 0;
            Date = DateTime.Now;
            Mode = IdentificationMode.FaceAndPasswordOrCard;
            InOut = 0;
            Event = 0;
            MaxCount = 0;
            Count = 0;
            Image = null;
            Message= null;
        }
        /// <summary>
        /// The mode integer is cast without a check, so a number with no matching
        /// IdentificationMode member is kept as that raw value. Access and Mark are set by neither
        /// constructor and start false.
        /// </summary>
        public Traffic(IDevice device, long userID, DateTime date, int mode, int inOut, int @event, byte[]? image, int maxCount, int count)
        {
            Device = device;
            UserID = userID;
            Date = date;
            Mode = (IdentificationMode)mode;
            InOut = inOut;
            Event = @event;
            MaxCount = maxCount;
            Count = count;
            Image = image;
            Message = null;
        }
        public IDevice? Device { get; set; }
        public long UserID { get; set; }
        public DateTime Date { get; set; }
        public IdentificationMode Mode { get; set; }
        public int InOut { get; set; }
        public int Event { get; set; }
        public int MaxCount { get; set; }
        public int Count { get; set; }
        public byte[]? Image { get; set; }
        public string? Message { get; set; }
        public bool Access { get; set; }
        public bool Mark { get;set; }
        
    }
}
