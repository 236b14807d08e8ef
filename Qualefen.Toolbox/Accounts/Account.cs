/*
 * Abstract base for an account that wraps a credentials object and republishes that object's state
 * as change-notifying properties. LogInAsync sets LoggingIn, awaits the credentials login, and
 * maps the resulting credentials status to an AccountLoginResult. On success it first awaits the
 * derived OnLoggedInAsync, which may set FirstName, Surname and LoginMessage. After the mapping it
 * copies the credentials status into Status. Load and Save use the same field order: version,
 * credentials, then the two names. UserName has no field of its own and is read straight from the
 * credentials, so its notification comes from the credentials' UserNameChanged event.
 */
using Microsoft.Practices.Prism.ViewModel;
using DordaVio;
using System;
using System.IO;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;

namespace Qualefen.Toolbox.Accounts
{
    public abstract class Account : NotificationObject, IDisposable
    {
        /// <summary>
        /// Highest persistence version Load accepts and the only one Save writes; version 1 records
        /// carry no name strings.
        /// </summary>
        private const int s_currentVersion = 2;
        private AccountStatus m_status;
        /// <summary>
        /// Backing delegate for StatusChanged; every add, remove and read goes through
        /// m_statusChangedLock.
        /// </summary>
        private EventHandler m_statusChanged;
        private readonly object m_statusChangedLock = new object();
        private string m_firstName;
        private string m_surname;

        /// <summary>
        /// Credentials must be non-null, because its event is subscribed immediately; the
        /// subscription is released in Dispose(true).
        /// </summary>
        internal Account(AccountType type, AccountCredentials credentials)
        {
            // Initialisation.
            Type = type;
            Credentials = credentials;
            // The credentials' delegate holds a reference to this account until Dispose unhooks
            // it.
            Credentials.UserNameChanged += Credentials_UserNameChanged;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(Boolean disposing)
        {
            // Should we perform cleanup.
            if (disposing)
            {
                // Unhook event handlers.
                Credentials.UserNameChanged -= Credentials_UserNameChanged;
            }
        }

        public AccountType Type { get; private set; }

        /// <summary>
        /// The setter only raises notifications when the value differs, so reassigning the current
        /// status is a no-op.
        /// </summary>
        public AccountStatus Status
        {
            get { return m_status; }
            protected set
            {
                // Has the status changed.
                if (value != m_status)
                {
                    // Update.
                    m_status = value;

                    // Notify any clients.
                    OnStatusChanged();
                }
            }
        }

        /// <summary>
        /// The delegate is copied under the lock and invoked outside it, so handlers run on a
        /// stable snapshot and can subscribe or unsubscribe without contending for the lock.
        /// StatusChanged is raised before PropertyChanged for Status.
        /// </summary>
        private void OnStatusChanged()
        {
            EventHandler statusChanged;
            lock (m_statusChangedLock)
                statusChanged = m_statusChanged;

            // Raise the event.
            if (statusChanged != null)
                statusChanged(this, EventArgs.Empty);

            // Raise the notify property changed event as well.
            RaisePropertyChanged(() => Status);
        }

        public event EventHandler StatusChanged
        {
            add { lock (m_statusChangedLock)m_statusChanged += value; }
            remove { lock (m_statusChangedLock)m_statusChanged -= value; }
        }

        public String FirstName
        {
            get { return m_firstName; }
            protected set
            {
                // Has the first name changed.
                if (value != m_firstName)
                {
                    // Update.
                    m_firstName = value;

                    // Notify any clients.
                    OnFirstNameChanged();
                }
            }
        }

        private void OnFirstNameChanged()
        {
            // Raise the notify property changed event.
            RaisePropertyChanged(() => FirstName);
        }

        public String Surname
        {
            get { return m_surname; }
            protected set
            {
                // Has the surname changed.
                if (value != m_surname)
                {
                    // Update.
                    m_surname = value;

                    // Notify any clients.
                    OnSurnameChanged();
                }
            }
        }

        private void OnSurnameChanged()
        {
            // Raise the notify property changed event.
            RaisePropertyChanged(() => Surname);
        }

        /// <summary>
        /// Read through to Credentials.UserName, so only the credentials object can change it.
        /// </summary>
        public String UserName
        {
            get { return Credentials.UserName; }
        }

        private void OnUserNameChanged()
        {
            // Raise the notify property changed event.
            RaisePropertyChanged(() => UserName);
        }

        /// <summary>
        /// True when logged out or after any failed attempt, false while logging in or logged in; a
        /// status value outside these seven throws rather than guessing.
        /// </summary>
        public Boolean CanLogIn
        {
            get
            {
                switch (Status)
                {
                    case AccountStatus.LoggedOut:
                    case AccountStatus.LoginFailedServerUnreachable:
                    case AccountStatus.LoginFailedInvalidCredentials:
                    case AccountStatus.LoginFailedTimedOut:
                    case AccountStatus.LoginFailedServiceError:
                        return true;

                    case AccountStatus.LoggingIn:
                    case AccountStatus.LoggedIn:
                        return false;

                    default:
                        throw new UnexpectedEnumValueException("Status", (Int32)Status, typeof(AccountStatus));
                }
            }
        }

        /// <summary>
        /// True only in the LoggedIn state; any unlisted enum value throws
        /// UnexpectedEnumValueException.
        /// </summary>
        public Boolean CanLogOut
        {
            get
            {
                switch (Status)
                {
                    case AccountStatus.LoggedIn: return true;

                    case AccountStatus.LoggedOut:
                    case AccountStatus.LoggingIn:
                    case AccountStatus.LoginFailedServerUnreachable:
                    case AccountStatus.LoginFailedInvalidCredentials:
                    case AccountStatus.LoginFailedTimedOut:
                    case AccountStatus.LoginFailedServiceError:
                        return false;

                    default:
                        throw new UnexpectedEnumValueException("Status", (Int32)Status, typeof(AccountStatus));
                }
            }
        }

        /// <summary>
        /// Cleared at the start of each LogInAsync; whatever the derived class leaves here becomes
        /// the Message of a successful result.
        /// </summary>
        protected String LoginMessage { get; set; }

        internal AccountCredentials Credentials { get; private set; }

        /// <summary>
        /// Reads the fields in the order Save writes them. A version above 2 throws before anything
        /// else is read. A version of 1 or lower reads only the credentials and leaves FirstName
        /// and Surname as they were. Status is then copied from the credentials, which raises
        /// StatusChanged if it differs.
        /// </summary>
        public void Load(BinaryReader reader)
        {
            // Read the persistence version.
            Int32 version = reader.ReadInt32();

            // Check that this is an account version we know.
            if (version > s_currentVersion)
                throw new InvalidOperationException("Invalid persistence version");

            // Read the credentials.
            Credentials.Load(reader);

            // Check the version.
            if(version > 1)
            {
                // Read first name and surname.
                FirstName = reader.ReadString();
                // Assigning through the properties raises PropertyChanged for each name that
                // changed.
                Surname = reader.ReadString();
            }

            // Update status.
            Status = Credentials.Status;
        }

        /// <summary>
        /// Always writes version 2 with both names. Null names are stored as empty strings, because
        /// BinaryWriter.Write(string) rejects null, so they load back as empty rather than null.
        /// </summary>
        public void Save(BinaryWriter writer)
        {
            // Write the persistence version.
            writer.Write(s_currentVersion);

            // Write the credentials.
            Credentials.Save(writer);

            // Write the profile data.
            writer.Write(FirstName ?? String.Empty);
            writer.Write(Surname ?? String.Empty);
        }

        /// <summary>
        /// A null or empty userName throws before Status changes. Otherwise the outcome is decided
        /// entirely by Credentials.Status once the credentials login completes.
        /// </summary>
        public async Task<AccountLoginResult> LogInAsync(String userName, SecureString password, CancellationToken cancellationToken)
        {
            // Validate parameters.
            if (String.IsNullOrEmpty(userName))
                throw new ArgumentNullException("userName");

            // Update status.
            Status = AccountStatus.LoggingIn;

            // Initialise.
            LoginMessage = String.Empty;

            // Log in to the credentials.
            await Credentials.LogInAsync(userName, password, cancellationToken);

            // Initialise.
            AccountLoginResult result = null;

            // Check the outcome of the credentials log in.
            switch (Credentials.Status)
            {
                // OnLoggedInAsync runs while Status is still LoggingIn; result stays null here and
                // becomes a success carrying LoginMessage below.
                case AccountStatus.LoggedIn:
                    {
                        // Complete the login process (the derived class may require further steps).
                        await OnLoggedInAsync();
                    }
                    break;

                // Failed credentials states each become an unsuccessful result with a resource
                // message describing the failure.
                case AccountStatus.LoginFailedInvalidCredentials:
                    result = new AccountLoginResult(false, Properties.Resources.LoginFailedInvalidCredentials);
                    break;

                case AccountStatus.LoginFailedTimedOut:
                    result = new AccountLoginResult(false, Properties.Resources.LoginFailedTimedOut);
                    break;

                case AccountStatus.LoginFailedServerUnreachable:
                    result = new AccountLoginResult(false, Properties.Resources.LoginFailedServerUnreachable);
                    break;

                // Service errors use the message reported by the credentials rather than a fixed
                // resource string.
                case AccountStatus.LoginFailedServiceError:
                    result = new AccountLoginResult(false, Credentials.ServiceErrorMessage);
                    break;

                // A credentials status of LoggedOut, or any state not listed, after an attempt
                // means the attempt produced no outcome, so this throws.
                case AccountStatus.LoggedOut:
                default:
                    throw new InvalidOperationException("The service isn't in a valid state following a login attempt");
            }

            // Did the login succeed.
            if(result == null)
            {
                // Initialise the final result.
                result = new AccountLoginResult(true, LoginMessage);
            }

            // Update our status to match the service.
            Status = Credentials.Status;

            // Return the result.
            return result;
        }

        /// <summary>
        /// Returns whatever the credentials report; the base credentials always return false.
        /// </summary>
        public Boolean CancelLogIn()
        {
            // Cancel any log in.
            return Credentials.CancelLogIn();
        }

        /// <summary>
        /// The service logout is skipped only when the credentials are exactly LoggedOut, so failed
        /// states still call it. OnLoggedOut and the LoggedOut status are applied in every case.
        /// </summary>
        public async Task LogOutAsync()
        {
            // Check the current status.
            if (Credentials.Status != AccountStatus.LoggedOut)
            {
                // Log out of the service.
                await Credentials.LogOutAsync();
            }

            // Notify the derived class.
            OnLoggedOut();

            // Update status.
            Status = AccountStatus.LoggedOut;
        }

        /// <summary>
        /// Runs before Status becomes LoggedOut, so overrides still see the previous status.
        /// </summary>
        protected virtual void OnLoggedOut()
        {
        }

        private void Credentials_UserNameChanged(object sender, EventArgs e)
        {
            // Notify any clients.
            OnUserNameChanged();
        }

        /// <summary>
        /// Called by LogInAsync only when the credentials report LoggedIn; any exception it throws
        /// propagates out of LogInAsync.
        /// </summary>
        protected abstract Task OnLoggedInAsync();
    }
}
