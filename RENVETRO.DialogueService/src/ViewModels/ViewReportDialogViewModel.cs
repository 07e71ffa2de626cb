/*
 * Backs a read-only dialog that shows a fetched commissioning report, whose Title defaults to
 * "View Report". Both commands close the dialog, and the caller tells them apart by Result: true
 * means the user asked to download the CSV, and false means a plain close.
 */
using RENVETRO.DataModels.DB;
using HandyControl.Tools.Extension;
using Prism.Commands;
using Prism.Mvvm;

namespace RENVETRO.DialogueService.ViewModels
{
    /// <summary>
    /// View-model for the offline View Report dialog.
    /// Exposes the fetched report plus Download commands.
    /// </summary>
    public class ViewReportDialogViewModel : BindableBase, IDialogResultable<bool>
    {
        private CommissioningReportDetail _detail;
        private string _title = "View Report";

        public ViewReportDialogViewModel()
        {
            CloseCommand = new DelegateCommand(() =>
            {
                Result = false;
                CloseAction?.Invoke();
            });

            // Only Result is set here; the download itself is left to the caller after the dialog
            // closes.
            DownloadCsvCommand = new DelegateCommand(() =>
            {
                Result = true;
                CloseAction?.Invoke();
            });
        }

        #region Bindable Properties

        public CommissioningReportDetail Detail
        {
            get => _detail;
            set => SetProperty(ref _detail, value);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        #endregion

        #region Commands

        public DelegateCommand CloseCommand { get; }
        public DelegateCommand DownloadCsvCommand { get; }

        #endregion

        #region IDialogResultable

        public bool Result { get; set; }
        public System.Action CloseAction { get; set; }

        #endregion
    }
}
