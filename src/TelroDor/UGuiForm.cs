using UnityGameFramework.Runtime;

namespace TelroDor
{
    /// <summary>
    /// 所有界面的基类。
    /// </summary>
    public abstract class UGuiForm : UIFormLogic
    {
        /// <summary>
        /// 关闭自己。There is no fade here, so ignoreFade changes nothing: the form closes at once.
        /// </summary>
        public void Close(bool ignoreFade)
        {
            GameEntry.UI.CloseUIForm(this.UIForm);
        }

        protected override void OnInit(object userData)
        {
            base.OnInit(userData);
        }

        protected override void OnOpen(object userData)
        {
            base.OnOpen(userData);
        }

        protected override void OnClose(bool isShutdown, object userData)
        {
            base.OnClose(isShutdown, userData);
        }

        protected override void OnUpdate(float elapseSeconds, float realElapseSeconds)
        {
            base.OnUpdate(elapseSeconds, realElapseSeconds);
        }
    }
}
