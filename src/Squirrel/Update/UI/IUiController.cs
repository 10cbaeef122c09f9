using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Squirrel.Update.Entities.Jobs;

namespace Squirrel.Update.UI
{
    /// <summary>
    /// Opens the updater's windows. Each task completes when its window is closed, except that of
    /// the job form, which completes once the form is shown.
    /// </summary>
    public interface IUiController
    {
        Task<Form> OpenJobForm(BaseJob job, Icon icon);

        /// <summary>
        /// Closes a form that OpenJobForm returned; null does nothing.
        /// </summary>
        void HideForm(Form form);

        Task OpenInformationForm(string header, string message, Icon icon);

        Task<UninstallSettings> OpenUninstallConfirmForm();

        Task OpenUninstallSuccessForm();
    }

    public class UninstallSettings
    {
        public bool DoUninstall { get; set; }
    }
}
