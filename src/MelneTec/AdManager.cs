/*
 * Bridges ads, analytics and crash reporting from Unity to the Android activity through JNI. Awake
 * publishes the instance, keeps it across scene loads and hooks Unity log messages and unhandled
 * exceptions; both paths end in the activity's crash-log methods. Each show call checks readiness
 * first and asks the activity to load when the ad is not ready. The reward and full-screen
 * callbacks are stored until the matching Handle method runs. Every analytics sender refills one
 * shared dictionary and serializes it to JSON. When _closeAd is set, every bridge call returns
 * early.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using GameFramework.Event;
using TelroDor;
using System.Text;
namespace MelneTec
{
    public class AdManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake. The log and exception handlers report through this field, and the static
        /// _HandleException can only reach the manager through it.
        /// </summary>
        public static AdManager Instance;
        private AndroidJavaClass _androidBridge;
        private float interTime = 15f;
        private float checkBanner = 20f;
        ADType _adType;
        Action<string> _rewardCallback;
        Action _fullScreenCloseCallback;

        float curInterTime;
        bool isInterTimeReady;
        float checkBannerTime;

        /// <summary>
        /// Shared parameter map reused by every analytics sender. Each sender clears and refills it
        /// before serializing, so its contents describe only the event being sent.
        /// </summary>
        Dictionary<string, string> _params;

        private bool _closeAd = false;
        private void Awake()
        {
            Instance = this;

            DontDestroyOnLoad(gameObject);

            _params = new Dictionary<string, string>();
            Application.logMessageReceived += OnLogMessageReceived;
            AppDomain.CurrentDomain.UnhandledException += OnUncaughtExceptionHandler;
        }

        public void ShowBanner()
        {
            // Uses the same id string as SdkDefine.BANNER_WIN.
            ShowBannerAd("10001");
        }

        public void ShowBannerAd(string sceneId)
        {
            callAndroidPlayAd("showBanner", sceneId);
        }

        public void HideBannerAd()
        {                  
            // callJava always takes a command and an id, so commands that have no id, such as this
            // one and the load requests, pass "0".
            callAndroidPlayAd("HideBanner", "0");
        }

        public void ShowInsertAd(string sceneId)
        {
            // The flag is cleared before the activity call, so a second call returns immediately
            // until isInterTimeReady becomes true again.
            if (!isInterTimeReady)
                return;
            isInterTimeReady = false;
            
            callAndroidPlayAd("ShowInsert", sceneId);
        }

        public void ShowFullScreenAd(string sceneId, Action closeAction)
        {
            // When no full-screen ad is ready, this asks the activity to load one and returns
            // without storing closeAction, so that callback does not run for this request. When an
            // ad is ready, the new callback replaces any stored one.
            if (!IsFullScreenReady())
            {
                callAndroidPlayAd("LoadFullScreenAd", "0");
                return;
            }

            this._fullScreenCloseCallback = closeAction;

            callAndroidPlayAd("ShowFullScreen", sceneId);
        }

        /// <summary>
        /// 广告是否准备好
        /// </summary>
        /// <returns></returns>
        public bool IsRewardADReady()
        {
            return GetBoolMethod("IsAdRewardReady");
        }

        /// <summary>
        /// 全屏广告是否已准备好
        /// </summary>
        /// <returns></returns>
        public bool IsFullScreenReady()
        {
            return GetBoolMethod("IsFullScreenReady");
        }

        public void ShowRewardedAd(string sceneId, ADType adType, Action<string> rewardAction)
        {
            // Follows the same pattern as ShowFullScreenAd: if the ad is not ready, only a load
            // request is sent and no callback is kept. When it is ready, the ad type and callback
            // are stored before the show call, and an AdRequest analytics event is sent after it.
            if (!IsRewardADReady())
            {
                callAndroidPlayAd("LoadRewardAd", "0");
                return;
            }

            _adType = adType;
            _rewardCallback = rewardAction;
            callAndroidPlayAd("ShowRewardVideoAd", sceneId);

            SendRewardAdRequestEvent(adType);
        }

        /// <summary>
        /// 奖励结果回调
        /// </summary>
        /// <param name="result">1 - 成功，0 - 失败</param>
        public void HandleShowReawrdResult(string result)
        {
            // The callback stays stored after it runs, so a repeated result message invokes it
            // again.
            _rewardCallback?.Invoke(result);
        }

        /// <summary>
        /// 全屏广告
        /// </summary>
        /// <param name="message"></param>
        public void HandleFullScreenFinish(string message)
        {
            if (_fullScreenCloseCallback != null)
            {
                _fullScreenCloseCallback();

                // The callback is cleared after it runs, so a repeated finish message invokes it
                // only once.
                _fullScreenCloseCallback = null;
            }
        }

        /// <summary>
        /// 获取通用参数
        /// </summary>
        public void GetCommonParameter()
        {

        }

        /// <summary>
        /// 发送ad事件
        /// </summary>
        /// <param name="eventName"></param>
        public void SendAdEvent(string eventName)
        {
            // Add throws if eventId is already a key, so callers must clear _params first; every
            // sender in this class does. For example, SendGameStep(3) serializes a JSON object
            // with step "3" and eventId "GameStep".
            _params.Add("eventId", eventName);

            callReportEvent(LitJson.JsonMapper.ToJson(_params));
        }

        public void JavaCallGameStep(string step)
        {
            // int.Parse throws if the string from Java is not an integer.
            SendGameStep(int.Parse(step));
        }

        public void SendGameStep(int step)
        {
            // Each sender clears _params and then fills only its own keys, so keys from an earlier
            // event are not sent with this one. Numbers are sent as strings.
            _params.Clear();
            _params["step"] = step.ToString();
            SendAdEvent("GameStep");
        }

        public void SendEnterGameSceneEvent(int totalGold, int playerId, int sceneId, string talent, string attribute, int hardIndex)
        {
            _params.Clear();
            _params["totalGold"] = totalGold.ToString();
            _params["playerId"] = playerId.ToString();
            _params["sceneId"] = sceneId.ToString();
            _params["talent"] = talent;
            _params["attribute"] = attribute;
            _params["hardIndex"] = hardIndex.ToString();
            SendAdEvent("EnterGameScene");
        }

        public void SendGoldChangeEvent(int totalGold, int reason)
        {
            _params.Clear();
            _params["totalGold"] = totalGold.ToString();
            _params["reason"] = reason.ToString();
            SendAdEvent("GoldChanged");
        }

        public void SendPlayerReviveEvent(int totalGold, int playerId, int sceneId, int level, float duration, int killNum, string weapons,
                              string equipment, int reason, int hardIndex)
        {
            _params.Clear();
            _params["totalGold"] = totalGold.ToString();
            _params["playerId"] = playerId.ToString();
            _params["sceneId"] = sceneId.ToString();
            // float.ToString uses the current culture, so the decimal separator in duration
            // follows the device locale.
            _params["duration"] = duration.ToString();
            _params["level"] = level.ToString();
            _params["killNum"] = killNum.ToString();
            _params["weapons"] = weapons;
            _params["equipment"] = equipment;
            _params["reason"] = reason.ToString();
            _params["hardIndex"] = hardIndex.ToString();
            SendAdEvent("PlayerRevive");
        }

        public void SendPlayerDeathEvent(int totalGold, int playerId, int sceneId, int level, float duration, int killNum, 
                               string weapons, string equipment, int monsterId, int hardIndex)
        {
            _params.Clear();
            _params["totalGold"] = totalGold.ToString();
            _params["playerId"] = playerId.ToString();
            _params["sceneId"] = sceneId.ToString();
            _params["duration"] = duration.ToString();
            _params["level"] = level.ToString();
            _params["killNum"] = killNum.ToString();
            _params["weapons"] = weapons;
            _params["equipment"] = equipment;
            _params["monsterId"] = monsterId.ToString();
            _params["hardIndex"] = hardIndex.ToString();
            SendAdEvent("PlayerDeath");
        }

        public void SendSettlementEvent(int totalGold, int playerId, int sceneId, int level, float duration, int killNum,
                              string weapons, string equipment, int achievementId, int hardIndex)
        {
            _params.Clear();
            _params["totalGold"] = totalGold.ToString();
            _params["playerId"] = playerId.ToString();
            _params["sceneId"] = sceneId.ToString();
            _params["duration"] = duration.ToString();
            _params["level"] = level.ToString();
            _params["killNum"] = killNum.ToString();
            _params["weapons"] = weapons;
            _params["equipment"] = equipment;
            _params["achievementId"] = achievementId.ToString();
            _params["hardIndex"] = hardIndex.ToString();

            SendAdEvent("Settlement");
        }

        public void SendBuyPlayerEvent(int totalGold, int playerId)
        {
            _params.Clear();
            _params["totalGold"] = totalGold.ToString();
            _params["playerId"] = playerId.ToString();
            SendAdEvent("BuyPlayer");
        }

        public void SendLevelUpEvent(int totalGold, int playerId, int sceneId, int level, float duration, int killNum, string weapons, 
                           string equipment, string attribute, int hardIndex)
        {
            _params.Clear();
            _params["totalGold"] = totalGold.ToString();
            _params["playerId"] = playerId.ToString();
            _params["sceneId"] = sceneId.ToString();
            _params["duration"] = duration.ToString();
            _params["level"] = level.ToString();
            _params["killNum"] = killNum.ToString();
            _params["weapons"] = weapons;
            _params["equipment"] = equipment;
            _params["attribute"] = attribute;
            _params["hardIndex"] = hardIndex.ToString();
            SendAdEvent("LevelUp");
        }

        public void SendSelectWeaponEvent(int totalGold, int playerId, int sceneId, int level, float duration, int killNum,
                                int weaponNum, string weapons, string equipment, string optionIds, int choose, int hardIndex)
        {
            _params.Clear();
            _params["totalGold"] = totalGold.ToString();
            _params["playerId"] = playerId.ToString();
            _params["sceneId"] = sceneId.ToString();
            _params["duration"] = duration.ToString();
            _params["level"] = level.ToString();
            _params["killNum"] = killNum.ToString();
            _params["weaponNum"] = weaponNum.ToString();
            _params["choose"] = choose.ToString();
            _params["weapons"] = weapons;
            _params["equipment"] = equipment;
            _params["optionIds"] = optionIds;
            _params["hardIndex"] = hardIndex.ToString();
            SendAdEvent("SelectWeapon");
        }

        public void SendGetBoxEvent(int totalGold, int playerId, int sceneId, float duration, int level, int killNum,
                          int rewardNum, int hardIndex)
        {
            _params.Clear();
            _params["totalGold"] = totalGold.ToString();
            _params["playerId"] = playerId.ToString();
            _params["sceneId"] = sceneId.ToString();
            _params["duration"] = duration.ToString();
            _params["killNum"] = killNum.ToString();
            _params["level"] = level.ToString();
            _params["rewardNum"] = rewardNum.ToString();
            _params["hardIndex"] = hardIndex.ToString();
            SendAdEvent("GetBox");
        }

        public void SendOpenBoxEvent(int totalGold, int playerId, int sceneId, float duration, int level, int killNum,
                          int openWay, int weaponNum, int isGetPacket, int packetGoldNum, int boxGoldNum, string weaponIds, int hardIndex)
        {
            _params.Clear();
            _params["totalGold"] = totalGold.ToString();
            _params["playerId"] = playerId.ToString();
            _params["sceneId"] = sceneId.ToString();
            _params["duration"] = duration.ToString();
            _params["killNum"] = killNum.ToString();
            _params["level"] = level.ToString();
            _params["openWay"] = openWay.ToString();
            _params["isGetPacket"] = isGetPacket.ToString();
            _params["pakcetGoldNum"] = packetGoldNum.ToString();
            _params["boxGoldNum"] = boxGoldNum.ToString();
            _params["weaponIds"] = weaponIds;
            _params["weaponNum"] = weaponNum.ToString();
            _params["hardIndex"] = hardIndex.ToString();
            SendAdEvent("OpenBox");
        }

        public void SendEnhanceEvent(int totalGold, string attributeName, int oldLv, int newLv)
        {
            _params.Clear();
            _params["totalGold"] = totalGold.ToString();
            _params["atributeName"] = attributeName;
            _params["oldLv"] = oldLv.ToString();
            _params["newLv"] = newLv.ToString();
            SendAdEvent("Enhance");
        }

        public void SendUnlockAchievementEvent(int totalGold, int achievementId)
        {
            _params.Clear();
            _params["totalGold"] = totalGold.ToString();
            _params["achievementId"] = achievementId.ToString();
            SendAdEvent("UnlockAchievement");
        }

        public void SendRewardAdRequestEvent(ADType type)
        {
            _params.Clear();
            // Unlike the other senders, the ad-point senders set eventId through the indexer after
            // Clear, without going through SendAdEvent. The ADType member's name becomes the
            // adPoint value.
            _params["adPoint"] = type.ToString();
            _params["eventId"] = "AdRequest";
            callReportEvent(LitJson.JsonMapper.ToJson(_params));
        }

        public void SendRewardAdClickEvent(ADType type)
        {
            _params.Clear();
            _params["adPoint"] = type.ToString();
            _params["eventId"] = "AdClick";
            callReportEvent(LitJson.JsonMapper.ToJson(_params));
        }

        public void SendRewardAdShowEvent(ADType type)
        {
            _params.Clear();
            _params["adPoint"] = type.ToString();
            _params["eventId"] = "AdShow";
            callReportEvent(LitJson.JsonMapper.ToJson(_params));
        }

        public void SendRewardAdSuccessEvent(ADType type)
        {
            _params.Clear();
            _params["adPoint"] = type.ToString();
            _params["eventId"] = "AdSuccess";
            callReportEvent(LitJson.JsonMapper.ToJson(_params));
        }

        public void SendRewardAdFailEvent(ADType type)
        {
            _params.Clear();
            _params["adPoint"] = type.ToString();
            _params["eventId"] = "AdFail";
            callReportEvent(LitJson.JsonMapper.ToJson(_params));
        }

        /// <summary>
        /// Every activity call here follows the same steps. It returns early when _closeAd is set,
        /// creates the UnityPlayer class handle once, fetches currentActivity, and disposes that
        /// activity reference when the call ends.
        /// </summary>
        private void callAndroidPlayAd(string message, string sceneId)
        {
            if (_closeAd)
            {
                return;
            }
            if (_androidBridge == null)
            {
                _androidBridge = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            }

            using var activity = _androidBridge.GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call("callJava", new object[] { message, sceneId});
        }

        /// <summary>
        /// Calls CallJavaDirect with a query name and returns its bool result. When _closeAd is set
        /// it reports true, so the show methods go on to their show call, which is then skipped as
        /// well.
        /// </summary>
        private bool GetBoolMethod(string message)
        {
            if (_closeAd)
            {
                return true;
            }
            if (_androidBridge == null)
            {
                _androidBridge = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            }
            using AndroidJavaObject activity = _androidBridge.GetStatic<AndroidJavaObject>("currentActivity");
            return activity.Call<bool>("CallJavaDirect", new object[] { message });
        }
        /// <summary>
        /// Returns an empty string without calling Java when _closeAd is set.
        /// </summary>
        public string GetChannelId()
        {
            if (_closeAd)
            {
                return string.Empty;
            }
            if (_androidBridge == null)
            {
                _androidBridge = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            }
            using AndroidJavaObject activity = _androidBridge.GetStatic<AndroidJavaObject>("currentActivity");
            return activity.Call<string>("GetChannelId",new object[] { });
        }
        /// <summary>
        /// Analytics JSON goes to the activity's SendAdEvent method, which is separate from the
        /// callJava channel used for ad commands.
        /// </summary>
        private void callReportEvent(string json)
        {
            if (_closeAd)
            {
                return;
            }
            if (_androidBridge == null)
            {
                _androidBridge = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            }

            using var activity = _androidBridge.GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call("SendAdEvent", new object[] { json });
        }
        /// <summary>
        /// 上报闪退log
        /// </summary>
        /// <param name="reason"></param>
        /// <param name="stackTrace"></param>
        public void ReportLogToBugly(string reason, string stackTrace)
        {
            // Receives a "TypeName: message" reason and the formatted trace built by
            // _HandleException.
            if (_closeAd)
            {
                return;
            }
            if (_androidBridge == null)
            {
                _androidBridge = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            }

            using var activity = _androidBridge.GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call("SendBuglyLog", new object[] { reason, stackTrace });
        }
        /// <summary>
        /// 上报异常
        /// </summary>
        /// <param name="message"></param>
        public void ReportExceptionToBugly(string message)
        {
            if (_closeAd)
            {
                return;
            }
            if (_androidBridge == null)
            {
                _androidBridge = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            }

            using var activity = _androidBridge.GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call("SendBuglyExceptionLog", new object[] { message });
        }

        /// <summary>
        /// Every level except plain Log is reported, which covers warnings, errors, asserts and
        /// exceptions. For example, an Error at frame 120 becomes "[Error][120]" followed by the
        /// message, a blank line and the stack trace.
        /// </summary>
        private void OnLogMessageReceived(string condition, string stackTrace, LogType logType)
        {
            if (logType == LogType.Log)
                return;

            string desc = string.Format("[{0}][{1}]{2}\n\n{3}", logType.ToString(), Time.frameCount, condition, stackTrace);

            AdManager.Instance.ReportExceptionToBugly(desc);
        }

        /// <summary>
        /// Builds a readable trace from the exception and sends it with a "TypeName: message"
        /// reason. Any extra message text is appended after a newline and "***". A frame line looks
        /// like "Player.Move (Single speed) (at /Assets/Scripts/Player.cs:42)".
        /// </summary>
        private static void _HandleException(Exception e, string message, bool uncaught)
        {
            if (e == null) return;

            string name = e.GetType().Name;
            string reason = e.Message;
            if (!String.IsNullOrEmpty(message))
            {
                reason = String.Format("{0}{1}***{2}", reason, Environment.NewLine, message);
            }

            StringBuilder traceBuilder = new StringBuilder("");
            // Passing true requests file and line info. That info is returned only when symbol
            // information is available; otherwise the file name is empty and the "(at ...)" part
            // is left out.
            System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(e, true);
            int stCount = st.FrameCount;
            for (int index = 0; index < stCount; index++)
            {
                System.Diagnostics.StackFrame sf = st.GetFrame(index);
                traceBuilder.AppendFormat("{0}.{1}", sf.GetMethod().DeclaringType.Name, sf.GetMethod().Name); // Method Name

                System.Reflection.ParameterInfo[] pa = sf.GetMethod().GetParameters(); // Method Param
                if (pa == null || pa.Length <= 0)
                {
                    traceBuilder.Append(" () ");
                }
                else
                {
                    traceBuilder.Append(" (");
                    int pCount = pa.Length;
                    System.Reflection.ParameterInfo pi = null;
                    for (int i = 0; i < pCount; i++)
                    {
                        pi = pa[i];
                        // Each parameter is written as its type name followed by its parameter
                        // name, with ", " between parameters.
                        traceBuilder.AppendFormat("{0} {1}", pi.ParameterType.Name, pi.Name);
                        if (i != pCount - 1)
                        {
                            traceBuilder.Append(", ");
                        }
                    }
                    pi = null;
                    traceBuilder.Append(") ");
                }

                string fileName = sf.GetFileName(); //file path
                // Paths are switched to forward slashes and cut at the Assets folder. For example,
                // "C:\Proj\Assets\A.cs" has "/assets/" at index 7 and becomes "/Assets/A.cs". An
                // index of 0 leaves the path unchanged, since it already starts there.
                if (!String.IsNullOrEmpty(fileName) && !fileName.ToLower().Equals("unknown"))
                {
                    fileName = fileName.Replace("\\", "/");
                    int index_Assets = fileName.ToLower().IndexOf("/assets/");
                    if (index_Assets < 0)
                    {
                        index_Assets = fileName.ToLower().IndexOf("assets/");
                    }
                    if (index_Assets > 0)
                    {
                        fileName = fileName.Substring(index_Assets);
                    }
                    traceBuilder.AppendFormat("(at {0}:{1})", fileName, sf.GetFileLineNumber());
                }

                traceBuilder.AppendLine();
            }

       
            AdManager.Instance.ReportLogToBugly(String.Format("{0}: {1}", name, reason), traceBuilder.ToString());

        }

        /// <summary>
        /// The exception arrives as an object, and the cast assumes it is an Exception. A null args
        /// or a null exception object is ignored.
        /// </summary>
        private void OnUncaughtExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            if (args == null || args.ExceptionObject == null) return;

            _HandleException((Exception)args.ExceptionObject, null, true);
        }

        private void OnDestroy()
        {
        }
    }
}
