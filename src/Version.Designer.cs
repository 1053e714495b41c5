namespace Brimerix
{
    /// <summary>
    /// Strings related to product version
    /// </summary>
    internal static class Version
    {
        public const string FullVersion = "20.34.0.12533";

        public const string ProductName = "Intel® Unison™";

        public const string ProductShortName = "IntelUnison";

        public const string Copyright = "Copyright © Intel Corporation 2025";

        public const string CompanyName = "Intel Corporation";

        public const string CompanyFolder = "Intel";

    }
}
