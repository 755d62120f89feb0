namespace Brararia.Serdes.Version
{
    /// <summary>
    /// Version interface.
    /// </summary>
    public interface IVersionInfo
    {
        /// <summary>
        /// Gets the application version.
        /// </summary>
        /// <returns>A string with the application version.</returns>
        string GetVersion();

        /// <summary>
        /// Gets the build revision.
        /// </summary>
        /// <returns>A string with the build revision.</returns>
        string GetRevision();

        /// <summary>
        /// Gets the package containing the application class.
        /// </summary>
        /// <returns>A string with the package containing the application class.</returns>
        string GetModule();
    }
} 
