using RENVETRO.Core.UserControls;

namespace RENVETRO.Modules.Demo.Views;
/// <summary>
/// This class is the UI for the <see cref="ViewModels.PasswordManagerViewModel"/> class.
/// </summary>
public partial class PasswordManagerView : GenericFrame
{
    #region Public Constructors
    /// <summary>Initializes a new instance of the <see cref="PasswordManagerView"/> class.</summary>
    public PasswordManagerView() => InitializeComponent();
    #endregion
}
