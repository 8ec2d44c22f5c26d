// Cameras on the server and their archive, and a saved live-view template whose camera answers the live picture loop.
using System.Xml.Serialization;
using PrideTo.IPRecord.IPRThrift.IPRecordErrors;
using PrideTo.IPRecord.IPRThrift.IPRecordEvents;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using PrideTo.IPRecord.Main.Models;
using Xunit;

namespace Tests
{
    public class CameraTests : StandInTests
    {
        // Search, add, DeviceVM's partial ChangeParam calls (general, record mode, plate rectangle, disable), recording, archive search, removal.
        [Fact]
        public void CameraAddedEditedRecordedAndRemoved()
        {
            // Discovery is asked for first and the found list is empty, so the camera below is
            // added by its connection string rather than taken from the found list.
            Run(s => s.SearchDevices());
            Assert.Empty(Get(s => s.GetFindedDevices()));
            var id = AddCamera("rtsp://camera-5/main");
            ServerEvent(IPR_ServerEventType.EV_SERV_DEVICE_LIST_CHANGED);
            Assert.Contains(Get(s => s.ListDevices()), d => d.Id == id);

            // Each ChangeParam sends one part of IPR_DeviceParam; the read-back afterwards holds
            // all four changes, so a later partial call does not reset what an earlier one set.
            Run(s => s.ChangeParam(id, new IPR_DeviceParam { Prop = new IPR_DeviceProperties { Name = "Въезд" } }));
            Run(s => s.ChangeParam(id, new IPR_DeviceParam { Prop = new IPR_DeviceProperties { Recordmode = IPR_DeviceRecordMode.SCHEDULE_MODE } }));
            Run(s => s.ChangeParam(id, new IPR_DeviceParam { Platedetect = new IPR_DevicePlateDetect { Rect = new IPR_Rect { X = 0.1, Y = 0.2, Width = 0.5, Height = 0.4 } } }));
            Run(s => s.ChangeParam(id, new IPR_DeviceParam { Prop = new IPR_DeviceProperties { Isenabled = false } }));
            var p = Get(s => s.GetParam(id));
            // MinPlateSize comes back as 0.05 though no call here set it, and the connection
            // string is still the one the camera was added with.
            Assert.Equal(("Въезд", IPR_DeviceRecordMode.SCHEDULE_MODE, false, "rtsp://camera-5/main", 0.5, 0.05), (p.Prop.Name, p.Prop.Recordmode, p.Prop.Isenabled, p.Conn.Connectstr, p.Platedetect.Rect.Width, p.Platedetect.MinPlateSize));
            // The last change event carries the merged parameters: the name from the first call
            // together with the rectangle width from the third.
            var changed = Events().Last(e => e.Deviceevent?.Type == IPR_DeviceEventType.EV_DEVICE_CHANGED).Deviceevent;
            Assert.Equal((id, "Въезд", 0.5), (changed.Id, changed.Devparam.Prop.Name, changed.Devparam.Platedetect.Rect.Width));

            Run(s => s.StartRecord(id));
            var state = Get(s => s.StatusDevice(id));
            // IsSchedule reflects the SCHEDULE_MODE record mode set earlier, alongside the
            // recording just started.
            Assert.True(state.IsRecord && state.IsSchedule);
            Assert.True(Events().Last(e => e.Deviceevent?.Type == IPR_DeviceEventType.EV_DEVICE_STATE_CAM).Deviceevent.Camstate.IsRecord);
            Run(s => s.StopRecord(id));
            Assert.False(Get(s => s.StatusDevice(id)).IsRecord);
            // The archive is searched on a session of its own, opened with InitOpen and closed
            // after use; the period runs from midnight today to now in ticks, and Single expects
            // exactly the one recording just started and stopped.
            var archive = Manager.CreateNewSession();
            archive.InitOpen();
            Assert.Single(archive.ArchiveSearch(new IPR_ArchiveSearchParam { Id = id, FromTime = DateTime.Today.Ticks, ToTime = DateTime.Now.Ticks, Archive_viewer_id = Guid.NewGuid().ToString() }));
            archive.Close();

            // IsRemoveRecognizedNumbers asks for the camera's recognized plates to go with it.
            Run(s => s.RemoveDevice(new IPR_RemoveDeviceParam { CamID = id, IsRemoveRecognizedNumbers = true }));
            Assert.Empty(Get(s => s.ListDevices()));
            // Status of a removed id is refused with IPR_Exception.
            Assert.Throws<IPR_Exception>(() => Run(s => s.StatusDevice(id)));
        }

        // GridTemplateListMy saves List<GridTemplate>; GetLivePictureProcess asks for frame 0 of each tile's camera on its own session.
        [Fact]
        public void SavedTemplateKeepsItsCamerasAndTheirLivePictureAnswers()
        {
            // The server's Id string is parsed as a Guid because template tiles key a camera by
            // server Guid and device id.
            var serverId = new Guid(Get(s => s.GetServerInfo()).Id);
            var template = new GridTemplate { DisplayName = "Вид 1" };
            template.ItemList.Add(new GridTemplateItem { Server_ID = serverId, Device_ID = AddCamera("rtsp://camera-6/"), Size = 2, ZoomLevel = 1.5 });
            var xml = new XmlSerializer(typeof(List<GridTemplate>));
            var file = new StringWriter();
            xml.Serialize(file, new List<GridTemplate> { template });
            // The template is written and read back through strings with the same XmlSerializer,
            // as a list of one.
            var loaded = ((List<GridTemplate>)xml.Deserialize(new StringReader(file.ToString()))).Single();
            // ID is never set by the test, so its equality after the round trip shows it is
            // serialized with the template.
            Assert.Equal((template.ID, "Вид 1"), (loaded.ID, loaded.DisplayName));
            var tile = loaded.ItemList.Single();
            Assert.Equal((serverId, template.ItemList[0].Device_ID, 2, 1.5), (tile.Server_ID, tile.Device_ID, tile.Size, tile.ZoomLevel));

            var live = Manager.CreateNewSession();
            live.InitOpen();
            var result = live.GetLivePicture(new IPR_GetPictureParam { Camid = tile.Device_ID, Number = 0, ScaleFactor = IPR_LivePictureScaleFactor.MEDIUM });
            live.Close();
            // __isset.nextframe is Thrift's flag that the field was sent: the answer tells the
            // loop where to go on even though it holds no pictures.
            Assert.True(result.__isset.nextframe);
            Assert.Empty(result.Pictures);
        }
    }
}
