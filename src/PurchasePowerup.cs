using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

namespace Balancity
{
    /// <summary>
    /// Offers the store's pack of one power-up for credits; opened when a power-up button is
    /// tapped with none left.
    /// </summary>
    public class PurchasePowerup : BaseMenuPanel
    {
        [SerializeField] private Text m_nameText = null;
        [SerializeField] private Text m_descriptionText = null;
        [SerializeField] private Text m_amountText = null;
        [SerializeField] private Text m_priceText = null;
        [SerializeField] private Image m_iconImage = null;

        private StoreConfig.StorePowerup m_storePowerup;

        /// <summary>
        /// The first store entry of the type is offered; with none, Purchase does nothing.
        /// </summary>
        public void Setup(Powerup.EPowerupType type)
        {
            foreach (var storePowerup in MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().GetStoreConfig().m_powerups)
            {
                if (storePowerup.m_type == type)
                {
                    m_storePowerup = storePowerup;
                    m_nameText.text = LocalizationManager.GetTermTranslation(storePowerup.m_nameKey);
                    m_descriptionText.text = LocalizationManager.GetTermTranslation(storePowerup.m_descriptionKey);
                    m_amountText.text = storePowerup.m_amount.ToString();
                    m_priceText.text = storePowerup.m_coinsValue.ToString();
                    m_iconImage.sprite = storePowerup.m_sprite;
                    return;
                }
            }
        }

        /// <summary>
        /// Buy button. Too few credits opens the coin store over this panel instead.
        /// </summary>
        public void Purchase()
        {
            if (m_storePowerup == null)
            {
                return;
            }

            ProgressionManager progression = MonoSingleton<ProgressionManager>.Instance;
            if (progression.UseCredits(m_storePowerup.m_coinsValue))
            {
                progression.AddPowerups(m_storePowerup.m_type, m_storePowerup.m_amount);
                Services.Telemetry.BuyPowerup(m_storePowerup.m_type.ToString(), m_storePowerup.m_amount, m_storePowerup.m_coinsValue);
                // The power-up buttons reload their counts.
                MonoSingleton<PowerupMgr>.Instance.UpdatePowerupValues();
                ClosePanel();
            }
            else
            {
                ((HudMenuManager)MonoSingleton<BaseMenuManager>.Instance).OnAddCoins();
            }
        }
    }
}
