namespace MelneTec
{
    /// <summary>
    /// 激励广告的用途；名字作为 adPoint 上报给统计。
    /// </summary>
    public enum ADType
    {
        /// <summary>升级面板：再抽一次</summary>
        GetNext,
        /// <summary>开局选道具：强化</summary>
        Enhance,
        /// <summary>宝箱：多倍领取</summary>
        MultGet,
        /// <summary>复活</summary>
        Revive,
    }
}
