// Small replacement of UnityGameFramework.Runtime: GameEntry (the component registry), GameFrameworkComponent, BaseComponent, EntityComponent and the components src only looks up.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityGameFramework.Runtime
{
    public static class GameEntry
    {
        private static readonly List<GameFrameworkComponent> s_Components = new List<GameFrameworkComponent>();

        public static T GetComponent<T>() where T : GameFrameworkComponent
        {
            return (T)GetComponent(typeof(T));
        }

        public static GameFrameworkComponent GetComponent(Type type)
        {
            for (int i = 0; i < s_Components.Count; i++)
            {
                if (s_Components[i].GetType() == type)
                {
                    return s_Components[i];
                }
            }

            return null;
        }

        /// <summary>
        /// A component of the same type registered earlier (a destroyed launch scene) is replaced.
        /// </summary>
        internal static void RegisterComponent(GameFrameworkComponent gameFrameworkComponent)
        {
            // UnityGameFramework instead logs an error and keeps the component registered first,
            // ignoring the later one; this stub drops the earlier one so the newest instance wins.
            s_Components.RemoveAll(c => c.GetType() == gameFrameworkComponent.GetType());
            s_Components.Add(gameFrameworkComponent);
        }

        internal static void UnregisterComponent(GameFrameworkComponent gameFrameworkComponent)
        {
            s_Components.Remove(gameFrameworkComponent);
        }
    }

    public abstract class GameFrameworkComponent : MonoBehaviour
    {
        protected virtual void Awake()
        {
            GameEntry.RegisterComponent(this);
        }

        protected virtual void OnDestroy()
        {
            GameEntry.UnregisterComponent(this);
        }
    }

    public sealed class BaseComponent : GameFrameworkComponent
    {
        public void ResetNormalGameSpeed()
        {
            Time.timeScale = 1f;
        }
    }

    /// <summary>
    /// Nothing is ever loaded as a framework entity here, so hiding them all does nothing.
    /// </summary>
    public sealed class EntityComponent : GameFrameworkComponent
    {
        public void HideAllLoadingEntities()
        {
        }

        public void HideAllLoadedEntities()
        {
        }
    }

    /// <summary>
    /// This component and the ones below are empty in this stub, while the UnityGameFramework
    /// classes expose their managers' members.
    /// </summary>
    public sealed class ConfigComponent : GameFrameworkComponent
    {
    }

    public sealed class DataNodeComponent : GameFrameworkComponent
    {
    }

    public sealed class DebuggerComponent : GameFrameworkComponent
    {
    }

    public sealed class DownloadComponent : GameFrameworkComponent
    {
    }

    public sealed class FileSystemComponent : GameFrameworkComponent
    {
    }

    public sealed class FsmComponent : GameFrameworkComponent
    {
    }

    public sealed class LocalizationComponent : GameFrameworkComponent
    {
    }

    public sealed class NetworkComponent : GameFrameworkComponent
    {
    }

    public sealed class ObjectPoolComponent : GameFrameworkComponent
    {
    }

    public sealed class WebRequestComponent : GameFrameworkComponent
    {
    }

    public sealed class ResourceUpdateComponent : GameFrameworkComponent
    {
    }
}
