/*
 * Lazily created singleton that holds the state of the current run: weapon levels and equipment
 * levels keyed by ID, the base IDs of evolved weapons, and run counters. Init resets the counters
 * and grants the starting weapon. Shut clears the collections, and Init does not, so Shut must run
 * between runs for them to start empty. Weapon and equipment changes are pushed to the live
 * Player, found through the current ProcedureMain's game scene, and weapons cache that Player in
 * _player after the first lookup.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using GameFramework.DataTable;

namespace TelroDor
{
    /// <summary>
    /// 当前游戏存储数据
    /// </summary>
    public class NowGameData
    {
        private static NowGameData _instance;
        public static NowGameData Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new NowGameData();
                }
                return _instance;
            }
        }

        private Dictionary<int, int> _playerWeapon = new Dictionary<int, int>();

        private Dictionary<int, int> _playerEquip = new Dictionary<int, int>();

        private List<int> _playerEvoedWeapon = new List<int>();

        public Dictionary<int,int> GetPlayerEquip()
        {
            return _playerEquip;
        }

        public Dictionary<int, int> GetPlayerWeapon()
        {
            return _playerWeapon;
        }

        /// <summary>
        /// Holds base weapon IDs that EvoWeapon has replaced, not the IDs they evolved into.
        /// </summary>
        public List<int> GetPlayerEvoed()
        {
            return _playerEvoedWeapon;
        }
        public int PlayerVideoCount;
        public int PlayerRevive { get; set; }

        /// <summary>
        /// 击杀数量
        /// </summary>
        public int KillNum;

        /// <summary>
        /// 战斗金币量
        /// </summary>
        public int GoldNum;

        /// <summary>
        /// 战斗等级
        /// </summary>
        public int Level;

        //临时保存player
        private Player _player;

        //玩家初始化
        public void Init(int id)
        {
            PlayerVideoCount = 10;
            PlayerRevive = 1;
            // Clearing the cache forces the next weapon change to look up this run's Player
            // instead of reusing an old one.
            _player = null;
            KillNum = 0;
            GoldNum = 0;
            Level = 1;
            // The Player must already exist in the scene here, because a new weapon is added to it
            // straight away.
            AddPlayerWeapon(id,1);
        }

        public void Shut()
        {
            _playerWeapon.Clear();
            _playerEquip.Clear();
            _playerEvoedWeapon.Clear();
        }

        public bool HasWeaponID(int weaponId)
        {
            return _playerWeapon.ContainsKey(weaponId);
        }

        public int GetWeaponLevel(int weaponId)
        {
            int level;
            // An unowned weapon reads as level 0.
            if (_playerWeapon.TryGetValue(weaponId, out level))
            {
                return level;
            }
            return 0;
        }

        /// <summary>
        /// The base weapon is swapped for evoID at level 1; isEvo keeps AddPlayerWeapon from also
        /// giving the player a second weapon object, because the existing one evolves in place.
        /// </summary>
        public void EvoWeapon(int needEvoWeapon,int evoID)
        {
            if (_playerWeapon.ContainsKey(needEvoWeapon))
            {
                _playerWeapon.Remove(needEvoWeapon);
                AddPlayerWeapon(evoID,1,true);
                _playerEvoedWeapon.Add(needEvoWeapon);
            }

            // The Player's weapon list is then searched by the old ID, and only the first match
            // evolves. This search runs even when the base ID was not in the map.
            if (_player == null)
            {
                Game game = ((ProcedureMain)GameEntry.Procedure.CurrentProcedure).GetGame();
                _player = game.GetScene().GetPlayer();
            }

            List<Weapon> playerWeapons = _player.GetAllWeapons();
            for (int i = 0; i < playerWeapons.Count; i++)
            {
                if (playerWeapons[i].ID==needEvoWeapon)
                {
                    playerWeapons[i].WeaponEvolution();
                    return;
                }
            }
        }

        public void AddPlayerWeapon(int weaponId, int addCount,bool isEvo = false)
        {
            // An owned weapon's level accumulates, and the matching Weapon is set to it. Example:
            // level 2 plus 1 calls WeaponToLevel(3).
            if (_playerWeapon.ContainsKey(weaponId))
            {
                _playerWeapon[weaponId] += addCount;
                if (_player == null)
                {
                    Game game = ((ProcedureMain)GameEntry.Procedure.CurrentProcedure).GetGame();
                    _player = game.GetScene().GetPlayer();
                }

                List<Weapon> playerWeapons = _player.GetAllWeapons();
                for (int i = 0; i < playerWeapons.Count; i++)
                {
                    if (playerWeapons[i].ID==weaponId)
                    {
                        playerWeapons[i].WeaponToLevel(_playerWeapon[weaponId]);
                        break;
                    }
                }
                
            }
            else
            {
                // For an evolution only the map entry is added; the existing Weapon object evolves
                // in EvoWeapon.
                if (isEvo)
                {
                    _playerWeapon.Add(weaponId,addCount);
                }
                else
                {
                    _playerWeapon.Add(weaponId, addCount);

                    if (_player == null)
                    {
                        Game game = ((ProcedureMain)GameEntry.Procedure.CurrentProcedure).GetGame();
                        _player = game.GetScene().GetPlayer();
                    }
                    // The map stores addCount, while the Player's weapon is always added with 1 as
                    // its second argument.
                    _player.AddWeapon(weaponId,1);
                }
            }
            // Exceeding six entries only logs an error; the weapon is kept.
            if (_playerWeapon.Count>6)
            {
                Debug.LogError("武器越界！！！！");
            }
        }

        public bool HasEquipId(int equipId)
        {
            return _playerEquip.ContainsKey(equipId);
        }

        public int GetEquipLevel(int equipId)
        {
            int level;
            if (_playerEquip.TryGetValue(equipId, out level))
            {
                return level;
            }
            return 0;
        }

        public void AddPlayerEquip(int equipID, int addCount)
        {
            // Levels accumulate like weapons. The over-six check below also only logs.
            if (_playerEquip.ContainsKey(equipID))
            {
                _playerEquip[equipID] += addCount;
            }
            else
            {
                _playerEquip.Add(equipID,addCount);
            }
            if (_playerEquip.Count > 6)
            {
                Debug.LogError("装备越界！！！！");
            }

            IDataTable<TBEquipBase> dt = GameEntry.DataTable.GetDataTable<TBEquipBase>();
            Scene scene=((ProcedureMain) GameEntry.Procedure.CurrentProcedure).GetGame().GetScene();
            // With no scene, the level is still recorded but no attribute is applied.
            if (scene==null)
            {
                return;
            }
            Player player = scene.GetPlayer();
            TBEquipBase dataRow = dt.GetDataRow(equipID);
            var bonusValue = dataRow.BonusValue.Split('|');
            string bonusProperty = dataRow.BonusProperty;
            // BonusValue holds one value per level, separated by '|'. For "5|10|15" at level 2,
            // index 1 gives 10. A level beyond the listed values throws IndexOutOfRangeException.
            // The invariant culture makes '.' the decimal separator.
            float value = float.Parse(bonusValue[_playerEquip[equipID]-1], CultureInfo.InvariantCulture);
            player.SetEquipmentAttribute(bonusProperty, value);
        }

        public bool isHaveCount(int count)
        {
            // True only when more than count remain. Example: 10 remaining and count 10 gives
            // false.
            return PlayerVideoCount- count>0;
        }

    }
}
