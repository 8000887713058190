/*
 * Debug panel of public actions, of which ResetGoals and TestLiveData are the ones that act here.
 * ResetGoals forwards to the progression singleton. TestLiveData reads the store config from the
 * global config and asks online services to build their full dictionary. The serialized text
 * fields are assigned in the inspector and are not written by this code.
 */
using Balancity;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Balancity
{
    public class CheatsMenuPanel : BaseMenuPanel
    {
        [SerializeField] private Text m_currentMilestoneText = null;
        [SerializeField] private Text m_targetPopulationText = null;
        [SerializeField] private Text m_powerupsUsedText = null;
        [SerializeField] private Text m_creditsWonText = null;
        [SerializeField] private Text m_playedTimeText = null;
        [SerializeField] private Text m_godModeStateText = null;

        public void ShorterMilestones()
        {

        }

        public void LongerMilestones()
        {

        }

        public void StartTestBot()
        {

        }

        public void StopTestBot()
        {

        }

        public void ShowBlockStats()
        {

        }

        public void HideBlockStats()
        {

        }

        protected void Update()
        {

        }

        public void AutoSaveTest()
        {
        }

        public void Save(int slot)
        {
        }

        public void Load(int slot)
        {
        }

        public void Rewind()
        {
        }

        public void ResetCoins()
        {
        }

        public void AddCoins()
        {
        }

        public void StartFire()
        {
        }

        public void StartRiot()
        {
        }

        public void StartRobbery()
        {
        }

        public void SpawnCitizen()
        {
        }

        public void GodModeToggle()
        {
        }

        public void ResetProgress()
        {
        }

        public void ResetPowerups()
        {
        }

        public void ResetGoals()
        {
            // Goal reset is delegated entirely to ProgressionManager, so what it clears is defined
            // there.
            MonoSingleton<ProgressionManager>.Instance.ResetGoals();
        }

        public void UnlockAllBoosters()
        {
        }

        /// <summary>
        /// Reaches the progression singleton's global config and then the online services; it
        /// returns nothing and shows no result on the panel.
        /// </summary>
        public void TestLiveData()
        {
            var dic = new Dictionary<string, string>();

            var store = MonoSingleton<ProgressionManager>.Instance.GetGlobalConfig().GetStoreConfig();

            Services.OnlineServices.CreateFullDictionary();
        }
    }
}
