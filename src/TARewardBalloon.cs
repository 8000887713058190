/*
 * A tappable balloon that pays out once. On its first tap it spawns a coin doober on the HUD
 * canvas, which flies toward the coin counter carrying the assigned goal's reward, and then it
 * plays its tap animation. OnFinishAnimation removes the object.
 */
namespace Balancity
{
    using UnityEngine;

    internal class TARewardBalloon : TapActor
    {
        private GoalBase m_goalBase;

        public AnimationClip m_onTapAnimation;
        public Animation m_animationController;

        private bool m_deliveredPrize = false;

        public GoalBase GoalBase
        {
            set
            {
                this.m_goalBase = value;
            }
        }

        public override void OnTap()
        {
            Debug.Log("TAP on Balloon!");

            if (m_deliveredPrize)
            {
                Debug.Log("Already give the prize!");
                return;
            }

            // The flag is set before the reward, so any later tap only logs and returns.
            m_deliveredPrize = true;

            // If no goal is assigned or the reward is zero, the coins are skipped but the
            // animation still plays.
            if (this.m_goalBase != null && this.m_goalBase.m_rewardCoins > 0)
            {
                //Financeiro
                Vector3 posicao = this.transform.position;
                // The cast requires the active menu manager to be the HUD.
                HudMenuManager tHud = (HudMenuManager)MonoSingleton<BaseMenuManager>.Instance;
                GameObject dooberAnim = GameObject.Instantiate(MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().GetUIReferences().m_dooberCoin, posicao, Quaternion.identity, tHud.m_dooberCanvas.transform);
                if (dooberAnim)
                {
                    Doober d = dooberAnim.GetComponent<Doober>();
                    if (d != null)
                        d.Set(posicao, MonoSingleton<HudInfo>.Instance.CoinUIPos, this.m_goalBase.m_rewardCoins);
                }
            }


            this.m_animationController.Play(this.m_onTapAnimation.name);
        }

        public void OnFinishAnimation()
        {
            DestroyObject(this.gameObject);
        }
    }
}
