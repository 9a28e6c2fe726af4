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
    }
}
