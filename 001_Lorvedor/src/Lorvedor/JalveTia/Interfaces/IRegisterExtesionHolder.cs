/*
 * Lets callers add or remove batches of RegisterConfig entries on an implementing object.
 */
using System.Collections.Generic;

namespace Lorvedor.JalveTia.Interfaces
{
    public interface IRegisterExtesionHolder
    {
        void addRegisterConfigs(IEnumerable<RegisterConfig> registerConfigs);
        void removeRegisterConfigs(IEnumerable<RegisterConfig> registerConfigs);
    }
}
