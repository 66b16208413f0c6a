/*
 * Describes one extra property of an entity, such as its name, data type, limits, choice list and
 * localized texts, and checks a model's value for that property. Subclasses fix the entity prefix,
 * and the prefix and the name form the keys "prefix_name" and "prefix_Tip_name" for Description
 * and Tip. A choice list comes either from an enum type or from a static property or method, found
 * by reflection in the constructor and called on each read of Constraints. CheckValue validates a
 * value against DataType, Min, Max, RegexString, IsMandatory and Default, and appends a message
 * for each failed rule.
 */
using Minolin.MicroService.Device;
using Minolin.MicroService.Device.Models;
using Minolin.MicroService.ServiceModel.Classes;
using Minolin.MicroService.ServiceModel.Interfaces;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Minolin.MicroService.Device.Definitions
{
	public abstract class EntityCustomPropertyAttribute : Attribute
	{
		/// <summary>
		/// Null when no resource type was given, in which case Description and Tip return the raw
		/// keys.
		/// </summary>
		private readonly IStringLocalizer? prvStringLocalizer;

		private readonly string prvDescriptionKey;

		private readonly string? prvTipKey;

		/// <summary>
		/// Static property or method that supplies the choice list, found by reflection. When both
		/// exist, Constraints reads the property.
		/// </summary>
		private readonly PropertyInfo? prvConstraintProperty;

		private readonly MethodInfo? prvConstraintMethod;

		/// <summary>
		/// Set only when the constraint container is an enum; its members then become the choices.
		/// </summary>
		private readonly Type? prvEnumType;

		/// <summary>
		/// Culture used to parse Min and Max and the float, date and time values, so that these
		/// texts do not depend on the server's culture.
		/// </summary>
		private readonly CultureInfo EnCulture = CultureInfo.GetCultureInfo("en");

		/// <summary>
		/// Untyped form: DataType is None and SupportedDeviceTypes stays null.
		/// </summary>
		public EntityCustomPropertyAttribute(string name, string prefix, ushort categoryID, Type? resource)
		{
			if (prefix == null)
			{
				throw new ArgumentNullException(nameof(prefix));
			}
			// Name is assigned inside the expression, so a null name throws before any other field
			// is set. Example: prefix "Settings" and name "Port" give "Settings_Port".
			prvDescriptionKey = prefix + "_" + (Name = name ?? throw new ArgumentNullException(nameof(name)));
			IsDataEntry = true;
			prvStringLocalizer = resource == null ? null : StringLocalizer.Create(resource);
			prvTipKey = prefix + "_Tip_" + name;
			DataType = DataType.None;
			// A categoryID of 0 means no category and is stored as null.
			CategoryID = categoryID == 0 ? null : categoryID;
		}

		public EntityCustomPropertyAttribute(string name, Type constraintContainer, string constraintMemberName, string prefix, ushort categoryID, Type? resource, params byte[] supportedDeviceTypes)
		{
			if (prefix == null)
			{
				throw new ArgumentNullException(nameof(prefix));
			}
			// An enum needs no member name. Any other type must have a static member, public or
			// not, with that name.
			if (constraintContainer.IsEnum)
			{
				prvEnumType = constraintContainer;
			}
			else
			{
				if (constraintMemberName == null)
				{
					throw new ArgumentNullException(nameof(constraintMemberName));
				}
				// Both a property and a method with the name are looked up. At least one has to be
				// found, or the next check throws.
				prvConstraintProperty = constraintContainer.GetProperty(constraintMemberName, BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
				prvConstraintMethod = constraintContainer.GetMethod(constraintMemberName, BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic);
			}
			if (prvEnumType == null && prvConstraintProperty == null && prvConstraintMethod == null)
			{
				throw new InvalidOperationException($"Ether type '{constraintContainer}' must be Enum or must contain Member '{constraintMemberName}'");
			}
			prvDescriptionKey = prefix + "_" + (Name = name ?? throw new ArgumentNullException(nameof(name)));
			IsDataEntry = true;
			prvStringLocalizer = resource == null ? null : StringLocalizer.Create(resource);
			prvTipKey = prefix + "_Tip_" + name;
			DataType = DataType.Selective;
			// An empty device type list is stored as null.
			SupportedDeviceTypes = supportedDeviceTypes.Length == 0 ? null : supportedDeviceTypes;
			CategoryID = categoryID == 0 ? null : categoryID;
		}

		public EntityCustomPropertyAttribute(string name, DataType dataType, string prefix, ushort categoryID, Type? resource, params byte[] supportedDeviceTypes)
		{
			if (prefix == null)
			{
				throw new ArgumentNullException(nameof(prefix));
			}
			// Selective is reserved for the constraint constructor, because this form has no
			// source for the choice list.
			if (dataType == DataType.Selective || !Enum.IsDefined(dataType))
			{
				throw new ArgumentException($"Invalid value '{dataType}'", nameof(dataType));
			}

			prvDescriptionKey = prefix + "_" + (Name = name ?? throw new ArgumentNullException(nameof(name)));
			IsDataEntry = true;
			prvStringLocalizer = resource == null ? null : StringLocalizer.Create(resource);
			prvTipKey = prefix + "_Tip_" + name;
			DataType = dataType;
			SupportedDeviceTypes = supportedDeviceTypes.Length == 0 ? null : supportedDeviceTypes;
			CategoryID = categoryID == 0 ? null : categoryID;
		}

		public string? Default { get; set; }

		public string? Min { get; set; }

		public string? Max { get; set; }

		public bool IsMandatory { get; set; }

		public string? RegexString { get; set; }

		public bool IsDataEntry { get; }

		public string Name { get; }

		/// <summary>
		/// Falls back to the key itself when there is no localizer or the localizer returns null.
		/// </summary>
		public string Description => prvStringLocalizer?[prvDescriptionKey] ?? prvDescriptionKey;

		public string? Tip => prvTipKey == null ? null : prvStringLocalizer?[prvTipKey] ?? prvTipKey;

		public DataType DataType { get; }

		public byte[]? SupportedDeviceTypes { get; }

		public ushort? CategoryID { get; }

		/// <summary>
		/// Returns whether the model's value for Name meets this definition, and adds each failure
		/// to messages as a (text, null) pair. Several messages can be added for one value, for
		/// example when it breaks both Min and Max.
		/// </summary>
		internal bool CheckValue(EntityModel model, List<(string, object)> messages)
		{
			string? value = model[Name];
			var isValid = false;
			if (DataType == DataType.Selective)
			{
				// A selective property whose choice source gives no list accepts any value.
				if (Constraints == null)
					return true;
				if (value == null)
				{
					messages.Add((String.Format(Properties.Resources.Error_ValueNotValid, "<NULL>", Name), null));
					return false;
				}
				// The value must be a byte ID from the choice list. For choices with IDs 1 and 2,
				// "2" passes, "3" fails and "300" does not parse.
				if (!byte.TryParse(value, out var choiceID) || !Constraints.Any(n => n.Item1 == choiceID))
				{
					messages.Add((String.Format(Properties.Resources.Error_ValueNotValid, value, Name), null));
					return false;
				}

				return true;
			}
			// With no Min, Max or RegexString set, the value is not parsed against its DataType at
			// all, unless the property is mandatory.
			if (Min == null && Max == null && RegexString == null && !IsMandatory)
			{
				return true;
			}
			isValid = true;
			// Default applies only once a rule exists; a null value with a Default is checked as
			// if it were the Default.
			value ??= Default;
			if (value == null)
			{
				if (IsMandatory)
				{
					messages.Add((String.Format(Properties.Resources.Error_ValueNotValid, "<NULL>", Name), null));
					return false;
				}
				else
				{
					return true;
				}
			}
			switch (DataType)
			{
				case DataType.String:
					{
						if (RegexString != null && !Regex.IsMatch(value, RegexString))
						{
							messages.Add((String.Format(Properties.Resources.Error_ValueInvalidFormat, value, Name), null));
							isValid = false;
						}
						else
						{
							// For strings, Min and Max are length bounds. With Min "2" and Max
							// "5", "abcdef" (length 6) fails the maximum. A failed regex skips the
							// length check.
							uint? min = Min == null ? null : uint.Parse(Min, EnCulture);
							uint? max = Max == null ? null : uint.Parse(Max, EnCulture);
							if (min != null && min > value.Length)
							{
								messages.Add((String.Format(Properties.Resources.Error_StringLeast, value, Name, Min), null));
								isValid = false;
							}
							if (max != null && max < value.Length)
							{
								messages.Add((String.Format(Properties.Resources.Error_StringMost, value, Name, Max), null));
								isValid = false;
							}
						}
					}
					break;
				case DataType.Boolean:
					if (!bool.TryParse(value, out _))
					{
						messages.Add((String.Format(Properties.Resources.Error_ValueNotValid, value, Name), null));
						isValid = false;
					}
					break;
				case DataType.Integer:
					{
						// Integer values are parsed with the current culture, while Min and Max
						// use EnCulture.
						if (!long.TryParse(value, out var valueL))
						{
							messages.Add((String.Format(Properties.Resources.Error_ValueNotValid, value, Name), null));
							isValid = false;
						}
						else
						{
							long? min = Min == null ? null : long.Parse(Min, EnCulture);
							long? max = Max == null ? null : long.Parse(Max, EnCulture);
							if (min != null && min > valueL)
							{
								messages.Add((String.Format(Properties.Resources.Error_ValueGreaterThan, value, Name, Min), null));
								isValid = false;
							}
							if (max != null && max < valueL)
							{
								messages.Add((String.Format(Properties.Resources.Error_ValueLessThan, value, Name, Max), null));
								isValid = false;
							}
						}
						break;
					}
				case DataType.Float:
					{
						if (!double.TryParse(value, NumberStyles.Float, EnCulture, out var valueF))
						{
							messages.Add((String.Format(Properties.Resources.Error_ValueNotValid, value, Name), null));
							isValid = false;
						}
						else
						{
							double? min = Min == null ? null : double.Parse(Min, EnCulture);
							double? max = Max == null ? null : double.Parse(Max, EnCulture);
							if (min != null && min > valueF)
							{
								messages.Add((String.Format(Properties.Resources.Error_ValueGreaterThan, value, Name, Min), null));
								isValid = false;
							}
							if (max != null && max < valueF)
							{
								messages.Add((String.Format(Properties.Resources.Error_ValueLessThan, value, Name, Max), null));
								isValid = false;
							}
						}
						break;
					}
				case DataType.Date:
					{
						// Accepts a four-digit year and month/day without zero padding, e.g.
						// "2024/3/7". Min and Max must use the same format.
						if (!DateTime.TryParseExact(value, "yyyy/M/d", EnCulture, DateTimeStyles.AssumeLocal, out var valueDt))
						{
							messages.Add((String.Format(Properties.Resources.Error_ValueNotValid, value, Name), null));
							isValid = false;
						}
						else
						{
							// Min and Max are parsed without a fallback, so a malformed bound
							// throws FormatException rather than adding a message.
							DateTime? min = Min == null ? null : DateTime.ParseExact(Min, "yyyy/M/d", EnCulture);
							DateTime? max = Max == null ? null : DateTime.ParseExact(Max, "yyyy/M/d", EnCulture);
							if (min != null && min > valueDt)
							{
								messages.Add((String.Format(Properties.Resources.Error_ValueGreaterThan, value, Name, Min), null));
								isValid = false;
							}
							if (max != null && max < valueDt)
							{
								messages.Add((String.Format(Properties.Resources.Error_ValueLessThan, value, Name, Max), null));
								isValid = false;
							}
						}
						break;
					}
				case DataType.Time:
					{
						// Hours, minutes and seconds without padding: "7:5:30" is 07:05:30.
						if (!TimeSpan.TryParseExact(value, "h\\:m\\:s", EnCulture, out var valueDt))
						{
							messages.Add((String.Format(Properties.Resources.Error_ValueNotValid, value, Name), null));
							isValid = false;
						}
						else
						{
							TimeSpan? min = Min == null ? null : TimeSpan.ParseExact(Min, "h\\:m\\:s", EnCulture);
							TimeSpan? max = Max == null ? null : TimeSpan.ParseExact(Max, "h\\:m\\:s", EnCulture);
							if (min != null && min > valueDt)
							{
								messages.Add((String.Format(Properties.Resources.Error_ValueGreaterThan, value, Name, Min), null));
								isValid = false;
							}
							if (max != null && max < valueDt)
							{
								messages.Add((String.Format(Properties.Resources.Error_ValueLessThan, value, Name, Max), null));
								isValid = false;
							}
						}
						break;
					}
				case DataType.TimeSpan:
					{
						// Days are needed before the dot: "1.2:30:0" is one day, two hours and
						// thirty minutes.
						if (!TimeSpan.TryParseExact(value, "d\\.h\\:m\\:s", EnCulture, out var valueTs))
						{
							messages.Add((String.Format(Properties.Resources.Error_ValueNotValid, value, Name), null));
							isValid = false;
						}
						else
						{
							TimeSpan? min = Min == null ? null : TimeSpan.ParseExact(Min, "d\\.h\\:m\\:s", EnCulture);
							TimeSpan? max = Max == null ? null : TimeSpan.ParseExact(Max, "d\\.h\\:m\\:s", EnCulture);
							if (min != null && min > valueTs)
							{
								messages.Add((String.Format(Properties.Resources.Error_ValueGreaterThan, value, Name, Min), null));
								isValid = false;
							}
							if (max != null && max < valueTs)
							{
								messages.Add((String.Format(Properties.Resources.Error_ValueLessThan, value, Name, Max), null));
								isValid = false;
							}
						}
						break;
					}
				// Binary, None and any other type pass once the null check above has passed.
				default:
					break;
			}
			return isValid;
		}

		/// <summary>
		/// Rebuilt on each read. Enum choices use localized text under "EnumName_Member", or the
		/// member name if there is none.
		/// </summary>
		public List<(byte ID, string Name)>? Constraints
		{
			get
			{
				List<(byte, string)>? result;
				if (prvEnumType != null)
				{
					var names = Enum.GetNames(prvEnumType);
					var values = Enum.GetValues(prvEnumType);
					result = new List<(byte, string)>();
					for (int i = 0; i < names.Length; i++)
						result.Add((Convert.ToByte(values.GetValue(i)!), prvStringLocalizer?[prvEnumType.Name + "_" + names[i]] ?? names[i]));
				}
				else
				{
					// Gives null when the member returns anything other than a List<(byte,
					// string)>.
					result = (prvConstraintProperty == null ? prvConstraintMethod?.Invoke(null, null) : prvConstraintProperty.GetValue(null)) as List<(byte, string)>;
				}
				return result;
			}
		}
	}
}
