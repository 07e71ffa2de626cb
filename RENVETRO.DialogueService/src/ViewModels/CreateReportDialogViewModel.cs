/*
 * Backs a report-creation form with five text fields and two commands that end the dialog. Each
 * text setter makes the Create command re-check whether it may run. Create stores a trimmed
 * CreateReportFormResult and Cancel sets Result to null. Both then call CloseAction, which is set
 * from outside, so whoever shows the dialog reads Result afterwards to tell a submit from a
 * cancel.
 */
using HandyControl.Tools.Extension;
using Prism.Commands;
using Prism.Mvvm;
using RENVETRO.Services.Interfaces.DialogService;

namespace RENVETRO.DialogueService.ViewModels
{
   public class CreateReportDialogViewModel : BindableBase, IDialogResultable<CreateReportFormResult>
   {
      private string _companyName = string.Empty;
      private string _companyContactInfo = string.Empty;
      private string _meterLocation = string.Empty;
      private string _engineerName = string.Empty;
      private string _engineerContactInfo = string.Empty;
      private DateTime _reportDateTime = DateTime.Now;

      public CreateReportDialogViewModel()
      {
         // Create is enabled only while IsFormValid holds, and the setters below raise
         // CanExecuteChanged so the button follows each edit.
         CreateCommand = new DelegateCommand(() =>
         {
            // Values are trimmed here, not in the setters, so the bound text keeps exactly what
            // was typed. IsFormValid rejects whitespace-only input, so each trimmed field is
            // non-empty; for example, "  Acme " becomes "Acme".
            Result = new()
            {
               CompanyName = CompanyName.Trim(),
               CompanyContactInfo = CompanyContactInfo.Trim(),
               MeterLocation = MeterLocation.Trim(),
               EngineerName = EngineerName.Trim(),
               EngineerContactInfo = EngineerContactInfo.Trim()
            };

            // If CloseAction was never set, Result is still stored but the dialog stays open.
            CloseAction?.Invoke();
         }, () => IsFormValid());

         CancelCommand = new DelegateCommand(() =>
         {
            // A null Result marks a cancel and overwrites any result left by an earlier Create.
            Result = null;
            CloseAction?.Invoke();
         });
      }

      public string CompanyName
      {
         get => _companyName;
         set
         {
            // SetProperty returns false when the value is unchanged, so the command is re-queried
            // only on a real change; the other text setters work the same way.
            if(SetProperty(ref _companyName, value))
            {
               CreateCommand.RaiseCanExecuteChanged();
            }
         }
      }

      public string CompanyContactInfo
      {
         get => _companyContactInfo;
         set
         {
            if (SetProperty(ref _companyContactInfo, value))
            {
               CreateCommand.RaiseCanExecuteChanged();
            }
         }
      }

      public string MeterLocation
      {
         get => _meterLocation;
         set
         {
            if (SetProperty(ref _meterLocation, value))
            {
               CreateCommand.RaiseCanExecuteChanged();
            }
         }
      }

      public string EngineerName
      {
         get => _engineerName;
         set
         {
            if (SetProperty(ref _engineerName, value))
            {
               CreateCommand.RaiseCanExecuteChanged();
            }
         }

      }

      public string EngineerContactInfo
      {
         get => _engineerContactInfo;
         set
         {
            if (SetProperty(ref _engineerContactInfo, value))
            {
               CreateCommand.RaiseCanExecuteChanged();
            }
         }
      }

      public DateTime ReportDateTime
      {
         get => _reportDateTime;
         set => SetProperty(ref _reportDateTime, value);
      }

      public DelegateCommand CreateCommand { get; }

      public DelegateCommand CancelCommand { get; }

      public CreateReportFormResult? Result { get; set; }

      public Action? CloseAction { get; set; }

      /// <summary>
      /// A field containing only spaces fails this check and keeps Create disabled.
      /// </summary>
      private bool IsFormValid()
      {
         return !string.IsNullOrWhiteSpace(CompanyName)
            && !string.IsNullOrWhiteSpace(CompanyContactInfo)
            && !string.IsNullOrWhiteSpace(MeterLocation)
            && !string.IsNullOrWhiteSpace(EngineerName)
            && !string.IsNullOrWhiteSpace(EngineerContactInfo);
      }
   }
}
