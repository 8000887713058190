/*
 * Reports the fire station block type and reuses all other behaviour from BasicStation.
 */
using UnityEngine;

namespace Balancity
{
    public class FireStation : BasicStation
    {
        public override BlockType GetBlockType()
        {
            return BlockType.FireStation;
        }
    }
}
