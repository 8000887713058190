/*
 * Marks a placed block as a control tower through its reported BlockType.
 */
using UnityEngine;

namespace Balancity
{
    public class ControlTower : BaseBlock
    {
        public override BlockType GetBlockType()
        {
            return BlockType.ControlTower;
        }
    }
}
