/*
 * Plain data that pairs a wave number with a 2D direction.
 */
using UnityEngine;

namespace TelroDor
{
    public class WaveInfo
    {
        public int Wave; // 波次

        public Vector2 direction; // 方向
    }
}
