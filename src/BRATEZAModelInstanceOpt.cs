namespace BRATEZA
{
    /// <summary>
    /// Options for one solve of a BRATEZAModelInstance.
    /// </summary>
    public class BRATEZAModelInstanceOpt
    {
        /// <summary>
        /// Solver to use instead of the one selected at Instantiate; null keeps it.
        /// </summary>
        public string Solver { get; set; }

        /// <summary>
        /// Option file number for this solve; -1 keeps the instance's.
        /// </summary>
        public int OptFile { get; set; } = -1;

        /// <summary>
        /// Number of modifier data records that may match nothing in the model.
        /// </summary>
        public int NoMatchLimit { get; set; }

        /// <summary>
        /// Also write the instance into its scratch directory (convert and convertd).
        /// </summary>
        public bool Debug { get; set; }
    }
}
