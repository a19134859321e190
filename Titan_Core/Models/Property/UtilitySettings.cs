/*
 * Holds application settings as properties initialised with defaults: run mode, MQTT broker
 * address, port, topic and connection backlog, dashboard refresh, licence and owner details, shift
 * offset, and the parameters shown on each equipment card. A new instance carries only these
 * defaults; MqttService creates one per message and reads the subscribe topic and broker port from
 * it.
 */
using Titan_Core.Models.Dto;
using Titan_Core.Models.ViewModels;

namespace Titan_Core.Models.Property
{
    public class UtilitySettings
    {
        public string APP_MODE { get; set; } = "PROD";

        #region - IP|Broker|Topic Config - 

        public string IP_ADDRESS { get; set; } = "";

        /// <summary>
        /// MqttService reports this as the ConfiguredPort of devices it registers.
        /// </summary>
        public int MQTT_BROKER_PORT { get; set; } = 1883;

        /// <summary>
        /// MqttService matches this as a topic prefix, not as an exact topic.
        /// </summary>
        public string MQTT_SUBSCRIBE_TOPIC { get; set; } = "TITAN/PAYLOAD";

        public int MQTT_CONNECTION_BACKLOG_SIZE { get; set; } = 1000;

        #endregion

        #region - UI_REFRESH Config -

        /// <summary>
        /// In seconds; the dashboard reloads its cards at this interval.
        /// </summary>
        public int UI_REFRESH_INTERVAL { get; set; } = 60;

        #endregion

        #region - License Info- 

        public DateTime REGISTRATION_DATE { get; set; } = new DateTime(2025, 01, 01);

        public string EXPIRY_KEY { get; set; } = "";

        #endregion

        #region - Owner Info - 

        public string ORGANIZATION_NAME { get; set; } = "";

        public string USER_FIRST_NAME { get; set; } = "";

        public string USER_LAST_NAME { get; set; } = "";

        public string USER_EMAIL { get; set; } = "";

        public string USER_PHONE_NUMBER { get; set; } = "";

        #endregion
        public int USER_ID { get; set; }

        public int ORGANIZATION_SHIFT_START_MINUTES_OFFSET { get; set; }

        public DateTime SHIFT_UPDATE_TIMESTAMP { get; set; } = DateTime.MinValue;

        /// <summary>
        /// Each item pairs the label and unit shown on a card with ParameterKey, which names the
        /// value to display; five items are set up by default.
        /// </summary>
        public EquipmentCardLayoutDto EQUIPMENT_CARD_LAYOUT { get; set; } = new EquipmentCardLayoutDto
        {
            LayoutItems = new List<EquipmentCardLayoutItemDto>
            {
                new EquipmentCardLayoutItemDto { ParameterDisplayName = "V_{L-L}", ParameterKey = "Voltage_Vphase_phase", ParameterUnit = "V" },
                new EquipmentCardLayoutItemDto { ParameterDisplayName = "I_Avg", ParameterKey = "Current_I_average", ParameterUnit = "A" },
                new EquipmentCardLayoutItemDto { ParameterDisplayName = "P_Tot", ParameterKey = "Power_Stot", ParameterUnit = "W" },
                new EquipmentCardLayoutItemDto { ParameterDisplayName = "PF", ParameterKey = "PF_PFsystem", ParameterUnit = "" },
                new EquipmentCardLayoutItemDto { ParameterDisplayName = "En", ParameterKey = "Energy_KWHtot", ParameterUnit = "kWh" },
            }
        };
        public bool LOGGING_ENABLED { get; set; }
    }
}
