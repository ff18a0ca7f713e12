using BelveNex.Constructs.v11;

namespace BelveNex.Utilities.v11
{
    /// <summary>
    /// Secures the credentials that constructs carry between the server and its clients
    /// </summary>
    public static class TransportHelper
    {
        /// <summary>
        /// secures an e-mail trigger's mailbox user name and password for transport: FromClient, the values the client sent
        /// encrypted are made clear (<see cref="StringManager.DecryptWithMostAdvanced"/>); otherwise the values going back to
        /// the client are encrypted (<see cref="StringManager.EncryptWithMostAdvanced"/>)
        /// </summary>
        public static void SecureEmailTrigger(EmailTriggerConstruct Trigger, bool FromClient)
        {
            if (FromClient)
            {
                Trigger.Username = StringManager.DecryptWithMostAdvanced(Trigger.Username);
                Trigger.Password = StringManager.DecryptWithMostAdvanced(Trigger.Password);
            }
            else
            {
                Trigger.Username = StringManager.EncryptWithMostAdvanced(Trigger.Username);
                Trigger.Password = StringManager.EncryptWithMostAdvanced(Trigger.Password);
            }
        }
    }
}
