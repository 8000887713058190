/*
 * Store panel run by a state machine in Update. Entering starts store initialization behind a
 * working screen with a 20-second timeout. A ready store fills the offer cards for one category,
 * and a purchase then waits for the store's result, with success granting the offer's items.
 * Failures and timeouts open message boxes, and closing the init-failure box has Update close the
 * panel once it is the current panel.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using Balancity.Services;

namespace Balancity
{
	public class StoreMenu : BaseMenuPanel
	{

		[Header("Store Menu")]

		// Store Categorization
		[SerializeField]
		StoreConfig.EOfferCategory m_offersCategory;
		[SerializeField]
		GameObject m_offerCardsRef;

		[SerializeField]
		GameObject m_workingScreen;

		/// <summary>
		/// Update polls the store in GettingStoreInformation and WaitingForPurchase, and waits in
		/// CloseTheDialog until this panel is current; the other states do nothing there.
		/// </summary>
		private enum EState
		{
			Init,
			GettingStoreInformation,
			WaitingForUserAction,
			WaitingForPurchase,
			CloseTheDialog,
		}
		[SerializeField]
		MessageBox m_msgBoxPurchaseSucessfull;
		[SerializeField]
		MessageBox m_msgBoxPurchaseFailed;
		[SerializeField]
		MessageBox m_msgBoxInitFailed;

		private EState m_state;
		private StoreConfig.StoreOffer m_purchaseOffer;
		/// <summary>
		/// Seconds left before initialization times out; a negative value means no countdown is
		/// running.
		/// </summary>
		private float m_timeOutTimer = -1f;
	
		public override void OnEnterPanel()
		{
			Debug.Log("Opening store dialog");

			base.OnEnterPanel();

			m_state = EState.GettingStoreInformation;
			// Each entry restarts the timeout, counted with unscaled time so a zero time scale
			// does not freeze it.
			m_timeOutTimer = 20.0f;
			ShowWorkingScreen();
			Balancity.Services.GameServices.GameStore.InitializePurchasing();
		}

		/// <summary>
		/// Both helpers do nothing, leaving the back button as it is, when no working screen is
		/// assigned; the back button is disabled while the screen shows.
		/// </summary>
		void ShowWorkingScreen()
		{
			if (m_workingScreen)
			{
				m_workingScreen.SetActive(true);
				m_backButton.interactable = false;
			}
		}

		void HideWorkingScreen()
		{
			if (m_workingScreen)
			{
				m_workingScreen.SetActive(false);
				m_backButton.interactable = true;
			}
		}

		void Update () 
		{
            GameStore gameStore = GameServices.GameStore;
            GameStore.EState storeState = gameStore.State;
            
			switch (m_state)
			{
				case EState.GettingStoreInformation:
					if (storeState == GameStore.EState.Ready)
					{
						Debug.Log("Got store information");
						OnGettingStoreInformation();

					}
					else if (storeState == GameStore.EState.InitializationFailed)
					{
						Debug.Log("Initialization failed");
						OnFailInitialization();
					}
					else if(m_timeOutTimer >= 0f)
					{
						// Example: with 0.05 s left and a 0.1 s frame, the timer reaches -0.05 and
						// the timeout box opens; the state change stops further checks.
						m_timeOutTimer -= Time.unscaledDeltaTime;
						if(m_timeOutTimer < 0f)
						{
							Debug.Log("Time out!");
							HideWorkingScreen();
							m_state = EState.WaitingForUserAction;
							m_msgBoxInitFailed.OpenMessageBox();
							m_msgBoxInitFailed.Panel.UpdateMsgText("store_timeout");
						}
					}

					break;

				case EState.WaitingForPurchase:
					// Both handlers leave WaitingForPurchase, so each purchase result is handled
					// once even if PurchaseState stays set.
					if (gameStore.PurchaseState == GameStore.EPurchaseState.PurchaseSucceed)
					{
						ExecutePurchase();
					}
					else if (gameStore.PurchaseState == GameStore.EPurchaseState.PurchaseFailed)
					{
						FailPurchase();
					}
					break;
				case EState.CloseTheDialog:
					// Closing is deferred while another panel, such as the failure message box, is
					// current.
					if(BaseMenuManager.Instance.CurrentPanel == this)
					{
						ClosePanel();
						HideWorkingScreen();
						m_state = EState.WaitingForUserAction;
					}
					break;
			}
		}

		void OnFailInitialization()
		{
			HideWorkingScreen();
			m_state = EState.WaitingForUserAction;

			m_msgBoxInitFailed.OpenMessageBox();
			m_msgBoxInitFailed.Panel.UpdateMsgText(GameServices.GameStore.GetInitalizationFailureLocKey());
		}

		/// <summary>
		/// Called when the init-failure box is dismissed. The working screen comes back, blocking
		/// the back button, until Update finds this panel current and closes it.
		/// </summary>
		public void CloseInitFailureDialog()
		{
			Debug.Log("Close Init Failure dialog!");
			m_msgBoxInitFailed.CloseMessageBox();
			ShowWorkingScreen();

			m_state = EState.CloseTheDialog;
		}

		/// <summary>
		/// Rebuilds the offer cards from scratch. It destroys the existing children, then makes a
		/// card for each configured offer in this menu's category whose product the store knows.
		/// Each card gets its title, price, logo and item slots, and finally the working screen
		/// hides.
		/// </summary>
		void OnGettingStoreInformation()
		{
			// destroy any old prefabs
			{
				int count = m_offerCardsRef.transform.childCount;
				// Counts down from the last child index, so every index passed to GetChild is in
				// range.
				while (count > 0)
				{
					count -= 1;
					GameObject.Destroy(m_offerCardsRef.transform.GetChild(count).gameObject);
				}
			}

			StoreConfig config = ProgressionManager.Instance.GetGlobalConfig().GetStoreConfig();

			// Get config info, populate Prefabs
			foreach (StoreConfig.StoreOffer offer in config.m_storeOffers)
			{
				if (offer.m_category != m_offersCategory)
				{
					continue;
				}

				string productTitle = GameServices.GameStore.GetProductTitle(offer.m_productId);
				// A null title means the store lacks this product, so no card is made for it.
				if(productTitle == null)
				{
					Debug.Log("Product not found in store:" + offer.m_productId);
					continue;
				}

				GameObject offerCard = GameObject.Instantiate(offer.m_cardPrefab, m_offerCardsRef.transform);
				if(offerCard != null)
				{
					offerCard.transform.localScale = new Vector3(0.9714845f, 0.9714845f, 1f);

					StoreOfferCard storeOfferCard = offerCard.GetComponent<StoreOfferCard>();
					if(storeOfferCard != null)
					{
						Debug.Log("Filling offer:" + productTitle);

						storeOfferCard.Setup(this, offer);

						JALVIRIATools.UIChangeText(storeOfferCard.m_offerTitle, productTitle);

						string priceTxt = GameServices.GameStore.GetProductPriceString(offer.m_productId);
						JALVIRIATools.UIChangeText(storeOfferCard.m_offerPrice, priceTxt);

						JALVIRIATools.UIChangeImageSprite(storeOfferCard.m_offerLogo, offer.m_sprite);

						// Items fill slots in order, items beyond the card's slot count are
						// dropped, and unused slots are hidden. Example: 2 items on a 3-slot card
						// fill slots 0 and 1 and hide slot 2.
						int i = 0;
						foreach (StoreConfig.StoreOfferItem item in offer.m_items)
						{
							if (i >= storeOfferCard.m_itemReferences.GetLength(0))
							{
								break;
							}
							// "#,##0" prints whole numbers with group separators, e.g. 12500
							// becomes "12,500" in an English culture.
							JALVIRIATools.UIChangeText(storeOfferCard.m_itemReferences[i].m_itemCount, item.m_amount.ToString("#,##0"));
							JALVIRIATools.UIChangeImageSprite(storeOfferCard.m_itemReferences[i].m_itemLogo, item.m_icon);
							i++;
						}
						for (; i < storeOfferCard.m_itemReferences.GetLength(0); i++)
						{
							storeOfferCard.m_itemReferences[i].m_itemCount.SetActive(false);
							storeOfferCard.m_itemReferences[i].m_itemLogo.SetActive(false);
						}
					}
				}
			}
			HideWorkingScreen();
			m_state = EState.WaitingForUserAction;
		}

		/// <summary>
		/// The offer is remembered for ExecutePurchase; if BuyProductID returns false, the state
		/// and working screen stay unchanged.
		/// </summary>
		public void PurchaseIAP(StoreConfig.StoreOffer so)
		{
			m_purchaseOffer = so;
			if (GameServices.GameStore.BuyProductID(so.m_productId))
			{
				if (m_workingScreen)
				{
					m_workingScreen.SetActive(true);
					m_backButton.interactable = false;
				}
				m_state = EState.WaitingForPurchase;
			}
		}


		public void FailPurchase()
		{
			HideWorkingScreen();
			m_state = EState.WaitingForUserAction;

			m_msgBoxPurchaseFailed.OpenMessageBox();
			m_msgBoxPurchaseFailed.Panel.UpdateMsgText(GameServices.GameStore.GetPurchaseFailureLocKey());
		}

		/// <summary>
		/// Grants each item of the remembered offer by type, each with its own telemetry. Coins add
		/// credits, powerups add to the count and refresh PowerupMgr when one exists, and a mayor
		/// tip sets the token. The success box opens afterwards.
		/// </summary>
		public void ExecutePurchase()
		{
			HideWorkingScreen();

			Debug.Log("Executing purchase");

			foreach (StoreConfig.StoreOfferItem item in m_purchaseOffer.m_items)
			{
				switch(item.m_type)
				{
				case StoreConfig.EItemType.Coins:
					ProgressionManager.Instance.AddCredits(item.m_amount);
					Telemetry.BuyCoins(item.m_amount, GameServices.GameStore.GetLastPurchasedProduct());
					break;
				case StoreConfig.EItemType.Powerup:
					ProgressionManager.Instance.AddPowerups(item.m_powerupType, item.m_amount);
					if(PowerupMgr.Instance != null)
					{
						PowerupMgr.Instance.UpdatePowerupValues();
					}
					Telemetry.BuyPowerup(item.m_powerupType.ToString(), item.m_amount, 0);
					break;
				case StoreConfig.EItemType.MayorTip:
					ProgressionManager.Instance.SetTokenMayorTips();
					Telemetry.BuyMayorTip(m_purchaseOffer.m_productId, GameServices.GameStore.GetLastPurchasedProduct());
					break;
				}
			}
			m_state = EState.WaitingForUserAction;
			m_msgBoxPurchaseSucessfull.OpenMessageBox();
		}
	}
}
