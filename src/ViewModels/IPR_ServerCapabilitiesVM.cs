/*
 * Wraps a capabilities object from the IPRThrift types so its flags can be bound to and edited.
 * Five properties read and write straight through to the wrapped object, so their changes land on
 * the instance passed to the constructor. The remaining flags live only in this view model's own
 * fields, start as false and are never copied into the capabilities object. Every setter returns
 * early when the value is unchanged; otherwise it stores the value and then raises a property
 * change for that property's name.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using PrideTo.IPRecord.IPRThrift;
using Thrift.Server;

namespace PrideTo.IPRecord.Main.ViewModels
{
    public class IPR_ServerCapabilitiesVM : ViewModelBaseNoDisposable
    {
        /// <summary>
        /// The instance passed to the constructor is kept, not copied. The null comparison in the
        /// constructor means it is a reference type, so anyone else holding the same object sees
        /// edits made through the five pass-through setters.
        /// </summary>
        private readonly IPRecordTypes.IPR_Capabilities _capabilities;

        public IPR_ServerCapabilitiesVM(IPRecordTypes.IPR_Capabilities capabilities)
        {
            // The argument is rejected here, so none of the getters or setters below needs its own
            // null check on the wrapped object.
            if(capabilities == null) throw new ArgumentNullException(nameof(capabilities));
            _capabilities = capabilities;
        }

        public bool IsVideoRecorder
        {
            // There is no cached copy, so a change made to the object elsewhere shows on the next
            // read. Such a change raises no notification, though, so bound views keep the old
            // value until they read again.
            get => _capabilities.IsVideoRecorder;
            set
            {
                // The equality guard stops a redundant write and a notification for a value that
                // did not change. The other setters below follow the same pattern.
                if (value == _capabilities.IsVideoRecorder) return;
                _capabilities.IsVideoRecorder = value;
                OnPropertyChanged(nameof(IsVideoRecorder));
            }
        }

        public bool IsPlateReader
        {
            get => _capabilities.IsPlateReader;
            set
            {
                if(value == _capabilities.IsPlateReader) return;
                _capabilities.IsPlateReader = value;
                OnPropertyChanged(nameof(IsPlateReader));
            }
        }

        public bool IsPlateAccesList
        {
            get => _capabilities.IsPlateAccesList;
            set
            {
                if (value == _capabilities.IsPlateAccesList) return;
                _capabilities.IsPlateAccesList = value;
                OnPropertyChanged(nameof(IsPlateAccesList));
            }
        }

        public bool IsExecutingDevice
        {
            get => _capabilities.IsExecutingDevice;
            set
            {
                if (value == _capabilities.IsExecutingDevice) return;
                _capabilities.IsExecutingDevice = value;
                OnPropertyChanged(nameof(IsExecutingDevice));
            }
        }

        public bool IsActionReaction
        {
            get => _capabilities.IsActionReaction;
            set
            {
                if (value == _capabilities.IsActionReaction) return;
                _capabilities.IsActionReaction = value;
                OnPropertyChanged(nameof(IsActionReaction));
            }
        }

        /// <summary>
        /// From here on, each flag is held only in this view model and defaults to false. The
        /// fields are protected, so a derived class can assign them directly, but that bypasses the
        /// change notification the setters raise.
        /// </summary>
        protected bool _isActivationFromClient = false;
        public bool IsActivationFromClient
        {
            get => _isActivationFromClient;
            set
            {
                if (value == _isActivationFromClient) return;
                _isActivationFromClient = value;
                OnPropertyChanged(nameof(IsActivationFromClient));
            }
        }

        protected bool _isExportServerData = false;
        public bool IsExportServerData
        {
            get => _isExportServerData;
            set
            {
                if (value == _isExportServerData) return;
                _isExportServerData = value;
                OnPropertyChanged(nameof(IsExportServerData));
            }
        }

        protected bool _isServerVersion = false; 
        public bool IsServerVersion
        {
            get => _isServerVersion;
            set
            {
                if (value == _isServerVersion) return;
                _isServerVersion = value;
                OnPropertyChanged(nameof(IsServerVersion));
            }
        }

        protected bool _isGetServerLogLevel = false;
        public bool IsGetServerLogLevel
        {
            get => _isGetServerLogLevel;
            set
            {
                if (value == _isGetServerLogLevel) return;
                _isGetServerLogLevel = value;
                OnPropertyChanged(nameof(IsGetServerLogLevel));
            }
        }

        protected bool _isPlateCommentFromAccessList = false;
        public bool IsPlateCommentFromAccessList
        {
            get => _isPlateCommentFromAccessList;
            set
            {
                if (value == _isPlateCommentFromAccessList) return;
                _isPlateCommentFromAccessList = value;
                OnPropertyChanged(nameof(IsPlateCommentFromAccessList));
            }
        }
        
        protected bool _isActionTypelistComment = false;
        public bool IsActionTypelistComment
        {
            get => _isActionTypelistComment;
            set
            {
                if (value == _isActionTypelistComment) return;
                _isActionTypelistComment = value;
                OnPropertyChanged(nameof(IsActionTypelistComment));
            }
        }

        protected bool _isOBROMEX_IsShowWindowOnlyAccessDeny = false;
        /// <summary>
        /// A setter only updates the local field. Nothing shown here reads these flags back or
        /// sends them to the server object.
        /// </summary>
        public bool IsOBROMEX_IsShowWindowOnlyAccessDeny
        {
            get => _isOBROMEX_IsShowWindowOnlyAccessDeny;
            set
            {
                if (value == _isOBROMEX_IsShowWindowOnlyAccessDeny) return;
                _isOBROMEX_IsShowWindowOnlyAccessDeny = value;
                OnPropertyChanged(nameof(IsOBROMEX_IsShowWindowOnlyAccessDeny));
            }
        }

        protected bool _isExecutingActionEmailAttachmentDuration = false;
        public bool IsExecutingActionEmailAttachmentDuration
        {
            get => _isExecutingActionEmailAttachmentDuration;
            set
            {
                if (value == _isExecutingActionEmailAttachmentDuration) return;
                _isExecutingActionEmailAttachmentDuration = value;
                OnPropertyChanged(nameof(IsExecutingActionEmailAttachmentDuration));
            }
        }

        protected bool _isPlateRusMacro = false;
        public bool IsPlateRusMacro
        {
            get => _isPlateRusMacro;
            set
            {
                if (value == _isPlateRusMacro) return;
                _isPlateRusMacro = value;
                OnPropertyChanged(nameof(IsPlateRusMacro));
            }
        }

        protected bool _isServerExportPlateList = false;
        public bool IsServerExportPlateList
        {
            get => _isServerExportPlateList;
            set
            {
                if (value == _isServerExportPlateList) return;
                _isServerExportPlateList = value;
                OnPropertyChanged(nameof(IsServerExportPlateList));
            }
        }

        protected bool _isPlateDetectorOptionsRangeElements = false;
        public bool IsPlateDetectorOptionsRangeElements
        {
            get => _isPlateDetectorOptionsRangeElements;
            set
            {
                if (value == _isPlateDetectorOptionsRangeElements) return;
                _isPlateDetectorOptionsRangeElements = value;
                OnPropertyChanged(nameof(IsPlateDetectorOptionsRangeElements));
            }
        }

        protected bool _isPlateDetectorTakingDirectins = false;
        /// <summary>
        /// The backing field's name differs in spelling from the property's. The notification uses
        /// nameof on the property, so bindings by property name still receive it.
        /// </summary>
        public bool IsPlateDetectorTakingDirections
        {
            get => _isPlateDetectorTakingDirectins;
            set
            {
                if (value == _isPlateDetectorTakingDirectins) return;
                _isPlateDetectorTakingDirectins = value;
                OnPropertyChanged(nameof(IsPlateDetectorTakingDirections));
            }
        }

    }
}
