/*
 * Builds a single table of named commands, one for each native KEApi call, so a caller can run any
 * of them through one uniform delegate shape that takes an inputs dictionary and an outputs
 * dictionary. The private constructor fills map through put, and the static instance field exposes
 * that one table through Instance. Callers then reach commands by name with Get, or all at once
 * with GetAll. Each wrapper unboxes its arguments from inputs by fixed key names, calls the
 * matching KEApiCS method, adds any out values to outputs and hands back the native uint status
 * unchanged. Those two dictionaries are the only contract between caller and wrapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using KEApiCS = Peltebex.KEApi.KEApiCS;

namespace Peltebex.KShell
{
    /// <summary>
    /// Singleton registry: the constructor is private and the only instance is created by the
    /// static field initializer, so every caller shares the same command table.
    /// </summary>
    public class KEApiFactory
    {
        #region private fields

        /// <summary>
        /// Command table keyed by KEApiCommand.Key; it is filled only during construction and then
        /// only read by Get and GetAll.
        /// </summary>
        private Dictionary<string, KEApiCommand> map = new Dictionary<string, KEApiCommand>();

        /// <summary>
        /// The type initializer creates this once, on first access to the class; any exception
        /// thrown while registering wrappers surfaces to callers as a TypeInitializationException,
        /// and the class stays unusable afterwards.
        /// </summary>
        private static readonly KEApiFactory instance = new KEApiFactory();
        #endregion
        #region constructors

        /// <summary>
        /// Registering all wrappers here means the table is complete before Instance can return it,
        /// so Get never sees a partly filled map.
        /// </summary>
        private KEApiFactory()
        {
            initWrappers();
        }

        #endregion

        /// <summary>
        /// Returns the shared instance; there is no way to build a second table with different
        /// commands.
        /// </summary>
        public static KEApiFactory Instance { get { return instance; } }

        /// <summary>
        /// Registers every wrapper in sequence. Inside each delegate, a key missing from inputs
        /// throws KeyNotFoundException, and a boxed value of any other type than the cast names
        /// throws InvalidCastException, because unboxing needs the exact type: a boxed int passed
        /// where (uint) is expected fails. outputs.Add throws ArgumentException if the key is
        /// already present, so callers need a fresh or cleared outputs dictionary for each call.
        /// Nothing here checks the returned status; out values are added to outputs even when the
        /// native call reports an error.
        /// </summary>
        private void initWrappers()
        {

            // directions is a uint passed straight through to the native call, so it must be boxed
            // as uint, not int.
            put(new KEApiCommand("SetGpioPortDirections", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                uint ret = KEApiCS.KEApiSetGpioPortDirections((int)inputs["portNr"], (uint)inputs["directions"]);
                return ret;
            }));
            // Writes the read levels to outputs under "levels", the same key that
            // SetGpioPortLevels reads from inputs, so a result can be fed back without renaming.
            put(new KEApiCommand("GetGpioPortLevels", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                uint levels;
                uint ret = KEApiCS.KEApiGetGpioPortLevels((int)inputs["portNr"], out levels);
                outputs.Add("levels", levels);
                return ret;
            }));
            put(new KEApiCommand("SetGpioPortLevels", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                uint ret = KEApiCS.KEApiSetGpioPortLevels((int)inputs["portNr"], (uint)inputs["levels"]);
                return ret;
            }));
            // Returns three values at once. Each goes into outputs under its own key, so a caller
            // can look up the timeout range and stage count separately.
            put(new KEApiCommand("WatchdogGetCaps", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                int maxTimeout, minTimeout, stagesNr;
                uint ret = KEApiCS.KEApiWatchdogGetCaps(out maxTimeout, out minTimeout, out stagesNr);
                outputs.Add("maxTimeout", maxTimeout);
                outputs.Add("minTimeout", minTimeout);
                outputs.Add("stagesNr", stagesNr);
                return ret;
            }));
            // stage, timeout and mode must all be boxed as int; the wrapper passes them through
            // without checking them against the values WatchdogGetCaps reports.
            put(new KEApiCommand("WatchdogSetup", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                uint ret = KEApiCS.KEApiWatchdogSetup((int)inputs["stage"], (int)inputs["timeout"], (int)inputs["mode"]);
                return ret;
            }));
            // Enable, Trigger, Disable, ClearExpired and WaitUntilExpired take no inputs and add
            // no outputs, so only the status reaches the caller and inputs may be empty.
            put(new KEApiCommand("WatchdogEnable", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                uint ret = KEApiCS.KEApiWatchdogEnable();
                return ret;
            }));
            put(new KEApiCommand("WatchdogTrigger", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                uint ret = KEApiCS.KEApiWatchdogTrigger();
                return ret;
            }));
            put(new KEApiCommand("WatchdogDisable", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                uint ret = KEApiCS.KEApiWatchdogDisable();
                return ret;
            }));
            // The expiry flag is written to outputs under the key "WTE", spelled exactly as shown.
            put(new KEApiCommand("WatchdogGetExpired", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                int WTE;
                uint ret = KEApiCS.KEApiWatchdogGetExpired(out WTE);
                outputs.Add("WTE", WTE);
                return ret;
            }));
            put(new KEApiCommand("WatchdogClearExpired", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                uint ret = KEApiCS.KEApiWatchdogClearExpired();
                return ret;
            }));
            put(new KEApiCommand("WatchdogWaitUntilExpired", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                uint ret = KEApiCS.KEApiWatchdogWaitUntilExpired();
                return ret;
            }));
            // The caller chooses the buffer size through pciDeviceCount, usually the value
            // GetPciDeviceCount wrote under the same key. The same int sizes the array and is
            // passed as its length, so they always agree. A value of 0 gives an empty array; a
            // negative value throws OverflowException before the native call. The array itself
            // goes into outputs, with its elements filled in by the call.
            put(new KEApiCommand("GetPciDeviceList", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                KEApiCS.Keapi_Pci_Device[] pciDevices = new KEApiCS.Keapi_Pci_Device[(int)inputs["pciDeviceCount"]];
                uint ret = KEApiCS.KEApiGetPciDeviceList(pciDevices, (int)inputs["pciDeviceCount"]);
                outputs.Add("pciDevices", pciDevices);
                return ret;
            }));
            put(new KEApiCommand("GetStorageCount", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                int storageCount;
                uint ret = KEApiCS.KEApiGetStorageCount(out storageCount);
                outputs.Add("storageCount", storageCount);
                return ret;
            }));
            put(new KEApiCommand("GetStorageSize", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                int storageSize;
                uint ret = KEApiCS.KEApiGetStorageSize((int)inputs["storageNr"], out storageSize);
                outputs.Add("storageSize", storageSize);
                return ret;
            }));
            // dataLength both sizes the receive buffer and is passed as the read length. For
            // example, storageNr 0, offset 16, dataLength 32 allocates 32 bytes and asks for 32
            // bytes starting at offset 16.
            put(new KEApiCommand("StorageRead", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                byte[] data = new byte[(int)inputs["dataLength"]];
                uint ret = KEApiCS.KEApiStorageRead((int)inputs["storageNr"], (int)inputs["offset"], data, (int)inputs["dataLength"]);
                outputs.Add("data", data);
                return ret;
            }));
            // The data array and dataLength are read from inputs separately and passed on as they
            // are, so the caller is responsible for making dataLength match the bytes it means to
            // write.
            put(new KEApiCommand("StorageWrite", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                uint ret = KEApiCS.KEApiStorageWrite((int)inputs["storageNr"], (int)inputs["offset"], (byte[])inputs["data"], (int)inputs["dataLength"]);
                return ret;
            }));
            put(new KEApiCommand("GetI2cBusCount", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                int i2cBusCount;
                uint ret = KEApiCS.KEApiGetI2cBusCount(out i2cBusCount);
                outputs.Add("i2cBusCount", i2cBusCount);
                return ret;
            }));
            // readLength is copied into a local that goes to the native call by ref, and whatever
            // the call leaves there is added to outputs. The readData buffer keeps the size first
            // requested, so with readLength 8 the buffer stays 8 bytes even if the returned
            // readLength is 3. Callers should trust only the first readLength bytes. writeData and
            // writeLength are passed through unchecked, and i2cAddress must be boxed as byte.
            put(new KEApiCommand("I2cXfer", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                int readLength = (int)inputs["readLength"];
                byte[] readData = new byte[(int)inputs["readLength"]];
                uint ret = KEApiCS.KEApiI2cXfer((int)inputs["i2cNr"], (byte)inputs["i2cAddress"], (byte[])inputs["writeData"], (int)inputs["writeLength"], readData, ref readLength);
                outputs.Add("readData", readData);
                outputs.Add("readLength", readLength);
                return ret;
            }));
            // All three address arguments are unboxed as byte, so int literals from the caller
            // must be converted before boxing.
            put(new KEApiCommand("I2cProbe", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                uint ret = KEApiCS.KEApiI2cProbe((int)inputs["i2cNr"], (byte)inputs["i2cAddress"], (byte)inputs["memoryAddress"], (byte)inputs["memoryAddressUsed"]);
                return ret;
            }));
            put(new KEApiCommand("GetSpiBusCount", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                int spiBusCount;
                uint ret = KEApiCS.KEApiGetSpiBusCount(out spiBusCount);
                outputs.Add("spiBusCount", spiBusCount);
                return ret;
            }));
            // numTransfers is unboxed as uint and used both to size readData and as the transfer
            // count, so both sides always agree. deviceId must be a boxed ushort and commandSize a
            // boxed byte.
            put(new KEApiCommand("SpiXfer", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                byte[] readData = new byte[(uint)inputs["numTransfers"]];
                uint ret = KEApiCS.KEApiSpiXfer((int)inputs["spiNr"], (ushort)inputs["deviceId"], (uint)inputs["command"], (byte)inputs["commandSize"], (uint)inputs["numTransfers"], (byte[])inputs["writeData"], readData);
                outputs.Add("readData", readData);
                return ret;
            }));
            put(new KEApiCommand("GetSmbusCount", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                int smbusCount;
                uint ret = KEApiCS.KEApiGetSmbusCount(out smbusCount);
                outputs.Add("smbusCount", smbusCount);
                return ret;
            }));
            // operation is unboxed as byte and passed as given; its meaning is defined by the
            // native call.
            put(new KEApiCommand("SmbusQuickCommand", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                uint ret = KEApiCS.KEApiSmbusQuickCommand((int)inputs["smbusNr"], (byte)inputs["smbusAddress"], (byte)inputs["operation"]);
                return ret;
            }));
            put(new KEApiCommand("SmbusSendByte", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                uint ret = KEApiCS.KEApiSmbusSendByte((int)inputs["smbusNr"], (byte)inputs["smbusAddress"], (byte)inputs["Byte"]);
                return ret;
            }));
            // The received byte is added under "Byte", the same key SmbusSendByte and
            // SmbusWriteByte read, with the capital B.
            put(new KEApiCommand("SmbusReceiveByte", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                byte Byte;
                uint ret = KEApiCS.KEApiSmbusReceiveByte((int)inputs["smbusNr"], (byte)inputs["smbusAddress"], out Byte);
                outputs.Add("Byte", Byte);
                return ret;
            }));
            put(new KEApiCommand("SmbusWriteByte", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                uint ret = KEApiCS.KEApiSmbusWriteByte((int)inputs["smbusNr"], (byte)inputs["smbusAddress"], (byte)inputs["command"], (byte)inputs["Byte"]);
                return ret;
            }));
            put(new KEApiCommand("SmbusReadByte", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                byte Byte;
                uint ret = KEApiCS.KEApiSmbusReadByte((int)inputs["smbusNr"], (byte)inputs["smbusAddress"], (byte)inputs["command"], out Byte);
                outputs.Add("Byte", Byte);
                return ret;
            }));
            // The input key is "word" in lower case and must hold a boxed ushort.
            put(new KEApiCommand("SmbusWriteWord", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                uint ret = KEApiCS.KEApiSmbusWriteWord((int)inputs["smbusNr"], (byte)inputs["smbusAddress"], (byte)inputs["command"], (ushort)inputs["word"]);
                return ret;
            }));
            // The result goes into outputs under "Word", with a capital W, unlike the "word" key
            // SmbusWriteWord reads; a caller passing a read value to a write must rename the key.
            put(new KEApiCommand("SmbusReadWord", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                ushort word;
                uint ret = KEApiCS.KEApiSmbusReadWord((int)inputs["smbusNr"], (byte)inputs["smbusAddress"], (byte)inputs["command"], out word);
                outputs.Add("Word", word);
                return ret;
            }));
            // dataLength is unboxed as sbyte here too, so callers must box an sbyte rather than an
            // int for block writes as well as block reads.
            put(new KEApiCommand("SmbusWriteBlock", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                uint ret = KEApiCS.KEApiSmbusWriteBlock((int)inputs["smbusNr"], (byte)inputs["smbusAddress"], (byte)inputs["command"], (byte[])inputs["data"], (sbyte)inputs["dataLength"]);
                return ret;
            }));
            put(new KEApiCommand("SmbusReadBlock", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                // Local copy of the requested length, passed by ref so the native call can replace
                // it; the replaced value is what reaches outputs under "dataLength".
                sbyte dataLength = (sbyte)inputs["dataLength"];
                // The value must be unboxed as sbyte, because an (int) cast of a boxed sbyte
                // throws. This caps the buffer at 127 bytes, and a negative length makes the array
                // allocation throw OverflowException.
                byte[] data = new byte[(sbyte)inputs["dataLength"]];
                // After the call, data keeps its original allocated size, and the updated
                // dataLength tells how many bytes the call reported.
                uint ret = KEApiCS.KEApiSmbusReadBlock((int)inputs["smbusNr"], (byte)inputs["smbusAddress"], (byte)inputs["command"], data, ref dataLength);
                outputs.Add("data", data);
                outputs.Add("dataLength", dataLength);
                return ret;
            }));
            // The count goes into outputs under the generic key "count"; no wrapper here reads an
            // input of that name.
            put(new KEApiCommand("GetGpioPortCount", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                int count;
                uint ret = KEApiCS.KEApiGetGpioPortCount(out count);
                outputs.Add("count", count);
                return ret;
            }));
            // The local is named outputs_ because outputs is already the delegate parameter. Its
            // value is added under "outs", alongside "ins".
            put(new KEApiCommand("GetGpioPortDirectionCaps", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                uint ins;
                uint outputs_;
                uint ret = KEApiCS.KEApiGetGpioPortDirectionCaps((int)inputs["portNr"], out ins, out outputs_);
                outputs.Add("ins", ins);
                outputs.Add("outs", outputs_);
                return ret;
            }));
            put(new KEApiCommand("GetGpioPortDirections", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                uint directions;
                uint ret = KEApiCS.KEApiGetGpioPortDirections((int)inputs["portNr"], out directions);
                outputs.Add("directions", directions);
                return ret;
            }));
            // slotNr is an int index; the state struct returned by the call is boxed into outputs,
            // so later changes to the stored copy do not change the local.
            put(new KEApiCommand("GetBatteryState", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                KEApiCS.Keapi_BatteryState batteryState;
                uint ret = KEApiCS.KEApiGetBatteryState((int)inputs["slotNr"], out batteryState);
                outputs.Add("batteryState", batteryState);
                return ret;
            }));
            // statesMask is a uint bit mask; each set bit can be passed back as the state input of
            // GetPerformanceStateDescription or SetPerformanceState, which both unbox it as uint.
            put(new KEApiCommand("PerformanceStateCaps", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                uint statesMask;
                uint ret = KEApiCS.KEApiPerformanceStateCaps(out statesMask);
                outputs.Add("statesMask", statesMask);
                return ret;
            }));
            // The StringBuilder is created with capacity 128 for the native call to fill, and the
            // builder itself, not a string, is put in outputs; callers need ToString to get the
            // text.
            put(new KEApiCommand("GetPerformanceStateDescription", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                StringBuilder descriptionBuilder = new StringBuilder(128);
                uint ret = KEApiCS.KEApiGetPerformanceStateDescription((uint)inputs["state"], descriptionBuilder);
                outputs.Add("description", descriptionBuilder);
                return ret;
            }));
            put(new KEApiCommand("GetPerformanceState", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                uint state;
                uint ret = KEApiCS.KEApiGetPerformanceState(out state);
                outputs.Add("state", state);
                return ret;
            }));
            put(new KEApiCommand("SetPerformanceState", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                uint ret = KEApiCS.KEApiSetPerformanceState((uint)inputs["state"]);
                return ret;
            }));
            // The count is added under "tempSensorCount", while GetTempSensorValueList reads
            // "sensorCount", so the caller must copy the value across keys. The voltage and fan
            // sensor pairs below use the same split.
            put(new KEApiCommand("GetTempSensorCount", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                int tempSensorCount;
                uint ret = KEApiCS.KEApiGetTempSensorCount(out tempSensorCount);
                outputs.Add("tempSensorCount", tempSensorCount);
                return ret;
            }));
            put(new KEApiCommand("GetTempSensorValue", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                KEApiCS.Keapi_Sensor_Value sensorValue;
                uint ret = KEApiCS.KEApiGetTempSensorValue((int)inputs["sensorNr"], out sensorValue);
                outputs.Add("sensorValue", sensorValue);
                return ret;
            }));
            // sensorCount sizes the array and is passed as its length. With sensorCount 4, four
            // zeroed Keapi_Sensor_Value entries are allocated for the call to fill; a negative
            // count throws OverflowException before the call.
            put(new KEApiCommand("GetTempSensorValueList", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                KEApiCS.Keapi_Sensor_Value[] sensorValues = new KEApiCS.Keapi_Sensor_Value[(int)inputs["sensorCount"]];
                uint ret = KEApiCS.KEApiGetTempSensorValueList(sensorValues, (int)inputs["sensorCount"]);
                outputs.Add("sensorValues", sensorValues);
                return ret;
            }));
            // Info, value and list wrappers for temperature, voltage and fan sensors share one
            // pattern and key names: the index goes under "sensorNr", and the results go under
            // "sensorValue", "sensorValues" and "sensorInfo".
            put(new KEApiCommand("GetTempSensorInfo", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                KEApiCS.Keapi_Sensor_Info sensorInfo;
                uint ret = KEApiCS.KEApiGetTempSensorInfo((int)inputs["sensorNr"], out sensorInfo);
                outputs.Add("sensorInfo", sensorInfo);
                return ret;
            }));
            put(new KEApiCommand("GetVoltageSensorCount", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                int voltageSensorCount;
                uint ret = KEApiCS.KEApiGetVoltageSensorCount(out voltageSensorCount);
                outputs.Add("voltageSensorCount", voltageSensorCount);
                return ret;
            }));
            put(new KEApiCommand("GetVoltageSensorValue", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                KEApiCS.Keapi_Sensor_Value sensorValue;
                uint ret = KEApiCS.KEApiGetVoltageSensorValue((int)inputs["sensorNr"], out sensorValue);
                outputs.Add("sensorValue", sensorValue);
                return ret;
            }));
            put(new KEApiCommand("GetVoltageSensorValueList", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                KEApiCS.Keapi_Sensor_Value[] sensorValues = new KEApiCS.Keapi_Sensor_Value[(int)inputs["sensorCount"]];
                uint ret = KEApiCS.KEApiGetVoltageSensorValueList(sensorValues, (int)inputs["sensorCount"]);
                outputs.Add("sensorValues", sensorValues);
                return ret;
            }));
            put(new KEApiCommand("GetVoltageSensorInfo", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                KEApiCS.Keapi_Sensor_Info sensorInfo;
                uint ret = KEApiCS.KEApiGetVoltageSensorInfo((int)inputs["sensorNr"], out sensorInfo);
                outputs.Add("sensorInfo", sensorInfo);
                return ret;
            }));
            put(new KEApiCommand("GetFanSensorCount", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                int fanSensorCount;
                uint ret = KEApiCS.KEApiGetFanSensorCount(out fanSensorCount);
                outputs.Add("fanSensorCount", fanSensorCount);
                return ret;
            }));
            put(new KEApiCommand("GetFanSensorValue", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                KEApiCS.Keapi_Sensor_Value sensorValue;
                uint ret = KEApiCS.KEApiGetFanSensorValue((int)inputs["sensorNr"], out sensorValue);
                outputs.Add("sensorValue", sensorValue);
                return ret;
            }));
            put(new KEApiCommand("GetFanSensorValueList", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                KEApiCS.Keapi_Sensor_Value[] sensorValues = new KEApiCS.Keapi_Sensor_Value[(int)inputs["sensorCount"]];
                uint ret = KEApiCS.KEApiGetFanSensorValueList(sensorValues, (int)inputs["sensorCount"]);
                outputs.Add("sensorValues", sensorValues);
                return ret;
            }));
            put(new KEApiCommand("GetFanSensorInfo", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                KEApiCS.Keapi_Sensor_Info sensorInfo;
                uint ret = KEApiCS.KEApiGetFanSensorInfo((int)inputs["sensorNr"], out sensorInfo);
                outputs.Add("sensorInfo", sensorInfo);
                return ret;
            }));
            put(new KEApiCommand("GetDisplayCount", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                int displayCount;
                uint ret = KEApiCS.KEApiGetDisplayCount(out displayCount);
                outputs.Add("displayCount", displayCount);
                return ret;
            }));
            // displayNr selects the display, and the value read back is added under "value", the
            // same key SetBacklightValue reads, so a read result can be written back directly.
            put(new KEApiCommand("GetBacklightValue", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                int value;
                uint ret = KEApiCS.KEApiGetBacklightValue((int)inputs["displayNr"], out value);
                outputs.Add("value", value);
                return ret;
            }));
            put(new KEApiCommand("SetBacklightValue", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                uint ret = KEApiCS.KEApiSetBacklightValue((int)inputs["displayNr"], (int)inputs["value"]);
                return ret;
            }));
            put(new KEApiCommand("GetNetworkDeviceCount", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                int networkDeviceCount;
                uint ret = KEApiCS.KEApiGetNetworkDeviceCount(out networkDeviceCount);
                outputs.Add("networkDeviceCount", networkDeviceCount);
                return ret;
            }));
            // networkDeviceCount is both the input key here and the output key of
            // GetNetworkDeviceCount, so a count result can be copied across as it is; a negative
            // count throws before the native call.
            put(new KEApiCommand("GetNetworkDeviceList", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                KEApiCS.Keapi_Network_Device[] networkDevices = new KEApiCS.Keapi_Network_Device[(int)inputs["networkDeviceCount"]];
                uint ret = KEApiCS.KEApiGetNetworkDeviceList(networkDevices, (int)inputs["networkDeviceCount"]);
                outputs.Add("networkDevices", networkDevices);
                return ret;
            }));
            put(new KEApiCommand("GetPciDeviceCount", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                int pciDeviceCount;
                uint ret = KEApiCS.KEApiGetPciDeviceCount(out pciDeviceCount);
                outputs.Add("pciDeviceCount", pciDeviceCount);
                return ret;
            }));
            // The version struct is boxed into outputs whole; splitting it into fields is left to
            // the caller.
            put(new KEApiCommand("GetLibVersion", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                KEApiCS.Keapi_Version_Data version;
                uint ret = KEApiCS.KEApiGetLibVersion(out version);
                outputs.Add("version", version);
                return ret;
            }));
            put(new KEApiCommand("GetBoardInfo", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                KEApiCS.Keapi_Board_Info boardInfo;
                uint ret = KEApiCS.KEApiGetBoardInfo(out boardInfo);
                outputs.Add("boardInfo", boardInfo);
                return ret;
            }));
            put(new KEApiCommand("GetBootCounter", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                int bootCount;
                uint ret = KEApiCS.KEApiGetBootCounter(out bootCount);
                outputs.Add("bootCount", bootCount);
                return ret;
            }));
            put(new KEApiCommand("SystemUpTime", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                int systemUpTime;
                uint ret = KEApiCS.KEApiSystemUpTime(out systemUpTime);
                outputs.Add("systemUpTime", systemUpTime);
                return ret;
            }));
            put(new KEApiCommand("GetIntruderStatus", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                int intruderStatus;
                uint ret = KEApiCS.KEApiGetIntruderStatus(out intruderStatus);
                outputs.Add("intruderStatus", intruderStatus);
                return ret;
            }));
            put(new KEApiCommand("ResetIntruderStatus", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                uint ret = KEApiCS.KEApiResetIntruderStatus();
                return ret;
            }));
            // The native call returns two values, the current and the cumulative result, each
            // added under its own key.
            put(new KEApiCommand("GetPBITResult", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                uint result, cumulativeResult;
                uint ret = KEApiCS.KEApiGetPBITResult(out result, out cumulativeResult);
                outputs.Add("result", result);
                outputs.Add("cumulativeResult", cumulativeResult);
                return ret;
            }));
            put(new KEApiCommand("ClearPBITResult", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                uint ret = KEApiCS.KEApiClearPBITResult();
                return ret;
            }));
            // freqType must be a boxed sbyte, and the result is added under "frequency", not
            // "freq".
            put(new KEApiCommand("GetCpuFreq", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                int freq;
                uint ret = KEApiCS.KEApiGetCpuFreq((int)inputs["coreNr"], (sbyte)inputs["freqType"], out freq);
                outputs.Add("frequency", freq);
                return ret;
            }));
            put(new KEApiCommand("GetCpuInfo", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                KEApiCS.Keapi_Cpu_Info cpuInfo;
                uint ret = KEApiCS.KEApiGetCpuInfo(out cpuInfo);
                outputs.Add("cpuInfo", cpuInfo);
                return ret;
            }));
            // The percentage comes back as an sbyte and is boxed as sbyte, so readers must unbox
            // it as sbyte, not int.
            put(new KEApiCommand("GetCpuPerformance", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                sbyte performancePercentage;
                uint ret = KEApiCS.KEApiGetCpuPerformance((int)inputs["coreNr"], out performancePercentage);
                outputs.Add("performancePercentage", performancePercentage);
                return ret;
            }));
            put(new KEApiCommand("GetMemoryInfo", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                KEApiCS.Keapi_Memory_Info memoryInfo;
                uint ret = KEApiCS.KEApiGetMemoryInfo(out memoryInfo);
                outputs.Add("memoryInfo", memoryInfo);
                return ret;
            }));
            put(new KEApiCommand("GetDiskDriveCount", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                int diskDriveCount;
                uint ret = KEApiCS.KEApiGetDiskDriveCount(out diskDriveCount);
                outputs.Add("diskDriveCount", diskDriveCount);
                return ret;
            }));
            // diskDriveCount is read here under the same key GetDiskDriveCount writes; a count of
            // 0 gives an empty list.
            put(new KEApiCommand("GetDiskDriveList", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                KEApiCS.Keapi_Disk_Drive[] diskDrives = new KEApiCS.Keapi_Disk_Drive[(int)inputs["diskDriveCount"]];
                uint ret = KEApiCS.KEApiGetDiskDriveList(diskDrives, (int)inputs["diskDriveCount"]);
                outputs.Add("diskDrives", diskDrives);
                return ret;
            }));
            put(new KEApiCommand("GetMountPointCount", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                int count;
                uint ret = KEApiCS.KEApiGetMountPointCount(out count);
                outputs.Add("count", count);
                return ret;
            }));
            // The list size is read from "mountPointCount", while GetMountPointCount writes its
            // result under "count", so callers must rename the key between the two calls.
            put(new KEApiCommand("GetMountPointList", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                KEApiCS.Keapi_Mount_Point[] mountPointList = new KEApiCS.Keapi_Mount_Point[(int)inputs["mountPointCount"]];
                uint ret = KEApiCS.KEApiGetMountPointList(mountPointList, (int)inputs["mountPointCount"]);
                outputs.Add("mountPointList", mountPointList);
                return ret;
            }));
            put(new KEApiCommand("GetDiskDriveSMARTAttrCount", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                int attrCount;
                uint ret = KEApiCS.KEApiGetDiskDriveSMARTAttrCount((int)inputs["diskNr"], out attrCount);
                outputs.Add("attrCount", attrCount);
                return ret;
            }));
            // diskNr selects the drive, and attrCount sizes the attribute array and is passed as
            // its length; the key matches the output of GetDiskDriveSMARTAttrCount for the same
            // diskNr.
            put(new KEApiCommand("GetDiskDriveSMARTAttrs", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                KEApiCS.Keapi_Smart_Attr[] attrs = new KEApiCS.Keapi_Smart_Attr[(int)inputs["attrCount"]];
                uint ret = KEApiCS.KEApiGetDiskDriveSMARTAttrs((int)inputs["diskNr"], attrs, (int)inputs["attrCount"]);
                outputs.Add("attrs", attrs);
                return ret;
            }));
            put(new KEApiCommand("GetBatteryCount", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                int batteryCount;
                uint ret = KEApiCS.KEApiGetBatteryCount(out batteryCount);
                outputs.Add("batteryCount", batteryCount);
                return ret;
            }));
            put(new KEApiCommand("GetBatteryInfo", delegate(Dictionary<string, Object> inputs, Dictionary<string, Object> outputs)
            {
                KEApiCS.Keapi_Battery_Info batteryInfo;
                uint ret = KEApiCS.KEApiGetBatteryInfo((int)inputs["slotNr"], out batteryInfo);
                outputs.Add("batteryInfo", batteryInfo);
                return ret;
            }));
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException on a duplicate Key, so registering two wrappers
        /// under the same key fails construction and with it the static initializer, rather than
        /// silently replacing the first wrapper.
        /// </summary>
        private void put(KEApiCommand command)
        {
            map.Add(command.Key, command);
        }

        /// <summary>
        /// Returns a lazy projection over the live map: nothing is copied, and the order follows
        /// Dictionary enumeration, which is not guaranteed to match registration order.
        /// </summary>
        public IEnumerable<KEApiCommand> GetAll()
        {
            return map.Select(x => x.Value);
        }

        /// <summary>
        /// Lowercases the name and looks it up. A match is found only when a command's stored Key
        /// equals that lowercase form. A null name and an unknown name both end in
        /// KeyNotFoundException.
        /// </summary>
        public KEApiCommand Get(string name)
        {
            // ToLower with no arguments uses the current culture, so the lowercase form can depend
            // on the thread's culture settings.
            string keyname = name == null ? null : name.ToLower();
            // The name == null test comes first and short-circuits, so ContainsKey is never called
            // with null, which would throw ArgumentNullException instead of the
            // KeyNotFoundException callers get here.
            if (name == null || !map.ContainsKey(keyname))
                throw new KeyNotFoundException();
            return map[keyname];
        }
    }
}
