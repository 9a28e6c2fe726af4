/*
 * Plain data holder for one monster's stats: level, health, speeds, damage, armor, four
 * resistances and an int isFly value. It has no logic or validation, and every value is whatever
 * its creator assigns.
 */
using UnityEngine;

namespace TelroDor
{
    public class MonsterAttribute
    {
        public int Level { get; set; }

        public float MaxHp { get; set; }

        public float MoveSpeed { get; set; }

        public float MaxMoveSpeed { get; set; }

        public float Damage { get; set; }

        public float Armor { get; set; }

        public float ResistFreeze { get; set; }

        public float ResistKnockBack { get; set; }

        public float ResistDebuff { get; set; }

        public float ResistKill { get; set; }

        public int isFly { get; set; }
    }
}
