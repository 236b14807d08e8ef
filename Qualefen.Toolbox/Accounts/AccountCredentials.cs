/*
 * Abstract base for service-specific credentials. Subclasses implement loading, saving, login and
 * logout, and report the outcome through Status and ServiceErrorMessage, which Account reads after
 * each call. A new instance starts LoggedOut, and changing UserName raises UserNameChanged for
 * Account to relay.
 */
using System;
using System.IO;
using System.Security;
using System.Threading;
using System.Threading.Tasks;

namespace Qualefen.Toolbox.Accounts
{
    internal abstract class AccountCredentials
    {
        private EventHandler m_userNameChanged;
        private string m_userName;

        public abstract void Load(BinaryReader reader);

        public abstract void Save(BinaryWriter writer);

        public abstract Task LogInAsync(String userName, SecureString password, CancellationToken cancellationToken);

        public abstract Task LogOutAsync();

        protected AccountCredentials()
        {
            // Initialise.
            Status = AccountStatus.LoggedOut;
        }

        public AccountStatus Status { get; protected set; }

        public String ServiceErrorMessage { get; protected set; }

        public String UserName
        {
            get { return m_userName; }
            set
            {
                // Has the user name changed.
                if (value != m_userName)
                {
                    // Update.
                    m_userName = value;

                    // Notify any clients.
                    OnUserNameChanged();
                }
            }
        }

        /// <summary>
        /// The delegate is read without a lock, unlike Account's StatusChanged.
        /// </summary>
        private void OnUserNameChanged()
        {
            // Raise the event.
            if(m_userNameChanged != null)
                m_userNameChanged(this, EventArgs.Empty);
        }

        public event EventHandler UserNameChanged
        {
            add { m_userNameChanged += value; }
            remove { m_userNameChanged -= value; }
        }

        /// <summary>
        /// The default reports that nothing was cancelled; Account.CancelLogIn returns this value
        /// unchanged.
        /// </summary>
        public virtual Boolean CancelLogIn()
        {
            return false;
        }
    }
}
