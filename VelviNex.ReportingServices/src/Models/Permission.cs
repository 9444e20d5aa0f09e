/*
 * Wraps a report server Policy object as a model and adds no members of its own.
 */
using Microsoft.ReportingServices.ReportService2010;

namespace VelviNex.ReportingServices.Models
{
    public class Permission : ReportObject<Policy>
    {
        public Permission()
            : this(new Policy())
        {

        }

        public Permission(Policy baseItem)
            : base(baseItem)
        {

        }
    }
}
