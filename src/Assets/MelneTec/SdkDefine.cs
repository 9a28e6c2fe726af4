/*
 * Holds the scene id strings that are passed to the ad show calls, grouped by ad kind. Banner ids
 * start with 1, rewarded video with 2, full-screen with 3 and interstitial with 4.
 */
using UnityEngine;
namespace Assets.MelneTec
{
    public static class SdkDefine
    {
        //banner
        public static string BANNER_WIN = "10001";
        public static string BANNER_FAIL = "10002";
        public static string BANNER_START = "10003";

        //激励视频
        public static string REWARD_RELIFE = "20001";
        public static string REWARD_ENTERLEVEL = "20002";
        public static string REWARD_FAIL = "20003";

        //全屏广告
        public static string FULL_RESULT = "30001";
        public static string FULL_ENTER = "30002";

        //插屏广告
        public static string INSERT_RESULT = "40001";
        public static string INSERT_TIMING = "40002";

    }
}
