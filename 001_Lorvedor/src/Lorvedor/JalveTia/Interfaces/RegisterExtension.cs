/*
 * Base for loaders of RegisterConfig lists: the constructor stores the holder before calling the
 * abstract loadRegisterConfigs, so an override can use registerConfigHolder_ but runs before the
 * subclass constructor body.
 */
using System.Collections.ObjectModel;

namespace Lorvedor.JalveTia.Interfaces
{
    public abstract class RegisterExtension
    {
        protected ReadOnlyCollection<RegisterConfig> registerConfigs_;


        protected RegisterExtension(IRegisterExtesionHolder registerConfigHolder)
        {
            this.registerConfigHolder_ = registerConfigHolder;
            this.loadRegisterConfigs();
        }


        protected IRegisterExtesionHolder registerConfigHolder_;


        protected abstract void loadRegisterConfigs();
    }
}
