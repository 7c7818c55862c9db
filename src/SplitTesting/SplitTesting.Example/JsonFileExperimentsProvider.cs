/*
 * Reads the whole distributions file on each GetDistributions call, deserializes it into
 * ExperimentDistribution records and passes on only those whose Name is among the requested names.
 * Each record hands its Variants list to the interface as VariantModels.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Toggling.Experiments;

namespace SplitTesting.Example
{
    /// <summary>Reads the experiments' distributions from a JSON file: Name, optional ForcedVariantName, Variants of Name and Weight.</summary>
    public class JsonFileExperimentsProvider : IRemoteExperimentsProvider<IExperimentVariantsData>
    {
        private readonly string _path;

        public JsonFileExperimentsProvider(string path)
        {
            _path = path;
        }

        /// <summary>
        /// The file is read afresh on every call, so edits between calls are picked up. A name that
        /// appears twice in the file yields two records, and requested names that are absent from
        /// the file simply yield nothing.
        /// </summary>
        public IEnumerable<IExperimentDistributionData<IExperimentVariantsData>> GetDistributions(string[] experimentNames)
            => JsonSerializer.Deserialize<List<ExperimentDistribution>>(File.ReadAllText(_path))
                             .Where(distribution => experimentNames.Contains(distribution.Name));
    }

    public class ExperimentDistribution : IExperimentDistributionData<IExperimentVariantsData>
    {
        public string Name { get; set; }
        public string ForcedVariantName { get; set; }
        public List<ExperimentVariant> Variants { get; set; }

        IEnumerable<IExperimentVariantsData> IExperimentDistributionData<IExperimentVariantsData>.VariantModels => Variants;
    }

    public class ExperimentVariant : IExperimentVariantsData
    {
        public string Name { get; set; }
        public int Weight { get; set; }
    }
}
