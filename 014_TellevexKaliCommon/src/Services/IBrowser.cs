namespace Tellevex.Kali.Common.Services
{
    /// <summary>
    /// A service that will launch the default web browser given a URL
    /// </summary>
    public interface IBrowser
    {
        /// <summary>
        /// Opens the given address in the system's default browser.
        /// </summary>
        void LoadUri(string url);
    }
}
