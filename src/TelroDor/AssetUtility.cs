/*
 * Builds asset paths by putting a bare name into a fixed folder and file extension for each kind
 * of asset. The name is inserted unchanged, so it may carry subfolders. ProcedurePreload uses the
 * data table path both to load a table and as that table's key while it waits for loads.
 */
namespace TelroDor
{
    /// <summary>
    /// 资源路径工具：按名字拼出各类资源的完整路径。
    /// </summary>
    public static class AssetUtility
    {
        public static string GetUIFormAsset(string assetName)
        {
            return string.Format("Assets/GameMain/UI/UIForms/{0}.prefab", assetName);
        }

        public static string GetUIAtlas(string path)
        {
            return string.Format("Assets/GameMain/UI/UIAtlas/{0}.png", path);
        }

        public static string GetPlayerAsset(string assetName)
        {
            return string.Format("Assets/GameMain/Player/{0}.prefab", assetName);
        }

        public static string GetSceneObjectAsset(string assetName)
        {
            return string.Format("Assets/GameMain/SceneObject/{0}.prefab", assetName);
        }

        public static string GetSoundAsset(string assetName)
        {
            return string.Format("Assets/GameMain/Sounds/{0}.mp3", assetName);
        }

        public static string GetSceneAsset(string assetName)
        {
            return string.Format("Assets/GameMain/Scenes/{0}.unity", assetName);
        }

        public static string GetDataTableAsset(string assetName)
        {
            // Example: "TBAudio" gives "Assets/GameMain/DataTables/TBAudio.txt".
            return string.Format("Assets/GameMain/DataTables/{0}.txt", assetName);
        }
    }
}
