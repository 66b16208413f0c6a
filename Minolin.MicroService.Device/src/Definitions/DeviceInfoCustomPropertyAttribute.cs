/*
 * Declares repeatable, assembly-level definitions of extra device information properties, using
 * the key prefix "Device". It offers only an untyped form and a selective form.
 */
using Minolin.MicroService.ServiceModel.Classes;
using System;

namespace Minolin.MicroService.Device.Definitions
{
	[AttributeUsageAttribute(AttributeTargets.Assembly, Inherited = false, AllowMultiple = true)]
	public sealed class DeviceInfoCustomPropertyAttribute : EntityCustomPropertyAttribute
	{
		/// <summary>
		/// DataType stays None here, and no device types can be given.
		/// </summary>
		public DeviceInfoCustomPropertyAttribute(string name, ushort categoryID, Type? resource) : base(name, "Device", categoryID, resource) { }

		public DeviceInfoCustomPropertyAttribute(string name, Type constraintContainer, string constraintMemberName, ushort categoryID, Type? resource, params byte[] supportedDeviceTypes)
			: base(name, constraintContainer, constraintMemberName, "Device", categoryID, resource, supportedDeviceTypes)
		{ }
	}
}
