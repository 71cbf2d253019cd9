using System;

namespace SharpLib
{
    /// <summary>
    /// Случайные числа
    /// </summary>
    public static class Rand
    {
        private static readonly Random _random = new Random();

        /// <summary>
        /// Случайное число от 0 до max (не включая)
        /// </summary>
        public static uint Get(int max)
        {
            lock (_random)
            {
                return (uint)_random.Next(max);
            }
        }
    }
}
