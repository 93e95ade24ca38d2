using System.Reflection;

namespace Rhino.NortaRex.ViewModels
{
    public class VM_Main : VM
    {
        public string Version
        {
            get
            {
                string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                return version.Substring(0, version.Length - 2);
            }
        }
    }
}
