/*
 * Text commands for a Max2 device, each a complete line ending in a carriage return and line feed.
 * Constants whose names end in _N, and SETDELTA_B, hold a {0} slot for string.Format, so
 * string.Format(Max2Commands.GAIN_N, 40) gives "GAIN 40\r\n"; the rest are sent as they stand. The
 * class holds only constants and no state.
 */
namespace ElneRa.Core.Hardware.Max2
{
    public static class Max2Commands
    {
        /// <summary>
        /// string.Format uses the current culture, so a double such as 1.5 may come out as "1,5"
        /// unless a culture is passed.
        /// </summary>
        public const string ALARM1_N = "ALARM1 {0}\r\n";
        public const string ALARM2_N = "ALARM2 {0}\r\n";
        /// <summary>
        /// ABOUT keeps a space before the line ending, unlike the other commands that take no
        /// argument.
        /// </summary>
        public const string ABOUT = "ABOUT \r\n";
        public const string APPROXLEN_N = "APPROXLEN {0}\r\n";
        /// <summary>
        /// Commands without an argument contain no braces, so passing them through string.Format
        /// leaves them unchanged.
        /// </summary>
        public const string AUTOSET = "AUTOSET\r\n";
        public const string BOLT_N = "BOLT {0}\r\n";
        public const string CALAUTO_N = "CALAUTO {0}\r\n";
        public const string CALLEN_N = "CALLEN {0}\r\n";
        public const string CALMODE_N = "CALMODE {0}\r\n";
        public const string CALVELO_N = "CALVELO {0}\r\n";
        public const string CALZERO_N = "CALZERO {0}\r\n";
        public const string CLEAR = "CLEAR\r\n";
        public const string CORRQ = "CORRQ\r\n";
        public const string DAMPING_N = "DAMPING {0}\r\n";
        public const string DATALOG_N = "DATALOG {0}\r\n";
        public const string DEFAULT = "DEFAULT\r\n";
        public const string DELAY_N = "DELAY {0}\r\n";
        public const string DELTA_N = "DELTA {0}\r\n";
        public const string DETECT_N = "DETECT {0}\r\n";
        public const string DEVSTATUS_N = "DEVSTATUS {0}\r\n";
        public const string DIGITIZER_N = "DIGITIZER {0}\r\n";
        public const string DIRLOG = "DIRLOG\r\n";
        public const string DIRMAT = "DIRMAT\r\n";
        public const string DIRPROJ = "DIRPROJ\r\n";
        public const string DIRSETUP = "DIRSETUP\r\n";
        public const string ENTRY = "ENTRY\r\n";
        public const string FILTER_N = "FILTER {0}\r\n";
        public const string FPLOCK_N = "FPLOCK {0}\r\n";
        public const string FPUNLOCK = "FPUNLOCK\r\n";
        public const string FWUPGRADE = "FWUPGRADE\r\n";
        public const string FPKEY_N = "FPKEY {0}\r\n";
        public const string FREQ_N = "FREQ {0}\r\n";
        public const string GAIN_N = "GAIN {0}\r\n";
        public const string GAUGE = "GAUGE\r\n";
        public const string GATE1_N = "GATE1 {0}\r\n";
        public const string GATE2_N = "GATE2 {0}\r\n";
        public const string GEOM_N = "GEOM {0}\r\n";
        public const string GETDELTA = "GETDELTA\r\n";
        public const string GETHEADER = "GETHEADER\r\n";
        public const string GETREF = "GETREF\r\n";
        public const string HASREF = "HASREF\r\n";
        public const string HEIGHT = "HEIGHT\r\n";
        public const string HELP = "HELP\r\n";
        public const string LIVELOG = "LIVELOG\r\n";
        public const string LDSETUP_N = "LDSETUP {0}\r\n";
        public const string LOCATION_N = "LOCATION {0}\r\n";
        public const string MATERIAL_N = "MATERIAL {0}\r\n";
        public const string MEASURE = "MEASURE\r\n";
        public const string MODELID = "MODELID\r\n";
        public const string MSCMOUNT = "MSCMOUNT\r\n";
        public const string OVERLAY = "OVERLAY\r\n";
        public const string POLARITY_N = "POLARITY {0}\r\n";
        public const string PRF_N = "PRF {0}\r\n";
        public const string PROJECT_N = "PROJECT {0}\r\n";
        public const string PVOLT_N = "PVOLT {0}\r\n";
        public const string PWIDTH_N = "PWIDTH {0}\r\n";
        public const string QUAN_N = "QUAN {0}\r\n";
        public const string QUANTITY_N = "QUANTITY {0}\r\n";
        public const string RANGE_N = "RANGE {0}\r\n";
        public const string RCERR = "RCERR\r\n";
        public const string REDRAW = "REDRAW\r\n";
        public const string REV = "REV\r\n";
        public const string RFWAVE = "RFWAVE\r\n";
        public const string RTCLOCK_N = "RTCLOCK {0}\r\n";
        public const string SAMPLE = "SAMPLE\r\n";
        public const string SAVECFG = "SAVECFG\r\n";
        /// <summary>
        /// Despite its _B suffix, SETDELTA_B takes one argument in the same {0} slot as the _N
        /// commands.
        /// </summary>
        public const string SETDELTA_B = "SETDELTA {0}\r\n";
        public const string SETREF = "SETREF\r\n";
        public const string SN = "SN\r\n";
        public const string STABILITY = "STABILITY\r\n";
        public const string STRESS_N = "STRESS {0}\r\n";
        public const string SYNCTEST_N = "SYNCTEST {0}\r\n";
        public const string TEMP_N = "TEMP {0}\r\n";
        public const string TEMPCOEF_N = "TEMPCOEF {0}\r\n";
        public const string TEMPMODE_N = "TEMPMODE {0}\r\n";
        public const string THRESH1_N = "THRESH1 {0}\r\n";
        public const string THRESH2_N = "THRESH2 {0}\r\n";
        public const string UNITS_N = "UNITS {0}\r\n";
        public const string USEREVENT_N = "USEREVENT {0}\r\n";
        public const string VELOCITY_N = "VELOCITY {0}\r\n";
        public const string VIEW_N = "VIEW {0}\r\n";
        public const string WIDTH1_N = "WIDTH1 {0}\r\n";
        /// <summary>
        /// Being const, every value is copied into calling assemblies at compile time, so a changed
        /// string reaches them only after a rebuild; a literal brace in a new command would have to
        /// be doubled for string.Format.
        /// </summary>
        public const string WIDTH2_N = "WIDTH2 {0}\r\n";
    }
}
