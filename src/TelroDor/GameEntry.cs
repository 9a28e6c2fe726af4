/*
 * Static access point to the Unity Game Framework's built-in components. On Start,
 * InitBuiltinComponents fetches each component from the framework's registry and stores it in a
 * static property, so other code can write GameEntry.Event or GameEntry.UI. Until that Start has
 * run the properties are null, so code reading them must run later.
 */
using GameFramework;
using UnityEngine;
using UnityGameFramework.Runtime;

namespace TelroDor
{
    /// <summary>
    /// Must sit on an active GameObject for Start to run and fill the properties.
    /// </summary>
    public class GameEntry : MonoBehaviour
    {
        public static BaseComponent Base { get; private set; }

        public static ConfigComponent Config { get; private set; }

        public static DataNodeComponent DataNode { get; private set; }

        public static DataTableComponent DataTable { get; private set; }

        public static DebuggerComponent Debugger { get; private set; }

        public static DownloadComponent Download { get; private set; }

        public static EntityComponent Entity { get; private set; }

        public static EventComponent Event { get; private set; }

        public static FileSystemComponent FileSystem { get; private set; }

        public static FsmComponent Fsm { get; private set; }

        public static LocalizationComponent Localization { get; private set; }
        

        public static NetworkComponent Network { get; private set; }

        public static ObjectPoolComponent ObjectPool { get; private set; }

        public static ProcedureComponent Procedure { get; private set; }

        public static ResourceComponent Resource { get; private set; }

        public static SceneComponent Scene { get; private set; }

        public static SettingComponent Setting { get; private set; }

        public static SoundComponent Sound { get; private set; }

        public static UIComponent UI { get; private set; }
        
        public static WebRequestComponent WebRequest { get; private set; }


        public static ResourceUpdateComponent ResourceUpdate { get; private set; }
        

        /// <summary>
        /// Each lookup asks UnityGameFramework.Runtime.GameEntry for the registered component of
        /// that type. The framework class is written out in full because this class has the same
        /// name.
        /// </summary>
        private static void InitBuiltinComponents()
        {
            Base = UnityGameFramework.Runtime.GameEntry.GetComponent<BaseComponent>();
            Config = UnityGameFramework.Runtime.GameEntry.GetComponent<ConfigComponent>();
            DataNode = UnityGameFramework.Runtime.GameEntry.GetComponent<DataNodeComponent>();
            DataTable = UnityGameFramework.Runtime.GameEntry.GetComponent<DataTableComponent>();
            Debugger = UnityGameFramework.Runtime.GameEntry.GetComponent<DebuggerComponent>();
            Download = UnityGameFramework.Runtime.GameEntry.GetComponent<DownloadComponent>();
            Entity = UnityGameFramework.Runtime.GameEntry.GetComponent<EntityComponent>();
            Event = UnityGameFramework.Runtime.GameEntry.GetComponent<EventComponent>();
            FileSystem = UnityGameFramework.Runtime.GameEntry.GetComponent<FileSystemComponent>();
            Fsm = UnityGameFramework.Runtime.GameEntry.GetComponent<FsmComponent>();
            Localization = UnityGameFramework.Runtime.GameEntry.GetComponent<LocalizationComponent>();
            ObjectPool = UnityGameFramework.Runtime.GameEntry.GetComponent<ObjectPoolComponent>();
            Procedure = UnityGameFramework.Runtime.GameEntry.GetComponent<ProcedureComponent>();
            Resource = UnityGameFramework.Runtime.GameEntry.GetComponent<ResourceComponent>();
            Scene = UnityGameFramework.Runtime.GameEntry.GetComponent<SceneComponent>();
            Setting = UnityGameFramework.Runtime.GameEntry.GetComponent<SettingComponent>();
            Sound = UnityGameFramework.Runtime.GameEntry.GetComponent<SoundComponent>();
            UI = UnityGameFramework.Runtime.GameEntry.GetComponent<UIComponent>();
            WebRequest = UnityGameFramework.Runtime.GameEntry.GetComponent<WebRequestComponent>();
            ResourceUpdate = UnityGameFramework.Runtime.GameEntry.GetComponent<ResourceUpdateComponent>();
        }

        private void Start()
        {
            // Unity runs Start after the Awake calls of objects loaded with the scene, so
            // components registered during Awake are available here.
            InitBuiltinComponents();
        }
    }
}
