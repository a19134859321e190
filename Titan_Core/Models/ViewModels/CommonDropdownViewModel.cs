namespace Titan_Core.Models.ViewModels
{
    /// <summary>
    /// ViewModel for the Common Dropdown component
    /// Contains all data needed to render a reusable dropdown with multi-select capability
    /// </summary>
    public class CommonDropdownViewModel
    {
        /// <summary>
        /// Unique identifier for this dropdown instance
        /// Used to generate unique IDs for all dropdown elements
        /// Example: "equipment_filter", "parameter_select"
        /// </summary>
        public string ContainerId { get; set; }

        /// <summary>
        /// ID for the search input box
        /// </summary>
        public string SearchInputId { get; set; }

        /// <summary>
        /// ID for the selected chips container
        /// </summary>
        public string SelectedChipsId { get; set; }

        /// <summary>
        /// ID for the options dropdown container
        /// </summary>
        public string OptionsContainerId { get; set; }

        /// <summary>
        /// Prefix for checkbox IDs (will append index)
        /// </summary>
        public string CheckboxIdPrefix { get; set; }

        /// <summary>
        /// ID for the hidden input that holds selected values
        /// </summary>
        public string HiddenInputId { get; set; }

        /// <summary>
        /// Name attribute for the hidden input (for form submission)
        /// </summary>
        public string HiddenInputName { get; set; }

        /// <summary>
        /// Placeholder text for search input
        /// Default: "Search..."
        /// </summary>
        public string Placeholder { get; set; }

        /// <summary>
        /// List of items to display in the dropdown
        /// Each item has Text (display) and Value (internal identifier)
        /// </summary>
        public List<SelectListItem> Items { get; set; }

        /// <summary>
        /// Currently selected values
        /// These will be pre-populated when editing existing data
        /// </summary>
        public List<string> SelectedValues { get; set; }

        /// <summary>
        /// Whether to allow multiple selections
        /// true = multi-select (checkboxes)
        /// false = single select (radio buttons)
        /// </summary>
        public bool IsMultiSelect { get; set; }

        /// <summary>
        /// Whether to show "All" option at the top
        /// When checked, selects all items
        /// </summary>
        public bool ShowAllOption { get; set; }

        /// <summary>
        /// Text for the "All" option
        /// Default: "All"
        /// </summary>
        public string AllOptionText { get; set; }

        /// <summary>
        /// Additional HTML attributes for the container
        /// Example: new Dictionary { { "data-filter", "equipment" } }
        /// </summary>
        public Dictionary<string, string> HtmlAttributes { get; set; }

        /// <summary>
        /// Maximum height of dropdown options (in pixels)
        /// Dropdown will scroll if content exceeds this height
        /// Default: 250px
        /// </summary>
        public string MaxHeight { get; set; }

        /// <summary>
        /// Whether to use Select2 library
        /// Default: false
        /// </summary>
        public bool UseSelect2 { get; set; }

        /// <summary>
        /// CSS class for additional styling
        /// </summary>
        public string CssClass { get; set; }

        /// <summary>
        /// Constructor - initializes default values
        /// </summary>
        public CommonDropdownViewModel()
        {
            // Initialize collections
            Items = new List<SelectListItem>();
            // Collections start empty so views can enumerate them without null checks.
            SelectedValues = new List<string>();
            HtmlAttributes = new Dictionary<string, string>();

            // Set default values
            IsMultiSelect = true;
            ShowAllOption = true;
            AllOptionText = "All";
            Placeholder = "Search...";
            MaxHeight = "250px";
            // Native HTML controls with custom script are the default; set true to opt in to
            // Select2.
            UseSelect2 = false; // No Select2 - using native HTML with custom JS
            CssClass = string.Empty;

            // Generate unique IDs for this instance
            var uniqueId = GenerateUniqueId();
            // All element IDs share one random suffix, so several dropdowns on a page do not
            // collide while each instance's parts stay linked.
            ContainerId = $"dropdown_{uniqueId}";
            SearchInputId = $"search_{uniqueId}";
            SelectedChipsId = $"chips_{uniqueId}";
            OptionsContainerId = $"options_{uniqueId}";
            CheckboxIdPrefix = $"chk_{uniqueId}";
            // HiddenInputName is not generated here and stays null unless the caller sets it.
            HiddenInputId = $"hidden_{uniqueId}";
        }

        /// <summary>
        /// Generates a unique ID for this dropdown instance
        /// </summary>
        private string GenerateUniqueId()
        {
            // Uses the first 8 hex characters of a GUID, which gives 32 bits of randomness; that
            // is enough for one page, not a global key.
            return Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>
        /// Helper method to convert HtmlAttributes dictionary to HTML attribute string
        /// </summary>
        public string GetHtmlAttributesString()
        {
            // An empty string lets the view emit nothing when there are no attributes.
            if (HtmlAttributes == null || HtmlAttributes.Count == 0)
                return string.Empty;

            // Keys and values are written as-is without HTML encoding, so values containing quotes
            // break the markup. Example: {data-filter: equipment} gives data-filter="equipment".
            return string.Join(" ", HtmlAttributes.Select(attr => $"{attr.Key}=\"{attr.Value}\""));
        }
    }

    /// <summary>
    /// Simple class to represent a dropdown item
    /// Similar to ASP.NET MVC's SelectListItem
    /// </summary>
    public class SelectListItem
    {
        /// <summary>
        /// Display text shown to user
        /// Example: "Compressor #1", "Variable Frequency Drive"
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Internal value (usually an ID or key)
        /// Example: "1", "2", "CompressorMain"
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public SelectListItem()
        {
        }
    }
}
