/*
 * Holds three independent counts of succeeded, duplicate and failed items.
 */
namespace Minolin.MicroService.Device.Definitions
{
	public class TransferResult
	{
		public int SuccessCount { get; set; }
		public int DuplicateCount { get; set; }
		public int FailureCount { get; set; }
	}
}
