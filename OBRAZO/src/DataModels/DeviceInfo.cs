/*
 * Holds a device's type text and numeric identifier; DeserializePeriodicUpdates keeps the one that
 * arrives with each update, when present.
 */
namespace OBRAZO.DataModels
{
    /// <summary>
    /// Class to Hold the vaious Device Information
    /// </summary>
    public class DeviceInfo
    {
        #region Attributes
        /// <summary>
        /// Defines the Device Type
        /// </summary>
        public string Type {
            get; set;
        }

        /// <summary>
        /// Deviec Identifier
        /// </summary>
        public ulong Id
        {
            get; set;
        }
        #endregion
    }
}
