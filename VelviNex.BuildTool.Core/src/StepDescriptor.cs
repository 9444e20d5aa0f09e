namespace VelviNex.BuildTool.Core
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;

	using VelviNex.BuildTool.Core.Models;
	using VelviNex.BuildTool.Core.Models.Steps;

	/// <summary>
	/// Defines a descriptor for a custom build step or a built-in step.
	/// </summary>
	public sealed class StepDescriptor
	{
		/// <summary>
		/// Gets the type of the custom build step.
		/// </summary>
		public Type StepType { get; }

		/// <summary>
		/// Gets the name of the custom build step.
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// Gets the display name of the custom build step.
		/// </summary>
		public string DisplayName { get; }

		/// <summary>
		/// Gets the description of the custom build step.
		/// </summary>
		public string Description { get; }

		/// <summary>
		/// Gets the version of the custom build step.
		/// </summary>
		public Version Version { get; }

		/// <summary>
		/// Gets the name of the icon for the custom build step.
		/// </summary>
		public string IconName { get; }

		/// <summary>
		/// Gets the properties of the custom build step.
		/// </summary>
		public IReadOnlyCollection<StepPropertyDescriptor> Properties { get; }

		/// <summary>
		/// Gets the names of the dependencies of the custom build step.
		/// </summary>
		public IReadOnlyCollection<String> Dependencies { get; }

		private StepDescriptor(Type stepType, string name, string displayName, string description,
			Version version, string iconName, IReadOnlyCollection<StepPropertyDescriptor> properties, IReadOnlyCollection<String> dependencies)
		{
			this.StepType = stepType ?? throw new ArgumentNullException(nameof(stepType));
			this.Name = name;
			this.DisplayName = displayName;
			this.Description = description;
			this.Version = version;
			this.IconName = iconName;
			// Missing property or dependency lists become empty lists, so Properties and
			// Dependencies are never null.
			this.Properties = properties ?? new List<StepPropertyDescriptor>(0);
			this.Dependencies = dependencies ?? new List<String>(0);
		}

		/// <summary>
		/// Creates an instance of the step class described by this descriptor.
		/// </summary>
		/// <returns>A new instance of the step class described by this descriptor.</returns>
		public Step CreateInstance()
		{
			// The step type needs a public parameterless constructor. A DisplayName of "Import"
			// gives the title "Import: New Step".
			Step step = (Step)this.StepType.GetConstructor(Type.EmptyTypes).Invoke(null);
			step.Title = this.DisplayName + ": New Step";
			return step;
		}

		/// <summary>
		/// Creates a step descriptor for the specified type.
		/// </summary>
		/// <param name="stepType">The type of the custom build step.</param>
		/// <returns>A new step descriptor that describes the custom build step.</returns>
		public static StepDescriptor FromType(Type stepType)
		{
			if (stepType == null)
			{
				throw new ArgumentNullException(nameof(stepType));
			}

			// Abstract steps are rejected because CreateInstance must be able to construct the
			// type.
			if (!typeof(Step).IsAssignableFrom(stepType) || stepType.IsAbstract)
			{
				throw new ArgumentException("The type " + stepType.FullName + " is not a valid step type.");
			}

			// Without StepInfoAttribute, the type name serves as both name and display name, the
			// version is 1.0 and the icon is "Icon.Step." plus the name.
			StepInfoAttribute attribute = stepType.GetCustomAttribute<StepInfoAttribute>();
			IEnumerable<DependencyAttribute> dependencies = stepType.GetCustomAttributes<DependencyAttribute>();

			string name = attribute?.Name ?? stepType.Name;

			return new StepDescriptor(
				stepType, name,
				attribute?.DisplayName ?? stepType.Name,
				attribute?.Description ?? "No description",
				attribute?.Version ?? new Version(1, 0),
				"Icon.Step." + (attribute?.IconName ?? name),
				StepPropertyDescriptor.Enumerate(stepType).ToList(),
				dependencies != null ? (from d in dependencies select d.DependencyName).ToList() : null
			);
		}

		/// <summary>
		/// Enumerates all the step descriptors for the current build tool.
		/// </summary>
		/// <returns>The step descriptors.</returns>
		public static IEnumerable<StepDescriptor> EnumerateAll()
		{
			// Only concrete Step classes in exactly the namespace of Import are picked up, so
			// sub-namespaces are excluded. The query is deferred, so FromType runs each time the
			// result is enumerated and can throw then for an invalid property.
			return from t in typeof(Import).Assembly.GetTypes()
				   where t.IsClass && !t.IsAbstract && typeof(Step).IsAssignableFrom(t) && t.Namespace == typeof(Import).Namespace
				   select FromType(t);
		}

		/// <summary>
		/// Enumerates the latest version for all the step descriptors for the current build tool.
		/// </summary>
		/// <returns>The step descriptors, with one step descriptor for each step, the one with the latest version.</returns>
		public static IEnumerable<StepDescriptor> EnumerateLatest()
		{
			IEnumerable<StepDescriptor> steps = EnumerateAll();
			// Classes sharing a Name are treated as versions of one step, and only the highest
			// Version is kept. Version compares numerically, so 1.10 beats 1.9. On equal versions
			// the first one enumerated wins.
			return from sg in steps.GroupBy(s => s.Name) select sg.OrderByDescending(s => s.Version).First();
		}
	}

	/// <summary>
	/// Defines the description of a custom build step.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	public class StepInfoAttribute : Attribute
	{
		/// <summary>
		/// Gets the name of the custom build step.
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// Gets the display name of the custom build step.
		/// </summary>
		public string DisplayName { get; }

		/// <summary>
		/// Gets the description of the custom build step.
		/// </summary>
		public string Description { get; }

		/// <summary>
		/// Gets the name of the icon for the custom build step.
		/// </summary>
		public string IconName { get; }

		/// <summary>
		/// Gets the version of the custom build step.
		/// </summary>
		public Version Version { get; }

		/// <summary>
		/// Creates a new instance of the <see cref="StepInfoAttribute"/> class.
		/// </summary>
		/// <param name="name">The name of the custom build step.</param>
		/// <param name="displayName">The display name of the custom build step.</param>
		/// <param name="description">The description of the custom build step.</param>
		/// <param name="iconName">The name of the icon for the custom build step.</param>
		/// <param name="version">The version of the custom build step.</param>
		public StepInfoAttribute(string name, string displayName, string description = null, string iconName = null, string version = null)
		{
			this.Name = name;
			this.DisplayName = displayName;
			this.Description = description;
			this.IconName = iconName;
			// Version.Parse needs at least major and minor, so "2" throws while "2.0" parses. The
			// exception surfaces when the attribute is read through reflection.
			this.Version = String.IsNullOrEmpty(version) ? new Version(1, 0) : Version.Parse(version);
		}
	}
}
