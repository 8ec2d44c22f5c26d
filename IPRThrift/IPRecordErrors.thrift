// The client's server contract: errors.
namespace netstd PrideTo.IPRecord.IPRThrift.IPRecordErrors

enum IPR_ExeptionLevel { Info = 2, Warning = 3, Error = 4 }
enum IPR_ErrorCode { IE_OPERATIONINPROCESS = 1, SearchInProgress = 2, CameraIsNotOnline = 3 }

exception IPR_Exception { 1: string mymessage, 2: IPR_ExeptionLevel level, 3: IPR_ErrorCode errorCode }
