namespace VelviNex.BuildTool.Core
{
	using System.Collections;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Reflection;
	using System.Runtime.Serialization;

	using VelviNex.BuildTool.Core.Models;

	/// <summary>
	/// Defines a descriptor for a property of a custom build step.
	/// </summary>
	public sealed class StepPropertyDescriptor
	{
		/// <summary>
		/// Gets the member info for the underlying step property.
		/// </summary>
		public MemberInfo MemberInfo { get; }

		/// <summary>
		/// Gets the type of value this step property represents.
		/// </summary>
		public Type ValueType { get; }

		/// <summary>
		/// Gets the enumeration type this step property maps to.
		/// </summary>
		public Type EnumType { get; }

		/// <summary>
		/// Gets the display name of this step property.
		/// </summary>
		public string DisplayName { get; }

		/// <summary>
		/// Gets the description of this step property.
		/// </summary>
		public string Description { get; }

		/// <summary>
		/// Gets the order of this step property.
		/// </summary>
		public Int32 Order { get; }

		/// <summary>
		/// Gets a value indicating whether this step property is read-only.
		/// </summary>
		public Boolean IsReadOnly { get; }

		/// <summary>
		/// Gets a value indicating whether this step property is hidden.
		/// </summary>
		public Boolean IsHidden { get; }

		/// <summary>
		/// Gets a value indicating whether this step property is an output.
		/// </summary>
		public Boolean IsOutput { get; }

		/// <summary>
		/// Gets a value indicating whether this step property is a password.
		/// </summary>
		public Boolean IsPassword { get; }

		/// <summary>
		/// Gets the category of this step property.
		/// </summary>
		public String Category { get; }

		private StepPropertyDescriptor(MemberInfo memberInfo, Type valueType, Type enumType, string displayName, string description, Int32 order, bool isReadOnly, bool isHidden, bool isOutput, bool isPassword, String category)
		{
			this.MemberInfo = memberInfo ?? throw new ArgumentNullException(nameof(memberInfo));
			this.ValueType = valueType ?? throw new ArgumentNullException(nameof(valueType));
			this.EnumType = enumType;
			this.DisplayName = displayName;
			this.Description = description;
			this.Order = order;
			this.IsReadOnly = isReadOnly;
			this.IsHidden = isHidden;
			this.IsOutput = isOutput;
			this.IsPassword = isPassword;
			this.Category = category;
		}

		/// <summary>
		/// Gets the value this step property represents for the specified step.
		/// </summary>
		/// <param name="step">The step to get the value from.</param>
		/// <returns>The value this step property represents for the specified step.</returns>
		public object GetValue(Step step)
		{
			if (step == null)
			{
				throw new ArgumentNullException(nameof(step));
			}

			object value;

			switch (this.MemberInfo)
			{
				case PropertyInfo propertyInfo:
					value = propertyInfo.GetValue(step); break;
				case FieldInfo fieldInfo:
					value = fieldInfo.GetValue(step); break;
				default:
					value = null; break;
			}

			// Enum-backed properties are exposed as ExpressionValue<Int32>, so the stored
			// ExpressionValue<TEnum> or bare enum value is translated here. Reflection is needed
			// because TEnum is only known at run time.
			if (this.EnumType != null)
			{
				Type expressionValueType = typeof(ExpressionValue<>).MakeGenericType(this.EnumType);
				if (expressionValueType.IsInstanceOfType(value))
				{
					// A fixed value becomes its integer, and an expression keeps its text.
					if ((Boolean)expressionValueType.GetProperty("IsValue").GetValue(value))
					{
						value = ExpressionValue<Int32>.FromValue((Int32)expressionValueType.GetProperty("Value").GetValue(value));
					}
					else if ((Boolean)expressionValueType.GetProperty("IsExpression").GetValue(value))
					{
						value = ExpressionValue<Int32>.FromExpression((String)expressionValueType.GetProperty("Expression").GetValue(value));
					}
					else
					{
						value = default(ExpressionValue<Int32>);
					}
				}
				else if (this.EnumType.IsInstanceOfType(value))
				{
					value = Conversion.To<Int32>(value, 0);
				}
			}

			return value;
		}

		/// <summary>
		/// Sets the value represented by this step property on the specified step.
		/// </summary>
		/// <param name="step">The step on which to set the value.</param>
		/// <param name="value">The value to set. The value can be of the mapped enum type of this step property.</param>
		public void SetValue(Step step, object value)
		{
			if (step == null)
			{
				throw new ArgumentNullException(nameof(step));
			}

			// This reverses the mapping in GetValue: integers and ExpressionValue<Int32> are
			// turned back into the member's enum type before being stored.
			if (this.EnumType != null)
			{
				if (value is ExpressionValue<Int32> expVal)
				{
					Type expressionValueType = typeof(ExpressionValue<>).MakeGenericType(this.EnumType);
					if (expVal.IsValue)
					{
						value = expressionValueType.GetMethod("FromValue", new[] { this.EnumType })
							.Invoke(null, new Object[] { expVal.Value });
					}
					else if (expVal.IsExpression)
					{
						value = expressionValueType.GetMethod("FromExpression", new[] { typeof(String) })
							.Invoke(null, new Object[] { expVal.Expression });
					}
					else
					{
						value = Activator.CreateInstance(expressionValueType);
					}
				}
				else if (value is Int32)
				{
					value = Conversion.ToEnum(value, this.EnumType);
				}
			}

			switch (this.MemberInfo)
			{
				case PropertyInfo propertyInfo:
					Object oldValue = propertyInfo.GetGetMethod(true).Invoke(step, null);
					// Equal values are skipped, so the setter only runs on an actual change.
					if (Object.Equals(oldValue, value))
					{
						break;
					}

					MethodInfo setMethod = propertyInfo.GetSetMethod(true);
					if (setMethod != null)
					{
						setMethod.Invoke(step, new Object[] { value });
					}
					else
					{
						// FromMember accepts get-only properties only when they are collections.
						// Their existing IList is cleared and refilled with the new items, and a
						// null value leaves it empty.
						if (propertyInfo.PropertyType.IsCollectionType(out _))
						{
							if (oldValue is IList oldList)
							{
								oldList.Clear();
								if (value != null)
								{
									foreach (Object o in (IEnumerable)value)
									{
										oldList.Add(o);
									}
								}
							}
							else
							{
								throw new InvalidOperationException("Collection property is null and has no available setter.");
							}
						}
					}

					break;
				// Fields are written directly, without the equality check.
				case FieldInfo fieldInfo:
					fieldInfo.SetValue(step, value);
					break;
			}
		}

		/// <summary>
		/// Enumerates the step properties of the specified step class.
		/// </summary>
		/// <param name="stepType">The type of the step class that the step properties are for.</param>
		/// <returns>The step properties of the specified step class.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="stepType"/> is <see langword="null"/>.</exception>
		public static IEnumerable<StepPropertyDescriptor> Enumerate(Type stepType)
		{
			if (stepType == null)
			{
				throw new ArgumentNullException(nameof(stepType));
			}

			// GetMembers does not return private members declared on base classes, so those can
			// never become step properties.
			var members = stepType.GetMembers(
				BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);

			// A member counts only if the class that declares it carries [DataContract] itself and
			// the member has [DataMember].
			var query = from m in members
						where m.DeclaringType.GetCustomAttribute(typeof(DataContractAttribute), false) != null
						select new { m, dataMemberAttribute = m.GetCustomAttribute<DataMemberAttribute>(false) };

			// DataMember.Order defaults to -1, so members without an explicit order come first,
			// and OrderBy is stable, so ties keep reflection order. FromMember runs lazily and
			// throws during enumeration for an invalid member.
			return from b in query
				   where b.dataMemberAttribute != null
				   orderby b.dataMemberAttribute.Order
				   select FromMember(b.m);
		}

		/// <summary>
		/// Creates a step property descriptor from the specified member info.
		/// </summary>
		/// <param name="memberInfo">The member info of a property of a custom build step.</param>
		/// <returns>A new step property descriptor that describes the custom build step property.</returns>
		public static StepPropertyDescriptor FromMember(MemberInfo memberInfo)
		{
			if (memberInfo == null)
			{
				throw new ArgumentNullException(nameof(memberInfo));
			}

			Type valueType = null;

			switch (memberInfo.MemberType)
			{
				case MemberTypes.Property:
					if (memberInfo is PropertyInfo propertyInfo)
					{
						MethodInfo getMethod = propertyInfo.GetGetMethod(true);
						MethodInfo setMethod = propertyInfo.GetSetMethod(true);
						// Indexers and write-only properties are rejected. A property without a
						// setter is accepted only for collection types, which SetValue fills in
						// place.
						if (getMethod == null || getMethod.GetParameters().Length != 0 ||
							(setMethod == null && !propertyInfo.PropertyType.IsCollectionType(out _)))
						{
							throw new ArgumentException(
								$"The property '{propertyInfo.DeclaringType.FullName}.{propertyInfo.Name}' is not valid.");
						}

						valueType = propertyInfo.PropertyType;
					}

					break;
				case MemberTypes.Field:
					if (memberInfo is FieldInfo fieldInfo)
					{
						valueType = fieldInfo.FieldType;
					}

					break;
			}

			if (valueType == null)
			{
				throw new ArgumentException("The member '" + memberInfo.Name + "' is not a valid step property.");
			}

			Type enumType = null;
			// ExpressionValue<SomeEnum> is recorded as ValueType ExpressionValue<Int32> with
			// EnumType SomeEnum, so callers only handle integer-based values.
			if (valueType.IsGenericType && valueType.GetGenericTypeDefinition() == typeof(ExpressionValue<>) &&
				valueType.GenericTypeArguments[0].IsEnum)
			{
				enumType = valueType.GenericTypeArguments[0];
				valueType = typeof(ExpressionValue<Int32>);
			}

			DataMemberAttribute dataMemberAttribute = memberInfo.GetCustomAttribute<DataMemberAttribute>(false);
			DisplayNameAttribute displayNameAttribute = memberInfo.GetCustomAttribute<DisplayNameAttribute>(false);
			DescriptionAttribute descriptionAttribute = memberInfo.GetCustomAttribute<DescriptionAttribute>(false);
			DesignTimeVisibleAttribute visibleAttribute = memberInfo.GetCustomAttribute<DesignTimeVisibleAttribute>(false);
			ReadOnlyAttribute readOnlyAttribute = memberInfo.GetCustomAttribute<ReadOnlyAttribute>(false);
			OutputAttribute outputAttribute = memberInfo.GetCustomAttribute<OutputAttribute>(false);
			PasswordPropertyTextAttribute passwordAttribute = memberInfo.GetCustomAttribute<PasswordPropertyTextAttribute>(false);
			CategoryAttribute categoryAttribute = memberInfo.GetCustomAttribute<CategoryAttribute>(false);

			// An explicit ReadOnly attribute wins; otherwise outputs are read-only. A property is
			// hidden only when DesignTimeVisible(false) is present. Category defaults to "Output"
			// for outputs and "Input" otherwise. Order is 0 without a DataMember attribute.
			return new StepPropertyDescriptor(memberInfo, valueType, enumType, displayNameAttribute?.DisplayName ?? memberInfo.Name,
				descriptionAttribute?.Description ?? "No description",
				dataMemberAttribute?.Order ?? 0,
				readOnlyAttribute?.IsReadOnly ?? outputAttribute?.IsOutput ?? false,
				visibleAttribute?.Visible == false,
				outputAttribute?.IsOutput ?? false,
				passwordAttribute?.Password ?? false,
				categoryAttribute?.Category ?? (outputAttribute?.IsOutput == true? "Output": "Input"));
		}
	}
}
