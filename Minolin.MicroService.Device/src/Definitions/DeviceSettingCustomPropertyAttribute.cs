/*
 * Declares repeatable, assembly-level definitions of extra device setting properties, using the
 * key prefix "DeviceSetting". The untyped, typed and selective constructor forms all go to the
 * matching base constructor, so a setting's validation and localization behave the same as for the
 * other entity kinds.
 */
using Minolin.MicroService.ServiceModel.Classes;
using System;

namespace Minolin.MicroService.Device.Definitions
{
	[AttributeUsageAttribute(AttributeTargets.Assembly, Inherited = false, AllowMultiple = true)]
	public sealed class DeviceSettingCustomPropertyAttribute : EntityCustomPropertyAttribute
	{
		public DeviceSettingCustomPropertyAttribute(string name, ushort categoryID, Type? resource) : base(name, "DeviceSetting", categoryID, resource) { }

		/// <summary>
		/// DataType must not be Selective here; use the constraint overload for choice lists.
		/// </summary>
		public DeviceSettingCustomPropertyAttribute(string name, DataType dataType, ushort categoryID = 0, Type? resource = null, params byte[] supportedDeviceTypes) : base(name, dataType, "DeviceSetting", categoryID, resource, supportedDeviceTypes) { }

		public DeviceSettingCustomPropertyAttribute(string name, Type constraintContainer, string constraintMemberName, ushort categoryID, Type? resource, params byte[] supportedDeviceTypes)
			: base(name, constraintContainer, constraintMemberName, "DeviceSetting", categoryID, resource, supportedDeviceTypes)
		{ }
	}
}
