/*
 * Runs one weapon attack as a set of pooled child checks. init resets the round, ends checks left
 * over from an earlier use, reads the check class from the weapon table, and launches whatever is
 * due at time zero. Each OnUpdate then adds the frame time, launches further checks on schedule,
 * drives the live ones and drops those that have hidden themselves. Checks come from a pool built
 * from the round's own children and keyed by class name, and each one receives start data chosen
 * by its class and its launch index. Only rounds whose weapon has a Duration above zero ever hide
 * themselves.
 */
using System.Collections.Generic;
using TelroDor;
using UnityEngine;

/// <summary>
/// 一轮攻击：HeroWeapons 从对象池取出它并调 init，它按武器的 Amount 启动若干个检测（子物体上的
/// Check），相邻两个间隔 Interval 秒。
/// The check class is the weapon row's Target column (e.g. "WhipCheck"); the prefab holds one
/// inactive template child per class, cloned when Amount needs more. A round whose weapon has
/// Duration > 0 hides itself when all its checks are done, which gives it back to the pool; a
/// fixed weapon (Duration 0 or less) keeps its round and follows the hero.
/// </summary>
public class AttackRound : MonoBehaviour
{
    public Weapon weapon;
    /// <summary>
    /// 本轮是否命中过（鞭子 20002 命中时打开），每次 init 清掉。
    /// </summary>
    public bool hitEffect;

    private Player _player;
    /// <summary>
    /// Built on first use from every Check under this object, inactive templates included; clones
    /// are added to the same lists.
    /// </summary>
    private Dictionary<string, List<Check>> _checkPool;
    private readonly List<Check> _activeChecks = new List<Check>();
    private string _checkName;
    private int _amount;
    /// <summary>
    /// Counts checks launched or skipped so far; a launch that finds no player or no free check
    /// still counts.
    /// </summary>
    private int _launched;
    private float _elapseTime;
    /// <summary>
    /// Seconds after which a round with Duration &gt; 0 is forced to end.
    /// </summary>
    private float _lifeTime;

    public Player GetPlayer()
    {
        return _player;
    }

    public void init(Weapon w)
    {
        weapon = w;
        hitEffect = false;
        // Requires ProcedureMain to be the current procedure; the cast throws under any other.
        _player = ((ProcedureMain)GameEntry.Procedure.CurrentProcedure).GetGame().GetScene().GetPlayer();
        gameObject.SetActive(true);
        if (_player != null && _player.GetRoot() != null)
        {
            transform.position = _player.GetRoot().position;
        }

        // 复用时结束上一轮留下的检测
        for (int i = _activeChecks.Count - 1; i >= 0; i--)
        {
            if (_activeChecks[i] != null)
            {
                _activeChecks[i].Finish();
            }
        }
        _activeChecks.Clear();

        TBWeaponBase row = GameEntry.DataTable.GetDataTable<TBWeaponBase>().GetDataRow(w.ID);
        _checkName = row != null ? row.Target : null;
        // An Amount of 0 or below still launches one check.
        _amount = Mathf.Max(1, w.Amount);
        _launched = 0;
        _elapseTime = 0f;
        // Safety limit for checks that only end on a hit (LianDaoCheck): a round never outlives
        // its launches plus Delay plus Duration (at least ×1) plus one second.
        float duration = w.Duration * Mathf.Max(1f, _player != null ? _player.GetAttributeFieldValue("Duration") : 1f);
        // Example: Interval 0.2, Amount 3, Delay 0, Duration 2 and a player "Duration" of 1.5 give
        // 0.6 + 0 + 3 + 1 = 4.6 seconds; a player value below 1 counts as 1 here.
        _lifeTime = w.Interval * _amount + w.Delay + duration + 1f;
        // Launches the first check at once, before any update.
        LaunchDue();
    }

    public void OnUpdate(float elapseSeconds, float realElapseSeconds)
    {
        if (weapon == null || !gameObject.activeSelf)
        {
            return;
        }
        _elapseTime += elapseSeconds;

        // 固定位置的武器跟着英雄走
        if (weapon.Duration <= 0 && _player != null && _player.GetRoot() != null)
        {
            transform.position = _player.GetRoot().position;
        }

        LaunchDue();

        for (int i = _activeChecks.Count - 1; i >= 0; i--)
        {
            // A check's OnUpdate can call RemoveCheck and shrink the list during the loop; indices
            // that no longer exist are skipped.
            if (i >= _activeChecks.Count)
            {
                continue;
            }
            Check check = _activeChecks[i];
            if (check == null || !check.gameObject.activeSelf)
            {
                _activeChecks.RemoveAt(i);
                continue;
            }
            check.OnUpdate(elapseSeconds, realElapseSeconds);
        }

        if (weapon.Duration > 0)
        {
            if (_launched >= _amount && _activeChecks.Count == 0)
            {
                gameObject.SetActive(false);
            }
            else if (_elapseTime > _lifeTime)
            {
                for (int i = _activeChecks.Count - 1; i >= 0; i--)
                {
                    _activeChecks[i].Finish();
                }
                _activeChecks.Clear();
                _launched = _amount;
                gameObject.SetActive(false);
            }
        }
    }

    public void RemoveCheck(Check check)
    {
        _activeChecks.Remove(check);
    }

    /// <summary>
    /// 启动到时间的检测：第 i 个在 i × Interval 秒时启动。
    /// </summary>
    private void LaunchDue()
    {
        // Example: Interval 0.5 and Amount 3 launch at 0, 0.5 and 1 seconds, while Interval 0
        // launches all of them in one call. A frame long enough to pass several launch times
        // launches those checks together.
        while (_launched < _amount && _elapseTime >= _launched * weapon.Interval)
        {
            Launch(_launched);
            _launched++;
        }
    }

    private void Launch(int index)
    {
        if (_player == null || _player.GetRoot() == null)
        {
            return;
        }
        Check check = GetFreeCheck(_checkName);
        if (check == null)
        {
            return;
        }
        object userdata = GetUserData(check, index);
        // 先激活（Awake 在这时运行），再 Init
        check.gameObject.SetActive(true);
        _activeChecks.Add(check);
        check.Init(this, userdata);
    }

    /// <summary>
    /// The userdata each check class casts in its Init.
    /// </summary>
    private object GetUserData(Check check, int index)
    {
        Vector3 playerPos = _player.GetRoot().position;
        // Centres the index on zero: Amount 3 gives -1, 0 and 1; Amount 2 gives -0.5 and 0.5.
        float spread = index - (_amount - 1) / 2f;
        if (check is LianDaoCheck)
        {
            // 角度：从 +Y 顺时针，朝面向方向成扇形
            Vector3 face = GetFaceDir();
            // Atan2(x, y) measures clockwise from +Y, so facing right gives 90, and with a spread
            // of -1 the first of three checks gets 75.
            float angle = Mathf.Atan2(face.x, face.y) * Mathf.Rad2Deg + spread * 15f;
            return angle;
        }
        if (check is ShengJingCheck)
        {
            // 初始角度均分一圈
            float angle = index * 360f / _amount;
            return angle;
        }
        if (check is FuTouCheck)
        {
            // 向上抛出的初速度方向，左右散开
            return new Vector3(spread * 0.3f + Random.Range(-0.15f, 0.15f), 1f, 0f);
        }
        if (check is ShiZiJiaCheck)
        {
            // 飞向最近的怪物
            return Rotate(GetNearestMonsterDir(playerPos), spread * 15f);
        }
        if (check is ZhuiZongQiCheck)
        {
            return Rotate(Vector3.right, Random.Range(0f, 360f));
        }
        if (check is ShengShuiCheck)
        {
            // 落点：英雄周围 12 个方位之一
            float rad = ShengShuiCheck.GetIndex() * 30f * Mathf.Deg2Rad;
            float radius = 2.5f;
            // 30 degrees per GetIndex step at radius 2.5; index 3 lands at (0, 2.5) from the hero.
            return playerPos + new Vector3(Mathf.Cos(rad) * radius, Mathf.Sin(rad) * radius, 0f);
        }
        return null;
    }

    /// <summary>
    /// 最后移动的方向；没有移动过时按英雄朝向（localScale.x 的正负）。
    /// </summary>
    private Vector3 GetFaceDir()
    {
        Vector3 dir = new Vector3(Player.MoveDirection.x, Player.MoveDirection.y, 0f);
        if (dir.sqrMagnitude < 0.0001f)
        {
            // A negative x scale means the hero faces left.
            dir = new Vector3(_player.GetRoot().localScale.x < 0 ? -1f : 1f, 0f, 0f);
        }
        return dir.normalized;
    }

    private Vector3 GetNearestMonsterDir(Vector3 from)
    {
        GameObject[] monsters = GameObject.FindGameObjectsWithTag("Monster");
        Vector3 best = Vector3.zero;
        float bestDistance = float.MaxValue;
        for (int i = 0; i < monsters.Length; i++)
        {
            Vector3 offset = monsters[i].transform.position - from;
            offset.z = 0f;
            float distance = offset.sqrMagnitude;
            // Monsters within 0.01 units of the point are ignored, so a zero vector is never
            // chosen as a direction.
            if (distance > 0.0001f && distance < bestDistance)
            {
                bestDistance = distance;
                best = offset;
            }
        }
        // With no other monster found, falls back to the face direction.
        return best == Vector3.zero ? GetFaceDir() : best.normalized;
    }

    private static Vector3 Rotate(Vector3 v, float degrees)
    {
        float rad = degrees * Mathf.Deg2Rad;
        float cos = Mathf.Cos(rad);
        float sin = Mathf.Sin(rad);
        // Counterclockwise 2D rotation; z is dropped.
        return new Vector3(v.x * cos - v.y * sin, v.x * sin + v.y * cos, 0f);
    }

    /// <summary>
    /// 找一个空闲的检测；不够时复制模板子物体。
    /// </summary>
    private Check GetFreeCheck(string checkName)
    {
        if (_checkPool == null)
        {
            _checkPool = new Dictionary<string, List<Check>>();
            foreach (Check c in GetComponentsInChildren<Check>(true))
            {
                List<Check> list;
                string name = c.GetType().Name;
                if (!_checkPool.TryGetValue(name, out list))
                {
                    list = new List<Check>();
                    _checkPool.Add(name, list);
                }
                list.Add(c);
            }
        }

        List<Check> checks;
        // An empty name, or a class with no child under this round, logs an error and launches
        // nothing.
        if (string.IsNullOrEmpty(checkName) || !_checkPool.TryGetValue(checkName, out checks))
        {
            Debug.LogError(string.Format("AttackRound has no check '{0}' for weapon {1}.", checkName, weapon.ID));
            return null;
        }
        for (int i = 0; i < checks.Count; i++)
        {
            // Free means hidden and not still listed as active in this round.
            if (checks[i] != null && !checks[i].gameObject.activeSelf && !_activeChecks.Contains(checks[i]))
            {
                return checks[i];
            }
        }

        // When every check of this class is busy, a hidden copy of the first one is added under
        // the round and kept in the pool for later reuse.
        GameObject go = Object.Instantiate(checks[0].gameObject);
        go.SetActive(false);
        go.transform.SetParent(transform);
        Check clone = go.GetComponent<Check>();
        checks.Add(clone);
        return clone;
    }
}
