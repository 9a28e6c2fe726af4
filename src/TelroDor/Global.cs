/*
 * Lazily created singleton that holds the player's persistent progress: talent counts, roles with
 * unlock flags, owned equipment and weapon IDs, and a difficulty per stage, plus audio, shake and
 * gold settings. Collections live in memory, and each mutating call writes the whole collection as
 * JSON to GameEntry.Setting under its own "Player.*" key and saves. Init must run once, after
 * settings and the stage data table are available, to load every collection; an empty key is
 * seeded with defaults and written back. The Get methods return the live collections, so edits
 * made through them are not persisted until the next Add call on that collection.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TelroDor
{
    public class Global
    {
        private static Global _instance;
        /// <summary>
        /// Created on the first read of Instance; the private constructor means no other instance
        /// is made.
        /// </summary>
        public static Global Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Global();
                }
                return _instance;
            }
        }

        private Global()
        {
        }

        public int RoleIdGenerator = 1;

        //玩家技能
        private Dictionary<int, int> _talents = new Dictionary<int, int>();

        //玩家角色
        private Dictionary<int, bool> _playerRole = new Dictionary<int, bool>();

        //图片id加载
        public Dictionary<string, Sprite> LoadedImage = new Dictionary<string, Sprite>();

        #region 得到音乐
        //玩家module
        private List<int> _equipIDs = new List<int>();
        private List<int> _weaponIDs = new List<int>();
        private Dictionary<int, int> _sceneDifficulties = new Dictionary<int, int>();

        public Dictionary<int, int> GetTalents()
        {
            return _talents;
        }

        /// <summary>
        /// Adds to the existing count or inserts a new one, then saves in both cases. Example:
        /// talent at 2 plus addCount 1 becomes 3.
        /// </summary>
        public void AddPlayerTalent(int talentID,int addCount)
        {
            if (_talents.ContainsKey(talentID))
            {
                _talents[talentID] += addCount;
                SerializeTalentsList();
            }
            else
            {
                _talents.Add(talentID, addCount);
                SerializeTalentsList();
            }
        }

        private void SerializeTalentsList()
        {
            // The whole dictionary is stored as one JSON object, and Json.NET writes the int keys
            // as property-name strings.
            GameEntry.Setting.SetString("Player.Talents", JsonConvert.SerializeObject(_talents));
            GameEntry.Setting.Save();
        }

        private void DeserializeTalentsList()
        {
            string talentListStr = GameEntry.Setting.GetString("Player.Talents");
            // A missing or empty value leaves the current dictionary as it is, so talents start
            // empty and no defaults are seeded.
            if (!string.IsNullOrEmpty(talentListStr))
            {
                _talents = JsonConvert.DeserializeObject<Dictionary<int, int>>(talentListStr);
            }
        }

        public bool GetMusic
        {
            // Reads true when the key has never been set; the setter saves immediately.
            get { return GameEntry.Setting.GetBool("Player.Music",true); }
            set
            {
                GameEntry.Setting.SetBool("Player.Music",value);
                GameEntry.Setting.Save();
            }
        }

        /// <summary>
        /// Held only in memory; it is not written to settings.
        /// </summary>
        public int MusicBgID { get; set; }

        public bool GetSoundEffect
        {
            get { return GameEntry.Setting.GetBool("Player.SoundEffect", true); }
            set
            {
                GameEntry.Setting.SetBool("Player.SoundEffect", value);
                GameEntry.Setting.Save();
            }
        }

        public bool GetShake
        {
            get { return GameEntry.Setting.GetBool("Player.Shake", true); }
            set
            {
                // Unlike the other setters, this one writes without calling Save, so the value
                // reaches storage only when a later Save runs.
                GameEntry.Setting.SetBool("Player.Shake", value);
            }
        }

        public int GetPlayerGold
        {
            // Defaults to 0 when unset; every assignment saves.
            get { return GameEntry.Setting.GetInt("Player.Gold", 0); }
            set
            {
                GameEntry.Setting.SetInt("Player.Gold", value);
                GameEntry.Setting.Save();
            }
        }

        #endregion

        #region 玩家角色

        public Dictionary<int, bool> GetPlayerRole()
        {
            return _playerRole;
        }

        public void AddRole(int roleID, bool isUnlock)
        {
            // A role already present keeps its original flag, so this method cannot change
            // isUnlock for a known role.
            if (_playerRole.ContainsKey(roleID))
            {
                return;
            }
            _playerRole.Add(roleID, isUnlock);
            SerializePlayerRoleList();
        }

        public bool HasRole(int roleId)
        {
            return _playerRole.ContainsKey(roleId);
        }

        public bool HasRoleUnlock(int roleId)
        {
            // The dictionary indexer throws KeyNotFoundException for an unknown id, so check
            // HasRole first.
            return _playerRole[roleId];
        }

        private void SerializePlayerRoleList()
        {
            GameEntry.Setting.SetString("Player.role", JsonConvert.SerializeObject(_playerRole));
            GameEntry.Setting.Save();
        }

        private void DeserializePlayerRoleList()
        {
            string roleListStr = GameEntry.Setting.GetString("Player.role");
            if (!string.IsNullOrEmpty(roleListStr))
            {
                _playerRole = JsonConvert.DeserializeObject<Dictionary<int, bool>>(roleListStr);
            }
            else
            {
                // With no saved roles, role 10001 is seeded as unlocked and written to storage at
                // once.
                _playerRole.Add(10001, true);
                SerializePlayerRoleList();
            }
        }

    #endregion

        #region 玩家装备
        public List<int> GetEquips()
        {
            return _equipIDs;
        }

        public void AddEquipID(int equipID)
        {
            // Duplicates are ignored, and the list is saved only when an ID is actually added.
            if (_equipIDs.Contains(equipID))
            {
                return;
            }
            _equipIDs.Add(equipID);
            SerializeEquipList();
        }

        public bool HasEquipId(int equipID)
        {
            return _equipIDs.Contains(equipID);
        }

        //保存玩家可以使用装备
        private void SerializeEquipList()
        {
            GameEntry.Setting.SetString("Player.EquipID", JsonConvert.SerializeObject(_equipIDs));
            GameEntry.Setting.Save();
        }


        private void DeserializeEquipList()
        {
            string equipListStr = GameEntry.Setting.GetString("Player.EquipID");
            if (!string.IsNullOrEmpty(equipListStr))
            {
                _equipIDs = JsonConvert.DeserializeObject<List<int>>(equipListStr);
            }
            else
            {
                // Seeding goes through AddEquipID, so each of these seven calls writes and saves
                // the list again.
                AddEquipID(50001);
                AddEquipID(50002);
                AddEquipID(50003);
                AddEquipID(50004);
                AddEquipID(50005);
                AddEquipID(50006);
                AddEquipID(50007);
            }
        }

        #endregion

        #region 玩家武器
        public List<int> GetWeapons()
        {
            return _weaponIDs;
        }

        public void AddWeaponID(int weaponID)
        {
            if (_weaponIDs.Contains(weaponID))
            {
                return;
            }
            _weaponIDs.Add(weaponID);
            SerializeWeaponList();
        }

        public bool HasWeaponId(int weaponID)
        {
            return _weaponIDs.Contains(weaponID);
        }

        //保存玩家可以使用武器
        private void SerializeWeaponList()
        {
            GameEntry.Setting.SetString("Player.WeaponID", JsonConvert.SerializeObject(_weaponIDs));
            GameEntry.Setting.Save();
        }


        private void DeserializeWeaponList()
        {
            string weaponListStr = GameEntry.Setting.GetString("Player.WeaponID");
            if (!string.IsNullOrEmpty(weaponListStr))
            {
                _weaponIDs = JsonConvert.DeserializeObject<List<int>>(weaponListStr);
            }
            else
            {
                AddWeaponID(50001);
                AddWeaponID(50002);
            }
        }

        #endregion

        public Dictionary<int, int> GetSceneDifficulties()
        {
            return _sceneDifficulties;
        }

        public void AddSceneDifficulties(int sceneID, int level)
        {
            if (_sceneDifficulties.ContainsKey(sceneID))
            {
                // An existing stage's level is overwritten, not accumulated; both branches then
                // save.
                _sceneDifficulties[sceneID] = level;
            }
            else
            {
                _sceneDifficulties.Add(sceneID, level);
            }
            SerializeSceneIDList();
        }

        private void SerializeSceneIDList()
        {
            GameEntry.Setting.SetString("Player.SceneID", JsonConvert.SerializeObject(_sceneDifficulties));
            GameEntry.Setting.Save();
        }

        private void DeserializeSceneIDList()
        {
            string sceneIDList = GameEntry.Setting.GetString("Player.SceneID");
            if (!string.IsNullOrEmpty(sceneIDList))
            {
                _sceneDifficulties = JsonConvert.DeserializeObject<Dictionary<int, int>>(sceneIDList);
            }
            else
            {
                // With nothing saved, every stage row in the TBStageBase data table gets
                // difficulty 0. Each call saves, so N stages mean N writes, and the data table
                // must already be loaded.
                var stage = GameEntry.DataTable.GetDataTable<TBStageBase>().GetAllDataRows();
                for (int i = 0; i < stage.Length; i++)
                {
                    AddSceneDifficulties(stage[i].Id, 0);
                }
            }
        }


        /// <summary>
        /// Loads talents, roles, stage difficulties, equipment and weapons.
        /// </summary>
        public void Init()
        {
            // Each loader reads only its own key, so their order does not matter. Calling Init
            // again reloads everything from storage, replacing the in-memory collections.
            DeserializeTalentsList();
            DeserializePlayerRoleList();
            DeserializeSceneIDList();
            DeserializeEquipList();
            DeserializeWeaponList();
        }

        public void Shut()
        {
           
        }

    }
}
