/*
 * Declares repeatable, assembly-level definitions of extra attendee properties. Each constructor
 * forwards to the base class with the prefix "Attendee", so a property named "Badge" gets the
 * description key "Attendee_Badge".
 */
using Minolin.MicroService.ServiceModel.Classes;
using System;

namespace Minolin.MicroService.Device.Definitions
{
	[AttributeUsageAttribute(AttributeTargets.Assembly, Inherited = false, AllowMultiple = true)]
	public sealed class AttendeeCustomPropertyAttribute : EntityCustomPropertyAttribute
	{
		public AttendeeCustomPropertyAttribute(string name, DataType dataType, ushort categoryID = 0, Type? resource = null, params byte[] supportedDeviceTypes) : base(name, dataType, "Attendee", categoryID, resource, supportedDeviceTypes) { }

		/// <summary>
		/// Goes through the base constructor that validates DataType, where None passes because
		/// only Selective or undefined values are rejected. With no device types given,
		/// SupportedDeviceTypes stays null.
		/// </summary>
		public AttendeeCustomPropertyAttribute(string name) : base(name, DataType.None, "Attendee", 0, null) { }
		public AttendeeCustomPropertyAttribute(string name, Type constraintContainer, string constraintMemberName, ushort categoryID, Type? resource, params byte[] supportedDeviceTypes)
			: base(name, constraintContainer, constraintMemberName, "Attendee", categoryID, resource, supportedDeviceTypes)
		{ }
	}
}
