/*
 * Holds a config's text and runs its scanners into the rule sets that its creators make.
 */
using System;
using System.Collections.Generic;

namespace AppConfigVerifier
{
    /// <summary>
    /// Zero-based line and column, which ConfigScanner converts from one-based XML positions.
    /// </summary>
    public record struct Location(int Line, int Column);

    public class GlobalContext
    {
        private readonly string source;
        private readonly List<ConfigScanner> scanners = new();
        private readonly List<InclusionExclusionRuleSetCreator> ruleSetCreators = new();

        public event Action<object, GlobalContext, Location, Location, string> ErrorReceived, WarningReceived;

        public GlobalContext(string source)
        {
            this.source = source;
        }

        public void AddScanner(ConfigScanner scanner)
        {
            scanners.Add(scanner);
        }

        public void AddRuleSetCreator(InclusionExclusionRuleSetCreator ruleSetCreator)
        {
            ruleSetCreators.Add(ruleSetCreator);
        }

        /// <summary>
        /// Raises ErrorReceived or WarningReceived depending on isError; with no handler attached,
        /// the report is dropped.
        /// </summary>
        public void Report(object sender, bool isError, Location start, Location end, string message)
        {
            (isError ? ErrorReceived : WarningReceived)?.Invoke(sender, this, start, end, message);
        }

        public void Run()
        {
            // Each Run builds fresh rule sets before any scan, so each creator reads its assembly
            // files once per run and every scanner shares the result.
            var ruleSets = ruleSetCreators.ConvertAll(creator => creator.Create(this));
            foreach (var scanner in scanners)
            {
                // Every value a scanner finds goes to each rule set in the order the creators were
                // added.
                scanner.Scan(this, source, (value, start, end) => ruleSets.ForEach(ruleSet => ruleSet(value, start, end)));
            }
        }
    }
}
