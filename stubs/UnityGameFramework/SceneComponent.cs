// Small replacement of UnityGameFramework.Runtime: SceneComponent (Engine.LoadScene on a later frame, then LoadSceneSuccessEventArgs) and the scene event args.
using System.Collections.Generic;
using GameFramework;
using GameFramework.Event;
using UnityEngine;

namespace UnityGameFramework.Runtime
{
    public sealed class SceneComponent : GameFrameworkComponent
    {
        private sealed class LoadSceneTask
        {
            public string SceneAssetName;
            public object UserData;
            public int FrameCount;
        }

        private readonly List<string> m_LoadedSceneAssetNames = new List<string>();
        private readonly List<LoadSceneTask> m_LoadingScenes = new List<LoadSceneTask>();

        public string[] GetLoadedSceneAssetNames()
        {
            return m_LoadedSceneAssetNames.ToArray();
        }

        public bool SceneIsLoaded(string sceneAssetName)
        {
            return m_LoadedSceneAssetNames.Contains(sceneAssetName);
        }

        public bool SceneIsLoading(string sceneAssetName)
        {
            return m_LoadingScenes.Exists(t => t.SceneAssetName == sceneAssetName);
        }

        /// <summary>
        /// On a later frame the scene is loaded with Engine.LoadScene and a
        /// LoadSceneSuccessEventArgs (SceneAssetName, UserData) is fired.
        /// </summary>
        public void LoadScene(string sceneAssetName, object userData)
        {
            if (string.IsNullOrEmpty(sceneAssetName))
            {
                Debug.LogError("Scene asset name is invalid.");
                return;
            }

            // UnityGameFramework's scene manager throws a GameFrameworkException for a scene
            // already loaded or being loaded; this stub only logs and returns.
            if (SceneIsLoaded(sceneAssetName) || SceneIsLoading(sceneAssetName))
            {
                Debug.LogError(Utility.Text.Format("Scene asset '{0}' is already loaded or being loaded.", sceneAssetName));
                return;
            }

            m_LoadingScenes.Add(new LoadSceneTask { SceneAssetName = sceneAssetName, UserData = userData, FrameCount = Time.frameCount });
        }

        /// <summary>
        /// Unloads at once with Engine.UnloadScene.
        /// </summary>
        public void UnloadScene(string sceneAssetName)
        {
            // A scene still waiting in the queue is dropped with no event, where
            // UnityGameFramework throws for a scene being loaded; a scene that is not loaded
            // throws there too, but only logs here.
            if (m_LoadingScenes.RemoveAll(t => t.SceneAssetName == sceneAssetName) > 0)
            {
                return;
            }

            if (!m_LoadedSceneAssetNames.Remove(sceneAssetName))
            {
                Debug.LogError(Utility.Text.Format("Scene asset '{0}' is not loaded.", sceneAssetName));
                return;
            }

            // No unload success or failure event is fired here, unlike UnityGameFramework, where
            // unloading ends on a later frame with one of those events.
            Engine.UnloadScene(sceneAssetName);
        }

        private void Update()
        {
            List<LoadSceneTask> ready = m_LoadingScenes.FindAll(t => t.FrameCount < Time.frameCount);
            m_LoadingScenes.RemoveAll(t => t.FrameCount < Time.frameCount);
            foreach (LoadSceneTask task in ready)
            {
                EventComponent eventComponent = GameEntry.GetComponent<EventComponent>();
                try
                {
                    Engine.LoadScene(task.SceneAssetName);
                }
                catch (System.Exception exception)
                {
                    Debug.LogException(exception);
                    if (eventComponent != null)
                    {
                        eventComponent.Fire(this, LoadSceneFailureEventArgs.Create(task.SceneAssetName, exception.Message, task.UserData));
                    }

                    continue;
                }

                m_LoadedSceneAssetNames.Add(task.SceneAssetName);
                if (eventComponent != null)
                {
                    eventComponent.Fire(this, LoadSceneSuccessEventArgs.Create(task.SceneAssetName, task.UserData));
                }
            }
        }
    }

    public sealed class LoadSceneSuccessEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(LoadSceneSuccessEventArgs).GetHashCode();

        public override int Id
        {
            get
            {
                return EventId;
            }
        }

        public string SceneAssetName { get; private set; }

        public float Duration { get; private set; }

        public object UserData { get; private set; }

        public static LoadSceneSuccessEventArgs Create(string sceneAssetName, object userData)
        {
            LoadSceneSuccessEventArgs e = ReferencePool.Acquire<LoadSceneSuccessEventArgs>();
            e.SceneAssetName = sceneAssetName;
            // Always 0 in this stub; in UnityGameFramework the duration is the seconds the scene
            // took to load.
            e.Duration = 0f;
            e.UserData = userData;
            return e;
        }

        public override void Clear()
        {
            SceneAssetName = null;
            Duration = 0f;
            UserData = null;
        }
    }

    public sealed class LoadSceneFailureEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(LoadSceneFailureEventArgs).GetHashCode();

        public override int Id
        {
            get
            {
                return EventId;
            }
        }

        public string SceneAssetName { get; private set; }

        public string ErrorMessage { get; private set; }

        public object UserData { get; private set; }

        public static LoadSceneFailureEventArgs Create(string sceneAssetName, string errorMessage, object userData)
        {
            LoadSceneFailureEventArgs e = ReferencePool.Acquire<LoadSceneFailureEventArgs>();
            e.SceneAssetName = sceneAssetName;
            e.ErrorMessage = errorMessage;
            e.UserData = userData;
            return e;
        }

        public override void Clear()
        {
            SceneAssetName = null;
            ErrorMessage = null;
            UserData = null;
        }
    }

    /// <summary>
    /// Never fired here: scenes load in one step.
    /// </summary>
    public sealed class LoadSceneUpdateEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(LoadSceneUpdateEventArgs).GetHashCode();

        public override int Id
        {
            get
            {
                return EventId;
            }
        }

        public string SceneAssetName { get; private set; }

        public float Progress { get; private set; }

        public object UserData { get; private set; }

        public override void Clear()
        {
            SceneAssetName = null;
            Progress = 0f;
            UserData = null;
        }
    }

    /// <summary>
    /// Never fired here: scenes have no dependency assets.
    /// </summary>
    public sealed class LoadSceneDependencyAssetEventArgs : GameEventArgs
    {
        public static readonly int EventId = typeof(LoadSceneDependencyAssetEventArgs).GetHashCode();

        public override int Id
        {
            get
            {
                return EventId;
            }
        }

        public string SceneAssetName { get; private set; }

        public string DependencyAssetName { get; private set; }

        public int LoadedCount { get; private set; }

        public int TotalCount { get; private set; }

        public object UserData { get; private set; }

        public override void Clear()
        {
            SceneAssetName = null;
            DependencyAssetName = null;
            LoadedCount = 0;
            TotalCount = 0;
            UserData = null;
        }
    }
}
