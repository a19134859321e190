using Titan_Core.Models.Dto;

namespace Titan_Core.Models.ViewModels
{
    /// <summary>
    /// ViewModel for Trends page - Equipment parameter trends (Live and Historical)
    /// </summary>
    public class TrendsViewModel
    {
        /// <summary>
        /// Currently selected equipment ID
        /// </summary>
        public int SelectedEquipmentId { get; set; }

        /// <summary>
        /// List of available equipment for dropdown
        /// </summary>
        public List<EquipmentDto> EquipmentList { get; set; } = new List<EquipmentDto>();

        /// <summary>
        /// Start date for historical trends
        /// Default: 7 days ago
        /// </summary>
        public DateTime StartDate { get; set; } = DateTime.Today.AddDays(-7);

        /// <summary>
        /// End date for historical trends
        /// Default: Today
        /// </summary>
        public DateTime EndDate { get; set; } = DateTime.Today;

        /// <summary>
        /// Trend mode: "live" or "historic"
        /// Default: "live"
        /// </summary>
        public string TrendMode { get; set; } = "live";

        /// <summary>
        /// Available parameters for the selected equipment
        /// </summary>
        public List<ParameterDropdownDto> AvailableParameters { get; set; } = new List<ParameterDropdownDto>();

        /// <summary>
        /// Currently selected parameters for trend plotting
        /// </summary>
        public List<string> SelectedParameters { get; set; } = new List<string>();
    }

    /// <summary>
    /// ViewModel for returning trend data to JavaScript
    /// </summary>
    public class TrendsDataViewModel
    {
        /// <summary>
        /// Trend data organized by parameter
        /// </summary>
        public List<TimeSeriesData> SeriesData { get; set; } = new List<TimeSeriesData>();
    }

    /// <summary>
    /// Time series data for a single parameter
    /// </summary>
    public class TimeSeriesData
    {
        /// <summary>
        /// Parameter identifier (e.g., "Voltage_Vphase_phase", "Temperature_1")
        /// </summary>
        public string ParameterId { get; set; }

        /// <summary>
        /// Parameter display name (e.g., "V_{L-L}", "Temp1")
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Unit of measurement (e.g., "V", "A", "°C")
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        /// Data points for this parameter
        /// </summary>
        public List<DataPoint> DataPoints { get; set; } = new List<DataPoint>();
    }

    /// <summary>
    /// Single data point for time series chart
    /// </summary>
    public class DataPoint
    {
        /// <summary>
        /// Timestamp for this data point
        /// </summary>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Value at this timestamp
        /// </summary>
        public double Value { get; set; }
    }
}
