/*
 * Defines two pooled event-argument types. Create takes an instance from the reference pool and
 * fills it in. Id returns a per-type id taken from the type's hash code, and listeners use that id
 * to subscribe.
 */
using GameFramework;
using GameFramework.Event;
using TelroDor;
using UnityEngine;
/// <summary>
/// 加载初始场景完毕的
/// </summary>
public class LoadStartGameOkEventArgs : GameEventArgs
{
    public static readonly int EventId = typeof(LoadStartGameOkEventArgs).GetHashCode();
    public override int Id
    {
        get
        {
            return EventId;
        }
    }
    public static LoadStartGameOkEventArgs Create()
    {
        return ReferencePool.Acquire<LoadStartGameOkEventArgs>();
    }

    public override void Clear()
    {
    }    
}

/// <summary>
/// 刷新范围事件
/// </summary>
public class RefreshAreaRadiusEventArgs : GameEventArgs
{
    public static readonly int EventId = typeof(RefreshAreaRadiusEventArgs).GetHashCode();
    public float RadiusBonus { get; private set; }
    public override int Id
    {
        get
        {
            return EventId;
        }
    }
    public static RefreshAreaRadiusEventArgs Create(float radiusBonus)
    {
        RefreshAreaRadiusEventArgs eventArgs = ReferencePool.Acquire<RefreshAreaRadiusEventArgs>();
        eventArgs.RadiusBonus = radiusBonus;
        return eventArgs;
    }
    /// <summary>
    /// Clear leaves RadiusBonus untouched, so a pooled instance keeps its old value until Create
    /// overwrites it.
    /// </summary>
    public override void Clear()
    {
    }
}
