/*
 * Holds jobs indexed by Id, so lookup by Guid is direct and adding a second job with the same Id
 * throws. Its JSON form comes from JobCollectionJsonConverter rather than the default collection
 * handling.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace VelviNex.BuildTool.Client.Contracts
{
    [CollectionDataContract]
    [JsonConverter(typeof(JobCollectionJsonConverter))]
    public class JobCollection : System.Collections.ObjectModel.KeyedCollection<Guid, Job>
    {
        public JobCollection()
            : base()
        {
        }

        /// <summary>
        /// Copies the jobs in order through Add, so a duplicate Id in the input throws part way
        /// through.
        /// </summary>
        public JobCollection(IEnumerable<Job> jobs)
            : base()
        {
            if (jobs == null)
            {
                throw new ArgumentNullException(nameof(jobs));
            }

            foreach (var job in jobs)
            {
                Add(job);
            }
        }

        protected override Guid GetKeyForItem(Job item)
        {
            return item.Id;
        }
    }
}
