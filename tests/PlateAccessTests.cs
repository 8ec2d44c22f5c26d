// Plate cameras with their box numbers and recognitions, access types and access lists.
using PrideTo.IPRecord.IPRThrift.IPRecordErrors;
using PrideTo.IPRecord.IPRThrift.IPRecordEvents;
using PrideTo.IPRecord.IPRThrift.IPRecordTypes;
using Xunit;

namespace Tests
{
    public class PlateAccessTests : StandInTests
    {
        /// <summary>
        /// Returns the last plate event of the type among Events(); Last throws when there is none,
        /// so calling it also checks the event arrived.
        /// </summary>
        private MS_ServerEvent PlateEvent(MS_ServerEventType type) => Events().Last(e => e.Msevent?.Type == type).Msevent;

        // DeviceVM turns plate detection on and sets the box number; PlateReaderVM lists plate cameras; CameraPlateVM and the search ask for plates.
        [Fact]
        public void PlateCameraIsListedWithItsBoxAndAnswersPlateRequests()
        {
            var camera = AddCamera("rtsp://camera-8/");
            Run(s => s.ChangeParam(camera, new IPR_DeviceParam { Platedetect = new IPR_DevicePlateDetect { IsEnable = true } }));
            // The box number goes in its own call after enabling; the plate camera list shows both
            // kept.
            Run(s => s.ChangeParam(camera, new IPR_DeviceParam { Platedetect = new IPR_DevicePlateDetect { BoxNumber = 3 } }));
            // The result is unused; the call only checks that the plate-camera-added event came.
            PlateEvent(MS_ServerEventType.EV_MS_PLATE_CAM_ADDED);
            var plateCam = Get(s => s.GetPlateCamList()).Single();
            Assert.Equal((camera, 3), (plateCam.Camid, plateCam.BoxNumber));

            var now = DateTime.Now;
            // No plates have been recognized yet, so a day's window up to now returns nothing.
            Assert.Empty(Get(s => s.GetPlateList(new IPR_GetPlateListParam { Camid = camera, FromTime = now.AddDays(-1).Ticks, ToTime = now.Ticks, Limit = 100, IsLoadNotAuthentic = false, IsSmallPic = true })));
            // With no plate recognized on this camera, changing plate 1's permission and asking
            // its picture are both refused.
            Assert.Throws<IPR_Exception>(() => Run(s => s.ChangePlatePermission(1, camera, IPR_PlatePermission.AllowedManual)));
            Assert.Throws<IPR_Exception>(() => Run(s => s.GetPlateNumberPicture(new IPR_GetPlateNumberPictureParam { PlateID = 1, Camid = camera })));
        }

        // PlateReaderVM: AccessTypeToAdd (id from the server), AccessNumberToAdd (numid -1), a changed number, removals sent as the id alone.
        [Fact]
        public void AccessTypesAndNumbersAddedChangedAndRemoved()
        {
            OnNewSession(s => s.ChangeAccessTypeList(new List<IPR_AccessType> { new IPR_AccessType { Id = "", Name = "Белый", Color = "#FFFFFF" } }));
            // The type's id is taken from the change event rather than from what was sent, and the
            // list must report the same id.
            var type = PlateEvent(MS_ServerEventType.EV_MS_PLATE_ACCESS_TYPE_LIST_CHANGED).AccessType;
            Assert.Equal(type.Id, Get(s => s.GetAccessTypesList()).Single(t => t.Name == "Белый").Id);
            Assert.NotEmpty(type.Id);

            // Numid -1 marks the number as new; the server gives it another Numid.
            OnNewSession(s => s.ChangeAccessList(new List<IPR_AccessNumber> { new IPR_AccessNumber { Numid = -1, Number = "А123ВС77", Type_id = type.Id, Description = "Директор" } }));
            var number = Get(s => s.GetAccessList(new IPR_GetAccessListParam())).Single();
            Assert.Equal(("А123ВС77", type.Id), (number.Number, number.Type_id));
            Assert.NotEqual(-1, number.Numid);
            number.Description = "Гость";
            // Sending the read-back number with its Numid changes it in place: the list still
            // holds one entry, now with the new description.
            OnNewSession(s => s.ChangeAccessList(new List<IPR_AccessNumber> { number }));
            Assert.Equal("Гость", Get(s => s.GetAccessList(new IPR_GetAccessListParam())).Single().Description);
            Assert.Equal("Гость", PlateEvent(MS_ServerEventType.EV_MS_PLATE_ACCESSLIST_CHANGED).AccessNumber.Description);

            // Removal sends objects carrying only their id; the number that refers to the type
            // goes before the type.
            OnNewSession(s => s.ChangeAccessList(new List<IPR_AccessNumber> { new IPR_AccessNumber { Numid = number.Numid } }));
            OnNewSession(s => s.ChangeAccessTypeList(new List<IPR_AccessType> { new IPR_AccessType { Id = type.Id } }));
            Assert.Empty(Get(s => s.GetAccessList(new IPR_GetAccessListParam())));
            Assert.Empty(Get(s => s.GetAccessTypesList()));
        }
    }
}
