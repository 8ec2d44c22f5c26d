/*
 * Plain settings holders with public fields and built-in defaults. MainConfig groups the general
 * application options and creates its plate-display and toast sub-settings eagerly, so both are
 * present from construction. The two window classes each hold one window's position, size and
 * state, with no defaults of their own.
 */
using System;
using System.Windows;
using WPFMediaKit.DirectShow.MediaPlayers;

namespace PrideTo.IPRecord.Main.ViewModels
{
    /// <summary>
    /// Display switches for the plate overlay: one flag per access-list type and per passage
    /// direction, plus the plate height. All flags start true, so everything shows until turned
    /// off.
    /// </summary>
    public class VideoSureillancePlateInfoConfig
    {
        public bool IsVisibleDirection = true;
        public bool IsVisibleAccesListType = true;
        public bool IsShowALT_NONE = true;
        public bool IsShowALT_WHITE = true;
        public bool IsShowALT_VIP = true;
        public bool IsShowALT_BLACK = true;
        public bool IsShowPD_UNKNOWN = true;
        public bool IsShowPD_IN = true;
        public bool IsShowPD_OUT = true;
        public double PlateHeight = 38;
    }

    public class ShowToastConfig
    {
        public bool IsForceNotShowAll = false;
        public bool IsNotShowCameraChangeIsActive = false;
    }

    public class MainConfig
    {
        public bool IsAutorunValue = false;
        /// <summary>
        /// Without an initializer this starts false, and VideoRenderer below starts at the enum's
        /// zero value.
        /// </summary>
        public bool IsShowAnimationPageTransition;
        public VideoRendererType VideoRenderer;
        public bool IsSimpleDeviceStyle = false;
        public bool IsFullScreen = false;
        public bool IsShowExtendedPlateInfo = false;
        public bool IsShowExtendedPlateDetectParam = false;
        public bool IsLoadNotAuthenticSearch = false;
        public bool IsLoadNotAuthenticReport = false;
        public bool IsLoadSmallPicSearch = false;
        /// <summary>
        /// Also uninitialized, so it starts at the enum member whose value is zero.
        /// </summary>
        public EDefaultCSVEncoding DefaultCSVEncoding;
        public bool IsShowMainGateControlWindow = false;
        public bool IsDebugLog = false;
        public string ScreenshotPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonPictures); // каталог для файла снимка
        public bool IsScreenshotClipboard = true;  // добавлять снимок в буфер обмена
        public bool IsEnableSelectFileProtocol = true;
        public int ShowAlertWindowAutoPermissionTimeout = 5;
        public bool IsSoundOnAllowed = true;
        public bool IsSoundOnBanned = true;
        public bool IsSoundOnUnknown = true;
        /// <summary>
        /// The speech flags mirror the sound flags above, one each for the allowed, banned and
        /// unknown outcomes.
        /// </summary>
        public bool IsSpeakOnAllowed = true;
        public bool IsSpeakOnBanned = true;
        public bool IsSpeakOnUnknown = true;
        public string VoiceNameEnglish = "Microsoft Zira Desktop";
        /// <summary>
        /// Both nested settings objects are created here, so callers can read them without a null
        /// check unless something replaces them with null.
        /// </summary>
        public VideoSureillancePlateInfoConfig VideoSureillancePlateInfoConfig = new VideoSureillancePlateInfoConfig();
        public ShowToastConfig ShowToastConfig = new ShowToastConfig();

    }

    /// <summary>
    /// Every field is left at its default (zero sizes, Normal state) until something assigns it.
    /// </summary>
    public class MainAlertWindowConfig
    {
        public double Top;
        public double Left;
        public double Width;
        public double Height;
        public WindowState State;
    }

    public class MainGateControlWindowConfig
    {
        public double Top;
        public double Left;
        public double Width;
        public double Height;
        public WindowState State;
    }
}
