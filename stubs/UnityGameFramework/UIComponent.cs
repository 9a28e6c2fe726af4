// Small replacement of UnityGameFramework.Runtime: UIComponent (UI groups, OpenUIForm / CloseUIForm with serial ids, reuse of closed form instances), UIForm and UIFormLogic.
using System;
using System.Collections.Generic;
using GameFramework;
using UnityEngine;

namespace UnityGameFramework.Runtime
{
    /// <summary>
    /// The game's form script, put on the form prefab. OnInit runs once per instance, OnOpen /
    /// OnClose at each open / close, OnUpdate every frame while open.
    /// </summary>
    public abstract class UIFormLogic : MonoBehaviour
    {
        public UIForm UIForm
        {
            get;
            internal set;
        }

        /// <summary>
        /// True while the form is open.
        /// </summary>
        public bool Available
        {
            get;
            internal set;
        }

        protected internal virtual void OnInit(object userData)
        {
        }

        protected internal virtual void OnOpen(object userData)
        {
        }

        protected internal virtual void OnClose(bool isShutdown, object userData)
        {
        }

        protected internal virtual void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
        }
    }

    /// <summary>
    /// Added by UIComponent to each form instance.
    /// </summary>
    public sealed class UIForm : MonoBehaviour
    {
        public int SerialId
        {
            get;
            internal set;
        }

        public string UIFormAssetName
        {
            get;
            internal set;
        }

        public UIFormLogic Logic
        {
            get;
            internal set;
        }

        internal UIGroup UIGroup
        {
            get;
            set;
        }
    }

    /// <summary>
    /// A UI group: a GameObject under the UIComponent's object holding the group's forms.
    /// </summary>
    public sealed class UIGroup
    {
        internal readonly List<UIForm> Forms = new List<UIForm>();

        internal UIGroup(string name, int depth, GameObject root)
        {
            Name = name;
            Depth = depth;
            Root = root;
        }

        public string Name
        {
            get;
            private set;
        }

        public int Depth
        {
            get;
            private set;
        }

        internal GameObject Root
        {
            get;
            private set;
        }

        /// <summary>
        /// The open forms of this group, in the order they were opened.
        /// </summary>
        public UIForm[] GetAllUIForms()
        {
            return Forms.ToArray();
        }
    }

    public sealed class UIComponent : GameFrameworkComponent
    {
        private readonly List<UIGroup> m_UIGroups = new List<UIGroup>();
        private readonly List<UIForm> m_ClosedUIForms = new List<UIForm>();
        private int m_Serial = 0;

        /// <summary>
        /// False when a group of that name exists already.
        /// </summary>
        public bool AddUIGroup(string uiGroupName, int depth = 0)
        {
            if (string.IsNullOrEmpty(uiGroupName) || GetUIGroup(uiGroupName) != null)
            {
                return false;
            }

            GameObject root = new GameObject(Utility.Text.Format("UI Group - {0}", uiGroupName));
            root.transform.SetParent(transform);
            int index = m_UIGroups.FindIndex(g => g.Depth > depth);
            UIGroup uiGroup = new UIGroup(uiGroupName, depth, root);
            if (index < 0)
            {
                m_UIGroups.Add(uiGroup);
            }
            else
            {
                m_UIGroups.Insert(index, uiGroup);
            }

            return true;
        }

        private UIGroup GetUIGroup(string uiGroupName)
        {
            return m_UIGroups.Find(g => g.Name == uiGroupName);
        }

        /// <summary>
        /// The groups by depth (lowest first).
        /// </summary>
        public UIGroup[] GetAllUIGroups()
        {
            return m_UIGroups.ToArray();
        }

        /// <summary>
        /// The open form with this serial id, or null.
        /// </summary>
        public UIForm GetUIForm(int serialId)
        {
            foreach (UIGroup uiGroup in m_UIGroups)
            {
                UIForm uiForm = uiGroup.Forms.Find(f => f.SerialId == serialId);
                if (uiForm != null)
                {
                    return uiForm;
                }
            }

            return null;
        }

        public int OpenUIForm(string uiFormAssetName, string uiGroupName, object userData)
        {
            return OpenUIForm(uiFormAssetName, uiGroupName, false, userData);
        }

        /// <summary>
        /// Opens the form at once and returns its serial id (1, 2, ...). A closed instance of the
        /// same asset is reused (no second OnInit); else the prefab is loaded with
        /// Engine.LoadAsset and instantiated under the group's object.
        /// </summary>
        public int OpenUIForm(string uiFormAssetName, string uiGroupName, bool pauseCoveredUIForm = false, object userData = null)
        {
            if (string.IsNullOrEmpty(uiFormAssetName))
            {
                throw new GameFrameworkException("UI form asset name is invalid.");
            }

            UIGroup uiGroup = GetUIGroup(uiGroupName);
            if (uiGroup == null)
            {
                throw new GameFrameworkException(Utility.Text.Format("UI group '{0}' is not exist.", uiGroupName));
            }

            int serialId = ++m_Serial;
            m_ClosedUIForms.RemoveAll(f => f == null);
            UIForm uiForm = m_ClosedUIForms.Find(f => f.UIFormAssetName == uiFormAssetName);
            bool isNewInstance = uiForm == null;
            if (isNewInstance)
            {
                GameObject prefab = Engine.LoadAsset(uiFormAssetName) as GameObject;
                if (prefab == null)
                {
                    Debug.LogError(Utility.Text.Format("Can not load UI form '{0}'.", uiFormAssetName));
                    return serialId;
                }

                GameObject instance = UnityEngine.Object.Instantiate(prefab, uiGroup.Root.transform);
                UIFormLogic logic;
                if (!instance.TryGetComponent<UIFormLogic>(out logic))
                {
                    Debug.LogError(Utility.Text.Format("UI form '{0}' has no UIFormLogic.", uiFormAssetName));
                    UnityEngine.Object.Destroy(instance);
                    return serialId;
                }

                uiForm = instance.GetOrAddComponent<UIForm>();
                uiForm.Logic = logic;
                logic.UIForm = uiForm;
            }
            else
            {
                m_ClosedUIForms.Remove(uiForm);
                uiForm.transform.SetParent(uiGroup.Root.transform);
            }

            uiForm.SerialId = serialId;
            uiForm.UIFormAssetName = uiFormAssetName;
            uiForm.UIGroup = uiGroup;
            try
            {
                if (isNewInstance)
                {
                    uiForm.Logic.OnInit(userData);
                }

                uiGroup.Forms.Add(uiForm);
                uiForm.Logic.Available = true;
                uiForm.gameObject.SetActive(true);
                uiForm.Logic.OnOpen(userData);
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
                if (!uiGroup.Forms.Contains(uiForm))
                {
                    uiGroup.Forms.Add(uiForm);
                }
            }

            return serialId;
        }

        /// <summary>
        /// A serial id that is not open only logs a warning.
        /// </summary>
        public void CloseUIForm(int serialId)
        {
            UIForm uiForm = GetUIForm(serialId);
            if (uiForm == null)
            {
                Debug.LogWarning(Utility.Text.Format("Can not close UI form '{0}': it is not open.", serialId));
                return;
            }

            CloseUIForm(uiForm);
        }

        /// <summary>
        /// OnClose, then the form's GameObject goes inactive and waits to be reused.
        /// </summary>
        public void CloseUIForm(UIForm uiForm)
        {
            UIGroup uiGroup = uiForm != null ? uiForm.UIGroup : null;
            if (uiGroup == null || !uiGroup.Forms.Contains(uiForm))
            {
                Debug.LogWarning(Utility.Text.Format("Can not close UI form '{0}': it is not open.", uiForm != null ? uiForm.SerialId : 0));
                return;
            }

            uiGroup.Forms.Remove(uiForm);
            try
            {
                uiForm.Logic.OnClose(false, null);
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }

            uiForm.Logic.Available = false;
            if (uiForm != null)
            {
                uiForm.gameObject.SetActive(false);
                m_ClosedUIForms.Add(uiForm);
            }
        }

        private void Update()
        {
            foreach (UIGroup uiGroup in m_UIGroups.ToArray())
            {
                foreach (UIForm uiForm in uiGroup.Forms.ToArray())
                {
                    if (uiForm == null || !uiGroup.Forms.Contains(uiForm))
                    {
                        continue;
                    }

                    try
                    {
                        uiForm.Logic.OnUpdate(Time.deltaTime, Time.deltaTime);
                    }
                    catch (Exception exception)
                    {
                        Debug.LogException(exception);
                    }
                }
            }
        }
    }
}
