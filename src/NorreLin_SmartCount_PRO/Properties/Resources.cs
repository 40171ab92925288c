namespace NorreLin_SmartCount_PRO.Properties
{
    /// <summary>
    /// Resources embedded in the assembly (see the EmbeddedResource items of the project file).
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Footer logo of the PDF reports. The art is not part of the sources, so a blank
        /// transparent PNG stands in its place.
        /// </summary>
        internal static System.IO.Stream NorreLin_Schriftzug_transparent
        {
            get { return typeof(Resources).Assembly.GetManifestResourceStream("NorreLin_Schriftzug_transparent.png"); }
        }
    }
}
