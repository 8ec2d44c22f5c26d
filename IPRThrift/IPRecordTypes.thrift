// The client's server contract: data types.
namespace netstd PrideTo.IPRecord.IPRThrift.IPRecordTypes

enum IPR_ProtocolType { NONE = 0, ONVIF = 1, PT_ONVIF = 1, RTSP = 2, IPR_RTSP = 2, PT_RTSP = 2, MULTI = 3, FILE = 3, PT_FILE = 3, DAHUA_TCP = 4, IPR_ANDROID_DEVICE = 5, E_ONVIF_G = 6, ABSTRACT = 7, Old = 8 }
enum IPR_ConnectionMode { DIRECT = 0 }
enum IPR_DeviceRecordMode { OFF_MODE = 0, MOTION_MODE = 1, SCHEDULE_MODE = 2 }
enum MS_DeviceRecordMode { RECORD_BY_MD = 0, RECORD_BY_SCHEDULER = 1 }
enum IPR_RecordState { IPR_RECORD_STATE_NO = 0, IPR_RECORD_STATE_MDET = 1, IPR_RECORD_STATE_ALWAYS = 2 }
enum IPR_DetectorMode { EVERY_FRAME = 0, KEY_FRAME = 1 }
enum IPR_DeviceSearchProtocol { ONVIF = 0 }
enum IPR_MediaServerStatus { MEDIA_SERVER_STATUS_STOP = 0, MEDIA_SERVER_STATUS_RUN = 1 }
enum IPR_LivePictureScaleFactor { MEDIUM = 0 }
enum IPR_VideoCodecType { IPR_NONE = 0, IPR_UNKNOWN = 1, IPR_VIDEO_H264 = 2, IPR_VIDEO_MPEG4 = 3, IPR_VIDEO_MJPEG = 4, IPR_VIDEO_3GP = 5, IPR_VIDEO_RGB24 = 6, IPR_VIDEO_YV12 = 7, IPR_AUDIO_PCMU = 8, IPR_AUDIO_PCMA = 9, IPR_AUDIO_AAC = 10, IPR_AUDIO_MP3 = 11, IPR_AUDIO_PCM = 12 }
enum IPR_LogLevel { IPR_LL_ALL = 0, IPR_LL_TRACE = 1, IPR_LL_DEBUG = 2, IPR_DEBUG = 2, IPR_LL_INFO = 3, INFO = 3, LL_INFO = 3, IPR_LL_WARN = 4, WARN = 4, IPR_LL_ERROR = 5, ERROR = 5, IPR_LL_OFF = 6 }
enum IPR_ServerJournalEventType { ED_RELE_SWICH = 0, ED_IN_SWITCH = 1, ED_GATE_OPEN = 2, ED_GATE_OPENED = 3, ED_GATE_OPENED_REMOTELY = 4, IPR_ERROR = 5, IPR_SJET_ALARM = 6, SJET_CAM_PICTURE = 6 }
enum IPR_PrivilegeRights { DEVICE_CHANGE = 0, DEVICE_VIEW = 1, DEVICE_ADD = 2, SERVER_DEVICE_REMOVE = 3, ARCHIVE_VIEW = 4, SERVER_CHANGE = 5, SCHEDULE_CHANGE = 6, STORAGE_CHANGE = 7, JOURNAL_VIEW = 8, USERS_CHANGE = 9, PLATE_RECOG_CONFIG = 10, PLATE_RECOG_VIEW = 11, PLATE_RECOG_CHANGE = 12, PLATE_RECOG_REMOVE = 13, PLATE_ACCESS_LIST_CHANGE = 14, PLATE_PERMISSION_CHANGE = 15, EXECUTING_DEVICE_CONFIG = 16, EXECUTING_REACTION_CONFIG = 17, EXPORT_SERVER_DATA = 18 }
enum IPR_PlateDirection { UNKNOWN = 0, Unknown = 0, PD_UNKNOWN = 0, NotDefined = 0, IN = 1, In = 1, PD_IN = 1, OUT = 2, Out = 2, PD_OUT = 2 }
enum IPR_PlatePermission { PLATEPERM_UNDEFINED = 0, NotDefined = 0, PLATEPERM_PERMITTED = 1, IPR_Plate_Permission_AllowG = 1, IPR_PlatePermissionOpenBarrier = 1, AllowedManual = 1, IPR_Plate_Permission_AllowN = 2, IPR_PlatePermissionPass = 2, AllowedAuto = 2, IPR_Plate_Permission_DenyN = 3, IPR_PlatePermissionRejection = 3, DeniedManual = 3, IPR_Plate_Permission_DenyG = 4, IPR_PlatePermissionCloseBarrier = 4, DeniedAuto = 4 }
enum IPR_PlateNumberType { PLATENUMTYPE_UNDEFINED = -1 }
enum IPR_PlateFromats { PLF_RUSSIA = 0, PLF_RUSSIA_OLD = 1, PLF_NIER = 2, PLF_NIER_OLD = 3, PLF_RUSSIA_TRAILER = 4, PLF_KAZAHSTAN = 5, PLF_KAZAHSTAN_NEW = 6, PLF_KAZAHSTAN_NEW_2 = 7, PLF_KAZAHSTAN_NEW_3 = 8 }
enum IPR_InFrameDirecton { }
enum IPR_PlateDetectEconomMode { }
enum IPR_SMTPConnectionType { }
enum IPR_ExecutingDeviceType { Network = 0, Comport = 1 }
enum IPR_EDNetworkModel { Laurent = 0 }
enum IPR_EDCOMPortModel { Simple = 0 }
enum IPR_ComPortBaudRate { Baud_115200 = 0 }
enum IPR_ComPortDataBits { Data_8 = 0 }
enum IPR_ComPortParity { None = 0 }
enum IPR_ComPortStopBits { One = 0 }
enum IPR_ComPortCommandType { Text = 0, ASCI = 0, Bytepack = 1, HEX = 1 }
enum IPR_ReleState { Open = 0 }
enum IPR_ExecutingActionType { NONE = 0, GATE = 1, GateOpen = 1, SCRIPT_RUN = 2, SEND_EMAIL = 3, EAT_EMAIL = 3, RELE_SWITCH = 4, COM_PORT_SEND = 5, EXPORT_IN_XML = 6, ExportPlateList = 6, SET_CAM_PICTURE = 7 }
enum IPR_ExecutingConditionType { NOTHING = 0, PLATE_RECOGNIZED = 1, PlateRecognized = 1, TIMEOUT = 2, COM_PORT_RECEIVED = 3, CALL_TO_ED = 4 }
enum IPR_ExecutingTriggerType { GENERAL = 0, GATE = 1 }
enum IPR_TimeInterval { DAY_IN_WEEK = 0 }
enum IPR_WeekDay { MONDAY = 0, TUESDAY = 1, WEDNESDAY = 2, THURSDAY = 3, FRIDAY = 4, SATURDAY = 5, SUNDAY = 6 }
enum IPR_EmailAttachmentType { Text = 0, File = 1, Report = 2, ReportDuration = 3, ReportGateOpened = 4 }
enum IPR_TimePeriod { HOURS = 0, DAYS = 1, WEEKS = 2, MONTHS = 3 }
enum IPR_ESD_Status { IN_PROGRESS = 0, COMPLETE = 1, ERROR = 2 }

struct IPR_VersionProtocolEx { 1: string version = "01.01.2020", 2: i32 number = 117 }
struct IPR_AuthID { 1: string str }
struct IPR_AuthParam { 1: string login, 2: string password, 3: IPR_VersionProtocolEx clientversion }
struct IPR_Session { }
struct IPR_MediaServerInfo { 1: IPR_MediaServerStatus status }
struct IPR_Capabilities { 1: bool isVideoRecorder, 2: bool isPlateReader, 3: bool isPlateAccesList, 4: bool isExecutingDevice, 5: bool isActionReaction }
struct IPR_ApiCheckPlateOptions { 1: bool isCheck, 2: string address }
struct IPR_HTTPApiServerOptions { 1: bool isLaunch, 2: i32 port }
struct IPR_StoringPeriod { 1: i32 plateDays, 2: i32 eventDays }
struct IPR_SMTPClientOptions { 1: string host, 2: i32 port, 3: string user, 4: string password, 5: string sender, 6: IPR_SMTPConnectionType connection }
struct IPR_MoyamoikaIntegrationOptions { 1: bool isEnabled, 2: string user, 3: string password, 4: string url }
struct IPR_WebmoikaIntegrationOptions { 1: bool isEnabled, 2: string clientid, 3: string officeid, 4: string url }
struct IPR_DiskPath { 1: string disk, 2: string path }
struct IPR_RangeElement { 1: double probability, 2: list<IPR_PlateFromats> formats }
struct IPR_PlateDetectorOptions { 1: i32 mode, 2: bool isSaveNotautenticPicture, 3: bool isUseDefaultAccessType, 4: string defaultAccessTypeID, 5: IPR_DiskPath picturePath, 6: list<IPR_RangeElement> rangeElements }
struct IPR_ServerInfo {
  1: string id, 2: string name, 3: IPR_VersionProtocolEx protocol, 4: string serverVersion, 5: IPR_MediaServerInfo mediaserverinfo, 6: IPR_Capabilities capabilities,
  7: IPR_PlateDetectorOptions plateDetectorOptions, 8: IPR_StoringPeriod storingPeriod, 9: IPR_HTTPApiServerOptions HTTPApiServerOptions,
  10: IPR_ApiCheckPlateOptions apiCheckPlateOptions, 11: bool OBROMEX_IsShowWindowOnlyAccessDeny }
struct IPR_LicenceParam { 1: i32 maxDeviceCount, 2: i32 maxPlateReaderCount, 3: i32 daysLeftDemo, 4: bool isDemoMode }
struct IPR_LicenceActivationParams { 1: string fio, 2: string organization, 3: string phone, 4: list<string> serialList }
struct IPR_LicenceActivationResult { 1: i32 vrCount, 2: i32 pdCount }

struct IPR_User { 1: string login, 2: string password, 3: string usergroupid }
struct IPR_UserGroup { 1: string id, 2: string name, 3: set<IPR_PrivilegeRights> privilege }

struct IPR_Storage { 1: string id, 2: string name, 3: string disk, 4: i64 limitsize, 5: i64 usedspace, 6: i64 freespace, 7: bool isactive, 8: bool isenabled }
struct IPR_StorageParam { 1: string groupid, 2: IPR_Storage storage }
struct IPR_GroupStorage { 1: string id, 2: string name, 3: list<IPR_Storage> storagelist }
struct IPR_Drive { 1: string disk, 2: string uri, 3: i64 freespace, 4: i64 totalspace }
struct IPR_Schedule { 1: string id, 2: string name, 3: list<list<IPR_RecordState>> week }

struct IPR_Rect { 1: double x, 2: double y, 3: double width, 4: double height }
struct IPR_Size { }
struct IPR_DeviceConnect { 1: string connectstr, 2: IPR_ConnectionMode mode, 3: bool isUseDefault, 4: string login, 5: string password, 6: string rtsp1, 7: string rtsp2 }
struct IPR_DeviceProperties {
  1: string name, 2: bool isenabled, 3: bool isactive, 4: bool isEnableSecond, 5: bool isActiveSecond, 6: bool isConstantRecord, 7: IPR_DeviceRecordMode recordmode,
  8: string schedule_id, 9: string idgroupstorage }
struct IPR_DeviceMotionDetect { 1: i32 threshold, 2: IPR_DetectorMode mode, 3: binary maskBinary }
struct IPR_EconomPlateDetect { 1: bool isEnable, 2: i32 numberFramesToIdleMode, 3: i32 numberSkipFrameInIdle, 4: i32 numberSkipFrameInWork }
struct IPR_ExtendedPlateDetect { 1: bool isEnable, 2: i32 margin, 3: double factor, 4: i32 minAuthenticCount }
struct IPR_DevicePlateDetect {
  1: bool isEnable, 2: double minPlateSize, 3: double maxPlateSize, 4: IPR_Rect rect, 5: i32 minAuthenticCount, 6: i32 detectCount, 7: i32 noDetectCount,
  8: i64 removeFromWorkTime, 9: i32 diffCount, 10: i32 twinsCount, 11: IPR_InFrameDirecton inDirection, 12: bool isSingleCarEnable, 13: i32 singleCarRange,
  14: i32 boxNumber, 15: list<IPR_PlateDirection> takingDirections, 16: IPR_ExtendedPlateDetect extDetectParam, 17: IPR_EconomPlateDetect economDetectParam,
  18: bool isPlateCommentFromAccessList }
struct IPR_FileProperties { 1: i32 fps, 2: bool isEnabledFPS, 3: bool isFileLoop }
struct IPR_DeviceParam { 1: IPR_DeviceProperties prop, 2: IPR_DeviceConnect conn, 3: IPR_DeviceMotionDetect motiondetect, 4: IPR_DevicePlateDetect platedetect, 5: IPR_FileProperties fileProp }
struct IPR_CamState { 1: bool isRecord, 2: bool isMotionDetection, 3: bool isSchedule }
struct IPR_DeviceInfo { 1: string id, 2: string manufacturer, 3: string model, 4: string macadress, 5: string version, 6: string firmware, 7: IPR_ProtocolType protocol }
struct IPR_AddDeviceParam { 1: IPR_ProtocolType protocol, 2: IPR_DeviceConnect devconn, 3: bool isFileLoop }
struct IPR_RemoveDeviceParam { 1: string camID, 2: bool isRemoveRecognizedNumbers }
struct IPR_FindedDevice {
  1: IPR_DeviceSearchProtocol type, 2: string url, 3: string rtspUrl, 4: string rtspUrl_2, 5: string login, 6: string password, 7: string manufacturer,
  8: string model, 9: string firmware, 10: string hardware_id, 11: string serial_number }
struct IPR_ArchiveSearchParam { 1: string id, 2: i64 fromTime, 3: i64 toTime, 4: string archive_viewer_id, 5: string archive_export_id }
struct IPR_ArchiveRecord { 1: i64 recnumber, 2: i64 start, 3: i64 stop, 4: MS_DeviceRecordMode reason, 5: bool isactive }
struct IPR_GetPictureParam { 1: string camid, 2: i32 number, 3: IPR_LivePictureScaleFactor scaleFactor }
struct IPR_Picture { 1: binary data, 2: i32 fps }
struct IPR_GetPictureResult { 1: list<IPR_Picture> pictures, 2: i32 nextframe }
struct IPR_GetMetadataParam { 1: string camid }
struct IPR_GetMetadataResult { 1: i32 channel, 2: i32 width, 3: i32 height }

struct IPR_AccessType { 1: string id, 2: string name, 3: string color }
struct IPR_AccessNumber { 1: i32 numid, 2: string number, 3: string type_id, 4: string description, 5: i64 begin_allow_time, 6: i64 end_allow_time, 7: i32 count_allow }
struct IPR_GetAccessListParam { }
struct IPR_PlateCam { 1: string camid, 2: string name, 3: i32 boxNumber }
struct IPR_RemovePlateCamParam { 1: string camID }
struct OBROMEX_Permit { 1: string actual, 2: string number, 3: string owner }
struct OBROMEX_AccessCard { 1: bool access, 2: OBROMEX_Permit permit }
struct IPR_PlateItem {
  1: i64 id, 2: string camid, 3: string camName, 4: string plate, 5: i64 time, 6: i64 changeTime, 7: IPR_PlateDirection direction, 8: IPR_PlatePermission permission,
  9: bool isAuthentic, 10: bool isEdited, 11: i32 editedFlags, 12: string comment, 13: string type_id, 14: IPR_PlateNumberType typeNumber, 15: i32 recognizedCount,
  16: i32 extRecognizedCount, 17: i32 diffInTrack, 18: string picturePath, 19: bool isOneTimeTypeList, 20: OBROMEX_AccessCard obromexAccessCard, 21: binary smallpic }
struct IPR_GetPlateListParam { 1: string camid, 2: i64 fromTime, 3: i64 toTime, 4: i64 period, 5: i32 limit, 6: string plate, 7: bool isLoadNotAuthentic, 8: bool isSmallPic }
struct IPR_GetPlateNumberPictureParam { 1: i64 plateID, 2: string camid, 3: IPR_Size size }
struct IPR_GetPlateNumberPictureResult { 1: binary picture, 2: map<string, binary> extraPictures }
struct IPR_GetJournalCamPictureParam { 1: i64 idEvent }
struct IPR_GetJournalCamPictureResult { 1: binary picture }
struct IPR_PlateNumberPrintOptions { 1: bool isCyrilic, 2: bool isUpperCase, 3: bool isNumberWithoutRegion, 4: string timeFormat }

struct IPR_ServerJournalEvent { 1: i64 idEvent, 2: i64 parentIdEvent, 3: i64 time, 4: IPR_ServerJournalEventType type, 5: IPR_LogLevel logLevel, 6: string message }
struct IPR_ServerJournalSearchParams { 1: i64 startTime, 2: i64 finishTime, 3: list<IPR_ServerJournalEventType> typeList }

struct IPR_GetLogParam { 1: bool server, 2: bool mediaserver, 3: bool preparator }
struct IPR_GetDumpsParam { 1: bool server, 2: bool mediaserver, 3: bool preparator }
struct IPR_GetConfigParam { 1: bool server, 2: bool storage, 3: bool mediadevice, 4: bool executingdevice, 5: bool smtp, 6: bool users }
struct IPR_GetDataBaseParam { 1: bool video, 2: bool plate, 3: bool nuberlist, 4: bool index, 5: bool journal }
struct IPR_ESD_Param { 1: i64 timeFrom, 2: i64 timeTo, 3: IPR_GetLogParam logs, 4: IPR_GetDumpsParam dumps, 5: IPR_GetConfigParam configs, 6: IPR_GetDataBaseParam bases }
struct IPR_ESD_Part { 1: i32 fileIndex }
struct IPR_ESD_PartData { 1: string filename, 2: binary data }
struct IPR_ESD_PartOptions { 1: i64 totalSize, 2: i32 totalFiles, 3: IPR_ESD_Part firstPart }
struct IPR_ESD_PartResult { 1: IPR_ESD_Status status, 2: string errorMessage, 3: IPR_ESD_PartData part, 4: IPR_ESD_Part nextPart }

struct IPR_NetworkDeviceInfo { 1: string manufacturer, 2: string model, 3: string serial, 4: string version, 5: string firmware, 6: string macadress }
struct IPR_NetworkDeviceParam { 1: string ipAddress, 2: i32 port, 3: string login, 4: string password }
struct IPR_NetworkDevice { 1: IPR_EDNetworkModel model, 2: IPR_NetworkDeviceInfo info, 3: IPR_NetworkDeviceParam param }
struct IPR_ComPortDeviceInfo { 1: string portName, 2: string description, 3: string manufacturer, 4: i32 vendorIdentifier, 5: i32 productIdentifier, 6: string serialNumber }
struct IPR_ComPortDeviceParam { 1: string systemLocation, 2: IPR_ComPortBaudRate baudRate, 3: IPR_ComPortDataBits dataBits, 4: IPR_ComPortParity parity, 5: IPR_ComPortStopBits stopBits }
struct IPR_ComPortDevice { 1: IPR_EDCOMPortModel model, 2: IPR_ComPortDeviceInfo info, 3: IPR_ComPortDeviceParam param }
struct IPR_ReleEDOptions { 1: i32 releCount }
struct IPR_GSMEDOptions { 1: string imei }
struct IPR_InputED { 1: i32 number, 2: string name, 3: bool isOnLogging, 4: bool isOffLogging }
struct IPR_InputEDLoggingOptions { 1: i32 inputCount, 2: list<IPR_InputED> inputs }
struct IPR_ExecutingDeviceOptions { 1: IPR_ReleEDOptions rele, 2: IPR_GSMEDOptions gsm, 3: IPR_InputEDLoggingOptions inputLogging }
struct IPR_ExecutingDeviceBase {
  1: string id, 2: string name, 3: IPR_ExecutingDeviceType type, 4: bool isEnabled, 5: bool isActive, 6: IPR_NetworkDevice network, 7: IPR_ComPortDevice comport,
  8: IPR_ExecutingDeviceOptions options }
struct IPR_SearchExecutingDeviceParam { 1: bool isCOM, 2: bool isGSM }

struct IPR_ComPortCommand { 1: IPR_ComPortCommandType type, 2: binary data }
struct IPR_Rele { 1: i32 number, 2: IPR_ReleState state, 3: i32 timeoutms }
struct IPR_EmailAttachment { 1: IPR_EmailAttachmentType type, 2: string filename, 3: string content }
struct IPR_EAT_GateOpenStruct { 1: string deviceId, 2: i32 openRele, 3: i32 msOpenDuration, 4: i32 inputOpen, 5: bool isTraceInputOpen }
struct IPR_EAT_ScriptRunStruct { 1: string path, 2: string arguments }
struct IPR_EAT_Email { 1: string recipient, 2: string subject, 3: string text, 4: list<IPR_EmailAttachment> attachments }
struct IPR_EAT_ReleSwitchStruct { 1: string deviceId, 2: list<IPR_Rele> stateList }
struct IPR_EAT_ComPortSendStruct { 1: string deviceID, 2: list<IPR_ComPortCommand> dataList }
struct IPR_EAT_ExportPlateList { 1: string path, 2: string format, 3: IPR_GetPlateListParam filterParam, 4: IPR_PlateNumberPrintOptions printOptions }
struct IPR_EAT_GetCamPicture { 1: string camid }
struct IPR_ExecutingAction {
  1: string id, 2: string name, 3: IPR_ExecutingActionType type, 4: bool isEnabled, 5: IPR_EAT_GateOpenStruct gateOpenStruct, 6: IPR_EAT_ScriptRunStruct scriptRunStruct,
  7: IPR_EAT_Email emailSendStruct, 8: IPR_EAT_ReleSwitchStruct releSwitchStruct, 9: IPR_EAT_ComPortSendStruct comPortSendStruct, 10: IPR_EAT_ExportPlateList exportPlateList,
  11: IPR_EAT_GetCamPicture getCamPicture }
struct IPR_ECT_PlateRecognizedStruct { 1: string camId, 2: bool isDirectionIn, 3: bool isDirectionOut, 4: bool isDirectionUnknown, 5: list<string> listAccessType }
struct IPR_ECT_TimeoutStruct { 1: IPR_TimeInterval interval, 2: i32 hour_in_day, 3: i32 min_in_day, 4: list<IPR_WeekDay> weekdays, 5: i32 day_in_month }
struct IPR_ECT_ComPortReceived { 1: string deviceID, 2: IPR_ComPortCommand message }
struct IPR_ECT_CallToEDStruct { 1: list<string> listEDID, 2: list<string> listAccessType }
struct IPR_ExecutingCondition {
  1: string id, 2: string name, 3: IPR_ExecutingConditionType type, 4: bool isEnabled, 5: IPR_ECT_PlateRecognizedStruct plateRecognizedStruct,
  6: IPR_ECT_TimeoutStruct timeoutStruct, 7: IPR_ECT_ComPortReceived comPortRecievedStruct, 8: IPR_ECT_CallToEDStruct callToEDStruct }
struct IPR_ExecutingTrigger { 1: string id, 2: string name, 3: IPR_ExecutingTriggerType type, 4: bool isEnabled, 5: bool isUseDifferentCam, 6: list<string> conditionsIdList, 7: list<string> actionsIdList }
