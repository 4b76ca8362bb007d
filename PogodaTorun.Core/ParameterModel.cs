namespace PogodaTorun.Core
{
    /// <summary>
    /// One row of current conditions, kept as display strings rather than numbers.
    /// </summary>
    public class ParameterModel
    {
        /// <summary>
        /// Name of parameter type
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Value of a parameter
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Unit of a parameter
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        /// All three values stay as received strings; nothing is parsed or checked here.
        /// </summary>
        public ParameterModel( string description, string val, string unit )
        {
            Description = description;
            Value = val;
            Unit = unit;
        }
    }
}
