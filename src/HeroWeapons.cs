/*
 * Owns the hero's weapon list and, while not paused, drives attack rounds taken from one shared
 * pool. A weapon with a positive Duration spawns a fresh AttackRound each time its timer passes
 * its Cooldown times the player's Cooldown attribute. A weapon with a Duration of zero or less
 * keeps a single pooled round, created once and then updated directly. Init must run before
 * AddWeapon or Update, since it creates the pool and the lists. Every round spawned for a timed
 * weapon is kept in attackObjs and advanced from here.
 */
using System.Collections.Generic;
using GameFramework.Entity;
using GameFramework.ObjectPool;
using TelroDor;
using UnityEngine;

/// <summary>
/// 英雄的武器挂载物体
/// </summary>
public class HeroWeapons : MonoBehaviour
{
    private Transform m_transform;
    private List<Weapon> weapons;
    private List<AttackRound> attackObjs = new List<AttackRound>();
    private List<float> weaponCooldowns;
    public AttackRound attackRound;//挥杖、斩刀预制体，放在英雄下的
    private SPool sPool;
    private bool isPause = false;
    private Player player;
    
    public void SetPause(bool isPause)
    {
        this.isPause = isPause;
    }

    /// <summary>
    /// Holds the rounds for weapons whose Duration is not positive; each is matched to its weapon
    /// by reference.
    /// </summary>
    private List<AttackRound> fixedAttackRounds = new List<AttackRound>();
    public void Init(Player p)
    {
        sPool = SimplePool.Instance.CreatePool(attackRound.gameObject, 5, 20, Scene.Pool.transform, false);
        m_transform = transform;
        weapons = new List<Weapon>();
        weaponCooldowns = new List<float>();
        player = p;
    }

    public void AddWeapon(int id,int lv = 1)
    {
        // Duplicate ids are ignored. weaponCooldowns is filled in step with weapons, so index i holds the
        // cooldown timer for weapons[i].
        if (weapons.Find(a =>a.ID == id)==null)
        {
            weapons.Add(new Weapon(id,lv));
            weaponCooldowns.Add(0);
        }
    }

    public List<Weapon> GetAllWeapons()
    {
        return weapons;
    }
    private void Update()
    {
        if (!isPause)
        {
            if (weapons != null)
            {
                for (int i = 0; i < weapons.Count; i++)
                {
                    // Example: with Cooldown 2 and a player Cooldown attribute of 0.8, the
                    // threshold is 1.6 s. A round fires on the first frame after 1.6 s, and the
                    // timer restarts at 0.
                    weaponCooldowns[i] += Time.deltaTime;
                    Weapon w = weapons[i];
                    if (w.Duration > 0)
                    {
                        if (weaponCooldowns[i] > w.Cooldown*player.GetAttributeFieldValue("Cooldown"))
                        {
                            AttackRound _attackRound = sPool.Spawn().GetComponent<AttackRound>();
                            _attackRound.transform.SetParent(Scene.Pool.transform);
                            _attackRound.transform.position = m_transform.position;
                            _attackRound.init(w);
                            weaponCooldowns[i] = 0f;
                            // A spawned instance may already be in the list from an earlier spawn,
                            // so the check keeps out duplicates; rounds are never taken out of
                            // attackObjs here.
                            if (!attackObjs.Contains(_attackRound))
                            {
                                attackObjs.Add(_attackRound);
                            }
                            _attackRound.gameObject.SetActive(true);
                        }
                    }
                    else
                    {
                        //固定位置的武器: one round for each fixed weapon
                        AttackRound fixedAttackRound = fixedAttackRounds.Find(a => a.weapon == w);
                        if (fixedAttackRound == null)
                        {
                            fixedAttackRound = sPool.Spawn().GetComponent<AttackRound>();
                            fixedAttackRound.init(w);
                            fixedAttackRound.gameObject.SetActive(true);
                            fixedAttackRounds.Add(fixedAttackRound);
                        }
                        else
                        {
                            fixedAttackRound.OnUpdate(Time.deltaTime, 1000);
                        }
                    }
                    
                }

                // Rounds are advanced with the frame delta only after every weapon has been
                // checked, so rounds spawned this frame are updated this frame too.
                for (int i = 0; i < attackObjs.Count; i++)
                {
                    AttackRound attack = attackObjs[i];
                    if (attack != null)
                    {
                        attack.OnUpdate(Time.deltaTime, 1000);
                    }
                }
            }
        }
    }
    public void ReSet()
    {
        // attackObjs and fixedAttackRounds are not cleared, so rounds already spawned keep
        // updating.
        weapons.Clear();
        weaponCooldowns.Clear();
    }
}
