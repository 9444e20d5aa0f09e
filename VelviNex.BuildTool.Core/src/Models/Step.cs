using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using VelviNex.BuildTool.Core.Execution;

namespace VelviNex.BuildTool.Core.Models
{
    /// <summary>
    /// Represents a build step.
    /// </summary>
    [DataContract(Namespace = XmlSerializationExtensions.BuildToolsNamespace)]
    [KnownType(nameof(GetDerivedTypes))]
    public abstract class Step : BaseObject
    {
        /// <summary>
        /// A unique identifier for this step.
        /// </summary>
        [DataMember(Order = 1)]
        [DisplayName("Id")]
        [Description("A code used to uniquely identify this step within the process.")]
        [ReadOnly(true)]
        public Guid Id { get; set; } = Guid.NewGuid();

        /// <summary>
        /// The title of the step.
        /// </summary>
        [DataMember(Order = 2)]
        [DisplayName("Title")]
        [Description("The step title.")]
        public string Title { get; set; }

        /// <summary>
        /// The condition that indicates whether this step
        /// should be executed at runtime.
        /// </summary>
        [DataMember(Order = 3)]
        [DisplayName("Enabled")]
        [Description("The condition used to determine whether this step should be executed at runtime.")]
        public ExpressionValue<bool> IsEnabled { get; set; } = true;

        /// <summary>
        /// Steps cannot be upgraded by default; an override pairs this with Upgrade.
        /// </summary>
        public virtual bool CanUpgrade
        {
            get { return false; }
        }

        /// <summary>
        /// Executes the build step.
        /// </summary>
        public abstract Task ExecuteAsync(BuildContext context, CancellationToken cancellationToken = default);

        /// <summary>
        /// Returns a new instance of this object with the
        /// same its data as this instance, but a new, unique ID value.
        /// </summary>
        /// <param name="newId">A value indicating whether the clone should have a new identifier.</param>
        /// <returns>A strongly-typed deep copy of this object.</returns>
        public Step Clone(bool newId = true)
        {
            Step clone;
            using (var stream = new MemoryStream())
            {
                // A plain JsonSerializer with default settings, not the project serializer. Under
                // DataContract only data members are copied, so other state is not carried into
                // the clone.
                var serializer = new JsonSerializer();
                // leaveOpen keeps the MemoryStream usable, and disposing the writer flushes it
                // before the rewind.
                using (var writer = new StreamWriter(stream, Encoding.UTF8, 1024, true))
                {
                    // GetType rather than Step, so the derived type's members are written and read
                    // back.
                    serializer.Serialize(writer, this, GetType());
                }

                stream.Position = 0;
                using (var reader = new StreamReader(stream, Encoding.UTF8, true, 1024, true))
                {
                    clone = (Step)serializer.Deserialize(reader, GetType());
                }
            }

            if (newId)
            {
                clone.Id = Guid.NewGuid();
            }

            return clone;
        }

        /// <summary>
        /// Null means no upgrade is available.
        /// </summary>
        public virtual Step Upgrade() => null;

        internal static IEnumerable<Type> GetDerivedTypes()
        {
            // KnownType uses this list for XML. Only public concrete steps in this assembly are
            // listed, not steps defined elsewhere.
            return typeof(Step).Assembly.GetExportedTypes()
                .Where(t => t.IsClass && !t.IsAbstract && typeof(Step).IsAssignableFrom(t));
        }
    }
}
