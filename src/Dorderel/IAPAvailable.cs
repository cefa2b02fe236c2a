/*
 * Shows the Image on this GameObject as an overlay whenever IAPManager reports the product for sku
 * as not purchasable, checking every 0.2 seconds while the component runs. Without an Image it
 * does nothing.
 */
using DG.Tweening;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dorderel
{
    public class IAPAvailable : MonoBehaviour
    {
        public string sku;

        private Image overlay;

        #region Unity

        private void Start()
        {
            overlay = GetComponent<Image>();

            if (overlay == null) { return; }

            StartCoroutine(CheckAvailable());
        }

        private IEnumerator CheckAvailable()
        {
            while (true)
            {
                overlay.enabled = !IAPManager.Instance.GetIAP(sku).isPurchasable;
                yield return new WaitForSeconds(0.2f);
            }
        }

        #endregion
    }
}
