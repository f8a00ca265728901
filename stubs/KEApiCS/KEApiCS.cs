// Stand-in for the KEApi library (Peltebex.KEApi.KEApiCS): the maker's library over the board's
// hardware can't be had here, so this simulates a board in memory. It holds only the members that
// KShell calls; what it answers follows from the calls made to it, for the life of the process.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Peltebex.KEApi
{
    public static class KEApiCS
    {
        #region Status codes

        public const uint KEAPI_RET_SUCCESS = 0x0;
        public const uint KEAPI_RET_ERROR = 0x1;
        public const uint KEAPI_RET_PARAMETER_ERROR = 0x2;
        public const uint KEAPI_RET_BUS_ERROR = 0x3;
        public const uint KEAPI_RET_LIBRARY_NOT_INITIALIZED = 0x4;
        public const uint KEAPI_RET_PARTIAL_SUCCESS = 0x10;

        public static string PrintError(uint code)
        {
            switch (code)
            {
                case KEAPI_RET_SUCCESS: return nameof(KEAPI_RET_SUCCESS);
                case KEAPI_RET_ERROR: return nameof(KEAPI_RET_ERROR);
                case KEAPI_RET_PARAMETER_ERROR: return nameof(KEAPI_RET_PARAMETER_ERROR);
                case KEAPI_RET_BUS_ERROR: return nameof(KEAPI_RET_BUS_ERROR);
                case KEAPI_RET_LIBRARY_NOT_INITIALIZED: return nameof(KEAPI_RET_LIBRARY_NOT_INITIALIZED);
                case KEAPI_RET_PARTIAL_SUCCESS: return nameof(KEAPI_RET_PARTIAL_SUCCESS);
                default: return String.Format("unknown error 0x{0:X}", code);
            }
        }

        #endregion

        #region Structures

        public struct Keapi_Version_Data { public int Major, Minor, Build; }
        public struct Keapi_Board_Info { public string BoardName, Manufacturer, SerialNumber, FirmwareVersion; }
        public struct Keapi_Pci_Device { public ushort VendorId, DeviceId; public byte Bus, Device, Function; }
        public struct Keapi_Network_Device { public string Name, MacAddress, IpAddress; }
        public struct Keapi_Sensor_Info { public string Name; public int Min, Max; }
        public struct Keapi_Sensor_Value { public int Value; }
        public struct Keapi_Cpu_Info { public string Architecture; public int CoreCount; }
        public struct Keapi_Memory_Info { public int TotalMB, FreeMB; }
        public struct Keapi_Disk_Drive { public string Name, Model; public int SizeMB; }
        public struct Keapi_Mount_Point { public string MountPoint; public int TotalMB, FreeMB; }
        public struct Keapi_Smart_Attr { public byte Id, Value, Worst, Threshold; public uint RawValue; }
        public struct Keapi_Battery_Info { public string DeviceName, Manufacturer; public int DesignCapacity; }
        public struct Keapi_BatteryState { public int Charging, CapacityPercent; }

        #endregion

        #region Simulated board

        private static bool initialized;

        // GPIO: per port the pins that can be inputs and outputs; a direction bit of 1 is an input.
        // Input pins are pulled up, so they read 1.
        private const uint GpioPinMask = 0xFF;
        private static readonly uint[] gpioInCaps = { 0xFF, 0xFF };
        private static readonly uint[] gpioOutCaps = { 0xF0, 0xFF };
        private static readonly uint[] gpioDirections = { 0xFF, 0xFF };
        private static readonly uint[] gpioLatches = { 0, 0 };

        // Watchdog: timeouts in ms per stage; it expires when all configured stages have run out.
        // The mode (what expiry does) is accepted and has no effect on a simulated board.
        private const int WatchdogMinTimeout = 100, WatchdogMaxTimeout = 60000;
        private static readonly int[] watchdogTimeouts = new int[2];
        private static readonly Stopwatch watchdogClock = new Stopwatch();
        private static bool watchdogExpired;

        private static readonly byte[][] storages = { new byte[256], new byte[1024] };

        // I2C bus 0 holds an EEPROM at 7-bit address 0x50 with an 8-bit memory address.
        private const byte EepromAddress = 0x50;
        private static readonly byte[] eeprom = new byte[256];
        private static byte eepromPointer;

        // SPI bus 0 holds one device, a shift register: each byte clocked in pushes the one
        // before it out.
        private static byte spiShiftRegister;

        // SMBus 0 holds a device with 256 byte registers at address 0x20.
        private const byte SmbusDeviceAddress = 0x20;
        private const int SmbusBlockMax = 32;
        private static readonly byte[] smbusRegisters = new byte[256];
        private static byte smbusPointer;

        private static readonly Keapi_Sensor_Info[] tempSensors = {
            new Keapi_Sensor_Info { Name = "CPU (mC)", Min = 0, Max = 100000 },
            new Keapi_Sensor_Info { Name = "Board (mC)", Min = 0, Max = 85000 } };
        private static readonly int[] tempValues = { 45000, 38000 };
        private static readonly Keapi_Sensor_Info[] voltageSensors = {
            new Keapi_Sensor_Info { Name = "3V3 (mV)", Min = 3135, Max = 3465 },
            new Keapi_Sensor_Info { Name = "5V (mV)", Min = 4750, Max = 5250 },
            new Keapi_Sensor_Info { Name = "12V (mV)", Min = 11400, Max = 12600 } };
        private static readonly int[] voltageValues = { 3310, 5020, 11950 };
        private static readonly Keapi_Sensor_Info[] fanSensors = {
            new Keapi_Sensor_Info { Name = "CPU fan (rpm)", Min = 600, Max = 6000 } };
        private static readonly int[] fanValues = { 2400 };

        private static readonly int[] backlights = { 128 };

        // Performance states 0..2; the CPU runs at the percentage of its maximum frequency that
        // the state gives.
        private const uint PerformanceStatesMask = 0x7;
        private static readonly string[] performanceDescriptions = { "Maximum performance", "Balanced", "Power saving" };
        private static readonly sbyte[] performancePercentages = { 100, 75, 50 };
        private static uint performanceState;
        private const int CpuMinFreq = 800, CpuMaxFreq = 2400;

        private static readonly Keapi_Battery_Info[] batteries = {
            new Keapi_Battery_Info { DeviceName = "BAT0", Manufacturer = "Simulated cell", DesignCapacity = 5000 } };
        private static readonly Keapi_BatteryState[] batteryStates = {
            new Keapi_BatteryState { Charging = 1, CapacityPercent = 87 } };

        private static readonly int bootCount = 1;
        private static int intruderStatus = 1;
        private static uint pbitResult = 0x2, pbitCumulativeResult = 0x3;

        private static readonly Keapi_Pci_Device[] pciDevices = {
            new Keapi_Pci_Device { VendorId = 0x8086, DeviceId = 0x1F41, Bus = 0, Device = 0, Function = 0 },
            new Keapi_Pci_Device { VendorId = 0x8086, DeviceId = 0x1F3F, Bus = 0, Device = 2, Function = 0 },
            new Keapi_Pci_Device { VendorId = 0x10EC, DeviceId = 0x8168, Bus = 1, Device = 0, Function = 0 } };
        private static readonly Keapi_Disk_Drive[] diskDrives = {
            new Keapi_Disk_Drive { Name = "sda", Model = "Simulated SSD", SizeMB = 32768 } };
        private static readonly Keapi_Smart_Attr[][] smartAttrs = { new[] {
            new Keapi_Smart_Attr { Id = 5, Value = 100, Worst = 100, Threshold = 10, RawValue = 0 },
            new Keapi_Smart_Attr { Id = 9, Value = 98, Worst = 98, Threshold = 0, RawValue = 1234 },
            new Keapi_Smart_Attr { Id = 12, Value = 99, Worst = 99, Threshold = 0, RawValue = 321 },
            new Keapi_Smart_Attr { Id = 194, Value = 65, Worst = 52, Threshold = 0, RawValue = 35 } } };

        // Not initialized, or index outside 0..count-1.
        private static uint Check(int index = 0, int count = 1)
        {
            if (!initialized) return KEAPI_RET_LIBRARY_NOT_INITIALIZED;
            return index < 0 || index >= count ? KEAPI_RET_PARAMETER_ERROR : KEAPI_RET_SUCCESS;
        }

        // Fills the caller's array with the first count items: fewer slots than items is a partial
        // success, more slots than items a parameter error.
        private static uint Fill<T>(T[] target, int count, IList<T> items)
        {
            if (!initialized) return KEAPI_RET_LIBRARY_NOT_INITIALIZED;
            if (count < 0 || count > target.Length || count > items.Count) return KEAPI_RET_PARAMETER_ERROR;
            for (int i = 0; i < count; i++) target[i] = items[i];
            return count < items.Count ? KEAPI_RET_PARTIAL_SUCCESS : KEAPI_RET_SUCCESS;
        }

        private static uint GetSensorValue(int[] values, int sensorNr, out Keapi_Sensor_Value sensorValue)
        {
            uint ret = Check(sensorNr, values.Length);
            sensorValue = new Keapi_Sensor_Value { Value = ret == KEAPI_RET_SUCCESS ? values[sensorNr] : 0 };
            return ret;
        }

        private static uint GetSensorInfo(Keapi_Sensor_Info[] sensors, int sensorNr, out Keapi_Sensor_Info sensorInfo)
        {
            uint ret = Check(sensorNr, sensors.Length);
            sensorInfo = ret == KEAPI_RET_SUCCESS ? sensors[sensorNr] : default(Keapi_Sensor_Info);
            return ret;
        }

        private static Keapi_Sensor_Value[] SensorValues(int[] values)
        {
            return values.Select(v => new Keapi_Sensor_Value { Value = v }).ToArray();
        }

        private static List<Keapi_Network_Device> NetworkDevices()
        {
            return NetworkInterface.GetAllNetworkInterfaces().Select(n => new Keapi_Network_Device {
                Name = n.Name,
                MacAddress = n.GetPhysicalAddress().ToString(),
                IpAddress = String.Join(",", n.GetIPProperties().UnicastAddresses.Select(a => a.Address.ToString())) }).ToList();
        }

        private static List<Keapi_Mount_Point> MountPoints()
        {
            return DriveInfo.GetDrives().Where(d => d.IsReady).Select(d => new Keapi_Mount_Point {
                MountPoint = d.Name, TotalMB = (int)(d.TotalSize >> 20), FreeMB = (int)(d.AvailableFreeSpace >> 20) }).ToList();
        }

        #endregion

        #region Library

        public static uint KEApiLibInitialize()
        {
            initialized = true;
            return KEAPI_RET_SUCCESS;
        }

        public static uint KEApiLibUnInitialize()
        {
            uint ret = Check();
            initialized = false;
            return ret;
        }

        public static uint KEApiGetLibVersion(out Keapi_Version_Data version)
        {
            Version v = typeof(KEApiCS).Assembly.GetName().Version;
            version = new Keapi_Version_Data { Major = v.Major, Minor = v.Minor, Build = v.Build };
            return Check();
        }

        #endregion

        #region GPIO

        public static uint KEApiGetGpioPortCount(out int count)
        {
            count = gpioDirections.Length;
            return Check();
        }

        public static uint KEApiGetGpioPortDirectionCaps([In] int portNr, out uint ins, out uint outs)
        {
            uint ret = Check(portNr, gpioDirections.Length);
            ins = ret == KEAPI_RET_SUCCESS ? gpioInCaps[portNr] : 0;
            outs = ret == KEAPI_RET_SUCCESS ? gpioOutCaps[portNr] : 0;
            return ret;
        }

        public static uint KEApiGetGpioPortDirections([In] int portNr, out uint directions)
        {
            uint ret = Check(portNr, gpioDirections.Length);
            directions = ret == KEAPI_RET_SUCCESS ? gpioDirections[portNr] : 0;
            return ret;
        }

        public static uint KEApiSetGpioPortDirections([In] int portNr, [In] uint directions)
        {
            uint ret = Check(portNr, gpioDirections.Length);
            if (ret != KEAPI_RET_SUCCESS) return ret;
            if ((directions & ~gpioInCaps[portNr]) != 0 || (~directions & GpioPinMask & ~gpioOutCaps[portNr]) != 0)
                return KEAPI_RET_PARAMETER_ERROR;
            gpioDirections[portNr] = directions;
            return ret;
        }

        public static uint KEApiGetGpioPortLevels([In] int portNr, out uint levels)
        {
            uint ret = Check(portNr, gpioDirections.Length);
            levels = ret == KEAPI_RET_SUCCESS ? (gpioLatches[portNr] & ~gpioDirections[portNr] | gpioDirections[portNr]) & GpioPinMask : 0;
            return ret;
        }

        public static uint KEApiSetGpioPortLevels([In] int portNr, [In] uint levels)
        {
            uint ret = Check(portNr, gpioDirections.Length);
            if (ret == KEAPI_RET_SUCCESS)
                gpioLatches[portNr] = levels & ~gpioDirections[portNr] & GpioPinMask;
            return ret;
        }

        #endregion

        #region Watchdog

        public static uint KEApiWatchdogGetCaps(out int maxTimeout, out int minTimeout, out int stagesNr)
        {
            maxTimeout = WatchdogMaxTimeout;
            minTimeout = WatchdogMinTimeout;
            stagesNr = watchdogTimeouts.Length;
            return Check();
        }

        public static uint KEApiWatchdogSetup([In] int stage, [In] int timeout, [In] int mode)
        {
            uint ret = Check(stage, watchdogTimeouts.Length);
            if (ret != KEAPI_RET_SUCCESS) return ret;
            if (timeout < WatchdogMinTimeout || timeout > WatchdogMaxTimeout) return KEAPI_RET_PARAMETER_ERROR;
            watchdogTimeouts[stage] = timeout;
            return ret;
        }

        public static uint KEApiWatchdogEnable()
        {
            uint ret = Check();
            if (ret != KEAPI_RET_SUCCESS) return ret;
            if (watchdogTimeouts.Sum() == 0) return KEAPI_RET_ERROR;
            watchdogClock.Restart();
            return ret;
        }

        public static uint KEApiWatchdogTrigger()
        {
            uint ret = Check();
            if (ret != KEAPI_RET_SUCCESS) return ret;
            if (!watchdogClock.IsRunning) return KEAPI_RET_ERROR;
            watchdogClock.Restart();
            return ret;
        }

        public static uint KEApiWatchdogDisable()
        {
            watchdogClock.Reset();
            return Check();
        }

        public static uint KEApiWatchdogGetExpired(out int WTE)
        {
            if (watchdogClock.IsRunning && watchdogClock.ElapsedMilliseconds >= watchdogTimeouts.Sum())
                watchdogExpired = true;
            WTE = watchdogExpired ? 1 : 0;
            return Check();
        }

        public static uint KEApiWatchdogClearExpired()
        {
            watchdogExpired = false;
            return Check();
        }

        public static uint KEApiWatchdogWaitUntilExpired()
        {
            uint ret = Check();
            if (ret != KEAPI_RET_SUCCESS) return ret;
            if (!watchdogClock.IsRunning) return KEAPI_RET_ERROR;
            long remaining = watchdogTimeouts.Sum() - watchdogClock.ElapsedMilliseconds;
            if (remaining > 0) Thread.Sleep((int)remaining);
            watchdogExpired = true;
            return ret;
        }

        #endregion

        #region Storage

        public static uint KEApiGetStorageCount(out int storageCount)
        {
            storageCount = storages.Length;
            return Check();
        }

        public static uint KEApiGetStorageSize([In] int storageNr, out int storageSize)
        {
            uint ret = Check(storageNr, storages.Length);
            storageSize = ret == KEAPI_RET_SUCCESS ? storages[storageNr].Length : 0;
            return ret;
        }

        private static uint CheckStorage(int storageNr, int offset, byte[] data, int dataLength)
        {
            uint ret = Check(storageNr, storages.Length);
            if (ret == KEAPI_RET_SUCCESS && (offset < 0 || dataLength < 0 || dataLength > data.Length || offset + dataLength > storages[storageNr].Length))
                return KEAPI_RET_PARAMETER_ERROR;
            return ret;
        }

        public static uint KEApiStorageRead([In] int storageNr, [In] int offset, [Out] byte[] data, [In] int dataLength)
        {
            uint ret = CheckStorage(storageNr, offset, data, dataLength);
            if (ret == KEAPI_RET_SUCCESS) Array.Copy(storages[storageNr], offset, data, 0, dataLength);
            return ret;
        }

        public static uint KEApiStorageWrite([In] int storageNr, [In] int offset, [In] byte[] data, [In] int dataLength)
        {
            uint ret = CheckStorage(storageNr, offset, data, dataLength);
            if (ret == KEAPI_RET_SUCCESS) Array.Copy(data, 0, storages[storageNr], offset, dataLength);
            return ret;
        }

        #endregion

        #region I2C

        public static uint KEApiGetI2cBusCount(out int i2cBusCount)
        {
            i2cBusCount = 1;
            return Check();
        }

        // Writes [memory address, bytes...] to the EEPROM, then reads readLength bytes from the
        // memory address reached.
        public static uint KEApiI2cXfer([In] int i2cNr, [In] byte i2cAddress, [In] byte[] writeData, [In] int writeLength,
            [Out] byte[] readData, [In, Out] ref int readLength)
        {
            uint ret = Check(i2cNr);
            if (ret != KEAPI_RET_SUCCESS) return ret;
            if (writeLength < 0 || writeLength > writeData.Length || readLength < 0 || readLength > readData.Length)
                return KEAPI_RET_PARAMETER_ERROR;
            if (i2cAddress != EepromAddress) return KEAPI_RET_BUS_ERROR;
            for (int i = 0; i < writeLength; i++)
            {
                if (i == 0) eepromPointer = writeData[0];
                else eeprom[eepromPointer++] = writeData[i];
            }
            for (int i = 0; i < readLength; i++) readData[i] = eeprom[eepromPointer++];
            return ret;
        }

        public static uint KEApiI2cProbe([In] int i2cNr, [In] byte i2cAddress, [In] byte memoryAddress, [In] byte memoryAddressUsed)
        {
            uint ret = Check(i2cNr);
            if (ret != KEAPI_RET_SUCCESS) return ret;
            if (i2cAddress != EepromAddress) return KEAPI_RET_BUS_ERROR;
            if (memoryAddressUsed != 0) eepromPointer = memoryAddress;
            return ret;
        }

        #endregion

        #region SPI

        public static uint KEApiGetSpiBusCount(out int spiBusCount)
        {
            spiBusCount = 1;
            return Check();
        }

        // Clocks commandSize bytes of command (most significant first), then numTransfers bytes of
        // writeData through the device; readData gets what comes back during the data bytes.
        public static uint KEApiSpiXfer([In] int spiNr, [In] ushort deviceId, [In] uint command, [In] byte commandSize,
            [In] uint numTransfers, [In] byte[] writeData, [Out] byte[] readData)
        {
            uint ret = Check(spiNr);
            if (ret != KEAPI_RET_SUCCESS) return ret;
            if (deviceId != 0 || commandSize > 4 || numTransfers > writeData.Length || numTransfers > readData.Length)
                return KEAPI_RET_PARAMETER_ERROR;
            for (int i = commandSize - 1; i >= 0; i--) spiShiftRegister = (byte)(command >> (8 * i));
            for (int i = 0; i < numTransfers; i++)
            {
                readData[i] = spiShiftRegister;
                spiShiftRegister = writeData[i];
            }
            return ret;
        }

        #endregion

        #region SMBus

        public static uint KEApiGetSmbusCount(out int smbusCount)
        {
            smbusCount = 1;
            return Check();
        }

        private static uint CheckSmbus(int smbusNr, byte smbusAddress)
        {
            uint ret = Check(smbusNr);
            return ret == KEAPI_RET_SUCCESS && smbusAddress != SmbusDeviceAddress ? KEAPI_RET_BUS_ERROR : ret;
        }

        public static uint KEApiSmbusQuickCommand([In] int smbusNr, [In] byte smbusAddress, [In] byte operation)
        {
            return CheckSmbus(smbusNr, smbusAddress);
        }

        public static uint KEApiSmbusSendByte([In] int smbusNr, [In] byte smbusAddress, [In] byte Byte)
        {
            uint ret = CheckSmbus(smbusNr, smbusAddress);
            if (ret == KEAPI_RET_SUCCESS) smbusPointer = Byte;
            return ret;
        }

        public static uint KEApiSmbusReceiveByte([In] int smbusNr, [In] byte smbusAddress, out byte Byte)
        {
            uint ret = CheckSmbus(smbusNr, smbusAddress);
            Byte = ret == KEAPI_RET_SUCCESS ? smbusRegisters[smbusPointer] : (byte)0;
            return ret;
        }

        public static uint KEApiSmbusWriteByte([In] int smbusNr, [In] byte smbusAddress, [In] byte command, [In] byte Byte)
        {
            uint ret = CheckSmbus(smbusNr, smbusAddress);
            if (ret == KEAPI_RET_SUCCESS) smbusRegisters[command] = Byte;
            return ret;
        }

        public static uint KEApiSmbusReadByte([In] int smbusNr, [In] byte smbusAddress, [In] byte command, out byte Byte)
        {
            uint ret = CheckSmbus(smbusNr, smbusAddress);
            Byte = ret == KEAPI_RET_SUCCESS ? smbusRegisters[command] : (byte)0;
            return ret;
        }

        // A word is two registers, low byte first.
        public static uint KEApiSmbusWriteWord([In] int smbusNr, [In] byte smbusAddress, [In] byte command, [In] ushort word)
        {
            uint ret = CheckSmbus(smbusNr, smbusAddress);
            if (ret != KEAPI_RET_SUCCESS) return ret;
            smbusRegisters[command] = (byte)word;
            smbusRegisters[(byte)(command + 1)] = (byte)(word >> 8);
            return ret;
        }

        public static uint KEApiSmbusReadWord([In] int smbusNr, [In] byte smbusAddress, [In] byte command, out ushort word)
        {
            uint ret = CheckSmbus(smbusNr, smbusAddress);
            word = ret == KEAPI_RET_SUCCESS ? (ushort)(smbusRegisters[command] | smbusRegisters[(byte)(command + 1)] << 8) : (ushort)0;
            return ret;
        }

        // A block is 1..32 registers from command on.
        public static uint KEApiSmbusWriteBlock([In] int smbusNr, [In] byte smbusAddress, [In] byte command, [In] byte[] data, [In] sbyte dataLength)
        {
            uint ret = CheckSmbus(smbusNr, smbusAddress);
            if (ret != KEAPI_RET_SUCCESS) return ret;
            if (dataLength < 1 || dataLength > SmbusBlockMax || dataLength > data.Length) return KEAPI_RET_PARAMETER_ERROR;
            for (int i = 0; i < dataLength; i++) smbusRegisters[(byte)(command + i)] = data[i];
            return ret;
        }

        public static uint KEApiSmbusReadBlock([In] int smbusNr, [In] byte smbusAddress, [In] byte command, [Out] byte[] data, [In, Out] ref sbyte dataLength)
        {
            uint ret = CheckSmbus(smbusNr, smbusAddress);
            if (ret != KEAPI_RET_SUCCESS) return ret;
            if (dataLength < 1 || dataLength > data.Length) return KEAPI_RET_PARAMETER_ERROR;
            dataLength = (sbyte)Math.Min((int)dataLength, SmbusBlockMax);
            for (int i = 0; i < dataLength; i++) data[i] = smbusRegisters[(byte)(command + i)];
            return ret;
        }

        #endregion

        #region Sensors

        public static uint KEApiGetTempSensorCount(out int tempSensorCount)
        {
            tempSensorCount = tempSensors.Length;
            return Check();
        }

        public static uint KEApiGetTempSensorValue([In] int sensorNr, out Keapi_Sensor_Value sensorValue)
        {
            return GetSensorValue(tempValues, sensorNr, out sensorValue);
        }

        public static uint KEApiGetTempSensorValueList([Out] Keapi_Sensor_Value[] sensorValues, [In] int sensorCount)
        {
            return Fill(sensorValues, sensorCount, SensorValues(tempValues));
        }

        public static uint KEApiGetTempSensorInfo([In] int sensorNr, out Keapi_Sensor_Info sensorInfo)
        {
            return GetSensorInfo(tempSensors, sensorNr, out sensorInfo);
        }

        public static uint KEApiGetVoltageSensorCount(out int voltageSensorCount)
        {
            voltageSensorCount = voltageSensors.Length;
            return Check();
        }

        public static uint KEApiGetVoltageSensorValue([In] int sensorNr, out Keapi_Sensor_Value sensorValue)
        {
            return GetSensorValue(voltageValues, sensorNr, out sensorValue);
        }

        public static uint KEApiGetVoltageSensorValueList([Out] Keapi_Sensor_Value[] sensorValues, [In] int sensorCount)
        {
            return Fill(sensorValues, sensorCount, SensorValues(voltageValues));
        }

        public static uint KEApiGetVoltageSensorInfo([In] int sensorNr, out Keapi_Sensor_Info sensorInfo)
        {
            return GetSensorInfo(voltageSensors, sensorNr, out sensorInfo);
        }

        public static uint KEApiGetFanSensorCount(out int fanSensorCount)
        {
            fanSensorCount = fanSensors.Length;
            return Check();
        }

        public static uint KEApiGetFanSensorValue([In] int sensorNr, out Keapi_Sensor_Value sensorValue)
        {
            return GetSensorValue(fanValues, sensorNr, out sensorValue);
        }

        public static uint KEApiGetFanSensorValueList([Out] Keapi_Sensor_Value[] sensorValues, [In] int sensorCount)
        {
            return Fill(sensorValues, sensorCount, SensorValues(fanValues));
        }

        public static uint KEApiGetFanSensorInfo([In] int sensorNr, out Keapi_Sensor_Info sensorInfo)
        {
            return GetSensorInfo(fanSensors, sensorNr, out sensorInfo);
        }

        #endregion

        #region Display and performance states

        public static uint KEApiGetDisplayCount(out int displayCount)
        {
            displayCount = backlights.Length;
            return Check();
        }

        public static uint KEApiGetBacklightValue([In] int displayNr, out int value)
        {
            uint ret = Check(displayNr, backlights.Length);
            value = ret == KEAPI_RET_SUCCESS ? backlights[displayNr] : 0;
            return ret;
        }

        public static uint KEApiSetBacklightValue([In] int displayNr, [In] int value)
        {
            uint ret = Check(displayNr, backlights.Length);
            if (ret != KEAPI_RET_SUCCESS) return ret;
            if (value < 0 || value > 255) return KEAPI_RET_PARAMETER_ERROR;
            backlights[displayNr] = value;
            return ret;
        }

        public static uint KEApiPerformanceStateCaps(out uint statesMask)
        {
            statesMask = PerformanceStatesMask;
            return Check();
        }

        private static uint CheckPerformanceState(uint state)
        {
            return Check(state < 32 && (PerformanceStatesMask & (1u << (int)state)) != 0 ? 0 : -1);
        }

        public static uint KEApiGetPerformanceStateDescription([In] uint state, [Out] StringBuilder description)
        {
            uint ret = CheckPerformanceState(state);
            if (ret == KEAPI_RET_SUCCESS) description.Append(performanceDescriptions[state]);
            return ret;
        }

        public static uint KEApiGetPerformanceState(out uint state)
        {
            state = performanceState;
            return Check();
        }

        public static uint KEApiSetPerformanceState([In] uint state)
        {
            uint ret = CheckPerformanceState(state);
            if (ret == KEAPI_RET_SUCCESS) performanceState = state;
            return ret;
        }

        #endregion

        #region Batteries

        public static uint KEApiGetBatteryCount(out int batteryCount)
        {
            batteryCount = batteries.Length;
            return Check();
        }

        public static uint KEApiGetBatteryInfo([In] int slotNr, out Keapi_Battery_Info batteryInfo)
        {
            uint ret = Check(slotNr, batteries.Length);
            batteryInfo = ret == KEAPI_RET_SUCCESS ? batteries[slotNr] : default(Keapi_Battery_Info);
            return ret;
        }

        public static uint KEApiGetBatteryState([In] int slotNr, out Keapi_BatteryState batteryState)
        {
            uint ret = Check(slotNr, batteryStates.Length);
            batteryState = ret == KEAPI_RET_SUCCESS ? batteryStates[slotNr] : default(Keapi_BatteryState);
            return ret;
        }

        #endregion

        #region System

        public static uint KEApiGetBoardInfo(out Keapi_Board_Info boardInfo)
        {
            boardInfo = new Keapi_Board_Info {
                BoardName = "Simulated board", Manufacturer = "KShell stand-in", SerialNumber = "SIM-0001", FirmwareVersion = "1.0" };
            return Check();
        }

        public static uint KEApiGetBootCounter(out int bootCount)
        {
            bootCount = KEApiCS.bootCount;
            return Check();
        }

        public static uint KEApiSystemUpTime(out int systemUpTime)
        {
            systemUpTime = (int)(Environment.TickCount64 / 1000);
            return Check();
        }

        public static uint KEApiGetIntruderStatus(out int intruderStatus)
        {
            intruderStatus = KEApiCS.intruderStatus;
            return Check();
        }

        public static uint KEApiResetIntruderStatus()
        {
            uint ret = Check();
            if (ret == KEAPI_RET_SUCCESS) intruderStatus = 0;
            return ret;
        }

        public static uint KEApiGetPBITResult(out uint result, out uint cumulativeResult)
        {
            result = pbitResult;
            cumulativeResult = pbitCumulativeResult;
            return Check();
        }

        public static uint KEApiClearPBITResult()
        {
            uint ret = Check();
            if (ret == KEAPI_RET_SUCCESS) pbitResult = 0;
            return ret;
        }

        #endregion

        #region CPU and memory

        public static uint KEApiGetCpuInfo(out Keapi_Cpu_Info cpuInfo)
        {
            cpuInfo = new Keapi_Cpu_Info { Architecture = RuntimeInformation.ProcessArchitecture.ToString(), CoreCount = Environment.ProcessorCount };
            return Check();
        }

        // freqType: 0 current, 1 minimum, 2 maximum, in MHz.
        public static uint KEApiGetCpuFreq([In] int coreNr, [In] sbyte freqType, out int freq)
        {
            uint ret = Check(coreNr, Environment.ProcessorCount);
            if (ret == KEAPI_RET_SUCCESS) ret = Check(freqType, 3);
            int[] freqs = { CpuMaxFreq * performancePercentages[performanceState] / 100, CpuMinFreq, CpuMaxFreq };
            freq = ret == KEAPI_RET_SUCCESS ? freqs[freqType] : 0;
            return ret;
        }

        public static uint KEApiGetCpuPerformance([In] int coreNr, out sbyte performancePercentage)
        {
            uint ret = Check(coreNr, Environment.ProcessorCount);
            performancePercentage = ret == KEAPI_RET_SUCCESS ? performancePercentages[performanceState] : (sbyte)0;
            return ret;
        }

        public static uint KEApiGetMemoryInfo(out Keapi_Memory_Info memoryInfo)
        {
            GC.Collect(0); // the memory load is measured at a collection
            GCMemoryInfo gc = GC.GetGCMemoryInfo();
            memoryInfo = new Keapi_Memory_Info {
                TotalMB = (int)(gc.TotalAvailableMemoryBytes >> 20), FreeMB = (int)((gc.TotalAvailableMemoryBytes - gc.MemoryLoadBytes) >> 20) };
            return Check();
        }

        #endregion

        #region Devices and disks

        public static uint KEApiGetPciDeviceCount(out int pciDeviceCount)
        {
            pciDeviceCount = pciDevices.Length;
            return Check();
        }

        public static uint KEApiGetPciDeviceList([Out] Keapi_Pci_Device[] pciDevices, [In] int pciDeviceCount)
        {
            return Fill(pciDevices, pciDeviceCount, KEApiCS.pciDevices);
        }

        public static uint KEApiGetNetworkDeviceCount(out int networkDeviceCount)
        {
            networkDeviceCount = NetworkDevices().Count;
            return Check();
        }

        public static uint KEApiGetNetworkDeviceList([Out] Keapi_Network_Device[] networkDevices, [In] int networkDeviceCount)
        {
            return Fill(networkDevices, networkDeviceCount, NetworkDevices());
        }

        public static uint KEApiGetMountPointCount(out int count)
        {
            count = MountPoints().Count;
            return Check();
        }

        public static uint KEApiGetMountPointList([Out] Keapi_Mount_Point[] mountPointList, [In] int mountPointCount)
        {
            return Fill(mountPointList, mountPointCount, MountPoints());
        }

        public static uint KEApiGetDiskDriveCount(out int diskDriveCount)
        {
            diskDriveCount = diskDrives.Length;
            return Check();
        }

        public static uint KEApiGetDiskDriveList([Out] Keapi_Disk_Drive[] diskDrives, [In] int diskDriveCount)
        {
            return Fill(diskDrives, diskDriveCount, KEApiCS.diskDrives);
        }

        public static uint KEApiGetDiskDriveSMARTAttrCount([In] int diskNr, out int attrCount)
        {
            uint ret = Check(diskNr, smartAttrs.Length);
            attrCount = ret == KEAPI_RET_SUCCESS ? smartAttrs[diskNr].Length : 0;
            return ret;
        }

        public static uint KEApiGetDiskDriveSMARTAttrs([In] int diskNr, [Out] Keapi_Smart_Attr[] attrs, [In] int attrCount)
        {
            uint ret = Check(diskNr, smartAttrs.Length);
            return ret == KEAPI_RET_SUCCESS ? Fill(attrs, attrCount, smartAttrs[diskNr]) : ret;
        }

        #endregion
    }
}
