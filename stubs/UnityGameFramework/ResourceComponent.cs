// Small replacement of UnityGameFramework.Runtime: ResourceComponent.LoadAsset (Engine.LoadAsset, callbacks on a later frame).
using System;
using System.Collections.Generic;
using GameFramework;
using GameFramework.Resource;
using UnityEngine;

namespace UnityGameFramework.Runtime
{
    public sealed class ResourceComponent : GameFrameworkComponent
    {
        private sealed class LoadAssetTask
        {
            public string AssetName;
            public LoadAssetCallbacks Callbacks;
            public object UserData;
            public int FrameCount;
        }

        private readonly List<LoadAssetTask> m_Tasks = new List<LoadAssetTask>();

        public void LoadAsset(string assetName, LoadAssetCallbacks loadAssetCallbacks)
        {
            LoadAsset(assetName, loadAssetCallbacks, null);
        }

        /// <summary>
        /// On a later frame: success(assetName, Engine.LoadAsset(assetName), 0, userData), or
        /// failure(assetName, NotExist, message, userData) when the asset is missing.
        /// </summary>
        public void LoadAsset(string assetName, LoadAssetCallbacks loadAssetCallbacks, object userData)
        {
            if (string.IsNullOrEmpty(assetName))
            {
                throw new GameFrameworkException("Asset name is invalid.");
            }

            if (loadAssetCallbacks == null)
            {
                throw new GameFrameworkException("Load asset callbacks is invalid.");
            }

            m_Tasks.Add(new LoadAssetTask { AssetName = assetName, Callbacks = loadAssetCallbacks, UserData = userData, FrameCount = Time.frameCount });
        }

        private void Update()
        {
            List<LoadAssetTask> ready = m_Tasks.FindAll(t => t.FrameCount < Time.frameCount);
            m_Tasks.RemoveAll(t => t.FrameCount < Time.frameCount);
            foreach (LoadAssetTask task in ready)
            {
                try
                {
                    // Only the success and failure callbacks are called here; the update and
                    // dependency-asset callbacks in LoadAssetCallbacks never run, unlike in
                    // UnityGameFramework.
                    object asset = Engine.LoadAsset(task.AssetName);
                    if (asset != null)
                    {
                        // The duration passed is always 0 in this stub; in UnityGameFramework it
                        // is the seconds the load took.
                        task.Callbacks.LoadAssetSuccessCallback(task.AssetName, asset, 0f, task.UserData);
                        continue;
                    }

                    string errorMessage = Utility.Text.Format("Can not load asset '{0}'.", task.AssetName);
                    if (task.Callbacks.LoadAssetFailureCallback != null)
                    {
                        task.Callbacks.LoadAssetFailureCallback(task.AssetName, LoadResourceStatus.NotExist, errorMessage, task.UserData);
                    }
                    else
                    {
                        Debug.LogError(errorMessage);
                    }
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                }
            }
        }
    }
}
