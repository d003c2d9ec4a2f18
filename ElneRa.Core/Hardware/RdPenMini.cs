/*
 * Wraps a native tag-reader library through P/Invoke. Connect sets up the library in a fixed
 * order: port, interface, protocol, timeout and system mask, then initialization and reading the
 * reader id. Any unexpected status code throws; the library is then terminated and the exception
 * rethrown. ReadTag returns a tag's id as uppercase hex, or null when no tag is found or the
 * reader is not connected. Disconnect, reached through Dispose, terminates the library, while the
 * finalizer only marks the object disposed.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace ElneRa.Core.Hardware
{
    public class RdPenMini : IDisposable
    {
        private const string DLL_NAME = "iiddrv30_pro.dll";

        private const int InterfaceType = 1356; // 13.56
        private const byte PortType = 4; //4 COM 9 US-B

        /// <summary>
        /// communication protocol mode
        /// 0x0001: MODE A
        /// 0x0002: MODE B
        /// 0x0004: MODE B (15693)
        /// 0x0800: OTHER (HEX PART: 0x0000, 0x0100, 0x0200, 0x0400, 0x0800, 0x1000)
        /// 0x8000: (DECIMAL PART: 0, 256, 512, 1024, 2048, 4096)
        /// 0x0007: A + B + (15693)
        /// </summary>
        private const int ProtocolType = 3;

        private bool disposed = false;

        [DllImport(DLL_NAME, EntryPoint = "c_initialize")]
        static extern byte c_initialize();
        [DllImport(DLL_NAME, EntryPoint = "c_terminate")]
        static extern byte c_terminate();
        [DllImport(DLL_NAME, EntryPoint = "c_identify")]
        static extern byte c_identify(byte[] Data);
        [DllImport(DLL_NAME, EntryPoint = "c_read_reader_id")]
        private static extern byte c_read_reader_id(ref int reader_id, byte[] Data);
        [DllImport(DLL_NAME, EntryPoint = "c_set_port_type")]
        private static extern byte c_set_port_type(byte PortType, string PortName);
        [DllImport(DLL_NAME, EntryPoint = "c_set_protocol_type")]
        private static extern byte c_set_protocol_type(int protocol);
        [DllImport(DLL_NAME, EntryPoint = "c_set_system_mask")]
        private static extern byte c_set_system_mask(int newmask);
        [DllImport(DLL_NAME, EntryPoint = "c_set_timeout")]
        private static extern byte c_set_timeout(int newtimeout);
        [DllImport(DLL_NAME, EntryPoint = "c_set_interface_type")]
        private static extern byte c_set_interface_type(int frequency);

        public string Id { get; private set; }

        /// <summary>
        /// Returns true if the reader was found.
        /// </summary>
        public bool IsConnected { get; private set; }

        ~RdPenMini() => Dispose(false);

        /// <summary>
        /// Returns at once when already connected. The port name is fixed to COM3.
        /// </summary>
        public bool Connect()
        {
            if (IsConnected) { return true; }

            try
            {
                byte result;

                // c_set_port_type counts as success only when it returns 4, while each of the
                // other calls must return 0.
                if ((result = c_set_port_type(PortType, "COM3")) != 4)
                {
                    Throw($"c_set_port_type({PortType}, \"COM3\")", result);
                }
                if ((result = c_set_interface_type(InterfaceType)) != 0)
                {
                    Throw($"c_set_interface_type({InterfaceType})", result);
                }

                if ((result = c_set_protocol_type(ProtocolType)) != 0)
                {
                    Throw($"c_set_protocol_type({ProtocolType})", result);
                }

                if ((result = c_set_timeout(200)) != 0)
                {
                    Throw("c_set_timeout(200)", result);
                }

                if ((result = c_set_system_mask(0x0FFF)) != 0)
                {
                    Throw("c_set_system_mask(0xFFF)", result);
                }

                if ((result = c_initialize()) != 0)
                {
                    Throw("c_initialize()", result);
                }
                Thread.Sleep(200);

                int id = 0;
                // The reader id comes back through the ref parameter. The 9-byte buffer is filled
                // by the call but not read afterwards.
                byte[] data = new byte[9];
                if ((result = c_read_reader_id(ref id, data)) != 0)
                {
                    Throw("c_read_reader_id(ref id, data)", result);
                }

                IsConnected = true;
                Id = id.ToString();

                return true;
            }
            catch (Exception exception)
            {
                // The catch also receives the exceptions raised by Throw, so every failed step
                // resets the state and terminates the library, and the caller gets the exception
                // after it is logged.
                Id = null;
                IsConnected = false;
                c_terminate();
                Logger.Log(exception);
                throw;
            }
        }

        public void Disconnect()
        {
            if (!IsConnected) { return; }

            Id = null;
            IsConnected = false;
            c_terminate();    
        }

        /// <summary>
        /// data[0] holds the id length and bytes 1 through data[0] hold the id, each printed as two
        /// hex digits, e.g. a length of 4 with bytes 0x04 0xA1 0x00 0xFF gives "04A100FF". Status
        /// codes other than the two handled ones throw and are not caught here.
        /// </summary>
        public string ReadTag()
        {
            if (!IsConnected) { return null; }

            byte[] data = new byte[0x8FF + 1]; //read data size
            var result = c_identify(data);

            if (result == 0x24) { return null; } //no tag found
            if (result == 0x30) { return null; } //ID not supported by the RF DLL

            if (result != 0)
            {
                Throw("c_identify(Read_Array)", result);
            }

            StringBuilder uid = new StringBuilder(data[0x00] * 5);
            for (int i = 1; i <= data[0x00]; i++)
            {
                uid.AppendFormat("{0:x2}", data[i]);
            }

            return uid.ToString().ToUpper();
        }

        /// <summary>
        /// Always throws, and puts the failing call and its status code in the message.
        /// </summary>
        private static void Throw(string function, int result)
        {
            throw new Exception($"ERROR: {function} returned {result}");
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose disconnects, because finalization only sets the flag. A second
        /// call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed) return;

            if (disposing)
            {
                Disconnect();
            }

            disposed = true;
        }
    }
}
