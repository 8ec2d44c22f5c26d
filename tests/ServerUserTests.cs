// The server list in the config file, finding, signing in to and renaming a server, users and groups, licence; refusals.
using System.Xml.Serialization;
using PrideTo.IPRecord.IPRThrift;
using PrideTo.IPRecord.IPRThrift.IPRecordErrors;
using PrideTo.IPRecord.IPRThrift.IPRecordEvents;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Models;
using Xunit;

namespace Tests
{
    public class ServerUserTests : StandInTests
    {
        // MainViewModel.SerializeServerClientListToXML / DeserializeServerClientListFromXML, then sign-in with what was loaded.
        [Fact]
        public void SavedServerListKeepsThePasswordEncryptedAndSignsInAfterLoading()
        {
            var server = new ServerClient { ID = Guid.NewGuid(), ConnectStr = "127.0.0.1", Port = Port, DisplayName = "Склад", ServerReconnectType = EServerReconnectType.Always };
            // Pass is set to the hashed password; the check below shows that value never appears
            // in the saved XML.
            server.User.Pass = Hash("admin");
            var forgotten = new ServerClient();
            // A second client with the password not remembered must load back with a null Pass.
            forgotten.User.IsRememberPass = false;
            var xml = new XmlSerializer(typeof(List<ServerClient>));
            var file = new StringWriter();
            xml.Serialize(file, new List<ServerClient> { server, forgotten });
            Assert.DoesNotContain(Hash("admin"), file.ToString());

            // Loading gives back the hash and IsBase64HashPass, so the loaded Pass can go straight
            // to sign-in without hashing again.
            var loaded = (List<ServerClient>)xml.Deserialize(new StringReader(file.ToString()));
            Assert.Equal((server.ID, Port, "Склад", EServerReconnectType.Always), (loaded[0].ID, loaded[0].Port, loaded[0].DisplayName, loaded[0].ServerReconnectType));
            Assert.Equal(Hash("admin"), loaded[0].User.Pass);
            Assert.True(loaded[0].User.IsBase64HashPass);
            Assert.Null(loaded[1].User.Pass);
            // The manager SignIn returns is closed at once; only that the sign-in succeeds
            // matters.
            SignIn(loaded[0].User.Login, loaded[0].User.Pass, loaded[0].ConnectStr, loaded[0].Port).CloseChiefAndEventService();
        }

        // ServerClientVM.Search before sign-in, then rename (reported to the event session), online users and Disconnect.
        [Fact]
        public void ServerIsFoundRenamedAndDisconnected()
        {
            // A manager of its own that never signs in.
            var search = new ThriftServiceManager();
            string ip = null, host = null;
            bool isLocal = false;
            search.InitSessionParamFindIP("localhost", Port, ref ip, ref host, ref isLocal);
            IPR_ServerInfo si = null;
            // GetServerInfo answers on the chief connection without sign-in.
            search.ChiefService.Execute(() => si = search.ChiefService.GetServerInfo());
            Assert.Equal(("127.0.0.1", true), (ip, isLocal));
            Assert.NotEqual(Guid.Empty, new Guid(si.Id));
            // __isset.plateDetectorOptions means the field was sent.
            Assert.True(si.Capabilities.IsVideoRecorder && si.Capabilities.IsPlateReader && si.__isset.plateDetectorOptions);

            Run(s => s.ChangeServerName("Склад 2"));
            // The new name reaches the event connection in Strparam.
            Assert.Equal("Склад 2", ServerEvent(IPR_ServerEventType.EV_SERV_DISPLAY_NAME).Strparam);
            Assert.Equal("Склад 2", Get(s => s.GetServerInfo()).Name);
            Assert.Single(Get(s => s.GetOnlineUsers()));
            Run(s => s.Disconnect());
            // After Disconnect the session's next call is refused with IPR_Exception.
            Assert.Throws<IPR_Exception>(() => Run(s => s.GetUserList()));
        }

        // IPR_UserGroupAddVM adds a group with its user; EditUserOnServer moves the user; removal by login and id.
        [Fact]
        public void UserAndGroupAddedEditedAndRemoved()
        {
            // The group id is made on the client, and the user is linked to it by Usergroupid in
            // the next call.
            var group = new IPR_UserGroup { Id = Guid.NewGuid().ToString(), Name = "Операторы", Privilege = new HashSet<IPR_PrivilegeRights> { IPR_PrivilegeRights.DEVICE_VIEW } };
            Run(s => s.AddEditUserGroup(group));
            Run(s => s.AddEditUser(new IPR_User { Login = "op", Password = Hash("pw"), Usergroupid = group.Id }));
            Assert.Equal(group.Privilege, ServerEvent(IPR_ServerEventType.EV_SERV_USERGROUP_ADD_EDIT).Usergroup.Privilege);
            // The new user can sign in with the hashed password at once.
            SignIn("op", Hash("pw")).CloseChiefAndEventService();

            // Single expects exactly one other group, so the server must hold just one group
            // before this test adds its own.
            var admins = Get(s => s.GetUserGroupList()).Single(g => g.Id != group.Id);
            var op = Get(s => s.GetUserList()).Single(u => u.Login == "op");
            op.Usergroupid = admins.Id;
            // AddEditUser serves for editing too: the user read back, with its group changed, is
            // sent whole.
            Run(s => s.AddEditUser(op));
            Assert.Equal(admins.Id, ServerEvent(IPR_ServerEventType.EV_SERV_USER_ADD_EDIT).User.Usergroupid);
            SignIn("op", Hash("pw")).CloseChiefAndEventService();

            Run(s => s.RemoveUser("op"));
            Run(s => s.RemoveUserGroup(group.Id));
            // The removal event names the user by login in Strparam.
            Assert.Equal("op", ServerEvent(IPR_ServerEventType.EV_SERV_USER_REMOVED).Strparam);
            Assert.DoesNotContain(Get(s => s.GetUserGroupList()), g => g.Id == group.Id);
            // The removed user can no longer sign in.
            Assert.Throws<IPR_Exception>(() => SignIn("op", Hash("pw")));
        }

        // ServerClientBaseVM.GetLicenceParam, ActivationVM.GetHWCode and GenerateLicenceFile: nothing passes the licence check.
        [Fact]
        public void NoLicenceIsReportedAndActivationIsRefused()
        {
            var licence = Get(s => s.GetLicenceParam());
            // Without a licence the limits are zero and demo mode is off.
            Assert.Equal((0, 0, false), (licence.MaxDeviceCount, licence.MaxPlateReaderCount, licence.IsDemoMode));
            string code = null;
            OnNewSession(s => code = s.GetHWCode(new IPR_LicenceActivationParams { Fio = "Иванов", Organization = "ООО", Phone = "1", SerialList = new List<string>() }));
            Assert.NotEmpty(code);
            // The hardware code just obtained is still not accepted, and the refusal carries a
            // non-empty message.
            Assert.NotEmpty(Assert.Throws<IPR_Exception>(() => OnNewSession(s => s.GenerateLicenceFile(code))).Mymessage);
        }

        // Refusals come as IPR_Exception with the server's message and level, and the session goes on.
        [Fact]
        public void RefusalsComeAsIPR_ExceptionWithMessageAndLevel()
        {
            var unknown = Assert.Throws<IPR_Exception>(() => SignIn("nobody", Hash("admin")));
            var unhashed = Assert.Throws<IPR_Exception>(() => SignIn("admin", "admin"));
            var missing = Assert.Throws<IPR_Exception>(() => Run(s => s.GetParam("no-such-camera")));
            Assert.All(new[] { unknown, unhashed, missing }, e => Assert.NotEmpty(e.Mymessage));
            // An unknown login and an unhashed password both come back as warnings, a missing
            // camera as an error.
            Assert.Equal((IPR_ExeptionLevel.Warning, IPR_ExeptionLevel.Warning, IPR_ExeptionLevel.Error), (unknown.Level, unhashed.Level, missing.Level));
            // The Ping afterwards shows refusals leave the session usable.
            Run(s => s.Ping());
        }
    }
}
