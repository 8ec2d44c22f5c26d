// The server journal searched by period with an event's picture, and the server's data exported part by part.
using PrideTo.IPRecord.IPRThrift.IPRecordErrors;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using Xunit;

namespace Tests
{
    public class JournalExportTests : StandInTests
    {
        // ServerJournalManagerVM.Search (period as ticks, checked types) on its own session; ServerJournalEventVM.ShowWindow asks for the picture.
        [Fact]
        public void JournalEventIsFoundInItsPeriodWithItsPicture()
        {
            var camera = AddCamera("rtsp://camera-10/");
            // Running a SET_CAM_PICTURE action directly for the camera is what puts a picture
            // event into the journal.
            Run(s => s.ExecuteAction(new IPR_ExecutingAction { Name = "Снимок", Type = IPR_ExecutingActionType.SET_CAM_PICTURE, GetCamPicture = new IPR_EAT_GetCamPicture { Camid = camera } }));
            // Builds a search window relative to now in hours: Period(-1, 1) spans the event,
            // Period(1, 2) lies wholly in the future and finds nothing; TypeList keeps other
            // journal event types away from Single.
            IPR_ServerJournalSearchParams Period(int fromHours, int toHours) => new IPR_ServerJournalSearchParams { StartTime = DateTime.Now.AddHours(fromHours).Ticks,
                FinishTime = DateTime.Now.AddHours(toHours).Ticks, TypeList = new List<IPR_ServerJournalEventType> { IPR_ServerJournalEventType.SJET_CAM_PICTURE } };
            List<IPR_ServerJournalEvent> found = null;
            OnNewSession(s => found = s.ServerJournalEventsList(Period(-1, 1)));
            var ev = found.Single();
            Assert.Empty(Get(s => s.ServerJournalEventsList(Period(1, 2))));
            var picture = Get(s => s.GetJournalCamPicture(new IPR_GetJournalCamPictureParam { IdEvent = ev.IdEvent })).Picture;
            // Only the leading bytes are compared, so any picture content after them passes.
            Assert.Equal(new byte[] { 137, 80, 78, 71 }, picture.Take(4));
            // With one event in the journal, IdEvent + 1 names no event and the request is
            // refused.
            Assert.Throws<IPR_Exception>(() => Run(s => s.GetJournalCamPicture(new IPR_GetJournalCamPictureParam { IdEvent = ev.IdEvent + 1 })));
        }

        // ExportServerDataVM.GetServerData: ExportServerData, then GetExportServerDataPart from FirstPart along NextPart until COMPLETE, one file per name.
        [Fact]
        public void ServerDataIsExportedPartByPartUntilComplete()
        {
            var param = new IPR_ESD_Param { TimeFrom = DateTime.Now.AddDays(-1).Ticks, TimeTo = DateTime.Now.AddDays(1).Ticks, Logs = new IPR_GetLogParam { Server = true },
                Dumps = new IPR_GetDumpsParam(), Configs = new IPR_GetConfigParam { Server = true, Users = true }, Bases = new IPR_GetDataBaseParam { Journal = true } };
            var files = new Dictionary<string, MemoryStream>();
            IPR_ESD_PartOptions options = null;
            IPR_ESD_PartResult result = null;
            int parts = 0;
            OnNewSession(s =>
            {
                options = s.ExportServerData(param);
                var part = options.FirstPart;
                // do-while so FirstPart is always fetched; the loop ends on any status other than
                // IN_PROGRESS, though an ERROR fails the assert first.
                do
                {
                    result = s.GetExportServerDataPart(part);
                    parts++;
                    Assert.NotEqual(IPR_ESD_Status.ERROR, result.Status);
                    (files.TryGetValue(result.Part.Filename, out var f) ? f : files[result.Part.Filename] = new MemoryStream()).Write(result.Part.Data);
                    part = result.NextPart;
                } while (result.Status == IPR_ESD_Status.IN_PROGRESS);
            });
            Assert.Equal(IPR_ESD_Status.COMPLETE, result.Status);
            // Parts equal TotalFiles, so here each file arrives as one part; the summed stream
            // lengths equal TotalSize.
            Assert.Equal((options.TotalFiles, options.TotalSize), (parts, files.Values.Sum(f => f.Length)));
            // Sorted names: logs and configs come from the Server and Users flags, the base from
            // Journal, and the empty dumps parameter adds no file.
            Assert.Equal(new[] { "base/journal.txt", "config/server.txt", "config/users.txt", "logs/server.log" }, files.Keys.Order());
            Assert.NotEqual(0, files["config/users.txt"].Length);

            OnNewSession(s => s.ExportServerData(new IPR_ESD_Param()));
            // A new export started with an empty parameter leaves the earlier FirstPart answering
            // ERROR.
            Assert.Equal(IPR_ESD_Status.ERROR, Get(s => s.GetExportServerDataPart(options.FirstPart)).Status);
        }
    }
}
