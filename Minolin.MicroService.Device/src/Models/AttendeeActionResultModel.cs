/*
 * Carries a personnel code and a message as the result of an attendee action.
 */
namespace Minolin.MicroService.Device.Models
{
    public class AttendeeActionResultModel
    {
        public long PersonelCode { get; set; }
        public string Message { get; set; }
    }
}
