/*
 * Shows each window on a new background thread in the single-threaded apartment that WinForms
 * needs, and turns the window's outcome into a Task through OnStaThread's TaskCompletionSource.
 * Dialogs run modally via ShowDialog and complete the task with the clicked DialogResult. The job
 * form runs its own message loop with Application.Run and completes the task from Shown; HideForm
 * later ends that loop by closing the form on its own thread. An exception while building or
 * showing a window faults the task instead of ending the thread.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Squirrel.Update.Entities.Jobs;
using Squirrel.Update.Resources;

namespace Squirrel.Update.UI
{
    /// <summary>
    /// Runs each window on its own STA thread, so a job goes on while its form is shown.
    /// </summary>
    internal class UiController : IUiController
    {
        public Task<Form> OpenJobForm(BaseJob job, Icon icon)
        {
            return OnStaThread<Form>(done =>
            {
                var form = new JobForm(job, icon);
                // Completing on Shown means the handle exists by the time the caller holds the
                // form, which HideForm's BeginInvoke requires.
                form.Shown += (sender, e) => done.TrySetResult(form);
                Application.Run(form);
            });
        }

        public void HideForm(Form form)
        {
            // A form may only be touched from the thread that created it, so Close is posted to
            // that thread; the disposed check keeps BeginInvoke off a form that has already
            // closed.
            if (form != null && !form.IsDisposed)
                form.BeginInvoke(new Action(form.Close));
        }

        public Task OpenInformationForm(string header, string message, Icon icon)
        {
            return OnStaThread<DialogResult>(done => done.TrySetResult(ShowDialog(header, message, icon, DialogResult.OK)));
        }

        public async Task<UninstallSettings> OpenUninstallConfirmForm()
        {
            // No is listed first, so it sits at the far right; closing the dialog with the title
            // bar's X returns Cancel, which, like No, leaves DoUninstall false.
            var result = await OnStaThread<DialogResult>(done => done.TrySetResult(
                ShowDialog(Assets.UninstallHeader, Assets.UninstallConfirmMessage, Assets.UpdateIcon, DialogResult.No, DialogResult.Yes))).ConfigureAwait(false);
            return new UninstallSettings { DoUninstall = result == DialogResult.Yes };
        }

        public Task OpenUninstallSuccessForm()
        {
            return OpenInformationForm(Assets.UninstallHeader, Assets.UninstallSuccessMessage, Assets.UpdateIcon);
        }

        /// <summary>
        /// A dialog with the message and a button for each result, the first on the right.
        /// </summary>
        private static DialogResult ShowDialog(string header, string message, Icon icon, params DialogResult[] buttons)
        {
            using (var form = new Form { Text = header, Icon = icon, ClientSize = new Size(420, 150), FormBorderStyle = FormBorderStyle.FixedDialog,
                       MaximizeBox = false, MinimizeBox = false, StartPosition = FormStartPosition.CenterScreen })
            {
                form.Controls.Add(new Label { Text = message, Bounds = new Rectangle(12, 12, 396, 90) });
                // Buttons step 85 px to the left from x=333: the first spans 333–408, 12 px in
                // from the 420 px edge, and the second spans 248–323. The caption is the enum
                // name, such as OK, Yes or No.
                for (var i = 0; i < buttons.Length; i++)
                    form.Controls.Add(new Button { Text = buttons[i].ToString(), DialogResult = buttons[i], Bounds = new Rectangle(333 - 85 * i, 112, 75, 26) });
                return form.ShowDialog();
            }
        }

        private static Task<T> OnStaThread<T>(Action<TaskCompletionSource<T>> window)
        {
            // RunContinuationsAsynchronously keeps the awaiting caller from running inline inside
            // TrySetResult; for the job form that call happens in the Shown handler on the window
            // thread and would stall its message loop.
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            // A background thread, so an open window does not keep the process alive after the
            // updater is done.
            var thread = new Thread(() =>
            {
                try
                {
                    window(done);
                }
                catch (Exception ex)
                {
                    // For the job form the result may already be set from Shown; TrySetException
                    // then returns false and the exception is not passed on.
                    done.TrySetException(ex);
                }
            }) { IsBackground = true };
            // Must be set before Start; once the thread runs, its apartment can no longer be
            // changed.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return done.Task;
        }
    }
}
