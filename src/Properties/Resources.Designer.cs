namespace Torteza.Properties
{
    /// <summary>
    /// Strongly typed access to the strings in Resources.resx.
    /// </summary>
    internal static class Resources
    {
        private static System.Resources.ResourceManager resourceManager;

        internal static System.Resources.ResourceManager ResourceManager =>
            resourceManager ??= new System.Resources.ResourceManager("Torteza.Properties.Resources", typeof(Resources).Assembly);

        internal static System.Globalization.CultureInfo Culture { get; set; }

        internal static string CommutatorDemo => ResourceManager.GetString("CommutatorDemo", Culture);

        internal static string CommutatorTrial => ResourceManager.GetString("CommutatorTrial", Culture);

        internal static string CommutatorProd => ResourceManager.GetString("CommutatorProd", Culture);

        internal static string UpdatesInfoUrl => ResourceManager.GetString("UpdatesInfoUrl", Culture);

        internal static string BuyLicenseUrlFormat_0 => ResourceManager.GetString("BuyLicenseUrlFormat_0", Culture);

        internal static string Stopping => ResourceManager.GetString("Stopping", Culture);

        internal static string Uninstalling => ResourceManager.GetString("Uninstalling", Culture);

        internal static string TrialVersion_0 => ResourceManager.GetString("TrialVersion_0", Culture);

        internal static string TrialExpired_0 => ResourceManager.GetString("TrialExpired_0", Culture);

        internal static string LicenseTrialFormat_2 => ResourceManager.GetString("LicenseTrialFormat_2", Culture);
    }
}
