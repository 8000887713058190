/*
 * Advances every windmill in the given block list by one frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Balancity
{
    public class WindmillManager : MonoSingleton<WindmillManager>
    {
        public void UpdateWindmillState(LinkedList<BaseBlock> blockList)
        {
            foreach (BaseBlock baseBlock in blockList)
            {
                // The cast throws InvalidCastException for any block that isn't a Windmill, so the
                // list must hold only windmills.
                Windmill windmill = (Windmill)baseBlock;
                windmill.UpdateWindmillState();
            }
        }
    };
} // namespace Balancity
