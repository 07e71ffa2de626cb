/*
 * Contract through which a view model decides whether closing may proceed.
 */
namespace IEEE519.Modules.MainModule.ViewModels
{
	public interface IPromptSaveOnClose
	{
		bool ConfirmClose();
	}
}
