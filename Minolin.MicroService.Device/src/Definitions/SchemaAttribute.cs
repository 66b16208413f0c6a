/*
 * Marks properties of a model class with a schema ID, a description key, an optional tooltip key
 * and optional constraints. GetSchema reads these attributes by reflection and turns each marked
 * property into a DataSchemaModel. The CLR type sets IsDataEntry and DataType, and the resource
 * manager resolves the description and tip texts.
 */
using Minolin.MicroService.Device.Models;
using Minolin.MicroService.ServiceModel.Interfaces;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

namespace Minolin.MicroService.Device.Definitions
{
	[AttributeUsageAttribute(AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
	public class SchemaAttribute : Attribute
	{
		public SchemaAttribute(int ID, string Description)
		{
			this.ID = ID;
			this.Description = Description;
		}
		public SchemaAttribute(int ID, string Description, string Tooltip)
		{
			this.ID = ID;
			this.Description = Description;
			this.Tooltip = Tooltip;
		}
		public SchemaAttribute(int ID, string Description, params PropertyConstraintModel[] propertyConstraints)
		{
			this.ID = ID;
			this.Description = Description;
			Constraints = new List<PropertyConstraintModel>(propertyConstraints);
		}

		public SchemaAttribute(int ID, string Description, string Tooltip, params PropertyConstraintModel[] propertyConstraints)
		{
			this.ID = ID;
			this.Description = Description;
			this.Tooltip = Tooltip;
			Constraints = new List<PropertyConstraintModel>(propertyConstraints);
		}

		public int ID { get; private set; }

		public string Description { get; private set; }

		public string? Tooltip { get; private set; }

		public List<PropertyConstraintModel>? Constraints { get; private set; }

		/// <summary>
		/// Returns one entry per public property of T that carries this attribute, in the order
		/// reflection gives them. Unmarked properties are skipped.
		/// </summary>
		public static List<DataSchemaModel> GetSchema<T>() where T : class
		{
			var result = new List<DataSchemaModel>();
			var t = typeof(T);
			var properties = t.GetProperties();
			foreach (var property in properties)
			{
				var attr = property.GetCustomAttribute<SchemaAttribute>();
				if (attr != null)
				{
					var entry = new DataSchemaModel()
					{
						Name = property.Name,
					};
					// Value-type, string and byte array properties are marked as data entries. Every
					// other property gets IsDataEntry false and no mapped DataType.
					if (property.PropertyType.IsValueType || property.PropertyType == typeof(string) || property.PropertyType == typeof(byte[]))
					{
						entry.IsDataEntry = true;
						// Primitive types not listed below, such as byte, char or sbyte, are
						// marked as data entries but get no DataType.
						if (property.PropertyType.IsPrimitive || property.PropertyType == typeof(Int128) || property.PropertyType == typeof(UInt128))
						{
							if (property.PropertyType == typeof(bool))
							{
								entry.DataType = DataType.Boolean;
							}
							if (property.PropertyType == typeof(short) || property.PropertyType == typeof(ushort))
							{
								entry.DataType = DataType.Integer;
							}
							if (property.PropertyType == typeof(int) || property.PropertyType == typeof(uint))
							{
								entry.DataType = DataType.Integer;
							}
							if (property.PropertyType == typeof(long) || property.PropertyType == typeof(ulong))
							{
								entry.DataType = DataType.Integer;
							}
							if (property.PropertyType == typeof(Int128) || property.PropertyType == typeof(UInt128))
							{
								entry.DataType = DataType.Integer;
							}
							if (property.PropertyType == typeof(double))
							{
								entry.DataType = DataType.Float;
							}
							if (property.PropertyType == typeof(float))
							{
								entry.DataType = DataType.Float;
							}
							// Constraints turn a numeric or boolean property into Selective. This
							// happens only in the primitive branch, so constraints on a string
							// keep String.
							if (attr.Constraints != null)
							{
								entry.DataType = DataType.Selective;
							}
						}
						else
						{
							// Other value types, such as enums or decimal, get no DataType.
							if (property.PropertyType == typeof(byte[]))
							{
								entry.DataType = DataType.Binary;
							}
							if (property.PropertyType == typeof(DateTime))
							{
								entry.DataType = DataType.Date;
							}
							if (property.PropertyType == typeof(string))
							{
								entry.DataType = DataType.String;
							}
							if (property.PropertyType == typeof(TimeSpan))
							{
								entry.DataType = DataType.TimeSpan;
							}
						}
					}
					else
					{
						entry.IsDataEntry = false;
					}

					// Description lookup order: a resource named by attr.Description, then that
					// text itself, then a resource "PropertyName_Description".
					entry.Description = Properties.Resources.ResourceManager.GetString(attr.Description);
					if (string.IsNullOrEmpty(entry.Description))
					{
						entry.Description = attr.Description;
						if (string.IsNullOrEmpty(entry.Description))
						{
							entry.Description = Properties.Resources.ResourceManager.GetString(property.Name + "_Description");
						}
					}
					entry.Constraints = attr.Constraints;
					// Tip lookup order: a resource named by attr.Tooltip, then the raw tooltip,
					// then a resource "PropertyName_Tooltip".
					if (!string.IsNullOrEmpty(attr.Tooltip))
						entry.Tip = Properties.Resources.ResourceManager.GetString(attr.Tooltip);
					if (string.IsNullOrEmpty(entry.Tip))
					{
						entry.Tip = attr.Tooltip;
						if (string.IsNullOrEmpty(entry.Tip))
						{
							entry.Tip = Properties.Resources.ResourceManager.GetString(property.Name + "_Tooltip");
						}
					}
					result.Add(entry);
				}
			}
			return result;
		}
	}
}
