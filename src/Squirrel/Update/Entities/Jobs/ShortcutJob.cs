/*
 * Creates, or in DeshortcutJob removes, the desktop and start menu shortcuts of the given exe. The
 * app name is the folder of Update.exe, and the root is that folder's parent.
 */
using System.IO;
using System.Threading.Tasks;
using Squirrel.Update.Entities.Helpers;
using Squirrel.Update.Entities.Verbs;

namespace Squirrel.Update.Entities.Jobs
{
    /// <summary>
    /// Creates the desktop and start menu shortcuts of an exe of the app that Update.exe belongs to.
    /// </summary>
    public class ShortcutJob : BaseJob
    {
        protected const ShortcutLocation Locations = ShortcutLocation.Desktop | ShortcutLocation.StartMenu;

        public override Task<int> Run(OptionsBase options)
        {
            // An empty source is passed because only the shortcut methods of the manager are used
            // here.
            using (var mgr = new UpdateManager(string.Empty, Helper.GetAppNameFromDirectory(), Path.GetDirectoryName(Helper.UpdateExeDirectory)))
                Apply(mgr, ((ExeOptions) options).Exe);
            return Task.FromResult(0);
        }

        protected virtual void Apply(UpdateManager mgr, string exe) => mgr.CreateShortcutsForExecutable(exe, Locations);
    }

    public class DeshortcutJob : ShortcutJob
    {
        /// <summary>
        /// Uses the same locations as creation, so removal undoes exactly what ShortcutJob creates.
        /// </summary>
        protected override void Apply(UpdateManager mgr, string exe) => mgr.RemoveShortcutsForExecutable(exe, Locations);
    }
}
