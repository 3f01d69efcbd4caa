/*
 * Base for register extensions: keeps the holder, then has the subclass load register
 * configurations during construction.
 */
using System.Windows;
using System.Collections.ObjectModel;

namespace JalveTia.Interfaces
{
	public abstract class RegisterExtension
	{
		protected IRegisterExtesionHolder registerConfigHolder_;
		protected ReadOnlyCollection<Classes.RegisterConfig> registerConfigs_;

		protected RegisterExtension(IRegisterExtesionHolder registerConfigHolder)
		{
			registerConfigHolder_ = registerConfigHolder;

			// Runs before any derived constructor body, so the override cannot rely on state that
			// body sets.
			loadRegisterConfigs();
		}

		protected abstract void loadRegisterConfigs();
	}
}
