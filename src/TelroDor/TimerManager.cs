using System;
using System.Collections.Generic;

namespace TelroDor
{
    /// <summary>
    /// 计时器管理。由 Game.Update 驱动，所以游戏暂停或停止时计时器也不走。
    /// A timer first fires after delay seconds, then every interval seconds; repeat is the total
    /// number of fires, 0 means forever. E.g. AddTimer(1, 0, 1, f) calls f every second and
    /// AddTimer(3, 1, 3, f) calls f once after 3 s.
    /// </summary>
    public class TimerManager
    {
        private static TimerManager _instance;

        public static TimerManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TimerManager();
                }
                return _instance;
            }
        }

        private class Timer
        {
            public int Id;
            public float Interval;
            public int Repeat;
            public int Count;
            public float Remain;
            public bool UseRealTime;
            public bool Cancelled;
            public Action Callback;
        }

        private readonly Dictionary<int, Timer> _timers = new Dictionary<int, Timer>();
        private readonly List<Timer> _updateList = new List<Timer>();
        private int _serial = 0;
        private bool _isPause = false;

        /// <summary>
        /// 按游戏时间（Update 的 elapseSeconds）计时。返回计时器 id，从 1 开始。
        /// </summary>
        public int AddTimer(float interval, int repeat, float delay, Action action)
        {
            return Add(interval, repeat, delay, action, false);
        }

        /// <summary>
        /// Same as AddTimer, but counts the real elapse (realElapseSeconds) that Update receives.
        /// </summary>
        public int AddDeltaTimer(float interval, int repeat, float delay, Action action)
        {
            return Add(interval, repeat, delay, action, true);
        }

        private int Add(float interval, int repeat, float delay, Action action, bool useRealTime)
        {
            Timer timer = new Timer();
            timer.Id = ++_serial;
            timer.Interval = interval;
            timer.Repeat = repeat;
            timer.Count = 0;
            timer.Remain = delay;
            timer.UseRealTime = useRealTime;
            timer.Callback = action;
            _timers.Add(timer.Id, timer);
            return timer.Id;
        }

        /// <summary>
        /// 取消计时器；未知的 id 不做任何事，也可以在回调里调用。
        /// </summary>
        public void CancelTimer(int id)
        {
            Timer timer;
            if (_timers.TryGetValue(id, out timer))
            {
                timer.Cancelled = true;
                _timers.Remove(id);
            }
        }

        public void CancelAllTimer()
        {
            foreach (var kv in _timers)
            {
                kv.Value.Cancelled = true;
            }
            _timers.Clear();
        }

        public void PauseAllTimer()
        {
            _isPause = true;
        }

        public void RecoverAllTimer()
        {
            _isPause = false;
        }

        /// <summary>
        /// Each timer fires at most once per call. Timers added by a callback start counting on
        /// the next call; a timer cancelled by a callback does not fire afterwards.
        /// </summary>
        public void Update(float elapseSeconds, float realElapseSeconds)
        {
            if (_isPause)
            {
                return;
            }

            _updateList.Clear();
            _updateList.AddRange(_timers.Values);
            for (int i = 0; i < _updateList.Count; i++)
            {
                Timer timer = _updateList[i];
                if (timer.Cancelled)
                {
                    continue;
                }

                timer.Remain -= timer.UseRealTime ? realElapseSeconds : elapseSeconds;
                if (timer.Remain > 0f)
                {
                    continue;
                }

                timer.Count++;
                if (timer.Repeat > 0 && timer.Count >= timer.Repeat)
                {
                    // 最后一次：先移除再回调
                    timer.Cancelled = true;
                    _timers.Remove(timer.Id);
                }
                else
                {
                    timer.Remain += timer.Interval;
                }

                if (timer.Callback != null)
                {
                    timer.Callback();
                }
            }
            _updateList.Clear();
        }
    }
}
