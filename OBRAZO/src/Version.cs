using System;

namespace OBRAZO
{
    /// <summary>
    /// Static Version Number
    /// </summary>
    public static class Version
    {
        /// <summary>
        /// Defines the Major Version for the DSE
        /// </summary>
        public static int MAJOR_VERSION = 1;
        /// <summary>
        /// Defines the Minor Version
        /// </summary>
        public static int MINOR_VERSION = 1;
        /// <summary>
        /// Defines the Release Version.  If 0, YYMMDD otherwise, must increase by 1 for each release
        /// </summary>
        public static int RELEASE_VERSION = 0;
        /// <summary>
        /// Defines the Build Version.  Must be updated in the Build outside of Visual Studio
        /// </summary>
        public static int BUILD_VERSION = 0;
    }
}
