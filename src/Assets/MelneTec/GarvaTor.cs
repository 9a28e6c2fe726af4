/*
 * Sends named events from C# to the Android activity. iphoneVibrate turns the duration into a
 * string and passes it to callAndroidEvent, which calls the activity's callJava method with the
 * event name and its argument.
 */
using UnityEngine;
namespace Assets.MelneTec
{
    public class GarvaTor : MonoBehaviour
    {
        public static AndroidJavaClass _androidBridge;
        // Start is called before the first frame update
        void Start()
        {
           
        }
        // Update is called once per frame
        void Update()
        {

        }
        public static void iphoneVibrate(long milliseconds)
        {
            Debug.Log("iphoneVibrate");
            callAndroidEvent("iphoneVibrate", milliseconds + "");
        }

        /// <summary>
        /// The UnityPlayer class handle is created on first use and cached in the static field. The
        /// current activity is fetched fresh on every call and disposed when the call returns.
        /// </summary>
        public static void callAndroidEvent(string eventString, string eventArg)
        {
            if (_androidBridge == null)
            {
                _androidBridge = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            }

            using AndroidJavaObject activity = _androidBridge.GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call("callJava", new object[] { eventString, eventArg });
        }
    }
}
