/*
 * Base validator for new configuration names. Reserved names come from ConfigurationUtil and match
 * case-insensitively, and blank or whitespace-only names count as empty. The used-name checks are
 * no-op hooks that QtsConfigurationNameValidator overrides with a list filled from the server.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrataTo.Analysis;

namespace BrataTo.IdentityManagement
{
    public class ConfigurationNameValidator
    {
        protected List<string> usedNames = [];

        public bool IsReservedName(string newConfigName)
        {
            return ConfigurationUtil.GetSeldenoConfigNames().Any(
                    seldenoConfigName => string.Equals(seldenoConfigName, newConfigName, System.StringComparison.OrdinalIgnoreCase)
                );
        }

        public bool IsEmpty(string newConfigName)
        {
            return string.IsNullOrWhiteSpace(newConfigName);
        }

        public virtual bool IsUsedName(string configName)
        {
            return false;
        }

        public virtual Task RefreshUsedNamesAsync()
        {
            return Task.CompletedTask;
        }
    }
}
