// Stand-in for the instrument's secure storage, a device that is not on this machine. The model
// and serial number come from the environment variables INSTRUMENT_MODEL_NUMBER and
// INSTRUMENT_SERIAL_NUMBER; one that is missing or empty is not valid.
using System;

namespace Keysight.SA.Ccl.Pal
{
    public static class SecureStorage
    {
        public static string ModelNumber
        {
            get { return Environment.GetEnvironmentVariable("INSTRUMENT_MODEL_NUMBER") ?? string.Empty; }
        }

        public static string SerialNumber
        {
            get { return Environment.GetEnvironmentVariable("INSTRUMENT_SERIAL_NUMBER") ?? string.Empty; }
        }

        public static bool IsModelNumberValid
        {
            get { return ModelNumber != string.Empty; }
        }

        public static bool IsSerialNumberValid
        {
            get { return SerialNumber != string.Empty; }
        }
    }
}
