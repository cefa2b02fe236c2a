using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dorderel
{
    [Serializable]
    public class IAPItem
    {
        public string sku;
        public bool isPurchasable;
    }

    /// <summary>
    /// Singleton holding the store's items, as set in the inspector.
    /// </summary>
    [DisallowMultipleComponent]
    public class IAPManager : MonoBehaviour
    {
        private static IAPManager _instance;
        public static IAPManager Instance => _instance;

        [SerializeField]
        private List<IAPItem> items;

        private void Awake()
        {
            if ((_instance != null) && (_instance != this))
            {
                Destroy(gameObject);

                return;
            }

            _instance = this;
        }

        /// <summary>
        /// The item of that sku, or null when the store has none.
        /// </summary>
        public IAPItem GetIAP(string sku)
        {
            return items.Find(item => item.sku == sku);
        }
    }
}
