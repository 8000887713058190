/*
 * Offer card view: StoreMenu fills its title, price, logo and item slots, and Setup stores the
 * menu and offer so Purchase forwards that offer to StoreMenu.PurchaseIAP.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.Purchasing;

namespace Balancity
{
	public class StoreOfferCard : MonoBehaviour
	{
		[Serializable]
		public class ItemRef
		{
			public GameObject m_itemLogo;
			public GameObject m_itemCount;
		}

		public GameObject m_offerLogo;
		public GameObject m_offerPrice;
		public GameObject m_offerTitle;
		public GameObject m_bestValue;

		public ItemRef[] m_itemReferences;

		private StoreConfig.StoreOffer m_offer;
		private StoreMenu m_storeMenu;

		private void Start()
		{
		}

		public void Setup(StoreMenu sm, StoreConfig.StoreOffer so)
		{
			m_storeMenu = sm;
			m_offer = so;
			// The best-value marker is only switched on here, never off.
			if(so.m_showBestValue && m_bestValue != null)
			{
				m_bestValue.SetActive(true);
			}
		}

		public void Purchase()
		{
			m_storeMenu.PurchaseIAP(m_offer);
		}
	}
}
