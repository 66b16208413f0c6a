/*
 * Declares repeatable, assembly-level definitions of extra settings properties, using the key
 * prefix "Settings". There is no untyped constructor, so each definition is either typed, where
 * Selective is not allowed, or selective with a choice list from an enum or a static member.
 */
using Minolin.MicroService.ServiceModel.Classes;
using System;

namespace Minolin.MicroService.Device.Definitions
{
	[AttributeUsageAttribute(AttributeTargets.Assembly, Inherited = false, AllowMultiple = true)]
	public sealed class SettingsCustomPropertyAttribute : EntityCustomPropertyAttribute
	{
		public SettingsCustomPropertyAttribute(string name, DataType dataType, ushort categoryID = 0, Type? resource = null, params byte[] supportedDeviceTypes) : base(name, dataType, "Settings", categoryID, resource, supportedDeviceTypes) { }

		public SettingsCustomPropertyAttribute(string name, Type constraintContainer, string constraintMemberName, ushort categoryID, Type? resource, params byte[] supportedDeviceTypes)
			: base(name, constraintContainer, constraintMemberName, "Settings", categoryID, resource, supportedDeviceTypes)
		{ }
	}
}
