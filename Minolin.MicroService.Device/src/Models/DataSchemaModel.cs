/*
 * Describes one data property's schema: name, description, tip, data type, whether it takes data
 * entry, optional category and constraints.
 */
using Minolin.MicroService.Device.Definitions;

namespace Minolin.MicroService.Device.Models
{
	public class DataSchemaModel
	{
		public string Name { get; set; }
		public string Description { get; set; }
		public string Tip { get; set; }
		public bool IsDataEntry { get; set; }
		public DataType DataType { get; set; }
		public ushort? CategoryID { get; set; }
		public List<PropertyConstraintModel> Constraints { get; set; }
	}
}
