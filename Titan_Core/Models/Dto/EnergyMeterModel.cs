/*
 * Holds one meter reading as a flat set of properties that JSON text is mapped onto, and
 * HistoryDataDto fills it by deserializing a stored string. Most readings come in groups of four:
 * one value each for R, Y and B, then a combined figure. The energy counters repeat that pattern
 * for unsuffixed, import and export totals. Mapping goes by exact property name, so a renamed
 * property is left at its default when older JSON is read. The fallback card layout in
 * EquipmentDashboardCardDto also uses several of these names as keys.
 */
using System;
using System.Collections.Generic;
using Titan_Core;
using Titan_Core.Models.Enums;
using Titan_Core.TitanSKU;

namespace Titan_Core.Models.Dto
{
    public class EnergyMeterModel
    {
        /// <summary>
        /// DateStamp and TimeStamp are plain integers, and nothing in this type links them to
        /// DeviceDate.
        /// </summary>
        public int DateStamp { get; set; }
        public int TimeStamp { get; set; }
        /// <summary>
        /// Has no initializer, so a reading without this value keeps DateTime.MinValue.
        /// </summary>
        public DateTime DeviceDate { get; set; }
        public string HWID { get; set; }

        /// <summary>
        /// Defaults to false when the source JSON omits it.
        /// </summary>
        public bool IsLiveData { get; set; }


        //general
        public string Esp_IMEI { get; set; }
        /// <summary>
        /// These identity strings have no initializers and stay null when missing from the source
        /// JSON.
        /// </summary>
        public string Esp_firmware_version { get; set; }
        public string MCU_firmware_revision { get; set; }
        public string Device_SKU { get; set; }
        public string WiFi_mac { get; set; }
        public string RTCDate { get; set; }
        /// <summary>
        /// Declared as an integer, so a fractional JSON number here makes deserialization throw
        /// instead of rounding.
        /// </summary>
        public int WiFi_RSSI { get; set; }
        public double Frequency { get; set; }

        //Phase
        public double Voltage_VR { get; set; }

        /// <summary>
        /// Each per-phase and line-pair voltage is an independent stored number, and no property
        /// here derives one from another.
        /// </summary>
        public double Voltage_VY { get; set; }
        public double Voltage_VB { get; set; }
        public double Voltage_Vphase_neutral { get; set; }
        public double Voltage_VRY { get; set; }
        public double Voltage_VYB { get; set; }
        public double Voltage_VBR { get; set; }

        /// <summary>
        /// The fallback dashboard card uses this name as the key for its "V_{L-L}" row.
        /// </summary>
        public double Voltage_Vphase_phase { get; set; }

        public double Current_IR { get; set; }
        public double Current_IY { get; set; }
        public double Current_IB { get; set; }
        /// <summary>
        /// The fallback dashboard card uses this name as the key for its "I_Avg" row.
        /// </summary>
        public double Current_I_average { get; set; }

        /// <summary>
        /// In each block of four the combined value is stored as received and is not summed from
        /// the three phases here.
        /// </summary>
        public double MDPower_MDRP_R { get; set; }
        public double MDPower_MDRP_Y { get; set; }
        public double MDPower_MDRP_B { get; set; }
        public double MDPower_MDRP_Total { get; set; }

        public double MDCurrent_MDR_I { get; set; }
        public double MDCurrent_MDY_I { get; set; }
        public double MDCurrent_MDB_I { get; set; }
        public double MDCurrent_MDavg_I { get; set; }

        /// <summary>
        /// Single values with no per-phase split.
        /// </summary>
        public double RecordedMaxDemand { get; set; }
        public double LastMonthMaxDemand { get; set; }

        public double Power_PR { get; set; }
        public double Power_PY { get; set; }
        public double Power_PB { get; set; }
        public double Power_Ptot { get; set; }

        public double Power_QR { get; set; }
        public double Power_QY { get; set; }
        public double Power_QB { get; set; }
        public double Power_Qtot { get; set; }

        public double Power_SR { get; set; }
        public double Power_SY { get; set; }
        public double Power_SB { get; set; }
        /// <summary>
        /// The fallback dashboard card uses this name as the key for its "P_Tot" row.
        /// </summary>
        public double Power_Stot { get; set; }

        public double PF_PFR { get; set; }
        public double PF_PFY { get; set; }
        public double PF_PFB { get; set; }
        /// <summary>
        /// The fallback dashboard card uses this name as the key for its "PF" row.
        /// </summary>
        public double PF_PFsystem { get; set; }

        public double QF_QFR { get; set; }
        public double QF_QFY { get; set; }
        public double QF_QFB { get; set; }
        public double QF_QFsystem { get; set; }

        public double Energy_KWHr { get; set; }
        public double Energy_KWHy { get; set; }
        public double Energy_KWHb { get; set; }
        /// <summary>
        /// The fallback dashboard card uses this name as the key for its "En" row, shown in kWh.
        /// </summary>
        public double Energy_KWHtot { get; set; }

        public double Energy_KVARHr { get; set; }
        public double Energy_KVARHy { get; set; }
        public double Energy_KVARHb { get; set; }
        public double Energy_KVARHtot { get; set; }

        public double Energy_KVAHr { get; set; }
        public double Energy_KVAHy { get; set; }
        public double Energy_KVAHb { get; set; }
        public double Energy_KVAHtot { get; set; }

        /// <summary>
        /// The _imp and _exp groups mirror the unsuffixed energy groups above, with the same
        /// four-value layout.
        /// </summary>
        public double Energy_KWHr_imp { get; set; }
        public double Energy_KWHy_imp { get; set; }
        public double Energy_KWHb_imp { get; set; }
        public double Energy_KWHtot_imp { get; set; }

        public double Energy_KVARHr_imp { get; set; }
        public double Energy_KVARHy_imp { get; set; }
        public double Energy_KVARHb_imp { get; set; }
        public double Energy_KVARHtot_imp { get; set; }

        public double Energy_KWHr_exp { get; set; }
        public double Energy_KWHy_exp { get; set; }
        public double Energy_KWHb_exp { get; set; }
        public double Energy_KWHtot_exp { get; set; }

        public double Energy_KVARHr_exp { get; set; }
        public double Energy_KVARHy_exp { get; set; }
        public double Energy_KVARHb_exp { get; set; }
        public double Energy_KVARHtot_exp { get; set; }

        /// <summary>
        /// The harmonic lists have no initializer, so they are null rather than empty when the JSON
        /// omits them, and nothing here fixes their length.
        /// </summary>
        public List<double> HVR { get; set; }
        public List<double> HVY { get; set; }
        public List<double> HVB { get; set; }
        public List<double> HV_Tot { get; set; }
        public List<double> HIR { get; set; }
        public List<double> HIY { get; set; }
        public List<double> HIB { get; set; }
        public List<double> HI_Tot { get; set; }

        /// <summary>
        /// THD values are nullable, so a missing figure stays null and differs from a real zero;
        /// the plain doubles above fall back to 0 instead.
        /// </summary>
        public double? THD_VTHD_R { get; set; }
        public double? THD_VTHD_Y { get; set; }
        public double? THD_VTHD_B { get; set; }
        public double? THD_VTHD_average { get; set; }

        public double? THD_ITHD_R { get; set; }
        public double? THD_ITHD_Y { get; set; }
        public double? THD_ITHD_B { get; set; }
        public double? THD_ITHD_average { get; set; }

        public AnalogInput AnalogIP_1 { get; set; }
        public AnalogInput AnalogIP_2 { get; set; }

        /// <summary>
        /// Digital inputs and outputs are ints rather than bools, so JSON true or false for them
        /// fails to deserialize.
        /// </summary>
        public int DI_1 { get; set; }
        public int DI_2 { get; set; }

        public int DO_1 { get; set; }
        public int DO_2 { get; set; }

        public double HRM1_V { get; set; }
        public double HRM2_I { get; set; }
        public double HRM3_DI { get; set; }

        /// <summary>
        /// The uint counters reject negative JSON numbers with an exception rather than wrapping.
        /// </summary>
        public uint DI_Counter { get; set; }

        public uint payload_counter { get; set; }

    }
}
