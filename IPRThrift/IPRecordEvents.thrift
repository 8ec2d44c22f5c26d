// The client's server contract: events.
include "IPRecordTypes.thrift"
include "IPRecordErrors.thrift"
namespace netstd PrideTo.IPRecord.IPRThrift.IPRecordEvents

enum IPR_EventType { EV_TYPE_SERVER = 0, EV_TYPE_DEVICE = 1, EV_TYPE_MEDIASERVER = 2 }
enum IPR_ServerEventType { EV_SERV_WEBMOIKA_INTEGRATION_OPTIONS_CHANGED = 0, EV_SERV_MOYAMOIKA_INTEGRATION_OPTIONS_CHANGED = 1, EV_SERV_SMTP_OPTIONS_CHANGED = 2, EV_SERV_EXECUTING_DEVICE_CHANGE = 3, EV_SERV_EXECUTING_DEVICE_LIST_CHANGED = 4, EV_SERV_DEVICE_LIST_CHANGED = 5, EV_SERV_DISPLAY_NAME = 6, EV_SERV_ADD_FILE_TO_PLAY_LIST = 7, EV_SERV_DEL_FILE_FROM_PLAY_LIST = 8, EV_SERV_YOU_CANT_RECORD_STREAM = 9, EV_MEDIA_SERVER_CHANGE_STATUS = 10, EV_MEDIA_SERVER_LOGOUT = 11, EV_SERV_SHUTDOWN = 12, EV_SERV_RESTART = 13, EV_SERV_NEW_STORAGE_CREATED = 14, EV_SERV_STORAGE_CHANGED = 15, EV_SERV_STORAGE_REMOVED = 16, EV_SERV_GROUPSTORAGE_ADDED = 17, EV_SERV_GROUPSTORAGE_CHANGED = 18, EV_SERV_GROUPSTORAGE_REMOVED = 19, EV_SERV_USERGROUP_ADD_EDIT = 20, EV_SERV_USERGROUP_REMOVED = 21, EV_SERV_USER_ADD_EDIT = 22, EV_SERV_USER_REMOVED = 23, EV_SERV_DRIVE_CHANGE = 24, EV_SERV_MESSAGE = 25, EV_SERV_USERS_ONLINE = 26, EV_SERV_SEARCH_DEVICES_START = 27, EV_SERV_SEARCH_DEVICES_END = 28, EV_SERV_FINDED_DEVICE = 29, EV_SERV_EXECUTING_ACTION_ADDED = 30, EV_SERV_EXECUTING_ACTION_CHANGED = 31, EV_SERV_EXECUTING_ACTION_REMOVEED = 32, EV_SERV_EXECUTING_CONDITON_ADDED = 33, EV_SERV_EXECUTING_CONDITON_CHANGED = 34, EV_SERV_EXECUTING_CONDITON_REMOVED = 35, EV_SERV_EXECUTING_TRIGGER_ADDED = 36, EV_SERV_EXECUTING_TRIGGER_CHANGED = 37, EV_SERV_EXECUTING_TRIGGER_REMOVED = 38, EV_SERV_STORING_PERIOD_CHANGED = 39, EV_SERV_HTTPAPISERVER_CHANGED = 40, EV_SERV_LOG_LEVEL_CHANGED = 41 }
enum IPR_DeviceEventType { EV_DEVICE_CHANGED = 0, EV_DEVICE_PLAY_CHANGE = 1, EV_DEVICE_STATE_CAM = 2, EV_DEVICE_FILE_TO_PLAY = 3, EV_DEVICE_PLAY_BY_USER_ONOFF = 4, EV_DEVICE_KEEP_ALIVE_STATE = 5 }
enum MS_ServerEventType { EV_MS_ECONOMMODE_PLATE_DETECTOR = 0, EV_MS_SKIP_FRAME_ON_PLATE_DETECTOR = 1, EV_MS_PLATE_CAM_ADDED = 2, EV_MS_PLATE_NUMBER_ADDED = 3, EV_MS_PLATE_NUMBER_CHANGED = 4, EV_MS_PLATE_MIN_WIDTH_CHANGED = 5, EV_MS_PLATE_ACCESSLIST_CHANGED = 6, EV_MS_PLATE_ACCESS_TYPE_LIST_CHANGED = 7, EV_MS_NEED_UPADATE_LICENCE_PARAM = 8, EV_MS_APISERVER_PLATE_OPTIONS_CHANGED = 9 }

struct IPR_ServerEvent {
  1: IPR_ServerEventType type, 2: string strparam, 3: IPRecordErrors.IPR_ExeptionLevel messagelevel, 4: IPRecordTypes.IPR_MediaServerStatus status,
  5: IPRecordTypes.IPR_StorageParam storageparam, 6: IPRecordTypes.IPR_GroupStorage groupstorage, 7: IPRecordTypes.IPR_UserGroup usergroup, 8: IPRecordTypes.IPR_User user,
  9: IPRecordTypes.IPR_FindedDevice findedDevice, 10: IPRecordTypes.IPR_ExecutingDeviceBase executingDevice, 11: IPRecordTypes.IPR_ExecutingAction action,
  12: IPRecordTypes.IPR_ExecutingCondition condition, 13: IPRecordTypes.IPR_ExecutingTrigger trigger, 14: IPRecordTypes.IPR_StoringPeriod storingPeriod,
  15: IPRecordTypes.IPR_HTTPApiServerOptions HTTPApiServerOptions, 16: IPRecordTypes.IPR_LogLevel logLevel, 17: IPRecordTypes.IPR_SMTPClientOptions smtpOptions,
  18: IPRecordTypes.IPR_MoyamoikaIntegrationOptions moyamoikaIntegrationOptions, 19: IPRecordTypes.IPR_WebmoikaIntegrationOptions webmoikaIntegrationOptions }
struct IPR_DeviceEvent { 1: IPR_DeviceEventType type, 2: string id, 3: string strparam, 4: bool boolparam, 5: bool boolparam2, 6: IPRecordTypes.IPR_DeviceParam devparam, 7: IPRecordTypes.IPR_CamState camstate }
struct MS_ServerEvent {
  1: MS_ServerEventType type, 2: string strparam, 3: i32 i32param, 4: IPRecordTypes.IPR_PlateDetectEconomMode economMode, 5: IPRecordTypes.IPR_PlateItem plate,
  6: IPRecordTypes.IPR_AccessNumber accessNumber, 7: IPRecordTypes.IPR_AccessType accessType, 8: IPRecordTypes.IPR_ApiCheckPlateOptions apiCheckPlateOptions,
  9: IPRecordTypes.IPR_PlateDetectorOptions pdOptions }
struct IPR_EventResult { 1: IPR_EventType type, 2: IPR_ServerEvent serverevent, 3: IPR_DeviceEvent deviceevent, 4: MS_ServerEvent msevent }
