/*
 * Shows a progress placeholder while work runs in the background, then swaps itself for the page
 * built from the result. GeneratePage only wires the work to the Loaded event. Setup runs the
 * delegate on the thread pool, reports progress to the bar, and replaces the placeholder with the
 * generated page or, on any exception, with an ErrorPage.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using NLog;

namespace Inventory.Program
{
    public partial class TaskPendingPage
    {
        /// <summary>
        /// The constructor is private, so a page can only be made through GeneratePage.
        /// </summary>
        private TaskPendingPage()
        {
            InitializeComponent();
        }

        public static TaskPendingPage GeneratePage<TArg, TResult>(
            Func<IProgress<int>, TArg, TResult> bgDelegate, TArg bgDelegateArg,
            Func<TResult, BasePage> pageGenDelegate)
        {
            var page = new TaskPendingPage();
            page.Loaded += (sender, args) => page.Setup(bgDelegate, bgDelegateArg, pageGenDelegate);
            return page;
        }

        private async Task Setup<TArg, TResult>(Func<IProgress<int>, TArg, TResult> bgDelegate, TArg bgDelegateArg,
            Func<TResult, BasePage> pageGenDelegate)
        {
            // Progress is created on the UI thread, so UpdateProgress also runs there even though
            // the delegate reports from a pool thread.
            var counter = new Progress<int>(UpdateProgress);
            try
            {
                TResult result = await Task.Run(() => bgDelegate.Invoke(counter, bgDelegateArg));

                // After the await this runs on the UI thread, and exceptions from pageGenDelegate
                // are caught by the same handler as the background work.
                ReplaceWith(pageGenDelegate.Invoke(result));
            }
            catch (Exception e)
            {
                LogManager.GetCurrentClassLogger().Error(e);

                ReplaceWith(new ErrorPage(this, e.Message));
            }
        }

        public override bool EnableMenuBar => false;
        public override bool EnableHomeButton => false;
        public override bool EnableBackButton => false;

        private void UpdateProgress(int amount)
        {
            progressBar.Value = amount;
        }
    }
}
