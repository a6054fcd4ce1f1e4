/*
 * Checks a configuration file during a build and reports what it finds to MSBuild. Execute reads
 * the file's text, hands it to a GlobalContext together with a ConfigScanner and a rule set
 * creator built from the project and default references, and then runs the context. The context's
 * error and warning events become MSBuild errors and warnings located in the file. The hasError
 * field is shared by the error handler and LogError, and it decides whether the task succeeds.
 */
using System.IO;
using System.Linq;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

namespace AppConfigVerifier.MSBuild
{
    public class Verifier : Task
    {
        public ITaskItem[] References
        {
            set
            {
                references = value.Select(item => item.ItemSpec).ToArray();
            }
        }

        public ITaskItem[] DefaultReferences
        {
            set
            {
                defaultReferences = value.Select(item => item.ItemSpec).ToArray();
            }
        }

        [Required]
        public ITaskItem Config
        {
            set
            {
                configFile = value.ItemSpec;
            }
        }

        private bool hasError;
        private string configFile;

        /// <summary>
        /// Both reference lists start empty, so the task can run when MSBuild never sets them.
        /// </summary>
        private string[] references = new string[0];
        private string[] defaultReferences = new string[0];

        public override bool Execute()
        {
            if (!File.Exists(configFile))
            {
                LogError(configFile + " not found");
                return false;
            }

            string source;

            try
            {
                source = File.ReadAllText(configFile);
            }
            catch (System.Security.SecurityException ex)
            {
                Log.LogError("Security error when accessing " + configFile + " : " + ex.Message);
                return false;
            }
            catch (IOException ex)
            {
                Log.LogError("Read error when accessing " + configFile + " : " + ex.Message);
                return false;
            }

            var globalContext = new GlobalContext(source);

            // Copies the default references and adds the location of the assembly that defines
            // string, so core types can be resolved even when no defaults are given.
            var allReferences = defaultReferences.ToList();
            allReferences.Add(typeof(string).Assembly.Location);
            var ruleSetCreator = new InclusionExclusionRuleSetCreator(references, allReferences.ToArray());

            var configScanner = new ConfigScanner();

            globalContext.AddScanner(configScanner);
            globalContext.AddRuleSetCreator(ruleSetCreator);

            globalContext.ErrorReceived += (sender, cont, startLocation, endLocation, message) =>
            {
                hasError = true;
                Log.LogError(null, null, null, configFile, startLocation.Line + 1, startLocation.Column + 1, endLocation.Line + 1, endLocation.Column + 1, message);
            };

            globalContext.WarningReceived += (sender, cont, startLocation, endLocation, message) =>
            {
                Log.LogWarning(null, null, null, configFile, startLocation.Line + 1, startLocation.Column + 1, endLocation.Line + 1, endLocation.Column + 1, message);
            };

            globalContext.Run();

            // Only errors fail the build; warnings leave hasError unchanged.
            return !hasError;
        }

        private void LogError(string message)
        {
            hasError = true;
            Log.LogError(message);
        }
    }
}
