using UnityEngine;
using UnityEngine.UI;

namespace Balancity
{
    /// <summary>
    /// Offers the next booster slot of the start screen for credits; each slot bought makes the
    /// next one dearer (StoreConfig.GetUnlockBoosterCost).
    /// </summary>
    public class PurchaseBoosterSlot : BaseMenuPanel
    {
        [SerializeField] private Text m_priceText = null;

        public override void OnEnterPanel()
        {
            base.OnEnterPanel();

            m_priceText.text = GetCost().ToString();
        }

        /// <summary>
        /// Buy button. Too few credits opens the coin store over this panel instead.
        /// </summary>
        public void Purchase()
        {
            ProgressionManager progression = MonoSingleton<ProgressionManager>.Instance;
            HudMenuManager hudMenuManager = (HudMenuManager)MonoSingleton<BaseMenuManager>.Instance;
            if (progression.UseCredits(GetCost()))
            {
                progression.UnlockBuildSlots(progression.GetUnlockedBuildSlots() + 1);
                // The start screen turns the locked slot into a usable one.
                hudMenuManager.m_startScreen.OnSelectionSlotsCountChange();
                ClosePanel();
            }
            else
            {
                hudMenuManager.OnAddCoins();
            }
        }

        /// <summary>
        /// The first slot past the starting ones costs the base price.
        /// </summary>
        private int GetCost()
        {
            ProgressionManager progression = MonoSingleton<ProgressionManager>.Instance;
            int slotsBought = progression.GetUnlockedBuildSlots() - ProgressionManager.m_startUnlockedBoosterSlots;
            return progression.GetGlobalConfig().GetStoreConfig().GetUnlockBoosterCost(slotsBought);
        }
    }
}
