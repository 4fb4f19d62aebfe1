/*
 * Stand-in for the ConfigurationManager plug-in, which draws the F1 settings window. The window is
 * not rebuilt: switching a setting in it means setting that ConfigEntry's Value, and WindowShown
 * tells whether one is up.
 */
using BepInEx;

namespace ConfigurationManager
{
    [BepInPlugin("com.bepis.bepinex.configurationmanager", "Configuration Manager", "1.0")]
    public class ConfigurationManager : BaseUnityPlugin
    {
        private void Awake()
        {
            WindowShown = true;
        }

        public static bool WindowShown { get; private set; }

        private void OnDestroy()
        {
            WindowShown = false;
        }
    }
}
