/*
 * Holds build metadata as plain settable properties: a game version string, an integer internal
 * version, a version-check URL and Windows and Android app URLs.
 */
namespace TelroDor
{
    public class BuildInfo
    {
        public string GameVersion
        {
            get;set;
        }

        public int InternalGameVersion
        {
            get;set;
        }
        public string CheckVersionUrl
        {
            get;set;
        }
        public string WindowsAppUrl
        {
            get;set;
        }
        public string AndroidAppUrl
        {
            get;set;
        }
        
    }
    
}
