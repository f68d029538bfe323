/*
 * Builds the list of transmitter choices each time the object is enabled. Setup empties the
 * tracked icon list and destroys every child of the content object. It then creates one prefab
 * instance per make name returned by ApplicationManager.GetTxMakes(), labels it, subscribes
 * OnSelect to it and places it under the content object. OnSelect clears isSelected on every
 * tracked icon and stores the chosen name in selectedTx. Two inspector buttons run the same
 * clearing and rebuilding by hand.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;

namespace weldetro
{
    public class TransmitterSelect : MonoBehaviour
    {
        [SerializeField]
        private GameObject m_TxSelectPrefab;

        [SerializeField]
        private GameObject m_Content;

        [SerializeField]
        private string m_SelectedTx;

        [SerializeField]
        private List<TxSelectIcon> m_TxSelectIcons = new List<TxSelectIcon>();

        public string selectedTx
        {
            get
            {
                return m_SelectedTx;
            }
            set
            {
                m_SelectedTx = value;
            }
        }

        private void Start()
        {

        }

        private void Update()
        {
        }

        private void OnEnable()
        {
            Setup();
        }
      
        public void OnSelect(string name)
        {
            foreach (TxSelectIcon txSelectIcon in m_TxSelectIcons)
            {
                // Every tracked icon is cleared, including the one that raised the event; only the
                // name is recorded here.
                txSelectIcon.isSelected = false;
            }

            selectedTx = name;
        }

        private void Setup()
        {
            try
            {
                // The list is cleared along with the children, so handlers and references from an
                // earlier build do not build up across enables.
                m_TxSelectIcons.Clear();
                Util.DestroyAllChildren(m_Content);

                ApplicationManager appManager = ApplicationManager.instance;
                List<string> transmitters = appManager.GetTxMakes();
                foreach (string transmitter in transmitters)
                {
                    GameObject instance = GameObject.Instantiate<GameObject>(m_TxSelectPrefab);
                    if (instance)
                    {
                        // An instance without a TxSelectIcon is still parented below but is not
                        // labelled, subscribed or tracked.
                        TxSelectIcon txSelectIcon = instance.GetComponent<TxSelectIcon>();
                        if (txSelectIcon)
                        {
                            txSelectIcon.inputField.text = transmitter;                          
                            txSelectIcon.onSelect += OnSelect;
                            m_TxSelectIcons.Add(txSelectIcon);
                        }
                        
                        // Passing false keeps the prefab's local position, rotation and scale
                        // relative to the new parent, instead of keeping its world placement.
                        instance.transform.SetParent(m_Content.transform, false);
                    }
                }
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }

        [Button]
        private void ClearIcons()
        {
            // Only the child objects are destroyed here; m_TxSelectIcons is emptied the next time
            // Setup runs.
            Util.DestroyAllChildren(m_Content);
        }

        [Button]
        private void SetupIcons()
        {
            Setup();
        }
    }
}
