/*
 * Gathers fixed names used across the program: pipe and file names, settings section names, web
 * page paths, API method names and X-Gauge query keys. Because these are const, their values are
 * copied into each using call site at compile time, so changing one needs every dependent assembly
 * rebuilt.
 */
namespace RenviVik.Core.HelperClasses
{
    static class StringConstants
    {
        // General Section
        internal const string DWCPipeManagerName = "as_dwc";

        internal const string BrokenPipeErrorMsg = "Error communicating with SimConnect through pipe";

        /// <summary>
        /// The two weather file names share the base LastDownloaded and differ only by extension,
        /// .Wx versus .usr.
        /// </summary>
        internal const string LastDownloadedWeatherFile = "LastDownloaded.Wx";

        internal const string ActiveUserEditsWeatherFile = "LastDownloaded.usr";

        internal const string SceneryZipPassword = "<scenery-zip-password>";

        /// <summary>
        /// The addon, lookup and cloud-model lookup data files all use the .dat extension, so they
        /// are told apart only by base name.
        /// </summary>
        internal const string AddonSceneryFile = @"scdrs2.dat";

        internal const string SceneryLookupFileName = @"lkp.dat";

        internal const string CloudModelLookupFileName = @"cldm_lkp.dat";

        internal const string MSFSUIModPackageName = @"asfs";

        internal const string MSFSUIModJSValueName = "url";

        /// <summary>
        /// These three are public while the rest are internal, but the class itself is internal, so
        /// none is reachable outside the assembly.
        /// </summary>
        public const string WrittenThemeFile = @"as_dynamic_theme";

        public const string ThemeTitle = @"RenviVik weather theme";

        public const string ThemeDescription = @"RenviVik dynamically created weather theme";

        internal const string ServerConfigFile = @"as_connect.cfg";

        internal const string UtilsLogFile = @"utils_log.txt";

        /// <summary>
        /// UtilsExeName repeats UtilsName plus .exe as a separate literal, so renaming the tool
        /// means changing both.
        /// </summary>
        internal const string UtilsName = "BelroNor";

        internal const string UtilsExeName = "BelroNor.exe";

        internal const string OurAddonName = "RenviVikAddOn";

        internal const string LocalAddonsFolder = "AddonsFolder";

        /// <summary>
        /// This section name holds a space, unlike WebAppOptionsSection and XGaugeOptionsSection.
        /// </summary>
        internal const string MaOptionsSection = "Map Options";

        /// <summary>
        /// The web paths here begin and end with a slash.
        /// </summary>
        internal const string WebCompanionImageUrl = "/ASMapImageWeb.jpg/";

        internal const string RemoteWeatherPage = "/RenviVikRemoteWeather.html/";

        internal const string RemoteWeatherControlPage = "/RenviVikRemoteWeatherControl.html/";

        internal const string WebAppOptionsSection = "WebAppOptions";

        /// <summary>
        /// These are bare image file names with no slashes, unlike the web paths above.
        /// </summary>
        internal const string NoUpLinkImageFileName = @"ASMapNoUplink.jpg";

        internal const string RequestInProgressImageFileName = @"ASMapReqInProg.jpg";

        // RenviVik Larger Api Constants
        internal const string RenviVikApi = @"/RenviVik/API/";

        /// <summary>
        /// Method names carry no slashes, unlike RenviVikApi, which already begins and ends with
        /// one.
        /// </summary>
        internal const string GetRunwaysApi = @"GetActiveRunwaysAt";

        /// <summary>
        /// If appended to RenviVikApi as is, this gives /RenviVik/API/GetAtmosphere.
        /// </summary>
        internal const string GetAtmosphereApi = @"GetAtmosphere";

        internal const string GetMetarInfoAtApi = @"GetMetarInfoAt";

        internal const string GetWeatherInfoXmlApi = @"GetWeatherInfoXml";

        internal const string GetWeatherInfoJsonApi = @"GetWeatherInfoJson";

        internal const string GetWeatherInfoAreaJsonApi = @"GetWeatherAreaJson";

        internal const string GetActiveSigmetsAtApi = @"GetActiveSigmetsAt";

        internal const string AddUserEffectApi = @"AddUserEffect";

        internal const string RemoveUserEffectApi = @"RemoveUserEffect";

        internal const string GetCurrentConditionsApi = @"GetCurrentConditions";

        internal const string GetClosestStationWeatherApi = @"GetClosestStationWeather";

        internal const string GetModeApi = @"GetMode";

        internal const string SetModeApi = @"SetMode";

        /// <summary>
        /// LoadFlightPlanApi and SetAudioVolumeApi drop the verbatim prefix; since they hold no
        /// backslashes, their values are the same either way.
        /// </summary>
        internal const string LoadFlightPlanApi = "LoadFlightPlan";

        internal const string SetAudioVolumeApi = "SetAudioVolume";

        // X-Gauge Section 
        internal const string XGaugeOptionsSection = "XGaugeOptions";
        /// <summary>
        /// Window and panel names for the X-Gauge, both ending in P3D.
        /// </summary>
        internal const string XGaugeWindowName = "XGaugeP3D";
        internal const string XGaugePanelName = "WeatherMapP3D";
        /// <summary>
        /// These X-Gauge paths spell out their own "/RenviVik/XGauge/" prefix instead of building
        /// on RenviVikApi.
        /// </summary>
        internal const string XGaugeImageUrl = "/RenviVik/XGauge/ASMapImage.jpg/";
        internal const string XGaugeOptionsUrl = "/RenviVik/XGauge/Options/";
        /// <summary>
        /// Short query keys, mostly three capital letters. All are distinct when compared whole,
        /// but Zoom is a prefix of ZoomIn and ZoomOut, so prefix matching would confuse them; case
        /// also differs between keys, as in WINDLEVEL against Zoom.
        /// </summary>
        internal static class GaugeParams
        {
            internal const string ShowStations = "STA";
            internal const string ShowAirports = "AIR";
            internal const string ShowRoute = "RTE";
            internal const string ShowClouds = "CLD";
            internal const string ShowPrecip = "PRE";
            internal const string EchoTop = "TOP";
            internal const string ShowVisibility = "VIS";
            internal const string ShowWinds = "WND";
            internal const string ShowVorNdb = "VOR";
            internal const string ShowMetReports = "REP";
            internal const string ShowOtherAircraft = "OAC";
            internal const string ShowPredictiveWindShear = "PWS";
            internal const string ForceMaxDetailZoomRange = "DTL";
            internal const string ClosestMetar = "MET";
            internal const string DestinationMetar = "DST";
            internal const string TrackUp = "TUP";
            internal const string PowerOn = "PWR";
            internal const string Zoom = "Zoom";
            internal const string ZoomIn = "ZoomIn";
            internal const string ZoomOut = "ZoomOut";
            internal const string WindLevel = "WINDLEVEL";
            internal const string BackgroundStyle = "BKG";
        }
    }
}
