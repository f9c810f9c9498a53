namespace UnfoldSettings
{
    /// <summary>
    /// Launch context, set by the start from its command line: the calling application and its options.
    /// </summary>
    public static class ApplicationContext
    {
        /// <summary>Calling application: "PROFIRST", "STANDALONE" or null when started by the user.</summary>
        public static string CallerApp { get; set; }

        /// <summary>Options given by the caller ("1", "2", "3"...).</summary>
        public static string Options { get; set; }

        /// <summary>Folder the unfold results are written to.</summary>
        public static string UnfoldDestFolder { get; set; } = "";

        /// <summary>Add the material attributes to the unfold file.</summary>
        public static bool AddMaterialAttributes { get; set; }

        /// <summary>Compute the optimized bounding rectangle of the unfold.</summary>
        public static bool ComputeOptimizedRectangle { get; set; }

        /// <summary>Close the program once the unfold is written.</summary>
        public static bool ShutDownAfterUnfold { get; set; }
    }
}
