namespace Rhino.NortaRex.Services.Helper
{
    public class ConfigHelper
    {
        public static string Host;

        public static string dbPath;

        static ConfigHelper()
        {

            // The database sits in the Squirrel per-user data folder, so it is kept across app
            // updates.
            dbPath = FileHelper.GetDataDire("") + "/container.sqlite";

            Host = @"https://wx.training-service.example/";
            // NORTAREX_HOST points the app at another training server, e.g. a local stand-in.
            Host = System.Environment.GetEnvironmentVariable("NORTAREX_HOST") ?? Host;
        }
    }
}
