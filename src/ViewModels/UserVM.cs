using System;
using System.Security.Cryptography;

namespace PrideTo.IPRecord.Main.ViewModels
{
    /// <summary>
    /// Presents the logged-in user of one server connection for binding. Login, Pass,
    /// IsRememberPass and Encrypt read and write straight through to Server.ServerClient.User, so
    /// this object keeps no copies of them. Pass hashes a plain password into Base64 SHA1 once and
    /// marks it as hashed. Changing IsRememberPass saves the server list at once. UpdateServerUser
    /// fetches the server-side user record, but only for ServerClientVM connections.
    /// </summary>
    public class UserVM : ViewModelBase
    {
        protected IPR_UserVM _serverUser;
        private ServerClientBaseVM _server;

        public UserVM(ServerClientBaseVM server)
        {
            // Checked first because the Pass assignment below already goes through Server.
            if (server == null) throw new ArgumentNullException("server");
            _server = server;
            // Passing the stored value through the setter hashes it if it is still plain text and
            // raises the Pass and Encrypt notifications.
            Pass = Server.ServerClient.User.Pass;
        }

        public IPR_UserVM ServerUser
        {
            get { return _serverUser; }
            protected set
            {
                // A reference comparison, so assigning the same instance again raises no
                // notification.
                if (value == _serverUser) return;
                _serverUser = value;
                OnPropertyChanged("ServerUser");
            }
        }

        public Models.User User
        {
            get
            {
                return Server.ServerClient.User;
            }
        }

        public ServerClientBaseVM Server
        {
            get
            {
                return _server;
            }
        }

        public bool IsRememberPass
        {
            get { return Server.ServerClient.User.IsRememberPass; }
            set
            {
                if (value == Server.ServerClient.User.IsRememberPass) return;
                Server.ServerClient.User.IsRememberPass = value;
                // The whole server list is written out on every change of this flag.
                Server.Main.SerializeServerClientListToXML();
                OnPropertyChanged("IsRememberPass");
            }
        }

        public string Login
        {
            get { return Server.ServerClient.User.Login; }
            set
            {
                if (value == Server.ServerClient.User.Login) return;
                Server.ServerClient.User.Login = value;
                OnPropertyChanged("Login");
            }
        }

        public string Pass
        {
            get { return Server.ServerClient.User.Pass; }
            set
            {
                // Once IsBase64HashPass is true, later assignments change nothing; only the
                // notifications fire. For example, setting "secret" stores its hash and sets the
                // flag, and a later "other" is dropped. Null or empty clears the stored pass
                // without setting the flag.
                if (!Server.ServerClient.User.IsBase64HashPass)
                {
                    if (value == "" || value == null)
                        Server.ServerClient.User.Pass = "";
                    else
                    {
                        Server.ServerClient.User.Pass = Models.User.GetBase64SHA1Hash(value);
                        Server.ServerClient.User.IsBase64HashPass = true;
                    }
                }
                OnPropertyChanged("Pass");
                // Encrypt has no setter of its own, so it is re-announced here next to Pass.
                OnPropertyChanged("Encrypt");
            }
        }

        public string Encrypt
        {
            get { return Server.ServerClient.User.Encrypt; }
        }

        public void UpdateServerUser()
        {
            // For other server types ServerUser keeps whatever value it already had.
            if (Server is ServerClientVM)
            {
                ServerUser = (Server as ServerClientVM).GetUserByLogin(Login);
            }
        }
    }
}
