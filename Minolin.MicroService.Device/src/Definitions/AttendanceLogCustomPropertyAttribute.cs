/*
 * Declares assembly-level definitions of extra attendance log properties, and an assembly may
 * carry many of them. Each constructor passes the fixed prefix "AttendanceLog" to the base class,
 * which builds the localization keys for Description and Tip from it.
 */
using Minolin.MicroService.ServiceModel.Classes;
using System;

namespace Minolin.MicroService.Device.Definitions
{
	[AttributeUsageAttribute(AttributeTargets.Assembly, Inherited = false, AllowMultiple = true)]
	public sealed class AttendanceLogCustomPropertyAttribute : EntityCustomPropertyAttribute
	{

		public AttendanceLogCustomPropertyAttribute(string name, DataType dataType, ushort categoryID = 0, Type? resource = null, params byte[] supportedDeviceTypes) : base(name, dataType, "AttendanceLog", categoryID, resource, supportedDeviceTypes) { }


		/// <summary>
		/// This overload goes to a base constructor that sets DataType to None and leaves
		/// SupportedDeviceTypes null.
		/// </summary>
		public AttendanceLogCustomPropertyAttribute(string name, ushort categoryID, Type? resource) : base(name, "AttendanceLog", categoryID, resource) { }

		public AttendanceLogCustomPropertyAttribute(string name,
			Type constraintContainer, string constraintMemberName, ushort categoryID, Type? resource, params byte[] supportedDeviceTypes)
			: base(name, constraintContainer, constraintMemberName, "AttendanceLog", categoryID, resource, supportedDeviceTypes)
		{ }
	}
}
