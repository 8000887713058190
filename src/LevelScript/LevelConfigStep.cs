/*
 * Changes LevelConfig toggles partway through a level script. Each setting is a three-way choice:
 * Keep leaves the current value alone, Enable sets it true and Disable sets it false, so one step
 * can change a few settings without touching the rest. Powerup buttons and gravity go through
 * LevelConfig's properties, so they also update the HUD and Physics2D gravity; the other settings
 * are plain field writes. Every setting handled here is also written by LevelConfig.Save and
 * restored by Load, so the changes survive a mid-script save.
 */
using UnityEngine;
using System.Collections;

namespace Balancity.LevelScript
{
    public class LevelConfigStep : BaseStep
    {
        public enum ConfigAction
        {
            Keep,
            Enable,
            Disable
        }

        /// <summary>
        /// With Keep as the default on every setting, an unedited step changes nothing.
        /// </summary>
        public ConfigAction m_treeRemoval = ConfigAction.Keep;

        public ConfigAction m_cameraMovement = ConfigAction.Keep;
        public ConfigAction m_cameraHorizontalLock = ConfigAction.Keep;
        public ConfigAction m_cameraVerticalLock = ConfigAction.Keep;

        public ConfigAction m_autoSave = ConfigAction.Keep;

        public ConfigAction m_powerupButtons = ConfigAction.Keep;

        public ConfigAction m_fires = ConfigAction.Keep;
        public ConfigAction m_riots = ConfigAction.Keep;
        public ConfigAction m_robberies = ConfigAction.Keep;
		public ConfigAction m_upsideDownGravity = ConfigAction.Keep;

        public override IEnumerator Run()
        {
            if( m_treeRemoval != ConfigAction.Keep )
            {
                MonoSingleton<LevelConfig>.Instance.m_treeRemovalEnabled = ( m_treeRemoval == ConfigAction.Enable );
            }

            if( m_cameraMovement != ConfigAction.Keep )
            {
                MonoSingleton<LevelConfig>.Instance.m_cameraMovementEnabled = ( m_cameraMovement == ConfigAction.Enable );
            }
            if( m_cameraHorizontalLock != ConfigAction.Keep )
            {
                MonoSingleton<LevelConfig>.Instance.m_limitCameraHorizontally = ( m_cameraHorizontalLock == ConfigAction.Enable );
            }
            if( m_cameraVerticalLock != ConfigAction.Keep )
            {
                MonoSingleton<LevelConfig>.Instance.m_limitCameraVertically = ( m_cameraVerticalLock == ConfigAction.Enable );
            }

            if( m_autoSave != ConfigAction.Keep )
            {
                MonoSingleton<LevelConfig>.Instance.m_autoSave = ( m_autoSave == ConfigAction.Enable );
            }

            if( m_powerupButtons != ConfigAction.Keep )
            {
				// Assigns the property rather than the field, so the HUD powerup buttons toggle
				// too.
				MonoSingleton<LevelConfig>.Instance.PowerupsEnabled = ( m_powerupButtons == ConfigAction.Enable );
            }

            if( m_fires != ConfigAction.Keep )
            {
                MonoSingleton<LevelConfig>.Instance.m_firesEnabled = ( m_fires == ConfigAction.Enable );
            }
            if( m_riots != ConfigAction.Keep )
            {
                MonoSingleton<LevelConfig>.Instance.m_riotsEnabled = ( m_riots == ConfigAction.Enable );
            }
            if( m_robberies != ConfigAction.Keep )
            {
                MonoSingleton<LevelConfig>.Instance.m_robberiesEnabled = ( m_robberies == ConfigAction.Enable );
            }

			if( m_upsideDownGravity != ConfigAction.Keep )
			{
				// The property assignment flips Physics2D gravity immediately.
				MonoSingleton<LevelConfig>.Instance.UpsideDownGravity = ( m_upsideDownGravity == ConfigAction.Enable );
			}

			yield return null;
        }
    }
}
