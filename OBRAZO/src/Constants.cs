/*
 * Shared limits and identifiers: the channel count, the most pulse groups a protocol may hold, and
 * the identifier string for the current stimulator device.
 */
namespace OBRAZO
{
    /// <summary>
    /// Various Constants
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Stimulator Channels
        /// </summary>
        public static int STIMULATOR_CHANNELS = 8;

        /// <summary>
        /// UUID for the Current Stimulator
        /// </summary>
        public static string DSE_DEVICE_CURRENT_STIMULATOR = "32ee040e-2b0f-4bc8-a200-fb4debe6b939";

        public static int MAX_STIMULATOR_PROTOCOL_GROUPS = 50;
        /// <summary>
        /// This is copied once when the class is initialised, so a later runtime assignment to the
        /// stimulator limit leaves this value unchanged.
        /// </summary>
        public static int MAX_MYOPULSE_PROTOCOL_GROUPS = MAX_STIMULATOR_PROTOCOL_GROUPS;
    }
}
