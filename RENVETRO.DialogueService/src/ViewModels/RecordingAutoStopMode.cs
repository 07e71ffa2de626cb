/*
 * Defines a public three-member enum whose implicit values run 0 to 2.
 */
namespace RENVETRO.DialogueService.ViewModels
{
    public enum RecordingAutoStopMode
    {
        Manual,
        Duration,
        RecordLimit
    }
}
