/*
 * Holds one player's stats as settable auto-properties, fifteen floats and three ints, with every
 * value starting at 0.
 */
namespace TelroDor
{
    public class PlayerAttribute
    {
        public float MaxHp { get; set; }
        public float Recovery { get; set; } = 0f;
        public float Armor { get; set; } = 0f;
        public float MoveSpeed { get; set; }
        public float Power { get; set; }
        public float Area { get; set; }
        public float BulletSpeed { get; set; }
        public float Duration { get; set; }
        public float Amount { get; set; } = 0f;
        public float Cooldown { get; set; }
        public float Luck { get; set; }
        public float Growth { get; set; }
        public float Curse { get; set; }
        public float Greed { get; set; }
        public float Magnitue { get; set; }
        /// <summary>
        /// Revive, Reroll and Skip are ints, unlike the float stats above them.
        /// </summary>
        public int Revive { get; set; }
        public int Reroll { get; set; }
        public int Skip { get; set; }
        public PlayerAttribute()
        {

        }
    }
}
