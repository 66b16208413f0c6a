/*
 * Pairs a property constraint's numeric ID with its name.
 */
namespace Minolin.MicroService.Device.Models;

public class PropertyConstraintModel
{
	public int ID { get; set; }
	public string Name { get; set; }
}
