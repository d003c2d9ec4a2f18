using System.Linq;

namespace ElneRa.Core.Hardware.Max2
{
    /// <summary>
    /// Command results are bool?, so callers must handle null as well as true and false.
    /// </summary>
    public interface IMax2Serial
    {
        bool Open();
        void Close();

        // I-commands
        string SerialNumber();
        /// <summary>
        /// The timeout defaults to 1000 ms when not given.
        /// </summary>
        bool? Command(string command, long timeout = Max2Serial.Timeout);
        bool? Command(string command, string arg);
        bool? Command(string command, double value);
        /// <summary>
        /// The byte count defaults to 0 when not given.
        /// </summary>
        byte[] Request(string command, int bytes = 0);
        byte[] Request(string command, object arg, int bytes = 0);

        double? ReadDouble(string command, string arg = "?");
        string ReadString(string command, string arg = "?");
        int? ReadInt(string command);

        /*  We need the following commands to achieve
         *  compatibility with our current software
         */

        // GRAPH is different from the other commands, it continuously sends waveform
        // data until something is received (at least 1 character) in order to stop the device
        byte[] ReadGraph();     //"GRAPH" and stream back data to the client.

        // REF commands are different from the other commands as a higher
        // timeout is needed for them.
        byte[] ReadReference(); //"READREF" and stream back data to the client.
        /// <summary>
        /// Unlike the Command overloads, this returns a plain bool with no null outcome.
        /// </summary>
        bool WriteReference(byte[] reference); //"WRITEREF" with a stream of data to the device.

        // LOG commands.
        bool? SelectLog(string folder, string file);

        // Local command to prepare the MAX2 device for communication
        bool ConnectToMax2();

        /// <summary>
        /// Sends the sensor's calibration zero; a null zero sends nothing.
        /// </summary>
        void SetZeroFromCalibration(double? zero);
    }
}
