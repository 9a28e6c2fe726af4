// Small replacement of GameFramework: the event args bases (GameFrameworkEventArgs, BaseEventArgs, GameEventArgs).
using System;

namespace GameFramework
{
    public abstract class GameFrameworkEventArgs : EventArgs, IReference
    {
        public abstract void Clear();
    }
}

namespace GameFramework.Event
{
    public abstract class BaseEventArgs : GameFrameworkEventArgs
    {
        /// <summary>
        /// The id handlers subscribe with.
        /// </summary>
        public abstract int Id
        {
            get;
        }
    }

    public abstract class GameEventArgs : BaseEventArgs
    {
    }
}
