using BepInEx;
using OldSchoolRain.Survivors.Adventurer;

namespace OldSchoolRain
{
    // The mod's start: the loader creates this class and its Awake sets everything up. The scepter and
    // options-menu mods are soft dependencies, so they load first when installed.
    [BepInDependency(AdventurerScepter.guid, BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency(Modules.Config.optionsGuid, BepInDependency.DependencyFlags.SoftDependency)]
    [BepInPlugin(MODUID, MODNAME, MODVERSION)]
    public class OldSchoolRainPlugin : BaseUnityPlugin
    {
        public const string MODUID = "com.garmevio.OldSchoolRain";
        public const string MODNAME = "OldSchoolRain";
        public const string MODVERSION = "1.0.0";

        public static OldSchoolRainPlugin instance;

        void Awake()
        {
            instance = this;
            Log.Init(Logger);
            Log.Info("Awake: config em " + Config.ConfigFilePath);
            Modules.Config.MyConfig = Config;

            new AdventurerSurvivor().Initialize();
            Log.Info("Awake: Adventurer pronto");

            // The game asks for the content once it loads; everything above only filled the lists.
            new Modules.ContentPacks().Initialize();
            Log.Info("Awake: pacote de conteudo registrado");
        }
    }
}
