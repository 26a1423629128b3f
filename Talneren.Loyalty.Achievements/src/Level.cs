/*
 * A balance threshold and the pool whose codes it unlocks.
 */
using System;

namespace Talneren.Loyalty.Achievements
{
    public class Level
    {
        public int Amount { get; set; }
        public Guid PromocodesPoolId { get; set; }
    }
}
