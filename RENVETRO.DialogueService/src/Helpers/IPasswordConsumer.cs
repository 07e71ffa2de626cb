/*
 * Receives each new password from a view; implementers own the instance.
 */
using System.Security;

namespace RENVETRO.DialogueService.Helpers
{
    public interface IPasswordConsumer
    {
        void UpdatePassword(SecureString securePassword);
    }
}
