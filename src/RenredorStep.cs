/// <summary>
/// 上报给 AdManager.SendGameStep 的游戏步骤编号。
/// </summary>
public static class RenredorStep
{
    /// <summary>
    /// Game.Start 打开主菜单时上报。
    /// </summary>
    public const int 任务10009_完成关卡 = 10009;
}
