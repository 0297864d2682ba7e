/*
 * Adds a last-modified time to DataSourceDescription and passes the base class numOfSamples * 4 as
 * its fourth argument; for example, 1000 samples give 4000.
 */
using Agilent.SS.Api;

namespace Agilent.SS.Host.Compact
{
    public class SigGenDataSourceDescription : DataSourceDescription
    {
        public long LastModifiedTime { get; private set; }

        public SigGenDataSourceDescription(string Id, bool isUserFile, long numOfSamples,
                                           long lastModifiedTime)
            : base(Id, isUserFile, numOfSamples, numOfSamples * 4)
        {
            this.LastModifiedTime = lastModifiedTime;
        }
    }
}
