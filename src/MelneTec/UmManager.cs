/*
 * Sends analytics events to the Android activity's sendEvent method as JSON. The JSON is either
 * passed in ready-made or built from a dictionary. The bridge class handle is created lazily and
 * cached in a static field.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MelneTec
{
    public class UmManager
    {
        public static AndroidJavaClass _androidBridge;
        /// <summary>
        /// 上报事件
        /// </summary>
        public static void ReportUMEvent(string jsoncontent)
        {
            callAndroidEvent(jsoncontent);
        }
        /// <summary>
        /// 拼接参数
        /// </summary>
        /// <param name="eventId"></param>
        /// <param name="eventDict"></param>
        public static void sendUmEvent(string eventId, Dictionary<string, string> eventDict)
        {
            // Adds eventId to the caller's own dictionary, so the caller sees the change. A
            // dictionary that already contains eventId makes Add throw.
            eventDict.Add("eventId", eventId);
            callAndroidEvent(LitJson.JsonMapper.ToJson(eventDict));
        }

        private static void callAndroidEvent(string eventJson)
        {
            if (_androidBridge == null)
            {
                _androidBridge = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            }

            using AndroidJavaObject activity = _androidBridge.GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call("sendEvent", new object[] { eventJson });
        }
    }
}
