// Small replacement of GameFramework: LoadAssetCallbacks, its delegates and LoadResourceStatus.
namespace GameFramework.Resource
{
    public enum LoadResourceStatus : byte
    {
        Success = 0,
        NotExist,
        NotReady,
        DependencyAssetError,
        TypeError,
        AssetError
    }

    public delegate void LoadAssetSuccessCallback(string assetName, object asset, float duration, object userData);

    public delegate void LoadAssetFailureCallback(string assetName, LoadResourceStatus status, string errorMessage, object userData);

    /// <summary>
    /// Only success and failure callbacks exist here; GameFramework's class also takes update and
    /// dependency-asset callbacks.
    /// </summary>
    public sealed class LoadAssetCallbacks
    {
        public LoadAssetCallbacks(LoadAssetSuccessCallback loadAssetSuccessCallback, LoadAssetFailureCallback loadAssetFailureCallback)
        {
            if (loadAssetSuccessCallback == null)
            {
                throw new GameFrameworkException("Load asset success callback is invalid.");
            }

            LoadAssetSuccessCallback = loadAssetSuccessCallback;
            LoadAssetFailureCallback = loadAssetFailureCallback;
        }

        public LoadAssetSuccessCallback LoadAssetSuccessCallback
        {
            get;
            private set;
        }

        public LoadAssetFailureCallback LoadAssetFailureCallback
        {
            get;
            private set;
        }
    }
}
