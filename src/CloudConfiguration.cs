namespace VALNEVIK.Huxley.Cloud.Configuration
{
    /// <summary>
    /// Holds the configuration that the whole process reads.
    /// </summary>
    public static class CloudConfiguration
    {
        public static ICloudConfiguration Current { get; private set; }

        public static void SetCloudConfiguration(ICloudConfiguration cloudConfiguration)
        {
            Current = cloudConfiguration;
        }
    }
}
