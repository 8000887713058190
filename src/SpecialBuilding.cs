/*
 * Registers a special building with MainLoop on Start and unregisters it by m_blockLevel on
 * destroy; placing one also resets the build tool to None. Dummy instances skip both steps and
 * also skip BaseBlock's own Start and OnDestroy.
 */
using UnityEngine;

namespace Balancity
{
    public class SpecialBuilding : BaseBlock
    {
        public override BlockType GetBlockType()
        {
            return BlockType.SpecialBuilding;
        }

        protected void Start()
        {
            if (m_isDummy)
            {
                return;
            }

            MonoSingleton<MainLoop>.Instance.RegisterSpecialBuilding(this);

            MonoSingleton<HudBuildButtons>.Instance.SelectTool(HudBuildButtons.ToolMode.None, BlockType.Basic);

            base.Start();
        }

        protected void OnDestroy()
        {
            if (m_isDummy)
            {
                return;
            }

            // Skips unregistering when MainLoop's instance is null or destroyed.
            if (MonoSingleton<MainLoop>.Instance)
            {
                MonoSingleton<MainLoop>.Instance.UnregisterSpecialBuilding(m_blockLevel);
            }

            base.OnDestroy();
        }
    };
}
