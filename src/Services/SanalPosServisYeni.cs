/*
 * Adds no members; it behaves like SanalPos with the given config.
 */
using ValdeRel.Models;

namespace ValdeRel.Services
{
    // Döviz (EURO, STERLİN) ödemeleri
    public class SanalPosServisYeni : SanalPos
    {
        public SanalPosServisYeni(SanalPosConfig config) : base(config)
        {
        }
    }
}
