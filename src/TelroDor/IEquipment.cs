namespace TelroDor
{
    /// <summary>
    /// 装备接口，武器实现它。没有调用方经由接口访问成员，所以接口为空。
    /// </summary>
    public interface IEquipment
    {
    }
}
