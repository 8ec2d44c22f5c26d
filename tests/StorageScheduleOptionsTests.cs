// Storages and archives on the server's drives, schedules, server options.
using PrideTo.IPRecord.IPRThrift.IPRecordEvents;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test changes server state over the chief session through Run, reads it back through Get
    /// and checks the change against events fetched by ServerEvent, which takes the last event of a
    /// given type from the event session's list. The storage and schedule tests undo their own
    /// additions and then assert that the archive list and schedule count match what they found at
    /// the start.
    /// </summary>
    public class StorageScheduleOptionsTests : StandInTests
    {
        // ServerClientVM.SchedulesStoragesGroups: AddGroupStorage, AddStorage into it, ChangeStorage moving it back, RemoveStorage, RemoveGroupStorage.
        [Fact]
        public void StorageAddedToANewArchiveMovedAndRemoved()
        {
            // If GetListDrives(true) returns no drives, DefaultIfEmpty supplies "/" so First does
            // not throw.
            var disk = Get(s => s.GetListDrives(true)).Select(d => d.Disk).DefaultIfEmpty("/").First();
            // Single requires exactly one archive at the start; this one later receives the moved
            // storage.
            var archive = Get(s => s.GetGroupStorageList()).Single();
            var added = new IPR_GroupStorage { Id = Guid.NewGuid().ToString(), Name = "Архив 2" };
            Run(s => s.AddGroupStorage(added));
            Assert.Equal("Архив 2", ServerEvent(IPR_ServerEventType.EV_SERV_GROUPSTORAGE_ADDED).Groupstorage.Name);
            // 1 << 30 is 1073741824 bytes; it is compared later as the long 1L << 30.
            var storage = new IPR_Storage { Id = Guid.NewGuid().ToString(), Name = "Хранилище 1", Disk = disk, Limitsize = 1 << 30, Isenabled = true };
            Run(s => s.AddStorage(new IPR_StorageParam { Storage = storage, Groupid = added.Id }));
            Assert.Equal(added.Id, ServerEvent(IPR_ServerEventType.EV_SERV_NEW_STORAGE_CREATED).Storageparam.Groupid);
            Assert.Equal("Хранилище 1", Get(s => s.GetGroupStorageList()).Single(g => g.Id == added.Id).Storagelist.Single().Name);

            // Only Id and Name are sent. The assertion below expects the server to keep the
            // earlier Disk and the 1 << 30 limit, and expects Groupid to move the storage into the
            // original archive.
            Run(s => s.ChangeStorage(new IPR_StorageParam { Storage = new IPR_Storage { Id = storage.Id, Name = "Хранилище А" }, Groupid = archive.Id }));
            var moved = Get(s => s.GetGroupStorageList()).Single(g => g.Id == archive.Id).Storagelist.Single();
            Assert.Equal(("Хранилище А", disk, 1L << 30), (moved.Name, moved.Disk, moved.Limitsize));
            // After the move, the new archive must be left with no storages.
            Assert.Empty(Get(s => s.GetGroupStorageList()).Single(g => g.Id == added.Id).Storagelist);

            Run(s => s.RemoveStorage(storage.Id));
            // The storage goes before its former archive. The archive's removal event carries the
            // archive id in Strparam.
            Run(s => s.RemoveGroupStorage(added.Id));
            Assert.Equal(added.Id, ServerEvent(IPR_ServerEventType.EV_SERV_GROUPSTORAGE_REMOVED).Strparam);
            // Only the original archive should remain, and it should be empty again.
            Assert.Empty(Get(s => s.GetGroupStorageList()).Single().Storagelist);
        }

        // AddSchedule (new id), EditSchedule (AddSchedule with the same id), RemoveScheduleOnServer; the client reloads on the events.
        [Fact]
        public void ScheduleAddedEditedAndRemoved()
        {
            int before = Get(s => s.ListSchedules()).Count;
            // Seven days of 24 hourly states. Days 0 to 4 record always and days 5 and 6 do not,
            // so Week[6][12] is NO.
            var week = Enumerable.Range(0, 7).Select(d => Enumerable.Repeat(d < 5 ? IPR_RecordState.IPR_RECORD_STATE_ALWAYS : IPR_RecordState.IPR_RECORD_STATE_NO, 24).ToList()).ToList();
            var schedule = new IPR_Schedule { Id = Guid.NewGuid().ToString(), Name = "Будни", Week = week };
            Run(s => s.AddSchedule(schedule));
            // The id of the added schedule is read from the Strparam of the
            // EV_SERV_ADD_FILE_TO_PLAY_LIST event.
            var id = ServerEvent(IPR_ServerEventType.EV_SERV_ADD_FILE_TO_PLAY_LIST).Strparam;
            Assert.Equal(("Будни", IPR_RecordState.IPR_RECORD_STATE_NO), (Get(s => s.GetSchedule(id)).Name, Get(s => s.GetSchedule(id)).Week[6][12]));

            schedule.Name = "Рабочие дни";
            // Sending the same Id again counts as an edit. The count check below, before + 1,
            // shows that no second schedule was created.
            Run(s => s.AddSchedule(schedule));
            Assert.Equal("Рабочие дни", Get(s => s.GetSchedule(ServerEvent(IPR_ServerEventType.EV_SERV_ADD_FILE_TO_PLAY_LIST).Strparam)).Name);
            Assert.Equal(before + 1, Get(s => s.ListSchedules()).Count);

            Run(s => s.RemoveSchedule(id));
            // Removal is reported by EV_SERV_DEL_FILE_FROM_PLAY_LIST, and the count returns to its
            // starting value.
            Assert.Equal(id, ServerEvent(IPR_ServerEventType.EV_SERV_DEL_FILE_FROM_PLAY_LIST).Strparam);
            Assert.Equal(before, Get(s => s.ListSchedules()).Count);
        }

        // ServerClientVM.DevicesAndOptions and ServerClientVM.PicturesAndIntegrations: each option set is read back where the client reads it, and reported.
        [Fact]
        public void ServerOptionsAreSetReadBackAndReported()
        {
            Run(s => s.SetLogLevel(IPR_LogLevel.IPR_LL_DEBUG));
            Run(s => s.SetServerStoringPeriodParam(new IPR_StoringPeriod { PlateDays = 30, EventDays = 7 }));
            Run(s => s.SetHTTPApiServerOptions(new IPR_HTTPApiServerOptions { IsLaunch = true, Port = 8090 }));
            Run(s => s.SetApiCheckPlateOptions(new IPR_ApiCheckPlateOptions { IsCheck = true, Address = "http://check" }));
            Run(s => s.SetServerPlateDetectorParam(new IPR_PlateDetectorOptions { IsSaveNotautenticPicture = true }));
            Run(s => s.SetSmtpOptions(new IPR_SMTPClientOptions { Host = "smtp.local", Port = 587, User = "u", Password = "p", Sender = "a@b" }));
            Run(s => s.SetWebmoikaIntegrationOptions(new IPR_WebmoikaIntegrationOptions { IsEnabled = true, Clientid = "c", Officeid = "o", Url = "http://w" }));
            Run(s => s.SetMoyamoikaIntegrationOptions(new IPR_MoyamoikaIntegrationOptions { IsEnabled = true, User = "m", Password = "p", Url = "http://m" }));
            // Of all the settings above, only the storing-period change is checked through its
            // event.
            Assert.Equal(7, ServerEvent(IPR_ServerEventType.EV_SERV_STORING_PERIOD_CHANGED).StoringPeriod.EventDays);

            var si = Get(s => s.GetServerInfo());
            // GetServerInfo returns several option groups at once. The log level is read through
            // its own call.
            Assert.Equal((IPR_LogLevel.IPR_LL_DEBUG, 30, 8090, "http://check", true), (Get(s => s.GetLogLevel()), si.StoringPeriod.PlateDays, si.HTTPApiServerOptions.Port, si.ApiCheckPlateOptions.Address, si.PlateDetectorOptions.IsSaveNotautenticPicture));
            Assert.Equal(("smtp.local", "o", "http://m"), (Get(s => s.GetSmtpOptions()).Host, Get(s => s.GetWebmoikaIntergationOptions()).Officeid, Get(s => s.GetMoyamoikaIntergationOptions()).Url));

            Run(s => s.RestartServer());
            // The result is discarded. Last throws if no EV_SERV_RESTART event exists, so this
            // call alone acts as the assertion.
            ServerEvent(IPR_ServerEventType.EV_SERV_RESTART);
        }
    }
}
