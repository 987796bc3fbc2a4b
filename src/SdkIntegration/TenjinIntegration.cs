using Attribution;

namespace SdkIntegration
{
    /// <summary>
    /// Connects the Tenjin attribution SDK when made (the container makes one).
    /// </summary>
    public class TenjinIntegration
    {
        private const string API_KEY = "tenjin-api-key";

        public TenjinIntegration()
        {
            Tenjin.Connect(API_KEY);
        }
    }
}
